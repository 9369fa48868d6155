using System;
using System.IO;

namespace FrameWork.Versions.Base.CLR
{
    /// <summary>
    /// The products whose configuration this system may hold; each Desc_Attr names the product's folder.
    /// </summary>
    public enum ProductCategory
    {
        [Desc_Attr("TriCaster")]
        TriCaster,
        [Desc_Attr("VSE")]
        VSE,
        [Desc_Attr("Virtual Set Editor")]
        VirtualSetEditor,
    }

    public static class ProductPaths
    {
        private const string CompanyFolder = "ZennoNia";

        /// <summary>
        /// The folder that holds a product's configuration on this system: under the data folder
        /// shared by all users, or under the current user's own.
        /// </summary>
        public static string GetConfigurationPath(ProductCategory category, bool allUsers)
        {
            string root = Environment.GetFolderPath(allUsers
                ? Environment.SpecialFolder.CommonApplicationData
                : Environment.SpecialFolder.ApplicationData);
            return Path.Combine(Path.Combine(root, CompanyFolder), Desc_Attr.TextOf(category));
        }
    }
}
