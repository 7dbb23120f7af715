using System.Drawing;

namespace MideLix.Revit.SmartSprinklers.Properties
{
    // The add-in's texts, and blank placeholders for its icons.
    internal static class Resources
    {
        internal static string ApplicationData_ProductG67 => "MideLix";

        internal static string ApplicationData_SubProductG67 => "SmartSprinklers";

        /// <summary>
        /// Each read builds a new blank bitmap, so every caller gets its own instance. Nothing is
        /// cached or shared between calls.
        /// </summary>
        internal static Bitmap icon_16x16_Help => new Bitmap(16, 16);

        internal static Bitmap icon_16x16_about1 => new Bitmap(16, 16);

        internal static Bitmap RecommendedUpdate => new Bitmap(16, 16);

        internal static Bitmap icon_16x16_SmartSprinklers => new Bitmap(16, 16);

        internal static Bitmap icon_32x32_SmartSprinklers => new Bitmap(32, 32);

        internal static Bitmap icon_32x32_SmartSprinklersUpdate => new Bitmap(32, 32);
    }
}
