using System;
using System.IO;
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
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            UserHandler.GetUserHandler().InitUserHandler(folder);
            UserHandler.GetUserHandler().SetAttribute("RecentProject0", @"C:\Sets\News.lsproj", "VSE3_Settings", true);
            UserHandler.GetUserHandler().Dispose();

            UserHandler next = UserHandler.GetUserHandler();
            next.InitUserHandler(folder);

            Assert.Equal(@"C:\Sets\News.lsproj", next.GetAttribute("RecentProject0", "VSE3_Settings"));
            Assert.Null(next.GetAttribute("RecentProject1", "VSE3_Settings"));
            Assert.Null(next.GetAttribute("RecentProject0", "Installer"));
        }

        [Fact]
        public void ConfigurationDirectoriesAreRegisteredForTheModule()
        {
            var config = XElement.Parse(
                @"<products><product>
                    <directories module='VSE2'>
                      <directory shortcut='LIVESETS' name='LiveSets' path='D:\LiveSets'/>
                      <directory shortcut='NoSuchShortcut' name='x' path='D:\x'/>
                    </directories>
                    <directories module='Other'>
                      <directory shortcut='Graphics' name='Graphics' path='D:\Graphics'/>
                    </directories>
                  </product></products>");

            new ConfigParser("VSE2").Parse(config);

            Assert.Equal(@"D:\LiveSets", DirectoryProperties.GetFirstDirectory(DirectoryProperties.ShortcutType.LIVESETS));
            Assert.Equal(string.Empty, DirectoryProperties.GetFirstDirectory(DirectoryProperties.ShortcutType.Graphics));
        }
    }
}
