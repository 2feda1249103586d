/*
 * Polls classified-ad listing pages and reports only the ads that appeared since the previous
 * pass. StartChecking picks a hand-written scraper by the filter's portal host, or falls back to
 * parsePage, which reads XPath patterns fetched from a server and cached per portal code. Each
 * scraper runs a loop on the calling thread until it returns or throws. A pass loads the page,
 * walks the ad nodes in page order, stops at the id remembered from the last pass, raises
 * GetRecentAdsCompleted with the ads found before it and sleeps for the filter's period.
 * Exceptions reach StartChecking, which logs them and raises ErrorOccured; some scrapers raise
 * ErrorOccured themselves and stop when the list cannot be found.
 */
using System;
using System.Threading;
using System.Xml.XPath;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Reflection;
using System.Linq;
using HtmlAgilityPack;


namespace AdsHelper
{
    /// <summary>
    /// Signature of the event that carries one polling pass's ads. The handler receives the Core
    /// instance as sender and the list wrapped in GetRecentAdsCompletedEventArgs.
    /// </summary>
    public delegate void GetRecentAdsCompletedDelegate(object sender, GetRecentAdsCompletedEventArgs e);
    /// <summary>
    /// Signature of the error event. The handler receives the Core instance and either an exception
    /// built here with a localized message or one caught from a scraper or the pattern fetch.
    /// </summary>
    public delegate void ReportErrorDelegate(object sender, Exception ex);

    /// <summary>
    /// Holds the per-portal scrapers and the shared pattern cache. The only state kept between
    /// calls is the searchPatterns dictionary, which is guarded by a lock. Each scraper keeps its
    /// lastId in locals, so several filters can poll through one instance without seeing each
    /// other's progress.
    /// </summary>
    internal class Core
    {
        /// <summary>
        /// Raised at the end of a polling pass with the ads that pass found. Every scraper calls it
        /// without a null check, so a handler must be attached before StartChecking runs. Otherwise
        /// the call throws, and StartChecking's catch logs and reports the exception, which ends
        /// that filter.
        /// </summary>
        public event GetRecentAdsCompletedDelegate GetRecentAdsCompleted;
        /// <summary>
        /// Raised on whatever thread runs StartChecking. It is always raised behind a null test,
        /// either through reportError or directly where a scraper or the pattern fetch gives up.
        /// </summary>
        public event ReportErrorDelegate ErrorOccured;
        /// <summary>
        /// One static log4net logger for the class, named after Core's type through reflection. It
        /// receives every caught exception, including aborts that are never passed on to
        /// ErrorOccured.
        /// </summary>
        private static readonly log4net.ILog log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Lazily filled cache of deserialized SearchPattern objects keyed by portal code. Only
        /// parsePage uses it. It locks on the dictionary itself for the second existence test, the
        /// Add and the read; the first ContainsKey probe runs outside the lock.
        /// </summary>
        Dictionary<string, SearchPattern> searchPatterns;

        /// <summary>
        /// Constructor
        /// </summary>
        public Core()
        {
            // Starts empty; a portal's patterns are fetched the first time parsePage runs for its
            // code, not here.
            searchPatterns = new Dictionary<string, SearchPattern>();
        }

        /// <summary>
        /// Collapses each run of whitespace into one ASCII space and drops leading whitespace,
        /// using the ToCharArray copy as both source and target. The write index src never passes
        /// the read index i, so a write never overwrites a char that has not been read yet.
        /// Example: tab, space, Hello, two no-break spaces, world, space, newline becomes "Hello
        /// world " with one trailing space. The leading pair is dropped because src is 0, and the
        /// second no-break space and the newline are dropped because a space was just written. Null
        /// input throws at input.Length; empty input returns an empty string.
        /// </summary>
        public static string RemoveInPlaceCharArray(string input)
        {
            // src is both the count of kept chars and the length of the result.
            int len = input.Length, src = 0;
            char[] dst = input.ToCharArray();

            for (int i = 0; i < len; i++)
            {
                var ch = dst[i];
                // The cases are the Unicode space separators, the line and paragraph separators,
                // and the control whitespace from tab to carriage return plus next line. Any other
                // char, including zero-width spaces that are not listed, is copied unchanged.
                switch (ch)
                {
                case '\u0020':
                case '\u00A0':
                case '\u1680':
                case '\u2000':
                case '\u2001':
                case '\u2002':
                case '\u2003':
                case '\u2004':
                case '\u2005':
                case '\u2006':
                case '\u2007':
                case '\u2008':
                case '\u2009':
                case '\u200A':
                case '\u202F':
                case '\u205F':
                case '\u3000':
                case '\u2028':
                case '\u2029':
                case '\u0009':
                case '\u000A':
                case '\u000B':
                case '\u000C':
                case '\u000D':
                case '\u0085':
                    // A space is written only when something has already been kept and the last
                    // kept char is not a space. This drops whitespace at the start and folds runs.
                    // Every space in the output comes through this branch, because the ASCII space
                    // is also a listed case, so the dst[src - 1] test sees each run's space.
                    if (src > 0 && dst[src - 1] != ' ')
                        dst[src++] = ' ';
                    break;
                default:
                    dst[src++] = ch;
                    break;
                }
            }
            // Only the first src chars hold the result; the rest of dst still holds input that was
            // read past.
            return new string(dst, 0, src);
        }

        /// <summary>
        /// Paima šablonus iš serverio
        /// </summary>
        /// <param name="portalCode">Portalo kodas</param>
        private SearchPattern getSearchPatterns(String portalCode)
        {
            // The SearchPatternsURL setting is used as a format string with the portal code as its
            // first argument, and the response body is taken as JSON text.
            var query = new WebQuery();
            String JSONObject = query.Get(String.Format(AdsHelper.Properties.Settings.Default.SearchPatternsURL, portalCode));
                        
            // An empty body or the JSON literal null means there are no patterns for that code.
            // The exception goes to parsePage's catch, which stores nothing in the cache, so a
            // later start of a filter for the same code asks the server again.
            if(String.IsNullOrEmpty(JSONObject) || JSONObject == "null") throw new Exception("Nepavyko gauti šablonų iš serverio portalui [" + portalCode + "]. Pranešti apie klaidą?");

            // Json.NET errors are not caught here; they reach the same catch in parsePage as the
            // empty-response case.
            return JsonConvert.DeserializeObject<SearchPattern>(JSONObject);
        }
        
        /// <summary>
        /// Pradeda skelbimų tikrinimą
        /// </summary>
        public void StartChecking(FilterStructure filter)
        {
            // Each branch runs a polling loop that does not return while pages parse, so this call
            // blocks its thread for the life of the filter. It returns only when a scraper gives
            // up or throws.
            try {
                // Dispatch is by exact host string in Portal.Url. Some hosts share a scraper, so
                // they are read with the same XPath paths: auto24.lv and auto24.ee, autoplius.lt
                // and latauto.tvnet.lv, and the two bazos hosts. Any other host goes to the
                // pattern-driven parsePage, keyed by Portal.Code instead of the host.
                switch (filter.Portal.Url)
                {
                    case "skelbiu.lt":
                        GetSkelbiuLTRecent(filter);
                        break;
                    
                    case "autoplius.lt":
                        GetAutopliusLTRecent(filter);
                        break;

                    case "autogidas.lt":
                        GetAutogidasLTRecent(filter);
                        break;

                    case "alio.lt":
                        GetAlioLTRecent(filter);
                        break;

                    case "gaspedaal.nl":
                        getGasPedaalNLRecent(filter);
                        break;

                    case "autowereld.nl":
                        getAutoWereldNLRecent(filter);
                        break;
                    case "marktplaats.nl":
                        getMarktplaatsNL(filter);
                        break;
                    case "plius.lt":
                        getPliusLTRecent(filter);
                        break;
                    case "autoscout24.de":
                        getAutoScout24DERecent(filter);
                        break;
                    case "lacentrale.fr":
                        getLacentraleFRRecent(filter);
                        break;
                    case "mobile.de":
                        getMobileDERecent(filter);
                        break;
                    case "ss.lv":
                        getSSLVRecent(filter);
                        break;
                    case "auto24.lv":
                        getAuto24LVRecent(filter);
                        break;
                    // Routed to the autoplius.lt scraper, so this host must serve the same
                    // auto-list anchors and id format in its links.
                    case "latauto.tvnet.lv":
                        GetAutopliusLTRecent(filter);
                        break;
                    case "auto.lv":
                        getAutoLVRecent(filter);
                        break;
                    case "auto24.ee":
                        getAuto24LVRecent(filter);
                        break;
                    case "autobazar.cz":
                        getAutobazarCZRecent(filter);
                        break;
                    case "sauto.cz":
                        getSautoCZRecent(filter);
                        break;
                    case "auto.bazos.cz":
                        getAutoBazosCZRecent(filter);
                        break;
                    case "auto.bazos.sk":
                        getAutoBazosCZRecent(filter);
                        break;
                    case "leboncoin.fr":
                        getLeboncoinFR(filter);
                        break;
                    case "ebay.de":
                        getEbayDE(filter);
                        break;
                    case "ebay-kleinanzeigen.de":
                        getEbayKleinanzeigenDE(filter);
                        break;
                    // A host without a case here needs patterns on the server under its portal
                    // code; otherwise parsePage reports the failed fetch and stops.
                    default:
                        parsePage(filter);
                        break;
                }
            }
            catch (Exception e)
            {
                // The exception is logged before the abort test, so aborts still appear in the
                // log. The runtime raises a ThreadAbortException again when this catch ends, so
                // the thread still stops.
                log.Error(e);
                // A removed filter's thread is aborted, and that is no error to show.
                if (!(e is ThreadAbortException))
                    reportError(e);
            }
        }

        /// <summary>
        /// Generic scraper driven by a SearchPattern. List selects the ad nodes; Url, Title, Price,
        /// City, Date, each Descriptions entry and Image are XPaths evaluated relative to one ad
        /// node. A null field means that piece of data is not read. Ads are identified by the value
        /// of the link attribute rather than a parsed id, so lastUrl plays the part lastId plays in
        /// the other scrapers.
        /// </summary>
        private void parsePage(FilterStructure filter)
        {
            // Unlocked probe, so a pattern that is already cached skips the lock and the network
            // call.
            if(!searchPatterns.ContainsKey(filter.Portal.Code))
            {
                try
                {
                    // The second check inside the lock matters when two filters for the same new
                    // portal start together. The thread that waited finds the entry the first one
                    // added, and skips both the fetch and a Dictionary.Add that would throw on the
                    // duplicate key. The fetch runs while the lock is held, so other portals'
                    // first lookups wait behind it.
                    lock(searchPatterns) 
                    {
                        if (!searchPatterns.ContainsKey(filter.Portal.Code))
                            searchPatterns.Add(filter.Portal.Code, getSearchPatterns(filter.Portal.Code));
                    }
                }
                catch (Exception ex)
                {
                    // A failed fetch or deserialization ends this filter after one log entry and
                    // one ErrorOccured. Nothing is rethrown, so StartChecking does not report it
                    // again.
                    log.Error(ex);
                    ErrorOccured?.Invoke(this, ex);
                    return;
                }
            }

            SearchPattern sp;
            // The read takes the same lock as the writes, because a Dictionary must not be read
            // while another thread is adding to it.
            lock(searchPatterns)
                sp = searchPatterns[filter.Portal.Code];
            // One HtmlWeb instance serves every pass of this filter.
            HtmlWeb web = new HtmlWeb();
            string lastUrl = string.Empty;


            // Each pass reloads filter.Url. The stop at lastUrl treats page order as newest first:
            // everything above the remembered URL counts as new.
            while(true)
            {
                HtmlDocument doc = web.Load(filter.Url);
                HtmlNodeCollection listElements = doc.DocumentNode.SelectNodes(sp.List);
                HtmlNode el;
                // A missing list means the List pattern found nothing on the page. The filter is
                // reported and stopped instead of being retried on the next pass.
                if (listElements == null)
                {
                    ErrorOccured?.Invoke(this, new Exception("Nepavyko surasti skelbimų sarašo [" + filter.Portal.DisplayName + "]. Praneškite apie klaidą"));
                    return;
                }

                // A fresh list per pass, so each event carries only that pass's ads.
                List<AdStructure> adList = new List<AdStructure>();
                int index = 0;
                // skip counts nodes that yielded no ad, so index + skip equals the number of nodes
                // handled so far.
                int skip = 0;
                // tmpLastUrl holds the URL of the first usable ad of this pass. It is copied to
                // lastUrl either when the remembered URL is met or when the walk reaches the last
                // node.
                string tmpLastUrl = String.Empty;
                for (int i = 0; i < listElements.Count; ++i)
                {
                    HtmlNode item = listElements[i];
                    HtmlNode aElement = item.SelectSingleNode(sp.Url);
                    // A node is unusable when it has no link, or when the pattern says the link
                    // carries an attribute and that attribute is absent. Such nodes only add to
                    // skip.
                    if (aElement == null || ( sp.DoesUrlHaveAttribute && aElement.Attributes[sp.UrlAttribute] == null ))
                    {
                        ++skip;
                        // A skipped node can be the last one. Committing here still updates
                        // lastUrl for a page whose final node yields no ad.
                        if (index + skip == listElements.Count)
                        {
                            lastUrl = tmpLastUrl;
                        }
                        continue;
                    }
                    // The ad is keyed by the value of UrlAttribute and carries the filter's title,
                    // so handlers can tell which filter found it.
                    AdStructure ad = new AdStructure(aElement.Attributes[sp.UrlAttribute].Value, filter.Title);
                    // The first usable ad of the pass becomes the candidate newest URL; index
                    // stays 0 until an ad has been added.
                    if (index == 0 || tmpLastUrl == string.Empty) tmpLastUrl = ad.AdUrl;
                    // Meeting the URL remembered from the last pass means this node and all below
                    // it were already reported. The walk stops and this pass's newest URL is
                    // remembered instead. Example: pass one sees A, B, C, reports all three and
                    // remembers A; pass two sees D, A, B, C, reports only D and remembers D.
                    if(lastUrl == ad.AdUrl) 
                    {
                        lastUrl = tmpLastUrl;
                        break;
                    }
                    // lastUrl is still empty only on a filter's first pass, so that pass marks
                    // every ad White. Later passes reach this line only with unseen ads and mark
                    // them Red.
                    if (lastUrl == string.Empty)
                    {
                        ad.StateColor = "White";
                    }
                    else
                    {
                        ad.StateColor = "Red";
                    }

                    // Without a Title pattern the link text itself is the title. Whitespace is
                    // folded either way, so markup spread over several lines gives a one-line
                    // title.
                    if (sp.Title == null) {
                        ad.Title = RemoveInPlaceCharArray(aElement.InnerText);
                    } else {
                        el = item.SelectSingleNode(sp.Title);
                        if(el != null) ad.Title = RemoveInPlaceCharArray(el.InnerText);
                    }

                    // Price, City and Date are copied raw, without whitespace folding. A null
                    // pattern or a node that is not found leaves the field unset.
                    el = sp.Price == null ? null : item.SelectSingleNode(sp.Price);
                    if(el != null) ad.Price = el.InnerText;

                    el = sp.City == null ? null : item.SelectSingleNode(sp.City);
                    if(el != null) ad.City = el.InnerText;

                    el = sp.Date == null ? null : item.SelectSingleNode(sp.Date);
                    if (el != null) ad.Date = el.InnerText;

                    // Each matching description fragment is folded and appended with a comma and
                    // space. ShortText therefore ends in a separator whenever at least one
                    // fragment matched, and stays unset when none did.
                    if(sp.Descriptions != null)
                    {
                        foreach (string desc in sp.Descriptions) {
                            el = item.SelectSingleNode(desc);
                            if(el != null) ad.ShortText += RemoveInPlaceCharArray(el.InnerText) + ", ";
                        }
                    }

                    // Paveikslelio paieska
                    if(filter.ShowImages && sp.Image != null)
                    {
                        // The image is read only when the filter wants images and the pattern has
                        // an Image path. The pattern must also flag an attribute, and the node
                        // must carry it; in any other case ImageUrl stays unset.
                        el = item.SelectSingleNode(sp.Image);
                        if (el != null && sp.DoesImageHaveAttribute && el.Attributes[sp.ImageAttribute] != null)
                            ad.ImageUrl = el.Attributes[sp.ImageAttribute].Value;
                    }

                    adList.Add(ad);
                    index += 1;
                    // index + skip reaches the node count only when the walk got to the end
                    // without meeting lastUrl. The whole page was then new, and its first URL is
                    // remembered.
                    if (index + skip == listElements.Count)
                    {
                        lastUrl = tmpLastUrl;
                    }
                }
                // Fires on every pass that found the list, with an empty list when nothing was
                // new.
                GetRecentAdsCompleted(this, new GetRecentAdsCompletedEventArgs(adList));
                // The pause between passes, in milliseconds. The loop ends only through the
                // returns above or an exception.
                Thread.Sleep(filter.AdsCheckPeriodMS);
            }
        }

