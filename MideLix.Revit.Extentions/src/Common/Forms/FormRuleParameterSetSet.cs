using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using MideLix.Revit.Extentions.Common.Serializations.RuleParameters;

namespace MideLix.Revit.Extentions.Common.Forms
{
    // Edits a set of rule parameter sets (one control each, in the order of its items) and its named configurations;
    // OK takes the grids' values into the same set.
    public class FormRuleParameterSetSet : System.Windows.Forms.Form
    {
        public MulticonfigurationControl controlMulticonfiguration = new MulticonfigurationControl { Dock = DockStyle.Top };
        public TableLayoutPanel tableLayoutPanelParameterSets = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 3 };
        public RuleParameterSetControl ruleParameterSetControl0 = new RuleParameterSetControl { Dock = DockStyle.Fill };
        public RuleParameterSetControl ruleParameterSetControl1 = new RuleParameterSetControl { Dock = DockStyle.Fill };
        public RuleParameterSetControl ruleParameterSetControl2 = new RuleParameterSetControl { Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right };

        private readonly Document _document;

        public FormRuleParameterSetSet(string title, RuleParameterSetSet ruleParameterSetSet, Document document)
        {
            Text = title;
            RuleParameterSetSet = ruleParameterSetSet;
            _document = document;
            StartPosition = FormStartPosition.CenterScreen;

            RuleParameterSetControl[] controls = { ruleParameterSetControl0, ruleParameterSetControl1, ruleParameterSetControl2 };
            // The first two sets share the spare height equally; the third, anchored rather than
            // docked, takes its own height.
            tableLayoutPanelParameterSets.RowStyles.Add(new RowStyle(SizeType.Percent, 50));
            tableLayoutPanelParameterSets.RowStyles.Add(new RowStyle(SizeType.Percent, 50));
            tableLayoutPanelParameterSets.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            // Only the first three items get a control; further items are not shown and keep their
            // values. With fewer items, the unused controls stay out of the layout.
            for (int i = 0; i < controls.Length && i < ruleParameterSetSet.Items.Count; i++)
            {
                tableLayoutPanelParameterSets.Controls.Add(controls[i], 0, i);
                controls[i].Init(ruleParameterSetSet.Items[i]);
                controls[i].SetData();
            }

            this.AddOkCancelButtons(tableLayoutPanelParameterSets, controlMulticonfiguration);
            // The grids' values go into the set only when the form closes with OK.
            FormClosing += (sender, e) =>
            {
                if (DialogResult == DialogResult.OK)
                {
                    RefreshSets();
                }
            };
        }

        public System.Drawing.Point PrevLocation
        {
            get => Location;
            set
            {
                // Manual is set first; under CenterScreen the location would be overridden when
                // the form is shown.
                StartPosition = FormStartPosition.Manual;
                Location = value;
            }
        }

        public FormExitCodes ExitCode { get; set; }

        public RuleParameterSetSet RuleParameterSetSet { get; private set; }

        public void SetControlMulticonfigurationWidth(int width)
        {
            // Only buttons placed directly in the control are resized.
            foreach (Button button in controlMulticonfiguration.Controls.OfType<Button>())
            {
                button.Width = width;
            }
        }

        public void RefreshSets()
        {
            // Only controls placed in the layout are refreshed, so unused ones never write to the
            // set.
            foreach (RuleParameterSetControl control in tableLayoutPanelParameterSets.Controls.OfType<RuleParameterSetControl>())
            {
                control.RefreshParameterSet(_document);
            }
        }
    }
}
