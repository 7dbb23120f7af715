using System;
using System.Collections.Generic;
using System.Linq;
using Ac.Mui;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

namespace MideLix.ElementUtils
{
    public static class SelectionUtils
    {
        public static void ClearSelection(UIDocument uiDocument)
        {
            uiDocument.Selection.SetElementIds(new List<ElementId>());
        }

        public static void SelectElements(UIDocument uiDocument, IEnumerable<Element> elements, bool showElements)
        {
            uiDocument.Selection.SetElementIds(elements.Select(e => e.Id).ToList());
        }

        public static List<Element> GetElementsSelected(UIApplication uiApp)
        {
            UIDocument uiDocument = uiApp.ActiveUIDocument;
            return uiDocument.Selection.GetElementIds().Select(uiDocument.Document.GetElement).Where(e => e != null).ToList();
        }

        public static List<Element> GetElementsSelected(this Document document)
        {
            return new UIDocument(document).Selection.GetElementIds().Select(document.GetElement).Where(e => e != null).ToList();
        }

        // The selected elements of the categories (all when null) that the filter (when given) allows.
        public static List<Element> GetElementsFromSelection(UIDocument uiDocument, List<long> categoryIds, ISelectionFilter selectionFilter)
        {
            return uiDocument.Selection.GetElementIds().Select(uiDocument.Document.GetElement)
                .Where(e => e != null && (categoryIds == null || categoryIds.Contains(e.GetCategoryId())) && (selectionFilter == null || selectionFilter.AllowElement(e))).ToList();
        }

        // The one selected element the filter allows, otherwise the one the user picks (null on Esc).
        public static Element GetElementFromSelectionOrPrompt(Document document, ISelectionFilter selectionFilter, string prompt, bool clearSelection)
        {
            var uiDocument = new UIDocument(document);
            Element element = GetElementsFromSelection(uiDocument, null, selectionFilter).FirstOrDefault();
            if (clearSelection)
            {
                ClearSelection(uiDocument);
            }

            return element ?? Pick(uiDocument, ObjectType.Element, selectionFilter, prompt);
        }

        public static Element GetElementInSpace(UIDocument uiDocument)
        {
            return Pick(uiDocument, ObjectType.Element, null, Localization.GetString("messageSelectElementInSpace"));
        }

        public static Element PromptUserToSelectInModel(UIApplication uiApp, ObjectType objectType, ISelectionFilter selectionFilter, string prompt, bool clearSelection = false)
        {
            if (clearSelection)
            {
                ClearSelection(uiApp.ActiveUIDocument);
            }

            return Pick(uiApp.ActiveUIDocument, objectType, selectionFilter, prompt);
        }

        // The picked element, null when the user cancels.
        private static Element Pick(UIDocument uiDocument, ObjectType objectType, ISelectionFilter selectionFilter, string prompt)
        {
            try
            {
                return uiDocument.Document.GetElement(selectionFilter == null ? uiDocument.Selection.PickObject(objectType, prompt)
                    : uiDocument.Selection.PickObject(objectType, selectionFilter, prompt));
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                return null;
            }
        }

        public static Element PromptUserToSelectInModel(UIApplication uiApp, ObjectType objectType, ISelectionFilter selectionFilter, string prompt, ref XYZ pickedPoint, bool showMessageOnCancel)
        {
            bool canceled = false;
            Reference reference = PromptUserToSelectInModelReference(uiApp, objectType, selectionFilter, prompt, ref canceled);
            pickedPoint = reference?.GlobalPoint;
            return reference == null ? null : uiApp.ActiveUIDocument.Document.GetElement(reference);
        }

        public static Reference PromptUserToSelectInModelReference(UIApplication uiApp, ObjectType objectType, ISelectionFilter selectionFilter, string prompt, ref bool canceled)
        {
            try
            {
                return selectionFilter == null ? uiApp.ActiveUIDocument.Selection.PickObject(objectType, prompt)
                    : uiApp.ActiveUIDocument.Selection.PickObject(objectType, selectionFilter, prompt);
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                canceled = true;
                return null;
            }
        }
    }
}