        /// <summary>
        /// Scraper for the ebay-kleinanzeigen.de result table. The id is the link's href up to its
        /// last slash, and AdUrl is BaseUrl followed by the full href. ShortText is built from the
        /// main paragraph and its spans, and City is what remains of the details section once the
        /// price is cut out. A page without the result table is skipped silently and polled again.
        /// </summary>
        private void getEbayKleinanzeigenDE(FilterStructure filter)
        {
            HtmlWeb web = new HtmlWeb();
            // lastId is the newest id of the previous pass. It stays empty until a pass commits
            // one, which is what makes the first pass mark its ads White.
            string lastId = string.Empty;

            while (true)
            {
                HtmlDocument doc = web.Load(filter.Url);

                // One article per list item of the result table; other markup is not visited at
                // all.
                var adNodes = doc.DocumentNode.SelectNodes("//ul[@id='srchrslt-adtable']/li/article");
                // Without the table there is no event and no error; the loop just sleeps and loads
                // again.
                if (adNodes != null)
                {
                    List<AdStructure> adList = new List<AdStructure>();
                    int index = 0;
                    int skip = 0;
                    // tmp_lastId collects the id of the first usable article and is committed at
                    // the stop point or at the end of the list.
                    string tmp_lastId = string.Empty;
                    foreach (HtmlNode newNode in adNodes)
                    {

                        HtmlNode aElement = newNode.SelectSingleNode("section/h2/a");
                        // An article with no heading link counts as skipped, and the end-of-list
                        // commit still runs if it was the last one.
                        if (aElement == null)
                        {
                            ++skip;
                            if (index + skip == adNodes.Count)
                            {
                                lastId = tmp_lastId;
                            }
                            continue;
                        }
                        string temp = aElement.Attributes["href"].Value;
                        
                        // The id is the text before the last slash. Example: a/b/c gives a/b. An
                        // href with no slash, or with one only at position 0, counts as skipped.
                        int pos = temp.LastIndexOf('/');

                        if(pos <= 0)
                        {
                            ++skip;
                            if (index + skip == adNodes.Count)
                            {
                                lastId = tmp_lastId;
                            }
                            continue;
                        }


                        // The three-argument constructor takes the id, the portal and the filter
                        // title. parsePage uses a two-argument form keyed by URL instead.
                        AdStructure ad = new AdStructure(temp.Substring(0, pos), filter.Portal, filter.Title);
                        ad.Title = aElement.InnerText;

                        // AdUrl is replaced with BaseUrl followed by the raw href, while the id
                        // keeps only the part before the last slash.
                        ad.AdUrl = filter.Portal.BaseUrl + aElement.Attributes["href"].Value;

                        if (index == 0 || tmp_lastId == string.Empty) tmp_lastId = ad.AdId;

                        // Same stop rule as the other scrapers: the previous pass's newest id ends
                        // this pass, and this pass's newest id replaces it.
                        if (lastId == ad.AdId)
                        {
                            lastId = tmp_lastId;
                            break;
                        }
                        if (lastId == string.Empty)
                        {
                            ad.StateColor = "White";
                        }
                        else
                        {
                            ad.StateColor = "Red";
                        }

                        // The paragraph text becomes ShortText. Each span inside that paragraph is
                        // then put in front of it with a comma, so the last span ends up first.
                        // Example: text T with spans S1 and S2 gives S2, S1, T.
                        aElement = newNode.SelectSingleNode("section[@class='aditem-main']/p");if (aElement != null)
                        {
                            ad.ShortText = aElement.InnerText; 
                        }
                        
                        HtmlNodeCollection tempList = newNode.SelectNodes("section[@class='aditem-main']/p/span");
                        if (tempList != null)
                        {
                            foreach(HtmlNode node in tempList)
                            {
                                ad.ShortText = node.InnerText + ", " + ad.ShortText; 
                            }
                        }

                        aElement = newNode.SelectSingleNode("section[@class='aditem-details']/strong");
                        if (aElement != null)
                        {
                            // Price is the bold text of the details section and is kept raw.
                            ad.Price = aElement.InnerText;
                        }

                        aElement = newNode.SelectSingleNode("section[@class='aditem-details']");
                        if(aElement != null && !String.IsNullOrEmpty(ad.Price)) {
                            // City comes from the whole details section. The price text and double
                            // quotes are removed, leading whitespace is stripped, and the
                            // remaining whitespace runs fold to one space. Example: newline, two
                            // spaces, 100 €, newline, two spaces, P becomes P. The step runs only
                            // when a price was found, because String.Replace throws on an empty
                            // search string.
                            ad.City = Regex.Replace(Regex.Replace(aElement.InnerText.Replace(ad.Price,"").Replace("\"",""),"^\\s+",""),"\\s+"," ");
                        }

                        aElement = newNode.SelectSingleNode("section[@class='aditem-addon']");
                        if (aElement != null)
                        {
                            // Only leading whitespace is stripped from the date; inner and
                            // trailing whitespace stay.
                            ad.Date = Regex.Replace(aElement.InnerText,"^\\s+","");
                        }

                        // Paveikslelio paieska
                        if (filter.ShowImages)
                        {
                            aElement = newNode.SelectSingleNode("section[@class='aditem-image']/div");
                            // The image address comes from the container div's data-imgsrc
                            // attribute, not from an img src, and is stored only when that
                            // attribute exists.
                            if (aElement != null && aElement.Attributes["data-imgsrc"] != null)
                                ad.ImageUrl = aElement.Attributes["data-imgsrc"].Value;
                        }


                        adList.Add(ad);
                        index += 1;
                        // Reaching the count here means every article was handled without meeting
                        // lastId, so the first id of the page becomes lastId.
                        if (index + skip == adNodes.Count)
                        {
                            lastId = tmp_lastId;
                        }
                    }
                
                    // Raised only when the result table was found. Invoke without ?. throws when
                    // no handler is attached.
                    GetRecentAdsCompleted.Invoke(this, new GetRecentAdsCompletedEventArgs(adList));
                }
                Thread.Sleep(filter.AdsCheckPeriodMS);
            }
        }

        /// <summary>
        /// Scraper for ebay.de result items. Each item's link supplies both AdUrl (the full href)
        /// and the id, which is the href from hash= to its end. Two links therefore count as the
        /// same ad when they differ only before that point. Items without a usable link count as
        /// skipped, and a page without items is polled again silently.
        /// </summary>
        private void getEbayDE(FilterStructure filter)
        {
            HtmlWeb web = new HtmlWeb();
            string lastId = string.Empty;

            while (true)
            {
                HtmlDocument doc = web.Load(filter.Url);

                // Matches li elements whose class attribute is exactly s-item; an li with extra
                // classes is not selected.
                var adNodes = doc.DocumentNode.SelectNodes("//li[@class='s-item']");
                if (adNodes != null)
                {
                    List<AdStructure> adList = new List<AdStructure>();
                    int index = 0;
                    int skip = 0;
                    string tmp_lastId = string.Empty;
                    foreach (HtmlNode newNode in adNodes)
                    {

                        // contains() is used because the link's class attribute holds more than
                        // one class. Items with no link or no href count as skipped.
                        HtmlNode aElement = newNode.SelectSingleNode(".//a[contains(@class,'s-item__link')]");
                        if (aElement == null || aElement.Attributes["href"] == null)
                        {
                            ++skip;
                            if (index + skip == adNodes.Count)
                            {
                                lastId = tmp_lastId;
                            }
                            continue;
                        }
                        string temp = aElement.Attributes["href"].Value;

                        // pos <= 0 rejects both a missing hash= and one at the very start of the
                        // href. Example: x?hash=abc gives the id hash=abc, marker included.
                        int pos = temp.IndexOf("hash=");

                        if (pos <= 0)
                        {
                            ++skip;
                            if (index + skip == adNodes.Count)
                            {
                                lastId = tmp_lastId;
                            }
                            continue;
                        }

                        AdStructure ad = new AdStructure(temp.Substring(pos), filter.Portal, filter.Title);

                        // Only CRLF pairs are removed from the title; lone line feeds and
                        // surrounding spaces remain.
                        ad.Title = aElement.InnerText.Replace("\r\n","");
                        ad.AdUrl = temp;

                        // Only index 0 sets tmp_lastId. Skipped items raise skip, not index, so
                        // this still picks the first usable item.
                        if (index == 0) tmp_lastId = ad.AdId;

                        if (lastId == ad.AdId)
                        {
                            lastId = tmp_lastId;
                            break;
                        }

                        // First pass marks White, later passes mark the unseen items Red.
                        if (lastId == string.Empty)
                        {
                            ad.StateColor = "White";
                        }
                        else
                        {
                            ad.StateColor = "Red";
                        }

                        aElement = newNode.SelectSingleNode(".//div[@class='s-item__price']");
                        if (aElement != null)
                        {
                            // Price is the raw text of the price div, which may include currency
                            // and range text.
                            ad.Price = aElement.InnerText;
                        }

                        aElement = newNode.SelectSingleNode(".//div[@class='s-item__summary']");
                        if (aElement != null)
                        {
                            ad.ShortText = aElement.InnerText;
                        }

                        // The date is the clipped span inside the time div, whose class attribute
                        // only has to contain s-item__time.
                        aElement = newNode.SelectSingleNode(".//div[contains(@class,'s-item__time')]/span[@class='clipped']");
                        if (aElement != null)
                        {
                            ad.Date = aElement.InnerText;
                        }


                        // Paveikslelio paieska
                        if (filter.ShowImages)
                        {
                            // With images on, the item image's src is stored as the image address.
                            aElement = newNode.SelectSingleNode(".//img[@class='s-item__image-img']");
                            if (aElement != null)
                                ad.ImageUrl = aElement.Attributes["src"].Value;
                        }


                        adList.Add(ad);
                        index += 1;
                        if (index + skip == adNodes.Count)
                        {
                            lastId = tmp_lastId;
                        }
                    }

                    // Raised for each pass that found items, even when none were new.
                    GetRecentAdsCompleted.Invoke(this, new GetRecentAdsCompletedEventArgs(adList));
                }
                Thread.Sleep(filter.AdsCheckPeriodMS);
            }
        }

