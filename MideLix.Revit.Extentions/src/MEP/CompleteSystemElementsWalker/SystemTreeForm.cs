using System;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using MideLix.ElementUtils;
using Color = System.Drawing.Color;

namespace MideLix.Revit.Extentions.MEP
{
    public static partial class CompleteSystemElementsWalker
    {
        internal class SystemTreeForm : System.Windows.Forms.Form
        {
            /// <summary>
            /// The fixed GUID finds the stored flags in later sessions. A different GUID would not
            /// find them.
            /// </summary>
            private static readonly Guid DesignPointSchemaGuid = new Guid("5B0C6D1E-2F3A-4B5C-8D7E-9F0A1B2C3D4E");

            private readonly DataTable _rules;

            internal SystemTreeForm(string caption, SystemTreeElement root, DataTable rules, bool designPoints)
            {
                _rules = rules;
                Text = caption;
                Width = 700;
                Height = 500;
                StartPosition = FormStartPosition.CenterScreen;
                // Check boxes appear only in design-point mode.
                var tree = new TreeView { Dock = DockStyle.Fill, CheckBoxes = designPoints, HideSelection = false };
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
                var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 35, FlowDirection = FlowDirection.RightToLeft };
                buttons.Controls.AddRange(new Control[] { cancel, ok });
                Controls.Add(tree);
                Controls.Add(buttons);
                AcceptButton = ok;
                CancelButton = cancel;
                tree.Nodes.Add(NewNode(root));
                tree.ExpandAll();
                if (designPoints)
                {
                    // Flags are saved only when the form closes with OK. Cancel discards the
                    // checks.
                    FormClosed += (s, e) =>
                    {
                        if (DialogResult == DialogResult.OK)
                        {
                            SaveDesignPoints(tree.Nodes[0]);
                        }
                    };
                }
            }

            internal static bool IsDesignPoint(Element element)
            {
                Schema schema = Schema.Lookup(DesignPointSchemaGuid);
                // False for a null element, before the schema exists, or when the element has no
                // entity of it. Tap points therefore read unchecked.
                return element != null && schema != null && element.GetEntity(schema) is Entity entity && entity.IsValid() && entity.Get<bool>("DesignPoint");
            }

            private TreeNode NewNode(SystemTreeElement ste)
            {
                SystemTreeElementAdditionalInfo info = ste.SystemTreeElementAdditionalInfo;
                string role = info.PipeAssignedType switch
                {
                    PipeAssignedType.RangePipe => "Range",
                    PipeAssignedType.PipeDistribution => "Distribution",
                    PipeAssignedType.PipeRiser => "Range connection",
                    _ => info.PipeAssignedType.ToString()
                };
                // Tap points are labelled without an element, since theirs is null. A fitting type
                // is added only for non-curve elements with a specific type.
                string text = (ste.InvisiblePoint ? "Tap" : $"{ste.Element.Category?.Name} {ste.Element.Name}".TrimEnd() + $" [{ste.Id.IntOrLong()}]") + ": " + role
                    + (ste.Element is MEPCurve || info.FittingType == FittingType.Unknown || info.FittingType == FittingType.RangeFitting ? "" : ", " + info.FittingType)
                    + ", sprinklers " + ste.PipeFixtureInformation.SK;
                var node = new TreeNode { Tag = ste, Checked = IsDesignPoint(ste.Element) };
                if (info.FittingType == FittingType.RangeFitting)
                {
                    // Any connection type other than Two is labelled Centre.
                    text += $", {(info.RangeConnectionType == RangeConnectionType.Two ? "Side" : "Centre")} range {info.RangeSprinklerCount}, number {info.RangeNumber}";
                    // Rows must match JunctionType, and a SprinklerCount of -1 matches any count.
                    // The highest MaxSprinklerCount wins. For example, rows (-1, 6) and (4, 5)
                    // with 4 sprinklers give 6. The result is -1 with no table or no matching row.
                    int max = _rules?.Rows.Cast<DataRow>().Where(row => (RangeConnectionType)row["JunctionType"] == info.RangeConnectionType
                        && ((int)row["SprinklerCount"] == -1 || (int)row["SprinklerCount"] == info.RangeSprinklerCount))
                        .Select(row => (int)row["MaxSprinklerCount"]).DefaultIfEmpty(-1).Max() ?? -1;
                    if (max >= 0)
                    {
                        text += ", max " + max;
                        // Red marks a range over its limit.
                        node.ForeColor = info.RangeSprinklerCount > max ? Color.Red : node.ForeColor;
                    }
                }
                node.Text = text;
                node.Nodes.AddRange(ste.Childs.Select(NewNode).ToArray());
                return node;
            }

            private static void SaveDesignPoints(TreeNode node)
            {
                Element element = ((SystemTreeElement)node.Tag).Element;
                // Only changed flags are written, so elements whose flag is unchanged are left
                // untouched.
                if (element != null && node.Checked != IsDesignPoint(element))
                {
                    // The schema is created on the first save.
                    Schema schema = Schema.Lookup(DesignPointSchemaGuid) ?? NewDesignPointSchema();
                    var entity = new Entity(schema);
                    entity.Set("DesignPoint", node.Checked);
                    // This replaces any earlier entity of this schema on the element.
                    element.SetEntity(entity);
                }
                foreach (TreeNode child in node.Nodes)
                {
                    SaveDesignPoints(child);
                }
            }

            private static Schema NewDesignPointSchema()
            {
                var builder = new SchemaBuilder(DesignPointSchemaGuid).SetSchemaName("MideLixDesignPoint");
                builder.AddSimpleField("DesignPoint", typeof(bool));
                return builder.Finish();
            }
        }
    }
}
