/*
 * One saved ad-search filter, serialized to XML, with its check period kept in minutes.
 */
using System;
using System.Drawing.Imaging;
using System.Xml.Serialization;

namespace AdsHelper
{
    [Serializable]
    [XmlRoot("FilterStructure")]
    public class FilterStructure
    {        
        public string Title { get; set; }
        public Portal Portal { get; set; }
        public string Url { get; set; }
        public bool ShowImages { get; set; }
        public decimal AdsCheckPeriodD { get; set; }
        /// <summary>
        /// Minutes times 60000, truncated toward zero: 1.5 gives 90000.
        /// </summary>
        public int AdsCheckPeriodMS { get { return decimal.ToInt32(AdsCheckPeriodD * 60000); } }
        public int Id { get; set; }
    }
}
