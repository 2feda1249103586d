/*
 * Holds one site's text patterns, read from JSON, for the ad list, link, image, price, city,
 * title, descriptions and date. Url and Image may end in "/@name". The Does...HaveAttribute
 * properties split that name off once and cache it, and the matching ...Attribute property is
 * filled only after its flag has been read. IsValid requires only List and Url.
 */
using System.Xml.Serialization;
using Newtonsoft.Json;
using System;

namespace AdsHelper
{
    public class SearchPattern
    {
        /// <summary>
        /// Null means not yet computed. Each flag and its attribute name are filled together on the
        /// first read of the flag property.
        /// </summary>
        private bool? _doesImageHaveAttribute;
        private string _imageAttribute;
        private bool? _doesUrlHaveAttribute;
        private string _urlAttribute;

        [JsonProperty("list")]
        public string List { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

        public bool DoesUrlHaveAttribute
        {
            get
            {
                // This is parsed only once, so later changes to Url are not reflected, and Url
                // must be non-null at the first read. Example: in "//a/@href" the "/@" is at index
                // 3 and 3+2 < 9, so the attribute is "href". "/@href" (index 0) and "//a/@"
                // (nothing after it) both give false.
                if (_doesUrlHaveAttribute == null)
                {
                    var lastIndex = Url.LastIndexOf("/@");
                    if (lastIndex > 0 && lastIndex + 2 < Url.Length)
                    {
                        _doesUrlHaveAttribute = true;
                        _urlAttribute = Url.Substring(lastIndex + 2);
                    }
                    else
                    {
                        _doesUrlHaveAttribute = false;
                    }
                }
                return (bool)_doesUrlHaveAttribute;
            }
        }

        /// <summary>
        /// Stays null until DoesUrlHaveAttribute has been read and has found an attribute.
        /// </summary>
        public string UrlAttribute
        {
            get
            {
                return _urlAttribute;
            }
        }

        [JsonProperty("image")]
        public string Image { get; set; }

        public bool DoesImageHaveAttribute
        {
            get
            {
                if (_doesImageHaveAttribute == null)
                {
                    // Applies the same rule as for Url to Image, so "img/@src" yields "src".
                    var lastIndex = Image.LastIndexOf("/@");
                    if (lastIndex > 0 && lastIndex + 2 < Image.Length)
                    {
                        _doesImageHaveAttribute = true;
                        _imageAttribute = Image.Substring(lastIndex + 2);
                    }
                    else
                    {
                        _doesImageHaveAttribute = false;
                    }
                }
                return (bool)_doesImageHaveAttribute;
            }
        }

        public string ImageAttribute
        {
            get
            {
                return _imageAttribute;
            }
        }

        [JsonProperty("price")]
        public string Price { get; set; }

        [JsonProperty("city")]
        public string City { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }
        
        [JsonProperty("descriptions")]
        public string[] Descriptions { get; set; }

        [JsonProperty("date")]
        public string Date { get; set; }

        /// <summary>
        /// Only List and Url are checked, so the other patterns may be empty.
        /// </summary>
        public bool IsValid
        {
            get
            {
                if (string.IsNullOrEmpty(List))
                    return false;
                else if (string.IsNullOrEmpty(Url))
                    return false;

                return true;
            }
        }
    }
}
