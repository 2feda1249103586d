/*
 * Runs Core against a local site started from AdsHelperSite.Site that serves pattern files and one
 * page written into a temporary folder. Each test calls Check, which starts Core.StartChecking on
 * its own thread and blocks until a chosen round of GetRecentAdsCompleted or the first
 * ErrorOccured. Check returns either a List of AdStructure or the exception, and the tests assert
 * on its type. The constructor rebuilds the data and starts the site, and Dispose stops it, so
 * each test gets a fresh server on the same port.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using AdsHelper;
using Xunit;

namespace AdsHelper.Tests
{
    // The stand-in site serves the search patterns Core asks for; the settings point at it.
    public class CoreTests : IDisposable
    {
        private const string SiteUrl = "http://127.0.0.1:8766";
        /// <summary>
        /// Static, so every test instance in the run writes into the same folder; the Guid is
        /// picked once per process.
        /// </summary>
        private static readonly string data = Path.Combine(Path.GetTempPath(), "adshelper-site-" + Guid.NewGuid());
        private readonly Microsoft.AspNetCore.Builder.WebApplication site;

        public CoreTests()
        {
            // CreateDirectory does nothing when the folder already exists, so later test instances
            // reuse it.
            Directory.CreateDirectory(Path.Combine(data, "patterns"));
            File.WriteAllText(Path.Combine(data, "patterns", "generic.json"),
                "{\"list\":\"//ul/li\",\"url\":\"a/@href\",\"price\":\"span[@class='p']\"}");
            // WebQuery (marktplaats.nl) reads over HTTP only, so the site serves that page too.
            File.Copy(Fixture("marktplaats.nl.html"), Path.Combine(data, "patterns", "page.json"), true);
            site = AdsHelperSite.Site.Start(SiteUrl, data);
            // The {0} slot sits where the site's /patterns/{code} route takes the file name.
            AdsHelper.Properties.Settings.Default["SearchPatternsURL"] = SiteUrl + "/patterns/{0}";
        }

        /// <summary>
        /// Waiting on StopAsync frees the port before the next test's constructor starts the site
        /// again.
        /// </summary>
        public void Dispose() => site.StopAsync().Wait();

        private static string Fixture(string name) => Path.Combine(AppContext.BaseDirectory, "Fixtures", name);

        // Waits for the given round of checking and returns its ads, or the first error.
        private static object Check(string portal, string url, int round = 1)
        {
            var core = new Core();
            var done = new ManualResetEventSlim();
            object result = null;
            int rounds = 0;
            // Only the completion whose count equals round is kept. With round 2, the first
            // completion makes rounds 1 and is ignored, and the second stores its ads. The ??=
            // keeps an error that was recorded first.
            core.GetRecentAdsCompleted += (s, e) => { if (++rounds == round) { result ??= e.Ads; done.Set(); } };
            // An error in any round ends the wait.
            core.ErrorOccured += (s, ex) => { result ??= ex; done.Set(); };
            var filter = new FilterStructure
            {
                Title = "Test", Portal = new Portal(portal, portal, "LT"), AdsCheckPeriodD = round == 1 ? 10 : 0.001m, Url = url
            };
            // IsBackground keeps the still-running checker from holding the test process open.
            new Thread(() => core.StartChecking(filter)) { IsBackground = true }.Start();
            // A timeout fails the test with this message instead of hanging.
            Assert.True(done.Wait(TimeSpan.FromSeconds(20)), "no answer from Core");
            return result;
        }

        [Fact]
        public void GenericPortalParsesAdsWithPatternsFromSite()
        {
            // generic.json gives the list, url and price paths, and the fixture is expected to
            // yield two ads.
            var ads = Assert.IsType<List<AdStructure>>(Check("generic", Fixture("generic.html")));
            Assert.Equal(2, ads.Count);
            Assert.Equal("https://example.test/ad/1", ads[0].AdUrl);
            Assert.Equal("Audi A4", ads[0].Title);
            Assert.Equal("2 900 €", ads[1].Price);
            Assert.Equal("Test", ads[1].FilterTitle);
        }

        // Each fixture holds only the nodes that portal's parser reads; the last ad is checked.
        [Theory]
        [InlineData("skelbiu.lt", "101", "Audi A4", "http://www.skelbiu.lt/skelbimai/audi-101.html", "1 500 €")]
        [InlineData("autoplius.lt", "102", "Audi A4", "https://autoplius.lt/skelbimai/audi-a4-102.html", "1 500")]
        [InlineData("autogidas.lt", "103", "Audi A4", "http://www.autogidas.lt/skelbimas/audi-103.html", "1 500 €")]
        [InlineData("alio.lt", "104", "Audi A4", "https://www.alio.lt/skelbimai/104.html", "1 500 €")]
        [InlineData("gaspedaal.nl", "105", "Audi A4", "http://gaspedaal.test/105.html", "\u200E€ 1.500")]
        [InlineData("autowereld.nl", "audi", "Audi A4", "http://www.autowereld.nl/auto/x/106-0-audi/", "\u200E€ 1.500")]
        [InlineData("marktplaats.nl", "107", "Audi A4", "/v/auto-s/107-audi", "€ 1.500")]
        [InlineData("plius.lt", "108", "Audi A4", "http://www.plius.lt/skelbimas/audi-108", "1 500 Eur")]
        [InlineData("autoscout24.de", "audi-109", "Audi A4", "https://autoscout24.test/angebote/audi-109?idx=1", "1 500 €")]
        [InlineData("lacentrale.fr", "110", "Audi A4", "http://www.lacentrale.fr/annonce-110.html", "1 500 €")]
        [InlineData("mobile.de", "111", "Audi A4", "https://mobile.test/details?id=111", "1 500 €")]
        [InlineData("ss.lv", "112", "Audi - A4", "http://www.ss.lv/msg/112.html", "1 500 €")]
        [InlineData("auto24.lv", "113", "Audi A4", "http://www.auto24.lv/used/113", "1 500 €")]
        [InlineData("auto.lv", "114", "Audi A4", "http://auto.test/114.html", "1 500 €")]
        [InlineData("autobazar.cz", "115", "Audi A4", "http://autobazar.test/115", "1 500 Kč")]
        [InlineData("sauto.cz", "116", "Audi A4", "http://www.sauto.cz/detail/116", "1 500 Kč")]
        [InlineData("auto.bazos.cz", "117", "Audi A4", "http://www.auto.bazos.cz/inzerat/117/audi.php", "1 500 Kč")]
        [InlineData("leboncoin.fr", "118", "Audi A4", "//leboncoin.test/voitures/118.htm", "1 500 €")]
        [InlineData("ebay.de", "hash=item119", "Audi A4", "https://ebay.test/itm/1?hash=item119", "1 500 EUR")]
        [InlineData("ebay-kleinanzeigen.de", "/s-anzeige/audi", "Audi A4", "http://www.ebay-kleinanzeigen.de/s-anzeige/audi/120", "1 500 €")]
        public void PortalParserReadsAd(string portal, string id, string title, string url, string price)
        {
            var page = portal == "marktplaats.nl" ? SiteUrl + "/patterns/page" : Fixture(portal + ".html");
            // [^1] takes the last ad of the list.
            var ad = Assert.IsType<List<AdStructure>>(Check(portal, page))[^1];
            // A tuple compares all four fields in one assertion and shows every value when one
            // differs.
            Assert.Equal((id, title, url, price), (ad.AdId, ad.Title, ad.AdUrl, ad.Price));
        }

        // The fixtures of the portals below also hold a header, banner or paging node that isn't an ad.
        [Theory]
        [InlineData("generic")]
        [InlineData("auto24.lv")]
        [InlineData("sauto.cz")]
        [InlineData("ss.lv")]
        [InlineData("auto.lv")]
        public void SecondCheckOfSamePageHasNoNewAds(string portal)
        {
            // The second round reads the same page again and must report an empty list.
            Assert.Empty(Assert.IsType<List<AdStructure>>(Check(portal, Fixture(portal + ".html"), 2)));
        }

        [Fact]
        public void PageWithoutAdsIsCheckedAgain()
        {
            // Reaching round 2 with an empty list means a page without ads does not end checking
            // with an error.
            Assert.Empty(Assert.IsType<List<AdStructure>>(Check("skelbiu.lt", Fixture("empty.html"), 2)));
        }

        [Fact]
        public void PageThatCannotBeLoadedRaisesError()
        {
            // IsType requires exactly FileNotFoundException, not a subclass or a wrapper.
            Assert.IsType<FileNotFoundException>(Check("skelbiu.lt", Fixture("missing.html")));
        }

        [Fact]
        public void PageWithoutListRaisesError()
        {
            // IsType matches only the base Exception type itself.
            var ex = Assert.IsType<Exception>(Check("generic", Fixture("empty.html")));
            Assert.Contains("skelbimų sarašo", ex.Message);
        }

        [Fact]
        public void PortalWithoutPatternsRaisesError()
        {
            // The site has no unknown.json, so it answers "null" for this portal's patterns.
            var ex = Assert.IsType<Exception>(Check("unknown", Fixture("generic.html")));
            Assert.Contains("šablonų", ex.Message);
        }
    }
}
