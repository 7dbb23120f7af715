using System.Windows.Forms;

namespace MideLix.Revit.Extentions.Utilities
{
    public static class MessageBoxHelper
    {
        /// <summary>
        /// Shows an OK-only box with an empty caption and no icon.
        /// </summary>
        public static DialogResult Show(string text)
        {
            return MessageBox.Show(text);
        }
    }
}
