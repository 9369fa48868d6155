using System.IO;
using System.Xml.Linq;

namespace Components.UI.Holoset
{
    /// <summary>
    /// A holoset: a panorama image with a name, kept in an .hsproj file (plain XML naming both).
    /// </summary>
    public class HolosetDocument
    {
        public HolosetDocument(string name, string imagePath)
        {
            Name = name;
            ImagePath = imagePath;
        }

        public string Name { get; private set; }

        /// <summary>The panorama image; empty for a new, empty holoset.</summary>
        public string ImagePath { get; private set; }

        /// <summary>The .hsproj it was last opened from or saved to; null before the first save.</summary>
        public string ProjectPath { get; private set; }

        public static HolosetDocument Open(string projectPath)
        {
            XElement root = XElement.Load(projectPath);
            if (root.Name != "holoset") throw new InvalidDataException(projectPath + " is not a holoset project.");
            return new HolosetDocument((string)root.Attribute("name"), (string)root.Attribute("image") ?? string.Empty) { ProjectPath = projectPath };
        }

        /// <summary>
        /// Writes the .hsproj; the holoset takes the file's name and is from then on that file.
        /// </summary>
        public void SaveAs(string projectPath)
        {
            Name = Path.GetFileNameWithoutExtension(projectPath);
            new XElement("holoset", new XAttribute("name", Name), new XAttribute("image", ImagePath)).Save(projectPath);
            ProjectPath = projectPath;
        }

        /// <summary>
        /// Exports the holoset as an effect beside its .hsproj: &lt;name&gt;.liveset (plain XML) and a
        /// folder &lt;name&gt; holding the image; gives the .liveset's path. The thumbnail
        /// &lt;name&gt;.png beside it is the caller's to write.
        /// </summary>
        public string ExportEffect()
        {
            string folder = Path.GetDirectoryName(ProjectPath);
            string imageFolder = Path.Combine(folder, Name);
            Directory.CreateDirectory(imageFolder);
            string image = Path.GetFileName(ImagePath);
            File.Copy(ImagePath, Path.Combine(imageFolder, image), true);

            string liveset = Path.Combine(folder, Name + ".liveset");
            new XElement("liveset", new XAttribute("type", "holoset"), new XAttribute("name", Name),
                new XAttribute("image", Name + "/" + image)).Save(liveset);
            return liveset;
        }
    }
}
