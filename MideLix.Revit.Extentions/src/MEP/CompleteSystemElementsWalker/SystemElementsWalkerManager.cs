using System.Data;
using System.Linq;
using System.Windows.Forms;
using Ac.Mui;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using MideLix.ElementUtils;
using ElementCategoryFilter = MideLix.ElementUtils.SelectionFilter.ElementCategoryFilter;
using MideLix.MepUtils;

namespace MideLix.Revit.Extentions.MEP
{
    public static partial class CompleteSystemElementsWalker
    {
        public class SystemElementsWalkerManager
        {
            public UIApplication uiApp;

            public DataTable DesignPointRulesSetDT { get; set; }

            protected SystemTreeElement Root;

            /// <summary>
            /// Trees are walked only through pipes, pipe fittings and sprinklers.
            /// </summary>
            protected static readonly ISelectionFilter SystemFilter = new ElementCategoryFilter(new[] { BuiltInCategory.OST_PipeCurves,
                BuiltInCategory.OST_PipeFitting, BuiltInCategory.OST_Sprinklers });

            public DialogResult ShowFormWithJustTreeModless()
            {
                XYZ pickedPoint = null;
                Element element = Pick(SystemFilter, Localization.GetString("messageSelectPipe"), ref pickedPoint);
                // A null pick means the user cancelled. All connectors of the picked element are
                // walked, so the tree spreads in every direction.
                return element == null ? DialogResult.Cancel : ShowForm(BuildTree(element, element.GetConnectors()), false);
            }

            public DialogResult ShowFormWithJustTreeModlessForRangePipe()
            {
                XYZ pickedPoint = null;
                Element pipe = Pick(new ElementCategoryFilter(new[] { BuiltInCategory.OST_PipeCurves }, false, AdditionalDataManager.IsRangePipe),
                    Localization.GetString("messageSelectPipe"), ref pickedPoint);
                if (pipe == null)
                {
                    return DialogResult.Cancel;
                }
                // This first walk over the whole system serves only to locate the range fitting.
                // It uses its own SystemManager so it does not touch Root, and the second walk
                // starts with a fresh visited set.
                SystemTreeElement system = new SystemManager(uiApp).BuildTree(pipe, pipe.GetConnectors());
                new AdditionalDataManager(system, uiApp).CollectAdditionalData();
                SystemTreeElement fitting = FindRangeFitting(system);
                // The fitting walked as the full tree walks it, fed at its first connector off the picked range, so that it reads
                // the same there (its ranges, sprinklers and number); shown with its ranges, not the distribution it feeds on.
                Connector inlet = fitting?.Element.GetConnectors().FirstOrDefault(c => !c.AllRefs.Cast<Connector>().Any(r => r.Owner.Id == fitting.Parent.Id));
                // Null both when no range fitting was found and when every connector links back to
                // the parent.
                if (inlet == null)
                {
                    return DialogResult.Cancel;
                }
                // Leaving out the inlet keeps the walk from running back up into the feed side.
                SystemTreeElement root = BuildTree(fitting.Element, fitting.Element.GetConnectors().Where(c => c != inlet).ToList());
                // Only direct children are removed. Distribution pipes deeper in the tree stay.
                root.Childs.RemoveAll(item => item.SystemTreeElementAdditionalInfo.PipeAssignedType == PipeAssignedType.PipeDistribution);
                return ShowForm(root, false);
            }

            protected Element Pick(ISelectionFilter filter, string prompt, ref XYZ pickedPoint)
            {
                return SelectionUtils.PromptUserToSelectInModel(uiApp, ObjectType.Element, filter, prompt, ref pickedPoint, false);
            }

            protected SystemTreeElement BuildTree(Element element, System.Collections.Generic.List<Connector> connectors)
            {
                // A new SystemManager on every call means elements seen in an earlier walk are not
                // skipped. Root keeps only the latest tree.
                Root = new SystemManager(uiApp).BuildTree(element, connectors);
                new AdditionalDataManager(Root, uiApp).CollectAdditionalData();
                return Root;
            }

            protected DialogResult ShowForm(SystemTreeElement root, bool designPoints, string caption = "System Element Walker")
            {
                using (var form = new SystemTreeForm(caption, root, DesignPointRulesSetDT, designPoints))
                {
                    return form.ShowDialog();
                }
            }

            /// <summary>
            /// Depth-first from the picked range pipe, descending only through range pipes and
            /// fittings. The first match is a non-sprinkler fitting with a non-range curve child
            /// that either has no sprinklers or leads on to a range pipe.
            /// </summary>
            private static SystemTreeElement FindRangeFitting(SystemTreeElement ste)
            {
                foreach (SystemTreeElement child in ste.Childs.Where(item => !AdditionalDataManager.IsSprinkler(item.Element)))
                {
                    if (child.Element is FamilyInstance && child.Childs.Any(item => item.Element is MEPCurve && !AdditionalDataManager.IsRangePipe(item.Element)
                        && (item.PipeFixtureInformation.SK == 0 || HasRangePipe(item))))
                    {
                        return child;
                    }
                    if (AdditionalDataManager.IsRangePipe(child.Element) || child.Element is FamilyInstance)
                    {
                        SystemTreeElement found = FindRangeFitting(child);
                        if (found != null)
                        {
                            return found;
                        }
                    }
                }
                return null;
            }

            private static bool HasRangePipe(SystemTreeElement ste)
            {
                // Searches the whole subtree, not just direct children.
                return AdditionalDataManager.IsRangePipe(ste.Element) || ste.Childs.Any(HasRangePipe);
            }
        }
    }
}
