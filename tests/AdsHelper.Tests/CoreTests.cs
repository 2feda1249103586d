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
        private static readonly string data = Path.Combine(Path.GetTempPath(), "adshelper-site-" + Guid.NewGuid());
        private readonly Microsoft.AspNetCore.Builder.WebApplication site;

        public CoreTests()
        {
            Directory.CreateDirectory(Path.Combine(data, "patterns"));
            File.WriteAllText(Path.Combine(data, "patterns", "generic.json"),
                "{\"list\":\"//ul/li\",\"url\":\"a/@href\",\"price\":\"span[@class='p']\"}");
            site = AdsHelperSite.Site.Start("http://127.0.0.1:8766", data);
            AdsHelper.Properties.Settings.Default["SearchPatternsURL"] = "http://127.0.0.1:8766/patterns/{0}";
        }

        public void Dispose() => site.StopAsync().Wait();

        private static object Check(string portal, string fixture)
        {
            var core = new Core();
            var done = new ManualResetEventSlim();
            object result = null;
            core.GetRecentAdsCompleted += (s, e) => { result ??= e.Ads; done.Set(); };
            core.ErrorOccured += (s, ex) => { result ??= ex; done.Set(); };
            var filter = new FilterStructure
            {
                Title = "Test", Portal = new Portal(portal, portal, "LT"), AdsCheckPeriodD = 10,
                Url = Path.Combine(AppContext.BaseDirectory, "Fixtures", fixture)
            };
            new Thread(() => core.StartChecking(filter)) { IsBackground = true }.Start();
            Assert.True(done.Wait(TimeSpan.FromSeconds(20)), "no answer from Core");
            return result;
        }

        [Fact]
        public void GenericPortalParsesAdsWithPatternsFromSite()
        {
            var ads = Assert.IsType<List<AdStructure>>(Check("generic", "generic.html"));
            Assert.Equal(2, ads.Count);
            Assert.Equal("https://example.test/ad/1", ads[0].AdUrl);
            Assert.Equal("Audi A4", ads[0].Title);
            Assert.Equal("2 900 €", ads[1].Price);
            Assert.Equal("Test", ads[1].FilterTitle);
        }

        [Fact]
        public void PageWithoutListRaisesError()
        {
            var ex = Assert.IsType<Exception>(Check("generic", "empty.html"));
            Assert.Contains("skelbimų sarašo", ex.Message);
        }

        [Fact]
        public void PortalWithoutPatternsRaisesError()
        {
            var ex = Assert.IsType<Exception>(Check("unknown", "generic.html"));
            Assert.Contains("šablonų", ex.Message);
        }
    }
}
