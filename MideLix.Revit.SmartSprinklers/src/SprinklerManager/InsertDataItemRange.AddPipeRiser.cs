/*
 * Places a riser pipe between two points, or records riser data on a pipe or fitting already
 * there. AddPipeRiser asks GetElements for the items near the points. If there are none, it
 * creates the pipe and records point data. If the nearest item is a pipe, it looks for vertical
 * pipes along the line and either records riser data or asks the user whether to go on. If the
 * nearest item is a family instance, it records riser data only when that instance lies at point1.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using MideLix.ElementExtentions;
using MideLix.ElementUtils;
using MideLix.Geometry;
using MideLix.MepUtils;
using MideLix.Revit.Extentions.Common.Serializations.RuleParameters;
using MideLix.Revit.SmartSprinklers.SprinklerManager.StorageClasses;
using System;
using System.Collections.Generic;
using System.Linq;
using Ac.Mui;

namespace MideLix.Revit.SmartSprinklers.SprinklerManager
{
	public partial class InsertDataItemRange
	{
		public bool AddPipeRiser(Line line, RuleParameterSet rpsCommon, XYZ point1, XYZ point2, double diameter, PipeType pipeType, InserPipeType inserPipeType, Level referenceLevel = null, bool isRangePipe = false)
		{
			try
			{
				string key = "";
				// GetElements takes point1 by ref and may change it, so the incoming point is kept
				// in p1 for the later containment query.
				XYZ p1 = point1.CloneXYZ();
				List<PointElementData> itemsData = null;
				// A failed lookup returns false before anything in the model is changed.
				if (!GetElements(ref point1, ref point2, ref itemsData, ref key, null))
				{
					return false;
				}
				if (itemsData.Count > 0)
				{
					DocumentRefreshUtils.RegenerateDocument(DocH.Doc);
					List<Pipe> wrongPipes = new List<Pipe>();
					// Pipes that contain point1 are gathered as wrongPipes; they are shown to the
					// user or marked wrong if the riser conflicts.
					var existingElements =
						DocH.Doc.GetFilteredElementCollectorByPointContains(point1)
							  .OfClass(typeof (Pipe));

					foreach (Element element in existingElements)
					{
						if (element is Pipe existingPipe)
						{
							wrongPipes.Add(existingPipe);
						}
					}
					// Orders items by distance from point1 and keeps the closest; itemsData is
					// non-empty here.
					var firstPipeData =
							itemsData.Select(item => { return new { item, dist = point1.DistanceTo(item.Point) }; }).OrderBy(b => b.dist).Select(b => { return new { dist = b.dist, item = b.item }; }).FirstOrDefault();
					if (firstPipeData != null && firstPipeData.item != null)
					{
						if(firstPipeData.item.Element is Pipe)
						{
							DocumentRefreshUtils.RegenerateDocument(DocH.Doc);
							// The search region is padded along the line direction by twice
							// GetMaxDiameter, pushed outward at both ends.
							var maxDiameter = GetMaxDiameter(point1, wrongPipes) * 2;
							var verP1 = point1 + line.Direction * maxDiameter;
							var verP2 = point2 + line.Direction * maxDiameter * -1;
							var vector = point1.GetVector(point2);
							// The ends are then shifted by 0.1 and -0.1 times
							// point1.GetVector(point2).
							verP1 = verP1 + vector * 0.1;
							verP2 = verP2 + vector * -0.1;
							FilteredElementCollector exitingPipesVerticalLine =
								DocH.Doc.GetFilteredElementCollectorByOutlinePointsVertical(verP1, verP2);
							exitingPipesVerticalLine.OfClass(typeof (Pipe));
							// Keeps only pipes whose direction from point1 to their farthest point
							// is vertical, with one row per tessellated end point. Rows are sorted
							// by diameter, largest first, so row 0 holds the widest pipe.
							var exitingPipesVerticalLine2 = (from item1 in exitingPipesVerticalLine
															 let item = item1 as Pipe
															 let jointType = item.PipeType.GetPreferredJunctionType()
															 let lineLocation = item.GetLocationCurveCurve()
															 let endPoints = lineLocation.GetPointsTessellated()
															 let distPoint = lineLocation.GetMostDistantPoint(point1)
															 let line2distPoint = LineUtils.NewLineBound(point1, distPoint)
															 let distVector = point1.GetVector(distPoint)
															 let isVertical = distVector.IsVertical()
															 let diameter1 = SprinklerManager.GetDiameter(item)
															 from ppps in endPoints
															 let epDist1 = point1.DistanceTo(ppps)
															 let epDist2 = point2.DistanceTo(ppps)
															 where isVertical
															 orderby diameter1 descending
															 select new
															 {
																 epDist1 = epDist1,
																 epDist2 = epDist2,
																 diameter1 = diameter1,
																 jointType = jointType,
																 point = line2distPoint,
																 isVertical = isVertical,
																 vector = distVector,
																 pipe = item
															 }
													   ).ToList();
							if (exitingPipesVerticalLine2.Count()!= 0)
							{
								DocumentRefreshUtils.RegenerateDocument(DocH.Doc);
								FilteredElementCollector exitingPipes =
									DocH.Doc.GetFilteredElementCollectorByPointContains(p1, exitingPipesVerticalLine2[0].diameter1);
								exitingPipes.OfClass(typeof (Pipe));
								// Exactly three pipes meeting there is taken as a valid riser
								// junction.
								if (exitingPipes.Count() == 3)
								{
									AddRiserData(rpsCommon, point1, point2, diameter, pipeType);
									return true;
								}
								// Otherwise the point data is removed and the user is asked;
								// continuing returns true, and declining marks the pipes wrong and
								// returns false.
								RemoveItemPointData(point1);
								if (UtilitiesSS.ShowMessageWithContinue(Localization.GetString("message030"), wrongPipes.ToArray()))
								{
									return true;
								}
								foreach (var element in wrongPipes)
								{
									GlobalConstantsSS.AddWrongElement(element);
								}
								return false;
							}
						}
						else if(firstPipeData.item.Element is FamilyInstance)
						{
							var fi=firstPipeData.item.Element as FamilyInstance;
							List<Autodesk.Revit.DB.Element> pipes = ConnectorUtils.GetConnectedElements(fi);
							foreach (var pipe in pipes)
							{
								var pipe1 = pipe as Pipe;
								if (pipe1 != null) wrongPipes.Add(pipe1);
							}
							// Zero distance within 0.001 internal units means the fitting sits on
							// point1.
							if (firstPipeData.dist<0.001)
							{
								AddRiserData(rpsCommon, point1, point2, diameter, pipeType,fi);
								return true;
							}
							else
							{
								if (UtilitiesSS.ShowMessageWithContinue(Localization.GetString("message030"), pipes.ToArray()))
								{
									return true;
								}
								foreach (var item in pipes)
								{
									GlobalConstantsSS.AddWrongElement(item);
								}
								return false;
							}
						}
					}
				}
				// Reached when nothing was found, no vertical pipe matched, or the nearest item
				// was neither a pipe nor a family instance.
				AddPipe(point1, point2, diameter, pipeType, inserPipeType, referenceLevel);
				AddItemPointData(point1, inserPipeType);
				return true;
			}
			catch (Exception)
			{
				// ignored
			}
			// Any exception is swallowed and reported as false.
			return false;
		}
	}
}
