using System.Windows.Forms;
using Ac.Mui;

namespace MideLix.Revit.Extentions.Utilities
{
    public static class MessageBoxUtilities
    {
        private const string Caption = "MideLix";

        public static DialogResult ShowMessage1(this string text, MessageBoxIcon icon, bool topMost = false, bool showCaption = true)
        {
            // Without showCaption, the title bar is left empty.
            string caption = showCaption ? Caption : string.Empty;
            if (!topMost)
            {
                return MessageBox.Show(text, caption, MessageBoxButtons.OK, icon);
            }

            // The owner form is never shown. Marked top-most, it keeps the box above other
            // windows, and it is disposed once the box closes.
            using (Form owner = new Form { TopMost = true, ShowInTaskbar = false })
            {
                return MessageBox.Show(owner, text, caption, MessageBoxButtons.OK, icon);
            }
        }

        public static DialogResult ShowMessage(string key, MessageBoxIcon icon)
        {
            return Localization.GetString(key).ShowMessage1(icon);
        }

        public static DialogResult ShowTextYesNoCancel(string text)
        {
            return MessageBox.Show(text, Caption, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
        }
    }
}
