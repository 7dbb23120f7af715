using System.Collections.Generic;
using MideLix.Revit.Extentions.MEP;

namespace MideLix.Revit.SmartSprinklers.SprinklerManager.StorageClasses
{
    public class DistributionPointsData
    {
        public List<DistributionPointsDataItem> Items = new List<DistributionPointsDataItem>();

        public DistributionPointsDataItem AddItem(CompleteSystemElementsWalker.SystemTreeElement distributionFitting,
            CompleteSystemElementsWalker.SystemTreeElement distributionPipe, double diameter = 0)
        {
            var item = new DistributionPointsDataItem
            {
                DistributionFitting = distributionFitting,
                DistributionPipe = distributionPipe,
                Diameter = diameter
            };
            Items.Add(item);

            // The item is also stored on the fitting's additional info so the tree element can
            // reach it. A later call for the same fitting replaces that link, but both items stay
            // in Items.
            distributionFitting.SystemTreeElementAdditionalInfo ??= new CompleteSystemElementsWalker.SystemTreeElementAdditionalInfo();
            distributionFitting.SystemTreeElementAdditionalInfo.AdditionalObject = item;
            return item;
        }
    }
}
