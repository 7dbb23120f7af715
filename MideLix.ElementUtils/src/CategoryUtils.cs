using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace MideLix.ElementUtils
{
    public static class CategoryUtils
    {
        public static string GetStringCategories(UIApplication uiApp, List<long> categoryIds)
        {
            return string.Join(", ", uiApp.ActiveUIDocument.Document.Settings.Categories.Cast<Category>()
                .Where(c => categoryIds.Contains(c.Id.IntOrLong())).Select(c => c.Name));
        }

        public static long GetCategoryId(this Element element)
        {
            return element?.Category?.Id.IntOrLong() ?? ElementId.InvalidElementId.IntOrLong();
        }
    }
}
