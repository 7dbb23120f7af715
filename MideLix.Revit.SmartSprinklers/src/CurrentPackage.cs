using System.IO;
using Ac.Products;

namespace MideLix.Revit.SmartSprinklers
{
    /// <summary>
    /// Package description wrapping the single component. Its Id differs from the component Id.
    /// </summary>
    public static class CurrentPackage
    {
        public static Package Package { get; } = CreatePackage();

        /// <summary>
        /// This is the assembly folder itself, the parent of the component's Library folder.
        /// </summary>
        public static InstalledPackage InstalledPackage { get; } = new InstalledPackage
        {
            Location = Path.GetDirectoryName(typeof(CurrentPackage).Assembly.Location)
        };

        /// <summary>
        /// Reading CurrentComponent.Component below runs that class's static initialisation first.
        /// </summary>
        private static Package CreatePackage()
        {
            var package = new Package
            {
                Definition = new ProductDefinition { Id = "MideLix.SmartSprinklers.Package", Name = "MideLixSmartSprinklers", VersionMajor = 1 },
                DisplayName = "MideLix Smart Sprinklers",
                VersionMinor = 0,
                VersionBuild = 0
            };
            package.Parameters["RibbonTabName"] = "MideLix";
            package.Components.Add(CurrentComponent.Component);
            return package;
        }
    }
}
