using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace MideLix.ElementUtils
{
    public static class DocumentRefreshUtils
    {
        public static void RegenerateDocument(this Document document)
        {
            document.Regenerate();
        }

        public static void RegenerateWithRefreshActiveView(this Document document)
        {
            RegenerateWithRefreshActiveView(new UIDocument(document));
        }

        public static void RegenerateWithRefreshActiveView(this UIApplication uiApp)
        {
            RegenerateWithRefreshActiveView(uiApp.ActiveUIDocument);
        }

        public static void RegenerateWithRefreshActiveView(this UIDocument uiDocument)
        {
            uiDocument.Document.Regenerate();
            uiDocument.RefreshActiveView();
        }
    }
}
