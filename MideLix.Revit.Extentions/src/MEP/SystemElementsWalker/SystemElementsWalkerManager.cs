using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using MideLix.ElementUtils;
using MideLix.MepUtils;
using static MideLix.Revit.Extentions.MEP.CompleteSystemElementsWalker;

namespace MideLix.Revit.Extentions.MEP.SystemElementsWalker
{
    /// <summary>
    /// Narrows the complete walker to the system of one picked element. The three flags decide
    /// whether the result is selected, whether branch ends are dropped and whether the form opens.
    /// </summary>
    public class SystemElementsWalkerManager : CompleteSystemElementsWalker.SystemElementsWalkerManager
    {
        private readonly bool selectElements;
        private readonly bool withoutEnds;
        private readonly bool showForm;

        public bool DesignPointMode { get; set; }

        public SystemElementsWalkerManager()
        {
        }

        public SystemElementsWalkerManager(bool selectElements, bool withoutEnds, bool showForm)
        {
            this.selectElements = selectElements;
            this.withoutEnds = withoutEnds;
            this.showForm = showForm;
        }

        public DialogResult ShowSelectedElementsSystem(UIApplication uiApp, string caption)
        {
            this.uiApp = uiApp;
            XYZ pickedPoint = null;
            Element element = Pick(SystemFilter, caption, ref pickedPoint);
            if (element == null)
            {
                return DialogResult.Cancel;
            }
            var elements = new List<SystemTreeElement>();
            // This keeps only tree items that carry an element. With withoutEnds, items with no
            // children (the ends of the branches) are left out too.
            BuildTree(element, element.GetConnectors()).CollectElements(ref elements, item => item.Element != null && !(withoutEnds && item.Childs.Count == 0));
            if (selectElements)
            {
                SelectionUtils.SelectElements(uiApp.ActiveUIDocument, elements.Select(item => item.Element), true);
            }
            // In design point mode the form always opens, whatever showForm says. Otherwise OK
            // comes back at once, without the form.
            return DesignPointMode || showForm ? ShowForm(Root, DesignPointMode, caption) : DialogResult.OK;
        }
    }
}
