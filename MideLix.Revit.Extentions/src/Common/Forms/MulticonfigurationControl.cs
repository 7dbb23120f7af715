using System.IO;
using System.Linq;
using System.Windows.Forms;
using MideLix.Revit.Extentions.Common.Interfaces;
using MideLix.Revit.Extentions.Common.Serializations.RuleParameters;

namespace MideLix.Revit.Extentions.Common.Forms
{
    // The named configurations beside the current one (<store>/<folder>/<sub folder>/<name>.xml): "Save As..." asks a name and
    // saves the form's configuration under it (as the current one too); "Load" makes the chosen one current and restarts the form.
    public class MulticonfigurationControl : UserControl
    {
        /// <summary>
        /// Only names of existing files can be chosen; nothing can be typed.
        /// </summary>
        private readonly ComboBox _comboBoxConfigurations = new ComboBox { Dock = DockStyle.Fill, DropDownStyle = ComboBoxStyle.DropDownList };
        private IMulticonfigurationController _controller;
        private string _serializationName;
        private string _folder;

        public MulticonfigurationControl()
        {
            Height = 28;
            Padding = new Padding(3);
            Button buttonLoad = new Button { Text = "Load", Dock = DockStyle.Right };
            Button buttonSave = new Button { Text = "Save As...", Dock = DockStyle.Right };
            buttonLoad.Click += (sender, e) => LoadConfiguration();
            buttonSave.Click += (sender, e) => SaveConfiguration();
            // The right-docked buttons come after the combo so they are laid out before it fills.
            // Load, added last, ends up rightmost.
            Controls.AddRange(new Control[] { _comboBoxConfigurations, buttonSave, buttonLoad });
        }

        /// <summary>
        /// Sizes of the name dialog of Save As...; both stay 0 unless the owner sets them.
        /// </summary>
        public int FormGetValue_Width { get; set; }

        public int FormGetValue_tbValue_Width { get; set; }

        public void Init(string folderName, string subFolderName, string serializationName, IMulticonfigurationController controller)
        {
            _controller = controller;
            _serializationName = serializationName;
            // Beside the store file of the serialization name: a store <dir>\a.xml with folder F
            // and sub folder S gives <dir>\F\S.
            _folder = Path.Combine(Path.GetDirectoryName(RuleParameterSetSet.GetStorePath(serializationName)), folderName, subFolderName);
            FillConfigurations(controller.GetConfigurationName());
        }

        private void FillConfigurations(string selectedName)
        {
            _comboBoxConfigurations.Items.Clear();
            if (Directory.Exists(_folder))
            {
                // Sorted by name. A missing folder leaves the list empty.
                _comboBoxConfigurations.Items.AddRange(Directory.GetFiles(_folder, "*.xml").Select(Path.GetFileNameWithoutExtension).OrderBy(name => name).ToArray());
            }

            // The list was just cleared, so a name without a file leaves nothing selected.
            _comboBoxConfigurations.SelectedItem = selectedName;
        }

        private void SaveConfiguration()
        {
            TextBox textBoxValue = new TextBox { Text = _controller.GetConfigurationName(), Width = FormGetValue_tbValue_Width, Location = new System.Drawing.Point(10, 10) };
            using (Form formGetValue = new Form { Text = "Configuration Name", Width = FormGetValue_Width, Height = 110, StartPosition = FormStartPosition.CenterParent })
            {
                Button buttonOk = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new System.Drawing.Point(10, 40) };
                formGetValue.Controls.AddRange(new Control[] { textBoxValue, buttonOk });
                formGetValue.AcceptButton = buttonOk;
                // Closing without OK, or a blank name, gives an empty name and nothing is written.
                // The controller may also refuse the name.
                string name = formGetValue.ShowDialog(this) == DialogResult.OK ? textBoxValue.Text.Trim() : "";
                if (name.Length == 0 || !_controller.ChangeConfigurationName(name))
                {
                    return;
                }

                Directory.CreateDirectory(_folder);
                // A configuration file of the same name is overwritten.
                File.Copy(RuleParameterSetSet.GetStorePath(_serializationName), Path.Combine(_folder, name + ".xml"), true);
                FillConfigurations(name);
            }
        }

        private void LoadConfiguration()
        {
            // Does nothing when nothing is selected or the control does not sit on a
            // FormRuleParameterSetSet.
            if (_comboBoxConfigurations.SelectedItem is string name && FindForm() is FormRuleParameterSetSet form)
            {
                // The chosen file overwrites the current store before the form closes with the
                // restarted exit code.
                File.Copy(Path.Combine(_folder, name + ".xml"), RuleParameterSetSet.GetStorePath(_serializationName), true);
                form.ExitCode = FormExitCodes.Restarted;
                form.Close();
            }
        }
    }
}
