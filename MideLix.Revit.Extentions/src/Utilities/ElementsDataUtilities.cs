using System.Collections.Generic;
using System.Data;
using Autodesk.Revit.DB;

namespace MideLix.Revit.Extentions.Utilities
{
    public static class ElementsDataUtilities
    {
        // One row per element: its Index in the list, "Family: Type" name, type name and the Element itself.
        public static DataTable GetElementsData(this List<Element> elements, bool addEmptyRow = false)
        {
            DataTable dataTable = new DataTable();
            dataTable.Columns.Add("Index", typeof(string));
            dataTable.Columns.Add("FamilyTypeName", typeof(string));
            dataTable.Columns.Add("TypeName", typeof(string));
            dataTable.Columns.Add("Element", typeof(object));
            if (addEmptyRow)
            {
                // The optional leading row has Index "-1" and no element, so it never matches a
                // position in the list.
                dataTable.Rows.Add("-1", "", "", null);
            }

            for (int i = 0; i < elements.Count; i++)
            {
                Element element = elements[i];
                // For an element that is not an ElementType, FamilyName is null, so the name reads
                // ": Name".
                dataTable.Rows.Add(i.ToString(), (element as ElementType)?.FamilyName + ": " + element.Name, element.Name, element);
            }

            return dataTable;
        }
    }
}