        /// <summary>
        /// Scraper for leboncoin.fr lists, where each ad is the anchor itself. The id is the file
        /// name between the href's last slash and last dot, the title comes from the anchor's title
        /// attribute, and the href is stored as AdUrl. Unlike most scrapers, a rejected anchor
        /// raises index instead of a separate skip counter.
        /// </summary>
        private void getLeboncoinFR(FilterStructure filter)
        {
            HtmlWeb web = new HtmlWeb();
            string lastId = string.Empty;
            HtmlDocument doc;


            while (true)
            {
                doc = web.Load(filter.Url);

                // The path requires exact class strings on both the section and the anchor. Any
                // change to those class lists leaves adNodes null, and the pass is skipped without
                // an error.
                var adNodes = doc.DocumentNode.SelectNodes("//section[@class='tabsContent block-white dontSwitch']/ul/li/a[@class='list_item clearfix trackable']");
                if (adNodes != null)
                {
                    List<AdStructure> adList = new List<AdStructure>();
                    int index = 0;
                    String tmp_lastId = string.Empty;
                    foreach (HtmlNode newNode in adNodes)
                    {
                        HtmlNode aElement = newNode;
                        // Every selected anchor is read for href here and for title below, without
                        // a presence test.
                        string temp = aElement.Attributes["href"].Value;
                        int lastslash = temp.LastIndexOf('/');
                        int lastpoint = temp.LastIndexOf('.');
                        // Rejects hrefs with no slash, no dot, or a last dot before the last
                        // slash. Example: /a/123.htm has its last slash at 2 and last dot at 6, so
                        // Substring(3, 6 - 2 - 1) gives 123.
                        if(lastslash <= 0 || lastpoint <= 0 || lastpoint < lastslash)
                        {
                            // Rejected anchors raise index, so index alone reaches adNodes.Count
                            // at the end of the list.
                            ++index;
                            continue;
                        }

                        AdStructure ad = new AdStructure(temp.Substring(lastslash + 1, lastpoint - lastslash - 1), filter.Portal, filter.Title);
                        ad.Title = aElement.Attributes["title"].Value;
                        ad.AdUrl = aElement.Attributes["href"].Value;

                        // Because rejected anchors raise index, index can already be above 0 at
                        // the first usable ad. The empty test on tmp_lastId still makes that ad
                        // the newest id of the pass.
                        if (index == 0 || tmp_lastId == string.Empty) tmp_lastId = ad.AdId;

                        if (lastId == ad.AdId) // Tikrina ar anksciau parekljas skelbimas sutampa su paskutiniu anksciau parsisiustu
                        {
                            lastId = tmp_lastId;
                            break;
                        }

                        if (lastId == string.Empty)
                        {
                            ad.StateColor = "White";
                        }
                        else
                        {
                            ad.StateColor = "Red";
                        }

                        //<h3 class="item_price">300 &euro;</h3>
                        aElement = newNode.SelectSingleNode(".//h3[@class='item_price']");
                        if (aElement != null)
                        {
                            // The &nbsp; and &euro; entities are replaced with a space and the
                            // euro sign before the text is trimmed.
                            ad.Price = aElement.InnerText.Replace("&nbsp;", " ").Replace("&euro;","€").Trim();
                        }

                        //<p class="item_supp">dans pages jaunes</p>
                        aElement = newNode.SelectSingleNode(".//aside[@class='item_absolute']/p[@class='item_supp']");
                        // Date is the trimmed text of the item_supp paragraph inside the aside.
                        if (aElement != null)
                        {
                            ad.Date = aElement.InnerText.Trim();
                        }

                        //<p class="item_supp">
                        //                           Scotch collecteur, 10 bornes 
                        //                      </p>
                        //<p class="item_supp">
                        //    77 Oise
                        //  </p>
                        //<p class="item_supp">
                        //    Il y'a 14 minutes
                        //  </p>
                        HtmlNodeCollection itemslist = newNode.SelectNodes(".//section/p[@class='item_supp']");
                        // Every item_supp paragraph under a section is appended with line feeds
                        // removed, trimmed, and followed by a semicolon and space, so ShortText
                        // ends in a separator.
                        if (itemslist != null)
                        {
                            foreach (HtmlNode innernode in itemslist)
                            {
                                ad.ShortText += innernode.InnerText.Replace("\n", "").Trim() + "; ";
                            }
                        }

                        // Paveikslelio paieska
                        if (filter.ShowImages)
                        {
                            aElement = newNode.SelectSingleNode(".//span[@class='item_imagePic']/span");
                            if (aElement != null && aElement.Attributes["data-imgsrc"] != null)
                                ad.ImageUrl = "http://" + aElement.Attributes["data-imgsrc"].Value.Replace("//","");
                        }


                        adList.Add(ad);
                        index += 1;
                        // index counts rejected and kept anchors alike, so reaching the count
                        // means the whole page was walked without meeting lastId.
                        if (index == adNodes.Count)
                        {
                            lastId = tmp_lastId;
                        }
                    }
                    GetRecentAdsCompleted.Invoke(this, new GetRecentAdsCompletedEventArgs(adList));
                }
                
                Thread.Sleep(filter.AdsCheckPeriodMS);
            
            }
        }

        /// <summary>
        /// Scraper for marktplaats.nl. It uses WebQuery instead of HtmlWeb so that cookies persist
        /// and the consent form can be posted. When a request lands on an address containing
        /// cookiewall, the form's target value is posted back and the returned HTML replaces the
        /// document. Articles without an item id and Topadvertentie listings are skipped. A page
        /// with no articles raises ErrorOccured and ends the filter.
        /// </summary>
        private void getMarktplaatsNL(FilterStructure filter)
        {
            var web = new WebQuery();
            // A fixed desktop browser user agent is sent with every request this WebQuery makes.
            web.UserAgent = "Mozilla/5.0 (Windows NT 6.3) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/50.0.2661.94 Safari/537.36";
            // Cookies are cleared once before the loop. Cookies gained from the consent post stay
            // for the following passes, so the consent page is only handled again when the site
            // asks for it.
            web.ClearCookies();

            string lastId = string.Empty;

            while (true)
            {
                HtmlDocument doc = new HtmlDocument();
                // WebQuery.Get returns the body as text, which is parsed into a fresh HtmlDocument
                // each pass.
                doc.LoadHtml(web.Get(filter.Url));
                // ResponseUri is the address after redirects, so a redirect to the consent page is
                // detected here.
                if(web.ResponseUri.AbsoluteUri.Contains("cookiewall"))
                {
                    HtmlNode targetUrl = doc.DocumentNode.SelectSingleNode("//input[@name='target']");
                    if (targetUrl != null && targetUrl.Attributes["value"] != null)
                    {
                        string target = targetUrl.Attributes["value"].Value;
                        // The asynchronous Post is waited on with GetAwaiter().GetResult(), which
                        // blocks this polling thread. A failure then surfaces as the original
                        // exception rather than an AggregateException.
                        doc.LoadHtml(web.Post(web.ResponseUri, new KeyValuePair<string, string>("target", target)).GetAwaiter().GetResult());
                    } else {
                        // Without the target field there is nothing to post, so the filter stops
                        // after a log entry. No ErrorOccured is raised on this path.
                        log.Error(new Exception("Could not get cookie page around for MarktplaatsNL"));
                        return;
                    }
                }
                var adNodes = doc.DocumentNode.SelectNodes("//article");
                // A page without articles raises ErrorOccured, and the break leaves the loop, so
                // the method and StartChecking return normally.
                if (adNodes == null)
                {
                    ErrorOccured?.Invoke(this, new Exception("Nepavyko surasti skelbimų sarašo [" + filter.Portal.DisplayName + "]. Praneškite apie klaidą"));
                    break;
                }
                List<AdStructure> adList = new List<AdStructure>();
                int index = 0;
                int skip = 0;
                string tmp_lastId = string.Empty;
                foreach (HtmlNode newNode in adNodes)
                {
                    // Only articles that carry data-item-id are ads; the attribute value is used
                    // as the id without parsing.
                    if (newNode.Attributes["data-item-id"] == null || newNode.Attributes["data-item-id"].Value == null)
                    {
                        ++skip;
                        if (index + skip == adNodes.Count)
                        {
                            lastId = tmp_lastId;
                        }
                        continue;
                    }
                    HtmlNode aElement = newNode.SelectSingleNode(".//span[@class='mp-listing-priority-product']");
                    // Articles labelled Topadvertentie count as skipped, so none of them is
                    // reported or taken as the newest id of the pass.
                    if (aElement != null && aElement.InnerText == "Topadvertentie")
                    {
                        ++skip;
                        if (index + skip == adNodes.Count)
                        {
                            lastId = tmp_lastId;
                        }
                        continue;
                    }

                    AdStructure ad = new AdStructure(newNode.Attributes["data-item-id"].Value, filter.Portal, filter.Title);
                    // index stays 0 until the first kept article, because skipped ones only raise
                    // skip.
                    if (index == 0) tmp_lastId = ad.AdId;

                    if (lastId == ad.AdId)
                    {
                        lastId = tmp_lastId;
                        break;
                    }
                    if (lastId == string.Empty)
                    {
                        ad.StateColor = "White";
                    }
                    else
                    {
                        ad.StateColor = "Red";
                    }

                    // <article class="mp-Listing mp-Listing--list-item mp-Listing--available-on-desktop " aria-labelledby="item-title-274223908 item-price-274223908" data-position="1" data-index="88" data-searchqueryid="ba7dd9bb-7f0a-4e68-bbcc-beaf1f277ec1" itemscope="" itemtype="http://schema.org/Product" data-item-id="274223908">
                    //<div class="mp-Listing-label-and-description-container">
                    //  <h2 class="heading">                                         <a href="/v/auto-s/alle-andere-automerken/m1000579628-isuzu-canyon-2-5-td-white-crew-cab-lo" data-listing-position="1" title="Isuzu Canyon 2.5 TD White Crew Cab &amp; LO" class="mp-listing-title" data-item-id="274223908">
                    //  <span class="mp-u-truncate-overflow"  itemprop="name">Isuzu Canyon 2.5 TD White Crew Cab &amp; LO</span>  
                    //</a></h2>
                    //  <span class="mp-listing-description">
                    //    Vraagprijs echt alleen voor handelaren,</span>
                    //</div>
                    HtmlNode aHeadingNode = newNode.SelectSingleNode(".//h2[@class='heading']/a");
                    // The heading link gives the relative AdUrl, and its span gives the title.
                    // Without a heading, both stay unset.
                    if(aHeadingNode != null)
                    {
                        ad.AdUrl = aHeadingNode.Attributes["href"].Value;
                        aHeadingNode = aHeadingNode.SelectSingleNode("span");
                        if(aHeadingNode != null) {
                            ad.Title = aHeadingNode.InnerText;
                        }
                    }
                    aElement = newNode.SelectSingleNode(".//span[@class='mp-listing-description']");
                    if (aElement != null)
                    {
                        ad.ShortText = aElement.InnerText;
                    }

                    //<div class="mp-Listing-price mp-text-price-label">
                    //  <span class="price-new">
                    //    € 8.500,-
                    //  </span>
                    //</div>
                    aElement = newNode.SelectSingleNode(".//span[@class='price-new']");
                    if (aElement != null)
                    {
                        // The price is trimmed first, and then the euro and no-break space
                        // entities are replaced.
                        ad.Price = aElement.InnerText.Trim().Replace("&euro;", "€").Replace("&nbsp;", " ");
                    }

                    //<span class="mp-listing-location">
                    //  <div class="location-name">Kinrooi</div>
                    //</span>
                    aElement = newNode.SelectSingleNode(".//div[@class='location-name']");
                    if (aElement != null)
                    {
                        // City is the location-name div's text, kept raw.
                        ad.City = aElement.InnerText;
                    }

                    // Paveikslelio paieska
                    if (filter.ShowImages)
                    {
                        aElement = newNode.SelectSingleNode(".//div[@class='listing-image']/img");
                        // Only an img with a src is used; the value is prefixed with http:, which
                        // turns a scheme-relative address into an absolute one.
                        if (aElement != null && aElement.Attributes["src"] != null)
                            ad.ImageUrl = "http:" + aElement.Attributes["src"].Value;
                    }

                    adList.Add(ad);
                    index += 1;
                    if (index + skip == adNodes.Count)
                    {
                        lastId = tmp_lastId;
                    }
                }

                // Raised on each pass that found articles, even when none of them were new.
                GetRecentAdsCompleted(this, new GetRecentAdsCompletedEventArgs(adList));
                Thread.Sleep(filter.AdsCheckPeriodMS);
            }
        }

        /// <summary>
        /// Scraper for the bazos hosts, which both use it. Each row of the listing table with a
        /// title link is an ad, and the id is the first path segment after /inzerat/. Price and
        /// place come from the second and third cells, but only in rows with exactly four cells. A
        /// page without the table is polled again without an error.
        /// </summary>
        private void getAutoBazosCZRecent(FilterStructure filter)
        {
            HtmlWeb web = new HtmlWeb();
            string lastId = string.Empty;
            HtmlDocument doc;

            while (true)
            {
                doc = web.Load(filter.Url);

                // The listing table also has rows without an ad title; those count as skipped.
                var adNodes = doc.DocumentNode.SelectNodes("//span[@class='vypis']/table/tr");
                if (adNodes != null)
                {
                    List<AdStructure> adList = new List<AdStructure>();
                    int index = 0;
                    int skip = 0;
                    string tmp_lastId = string.Empty;
                    foreach (HtmlNode newNode in adNodes)
                    {
                        HtmlNode aElement = newNode.SelectSingleNode("td/span[@class='nadpis']/a");
                        if(aElement == null)
                        {
                            ++skip;
                            if (index + skip == adNodes.Count)
                            {
                                lastId = tmp_lastId;
                            }
                            continue;
                        }
                        string temp = aElement.Attributes["href"].Value;
                        // Example: /inzerat/12345/name.php becomes 12345/name.php, whose first
                        // slash is at 5, so the id is 12345. A remainder that starts with a slash
                        // or has none counts as skipped.
                        temp = temp.Replace("/inzerat/", "");
                        int pos = temp.IndexOf('/');
                        if (pos <= 0)
                        {
                            ++skip;
                            if (index + skip == adNodes.Count)
                            {
                                lastId = tmp_lastId;
                            }
                            continue;
                        }
                        AdStructure ad = new AdStructure(temp.Substring(0, pos), filter.Portal, filter.Title);
                        ad.Title = aElement.InnerText;
                        // AdUrl is BaseUrl followed by the original href, not the shortened temp.
                        ad.AdUrl = filter.Portal.BaseUrl + aElement.Attributes["href"].Value;

                        // tmp_lastId is taken from the first kept row; skipped rows leave index at
                        // 0.
                        if (index == 0) tmp_lastId = ad.AdId;

                        if (lastId == ad.AdId)
                        {
                            lastId = tmp_lastId;
                            break;
                        }
                        if (lastId == string.Empty)
                        {
                            ad.StateColor = "White";
                        }
                        else
                        {
                            ad.StateColor = "Red";
                        }
                        aElement = newNode.SelectSingleNode("td/div[@class='popis']");
                        if (aElement != null)
                        {
                            ad.ShortText = aElement.InnerText;
                        }

                        HtmlNodeCollection aElements = newNode.SelectNodes("td");
                        // Price and City are read only from rows with exactly four cells. Other
                        // layouts leave both unset, and only the price is trimmed.
                        if(aElements != null && aElements.Count == 4) {
                            ad.Price = aElements[1].InnerText.Trim();
                            ad.City = aElements[2].InnerText;
                        }

                        // Paveikslelio paieska
                        if (filter.ShowImages)
                        {
                            aElement = newNode.SelectSingleNode("td/a/img");
                            // The src of the linked thumbnail is stored as is.
                            if (aElement != null)
                                ad.ImageUrl = aElement.Attributes["src"].Value;
                        }
                        adList.Add(ad);
                        index += 1;
                        if (index + skip == adNodes.Count)
                        {
                            lastId = tmp_lastId;
                        }
                    }
                
                    GetRecentAdsCompleted.Invoke(this, new GetRecentAdsCompletedEventArgs(adList));
                }
                Thread.Sleep(filter.AdsCheckPeriodMS);
            }
        }

