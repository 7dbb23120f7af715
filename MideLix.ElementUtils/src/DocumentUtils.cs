using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace MideLix.ElementUtils
{
    public static class DocumentUtils
    {
        // Deletes the element if it is still in its document.
        public static void DeleteElement(this Element element)
        {
            if (element != null && element.IsValidObject)
            {
                element.Document.Delete(element.Id);
            }
        }

        public static Element CopyElement(this Element element, XYZ translation)
        {
            return element.Document.GetElement(ElementTransformUtils.CopyElement(element.Document, element.Id, translation).First());
        }

        public static void DeleteElement(this Document document, string uniqueId)
        {
            CollectorUtils.GetElement(document, uniqueId).DeleteElement();
        }

        public static void DeleteElements(this Document document, List<string> uniqueIds)
        {
            uniqueIds.ForEach(document.DeleteElement);
        }

        // A model line along the curve, on the plane through it upright (across a vertical curve, facing X).
        public static void DrawCurve(this Document document, Curve curve)
        {
            XYZ across = (curve.GetEndPoint(1) - curve.GetEndPoint(0)).CrossProduct(XYZ.BasisZ);
            Plane plane = Plane.CreateByNormalAndOrigin(across.GetLength() < 1e-9 ? XYZ.BasisX : across, curve.GetEndPoint(0));
            document.Create.NewModelCurve(curve, SketchPlane.Create(document, plane));
        }

        public static bool IsActiveUIDocument(Document activeDocument, Document document)
        {
            return document != null && document.Equals(activeDocument);
        }
    }
}
