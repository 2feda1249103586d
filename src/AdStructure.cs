/*
 * Holds one found ad for display, identified either by its URL or by an ID, together with a filter
 * title. The image URL is parsed into a Uri when it is set. The thumbnail bitmap is built from
 * that Uri on first access and reused afterwards.
 */
using System;
using System.Windows.Media.Imaging;

namespace AdsHelper
{
    public class AdStructure
    {
        public string City { get; set; }
        public string Date { get; set; }
        public string AdUrl { get; set; }
        public string Title { get; set; }
        public string Price { get; set; }
        public string ShortText { get; set; }
        public string AdId { get; private set; }
        public string StateColor { get; set; }

        private string _imageUriString;
        private Uri _imageUri = null;
        public string ImageUrl
        {
            get
            {
                return _imageUriString;
            }
            set
            {
                _imageUriString = value;
                // If parsing fails, _imageUri becomes null and Image then returns null.
                Uri.TryCreate(_imageUriString, UriKind.RelativeOrAbsolute, out _imageUri);
            }
        }

        public BitmapImage Image
        {
            get
            {
                if (string.IsNullOrEmpty(ImageUrl) || _imageUri == null)
                {
                    return null;
                }
                // The bitmap is created once and cached, so setting ImageUrl afterwards does not
                // rebuild it. DecodePixelWidth 120 decodes the image to 120 pixels wide, with the
                // height scaled to keep the aspect ratio, which limits memory per thumbnail.
                if (_image == null)
                {
                    _image = new BitmapImage();
                    _image.BeginInit();
                    _image.DecodePixelWidth = 120;
                    _image.UriSource = _imageUri;
                    _image.EndInit();
                }
                return _image;
            }
        }
        public bool IsFavorite { get; set; }

        public string FilterTitle { get; private set; }

        private BitmapImage _image;

        public AdStructure(string adUrl, string filterTitle)
        {
            AdUrl = adUrl;
            FilterTitle = filterTitle;
        }
        /// <summary>
        /// Sets only AdId and FilterTitle, so AdUrl stays null with this constructor. The other
        /// constructor leaves AdId null instead.
        /// </summary>
        public AdStructure(string adId, Portal portal, string filterTitle)
        {
            this.AdId = adId;
            FilterTitle = filterTitle;
        }
    }
}