        /// <summary>
        /// Scraper for sauto.cz. Each child div of the changingResults container that has an id
        /// attribute is an ad, whose id is that attribute with item_ removed. Div children without
        /// an id count as skipped. Price and three detail values come from a four-entry definition
        /// list.
        /// </summary>
        private void getSautoCZRecent(FilterStructure filter)
        {
            HtmlWeb web = new HtmlWeb();
            string lastId = string.Empty;
            HtmlDocument doc;

            while (true)
            {
                doc = web.Load(filter.Url);

                var adNodes = doc.DocumentNode.SelectNodes("//div[@id='changingResults']/div");
                if (adNodes != null)
                {
                    List<AdStructure> adList = new List<AdStructure>();
                    int index = 0;
                    int skip = 0;
                    string tmp_lastId = string.Empty;
                    foreach (HtmlNode newNode in adNodes)
                    {
                        if (newNode.Attributes["id"] != null && newNode.Attributes["id"].Value != null)
                        {
                            // Example: item_987 gives the id 987; an id without the prefix is used
                            // unchanged.
                            AdStructure ad = new AdStructure(newNode.Attributes["id"].Value.Replace("item_", ""), filter.Portal, filter.Title);

                            if (index == 0) tmp_lastId = ad.AdId;

                            if (lastId == ad.AdId)
                            {
                                lastId = tmp_lastId;
                                break;
                            }
                            if (lastId == string.Empty)
                            {
                                ad.StateColor = "White";
                            }
                            else
                            {
                                ad.StateColor = "Red";
                            }
                            // descendant-or-self lets the path start at this div itself. Title and
                            // relative link come from the anchor in its h2, and the link gets
                            // BaseUrl in front.
                            HtmlNode aElement = newNode.SelectSingleNode("descendant-or-self::div/h2/a");
                            if(aElement != null)
                            {
                                ad.AdUrl = filter.Portal.BaseUrl + aElement.Attributes["href"].Value;
                                ad.Title = aElement.InnerText;
                            }

                            HtmlNodeCollection aElements = newNode.SelectNodes("descendant-or-self::div/dl/dd");
                            // The definition list must hold exactly four values. The first is the
                            // price, and the other three are joined with commas into ShortText.
                            if (aElements != null && aElements.Count == 4)
                            {
                                ad.Price = aElements[0].InnerText;
                                ad.ShortText = aElements[1].InnerText + ", " + aElements[2].InnerText + ", " + aElements[3].InnerText;
                            }

                            // Paveikslelio paieska
                            if (filter.ShowImages)
                            {
                                aElement = newNode.SelectSingleNode(".//a/img");
                                if (aElement != null)
                                    ad.ImageUrl = aElement.Attributes["src"].Value;
                            }
                            adList.Add(ad);
                            index += 1;
                            
                            if (index + skip == adNodes.Count)
                            {
                                lastId = tmp_lastId;
                            }
                        }
                        else
                        {
                            ++skip;
                            if (index + skip == adNodes.Count)
                            {
                                lastId = tmp_lastId;
                            }
                        }
                    }
                
                    GetRecentAdsCompleted.Invoke(this, new GetRecentAdsCompletedEventArgs(adList));
                }
                Thread.Sleep(filter.AdsCheckPeriodMS);
            }
        }
        
        /// <summary>
        /// Scraper for autobazar.cz, where one ad spans two consecutive table rows. The row with a
        /// checkbox in its ch cell carries the id (the checkbox value), the title, the link and the
        /// description. The next row carries price, date and further text. The loop variable i is
        /// advanced by hand to consume that second row. Rows of neither kind are passed over
        /// without any counter.
        /// </summary>
        private void getAutobazarCZRecent(FilterStructure filter)
        {
            HtmlWeb web = new HtmlWeb();
            string lastId = string.Empty;
            HtmlDocument doc;

            while (true)
            {
                doc = web.Load(filter.Url);

                // Every tr on the page is taken, so the checkbox test below is what separates ad
                // rows from the rest.
                var adNodes = doc.DocumentNode.SelectNodes("//tr");
                if (adNodes != null)
                {
                    List<AdStructure> adList = new List<AdStructure>();
                    int index = 0;
                    string tmp_lastId = string.Empty;
                    for (int i = 0; i < adNodes.Count; ++i)
                    {
                        HtmlNode newNode = adNodes[i];
                        HtmlNode aElement = newNode.SelectSingleNode("td[@class='ch']/input");
                        // The checkbox value becomes the id as is.
                        if (aElement != null && aElement.Attributes["value"] != null && aElement.Attributes["value"].Value != null)
                        {
                            AdStructure ad = new AdStructure(aElement.Attributes["value"].Value, filter.Portal, filter.Title);
                            if (index == 0) tmp_lastId = ad.AdId;
                            if (lastId == ad.AdId)
                            {
                                lastId = tmp_lastId;
                                break;
                            }
                            if (lastId == string.Empty)
                            {
                                ad.StateColor = "White";
                            }
                            else
                            {
                                ad.StateColor = "Red";
                            }
                            aElement = newNode.SelectSingleNode("td[@class='vat']/a");
                            if(aElement != null) {
                                ad.AdUrl = aElement.Attributes["href"].Value;
                                ad.Title = aElement.InnerText;
                            }

                            HtmlNodeCollection aElements= newNode.SelectNodes("td[@class='vat']/div");
                            // With exactly three vat divs, the first and third go into ShortText
                            // around a comma and the second becomes City.
                            if (aElements != null && aElements.Count == 3)
                            {
                                ad.ShortText = aElements[0].InnerText;
                                ad.City = aElements[1].InnerText;
                                ad.ShortText += ", " + aElements[2].InnerText;
                            }

                            // Paveikslelio paieska
                            if (filter.ShowImages)
                            {
                                aElement = newNode.SelectSingleNode("td[@class='ob noba']/a/img");
                                if (aElement != null)
                                    ad.ImageUrl = aElement.Attributes["src"].Value;
                            }

                            // Moves to the partner row. If the first row was the last on the page,
                            // the ad is dropped, the pass's newest id is committed and the walk
                            // ends.
                            ++i;
                            if (i >= adNodes.Count)
                            {
                                lastId = tmp_lastId;
                                break;
                            }

                            newNode = adNodes[i];

                            // Price comes from the partner row's ce cell, with no-break space
                            // entities turned into spaces.
                            aElement = newNode.SelectSingleNode("td[@class='ce']/div");
                            if(aElement != null)
                                ad.Price = aElement.InnerText.Replace("&nbsp;"," ");
                            aElement = newNode.SelectSingleNode("td[@class='dt']");
                            if (aElement != null)
                                ad.Date = aElement.InnerText;
                            // Two optional bold values are each put in front of ShortText, so when
                            // both exist the span one ends up first.
                            aElement = newNode.SelectSingleNode("td[@class='dcap']/strong");
                            if (aElement != null)
                                ad.ShortText = aElement.InnerText + ", " + ad.ShortText;
                            aElement = newNode.SelectSingleNode("td[@class='dcap']/span/strong");
                            if (aElement != null)
                                ad.ShortText = aElement.InnerText.Replace("&nbsp;", " ") + ", " + ad.ShortText;

                            ++index;
                            adList.Add(ad);
                            // i points at the partner row and is at most Count - 1, so this fires
                            // only when the partner row is the last row. Example: with 10 rows and
                            // an ad in rows 8 and 9, i is 9, which equals 10 - 1, so the newest id
                            // is committed.
                            if (i >= adNodes.Count - 1)
                            {
                                lastId = tmp_lastId;
                            }
                        }
                    }
                
                    GetRecentAdsCompleted.Invoke(this, new GetRecentAdsCompletedEventArgs(adList));
                }
                Thread.Sleep(filter.AdsCheckPeriodMS);
            }
        }

        /// <summary>
        /// Scraper shared by auto24.lv and auto24.ee. Rows of the used-vehicle result table with at
        /// least eight cells are ads, and the id is the href text after its last slash. Fixed cell
        /// positions give the image (0), link and extras (1), a value put at the front of ShortText
        /// (3) and the price (7).
        /// </summary>
        private void getAuto24LVRecent(FilterStructure filter)
        {
            HtmlWeb web = new HtmlWeb();
            string lastId = string.Empty;
            HtmlDocument doc;

            while (true)
            {
                doc = web.Load(filter.Url);

                var adNodes = doc.DocumentNode.SelectNodes("//table[@id='usedVehiclesSearchResult']/tr");
                if (adNodes != null)
                {
                    List<AdStructure> adList = new List<AdStructure>();
                    int index = 0;
                    int skip = 0;
                    String tmp_lastId = string.Empty;
                    foreach (HtmlNode newNode in adNodes)
                    {
                        HtmlNodeCollection aElements = newNode.SelectNodes("td");
                        // Rows with fewer than eight cells, such as header rows, count as skipped.
                        if (aElements != null && aElements.Count >= 8)
                        {
                            AdStructure ad = null;
                            HtmlNode aElement = aElements[1].SelectSingleNode("a");
                            if (aElement != null)
                            {
                                string temp = aElement.Attributes["href"].Value;
                                int pos = temp.LastIndexOf('/');
                                if (pos > 0)
                                {
                                    // Example: /x/1234567 gives the id 1234567. AdUrl is BaseUrl
                                    // followed by the same href.
                                    ad = new AdStructure(temp.Substring(pos + 1), filter.Portal, filter.Title);
                                    ad.AdUrl = filter.Portal.BaseUrl + aElement.Attributes["href"].Value;
                                    ad.Title = aElement.InnerText;

                                    if (index == 0) tmp_lastId = ad.AdId;

                                    if (lastId == ad.AdId)
                                    {
                                        lastId = tmp_lastId;
                                        break;
                                    }
                                    if (lastId == string.Empty)
                                    {
                                        ad.StateColor = "White";
                                    }
                                    else
                                    {
                                        ad.StateColor = "Red";
                                    }
                                    
                                    aElement = aElements[1].SelectSingleNode("div[@class='extra']");
                                    if(aElement != null)
                                    {
                                        ad.ShortText = aElement.InnerText.Replace("&nbsp;", " ");
                                    }
                                    // The price cell's text is taken with only the &nbsp; entity
                                    // replaced.
                                    ad.Price = aElements[7].InnerText.Replace("&nbsp;", " ");

                                    // Cell 3's text is put before the extras with a comma. Without
                                    // an extras div the result ends in a comma and space.
                                    ad.ShortText = aElements[3].InnerText + ", " + ad.ShortText;
                                    
                                    // Paveikslelio paieska
                                    if (filter.ShowImages)
                                    {
                                        aElement = aElements[0].SelectSingleNode("a/img");
                                        if (aElement != null)
                                            ad.ImageUrl = aElement.Attributes["src"].Value;
                                    }
                                    adList.Add(ad);
                                    index += 1;
                                    if (index + skip == adNodes.Count)
                                    {
                                        lastId = tmp_lastId;
                                    }
                                }
                            }
                        }
                        else
                        {
                            ++skip;
                            if (index + skip == adNodes.Count)
                            {
                                lastId = tmp_lastId;
                            }
                        }
                    }
                
                    GetRecentAdsCompleted.Invoke(this, new GetRecentAdsCompletedEventArgs(adList));
                }
                Thread.Sleep(filter.AdsCheckPeriodMS);
            }
        }

