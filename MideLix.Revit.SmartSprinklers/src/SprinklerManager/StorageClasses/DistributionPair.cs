/*
 * Pairs two SystemTreeElement entries in public fields, both null until a caller assigns them.
 */
using MideLix.Revit.Extentions.MEP;

using static MideLix.Revit.Extentions.MEP.CompleteSystemElementsWalker;

namespace MideLix.Revit.SmartSprinklers.SprinklerManager.StorageClasses
{
    internal class DistributionPair
    {
        public SystemTreeElement Fitting1;
        public SystemTreeElement Fitting2;
    }
}
