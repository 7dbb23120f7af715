using System.Windows.Forms;

namespace MideLix.Revit.Extentions.Common.Forms
{
    internal static class FormUtils
    {
        // Adds the form's content (the first control docked to fill) above a bar with the OK and Cancel buttons.
        internal static void AddOkCancelButtons(this Form form, params Control[] content)
        {
            Button buttonOk = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Right };
            Button buttonCancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
            Panel panelButtons = new Panel { Dock = DockStyle.Bottom, Height = 30, Padding = new Padding(3) };
            // Cancel, added last, is docked rightmost, with OK to its left.
            panelButtons.Controls.AddRange(new Control[] { buttonOk, buttonCancel });
            form.AcceptButton = buttonOk;
            form.CancelButton = buttonCancel;
            form.Controls.AddRange(content);
            // Added after the content because docking lays out the last added control first. The
            // bar takes the bottom and the filled content the rest.
            form.Controls.Add(panelButtons);
        }
    }
}