        /// <summary>
        /// Scraper for ss.lv list rows whose id contains tr_. The id is that attribute with tr_
        /// removed, and a row needs at least seven cells to be read. The title is the link text cut
        /// to 70 chars with cell 3 in front, while ShortText is the full link text preceded by
        /// cells 5 and 4. The price is cell 6.
        /// </summary>
        private void getSSLVRecent(FilterStructure filter)
        {
            HtmlWeb web = new HtmlWeb();
            string lastId = string.Empty;
            HtmlDocument doc;

            while (true)
            {
                doc = web.Load(filter.Url);

                // contains() matches tr_ anywhere in the id, and the Replace below removes every
                // occurrence, not only a prefix.
                var adNodes = doc.DocumentNode.SelectNodes("//tr[contains(@id,'tr_')]");
                if (adNodes != null)
                {
                    List<AdStructure> adList = new List<AdStructure>();
                    int index = 0;
                    int skip = 0;
                    String tmp_lastId = string.Empty;
                    foreach (HtmlNode newNode in adNodes)
                    {
                        if (newNode.Id != null)
                        {
                            string temp = newNode.Id.Replace("tr_", "");
                            // An id shorter than two chars after removal is ignored without
                            // changing index or skip.
                            if (!string.IsNullOrEmpty(temp) && temp.Length >= 2)
                            {
                                AdStructure ad = new AdStructure(temp, filter.Portal, filter.Title);
                                if (index == 0) tmp_lastId = ad.AdId;

                                if (lastId == ad.AdId)
                                {
                                    lastId = tmp_lastId;
                                    break;
                                }
                                if (lastId == string.Empty)
                                {
                                    ad.StateColor = "White";
                                }
                                else
                                {
                                    ad.StateColor = "Red";
                                }
                                HtmlNodeCollection aElements = newNode.SelectNodes("td");
                                // Rows with fewer than seven cells count as skipped. The id test
                                // above has already run for such a row, so it can still end the
                                // pass or become the newest id.
                                if (aElements != null && aElements.Count >= 7)
                                {
                                    HtmlNode aElement = aElements[2].SelectSingleNode("div/a");
                                    if (aElement != null)
                                    {
                                        ad.AdUrl = filter.Portal.Url == "ss.lv" ? filter.Portal.BaseUrl + aElement.Attributes["href"].Value : aElement.Attributes["href"].Value;
                                        // Question marks are removed and CRLF pairs become comma
                                        // separators before the text is trimmed.
                                        string tmp = aElement.InnerText.Replace("?", "");
                                        tmp = tmp.Replace("\r\n", ", ").Trim();
                                        // Titles longer than 70 chars are cut to their first 70; a
                                        // 70-char text is kept whole, since 70 < 71. Example: a
                                        // 100-char text gives 70 chars.
                                        ad.Title = tmp.Length < 71 ? tmp : tmp.Substring(0, 70);
                                        ad.ShortText = tmp;
                                    }

                                    aElement = aElements[2].SelectSingleNode("div[@class='ads_region']");
                                    if (aElement != null)
                                    {
                                        ad.City = aElement.InnerText;
                                    }

                                    // Final shape: Title is cell 3, a dash, then the cut link
                                    // text; ShortText is cell 5, cell 4, then the full link text,
                                    // each joined by a comma and space.
                                    ad.Title = aElements[3].InnerText + " - " + ad.Title;
                                    ad.ShortText = aElements[4].InnerText + ", " + ad.ShortText;
                                    ad.ShortText = aElements[5].InnerText + ", " + ad.ShortText;
                                    ad.Price = aElements[6].InnerText;

                                    

                                    // Paveikslelio paieska
                                    if (filter.ShowImages)
                                    {
                                        aElement = aElements[1].SelectSingleNode("a/img");
                                        if (aElement != null)
                                            ad.ImageUrl = aElement.Attributes["src"].Value;
                                    }
                                    adList.Add(ad);
                                    index += 1;
                                    if (index + skip == adNodes.Count)
                                    {
                                        lastId = tmp_lastId;
                                    }
                                }
                                else
                                {
                                    ++skip;
                                    if (index + skip == adNodes.Count)
                                    {
                                        lastId = tmp_lastId;
                                    }
                                }
                            }
                        }
                    }
                
                    GetRecentAdsCompleted.Invoke(this, new GetRecentAdsCompletedEventArgs(adList));
                }
                Thread.Sleep(filter.AdsCheckPeriodMS);
            }
        }

        /// <summary>
        /// Scraper for auto.lv with the same row and cell rules as getSSLVRecent, with three
        /// differences. The href is stored unchanged, the title is only the cut link text, and
        /// cells 3, 4 and 5 are all put in front of ShortText. Rows whose id is missing or too
        /// short raise index rather than skip.
        /// </summary>
        private void getAutoLVRecent(FilterStructure filter)
        {
            HtmlWeb web = new HtmlWeb();
            string lastId = string.Empty;
            HtmlDocument doc;

            while (true)
            {
                doc = web.Load(filter.Url);

                var adNodes = doc.DocumentNode.SelectNodes("//tr[contains(@id,'tr_')]");
                if (adNodes != null)
                {
                    List<AdStructure> adList = new List<AdStructure>();
                    int index = 0;
                    int skip = 0;
                    String tmp_lastId = string.Empty;
                    foreach (HtmlNode newNode in adNodes)
                    {
                        if (newNode.Id != null)
                        {
                            string temp = newNode.Id.Replace("tr_", "");
                            if (!string.IsNullOrEmpty(temp) && temp.Length >= 2)
                            {
                                AdStructure ad = new AdStructure(temp, filter.Portal, filter.Title);
                                if (index == 0) tmp_lastId = ad.AdId;

                                if (lastId == ad.AdId)
                                {
                                    lastId = tmp_lastId;
                                    break;
                                }
                                if (lastId == string.Empty)
                                {
                                    ad.StateColor = "White";
                                }
                                else
                                {
                                    ad.StateColor = "Red";
                                }
                                HtmlNodeCollection aElements = newNode.SelectNodes("td");
                                if (aElements != null && aElements.Count >= 7)
                                {
                                    HtmlNode aElement = aElements[2].SelectSingleNode("div/a");
                                    if (aElement != null)
                                    {
                                        ad.AdUrl = aElement.Attributes["href"].Value;
                                        string tmp = aElement.InnerText.Replace("?", "");
                                        tmp = tmp.Replace("\r\n", ", ").Trim();
                                        ad.Title = tmp.Length < 71 ? tmp : tmp.Substring(0, 70);
                                        ad.ShortText = tmp;
                                    }

                                    aElement = aElements[2].SelectSingleNode("div[@class='ads_region']");
                                    if (aElement != null)
                                    {
                                        ad.City = aElement.InnerText;
                                    }

                                    ad.ShortText = aElements[3].InnerText + ", " + ad.ShortText;
                                    ad.ShortText = aElements[4].InnerText + ", " + ad.ShortText;
                                    // Each line prepends, so the final order is cell 5, cell 4,
                                    // cell 3, then the link text.
                                    ad.ShortText = aElements[5].InnerText + ", " + ad.ShortText;
                                    ad.Price = aElements[6].InnerText;

                                    // Paveikslelio paieska
                                    if (filter.ShowImages)
                                    {
                                        aElement = aElements[1].SelectSingleNode("a/img");
                                        if (aElement != null)
                                            ad.ImageUrl = aElement.Attributes["src"].Value;
                                    }
                                    adList.Add(ad);
                                    index += 1;
                                    if (index + skip == adNodes.Count)
                                    {
                                        lastId = tmp_lastId;
                                    }
                                }
                                else
                                {
                                    ++skip;
                                    if (index + skip == adNodes.Count)
                                    {
                                        lastId = tmp_lastId;
                                    }
                                }
                            }
                            else
                            {
                                // Rows with a short id add to index, so index + skip still reaches
                                // the row count at the end of the list.
                                ++index;
                            }
                        }
                        else
                        {
                            ++index;
                        }
                    }
                
                    GetRecentAdsCompleted.Invoke(this, new GetRecentAdsCompletedEventArgs(adList));
                }
                Thread.Sleep(filter.AdsCheckPeriodMS);
            }
        }

        /// <summary>
        /// Scraper for mobile.de result anchors. The id is the digits of the first id= parameter in
        /// the href, and the full href is stored as AdUrl. From the g-col-12 block, the third div
        /// becomes City and the other non-empty divs are joined into ShortText.
        /// </summary>
        private void getMobileDERecent(FilterStructure filter)
        {
            HtmlWeb web = new HtmlWeb();
            string lastId = string.Empty;
            HtmlDocument doc;

            while (true)
            {
                doc = web.Load(filter.Url);

                var adNodes = doc.DocumentNode.SelectNodes("//div[contains(@class, 'resultitem')]/a");
                if (adNodes != null)
                {
                    List<AdStructure> adList = new List<AdStructure>();
                    int index = 0;
                    int skip = 0;
                    String tmp_lastId = string.Empty;
                    foreach (var newNode in adNodes)
                    {
                        string tmp = newNode.Attributes["href"].Value;
                        AdStructure ad;
                        // Example: x?id=123&y=1 gives 123. An href without id= followed by digits
                        // counts as skipped.
                        var matches = Regex.Match(tmp, @"id=(?<id>\d+)");
                        if (matches.Success)
                        {
                            ad = new AdStructure(matches.Groups["id"].Value, filter.Portal, filter.Title);
                        }
                        else
                        {
                            ++skip;
                            if (index + skip == adNodes.Count)
                            {
                                lastId = tmp_lastId;
                            }
                            continue;
                        }
                        if (index == 0) tmp_lastId = ad.AdId;

                        if (lastId == ad.AdId)
                        {
                            lastId = tmp_lastId;
                            break;
                        }

                        if (lastId == string.Empty)
                        {
                            ad.StateColor = "White";
                        }
                        else
                        {
                            ad.StateColor = "Red";
                        }
                        ad.AdUrl = tmp;

                        //<div class="headline-block">
                        //    <h3 class="bold u-text-break u-margin-bottom-9">
                        //         Mercedes-Benz C-Klasse
                        //    </h3>
                        //</div>
                        HtmlNode aElement = newNode.SelectSingleNode(".//div[contains(@class,'headline-block')]");
                        if (aElement != null)
                        {
                            // Title and price are the raw inner text of their blocks, surrounding
                            // whitespace included.
                            ad.Title = aElement.InnerText;
                        }

                        //<div class="price-block destaque ">
                        //    <span class="h3">
                        //        32.580 €
                        //    </span>
                        //</div>
                        aElement = newNode.SelectSingleNode(".//div[contains(@class,'price-block')]");
                        if (aElement != null)
                        {
                            ad.Price = aElement.InnerText;
                        }

                        //<div class="g-row u-margin-top-9 u-margin-bottom-18">
                        //<div class="g-col-12">
                        //     <div class="g-col-5">
                        //        <span class="ad-attributes">Geschäftsfahrzeug
                        //         </span></div><div class="g-col-6">
                        //        <span class="ad-attributes">Diesel</span></div><div class="g-col-1"></div></div><div class="g-col-12 u-margin-top-9"><div class="g-col-12">
                        //  <span class="ad-attributes">
                        //     38930 Goslar, Deutschland
                        //    </span>
                        //</div>
                        //</div>
                        HtmlNodeCollection itemslist = newNode.SelectNodes(".//div[@class='g-col-12']/div");
                        if (itemslist != null)
                        {
                            int loop = 0;
                            string comment = string.Empty;
                            foreach (HtmlNode innernode in itemslist)                            {
                                // loop counts every div, empty ones too, so City is always the
                                // third div. Only non-empty others go into ShortText, each with a
                                // trailing comma and space.
                                if(loop == 2) {
                                    ad.City = innernode.InnerText;
                                    ++loop;
                                } else {
                                    if(innernode.InnerText.Length > 0){
                                        comment += innernode.InnerText + ", ";
                                    }
                                    ++loop;
                                }
                            }
                            ad.ShortText = comment;
                        }

                        // Paveikslelio paieska
                        if (filter.ShowImages)
                        {
                            aElement = newNode.SelectSingleNode(".//div[@class='image-block']/img");
                            // Only an img with a src is used, prefixed with http: as for a
                            // scheme-relative address.
                            if (aElement != null && aElement.Attributes["src"] != null)
                                ad.ImageUrl = "http:" + aElement.Attributes["src"].Value;
                        }
                        adList.Add(ad);
                        index += 1;
                        if (index + skip == adNodes.Count)
                        {
                            lastId = tmp_lastId;
                        }
                    }
                
                    GetRecentAdsCompleted.Invoke(this, new GetRecentAdsCompletedEventArgs(adList));
                }
                Thread.Sleep(filter.AdsCheckPeriodMS);
            }
        }

        /// <summary>
        /// Scraper for lacentrale.fr anchors inside adContainer divs; the class value in the path
        /// includes a trailing space and must match exactly. The id lies between the href's last
        /// dash and last dot, and AdUrl is BaseUrl plus the href. ShortText is assembled as year,
        /// dash, version, comma, mileage.
        /// </summary>
        private void getLacentraleFRRecent(FilterStructure filter)
        {
            HtmlWeb web = new HtmlWeb();
            string lastId = string.Empty;
            HtmlDocument doc;

            while (true)
            {
                doc = web.Load(filter.Url);

                var adNodes = doc.DocumentNode.SelectNodes("//div[@class='adContainer ']/a");
                if (adNodes != null)
                {
                    List<AdStructure> adList = new List<AdStructure>();
                    int index = 0;
                    String tmp_lastId = string.Empty;
                    foreach (HtmlNode newNode in adNodes)
                    {
                        AdStructure ad;
                        string tmp = newNode.Attributes["href"].Value;
                        int posPoint = tmp.LastIndexOf('.');
                        int posMinus = tmp.LastIndexOf('-');
                        // Example: /x-123.html has its last dash at 2 and last dot at 6, so the id
                        // is 123. An href with no dash, or whose last dash follows its last dot,
                        // raises index and is skipped.
                        if(posMinus < posPoint && posMinus > 0) {
                            ad = new AdStructure(tmp.Substring(posMinus+1,posPoint-posMinus-1),filter.Portal,filter.Title);
                        } else {
                            ++index;
                            continue;
                        }


                        if (index == 0) tmp_lastId = ad.AdId;

                        if (lastId == ad.AdId)
                        {
                            lastId = tmp_lastId;
                            break;
                        }

                        if (lastId == string.Empty)
                        {
                            ad.StateColor = "White";
                        }
                        else
                        {
                            ad.StateColor = "Red";
                        }
                        ad.AdUrl = filter.Portal.BaseUrl + tmp;
                    

                        if(newNode.Attributes["title"] != null) {
                            // The fixed prefix text is removed from the title attribute, and the
                            // rest becomes the title.
                            ad.Title = newNode.Attributes["title"].Value.Replace("Voir cette annonce de ","");
                        }

                        //<div class="fieldPrice">
                        //  <nobr>6 590&nbsp;€</nobr>
                        //</div>
                        HtmlNode aElement = newNode.SelectSingleNode(".//div[@class='fieldPrice']/nobr");
                        if (aElement != null)
                        {
                            // The euro entity becomes the euro sign; a &nbsp; in the price stays
                            // as text.
                            ad.Price = aElement.InnerText.Replace("&euro;", "€");
                        }

                        aElement = newNode.SelectSingleNode(".//h3[@class='brandModelTitle']/span[@class='version txtGrey7C noBold']");
                        if (aElement != null)
                        {
                            ad.ShortText = aElement.InnerText;
                        }

                        aElement = newNode.SelectSingleNode(".//div[@class='fieldYear']");
                        if (aElement != null)
                        {
                            // Year goes in front with a dash and mileage after with a comma.
                            // Example: version V, year Y and mileage M give Y - V, M.
                            ad.ShortText = aElement.InnerText + " - " + ad.ShortText;
                        }
                        aElement = newNode.SelectSingleNode(".//div[@class='fieldMileage']");
                        if (aElement != null)
                        {
                            ad.ShortText += ", " + aElement.InnerText.Replace("&nbsp;", " ");
                        }

                        // Paveikslelio paieska
                        if (filter.ShowImages)
                        {
                            aElement = newNode.SelectSingleNode(".//div[@class='imgContent']/img");
                            if (aElement != null)
                                ad.ImageUrl = aElement.Attributes["src"].Value;
                        }
                        adList.Add(ad);
                        index += 1;
                        // Rejected anchors raise index too, so index alone reaching the count
                        // marks the end of the list.
                        if (index == adNodes.Count)
                        {
                            lastId = tmp_lastId;
                        }
                    }
                
                    GetRecentAdsCompleted.Invoke(this, new GetRecentAdsCompletedEventArgs(adList));
                }
                Thread.Sleep(filter.AdsCheckPeriodMS);
            }
        }

