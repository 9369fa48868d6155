using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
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
            // An unknown key comes back as itself, not null and not an exception.
            Assert.Equal("NoSuchKey", LocalizedString.GetStringResource("NoSuchKey"));
        }

        [Fact]
        public void EveryKeyTheProgramAsksForHasItsText()
        {
            // Takes literal keys from calls, including both branches of an isSelroto conditional.
            // Group 2 is empty when there is no second branch, hence the length filter.
            var keys = Directory.GetFiles(Path.Combine(Repo.Root, "VSE", "src"), "*.cs")
                .SelectMany(file => Regex.Matches(File.ReadAllText(file), "GetStringResource\\((?:isSelroto\\s*\\?\\s*)?\"(\\w+)\"(?:\\s*:\\s*\"(\\w+)\")?")
                    .SelectMany(match => new[] { match.Groups[1].Value, match.Groups[2].Value }))
                .Where(key => key.Length > 0)
                .Distinct()
                .ToList();

            var table = XElement.Load(Path.Combine(Repo.Root, "Framework.UI.Localization", "src", "Strings.xml"))
                .Elements("string").Select(entry => (string)entry.Attribute("key"));

            // Guards the scan. If the pattern stopped matching, keys would be empty and the next
            // check would pass with nothing tested.
            Assert.Contains("UntilRegisteredCommaExportWillBeDisabledPeriod", keys);
            Assert.Empty(keys.Except(table));
        }

        [Fact]
        public void ProductConfigCarriesTheProgramsProductId()
        {
            Assert.Equal("47", ProductConfigRetriever.GetProductConfig(ProductType.VirtualSetEditor).ProductID);
        }
    }
}
