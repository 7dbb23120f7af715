/*
 * Builds and records the pipe network of a sprinkler range. It creates pipes with a diameter,
 * level, range-pipe flag and piping system, and it joins pipes found near a point by stretching
 * them, where two branch pipes of different size are joined through a tap segment and a transition
 * fitting. It also keeps lists of sprinklers, fittings, caps and pipe holders. ProceedFoundPipes
 * regenerates the document after its edits so that later connector lookups see the new geometry.
 * CopyMainRangePipes must run before GetPipeMainSingle, because GetPipeMainSingle searches the
 * list that CopyMainRangePipes fills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using MideLix.ElementExtentions;
using MideLix.ElementUtils;
using MideLix.ElementUtils.GeometryUtils;
using MideLix.Geometry;
using MideLix.MepUtils;
using MideLix.Revit.Extentions.Common.Serializations.RuleParameters;
using MideLix.Revit.SmartSprinklers.SprinklerManager.StorageClasses;
using MideLix.Revit.UnitUtilities;
using MideLix.Utilities;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;

namespace MideLix.Revit.SmartSprinklers.SprinklerManager
{
	public partial class InsertDataItemRange
	{
		/// <summary>
		/// Not serialized. AddPipe fills it on demand through
		/// DefineContourSprinklersPipingSystemType when sprinklers exist; if it stays null, new
		/// pipes get no system type.
		/// </summary>
		[XmlIgnore] public PipingSystemType ContourPipingSystemType { get; set; }

		/// <summary>
		/// pipes must be non-empty, since the largest diameter is read from the first entry. When
		/// exactly one pipe is vertical, it is resized and stretched. When exactly two pipes are
		/// horizontal, they are treated as a larger and a smaller branch. Any other count leaves
		/// that group of pipes untouched.
		/// </summary>
		private void ProceedFoundPipes(RuleParameterSet rpsCommon, XYZ point1, List<Pipe> pipes)
		{
			//Дальний от коннектора конец трубы (кс до которого она растягивается)
			var ml0 = pipes.Select(item =>
				new { item, jt = MepCurveUtils.GetPreferredJunctionType(item.PipeType), lc = LocationUtils.GetLocationCurveCurve(item) });
			// The far end is the end farthest from point1, so the line and vector built below run
			// from point1 outward along each pipe.
			var ml1 = ml0.Select(b =>
				new { b.item, b.jt, b.lc, distPoint = PointUtils.GetMostDistantPoint(b.lc, point1) });
			var ml2 = ml1.Select(b => new { b.item, b.jt, b.distPoint, line2distPoint = LineUtils.NewLineBound(point1, b.distPoint) });
			var ml3 = ml2.Select(b => new { b.item, b.jt, b.line2distPoint, vector = VectorUtils.GetVector(point1, b.distPoint) });
			var ml4 = ml3.Select(b =>
				new { b.item, b.jt, b.line2distPoint, b.vector, isVerticat = VectorUtils.IsVertical(b.vector) });
			var ml5 =
				ml4.Select(b =>
					new { b.item, b.jt, b.line2distPoint, b.vector, b.isVerticat, diameter = SprinklerManager.GetDiameter(b.item) });
			// With descending order, index 0 holds the largest diameter, both in this list and in
			// each sublist filtered from it.
			var ml6 = ml5.OrderByDescending(b => b.diameter).Select(b => new { b.diameter, b.jt, b.line2distPoint, b.isVerticat, b.vector, b.item });
			var ml = ml6.ToList();
			double diameter = ml[0].diameter;
			//Найти вертикальные
			//Если он 1, то растянуть его на pointOnLine
			var mlv = ml.Where(item => item.isVerticat).ToList();
			if (mlv.Count == 1)
			{
				var element = mlv[0].item;
				//a) Dn присоединенного = Dn ответвляющегося
				SprinklerManager.SetDiameter(element, diameter);
				// Regenerating here lets the horizontal handling below see the stretched geometry.
				MepCurveUtils.StrechPipe(element, point1);
				DocumentRefreshUtils.RegenerateDocument(DocH.Doc);
			}
			//Найти горизонтальные
			//Если их 2, то растянуть тот, у которого больший диаметр, на pointOnLine и строить тап, а второй - на точку тапа 
			var mlh = ml.Where(item => !item.isVerticat).ToList();
			// Because of the sort, mlh[0] is the larger pipe and mlh[1] the smaller one.
			if (mlh.Count == 2)
			{
				//Диаметры присоединенных труб отличаются
				XYZ wireTapPoint = null;
				// The sort makes this difference non-negative. For example, diameters 0.1 and 0.08
				// differ by 0.02, so a tap is considered. With equal diameters, both pipes are
				// simply stretched to point1.
				if (mlh[0].diameter - mlh[1].diameter > 0.001)
				{
					double distance2TapToConnectorRangePipe = 0.0;
					bool normalized = true;
					// This fills the tap distance and whether that distance is a fraction of the
					// line or a raw length.
					SprinklerManager.GetRangeSplitCoefficient(rpsCommon, ref distance2TapToConnectorRangePipe, ref normalized);
					if (distance2TapToConnectorRangePipe > 1e-06)
					{
						// The tap point lies on the line from point1 to the smaller pipe's far
						// end. A normalized value of 0.25, for example, places it a quarter of the
						// way out.
						wireTapPoint = mlh[1].line2distPoint.Evaluate(distance2TapToConnectorRangePipe, normalized);
					}
				}
				if (wireTapPoint != null)
				{
					// The new segment from point1 to the tap takes the larger diameter, and the
					// original pipe is shortened to start at the tap, so the size change happens
					// at the tap.
					var copiedPipe = mlh[1].item.CopyElementOfLocationLine(point1, wireTapPoint);
					SprinklerManager.SetDiameter(copiedPipe as Pipe, diameter);

					MepCurveUtils.StrechPipe(mlh[1].item, wireTapPoint);
					DocumentRefreshUtils.RegenerateDocument(DocH.Doc);

					var connectors = ConnectorUtils.GetConnectorsAtPoint(DocH.Doc, wireTapPoint);
					// A fitting is placed only when exactly two connectors meet at the tap. Their
					// order depends on whether the first connector's Z axis lies within 0.1 rad of
					// the smaller pipe's outward vector.
					if (connectors.Count == 2)
					{
						if (mlh[1].vector.AngleTo(connectors[0].CoordinateSystem.BasisZ) < 0.1)
						{
							FittingUtils.NewTransitionFitting(DocH.Doc, connectors[1], connectors[0]);
						}
						else
						{
							FittingUtils.NewTransitionFitting(DocH.Doc, connectors[0], connectors[1]);
						}
					}
				}
				else
				{
					// Without a tap, the smaller pipe reaches point1 at its own diameter.
					MepCurveUtils.StrechPipe(mlh[1].item, point1);
				}
				MepCurveUtils.StrechPipe(mlh[0].item, point1);
				DocumentRefreshUtils.RegenerateDocument(DocH.Doc);
			}
		}

		public void AddPipe(XYZ point1, XYZ point2, double diameter, PipeType pt, InserPipeType inserPipeType, Level referenceLevel = null, bool isRangePipe = false)
		{
			Pipe pipeNew = null;
			// The created pipe is discarded; use the ref overload to get it back.
			AddPipe(point1, point2, diameter, pt, inserPipeType, ref pipeNew, referenceLevel, isRangePipe);
		}

		public void AddPipe(XYZ point1, XYZ point2, double diameter, PipeType pt, InserPipeType inserPipeType, 
			ref Pipe pipe, Level referenceLevel = null, bool isRangePipe = false)
		{
			// The level falls back to the first sprinkler's level. It must not be null here,
			// because its Id is read when the pipe is created.
			referenceLevel ??= ItemSprinklers?.FirstOrDefault()?.Sprinkler.GetLevel();
			if (ContourPipingSystemType == null && ItemSprinklers != null)
			{
				DefineContourSprinklersPipingSystemType(null);
			}

			if (ContourPipingSystemType != null)
			{
				pipe = MepCurveUtils.NewPipe(pt, point1, point2, referenceLevel.Id, ContourPipingSystemType.Id);
			}
			else
			{
				pipe = MepCurveUtils.NewPipe(pt, point1, point2, referenceLevel.Id, ElementId.InvalidElementId);
			}

			// Only a pipe that was actually created gets its parameters and is registered as a
			// holder of the given insert type.
			if (pipe != null)
			{
				ParameterUtilsAc.SetParameterValue(pipe, BuiltInParameter.RBS_PIPE_DIAMETER_PARAM, diameter);
				ParameterUtilsAc.SetParameterValue(pipe, MideLix.Revit.SmartSprinklers.GlobalConstantsSS.RangePipe_ParameterName, isRangePipe);
				//Запоминаем уровень
				if (referenceLevel != null)
				{
					ParameterUtilsAc.SetParameterValue(pipe, BuiltInParameter.RBS_START_LEVEL_PARAM, referenceLevel.Id);
				}
				AddPipeholder(pipe, inserPipeType);
			}
		}

		public List<XYZ> GetPointsOnItemLine()
		{
			// Projections are recomputed instead of read from the stored PointProjected. The
			// result follows the order of ItemSprinklers.
			var ml1 = ItemSprinklers.Select(item => new { item, p = ProjectionUtils.GetPointProjected(ItemLine, item.LocationPoint) });
			var ml2 = ml1.Select(b => b.p);
			return ml2.ToList();
		}

		public void AddFitting(FamilyInstance fitting)
		{
			// The list is created on first use, so callers need not initialise it.
			if (ItemsFittings == null)
			{
				ItemsFittings = new List<FamilyInstance>();
			}
			ItemsFittings.Add(fitting);
		}

		internal void AddCap(FamilyInstance cap)
		{
			if (ItemsCaps == null)
			{
				ItemsCaps = new List<FamilyInstance>();
			}
			ItemsCaps.Add(cap);
		}

		internal void AddItemSprinkler(FamilyInstance fi)
		{
			try
			{
				if (ItemSprinklers == null)
				{
					ItemSprinklers = new List<InsertDataItemSprinkler>();
				}
				// If reading the location or the projection throws, the catch leaves this
				// sprinkler out and the caller is not told.
				XYZ xyz = LocationUtils.GetLocationPointPoint(fi);
				InsertDataItemSprinkler item = new InsertDataItemSprinkler();
				item.Sprinkler = fi;
				item.LocationPoint = xyz;
				//при добавлении спринклера находить проекцию на линию и сохранять в отдельном свойстве
				item.PointProjected = ProjectionUtils.GetPointProjected(ItemLine, xyz);
				ItemSprinklers.Add(item);
			}
			catch (Exception e)
			{
			}
		}
		/// <summary>
		/// Копировать главные ветки диапазона
		/// </summary>
		public void CopyMainRangePipes()
		{
			try
			{
				// A new list is made on each call, so holders added to ItemsPipeholders later do
				// not appear here. Null holders are skipped.
				ItemsPipeholdersMain = new List<InsertDataItemPipe>();
				if (ItemsPipeholders != null && ItemsPipeholders.Count > 0)
				{
					foreach (var insertDataItemPipeholder in ItemsPipeholders)
					{
						if (insertDataItemPipeholder != null)
						{
							ItemsPipeholdersMain.Add(insertDataItemPipeholder);
						}
					}
				}
			}
			catch (Exception e)
			{
			}
		}

		/// <summary>
		/// Единственная главная труба среди элементов, не коллинеарная вектору
		/// </summary>
		/// <param name="elements">Трубы, близкие к оригинальной</param>
		public Pipe GetPipeMainSingle(List<Element> elements, XYZ vector)
		{
			try
			{
				List<Pipe> pipes = new List<Pipe>();

				// An element counts only if it is a Pipe whose UniqueId matches a main holder and
				// whose direction is not collinear with vector, within a tolerance of 0.001. If
				// ItemsPipeholdersMain is null, the outer catch leads to a null result.
				foreach (var invalidItem in elements)
				{
					if (invalidItem is Pipe)
					{
						foreach (InsertDataItemPipe pipeholderMain in ItemsPipeholdersMain)
						{
							try
							{
								if (pipeholderMain.ItemPipe.UniqueId == invalidItem.UniqueId)
								{
									var vector1 = VectorUtils.GetVectorOfCurve(LocationUtils.GetLocationCurveCurve(pipeholderMain.ItemPipe));
									if (!VectorUtils.IsCollinearVectors(vector, vector1, 0.001))
									{
										pipes.Add(pipeholderMain.ItemPipe);
									}
								}
							}
							catch {}
						}
					}
				}

				// With zero or several candidates, there is no single answer and null is returned.
				if (pipes.Count == 1)
				{
					return pipes[0];
				}
			}
			catch (Exception e)
			{
			}

			return null;
		}

		public List<InsertDataItemSprinkler> GetSprinklersAll()
		{
			try
			{
				List<InsertDataItemSprinkler> items = new List<InsertDataItemSprinkler>();
				// Own sprinklers come first, then those of each direct sub-range; deeper
				// sub-ranges are not visited. A null ItemSprinklers list here or in a sub-range
				// ends in the catch, and the method returns null.
				foreach (InsertDataItemSprinkler islr in ItemSprinklers)
				{
					items.Add(islr);
				}

				if (SubItems != null)
				{
					foreach (InsertDataItemRange range in SubItems)
					{
						foreach (InsertDataItemSprinkler islr in range.ItemSprinklers)
						{
							items.Add(islr);
						}
					}
				}

				return items;
			}
			catch (Exception e)
			{
			}

			return null;
		}
	}
}