        /// <summary>
        /// Scraper for autoscout24.de list anchors. The id is the text between the href's last
        /// slash and its last question mark, so anchors without a query string are passed over
        /// without changing index. AdUrl is the raw href, and the image comes from a CSS url() in a
        /// style attribute.
        /// </summary>
        private void getAutoScout24DERecent(FilterStructure filter)
        {
            HtmlWeb web = new HtmlWeb();
            string lastId = string.Empty;
            HtmlDocument doc;

            while (true)
            {
                doc = web.Load(filter.Url);

                var adNodes = doc.DocumentNode.SelectNodes("//div[@class='articleListItem']/div/a");
                if (adNodes != null)
                {
                    List<AdStructure> adList = new List<AdStructure>();
                    int index = 0;
                    String tmp_lastId = string.Empty;
                    foreach (HtmlNode newNode in adNodes)
                    {
                        AdStructure ad;
                        string tmp = newNode.Attributes["href"].Value;
                        int posMark = tmp.LastIndexOf('?');
                        int posSlash = tmp.LastIndexOf('/');
                        // Example: /a/123?b has its last slash at 2 and question mark at 6, giving
                        // the id 123.
                        if(posSlash < posMark && posSlash > 0) {
                            ad = new AdStructure(tmp.Substring(posSlash+1,posMark-posSlash-1), filter.Portal, filter.Title);
                            if (index == 0) tmp_lastId = ad.AdId;

                            if (lastId == ad.AdId)
                            {
                                lastId = tmp_lastId;
                                break;
                            }

                            if (lastId == string.Empty)
                            {
                                ad.StateColor = "White";
                            }
                            else
                            {
                                ad.StateColor = "Red";
                            }

                            ad.AdUrl = tmp;

                            //<div class="fontHeadline tirmLines nclk">
                            //    Mercedes-Benz CLA 45 AMG Line 4Matic 335CH
                            //</div>
                            HtmlNode aElement = newNode.SelectSingleNode(".//div[@class='fontHeadline tirmLines nclk']");
                            if (aElement != null)
                            {
                                ad.Title = aElement.InnerText;
                            }

                            //<div class="gridWithPercentage fontLoud">64 430 €
                            //</div>
                            aElement = newNode.SelectSingleNode(".//div[@class='gridWithPercentage fontLoud']");
                            if (aElement != null)
                            {
                                ad.Price = aElement.InnerText;
                            }
                            //<div class="floatLeft marginLeftXS fontDefault">Baden-Württemberg - Neuenbürg</div>
                            aElement = newNode.SelectSingleNode(".//div[@class='floatLeft marginLeftXS fontDefault']");
                            if (aElement != null)
                            {
                                ad.City = aElement.InnerText;
                            }
                            //<div class="paddingTopBlockS floatLeft">
                            //  <span>03/2017</span>
                            //</div>
                            aElement = newNode.SelectSingleNode(".//div[@class='paddingTopBlockS floatLeft']/span");
                            if (aElement != null)
                            {
                                ad.ShortText = aElement.InnerText;
                            }

                            // These class values begin with a space, and @class= compares the
                            // whole attribute text, so the leading space is part of the match.
                            aElement = newNode.SelectSingleNode(".//div[@class=' gridWithPercentageSpanFr fontDefault']/span");
                            if (aElement != null)
                            {
                                // ShortText becomes first span, dash, date span, then a comma and
                                // the last span.
                                ad.ShortText = aElement.InnerText + " - " + ad.ShortText;
                            }

                            aElement = newNode.SelectSingleNode(".//div[@class=' gridWithPercentageSpanMl fontDefault']/span");
                            if (aElement != null)
                            {
                                ad.ShortText = ad.ShortText + ", " + aElement.InnerText;
                            }

                            // Paveikslelio paieska
                            if (filter.ShowImages)
                            {
                                aElement = newNode.SelectSingleNode(".//div[@class='newListImage newListFillContanier']");
                                if (aElement != null && aElement.Attributes["style"] != null)
                                    ad.ImageUrl = Regex.Match(aElement.Attributes["style"].Value, @"url\(['""]?(?<url>[^'"")]+)").Groups["url"].Value;
                            }
                            adList.Add(ad);
                            index += 1;
                            if (index == adNodes.Count)
                            {
                                lastId = tmp_lastId;
                            }
                        }
                    }
                    GetRecentAdsCompleted.Invoke(this, new GetRecentAdsCompletedEventArgs(adList));
                }
                Thread.Sleep(filter.AdsCheckPeriodMS);
            }
        }

        /// <summary>
        /// Scraper for plius.lt list items. The id is the part of the li id after its first
        /// underscore. Link, title and price come from the desc block and the place from the first
        /// link in cat-geo. A relative age in the date text is turned into an absolute time, and
        /// any other date text is kept unchanged.
        /// </summary>
        private void getPliusLTRecent(FilterStructure filter)
        {
            HtmlWeb web = new HtmlWeb();
            string lastId = string.Empty;
            HtmlDocument doc;

            while (true)
            {
                doc = web.Load(filter.Url);

                var adNodes = doc.DocumentNode.SelectNodes("//div[@class='col_2']/ul[@class='list']/li");
                if (adNodes != null)
                {
                    List<AdStructure> adList = new List<AdStructure>();
                    int index = 0;
                    int skip = 0;
                    String tmp_lastId = string.Empty;
                    foreach (HtmlNode newNode in adNodes)
                    {
                        if (newNode.Attributes["id"] == null || newNode.Attributes["id"].Value == null)
                        {
                            ++skip;
                            if (index + skip == adNodes.Count)
                            {
                                lastId = tmp_lastId;
                            }
                            continue;
                        }
                        string tmp = newNode.Attributes["id"].Value;
                        // Example: ad_42 gives 42. An id with no underscore, or one at position 0,
                        // counts as skipped.
                        int pos = tmp.IndexOf('_');
                        AdStructure ad = null;

                        if (pos > 0)
                        {
                            ad = new AdStructure(tmp.Substring(pos + 1), filter.Portal, filter.Title);
                        }
                        else {
                            ++skip;
                            if (index + skip == adNodes.Count)
                            {
                                lastId = tmp_lastId;
                            }
                            continue;
                        }

                        if (index == 0) tmp_lastId = ad.AdId;

                        if (lastId == ad.AdId)
                        {
                            lastId = tmp_lastId;
                            break;
                        }

                        if (lastId == string.Empty)
                        {
                            ad.StateColor = "White";
                        }
                        else
                        {
                            ad.StateColor = "Red";
                        }

                        //<div class="desc">
                        //  <a href="http://www.plius.lt/vilnius-skelbimai/skelbimas/oro-pripludymas-1536287">Oro pripludymas</a>
                        // <div>300 Eur</div>
                        //</div>
                        HtmlNode aElement = newNode.SelectSingleNode(".//div[@class='desc']/a");
                        if (aElement != null)
                        {
                            ad.AdUrl = aElement.Attributes["href"].Value;
                            ad.Title = aElement.InnerText;
                        }

                        aElement = newNode.SelectSingleNode(".//div[@class='desc']/div");
                        if (aElement != null)
                        {
                            ad.Price = aElement.InnerText;
                        }

                        //<div class="cat-geo clean-links"><div class="geo"><a href="http://www.plius.lt/vilniaus-sritis-skelbimai/kategorija/paslaugos/buitine_technika_ir_santechnika/santechninis_remontas_ir_montavimas/">Vilniaus sritis</a>, <a href="http://www.plius.lt/vilnius-skelbimai/kategorija/paslaugos/buitine_technika_ir_santechnika/santechninis_remontas_ir_montavimas/">vilniuje</a></div>
                        aElement = newNode.SelectSingleNode(".//div[@class='cat-geo clean-links']/div/a");
                        if (aElement != null)
                        {
                            // Only the first place link is read, so City holds the first of the
                            // linked place names.
                            ad.City = aElement.InnerText;
                        }

                        //<div class="list-date"><div class="fl">Likus&nbsp;10&nbsp;d. 15&nbsp;val.&nbsp;14&nbsp;min.</div></div>
                        aElement = newNode.SelectSingleNode(".//div[@class='list-date']/div");
                        if (aElement != null)
                        {
                            string text = aElement.InnerText;
                            // The pattern looks for prieš, optional spaces, a number, one
                            // whitespace char and a word; the word chooses minutes, hours or days.
                            // Example: prieš 9 min becomes the current time minus 9 minutes,
                            // formatted with the DateFormat setting.
                            Match matches = Regex.Match(text, @"prieš\s*(?<time>\d*)\s(?<type>\w*)");
                            if (matches.Success)
                            {
                                int time = 0;
                                string type = matches.Groups["type"].Value;
                                DateTime outTime = DateTime.Now;

                                // If the number group is empty, TryParse fails and the current
                                // time is stored. A unit other than the three also leaves the
                                // current time.
                                if (Int32.TryParse(matches.Groups["time"].Value, out time))
                                {
                                    time = time * -1;
                                    switch (type)
                                    {
                                        case "min":
                                            outTime = outTime.AddMinutes(time);
                                            break;
                                        case "val":
                                            outTime = outTime.AddHours(time);
                                            break;
                                        case "d":
                                            outTime = outTime.AddDays(time);
                                            break;
                                        default:
                                            break;
                                    }
                                }

                                ad.Date = outTime.ToString(Properties.Settings.Default.DateFormat);
                            }
                            else
                            {
                                // Text without the relative pattern is stored unchanged.
                                ad.Date = text;
                            }
                        }

                        // Paveikslelio paieska
                        if (filter.ShowImages)
                        {
                            aElement = newNode.SelectSingleNode(".//div[@class='image noscroll']/a/img");
                            if (aElement != null)
                                ad.ImageUrl = aElement.Attributes["src"].Value;
                        }
                        adList.Add(ad);
                        index += 1;
                        if (index + skip == adNodes.Count)
                        {
                            lastId = tmp_lastId;
                        }
                    }
                
                    GetRecentAdsCompleted.Invoke(this, new GetRecentAdsCompletedEventArgs(adList));
                }
                Thread.Sleep(filter.AdsCheckPeriodMS);
            }
        }

        /// <summary>
        /// Scraper for autowereld.nl table rows of class item. The absolute link is BaseUrl plus
        /// the heading href, and the id lies between that link's last dash and last slash. A
        /// missing table raises ErrorOccured and ends the filter.
        /// </summary>
        private void getAutoWereldNLRecent(FilterStructure filter)
        {
            HtmlWeb web = new HtmlWeb();
            string lastId = string.Empty;
            HtmlDocument doc;

            while (true)
            {
                doc = web.Load(filter.Url);

                var adNodes = doc.DocumentNode.SelectNodes("//table[@class='lijst occasion zebra']//tr[@class='item']");
                if (adNodes == null)
                {
                    ErrorOccured?.Invoke(this, new Exception("Nepavyko surasti skelbimų sarašo [" + filter.Portal.DisplayName + "]. Praneškite apie klaidą"));
                    break;
                }
                List<AdStructure> adList = new List<AdStructure>();
                int index = 0;
                int skip = 0;
                String tmp_lastId = string.Empty;
                foreach (HtmlNode newNode in adNodes)
                {
                    AdStructure ad = null;
                    //<a href="/auto/costum_1/7236784-0-seat_ibiza/" style="font-size: 120%">
                    HtmlNode aElement = newNode.SelectSingleNode(".//td[@class='omschrijving']/h3/a");
                    if (aElement != null)
                    {
                        string tmp = filter.Portal.BaseUrl + aElement.Attributes["href"].Value;
                        int posSlash = tmp.LastIndexOf('/');
                        int posMark = tmp.LastIndexOf('-');
                        // Example: a link ending /x-42/ has its last dash before 42 and its last
                        // slash after it, so the id is 42. Links without that dash-then-slash
                        // order count as skipped.
                        if (posMark < posSlash && posMark > 0){
                            ad = new AdStructure(tmp.Substring(posMark+1,posSlash-posMark-1), filter.Portal, filter.Title);
                            ad.AdUrl = tmp;
                            ad.Title = aElement.InnerText;
                        } else {
                            ++skip;
                            if (index + skip == adNodes.Count)
                            {
                                lastId = tmp_lastId;
                            }
                            continue;
                        }
                    }
                    else
                    {
                        ++skip;
                        if (index + skip == adNodes.Count)
                        {
                            lastId = tmp_lastId;
                        }
                        continue;
                    }
                    if (index == 0) tmp_lastId = ad.AdId;

                    if (lastId == ad.AdId)
                    {
                        lastId = tmp_lastId;
                        break;
                    }
                    if (lastId == string.Empty)
                    {
                        ad.StateColor = "White";
                    }
                    else
                    {
                        ad.StateColor = "Red";
                    }

                    aElement = newNode.SelectSingleNode(".//td[@class='prijs']/strong");
                    // The euro entity becomes a left-to-right mark (U+200E) followed by the euro
                    // sign.
                    if (aElement != null)
                        ad.Price = aElement.InnerText.Replace("&euro;", "\u200E€");

                    aElement = newNode.SelectSingleNode(".//td[@class='omschrijving']/span[contains(@class,'contact')]");
                    if (aElement != null)
                        ad.City = aElement.InnerText;

                    aElement = newNode.SelectSingleNode(".//td[@class='omschrijving']/span[@class='kenmerken']");
                    if (aElement != null)
                        ad.ShortText = aElement.InnerText;

                    aElement = newNode.SelectSingleNode(".//td[@class='kilometerstand']");
                    if (aElement != null)
                        ad.ShortText = ad.ShortText + ", " + aElement.InnerText;

                    // The year goes in front with a dash after the mileage was appended, giving
                    // year - features, mileage.
                    aElement = newNode.SelectSingleNode(".//td[@class='bouwjaar']");
                    if (aElement != null)
                        ad.ShortText = aElement.InnerText + " - " + ad.ShortText;

                    // Paveikslelio paieska
                    if (filter.ShowImages)
                    {
                        aElement = newNode.SelectSingleNode(".//td[@class='foto']/a/img");
                        // The image src is prefixed with BaseUrl.
                        if (aElement != null)
                           ad.ImageUrl = filter.Portal.BaseUrl + aElement.Attributes["src"].Value;
                    }
                    adList.Add(ad);
                    index += 1;
                    if (index + skip == adNodes.Count)
                    {
                        lastId = tmp_lastId;
                    }
                }
                // Raised every pass once the table was found, even with no new rows.
                GetRecentAdsCompleted.Invoke(this, new GetRecentAdsCompletedEventArgs(adList));
                Thread.Sleep(filter.AdsCheckPeriodMS);
            }
        }

