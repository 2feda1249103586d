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
            AdsHelper.Properties.Settings.Default.Reload();
            Assert.Equal(321, AdsHelper.Properties.Settings.Default.AdsInGrid);
        }
    }
}
