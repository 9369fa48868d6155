using Framework.UI.Localization;
using FrameWork.Versions.Base.CLR;
using Xunit;

namespace VSE.Tests
{
    public class LocalizationTests
    {
        [Fact]
        public void KeyGivesItsTextAndUnknownKeyItself()
        {
            Assert.Equal("Until registered, export will be disabled.", LocalizedString.GetStringResource("UntilRegisteredCommaExportWillBeDisabledPeriod"));
            Assert.Equal("NoSuchKey", LocalizedString.GetStringResource("NoSuchKey"));
        }

        [Fact]
        public void ProductConfigCarriesTheProgramsProductId()
        {
            Assert.Equal("47", ProductConfigRetriever.GetProductConfig(ProductType.VirtualSetEditor).ProductID);
        }
    }
}
