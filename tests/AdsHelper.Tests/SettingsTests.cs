/*
 * Checks that user settings and the portal list survive a save-and-load cycle.
 */
using System.IO;
using System.Xml.Serialization;
using Xunit;

namespace AdsHelper.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void AdsInGridSurvivesSaveAndReload()
        {
            AdsHelper.Properties.Settings.Default.AdsInGrid = 321;
            AdsHelper.Properties.Settings.Default.Save();
            // Reload reads the stored values back, so the assertion checks what Save wrote rather
            // than the value still in memory.
            AdsHelper.Properties.Settings.Default.Reload();
            Assert.Equal(321, AdsHelper.Properties.Settings.Default.AdsInGrid);
        }

        [Fact]
        public void PortalCollectionReloadsWithoutDuplicates()
        {
            var serializer = new XmlSerializer(typeof(PortalCollection));
            var saved = new StringWriter();
            serializer.Serialize(saved, new PortalCollection());
            // XmlSerializer adds loaded items to a list the constructor may already have filled,
            // so equal counts show the reload did not duplicate portals.
            var loaded = (PortalCollection)serializer.Deserialize(new StringReader(saved.ToString()));
            Assert.Equal(new PortalCollection().portals.Count, loaded.portals.Count);
        }
    }
}
