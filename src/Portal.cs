using System;
using System.Xml.Serialization;

namespace AdsHelper
{
    [XmlRoot("Portal")]
    public class Portal
    {
        /// <summary>
        /// Wep portal display name
        /// </summary>
        public string DisplayName { get; set; }
        /// <summary>
        /// Web portal address
        /// </summary>
        public string Url { get; set; }
        /// <summary>
        /// the category this site belongs to
        /// </summary>
        public string Category { get; set; }
        /// <summary>
        /// Web portal base ads url
        /// </summary>
        public string BaseUrl { get { return "http://www." + Url; } }
        /// <summary>
        /// returns Display name without '.'. Can be used as a portal url key
        /// </summary>
        public string Code { get { return DisplayName.Replace(".", ""); } }

        public Portal(string displayName, string url, string category) { DisplayName = displayName; Url = url; Category = category; }
        public Portal() { }
    }
}
