using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Components.UI.Config;
using Xunit;

namespace VSE.Tests
{
    public class ConfigTests
    {
        [Fact]
        public void SettingsSavedAreReadBackAtTheNextStart()
        {
            // A fresh folder for each run, so no settings left from an earlier run can make the
            // read-back pass.
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            UserHandler.GetUserHandler().InitUserHandler(folder);
            UserHandler.GetUserHandler().SetAttribute("RecentProject0", @"C:\Sets\News.lsproj", "VSE3_Settings", true);
            // Disposing is what the test counts on to write the settings out. The next handler
            // reads them back from the same folder.
            UserHandler.GetUserHandler().Dispose();

            UserHandler next = UserHandler.GetUserHandler();
            next.InitUserHandler(folder);

            Assert.Equal(@"C:\Sets\News.lsproj", next.GetAttribute("RecentProject0", "VSE3_Settings"));
            // A key is looked up in its own section. A missing key, or the same key in another
            // section, gives null.
            Assert.Null(next.GetAttribute("RecentProject1", "VSE3_Settings"));
            Assert.Null(next.GetAttribute("RecentProject0", "Installer"));
        }

        [Fact]
        public void ConfigurationDirectoriesAreRegisteredForTheModule()
        {
            // The unknown shortcut must not stop the parse, and the directories of module Other
            // must not be registered for VSE2.
            var config = XElement.Parse(
                @"<products><product>
                    <directories module='VSE2'>
                      <directory shortcut='LIVESETS' name='LiveSets' path='D:\LiveSets'/>
                      <directory shortcut='NoSuchShortcut' name='x' path='D:\x'/>
                    </directories>
                    <directories module='Other'>
                      <directory shortcut='VSE_FLARES' name='Flares' path='D:\Flares'/>
                    </directories>
                  </product></products>");

            new ConfigParser("VSE2").Parse(config);

            Assert.Equal(@"D:\LiveSets", DirectoryProperties.GetFirstDirectory(DirectoryProperties.ShortcutType.LIVESETS));
            // A shortcut with no directory gives an empty string, not null.
            Assert.Equal(string.Empty, DirectoryProperties.GetFirstDirectory(DirectoryProperties.ShortcutType.VSE_FLARES));
        }

        [Fact]
        public void TheProgramsDefaultConfigurationGivesTheExportFolder()
        {
            // As MainWindow.ParseCmdArgs does with the embedded script when no product XML is given.
            string config = File.ReadAllText(Path.Combine(Repo.Root, "VSE", "Resources", "main_script_debug.xml"));
            // The placeholder is replaced as the program would replace it, so the expected path
            // starts with this folder.
            config = config.Replace("%TCHD%", @"C:\Program Files\VSE");

            new ConfigParser("VSE2").Parse(XElement.Parse(config));

            Assert.Equal(@"C:\Program Files\VSE\Content\LiveSets", DirectoryProperties.GetFirstDirectory(DirectoryProperties.ShortcutType.LIVESETS));
        }

        [Fact]
        public void AFolderSetAgainUnderItsNameReplacesItAndANewNameComesAfter()
        {
            DirectoryProperties.SetProperties(DirectoryProperties.ShortcutType.LAST_USED_PROJECT, @"D:\Old", "Projects");
            DirectoryProperties.SetProperties(DirectoryProperties.ShortcutType.LAST_USED_PROJECT, @"D:\Projects", "Projects");
            DirectoryProperties.SetProperties(DirectoryProperties.ShortcutType.LAST_USED_PROJECT, @"D:\More", "More");

            // Earlier tests may have added folders to this static list, so only its last two
            // entries are checked.
            Assert.Equal(new[] { @"D:\Projects", @"D:\More" }, DirectoryProperties.GetDirectories(DirectoryProperties.ShortcutType.LAST_USED_PROJECT).ToArray()[^2..]);
        }
    }
}
