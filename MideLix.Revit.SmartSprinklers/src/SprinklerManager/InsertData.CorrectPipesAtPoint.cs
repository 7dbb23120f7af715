/*
 * Cleans up overlapping pipes around one insertion point on the current line. Nearby pipes with an
 * endpoint on _line are each paired with the one other pipe that passes the IsOnCurve test against
 * them. On identical lines the smaller-diameter pipe is deleted, or the current one on a tie.
 * Otherwise a partly overlapped pipe is split. Any change restarts the scan until a pass changes
 * nothing.
 */
using System;
using System.Linq;
using MideLix.Revit.SmartSprinklers.SprinklerManager.StorageClasses;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using MideLix.ElementExtentions;
using MideLix.ElementUtils;
using MideLix.Geometry;
using MideLix.MepUtils;

namespace MideLix.Revit.SmartSprinklers.SprinklerManager;

public partial class InsertData
{
	private void CorrectPipes(InsertDataItemLine itemLine1, PointData pd)
	{
		while (true)
		{
			var restart = false;
			// Pipes are re-collected on every pass from a 0.01 cube around the point, because
			// deletions and splits change the model.
			var list = (from o in _docH.Doc.GetFilteredElementCollectorByPointCubic(pd.Point, 0.01).OfClass(typeof(Pipe))
					.WhereElementIsNotElementType()
				select o).ToList();
			foreach (var element in list)
			{
				var locationCurveCurve = element.GetLocationCurveCurve();
				var startPoint = CurveUtils.GetEndPoint(locationCurveCurve, 0);
				var endPoint = CurveUtils.GetEndPoint(locationCurveCurve, 1);
				var pointProjected = _line.GetPointProjected(startPoint);
				var pointProjected2 = _line.GetPointProjected(endPoint);
				// Only pipes with at least one endpoint within 0.001 of _line are considered.
				if (!(pointProjected.DistanceTo(startPoint) < 0.001) && !(pointProjected2.DistanceTo(endPoint) < 0.001))
				{
					continue;
				}

				var list2 = (from a in list.Select((Element elem) => new
						{
							elem,
							c1 = elem.GetLocationCurveCurve()
						})
					.Select(b => new
					{
						b,
						b1 = b.c1.IsOnCurve(locationCurveCurve, 0.001)
					})
					where a.b1
					select new
					{
						c1 = a.b.c1,
						elem = a.b.elem
					}).ToList();
				// Continues only with exactly two matches: the pipe itself and one partner.
				if (list2.Count <= 1 || list2.Count != 2)
				{
					continue;
				}

				var elem2 = list2[0].elem;
				var c2 = list2[0].c1;
				if (element.UniqueId == elem2.UniqueId)
				{
					elem2 = list2[1].elem;
					c2 = list2[1].c1;
				}

				var diameter = SprinklerManager.GetDiameter(element);
				var diameter2 = SprinklerManager.GetDiameter(elem2);
				if ((locationCurveCurve as Line).AreLinesEqual(c2 as Line))
				{
					if (Math.Abs(diameter - diameter2) < 0.001)
					{
						itemLine1.DeleletePipe(element as Pipe);
						_docH.Doc.RegenerateDocument();
					}
					else if (diameter > diameter2)
					{
						itemLine1.DeleletePipe(elem2 as Pipe);
						_docH.Doc.RegenerateDocument();
					}
					else
					{
						if (!(diameter < diameter2))
						{
							continue;
						}
						itemLine1.DeleletePipe(element as Pipe);
						_docH.Doc.RegenerateDocument();
					}

					// The element list is now stale, so the outer loop collects it again.
					restart = true;
					break;
				}
				else if (c2.IsOnCurve(locationCurveCurve, 0.001) && !locationCurveCurve.IsOnCurve(c2, 0.001))
				{
					var endPoint2 = CurveUtils.GetEndPoint(c2, 0);
					// A failed split leaves the pipes untouched, and the scan moves on to the next
					// pipe.
					if (itemLine1.ItemParent.SplitPipe(element as Pipe, elem2 as Pipe, endPoint2))
					{
						restart = true;
						break;
					}
				}
			}

			if (!restart)
			{
				break;
			}
		}
	}
}