        /// <summary>
        /// Scraper for gaspedaal.nl occasion blocks. The id is the block id after its first dash,
        /// and the place is found by a span id built from that id. A missing list raises
        /// ErrorOccured and ends the filter.
        /// </summary>
        private void getGasPedaalNLRecent(FilterStructure filter)
        {
            HtmlWeb web = new HtmlWeb();
            string lastId = string.Empty;
            HtmlDocument doc;

            while (true)
            {
                doc = web.Load(filter.Url);
                var adNodes = doc.DocumentNode.SelectNodes("//div[@class='occasion_block']");
                if (adNodes == null)
                {
                    ErrorOccured?.Invoke(this, new Exception("Nepavyko surasti skelbimų sarašo [" + filter.Portal.DisplayName + "]. Praneškite apie klaidą"));
                    break;
                }
                List<AdStructure> adList = new List<AdStructure>();
                int index = 0;
                int skip = 0;
                String tmp_lastId = string.Empty;
                foreach (HtmlNode newNode in adNodes)
                {
                    AdStructure ad = null;
                    if (newNode.Attributes["id"] == null || newNode.Attributes["id"].Value == null)
                    {
                        ++skip;
                        if (index + skip == adNodes.Count)
                        {
                            lastId = tmp_lastId;
                        }
                        continue;
                    }
                    string temp = newNode.Attributes["id"].Value;
                    // Example: a block id x-42 gives 42. An id with no dash, or with the dash at
                    // position 0, counts as skipped.
                    int pos = temp.IndexOf('-');
                    if (pos > 0)
                    {
                        ad = new AdStructure(temp.Substring(pos + 1), filter.Portal, filter.Title);
                    }
                    else
                    {
                        ++skip;
                        if (index + skip == adNodes.Count)
                        {
                            lastId = tmp_lastId;
                        }
                        continue;
                    }

                    if (index == 0) tmp_lastId = ad.AdId;

                    if (lastId == ad.AdId)
                    {
                        lastId = tmp_lastId;
                        break;
                    }

                    if (lastId == string.Empty)
                    {
                        ad.StateColor = "White";
                    }
                    else
                    {
                        ad.StateColor = "Red";
                    }

                    HtmlNode aElement = newNode.SelectSingleNode(".//div[@class='right']/a");
                    if (aElement != null)
                    {
                        ad.AdUrl = aElement.Attributes["href"].Value;
                        // Link and trimmed title come from the anchor in the right-hand div.
                        ad.Title = aElement.InnerText.Trim();
                    }

                    aElement = newNode.SelectSingleNode(".//div[@class='occ_price2b']");
                    if (aElement != null)
                        ad.Price = aElement.InnerText.Replace("&euro;", "\u200E€");

                    //<span class="location">
                    //<span id="occ-49333184-locatie">Leeuwarden (Friesland)</span></span>
                    aElement = newNode.SelectSingleNode(".//span[@id='occ-"+ad.AdId+"-locatie']");
                    // The lookup above builds the span id from AdId, so it relies on the id being
                    // exactly the part after the first dash. Example: AdId 42 looks for
                    // occ-42-locatie.
                    if (aElement != null)
                        ad.City = aElement.InnerText;

                    //<div class="occ_extrainfo2b">
                    //  Comfortline, Diesel, 1598 cc, 5 deuren
                    //</div>
                    aElement = newNode.SelectSingleNode(".//div[@class='occ_extrainfo2b']");
                    if (aElement != null)
                        ad.ShortText = aElement.InnerText.Trim();

                    //<div class="occ_bouwjaar_kmstand2b">
                    //    11-2012, 156.000 km
                    //</div>
                    aElement = newNode.SelectSingleNode(".//div[@class='occ_bouwjaar_kmstand2b']");
                    // Year and mileage text is appended after the extra info with a comma.
                    if (aElement != null)
                        ad.ShortText = ad.ShortText + ", " + aElement.InnerText;

                    // Paveikslelio paieska
                    if (filter.ShowImages)
                    {
                        //<div class="occ_image">
                        //<a href="http://occasions.gaspedaal.nl/leeuwarden/volkswagen/jetta-1.6-tdi-comfortline-bns-airco-cruise-nw-apk-xen/side_49333184.html">
                        //<img src="http://halo.occasions.gaspedaal.nl/50cc7daeb5b194ba30588e28f3e94c96.jpg" alt="Volkswagen Jetta 1.6 TDI Comfortline BlueMotion Technology">
                        aElement = newNode.SelectSingleNode(".//div[@class='occ_image']/a/img");
                        if (aElement != null)
                            ad.ImageUrl = aElement.Attributes["src"].Value;
                    }
                    adList.Add(ad);
                    index += 1;
                    if (index + skip == adNodes.Count)
                    {
                        lastId = tmp_lastId;
                    }
                }
                GetRecentAdsCompleted(this, new GetRecentAdsCompletedEventArgs(adList));
                Thread.Sleep(filter.AdsCheckPeriodMS);
            }
        }

        /// <summary>
        /// Gauna naujausius skelbimus (alio.lt)
        /// </summary>
        /// <param name="filter">Ieškojimo filtras</param>
        private void GetAlioLTRecent(FilterStructure filter)
        {
            // One HtmlWeb per filter, reused for every page load.
            HtmlWeb web = new HtmlWeb();
            string lastId = string.Empty;
            HtmlDocument doc;

            while (true)
            {
                doc = web.Load(filter.Url);
                // A page without ad blocks raises no event and no error and is loaded again after
                // the pause.
                var adNodes = doc.DocumentNode.SelectNodes("//div[@class='main_a_c_b']");
                List<AdStructure> adList = new List<AdStructure>();
                int index = 0;
                int skip = 0;
                string tmp_lastId = string.Empty;
                if (adNodes != null)
                {
                    foreach (HtmlNode newNode in adNodes)
                    {
                        HtmlNode aElement = newNode.SelectSingleNode(".//div[@class='title']/a");
                        if (aElement == null)
                        {
                            ++skip;
                            if (index + skip == adNodes.Count)
                            {
                                lastId = tmp_lastId;
                            }
                            continue;
                        }
                        string temp = aElement.Attributes["href"].Value;
                        int lastPoint = temp.LastIndexOf('.');
                        int lastSlash = temp.LastIndexOf('/');
                        string id = string.Empty;

                        // Example: /a/42.html has its last slash at 2 and last dot at 5, giving
                        // the id 42. Other shapes count as skipped.
                        if (lastSlash < lastPoint && lastSlash > 0)
                        {
                            id = temp.Substring(lastSlash + 1, lastPoint - lastSlash - 1);
                        }
                        else
                        {
                            ++skip;
                            if (index + skip == adNodes.Count)
                            {
                                lastId = tmp_lastId;
                            }
                            continue;
                        }

                        AdStructure ad = new AdStructure(id, filter.Portal, filter.Title);
                        // The href is stored as AdUrl unchanged, without BaseUrl.
                        ad.AdUrl = temp;
                        ad.Title = aElement.InnerText.Trim();

                        if (index == 0) tmp_lastId = ad.AdId;
                        if (lastId == ad.AdId)
                        {
                            lastId = tmp_lastId;
                            break;
                        }

                        if (lastId == string.Empty)
                        {
                            ad.StateColor = "White";
                        }
                        else
                        {
                            ad.StateColor = "Red";
                        }

                        /*<div class="description">
                            <div class="description_more">
                                <div class="add-chunk__header-aux-city google-location">
                                    Kaunas
                                </div>
                            </div>
                         </div>*/
                        aElement = newNode.SelectSingleNode(".//div[@class='description_more']");
                        if (aElement != null)
                        {
                            ad.City = aElement.InnerText;
                        }

                        //<div id="itemAdDateUpdated-1010604" class="add-chunk__header-aux-data-updated">
                        //  <div class="data-updated">
                        //     <time class="uptodate" datetime="2016-10-10T14:18:00">
                        //        Atnaujinta 2016-10-10, 14:18 val.
                        //     </time>
                        //  </div>
                        //</div>
                        aElement = newNode.SelectSingleNode(".//time[@class='uptodate']");
                        if (aElement != null)
                        {
                            DateTime convert;
                            // The datetime attribute is parsed. When parsing fails, the out value
                            // is DateTime.MinValue, which is still formatted and stored.
                            DateTime.TryParse(aElement.Attributes["datetime"].Value,out convert);
                            ad.Date = convert.ToString(AdsHelper.Properties.Settings.Default.DateFormat);
                        }

                        aElement = newNode.SelectSingleNode(".//div[@class='price']/span");
                        if (aElement != null)
                            ad.Price = aElement.InnerText;

                        // This class value ends with a space, and @class= needs that exact text.
                        aElement = newNode.SelectSingleNode(".//div[@class='desc_inner_b ']/div[@class='description']");
                        if (aElement != null)
                            ad.ShortText = aElement.InnerText;

                        // Paveikslelio paieska
                        if (filter.ShowImages)
                        {
                            aElement = newNode.SelectSingleNode(".//div[@class='image']/a/img");
                            if (aElement != null && aElement.Attributes["data-src"] != null)
                                ad.ImageUrl = aElement.Attributes["data-src"].Value;
                        }
                        adList.Add(ad);
                        index += 1;
                        if (index + skip == adNodes.Count)
                        {
                            lastId = tmp_lastId;
                        }
                    }

                    // Raised only when ad blocks were found, including passes with no new ads.
                    GetRecentAdsCompleted(this, new GetRecentAdsCompletedEventArgs(adList));
                }
                Thread.Sleep(filter.AdsCheckPeriodMS);
            }
        }

        /// <summary>
        /// Gauna naujausius skelbimus (autogidas.lt)
        /// </summary>
        /// <param name="filter">Ieškojimo filtras</param>
        private void GetAutogidasLTRecent(FilterStructure filter)
        {
            HtmlWeb web = new HtmlWeb();
            string lastId = string.Empty;
            HtmlDocument doc;

            while (true)
            {
                doc = web.Load(filter.Url);
                // Each ad is an item-link anchor. Its href gives the link, and its first child div
                // carries the id in data-ad-id.
                var adNodes = doc.DocumentNode.SelectNodes("//a[@class='item-link']");
                List<AdStructure> adList = new List<AdStructure>();
                int index = 0;
                string tmp_lastId = string.Empty;
                // With no anchors the error is raised and the method returns, which ends the
                // filter instead of waiting for the next pass.
                if (adNodes == null)
                {
                    ErrorOccured?.Invoke(this, new Exception("Nepavyko surasti skelbimų sarašo [" + filter.Portal.DisplayName + "]. Praneškite apie klaidą"));
                    return;
                }
                foreach (HtmlNode newNode in adNodes)
                {
                    AdStructure ad = null;
                    string adUrl = filter.Portal.BaseUrl + newNode.Attributes["href"].Value;
                    // An anchor without a child div produces no ad and changes no counter.
                    HtmlNode aElement = newNode.SelectSingleNode("div");
                    if (aElement != null)
                    {
                        ad = new AdStructure(aElement.Attributes["data-ad-id"].Value, filter.Portal, filter.Title);
                        ad.AdUrl = adUrl;

                        if (index == 0) tmp_lastId = ad.AdId;

                        if (lastId == ad.AdId)
                        {
                            lastId = tmp_lastId;
                            break;
                        }

                        if (lastId == string.Empty)
                        {
                            ad.StateColor = "White";
                        }
                        else
                        {
                            ad.StateColor = "Red";
                        }

                        aElement = newNode.SelectSingleNode(".//div[@class='item-title']");
                        if (aElement != null)
                        {
                            ad.Title = aElement.InnerText;
                        }

                        aElement = newNode.SelectSingleNode(".//div[@class='city']");
                        if (aElement != null)
                        {
                            ad.City = aElement.InnerText;
                        }

                        aElement = newNode.SelectSingleNode(".//div[contains(@class,'inserted-before')]");
                        if (aElement != null)
                        {
                            string text = aElement.InnerText.Replace("&nbsp;", " ");
                            // Same relative-age parsing as the other scrapers that use it, but
                            // case-insensitive and after &nbsp; is turned into a space. Example:
                            // Prieš 3 val gives the current time minus 3 hours.
                            Match matches = Regex.Match(text, @"prieš\s*(?<time>\d*)\s(?<type>\w*)", RegexOptions.IgnoreCase);
                            if (matches.Success)
                            {
                                int time = 0;
                                string type = matches.Groups["type"].Value;
                                DateTime outTime = DateTime.Now;

                                if (Int32.TryParse(matches.Groups["time"].Value, out time))
                                {
                                    time = time * -1;
                                    switch (type)
                                    {
                                        case "min":
                                            outTime = outTime.AddMinutes(time);
                                            break;
                                        case "val":
                                            outTime = outTime.AddHours(time);
                                            break;
                                        case "d":
                                            outTime = outTime.AddDays(time);
                                            break;
                                        default:
                                            break;
                                    }
                                }

                                ad.Date = outTime.ToString(AdsHelper.Properties.Settings.Default.DateFormat);
                            }
                            else
                            {
                                ad.Date = text;
                            }
                        }

                        aElement = newNode.SelectSingleNode(".//div[@class='item-price']");
                        if (aElement != null)
                        {
                            // The price is trimmed and its euro entity replaced by the sign.
                            ad.Price = aElement.InnerText.Trim().Replace("&euro;", "€");
                        }

                        aElement = newNode.SelectSingleNode(".//div[@class='item-description']/p[@class='primary']");
                        if (aElement != null)
                        {
                            ad.ShortText = aElement.InnerText.Trim();
                        }

                        aElement = newNode.SelectSingleNode(".//div[@class='item-description']/p[@class='secondary']");
                        if (aElement != null)
                        {
                            // The secondary description is appended to the primary one with a
                            // comma.
                            ad.ShortText = ad.ShortText + ", " + aElement.InnerText.Trim();
                        }

                        // Paveikslelio paieska
                        if (filter.ShowImages)
                        {
                            aElement = newNode.SelectSingleNode(".//div[@class='image']/img");
                            if (aElement != null)
                                ad.ImageUrl = aElement.Attributes["src"].Value;
                        }
                        adList.Add(ad);
                        index += 1;
                        // index counts kept ads only, so this commit runs when every anchor
                        // produced an ad.
                        if (index == adNodes.Count)
                        {
                            lastId = tmp_lastId;
                        }
                    }                        
                }

                // Raised on every pass once anchors were found, also with an empty list.
                GetRecentAdsCompleted(this, new GetRecentAdsCompletedEventArgs(adList));
                Thread.Sleep(filter.AdsCheckPeriodMS);
            }
        }

