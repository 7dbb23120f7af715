using System.Windows.Forms;

namespace MideLix.Revit.Extentions.Common.Forms
{
    public class FormExtendedRuleParameters : Form
    {
        public DataGridView dgData;
    }
}
