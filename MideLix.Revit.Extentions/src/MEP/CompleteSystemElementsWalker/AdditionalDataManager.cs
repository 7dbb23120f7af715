using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using MideLix.ElementUtils;

namespace MideLix.Revit.Extentions.MEP
{
    public static partial class CompleteSystemElementsWalker
    {
        public class AdditionalDataManager
        {
            private readonly UIApplication uiApp;

            public AdditionalDataManager(SystemTreeElement root, UIApplication uiApp)
            {
                GetSystemRoot = root;
                this.uiApp = uiApp;
            }

            public SystemTreeElement GetSystemRoot { get; }

            public void CollectAdditionalData()
            {
                // Count must run first because it creates the info objects that Assign fills and
                // the SK totals that range fittings sum.
                Count(GetSystemRoot);
                Assign(GetSystemRoot, false);
            }

            private static int Count(SystemTreeElement ste)
            {
                ste.SystemTreeElementAdditionalInfo = new SystemTreeElementAdditionalInfo();
                // SK counts the sprinklers in this subtree, including the element itself. For
                // example, a tee with two sprinkler children and a pipe to a third sprinkler gets
                // 3.
                ste.PipeFixtureInformation = new PipeFixtureInformation { SK = (IsSprinkler(ste.Element) ? 1 : 0) + ste.Childs.Sum(Count) };
                return ste.PipeFixtureInformation.SK;
            }

            /// <summary>
            /// inRange turns true once the walk has passed a range pipe. The return value is the
            /// number of range fittings in this subtree.
            /// </summary>
            private static int Assign(SystemTreeElement ste, bool inRange)
            {
                SystemTreeElementAdditionalInfo info = ste.SystemTreeElementAdditionalInfo;
                Element element = ste.Element;
                // Range branches are sought only on fittings outside any range. Under a range, or
                // on a curve, the list stays empty.
                List<SystemTreeElement> ranges = inRange || element is MEPCurve ? new List<SystemTreeElement>() : ste.Childs.Where(IsRangeBranch).ToList();
                if (IsSprinkler(element))
                {
                    info.PipeAssignedType = PipeAssignedType.Sprinkler;
                }
                else if (element is MEPCurve)
                {
                    bool rangePipe = IsRangePipe(element);
                    info.PipeAssignedType = rangePipe ? PipeAssignedType.RangePipe : inRange ? PipeAssignedType.SprinklersRangePipe : PipeAssignedType.PipeDistribution;
                    info.FittingType = inRange || rangePipe ? FittingType.Unknown : FittingType.FlowTee;
                    // Everything downstream of a range pipe counts as in range.
                    inRange |= rangePipe;
                }
                else if (inRange)
                {
                    SystemTreeElementAdditionalInfo parent = ste.Parent?.SystemTreeElementAdditionalInfo;
                    // Inside a range, a fitting directly below a range fitting or riser continues
                    // the riser. Any other fitting counts as range pipe.
                    info.PipeAssignedType = parent?.FittingType == FittingType.RangeFitting || parent?.PipeAssignedType == PipeAssignedType.PipeRiser ? PipeAssignedType.PipeRiser : PipeAssignedType.RangePipe;
                    PartType partType = element.GetPartType();
                    info.FittingType = partType == PartType.Elbow ? FittingType.Elbow : partType == PartType.Transition ? FittingType.Transition
                        : partType == PartType.Tee || partType == PartType.Cross ? FittingType.Tee : FittingType.Unknown;
                }
                else if (ranges.Count > 0)
                {
                    info.PipeAssignedType = PipeAssignedType.PipeRiser;
                    info.FittingType = FittingType.RangeFitting;
                    // Any count above one is reported as Two.
                    info.RangeConnectionType = ranges.Count == 1 ? RangeConnectionType.One : RangeConnectionType.Two;
                    info.RangeSprinklerCount = ranges.Sum(item => item.PipeFixtureInformation.SK);
                }
                else
                {
                    info.PipeAssignedType = PipeAssignedType.PipeDistribution;
                    info.FittingType = ste.Childs.Count > 0 ? FittingType.FlowTee : FittingType.Unknown;
                }
                int rangeFittings = info.FittingType == FittingType.RangeFitting ? 1 : 0;
                foreach (SystemTreeElement child in ste.Childs)
                {
                    rangeFittings += Assign(child, inRange || ranges.Contains(child));
                }
                // The range fitting's number counts itself plus every range fitting below it, so
                // two more downstream give 3. Other elements get 0.
                info.RangeNumber = info.FittingType == FittingType.RangeFitting ? rangeFittings : 0;
                return rangeFittings;
            }

            internal static bool IsRangePipe(Element element)
            {
                return element is Pipe && element.GetParameterValueAsBooleanNotNullable(RangePipe_ParameterName);
            }

            internal static bool IsSprinkler(Element element)
            {
                return element.GetCategoryId() == GlobalConstantsCategories.Sprinklers;
            }

            private static bool IsRangeBranch(SystemTreeElement ste)
            {
                // A chain of single-child, non-sprinkler fittings that ends in a range pipe also
                // counts as a branch into the range.
                return IsRangePipe(ste.Element) || ste.Element is FamilyInstance && !IsSprinkler(ste.Element) && ste.Childs.Count == 1 && IsRangeBranch(ste.Childs[0]);
            }
        }
    }
}
