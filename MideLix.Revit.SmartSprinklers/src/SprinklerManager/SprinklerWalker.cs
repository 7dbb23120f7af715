using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Ac.Mui;
using MideLix.MepUtils;
using MideLix.Revit.Extentions.MEP;

namespace MideLix.Revit.SmartSprinklers.SprinklerManager
{
    /// <summary>
    /// Walker used to pick a piping system and show it as a tree. ForRangePipe is fixed at
    /// construction.
    /// </summary>
    public class SprinklerWalker : CompleteSystemElementsWalker.SystemElementsWalkerManager
    {
        public ISelectionFilter selectionFilter;

        public SprinklerWalker(UIApplication uiApp, bool forRangePipe)
        {
            this.uiApp = uiApp;
            ForRangePipe = forRangePipe;
        }

        public bool ForRangePipe { get; }

        public XYZ StartPoint { get; set; }

        public Element StartElement { get; set; }

        public PipingSystemType ContourPipingSystemType { get; set; }

        /// <summary>
        /// A cancelled pick returns Cancel without building a tree. With showForm false, the tree
        /// is built and OK is returned without showing the form.
        /// </summary>
        public DialogResult ShowSelectedElementsSystem(UIApplication uiApp, ref XYZ pickedPoint, string transactionGroupName, bool showForm)
        {
            this.uiApp = uiApp;
            StartElement = Pick(selectionFilter, Localization.GetString("messageSelectPipe"), ref pickedPoint);
            if (StartElement == null)
            {
                return DialogResult.Cancel;
            }
            StartPoint = pickedPoint;
            BuildTree(StartElement, StartElement.GetConnectors());
            return showForm ? ShowForm(Root, false, transactionGroupName) : DialogResult.OK;
        }

        public CompleteSystemElementsWalker.SystemTreeElement GetRoot()
        {
            return Root;
        }

        /// <summary>
        /// Elements without an Revit element are dropped before the piping system type is taken
        /// from the rest.
        /// </summary>
        public void DefineContourSprinklersPipingSystemType(CompleteSystemElementsWalker.SystemTreeElement root, List<CompleteSystemElementsWalker.SystemTreeElement> elements)
        {
            ContourPipingSystemType = elements.Where(item => item.Element != null).Select(item => item.Element).ToList().GetPipingSystemType();
        }
    }
}
