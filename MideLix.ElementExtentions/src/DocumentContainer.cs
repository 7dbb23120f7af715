using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace MideLix.ElementExtentions
{
    public class DocumentContainer
    {
        public DocumentContainer(UIApplication uiApp, bool checkDocument, bool useActiveDocument)
        {
            UiApp = uiApp;
            ActiveUiDocument = uiApp?.ActiveUIDocument;
            Doc = ActiveUiDocument?.Document;
        }

        public UIApplication UiApp { get; set; }

        public UIDocument ActiveUiDocument { get; set; }

        public Document Doc { get; set; }
    }
}
