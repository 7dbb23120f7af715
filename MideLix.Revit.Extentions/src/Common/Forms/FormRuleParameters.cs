using System.Windows.Forms;
using MideLix.Revit.Extentions.Common.Serializations.RuleParameters;

namespace MideLix.Revit.Extentions.Common.Forms
{
    // Edits one rule parameter set; OK takes the grid's values into it.
    public class FormRuleParameters : Form
    {
        /// <summary>
        /// Edits the passed set in place: ParameterSet is that same object, so callers read the
        /// result from it after OK.
        /// </summary>
        public FormRuleParameters(RuleParameterSet parameterSet, string title)
        {
            Text = title;
            ParameterSet = parameterSet;
            StartPosition = FormStartPosition.CenterScreen;
            Height = 450;
            RuleParameterSetControl control = new RuleParameterSetControl { Dock = DockStyle.Fill };
            control.Init(parameterSet);
            control.SetData();
            this.AddOkCancelButtons(control);
            // The grid's values reach the set only on OK; Cancel or closing the window leaves the
            // set unchanged.
            FormClosing += (sender, e) =>
            {
                if (DialogResult == DialogResult.OK)
                {
                    control.RefreshParameterSet(null);
                }
            };
        }

        public RuleParameterSet ParameterSet { get; private set; }
    }
}
