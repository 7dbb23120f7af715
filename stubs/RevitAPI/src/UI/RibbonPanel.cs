// Revit API stand-in (stubs/RevitAPI): Autodesk.Revit.UI.RibbonPanel
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.UI
{
    public class RibbonPanel
    {
        private readonly List<RibbonItem> _items = new List<RibbonItem>();

        internal RibbonPanel(string name)
        {
            Name = name;
            Title = name;
        }

        public string Name { get; }

        public string Title { get; set; }

        public RibbonItem AddItem(RibbonItemData itemData)
        {
            if (itemData == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentNullException(nameof(itemData));
            }
            if (_items.Any(i => i != null && i.Name == itemData.Name))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("An item named \"" + itemData.Name + "\" already exists in the panel \"" + Name + "\".");
            }

            RibbonItem item = itemData switch
            {
                PushButtonData pushButtonData => new PushButton(pushButtonData),
                PulldownButtonData pulldownButtonData => new PulldownButton(pulldownButtonData),
                _ => throw new Autodesk.Revit.Exceptions.ArgumentException("The item data is not of a type a panel takes: " + itemData.GetType().Name + ".")
            };
            _items.Add(item);
            return item;
        }

        // A separator is kept as a null entry between the items.
        public void AddSeparator()
        {
            _items.Add(null);
        }

        public IList<RibbonItem> GetItems()
        {
            return _items.Where(i => i != null).ToList();
        }
    }
}
