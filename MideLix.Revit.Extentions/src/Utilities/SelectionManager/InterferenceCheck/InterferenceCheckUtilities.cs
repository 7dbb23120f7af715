using System.Collections.Generic;
using System.Data;
using System.Linq;
using Ac.Mui;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using MideLix.ElementUtils;
using MideLix.MepUtils;
using MideLix.Revit.Extentions.Common;
using MideLix.Revit.Extentions.Common.Forms;
using MideLix.Revit.Extentions.Utilities.InterferenceCheckInterferenceRun;
using MideLix.Revit.Extentions.Utilities.InterferenceCheckUtilitiesSelectionMethods;

namespace MideLix.Revit.Extentions.Utilities.SelectionManager.InterferenceCheck
{
    /// <summary>
    /// Finds pairs of model elements whose bounding boxes meet, for a picked or selected set, and
    /// lists them in a form. The form's name lets callers see that a list is already open.
    /// </summary>
    public class InterferenceCheckUtilities
    {
        public const string FormName = "InterferenceCheckForm";

        private readonly UIApplication uiApp;

        private IInterferenceRun interferenceRun;

        private List<Element> elements = new List<Element>();

        /// <summary>
        /// When set, a hit counts only if it has the same type as the element being checked.
        /// </summary>
        public bool searchOnlyForElementsWithSameType;

        public string statusPrompt;

        public List<Element[]> Interferences { get; private set; } = new List<Element[]>();

        public InterferenceCheckUtilities(UIApplication uiApp)
        {
            this.uiApp = uiApp;
        }

        // The elements to check: the allowed ones already selected (when useSelection), else those the user picks.
        public void InitializeInterferenceCheck(ref bool stop, ISelectionFilter selectionFilter, bool useSelection, IElementFillManager elementFillManager = null, IInterferenceRun interferenceRun = null)
        {
            // A null run adds no rule beyond the box, kind and connection tests.
            this.interferenceRun = interferenceRun;
            UIDocument uiDocument = uiApp.ActiveUIDocument;
            List<Element> selected = useSelection ? SelectionUtils.GetElementsFromSelection(uiDocument, null, selectionFilter) : new List<Element>();
            // The user is asked to pick only when no allowed element is already selected.
            if (selected.Count == 0)
            {
                try
                {
                    // Escape throws OperationCanceledException, which is swallowed. selected stays
                    // empty, so stop comes back true.
                    selected = uiDocument.Selection.PickObjects(ObjectType.Element, selectionFilter, statusPrompt).Select(uiDocument.Document.GetElement).ToList();
                }
                catch (Autodesk.Revit.Exceptions.OperationCanceledException)
                {
                }
            }

            elements = elementFillManager == null ? selected : elementFillManager.FillElements(uiApp, selected);
            // stop is true whenever nothing is left to check, including after a cancelled pick or
            // a fill that returns nothing.
            stop = elements.Count == 0;
        }

        public void InvokeInterferenceCheck()
        {
            foreach (Element element in elements)
            {
                // Each hit becomes an [element, other] pair. When both elements are in the set,
                // the same two are found once in each order.
                Interferences.AddRange(GetInterferingElements(element).Select(other => new[] { element, other }));
            }
        }

        // Model elements whose boxes meet the element's, other than itself and the elements connected to it.
        public List<Element> GetInterferingElements(Element element)
        {
            // Elements connected to the checked one touch it by design, so they are left out of
            // the hits.
            List<ElementId> connected = element.GetConnectedElements().Select(e => e.Id).ToList();
            // Only FamilyInstance and HostObject elements can be hits. The checked element itself
            // never is.
            return element.GetFilteredElementCollectorByBoundingBoxXYZ().WhereElementIsNotElementType()
                .Where(other => other.Id != element.Id && (other is FamilyInstance || other is HostObject) && !connected.Contains(other.Id)
                    && (!searchOnlyForElementsWithSameType || other.GetTypeId() == element.GetTypeId())
                    && (interferenceRun == null || interferenceRun.IsInterference(element, other, elements)))
                .ToList();
        }

        // Keeps the first of the pairs of the same two elements (in either order when ignoreOrder).
        public void EliminateRedundantInterferenceElements(bool ignoreOrder)
        {
            // Ids compare as numbers, so 10 sorts after 9. With ignoreOrder, (7,3) and (3,7) both
            // get key "3-7", and only the first of them stays.
            Interferences = Interferences.GroupBy(pair => ignoreOrder && pair[1].Id.IntOrLong() < pair[0].Id.IntOrLong()
                    ? pair[1].Id + "-" + pair[0].Id : pair[0].Id + "-" + pair[1].Id)
                .Select(g => g.First()).ToList();
        }

        // The list of the pairs; the rows selected select their elements.
        public void ShowInterferenceCheckData(bool modal)
        {
            DataTable table = new DataTable(FormName);
            table.Columns.Add("Element", typeof(string));
            table.Columns.Add("Interference", typeof(string));
            // Each row keeps its pair, so a row selected in the grid maps back to its two
            // elements.
            table.Columns.Add(LoggerByDataTable.ColumnName_ElementArray, typeof(Element[]));
            Interferences.ForEach(pair => table.Rows.Add(Describe(pair[0]), Describe(pair[1]), pair));

            FormShowData form = new FormShowData(Localization.GetString("menuItemInterferenceCheck"), new DataView(table)) { Name = FormName };
            form.dataGrid.SelectionChanged += (sender, e) =>
            {
                // Selected rows can share an element, hence Distinct.
                List<ElementId> ids = DgvUtils.GetSelectedRows(form.dataGrid)
                    .SelectMany(row => (Element[])((DataRowView)row.DataBoundItem)[LoggerByDataTable.ColumnName_ElementArray]).Select(el => el.Id).Distinct().ToList();
                // Clearing the grid selection leaves the model selection as it was.
                if (ids.Count > 0)
                {
                    uiApp.ActiveUIDocument.Selection.SetElementIds(ids);
                }
            };
            // The modeless form stays open after the command returns. Callers look for an open
            // form named FormName so they do not open a second one.
            if (modal)
            {
                form.ShowDialog();
            }
            else
            {
                form.Show();
            }
        }

        private static string Describe(Element element)
        {
            // Category can be null, and the text then starts with ": ".
            return element.Category?.Name + ": " + element.Name + " [" + element.Id + "]";
        }
    }
}
