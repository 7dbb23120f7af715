using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI.Selection;

namespace MideLix.ElementUtils.SelectionFilter
{
    public class ElementCategoryFilter : ISelectionFilter
    {
        private readonly BuiltInCategory[] _categories;
        private readonly bool _checkForInstance;
        private readonly Func<Element, bool> _additionalCheck;

        public ElementCategoryFilter(BuiltInCategory[] categories, bool checkForInstance = false, Func<Element, bool> additionalCheck = null)
        {
            _categories = categories ?? new BuiltInCategory[0];
            _checkForInstance = checkForInstance;
            _additionalCheck = additionalCheck;
        }

        public virtual bool AllowElement(Element element)
        {
            if (element?.Category == null)
            {
                return false;
            }
            if (_checkForInstance && element is ElementType)
            {
                return false;
            }
            long categoryId = element.Category.Id.IntOrLong();
            if (!_categories.Any(category => (long)category == categoryId))
            {
                return false;
            }
            return _additionalCheck == null || _additionalCheck(element);
        }

        public virtual bool AllowReference(Reference reference, XYZ position)
        {
            return false;
        }
    }
}
