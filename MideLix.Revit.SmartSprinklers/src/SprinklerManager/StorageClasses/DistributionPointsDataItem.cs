/*
 * Public-field record for one distribution point, linking walker tree entries for a fitting and a
 * pipe with a diameter, a point, a junction preference and a point type.
 */
using MideLix.Revit.Extentions.MEP;

using Autodesk.Revit.DB.Plumbing;

using static MideLix.Revit.Extentions.MEP.CompleteSystemElementsWalker;

namespace MideLix.Revit.SmartSprinklers.SprinklerManager.StorageClasses
{
    public class DistributionPointsDataItem
    {
        public MideLix.Revit.Extentions.MEP.CompleteSystemElementsWalker.SystemTreeElement DistributionFitting;

        public MideLix.Revit.Extentions.MEP.CompleteSystemElementsWalker.SystemTreeElement DistributionPipe;

        public double Diameter;

        public Autodesk.Revit.DB.XYZ Point;

        public Autodesk.Revit.DB.JunctionType PreferredJunctionType;

        /// <summary>
        /// This Revit Pipe is a separate field from DistributionPipe, and nothing here ties the two
        /// together.
        /// </summary>
        public Autodesk.Revit.DB.Plumbing.Pipe Pipe;

        public DistributionPointType DistributionPointType;
    }
}
