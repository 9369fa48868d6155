// Stand-in for the installer compiler. The real compiler builds a setup program from the
// script; this one reads the script's #define lines and writes <OutputDir>\<OutputName>.exe as
// a zip archive of the script folder's Effect\ folder and the licence, readme and icon files
// the defines name.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text.RegularExpressions;

namespace ISCC
{
    public static class Program
    {
        private static readonly Regex ms_define = new Regex("^\\s*#define\\s+(\\w+)\\s+(?:\"([^\"]*)\"|(\\S+))");

        public static int Main(string[] args)
        {
            if (args.Length < 1 || !File.Exists(args[0]))
            {
                Console.Error.WriteLine("ISCC: the script file was not found.");
                return 1;
            }

            string scriptFolder = Path.GetDirectoryName(Path.GetFullPath(args[0]));
            string effectFolder = Path.Combine(scriptFolder, "Effect");
            if (!Directory.Exists(effectFolder))
            {
                Console.Error.WriteLine("ISCC: the Effect folder was not found beside the script.");
                return 1;
            }

            var defines = new Dictionary<string, string>();
            foreach (string line in File.ReadAllLines(args[0]))
            {
                Match match = ms_define.Match(line);
                // Only #define lines are read. The real compiler runs the whole script, with its
                // sections and other directives.
                if (match.Success) defines[match.Groups[1].Value] = match.Groups[2].Success ? match.Groups[2].Value : match.Groups[3].Value;
            }

            if (!defines.TryGetValue("ZennoNiaOutputDir", out string outputDir) || !defines.TryGetValue("ZennoNiaOutputName", out string outputName))
            {
                Console.Error.WriteLine("ISCC: the script names no output folder or file.");
                return 1;
            }

            try
            {
                Directory.CreateDirectory(outputDir);
                string output = Path.Combine(outputDir, outputName + ".exe");
                File.Delete(output);
                using (ZipArchive archive = ZipFile.Open(output, ZipArchiveMode.Create))
                {
                    foreach (string file in Directory.GetFiles(effectFolder, "*", SearchOption.AllDirectories))
                    {
                        archive.CreateEntryFromFile(file, "Effect/" + file.Substring(effectFolder.Length + 1).Replace('\\', '/'));
                    }
                    foreach (string name in new[] { "ZennoNiaLicense", "ZennoNiaReadme", "ZennoNiaIcon" })
                    {
                        if (defines.TryGetValue(name, out string file)) archive.CreateEntryFromFile(Path.Combine(scriptFolder, file), file);
                    }
                }
                Console.WriteLine("ISCC: wrote " + output);
                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("ISCC: " + ex.Message);
                return 1;
            }
        }
    }
}
