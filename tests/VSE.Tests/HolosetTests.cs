using System;
using System.IO;
using System.Xml.Linq;
using Components.UI.Holoset;
using Xunit;

namespace VSE.Tests
{
    public class HolosetTests
    {
        [Fact]
        public void SavedHolosetOpensAgainAndExportsAsAnEffect()
        {
            // A fresh folder for each run. The export writes the liveset and its image folder
            // beside the project.
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            string image = Path.Combine(folder, "Studio Pano.jpg");
            File.WriteAllBytes(image, new byte[] { 1, 2, 3 });

            var holoset = new HolosetDocument("Studio Pano", image);
            holoset.SaveAs(Path.Combine(folder, "Studio.hsproj"));
            HolosetDocument opened = HolosetDocument.Open(Path.Combine(folder, "Studio.hsproj"));
            string liveset = opened.ExportEffect();

            // The name comes from the project file, not from the one given to the constructor.
            Assert.Equal("Studio", opened.Name);
            Assert.Equal(image, opened.ImagePath);
            Assert.Equal(Path.Combine(folder, "Studio.liveset"), liveset);
            // The image path is relative to the liveset and uses forward slashes. The image is
            // copied into a folder named after the holoset.
            Assert.Equal("Studio/Studio Pano.jpg", (string)XElement.Load(liveset).Attribute("image"));
            Assert.True(File.Exists(Path.Combine(folder, "Studio", "Studio Pano.jpg")));
        }

        [Fact]
        public void AFileThatIsNoHolosetIsRefused()
        {
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "<project/>");

            // Well-formed XML with another root must be refused, not loaded.
            Assert.Throws<InvalidDataException>(() => HolosetDocument.Open(file));
        }
    }
}
