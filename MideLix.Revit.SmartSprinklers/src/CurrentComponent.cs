using System.IO;
using Ac.Products;
using Ac.Products.Modules;
using Ac.Revit.Menu;

namespace MideLix.Revit.SmartSprinklers
{
    /// <summary>
    /// Static description of the sprinkler component. Both properties are built once, on first use
    /// of the class.
    /// </summary>
    public static class CurrentComponent
    {
        public static Component Component { get; } = CreateComponent();

        /// <summary>
        /// The library folder is a "Library" subfolder beside this assembly, so it moves with the
        /// install location.
        /// </summary>
        public static InstalledComponent InstalledComponent { get; } = new InstalledComponent
        {
            LibraryLocation = Path.Combine(Path.GetDirectoryName(typeof(CurrentComponent).Assembly.Location), "Library")
        };

        /// <summary>
        /// Only the large image signals a pending update; the small image never changes.
        /// </summary>
        public static void SetBitmapForMainButton(DropDownButton button, bool updateRequired)
        {
            button.Image = Properties.Resources.icon_16x16_SmartSprinklers;
            button.LargeImage = updateRequired ? Properties.Resources.icon_32x32_SmartSprinklersUpdate : Properties.Resources.icon_32x32_SmartSprinklers;
        }

        /// <summary>
        /// Parameter keys are plain strings, so a misspelt key is not caught at compile time.
        /// </summary>
        private static Component CreateComponent()
        {
            var component = new Component
            {
                Definition = new ProductDefinition { Id = CurrentComponentId.Id, Name = "SmartSprinklers", VersionMajor = 1 },
                DisplayName = "Smart Sprinklers"
            };
            component.Parameters["RibbonTabName"] = "MideLix";
            component.Parameters["AppShortName"] = "SmartSprinklers";
            component.Parameters["EHelpUrl"] = "http://www.help.example/Smart-Sprinklers-E-Help-001/";
            return component;
        }
    }
}
