/*
 * Holds the built-in list of supported ad portals, each tagged with a country code in Category,
 * and looks a portal up by host. Filter windows bind a grouped view over this list and match
 * clipboard hosts against each Url.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace AdsHelper
{
    [XmlRoot("PortalsList")]
    [XmlInclude(typeof(Portal))]
    public class PortalCollection
    {
        /// <summary>
        /// Working list, kept out of the XML because PortalsArray carries the same data.
        /// </summary>
        [XmlIgnore]
        public List<Portal> portals;

        // The serializer sets an array through its setter, so a loaded list replaces the defaults
        // that the constructor fills in instead of being appended to them.
        [XmlArray("PortalsArray")]
        [XmlArrayItem("PotalObject")]
        public Portal[] PortalsArray { get { return portals.ToArray(); } set { portals = new List<Portal>(value); } }
        /// <summary>
        /// DisplayName and Url differ only for latauto.lv, whose Url is latauto.tvnet.lv. Code
        /// drops the dots from DisplayName, so autobilis.lt becomes autobilislt, which the filter
        /// window checks for.
        /// </summary>
        public PortalCollection()
        {
            portals = new List<Portal>();
            portals.Add(new Portal("skelbiu.lt", "skelbiu.lt", "LT"));
            portals.Add(new Portal("alio.lt", "alio.lt", "LT"));
            portals.Add(new Portal("autoplius.lt", "autoplius.lt", "LT"));
            portals.Add(new Portal("autogidas.lt", "autogidas.lt", "LT"));
            portals.Add(new Portal("plius.lt", "plius.lt", "LT"));
            portals.Add(new Portal("aruodas.lt", "aruodas.lt", "LT"));
            portals.Add(new Portal("autobilis.lt", "autobilis.lt", "LT"));
            portals.Add(new Portal("gaspedaal.nl", "gaspedaal.nl", "NL"));
            portals.Add(new Portal("autowereld.nl", "autowereld.nl", "NL"));
            portals.Add(new Portal("marktplaats.nl", "marktplaats.nl", "NL"));
            portals.Add(new Portal("lacentrale.fr", "lacentrale.fr", "FR"));
            portals.Add(new Portal("leboncoin.fr", "leboncoin.fr", "FR"));
            portals.Add(new Portal("ss.lv", "ss.lv", "LV"));
            portals.Add(new Portal("auto24.lv", "auto24.lv", "LV"));
            portals.Add(new Portal("latauto.lv", "latauto.tvnet.lv", "LV"));
            portals.Add(new Portal("auto.lv", "auto.lv", "LV"));
            portals.Add(new Portal("auto24.ee", "auto24.ee", "EE"));
            portals.Add(new Portal("autobazar.cz", "autobazar.cz", "CZ"));
            portals.Add(new Portal("auto.bazos.cz", "auto.bazos.cz", "CZ"));
            portals.Add(new Portal("auto.bazos.sk", "auto.bazos.sk", "SK"));
            portals.Add(new Portal("mobile.de", "mobile.de", "DE"));
            portals.Add(new Portal("ebay-kleinanzeigen.de", "ebay-kleinanzeigen.de", "DE"));
            portals.Add(new Portal("ebay.de", "ebay.de", "DE"));
            portals.Add(new Portal("blocket.se", "blocket.se", "SE"));
        }

        public bool TryFindByUrl(string url, out Portal portal)
        {
            portal = null;
            for (int i = 0; i < portals.Count; i++)
            {
                if (portals[i].Url == url)
                {
                    portal = portals[i];
                    return true;
                }
            }
            return false;
        }
    }
}
