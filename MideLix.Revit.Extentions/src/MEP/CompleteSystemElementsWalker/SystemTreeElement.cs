using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using MideLix.ElementUtils;
using MideLix.Geometry;
using MideLix.MepUtils;

namespace MideLix.Revit.Extentions.MEP
{
    public static partial class CompleteSystemElementsWalker
    {
        public class SystemTreeElement
        {
            public Element Element { get; private set; }

            /// <summary>
            /// Null for tap points, which have no element.
            /// </summary>
            public ElementId Id => Element?.Id;

            public string GUID { get; set; } = Guid.NewGuid().ToString();

            public Guid invisiblePointId;

            public SystemTreeElement Parent { get; set; }

            public List<SystemTreeElement> Childs { get; set; } = new List<SystemTreeElement>();

            public SystemTreeElementAdditionalInfo SystemTreeElementAdditionalInfo { get; set; }

            public PipeFixtureInformation PipeFixtureInformation { get; set; }

            public bool InvisiblePoint { get; set; }

            public List<XYZ> InvisiblePointPoints { get; set; }

            public XYZ InvisiblePointLocation { get; set; }

            public void SetElement(Element element)
            {
                Element = element;
            }

            /// <summary>
            /// The points are the child's connectors linked to this node's parent. With none, or
            /// with no parent, the child's location point is used.
            /// </summary>
            public void SetInvisiblePointOrigin(SystemTreeElement child)
            {
                InvisiblePointPoints = child.Element.GetConnectors().Where(c => c.AllRefs.Cast<Connector>().Any(r => r.Owner.Id == Parent?.Id))
                    .Select(c => c.Origin).ToList();
                if (InvisiblePointPoints.Count == 0)
                {
                    InvisiblePointPoints.Add(child.Element.GetLocationPointPoint());
                }
            }

            /// <summary>
            /// Pre-order: a node comes before its children. A null filter takes every node, and
            /// matches are appended to the given list.
            /// </summary>
            public void CollectElements(ref List<SystemTreeElement> elements, Predicate<SystemTreeElement> filter = null)
            {
                if (filter == null || filter(this))
                {
                    elements.Add(this);
                }
                foreach (SystemTreeElement child in Childs)
                {
                    child.CollectElements(ref elements, filter);
                }
            }

            public void CollectElements(ref List<ElementInfoCS> elements)
            {
                var all = new List<SystemTreeElement>();
                // Tap points are skipped. A curve split by taps appears once per segment, so an
                // element can repeat.
                CollectElements(ref all, item => item.Element != null);
                elements.AddRange(all.Select(item => new ElementInfoCS(item.Element, false)));
            }
        }

        public class SystemTreeElementAdditionalInfo
        {
            public FittingType FittingType { get; set; }

            public PipeAssignedType PipeAssignedType { get; set; }

            public RangeConnectionType RangeConnectionType { get; set; }

            public int RangeSprinklerCount { get; set; }

            public int RangeNumber { get; set; }

            public object AdditionalObject { get; set; }
        }

        public class PipeFixtureInformation
        {
            public int SK { get; set; }
        }
    }
}