        /// <summary>
        /// Gauna naujausius skelbimus (autoplius.lt)
        /// </summary>
        /// <param name="filter">Ieškojimo filtras</param>
        private void GetAutopliusLTRecent(FilterStructure filter)
        {
            HtmlWeb web = new HtmlWeb();
            string lastId = string.Empty;
            HtmlDocument doc;

            while (true)
            {
                doc = web.Load(filter.Url);
                // Anchors directly inside any div whose class contains auto-list are the ads; the
                // latauto.tvnet.lv host is read with this path too.
                var adNodes = doc.DocumentNode.SelectNodes("//div[contains(@class,'auto-list')]/a");
                List<AdStructure> adList = new List<AdStructure>();
                int index = 0;
                int skip = 0;
                String tmp_lastId = string.Empty;
                if (adNodes == null)
                {
                    ErrorOccured?.Invoke(this, new Exception("Nepavyko surasti skelbimų sarašo [" + filter.Portal.DisplayName + "]. Praneškite apie klaidą"));
                    return;
                }
                foreach (HtmlNode newNode in adNodes)
                {
                    string adUrl = string.Empty;
                    string idStr = string.Empty;
                    HtmlNode nodeTitle = newNode;
                    if(nodeTitle == null) {
                        ++skip;
                        if (index + skip == adNodes.Count)
                        {
                            lastId = tmp_lastId;
                        }
                        continue;
                    }
                    adUrl = nodeTitle.Attributes["href"].Value;
                    int lastPoint = adUrl.LastIndexOf('.');
                    int lastSlash = adUrl.LastIndexOf('-');
                    // Example: /x-123.html gives the id 123. If the href has no dash before its
                    // last dot, idStr stays empty and the empty string is still used as the id.
                    if(lastPoint > lastSlash && lastSlash > 0) {
                        idStr = adUrl.Substring(lastSlash+1,lastPoint-lastSlash-1);                            
                    }

                    // Here the stop test uses the raw idStr before an AdStructure is created.
                    if (index == 0) tmp_lastId = idStr;

                    if (lastId == idStr)
                    {
                        lastId = tmp_lastId;
                        break;
                    }

                    AdStructure ad = new AdStructure(idStr, filter.Portal, filter.Title);
                    if (lastId == string.Empty)
                    {
                        ad.StateColor = "White";
                    }
                    else
                    {
                        ad.StateColor = "Red";
                    }

                    ad.AdUrl = adUrl;

                    // <div class="announcement-title">
                    nodeTitle = newNode.SelectSingleNode(".//div[@class='announcement-title']");
                    if (nodeTitle != null) {
                        ad.Title = nodeTitle.InnerText;
                    }

                    // <div class="announcement-pricing-info">
                    // <strong>2 200</strong>
                    // <strong>€</strong> <span>(11.12 %)</span><div class="dashed-element" m-popup-text="Greitas apskaičiavimas be PVM."></div></div>
                    nodeTitle = newNode.SelectSingleNode(".//div[@class='announcement-pricing-info']/strong");
                    // Only the first strong element is read, which holds the amount; the currency
                    // sits in a later strong element.
                    if (nodeTitle != null) {
                        ad.Price = nodeTitle.InnerText;
                    }

                    // <div class="item-menu details-list fr">
                    //<div class="fr">
                    //prieš 9 min
                    //</div>
                    //<div class="phone fl"><span id="sell_phone-1825864">
                    //Parodyti telefoną
                    //</span></div>
                    //</div>
                    nodeTitle = newNode.SelectSingleNode(".//div[@class='item-menu details-list fr']/div[contains(@class, 'fr')]");
                    if (nodeTitle != null)
                    {
                        string text = nodeTitle.InnerText.Replace("&nbsp;", " ");
                        // Same relative-age conversion as the other scrapers that use it, applied
                        // after &nbsp; is turned into a space.
                        Match matches = Regex.Match(text, @"prieš\s*(?<time>\d*)\s(?<type>\w*)");
                        if (matches.Success)
                        {
                            int time = 0;
                            string type = matches.Groups["type"].Value;
                            DateTime outTime = DateTime.Now;

                            if (Int32.TryParse(matches.Groups["time"].Value, out time))
                            {
                                time = time * -1;
                                switch (type)
                                {
                                    case "min":
                                        outTime = outTime.AddMinutes(time);
                                        break;
                                    case "val":
                                        outTime = outTime.AddHours(time);
                                        break;
                                    case "d":
                                        outTime = outTime.AddDays(time);
                                        break;
                                    default:
                                        break;
                                }
                            }

                            ad.Date = outTime.ToString(Properties.Settings.Default.DateFormat);
                        }
                        else
                        {
                            ad.Date = text;
                        }
                    }

                    //<div class="announcement-parameters">
                    //  <span>
                    //      2007
                    //  </span>
                    //  <span>
                    //      280 000 km
                    //  </span>
                    //  <span>
                    //      Benzinas
                    //  </span>
                    //<span>
                    //    Kaunas, Pasvalio g.
                    //</span>
                    //</div>
                    nodeTitle = newNode.SelectSingleNode(".//div[@class='announcement-parameters']");
                    if (nodeTitle != null)
                    {
                        // Each span is appended with a trailing comma and space; without spans,
                        // the trimmed block text is used. The last span also becomes City, so the
                        // place appears in both fields.
                        HtmlNodeCollection list = nodeTitle.SelectNodes("span");
                        if (list != null)
                        {
                            string shortTitle = string.Empty;
                            foreach (HtmlNode node in list)
                            {
                                shortTitle = shortTitle + node.InnerText + ", ";
                            }
                            ad.ShortText = shortTitle;
                        }
                        else
                        {
                            ad.ShortText = nodeTitle.InnerText.Trim();
                        }

                        nodeTitle = nodeTitle.SelectSingleNode("span[last()]");
                        if (nodeTitle != null)
                        {
                            ad.City = nodeTitle.InnerText;
                        }
                    }

                    // Paveikslelio paieska
                    nodeTitle = newNode.SelectSingleNode(".//div[@class='announcement-photo']/img");
                    // The image node is looked up even when images are off; its src is stored only
                    // when ShowImages is set and src exists.
                    if (nodeTitle != null && filter.ShowImages && nodeTitle.Attributes["src"] != null)
                    {
                        ad.ImageUrl = nodeTitle.Attributes["src"].Value;
                    }
                    adList.Add(ad);
                    index += 1;
                    if (index + skip == adNodes.Count)
                    {
                        lastId = tmp_lastId;
                    }
                }

                // Raised every pass once anchors were found.
                GetRecentAdsCompleted(this, new GetRecentAdsCompletedEventArgs(adList));
                Thread.Sleep(filter.AdsCheckPeriodMS);
            }
        }

        /// <summary>
        /// Gauna naujausius skelbimus (skelbiu.lt)
        /// </summary>
        /// <param name="filter">Ieškojimo filtras</param>
        private void GetSkelbiuLTRecent(FilterStructure filter)
        {
            HtmlWeb web = new HtmlWeb();
            string lastId = string.Empty;
            HtmlDocument doc;
            while (true)
            {
                doc = web.Load(filter.Url);
                // Each li with class simpleAds is one ad, and its id attribute is the ad id.
                var adNodes = doc.DocumentNode.SelectNodes("//ul/li[@class='simpleAds']");
                List<AdStructure> adList = new List<AdStructure>();
                int index = 0;
                string tmp_lastId = string.Empty;
                // A missing list becomes an empty sequence through ??, so the pass still raises
                // the event with an empty list.
                foreach (HtmlNode newNode in adNodes ?? Enumerable.Empty<HtmlNode>())
                {
                    if (newNode.Attributes["id"] != null && newNode.Attributes["id"].Value != null)
                    {
                        string tmp = newNode.Attributes["ID"].Value;

                        // The raw id string is compared with lastId before any AdStructure is
                        // built.
                        if (index == 0) tmp_lastId = tmp;

                        if (lastId == tmp)
                        {
                            lastId = tmp_lastId;
                            break;
                        }
                        AdStructure ad = new AdStructure(tmp, filter.Portal, filter.Title);
                        if (lastId == string.Empty)
                        {
                            ad.StateColor = "White";
                        }
                        else
                        {
                            ad.StateColor = "Red";
                        }

                        HtmlNode node;
                        //div/div[@class='adsCity']
                        node = newNode.SelectSingleNode("div/div[@class='adsCity']");
                        if (node != null)
                        {
                            ad.City = node.InnerText;
                        }

                        //div/div[@class='adsDate']
                        node = newNode.SelectSingleNode("div/div[@class='adsDate']");
                        if (node != null)
                        {
                            // The date text is read raw and goes through the same relative-age
                            // conversion as the other scrapers that use it.
                            string text = node.InnerText;
                            Match matches = Regex.Match(text, @"prieš\s*(?<time>\d*)\s(?<type>\w*)");
                            if(matches.Success)
                            {
                                int time = 0;
                                string type = matches.Groups["type"].Value;
                                DateTime outTime = DateTime.Now;

                                if (Int32.TryParse(matches.Groups["time"].Value, out time)) {
                                    time = time * -1;
                                    switch(type) {
                                        case "min":
                                            outTime = outTime.AddMinutes(time);
                                            break;
                                        case "val":
                                            outTime = outTime.AddHours(time);
                                            break;
                                        case "d":
                                            outTime = outTime.AddDays(time);
                                            break;
                                        default:
                                            break;    
                                    }
                                }

                                ad.Date = outTime.ToString(Properties.Settings.Default.DateFormat);
                            }
                            else
                            {
                                ad.Date = text;
                            }                           
                        }

                        // img
                        node = newNode.SelectSingleNode("img");
                        // The image is a direct img child of the item and is kept only when
                        // ShowImages is set.
                        if (node != null && filter.ShowImages)
                        {
                            ad.ImageUrl = node.Attributes["src"].Value;
                        }

                        //div/h3/a
                        node = newNode.SelectSingleNode("div/h3/a");
                        if (node != null)
                        {
                            // The heading link gives BaseUrl plus the href and the title text.
                            ad.AdUrl = filter.Portal.BaseUrl + node.Attributes["href"].Value;
                            ad.Title = node.InnerText;
                        }

                        //div/div[@class='adsPrice']
                        node = newNode.SelectSingleNode("div/div[@class='adsPrice']");
                        if (node != null)
                        {
                            // The no-break space entity is removed, not replaced with a space, so
                            // 1&nbsp;000 becomes 1000.
                            ad.Price = node.InnerText.Replace("&euro;", "€").Replace("&nbsp;", "");
                        }

                        //div/div[@class='adsTexts']
                        node = newNode.SelectSingleNode("div/div[@class='adsTexts']");
                        if (node != null)
                        {
                            ad.ShortText = node.InnerText;
                        }

                        adList.Add(ad);
                        index += 1;
                        // index rises only for kept ads; items without an id are passed over
                        // without any counter.
                        if (index == adNodes.Count)
                        {
                            lastId = tmp_lastId;
                        }
                    }
                }
                GetRecentAdsCompleted(this, new GetRecentAdsCompletedEventArgs(adList));
                Thread.Sleep(filter.AdsCheckPeriodMS);
            }
        }

        /// <summary>
        /// Siuncia klaidos pranešimą
        /// </summary>
        /// <param name="ex">Klaidos aprašymas</param>
        private void reportError(Exception ex)
        {
            // Raises ErrorOccured only when a handler is attached. StartChecking sends every
            // exception here except thread aborts.
            if (ErrorOccured != null)
                ErrorOccured(this, ex);
        }
    }
}
