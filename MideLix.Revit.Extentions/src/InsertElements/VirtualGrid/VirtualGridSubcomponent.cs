using System.Collections.Generic;
using System.Linq;
using Ac.Mui;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using MideLix.ElementExtentions;
using MideLix.ElementUtils;
using MideLix.Revit.Extentions.InsertElements.Grouping;

namespace MideLix.Revit.Extentions.InsertElements.VirtualGrid
{
    public class VirtualGridSubcomponent
    {
        public FamilyInstance Fi { get; set; }

        // The selected grid elements the filter allows, else the ones the user picks (none when cancelled).
        public static List<FamilyInstance> GetVGSubComponentsFromSelectionOrPrompt(Document document, ISelectionFilter selectionFilter)
        {
            var uiDocument = new UIDocument(document);
            // Elements already selected take precedence. The prompt appears only when none of them
            // pass the filter as family instances.
            List<FamilyInstance> selected = SelectionUtils.GetElementsFromSelection(uiDocument, null, selectionFilter).OfType<FamilyInstance>().ToList();
            try
            {
                return selected.Count > 0 ? selected : uiDocument.Selection.PickObjects(ObjectType.Element, selectionFilter, Localization.GetString("messageSelectSprOrVgElement"))
                    .Select(document.GetElement).OfType<FamilyInstance>().ToList();
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                // Here selected is always empty, so cancelling the prompt gives an empty list and
                // no exception.
                return selected;
            }
        }

        public static FamilyInstance GetVirtualGridFromSelectionOrPrompt(Document document, ISelectionFilter selectionFilter)
        {
            // The as cast yields null for any chosen element that is not a FamilyInstance.
            return SelectionUtils.GetElementFromSelectionOrPrompt(document, selectionFilter, Localization.GetString("messageSelectSprOrVgElement"), false) as FamilyInstance;
        }

        public static List<string> GetUniqueGroupsFromElements(List<FamilyInstance> elements)
        {
            return RvtGroup.GetUniqueGroupsFromElements(elements);
        }

        // The grid elements of the categories in the spaces that the filter allows, of the groups (all when null).
        public static List<FamilyInstance> GetAllVGSubcomponentsInSpatialElements(List<SpatialElement> spatialElements, List<string> groupIds, List<long> categoryIds, ISelectionFilter selectionFilter)
        {
            // The filter runs before the group test. A null groupIds keeps every allowed element,
            // while an empty list keeps none.
            return SpatialElementExt.GetAllFamilyInstancesInSpatialElements(spatialElements, categoryIds)
                .Where(e => selectionFilter.AllowElement(e) && (groupIds == null || groupIds.Contains(RvtGroup.GetGroupID(e)))).ToList();
        }
    }
}
