using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using MideLix.Geometry;
using MideLix.MepUtils;

namespace MideLix.Revit.Extentions.MEP
{
    public static partial class CompleteSystemElementsWalker
    {
        public class SystemManager
        {
            public event CancelEventHandler ElementValidationHandler;

            private readonly UIApplication uiApp;

            /// <summary>
            /// The visited set is shared by every BuildTree call on this instance. Each element
            /// enters the tree once, which ends loops in closed systems.
            /// </summary>
            private readonly HashSet<ElementId> _visited = new HashSet<ElementId>();

            public SystemManager()
            {
            }

            public SystemManager(UIApplication uiApp)
            {
                this.uiApp = uiApp;
            }

            public SystemTreeElement BuildLineTree(Connector startConnector, bool b = false)
            {
                // Walks out only through startConnector.
                return BuildTree(startConnector.Owner, new List<Connector> { startConnector });
            }

            public SystemTreeElement BuildLineTree(MEPCurve startCurve, Connector endConnector, bool b1, bool b2)
            {
                // Walks out from every connector of the curve.
                return BuildTree(startCurve, startCurve.GetConnectors());
            }

            internal SystemTreeElement BuildTree(Element rootElement, List<Connector> connectors)
            {
                var root = new SystemTreeElement();
                root.SetElement(rootElement);
                // The root is marked first so that a loop back to it is not added again.
                _visited.Add(rootElement.Id);
                AddChilds(root, connectors);
                return root;
            }

            // Taps along a curve make a chain from the end it is entered at: each tap point holds its branch and the curve's continuation.
            private void AddChilds(SystemTreeElement parent, IEnumerable<Connector> connectors)
            {
                List<Connector> list = connectors.ToList();
                Curve curve = parent.Element.GetLocationCurveCurve();
                List<Connector> taps = parent.Element is MEPCurve && curve != null
                    ? list.Where(c => new[] { 0, 1 }.All(i => curve.GetEndPoint(i).DistanceTo(c.Origin) > 0.001)).ToList() : new List<Connector>();
                if (taps.Count == 0)
                {
                    AddBranches(parent, list);
                    return;
                }

                List<Connector> ends = list.Except(taps).ToList();
                // The entry is the curve end without an end connector. Failing that, it is an
                // unconnected end connector, then any end connector, then end 0.
                XYZ entry = new[] { 0, 1 }.Select(curve.GetEndPoint).FirstOrDefault(p => !ends.Any(c => c.Origin.DistanceTo(p) < 0.001))
                    ?? (ends.FirstOrDefault(c => !c.IsConnected) ?? ends.FirstOrDefault())?.Origin ?? curve.GetEndPoint(0);
                // End connectors at the entry hang on the first segment. The others go on the last
                // segment, after all taps.
                AddBranches(parent, ends.Where(c => c.Origin.DistanceTo(entry) < 0.001));
                SystemTreeElement segment = parent;
                // Sorting by distance keeps the chain in order along the curve. Taps at 2 and 5
                // give parent, point at 2, segment, point at 5, segment.
                foreach (Connector tap in taps.OrderBy(c => c.Origin.DistanceTo(entry)))
                {
                    // Tap points carry no Element, only their location.
                    var point = new SystemTreeElement { Parent = segment, InvisiblePoint = true, invisiblePointId = Guid.NewGuid(),
                        InvisiblePointLocation = tap.Origin, InvisiblePointPoints = new List<XYZ> { tap.Origin } };
                    segment.Childs.Add(point);
                    AddBranches(point, new[] { tap });
                    segment = new SystemTreeElement { Parent = point };
                    // Each continuation segment reuses the same curve element.
                    segment.SetElement(parent.Element);
                    point.Childs.Add(segment);
                }
                AddBranches(segment, ends.Where(c => c.Origin.DistanceTo(entry) >= 0.001));
            }

            private void AddBranches(SystemTreeElement owner, IEnumerable<Connector> connectors)
            {
                foreach (Connector connector in connectors)
                {
                    foreach (Connector next in connector.AllRefs)
                    {
                        // System elements are skipped. A false Add means the owner is already in
                        // the tree.
                        if (next.Owner is MEPSystem || !_visited.Add(next.Owner.Id))
                        {
                            continue;
                        }
                        var child = new SystemTreeElement { Parent = owner };
                        child.SetElement(next.Owner);
                        var args = new CancelEventArgs();
                        // The handler can drop an element. It stays in _visited, so no other route
                        // adds it either.
                        ElementValidationHandler?.Invoke(child, args);
                        if (args.Cancel)
                        {
                            continue;
                        }
                        owner.Childs.Add(child);
                        // Continues through all of the next element's connectors except the one
                        // just entered by.
                        AddChilds(child, next.Owner.GetConnectors().Where(c => c != next));
                    }
                }
            }
        }
    }
}
