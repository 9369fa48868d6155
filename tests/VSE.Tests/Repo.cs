using System;
using System.IO;

namespace VSE.Tests
{
    /// <summary>
    /// The repository's root folder, found upwards from the tests' own.
    /// </summary>
    internal static class Repo
    {
        public static readonly string Root = Find(AppContext.BaseDirectory);

        private static string Find(string folder)
        {
            while (!File.Exists(Path.Combine(folder, "VSE.slnx"))) folder = Path.GetDirectoryName(folder);
            return folder;
        }
    }
}
