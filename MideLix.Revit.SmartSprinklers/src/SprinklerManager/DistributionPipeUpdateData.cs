/*
 * Plans and then applies the rebuild of sprinkler distribution piping from a walked system tree.
 * The walker hands each tree node to ProceedElement, and the start pipe to ProceedStartElement.
 * Each call queues elements to delete, range pipes to stretch, connectors to reconnect, new pipe
 * segments with split points, and end directions for transitions.
 * GetNextDistributionFittingDiameterPoint walks forward from a node to find where a segment ends.
 * It leaves SystemTreeElementAdditionalObject marks (Ignore, ignore vectors, PreviuosPoint) on
 * nodes, and later ProceedElement calls read them to skip nodes or to start the next segment. Once
 * collection is finished, ProceedData applies the queues to the Revit document in a fixed order of
 * stages.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using MideLix.Revit.Extentions.MEP;
using Ac.Mui;
using MideLix.ElementExtentions;
using MideLix.ElementUtils;
using MideLix.ElementUtils.StorageClasses;
using MideLix.Geometry;
using MideLix.Geometry.Extensions;
using MideLix.MepUtils;
using MideLix.ProgressBar;
using MideLix.Revit.Extentions.Common.StorageClasses;
using MideLix.Revit.SmartSprinklers.SprinklerManager.StorageClasses;
using MideLix.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using SystemTreeElement = MideLix.Revit.Extentions.MEP.CompleteSystemElementsWalker.SystemTreeElement;
using PipeAssignedType = MideLix.Revit.Extentions.MEP.CompleteSystemElementsWalker.PipeAssignedType;
using FittingType = MideLix.Revit.Extentions.MEP.CompleteSystemElementsWalker.FittingType;
using RangeConnectionType = MideLix.Revit.Extentions.MEP.CompleteSystemElementsWalker.RangeConnectionType;

namespace MideLix.Revit.SmartSprinklers.SprinklerManager
{
	/// <summary>
	/// One instance gathers results across the whole tree walk and keeps them until ProceedData
	/// runs. Every list is created lazily by its Add helper, so each stays null until something is
	/// queued.
	/// </summary>
	public class DistributionPipeUpdateData
	{
		private DocumentContainer _docH;
		/// <summary>
		/// New distribution segments in the order they were created. ProceedElement relies on that
		/// order when it extends the last item. Each item gets Point0, Point1, Diameter and
		/// optional SplitPoints, and ProceedData fills in InsertedPipe.
		/// </summary>
		public List<InsertPipeItem> InsertPipes { get; private set; }
		/// <summary>
		/// UniqueId strings of elements to remove. AddDeleteElement keeps each id only once.
		/// </summary>
		public List<string> DeleteElementsIds;
		/// <summary>
		/// Connectors that ProceedData joins again after the new pipes exist. Their origins also
		/// stop new pipe ends from becoming transition points.
		/// </summary>
		public List<Connector> ReconnectConnectors;
		/// <summary>
		/// Range pipes paired with the point each one is stretched to in ProceedData.
		/// </summary>
		public List<PointAndElement> StrechPipes;
		private SprinklerManager _sprinklerManager;

		/// <summary>
		/// Filled only inside ProceedData, with ends of inserted pipes that match no reconnect
		/// connector or earlier transition point within 0.001.
		/// </summary>
		public List<XYZ> TransitionPoints;
		/// <summary>
		/// Points paired with the direction of the segment that ends there, kept in AdditionalData.
		/// GetTransitionVector looks them up by point.
		/// </summary>
		public List<PointAndElements> TransitionVectors;

		/// <summary>
		/// Only stores the two references. No list is created here.
		/// </summary>
		public DistributionPipeUpdateData(SprinklerManager sprinklerManager, DocumentContainer docH) 
		{
			this._sprinklerManager = sprinklerManager;
			this._docH = docH;
		}

		/// <summary>
		/// Called for one tree node at a time. Setting breakChilds to true tells the caller not to
		/// descend below this node. The method works in stages: element handling, then range
		/// fittings, then tees, elbows, crosses and invisible points.
		/// </summary>
		public void ProceedElement(SystemTreeElement systemTreeElement, ref bool breakChilds) 
		{
			// Nodes with no element (invisible points) skip straight to the range-fitting and tee
			// stages.
			if (systemTreeElement.Element != null)
			{
				// A sinkable branch ends the walk here and queues nothing for it.
				if (systemTreeElement.SystemTreeElementAdditionalInfo.PipeAssignedType == PipeAssignedType.PipeSinkableVent ||
					systemTreeElement.SystemTreeElementAdditionalInfo.PipeAssignedType == PipeAssignedType.PipeSinkable)
				{
					breakChilds = true;
					return;
				}

				// Each pipe reached is removed, because the new segments take its place.
				Pipe pipe = systemTreeElement.Element as Pipe;
				if (pipe != null) 
				{
					AddDeleteElement(pipe);
				}

				FamilyInstance fiting = systemTreeElement.Element as FamilyInstance;

				if (fiting != null)
				{
					// A cap with exactly one connector keeps that connector for reconnection, and
					// its branch is not walked further.
					if (CapUtils.IsCap(fiting))
					{
						List<Connector> connectors = ConnectorUtils.GetConnectors(fiting);

						if (connectors != null && connectors.Count == 1)
						{
							AddReconnectConnectors(connectors[0]);
							breakChilds = true;
							return;
						}
					}

					// Fittings that SprinklerManager.HaveAllChildsRange accepts start a segment.
					// Its start point is taken from the first of three sources that gives one: a
					// single range-fitting child's PreviuosPoint, GetPreviuosPoint4Range, or the
					// far end of the parent's line.
					if (SprinklerManager.HaveAllChildsRange(systemTreeElement)) 
					{
						XYZ previuosPoint = null;

						if (systemTreeElement.SystemTreeElementAdditionalInfo.AdditionalObject is SystemTreeElementAdditionalObject systemTreeElementAdditionalObject0)
						{
							// An Ignore mark left by an earlier forward walk means the segment
							// through this node is already covered.
							if (systemTreeElementAdditionalObject0.Ignore)
							{
								breakChilds = true;
								return;
							}
						}

						PartType partType0 = PartTypeUtils.GetPartType(systemTreeElement.Element);

						if (partType0 == PartType.MultiPort || partType0 == PartType.Transition)
						{
							if (systemTreeElement.Childs != null && systemTreeElement.Childs.Count == 1)
							{
								if (systemTreeElement.Childs[0].SystemTreeElementAdditionalInfo.FittingType == FittingType.RangeFitting)
								{
									SystemTreeElementAdditionalObject childSystemTreeElementAdditionalObject =
										(systemTreeElement.Childs[0].SystemTreeElementAdditionalInfo.AdditionalObject as SystemTreeElementAdditionalObject);

									if (childSystemTreeElementAdditionalObject?.PreviuosPoint != null)
									{
										previuosPoint = childSystemTreeElementAdditionalObject.PreviuosPoint;
									}
								}
							}
						}

						if (previuosPoint == null)
						{
							// Runs only when no range-fitting child supplied a point. It walks up
							// the tree for a marked start.
							GetPreviuosPoint4Range(ref previuosPoint, systemTreeElement);
						}

						if (previuosPoint == null)
						{
							XYZ point = SprinklerManager.GetPoint(systemTreeElement);

							List<XYZ> points = systemTreeElement.Parent.Element.GetPointsTessellatedOfLocationLine();

							if (points != null && points.Count > 0)
							{
								// Picks the tessellated point farthest from this fitting. For a
								// parent pipe whose ends lie 0.2 and 5.0 away, the end 5.0 away is
								// chosen, which is the far end of the parent.
								previuosPoint = points.OrderByDescending(item => point.DistanceTo(item)).FirstOrDefault();
							}
						}

						// A transition under a range fitting that feeds a single range pipe is
						// removed. The range pipe is stretched to the range fitting's point
						// instead.
						if (systemTreeElement.SystemTreeElementAdditionalInfo.FittingType == FittingType.Transition &&
							systemTreeElement.Parent != null && systemTreeElement.Parent.Element is FamilyInstance &&
							systemTreeElement.Parent.SystemTreeElementAdditionalInfo.FittingType == FittingType.RangeFitting)
						{
							if (ProcceedOnRangeFittingIfConnectedToRangeFittingAndAddRangePipeToStrech(systemTreeElement))
							{
								breakChilds = true;
								AddDeleteElement(fiting);
								return;
							}
						}

						if (previuosPoint != null) 
						{
							// The fitting's connector nearest the start is rejoined later, and the
							// new segment ends at that connector.
							Connector connectorNearest = fiting.GetConnectorNearest(previuosPoint);
							AddReconnectConnectors(connectorNearest);
							double diameterDistribution = _sprinklerManager._distributionDM.GetDiameter(RangeConnectionType.Range, -1, systemTreeElement.PipeFixtureInformation.SK);

							// InsertPipes is read here without a null check.
							InsertPipeItem insertPipeItem0 = InsertPipes[InsertPipes.Count - 1];
							// Closes an open segment instead of adding a new one. If the last item
							// starts within 0.001 of this start point, has the same diameter
							// within 0.001 and has no Point1 yet, that connector origin becomes
							// its Point1.
							if (previuosPoint.DistanceTo(insertPipeItem0.Point0) < 0.001 && Math.Abs(diameterDistribution - insertPipeItem0.Diameter) < 0.001 && insertPipeItem0.Point1 == null)
							{
								insertPipeItem0.Point1 = connectorNearest.Origin;
								breakChilds = true;
								return;
							}

							InsertPipeItem insertPipeItem = AddInsertPipeEmpty();
							insertPipeItem.Point0 = previuosPoint;
							insertPipeItem.Point1 = connectorNearest.Origin;
							insertPipeItem.Diameter = diameterDistribution;
							breakChilds = true;
							return;
						}
					}

					// Other fittings: a multiport or transition feeding one range pipe gets that
					// pipe stretched, and the branch stops. The fitting is removed in either case.
					if (ProcceedOnRangeFittingIfConnectedToRangeFittingAndAddRangePipeToStrech(systemTreeElement))
					{
						breakChilds = true;
					}

					AddDeleteElement(fiting);
				}
			}

			// Range-fitting stage. It also runs for nodes already handled above that fell through
			// without returning.
			if (systemTreeElement.SystemTreeElementAdditionalInfo.FittingType == FittingType.RangeFitting)
			{
				// A visible range fitting has each child range pipe stretched to the fitting's
				// point, so those pipes reach the new run.
				if (!systemTreeElement.InvisiblePoint)
				{
					foreach (var item in systemTreeElement.Childs)
					{
						if (SprinklerManager.IsRangePipe(item.Element as Pipe))
						{
							XYZ point = SprinklerManager.GetPoint(systemTreeElement);
							AddStrechPipe(point, item.Element as Pipe);
						}
					}
				}

				// A mark on a range fitting was left by an earlier forward walk. It makes this
				// fitting the start of a new distribution segment.
				SystemTreeElementAdditionalObject ignore = systemTreeElement.SystemTreeElementAdditionalInfo.AdditionalObject as SystemTreeElementAdditionalObject;

				if (ignore != null)
				{
					if (ignore.GetIgnore(systemTreeElement))
					{
						return;
					}

					XYZ startPoint = SprinklerManager.GetPoint(systemTreeElement);
					// The fitting's own point becomes a split point even when the segment starts
					// at PreviuosPoint. The clone keeps the split point apart from the start point
					// that the walk moves.
					XYZ startPointClone = PointUtils.CloneXYZ(startPoint);

					if (ignore.PreviuosPoint != null)
					{
						startPoint = ignore.PreviuosPoint;
					}

					double diameterDistribution = _sprinklerManager._distributionDM.GetDiameter(RangeConnectionType.Range, -1, systemTreeElement.PipeFixtureInformation.SK);

					InsertPipeItem insertPipeItem = AddInsertPipeEmpty();
					insertPipeItem.AddSplitPoint(startPointClone);
					insertPipeItem.Point0 = startPoint;

					XYZ nextPoint = null;

					// A segment is closed only when exactly one child is a distribution pipe.
					// Otherwise the queued item keeps no Point1.
					List<SystemTreeElement> distributionPipes = GetNextDistributionPipes(systemTreeElement);

					if (distributionPipes != null && distributionPipes.Count == 1)
					{
						SystemTreeElement distributionPipe = distributionPipes[0];

						if (distributionPipe.Childs.Count == 1)
						{
							// A distribution pipe that ends in a cap ends the segment at the cap's
							// point, and no forward walk is needed.
							if (CapUtils.IsCap(distributionPipe.Childs[0].Element))
							{
								nextPoint = SprinklerManager.GetPoint(distributionPipe.Childs[0]);
							}
						}

						if (nextPoint == null)
						{
							XYZ nextPointClone = PointUtils.CloneXYZ(startPointClone);
							SystemTreeElement lastProceededElement = null;
							XYZ vector = LocationUtils.GetVectorOfElementLocationLine(systemTreeElement.Parent.Element);

							// The walk follows the parent's direction. Each same-diameter fitting
							// it passes moves nextPointClone forward and adds a split point to
							// this item.
							GetNextDistributionFittingDiameterPoint(distributionPipe, ref nextPointClone, diameterDistribution, ref nextPoint, ref insertPipeItem, ref lastProceededElement, vector);

							if (nextPoint == null && lastProceededElement != null)
							{
								// The walk moved past at least one fitting but found no end. The
								// segment then ends at the last visited element's connector
								// nearest the start, and that connector is rejoined.
								if (nextPointClone.DistanceTo(startPointClone) > 0.001)
								{
									Connector connector = lastProceededElement.Element.GetConnectorNearest(startPointClone);
									nextPoint = connector.GetConnectorOrigin();
									AddReconnectConnectors(connector);
								}
							}
						}

						insertPipeItem.Point1 = nextPoint;
						insertPipeItem.Diameter = diameterDistribution;

						// Records the segment's direction at its end point, so a transition placed
						// there later can be oriented.
						XYZ vector1 = VectorUtils.GetVector(insertPipeItem.Point0, insertPipeItem.Point1);
						PointAndElements patr1 = new PointAndElements(nextPoint);
						patr1.AdditionalData = vector1;
						AddTransitionVectors(patr1);
					}
				}
			}

			// Tee-like stage for tees, elbows, crosses and invisible points that are not range
			// fittings.
			if (isQualifyed4DDtee(systemTreeElement))
			{
				if (systemTreeElement.Childs.Count == 2)
				{
					// Two collinear distribution pipes make a straight-through tee that gets one
					// segment across it. Any other pair is treated as a branch (spud).
					if (systemTreeElement.Childs[0].Element is Pipe && systemTreeElement.Childs[1].Element is Pipe &&
						systemTreeElement.Childs[0].SystemTreeElementAdditionalInfo.PipeAssignedType == PipeAssignedType.PipeDistribution &&
						systemTreeElement.Childs[1].SystemTreeElementAdditionalInfo.PipeAssignedType == PipeAssignedType.PipeDistribution)
					{

						XYZ vectorChild0 = LocationUtils.GetVectorOfElementLocationLine(systemTreeElement.Childs[0].Element);
						XYZ vectorChild1 = LocationUtils.GetVectorOfElementLocationLine(systemTreeElement.Childs[1].Element);

						if (VectorUtils.IsCollinearVectors(vectorChild0, vectorChild1))
						{
							ProceedDistributionTee(systemTreeElement);
						}
						else
						{
							ProceedDistributionTeeSpuds(systemTreeElement);
						}
					}
					else
					{
						ProceedDistributionTeeSpuds(systemTreeElement);
					}
				}
				else if (systemTreeElement.Childs.Count == 3)
				{
					List<SystemTreeElement> spudPipes = new List<SystemTreeElement>();
					List<SystemTreeElement> distributionPipes = new List<SystemTreeElement>();

					// Check4DistributionCross fills both lists even when it returns false. The
					// single-spud case below reads them after that.
					if (Check4DistributionCross(systemTreeElement, ref spudPipes, ref distributionPipes))
					{
						if (spudPipes.Count == 2 && distributionPipes.Count == 1)
						{
							XYZ point = SprinklerManager.GetPoint(systemTreeElement);

							if (systemTreeElement.SystemTreeElementAdditionalInfo.AdditionalObject is SystemTreeElementAdditionalObject ignore0)
							{
								// A PreviuosPoint on the cross means an earlier diameter change
								// ends there. A segment runs from that point through the cross to
								// the next diameter change along the distribution pipe.
								if (ignore0.PreviuosPoint != null)
								{
									XYZ startPoint = PointUtils.CloneXYZ(point);
									double diameterDistribution = GetDistributionDiameter(systemTreeElement);
									XYZ nextPoint = null;

									InsertPipeItem insertPipeItem0 = AddInsertPipeEmpty();
									SystemTreeElement lastProceededElement1 = null;
									XYZ vector = LocationUtils.GetVectorOfElementLocationLine(distributionPipes[0].Element);
									GetNextDistributionFittingDiameterPoint(systemTreeElement, ref startPoint, diameterDistribution, ref nextPoint, ref insertPipeItem0, ref lastProceededElement1, vector);

									insertPipeItem0.Point0 = ignore0.PreviuosPoint;
									insertPipeItem0.Point1 = nextPoint;
									insertPipeItem0.Diameter = diameterDistribution;

									XYZ vector1 = VectorUtils.GetVector(ignore0.PreviuosPoint, nextPoint);
									PointAndElements patr1 = new PointAndElements(nextPoint);
									patr1.AdditionalData = vector1;
									AddTransitionVectors(patr1);
								}
							}

							// Each of the two spuds gets its own segment that starts at the cross
							// point.
							ProceedSpudPoint(systemTreeElement, spudPipes[0], point);
							ProceedSpudPoint(systemTreeElement, spudPipes[1], point);
						}
					}

					// Reached with the lists filled by the cross check. One spud plus one
					// distribution pipe is handled as a branch tee.
					if (spudPipes?.Count == 1)
					{
						if (distributionPipes?.Count == 1)
						{
							ProceedDistributionTeeSpuds(systemTreeElement);
						}
					}
				}
				else if (systemTreeElement.Childs.Count == 1)
				{
					// A single distribution pipe, or a transition fitting, continues the run from
					// this node.
					if (systemTreeElement.Childs[0].Element is Pipe && systemTreeElement.Childs[0].SystemTreeElementAdditionalInfo.PipeAssignedType == PipeAssignedType.PipeDistribution ||
						systemTreeElement.Childs[0].Element is FamilyInstance && PartTypeUtils.GetPartType(systemTreeElement.Childs[0].Element) == PartType.Transition)
					{
						ProceedCount1(systemTreeElement);
					}

					// An invisible point with one spud and no collinear distribution pipe only
					// starts a branch segment.
					if (systemTreeElement.InvisiblePoint)
					{
						List<SystemTreeElement> spudPipes = new List<SystemTreeElement>();
						List<SystemTreeElement> distributionPipes = new List<SystemTreeElement>();

						Check4DistributionCross(systemTreeElement, ref spudPipes, ref distributionPipes);

						if (spudPipes?.Count == 1 && distributionPipes?.Count == 0)
						{
							XYZ point = SprinklerManager.GetPoint(systemTreeElement);
							ProceedSpudPoint(systemTreeElement, spudPipes[0], point);
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns true only for a multiport or transition with exactly one child that is a range
		/// pipe. That pipe is queued to stretch to the parent's point, not this node's point.
		/// </summary>
		private bool ProcceedOnRangeFittingIfConnectedToRangeFittingAndAddRangePipeToStrech(SystemTreeElement systemTreeElement)
		{
			if (systemTreeElement != null && systemTreeElement.Childs != null && systemTreeElement.Childs.Count == 1)
			{
				PartType partType0 = PartTypeUtils.GetPartType(systemTreeElement.Element);

				if (partType0 == PartType.MultiPort || partType0 == PartType.Transition)
				{
					if (SprinklerManager.IsRangePipe(systemTreeElement.Childs[0].Element as Pipe))
					{
						XYZ childsPoint = SprinklerManager.GetPoint(systemTreeElement.Parent);
						AddStrechPipe(childsPoint, systemTreeElement.Childs[0].Element as Pipe);

						return true;
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Acts only when the node has exactly one spud and one distribution pipe. The optional run
		/// segment comes first, then the spud segment from the tee point.
		/// </summary>
		private void ProceedDistributionTeeSpuds(SystemTreeElement systemTreeElement)
		{
			List<SystemTreeElement> spudPipes = new List<SystemTreeElement>();
			List<SystemTreeElement> distributionPipes = new List<SystemTreeElement>();

			Check4DistributionCross(systemTreeElement, ref spudPipes, ref distributionPipes);

			if (spudPipes.Count == 1 && distributionPipes.Count == 1)
			{
				XYZ point = SprinklerManager.GetPoint(systemTreeElement);

				if (systemTreeElement.SystemTreeElementAdditionalInfo.AdditionalObject is SystemTreeElementAdditionalObject ignore0)
				{
					// PreviuosPoint marks where an earlier diameter change ended. The run segment
					// starts there, while the walk itself starts at the tee.
					if (ignore0.PreviuosPoint != null)
					{
						XYZ startPoint = PointUtils.CloneXYZ(point);
						double diameterDistribution = GetDistributionDiameter(systemTreeElement);
						XYZ nextPoint = null;

						InsertPipeItem insertPipeItem0 = AddInsertPipeEmpty();
						SystemTreeElement lastProceededElement1 = null;
						XYZ vector = LocationUtils.GetVectorOfElementLocationLine(distributionPipes[0].Element);
						// Fittings of equal diameter met on the way become split points of this
						// same pipe rather than separate pipes.
						GetNextDistributionFittingDiameterPoint(systemTreeElement, ref startPoint, diameterDistribution, ref nextPoint, ref insertPipeItem0, ref lastProceededElement1, vector);

						insertPipeItem0.Point0 = ignore0.PreviuosPoint;
						insertPipeItem0.Point1 = nextPoint;
						insertPipeItem0.Diameter = diameterDistribution;

						XYZ vector1 = VectorUtils.GetVector(ignore0.PreviuosPoint, nextPoint);
						PointAndElements patr1 = new PointAndElements(nextPoint);
						patr1.AdditionalData = vector1;
						AddTransitionVectors(patr1);
					}
				}

				ProceedSpudPoint(systemTreeElement, spudPipes[0], point);
			}
		}

		/// <summary>
		/// Builds one pipe that spans both sides of a straight tee. Each side is walked from the
		/// tee point outward, and the tee point becomes a split point of that pipe.
		/// </summary>
		private void ProceedDistributionTee(SystemTreeElement systemTreeElement) 
		{
			double diameterDistribution = _sprinklerManager._distributionDM.GetDiameter(RangeConnectionType.Range, -1, systemTreeElement.PipeFixtureInformation.SK);

			InsertPipeItem insertPipeItem = AddInsertPipeEmpty();
			XYZ nextPoint0 = null;
			XYZ point = SprinklerManager.GetPoint(systemTreeElement);
			insertPipeItem.AddSplitPoint(point);
			SystemTreeElement lastProceededElement0 = null;
			// The walk moves startPoint forward, so the second walk starts from a fresh clone of
			// the tee point.
			XYZ startPoint = PointUtils.CloneXYZ(point);
			GetNextDistributionFittingDiameterPoint(systemTreeElement.Childs[0], ref startPoint, diameterDistribution, ref nextPoint0, ref insertPipeItem, ref lastProceededElement0);

			startPoint = PointUtils.CloneXYZ(point);
			XYZ nextPoint1 = null;
			lastProceededElement0 = null;
			GetNextDistributionFittingDiameterPoint(systemTreeElement.Childs[1], ref startPoint, diameterDistribution, ref nextPoint1, ref insertPipeItem, ref lastProceededElement0);

			insertPipeItem.Point0 = nextPoint0;
			insertPipeItem.Point1 = nextPoint1;
			insertPipeItem.Diameter = diameterDistribution;

			// Both end directions point outward from the tee, one for each side.
			XYZ vector0 = VectorUtils.GetVector(point, nextPoint0);
			PointAndElements patr0 = new PointAndElements(nextPoint0);
			patr0.AdditionalData = vector0;

			XYZ vector1 = VectorUtils.GetVector(point, nextPoint1);
			PointAndElements patr1 = new PointAndElements(nextPoint1);
			patr1.AdditionalData = vector1;
			AddTransitionVectors(patr0);
			AddTransitionVectors(patr1);

			SystemTreeElementAdditionalObject ignore = systemTreeElement.SystemTreeElementAdditionalInfo.AdditionalObject as SystemTreeElementAdditionalObject;

			// A PreviuosPoint on a tee that is not ignored adds a feeder segment from that point
			// up to the tee.
			if (ignore != null)
			{
				if (!ignore.GetIgnore(systemTreeElement))
				{
					if (ignore.PreviuosPoint != null)
					{
						InsertPipeItem insertPipeItem0 = AddInsertPipeEmpty();
						insertPipeItem0.Point0 = ignore.PreviuosPoint;
						insertPipeItem0.Point1 = point;
						insertPipeItem0.Diameter = diameterDistribution;
					}
				}
			}
		}

		/// <summary>
		/// A node with one continuing child gets an optional feeder segment from PreviuosPoint,
		/// then a segment from its own point forward. No direction is passed, and no transition
		/// vector is recorded here.
		/// </summary>
		private void ProceedCount1(SystemTreeElement systemTreeElement)
		{
			double diameterDistribution = _sprinklerManager._distributionDM.GetDiameter(RangeConnectionType.Range, -1, systemTreeElement.PipeFixtureInformation.SK);

			XYZ point = SprinklerManager.GetPoint(systemTreeElement);
			XYZ pointClone = PointUtils.CloneXYZ(point);

			if (systemTreeElement.SystemTreeElementAdditionalInfo.AdditionalObject is SystemTreeElementAdditionalObject ignore)
			{
				if (ignore.PreviuosPoint != null)
				{
					InsertPipeItem insertPipeItem0 = AddInsertPipeEmpty();
					insertPipeItem0.Point0 = ignore.PreviuosPoint;
					insertPipeItem0.Point1 = pointClone;
					insertPipeItem0.Diameter = diameterDistribution;
				}
			}

			InsertPipeItem insertPipeItem = AddInsertPipeEmpty();
			XYZ startPoint = PointUtils.CloneXYZ(point);
			XYZ nextPoint = null;
			SystemTreeElement lastProceededElement = null;

			GetNextDistributionFittingDiameterPoint(systemTreeElement.Childs[0], ref startPoint, diameterDistribution, ref nextPoint, ref insertPipeItem, ref lastProceededElement);

			insertPipeItem.Point0 = pointClone;
			insertPipeItem.Point1 = nextPoint;
			insertPipeItem.Diameter = diameterDistribution;
		}

		/// <summary>
		/// Diameter uses the spud pipe's own SK. The segment starts at the given point, while the
		/// walk mutates only a clone of it.
		/// </summary>
		private void ProceedSpudPoint(SystemTreeElement systemTreeElement, SystemTreeElement spudPipe, XYZ startPoint)
		{
			double diameterDistribution = _sprinklerManager._distributionDM.GetDiameter(RangeConnectionType.Range, -1, spudPipe.PipeFixtureInformation.SK);

			InsertPipeItem insertPipeItem = AddInsertPipeEmpty();
			XYZ nextPoint = null;
			XYZ startPointClone = PointUtils.CloneXYZ(startPoint);
			// The direction may be null. The walk then searches without a direction.
			XYZ vector = GetDistributionVector(spudPipe);
			SystemTreeElement lastProceededElement = null;

			GetNextDistributionFittingDiameterPoint(spudPipe, ref startPointClone, diameterDistribution, ref nextPoint, ref insertPipeItem, ref lastProceededElement, vector);

			insertPipeItem.Point0 = startPoint;
			insertPipeItem.Point1 = nextPoint;
			insertPipeItem.Diameter = diameterDistribution;

			XYZ vector1 = VectorUtils.GetVector(startPoint, nextPoint);
			PointAndElements patr1 = new PointAndElements(nextPoint);
			patr1.AdditionalData = vector1;
			AddTransitionVectors(patr1);
		}

		/// <summary>
		/// Returns a direction only when the spud has one child that is a flow-tee riser. The
		/// direction runs from the spud's point to that child's point. Any other case, including an
		/// exception, gives null.
		/// </summary>
		private XYZ GetDistributionVector(SystemTreeElement systemTreeElement)
		{
			try
			{
				if (systemTreeElement.Childs != null && systemTreeElement.Childs.Count == 1)
				{
					if (systemTreeElement.Childs[0].SystemTreeElementAdditionalInfo.FittingType == FittingType.FlowTee &&
						systemTreeElement.Childs[0].SystemTreeElementAdditionalInfo.PipeAssignedType == PipeAssignedType.PipeRiser)
					{
						XYZ startPoint = SprinklerManager.GetPoint(systemTreeElement);
						XYZ endPoint = SprinklerManager.GetPoint(systemTreeElement.Childs[0]);
						return VectorUtils.GetVector(startPoint, endPoint);
					}
				}
			}
			catch (Exception e)
			{

			}

			return null;
		}

		/// <summary>
		/// Sorts the node's children into distribution pipes (collinear with the incoming run) and
		/// spuds (not collinear). Both lists are appended to, never cleared, so callers pass new
		/// lists. Returns true only for exactly two spuds and one distribution pipe. The lists stay
		/// filled whatever it returns, and an exception leaves them partly filled.
		/// </summary>
		private bool Check4DistributionCross(SystemTreeElement systemTreeElement, ref List<SystemTreeElement> spudPipes, ref List<SystemTreeElement> distributionPipes)
		{
			try
			{
				if (systemTreeElement.SystemTreeElementAdditionalInfo.FittingType == FittingType.RangeFitting)
				{
					return false;
				}

				foreach (var item in systemTreeElement.Childs)
				{
					PartType partType0 = PartTypeUtils.GetPartType(item.Element);

					// A multiport or transition child is judged by its single distribution
					// grandchild. That grandchild is compared with the nearest distribution pipe
					// found above this node.
					if (partType0 == PartType.MultiPort || partType0 == PartType.Transition)
					{
						if (item.Childs != null && item.Childs.Count == 1)
						{
							if (item.Childs[0].SystemTreeElementAdditionalInfo.PipeAssignedType == PipeAssignedType.PipeDistribution)
							{
								SystemTreeElement parentDistributionPipe = SprinklerManager.FindNearestParentDistributionPipe(systemTreeElement);

								if (parentDistributionPipe != null)
								{
									if (LocationUtils.IsCollinearLocationCurveCurves(parentDistributionPipe.Element, item.Childs[0].Element))
									{
										if (item.Childs[0].SystemTreeElementAdditionalInfo.PipeAssignedType == PipeAssignedType.PipeDistribution)
										{
											if (!(systemTreeElement.InvisiblePoint && distributionPipes.Any(x => x.GUID == item.GUID)))
											{
												distributionPipes.Add(item.Childs[0]);
											}
										}
									}
									else
									{
										if (item.Childs[0].SystemTreeElementAdditionalInfo.PipeAssignedType == PipeAssignedType.PipeDistribution)
										{
											spudPipes.Add(item.Childs[0]);
										}
									}
								}
								else 
								{
									spudPipes.Add(item.Childs[0]);
								}
							}
						}
					}
					else
					{
						// A direct pipe child is compared with the location curve of this node's
						// parent element.
						if (item.Element is Pipe pipe)
						{
							if (LocationUtils.IsCollinearLocationCurveCurves(systemTreeElement.Parent.Element, pipe))
							{
								if (!(systemTreeElement.InvisiblePoint && distributionPipes.Any(x => x.Id == item.Id)))
								{
									if (item.SystemTreeElementAdditionalInfo.PipeAssignedType == PipeAssignedType.PipeDistribution)
									{
										distributionPipes.Add(item);
									}
								}
							}
							else
							{
								if (item.SystemTreeElementAdditionalInfo.PipeAssignedType == PipeAssignedType.PipeDistribution)
								{
									spudPipes.Add(item);
								}
							}
						}
					}
				}

				if (spudPipes.Count == 2 && distributionPipes.Count == 1)
				{
					return true;
				}
			}
			catch (Exception e)
			{

			}

			return false;
		}

		/// <summary>
		/// Extends the first queued segment created for the pipe with this UniqueId (see PipeUid in
		/// ProceedStartElement). Its old end becomes a split point and the end moves to point.
		/// </summary>
		private void LengthenPipe(string uid, XYZ point) 
		{
			InsertPipeItem insertPipeItem = InsertPipes.Where(item => item.PipeUid == uid)?.FirstOrDefault();

			if (insertPipeItem != null)
			{
				insertPipeItem.AddSplitPoint(PointUtils.CloneXYZ(insertPipeItem.Point1));
				insertPipeItem.Point1 = point;
			}
		}

		/// <summary>
		/// Recursive walk up the tree. Unmarked or Ignore-marked nodes pass the search to their
		/// parent, until the root (no result) or an end of a distribution line, whose own point is
		/// used. A PreviuosPoint on the node's mark then overrides whatever the recursion set.
		/// </summary>
		private static void GetPreviuosPoint4Range(ref XYZ point, SystemTreeElement systemTreeElement)
		{
			SystemTreeElementAdditionalObject ignore = systemTreeElement.SystemTreeElementAdditionalInfo.AdditionalObject as SystemTreeElementAdditionalObject;

			if (ignore == null || ignore.Ignore)
			{
				if (systemTreeElement.Parent == null)
				{
					return;
				}
				else 
				{
					if (IsDistributionLineEnd(systemTreeElement))
					{
						point = SprinklerManager.GetPoint(systemTreeElement);
						return;
					}
					else
					{
						GetPreviuosPoint4Range(ref point, systemTreeElement.Parent);
					}
				}
			}

			if (ignore != null)
			{
				if (ignore.PreviuosPoint != null)
				{
					point = ignore.PreviuosPoint;
				}
			}
		}

		/// <summary>
		/// True for an elbow classed as FlowTee whose parent is a flow-tee distribution element. An
		/// exception, such as a missing parent, gives false.
		/// </summary>
		private static bool IsDistributionLineEnd(SystemTreeElement systemTreeElement)
		{
			try 
			{
				if (PartTypeUtils.GetPartType(systemTreeElement.Element) == PartType.Elbow && 
					systemTreeElement.SystemTreeElementAdditionalInfo.FittingType == FittingType.FlowTee &&
					systemTreeElement.Parent.SystemTreeElementAdditionalInfo.FittingType == FittingType.FlowTee &&
					systemTreeElement.Parent.SystemTreeElementAdditionalInfo.PipeAssignedType == PipeAssignedType.PipeDistribution)
				{
					return true;
				}
			}
			catch (Exception e) 
			{ 

			}

			return false;
		}

		/// <summary>
		/// Internal, so code outside this class can add vectors as well.
		/// </summary>
		internal void AddTransitionVectors(PointAndElements pe)
		{
			try
			{
				if (TransitionVectors == null)
				{
					TransitionVectors = new List<PointAndElements>();
				}

				TransitionVectors.Add(pe);
			}
			catch (Exception e)
			{

			}
		}

		/// <summary>
		/// Range fittings are excluded first, so an invisible point that is also a range fitting
		/// does not qualify. Other invisible points qualify without checking their part type.
		/// </summary>
		private bool isQualifyed4DDtee(SystemTreeElement systemTreeElement) 
		{
			try
			{
				if (systemTreeElement.SystemTreeElementAdditionalInfo.FittingType == FittingType.RangeFitting)
				{
					return false;
				}

				if (systemTreeElement.InvisiblePoint)
				{
					return true;
				}

				PartType partType0 = PartTypeUtils.GetPartType(systemTreeElement.Element);

				if (partType0 == PartType.Tee || partType0 == PartType.Elbow || partType0 == PartType.Cross)
				{
					return true;
				}
			}
			catch (Exception e)
			{

			}

			return false;
		}

		/// <summary>
		/// Duplicates are not filtered, so the same pipe may be stretched more than once.
		/// </summary>
		private void AddStrechPipe(XYZ point, Pipe pipe)
		{
			try
			{
				if (StrechPipes == null)
				{
					StrechPipes = new List<PointAndElement>();
				}

				PointAndElement pe = new PointAndElement(point, pipe);

				StrechPipes.Add(pe);
			}
			catch (Exception e)
			{

			}
		}

		/// <summary>
		/// Returns direct children assigned as distribution pipes, or an empty list when none are.
		/// It returns null only when an exception occurs.
		/// </summary>
		private List<SystemTreeElement> GetNextDistributionPipes(SystemTreeElement systemTreeElement)
		{
			try 
			{
				List<SystemTreeElement> pipes = new List<SystemTreeElement>();

				foreach (var child in systemTreeElement.Childs)
				{
					if (child.SystemTreeElementAdditionalInfo.PipeAssignedType == PipeAssignedType.PipeDistribution)
					{
						pipes.Add(child);
					}
				}

				return pipes;
			}
			catch (Exception e)
			{

			}

			return null;
		}

		/// <summary>
		/// Handles the starting pipe. The pipe must have exactly one child and a straight location
		/// line. Its start end is chosen relative to the picked point, the pipe is queued for
		/// removal, and one segment is queued from that end to the next diameter change. Returns
		/// false before anything is queued when the end cannot be decided.
		/// </summary>
		public bool ProceedStartElement(SystemTreeElement systemTreeElement, XYZ pickedPoint) 
		{
			try
			{
				if (systemTreeElement.Childs.Count != 1)
				{
					return false;
				}
				
				if ((systemTreeElement.Element is Pipe) == false)
				{
					return false;
				}

				Pipe pipe = systemTreeElement.Element as Pipe;

				if (LocationUtils.GetLocationCurveCurve(pipe) is not Line line)
				{
					return false;
				}

				XYZ pp = ProjectionUtils.GetPointProjected(line, pickedPoint);

				// Connectors are ordered by distance to the picked point, so vector points from
				// the projected pick toward the nearest end.
				List<Connector> connectors = systemTreeElement.Element.GetConnectors().OrderBy(item => pickedPoint.DistanceTo(item.Origin)).ToList();

				XYZ point = null;
				bool needToConnect = true;
				bool pointResolved = false;
				XYZ vector = VectorUtils.GetVector(pp, connectors.First().Origin);

				// Keeps the connectors that lie on the opposite side of the projected pick from
				// the nearest end: the angle must be within 0.01 of pi. For a pipe from x=0 to
				// x=10 picked at x=3, vector points to x=0, and only the connector at x=10 passes.
				var ang = connectors.Select(item => new { item, vec = VectorUtils.GetVector(pp, item.Origin) })
					.Select(b => new { b.item, b.vec, angle = vector.AngleTo(b.vec) })
					.Select(b => new { b.item, b.vec, b.angle, origin = b.item.GetConnectorOrigin() })
					.Select(b => new { b.item, b.vec, b.angle, b.origin, dist = b.origin == null ? -100 : b.origin.DistanceTo(pp) })
					.OrderBy(b => b.dist).Where(b => b.dist >= 0 && Math.Abs(Math.PI - b.angle) < 0.01)
					.Select(b => new { b.angle, b.dist, b.origin, b.item, b.vec }).ToList();

				// With two connectors, an end with no piping connection wins over the pick. The
				// segment starts at the free end, and nothing is rejoined there.
				if (connectors.Count == 2)
				{
					XYZ point1 = null;
					XYZ point2 = null;

					foreach (var item in connectors)
					{
						List<Connector> connected = item.GetConnectedConnector(typeof(PipingSystem));

						if (connected != null && connected.Count == 0)
						{
							point1 = item.GetConnectorOrigin();
						}
						else 
						{
							point2 = item.GetConnectorOrigin();
						}
					}

					if (point1 != null && point2 != null) 
					{
						vector = VectorUtils.GetVector(point1, point2);
						point = point1;
						// The pick is replaced by a point just back from the connected end toward
						// the free end. That way the opposite-side filter finds the free
						// connector.
						XYZ pickedPointOther = point2 + vector * -0.1;
						pp = ProjectionUtils.GetPointProjected(line, pickedPointOther);

						needToConnect = false;
						pointResolved = true;

						ang = connectors.Select(item => new { item, vec = VectorUtils.GetVector(pp, item.Origin) })
							.Select(b => new { b.item, b.vec, angle = vector.AngleTo(b.vec) })
							.Select(b => new { b.item, b.vec, b.angle, origin = b.item.GetConnectorOrigin() })
							.Select(b => new { b.item, b.vec, b.angle, b.origin, dist = b.origin == null ? -100 : b.origin.DistanceTo(pp) })
							.OrderBy(b => b.dist).Where(b => b.dist >= 0 && Math.Abs(Math.PI - b.angle) < 0.01)
							.Select(b => new { b.angle, b.dist, b.origin, b.item, b.vec }).ToList();
					}
				}

				if (!pointResolved && !VectorUtils.IsVectorsEqual(XYZ.Zero, vector)) 
				{
					// Used when the pick does not single out one opposite connector. Exactly one
					// connector on the near side that is also unconnected becomes the start, with
					// the direction reversed. A connected or ambiguous end returns false.
					if (ang.Count != 1)
					{
						var connector = connectors.Select(item => new { item, vec = VectorUtils.GetVector(item.Origin, pp) })
							.Select(b => new { b.item, b.vec, angle = vector.AngleTo(b.vec) }).Where(b => Math.Abs(Math.PI - b.angle) < 0.01)
							.Select(b => new { b.angle, b.item, b.vec }).ToList();

						if (connector.Count == 1)
						{
							List<Connector> connected = connector[0].item.GetConnectedConnector(typeof(PipingSystem));

							if (connected == null || connected.Count == 0)
							{
								vector *= -1;
								XYZ pickedPointOther = ang[0].origin + vector * 0.1;
								pp = ProjectionUtils.GetPointProjected(line, pickedPointOther);
								point = connector[0].item.Origin;

								needToConnect = false;
							}
							else
							{
								return false;
							}
						}
						else
						{
							return false;
						}
					}
					else
					{
						point = ang[0].item.Origin;
					}
				}

				// From here on the start pipe is replaced. The walk starts at the child's point,
				// but the segment starts at the chosen end.
				AddDeleteElement(systemTreeElement.Element);

				double diameterDistribution = _sprinklerManager._distributionDM.GetDiameter(RangeConnectionType.Range, -1, systemTreeElement.PipeFixtureInformation.SK);

				InsertPipeItem insertPipeItem = AddInsertPipeEmpty();
				XYZ startPoint = PointUtils.CloneXYZ(point);
				XYZ nextPoint = null;
				SystemTreeElement lastProceededElement = null;
				XYZ startPoint1 = SprinklerManager.GetPoint(systemTreeElement.Childs[0]);

				XYZ startPoint2 = PointUtils.CloneXYZ(startPoint1);

				GetNextDistributionFittingDiameterPoint(systemTreeElement.Childs[0], ref startPoint2, diameterDistribution, ref nextPoint, ref insertPipeItem, ref lastProceededElement, vector);

				insertPipeItem.Point0 = startPoint;
				insertPipeItem.Point1 = nextPoint;
				insertPipeItem.Diameter = diameterDistribution;

				// Ties the segment to the removed pipe, so LengthenPipe can find it by UniqueId.
				insertPipeItem.PipeUid = pipe.UniqueId;

				XYZ vector1 = VectorUtils.GetVector(insertPipeItem.Point0, insertPipeItem.Point1);
				PointAndElements patr1 = new PointAndElements(nextPoint);
				patr1.AdditionalData = vector1;
				AddTransitionVectors(patr1);

				// If the chosen end had one neighbour connector and no free end was used, that
				// neighbour is rejoined to the new pipe.
				List<Connector> conAfter = ang[0].item.GetConnectedConnector();

				if (conAfter == null || conAfter.Count == 0)
				{
					return true;
				}
				else if (conAfter.Count == 1)
				{
					if (needToConnect)
					{
						AddReconnectConnectors(conAfter[0]);
					}
				}

				return true;
			}
			catch (Exception e)
			{

			}

			return false;
		}

		/// <summary>
		/// Core forward search for where a segment of the given diameter ends. A result sets point
		/// and stops every level of the recursion. Same-diameter fittings passed on the way move
		/// startPoint forward and add split points to insertPipeItem. lastProceededElement tracks
		/// the last element examined. An exception leaves point as it was, possibly null.
		/// </summary>
		private void GetNextDistributionFittingDiameterPoint(SystemTreeElement systemTreeElement, ref XYZ startPoint, double diameter, ref XYZ point, ref InsertPipeItem insertPipeItem, ref SystemTreeElement lastProceededElement, XYZ vector = null) 
		{
			try
			{
				if (systemTreeElement.SystemTreeElementAdditionalInfo.PipeAssignedType == PipeAssignedType.PipeSinkableVent ||
					systemTreeElement.SystemTreeElementAdditionalInfo.PipeAssignedType == PipeAssignedType.PipeSinkable)
				{
					return;
				}

				// A range fitting on a riser is examined directly for a diameter change or end.
				if (systemTreeElement.SystemTreeElementAdditionalInfo.FittingType == FittingType.RangeFitting &&
					systemTreeElement.SystemTreeElementAdditionalInfo.PipeAssignedType == PipeAssignedType.PipeRiser)
				{
					ProceedDistributionFittingDiameter(systemTreeElement, ref startPoint, diameter, ref point, insertPipeItem, ref lastProceededElement, vector);
				}
				else if (systemTreeElement.SystemTreeElementAdditionalInfo.FittingType == FittingType.FlowTee)
				{
					PartType partType0 = PartTypeUtils.GetPartType(systemTreeElement.Element);

					// An elbow always ends the search. It is examined only when a direction is
					// known and its diameter differs from upstream; otherwise its own point is the
					// end.
					if (partType0 == PartType.Elbow)
					{
						if (vector != null)
						{
							if (ProceedDistributionElbowDiameter(systemTreeElement))
							{
								ProceedDistributionFittingDiameter(systemTreeElement, ref startPoint, diameter, ref point, insertPipeItem, ref lastProceededElement, vector);
							}
						}

						if (point == null)
						{
							point = SprinklerManager.GetPoint(systemTreeElement);
						}

						return;
					}
					else if (partType0 != PartType.Transition)
					{
						if (vector != null)
						{
							ProceedDistributionFittingDiameter(systemTreeElement, ref startPoint, diameter, ref point, insertPipeItem, ref lastProceededElement, vector);
						}
					}
				}

				if (point == null)
				{
					if (vector != null)
					{
						SystemTreeElement foundElement = null;

						// Looks through the subtree for any element running along the direction.
						// When there is none, the run ends at this node or its single child.
						GetNextCollinearElement(systemTreeElement, vector, ref foundElement);

						if (foundElement == null)
						{
							if (systemTreeElement.Childs != null && systemTreeElement.Childs.Count == 1)
							{
								ProceedDistributionFittingDiameter(systemTreeElement.Childs[0], ref startPoint, diameter, ref point, insertPipeItem, ref lastProceededElement);
							}

							// A distribution pipe with no end found is left without a point, so
							// the caller's fallback decides.
							if (point == null && !SprinklerManager.IsDistributionPipe(systemTreeElement))
							{
								point = SprinklerManager.GetPoint(systemTreeElement);
							}

							return;
						}

						List<SystemTreeElement> suitableElements = GetCollinearChilds(systemTreeElement, vector);

						// A tee-like node with no collinear child may still continue through its
						// single distribution pipe, as classified by Check4DistributionCross.
						if (suitableElements.IsNullOrEmptyIList() && isQualifyed4DDtee(systemTreeElement) && !systemTreeElement.Childs.IsNullOrEmptyIList())
						{
							List<SystemTreeElement> spudPipes = new List<SystemTreeElement>();
							List<SystemTreeElement> distributionPipes = new List<SystemTreeElement>();

							Check4DistributionCross(systemTreeElement, ref spudPipes, ref distributionPipes);

							if (!distributionPipes.IsNullOrEmptyIList() && distributionPipes.Count == 1)
							{
								suitableElements.AddRange(distributionPipes);
							}
						}

						if (!suitableElements.IsNullOrEmptyIList())
						{
							foreach (var suitableElement in suitableElements)
							{
								GetNextDistributionFittingDiameterPoint(suitableElement, ref startPoint, diameter, ref point, ref insertPipeItem, ref lastProceededElement, vector);

								if (point != null)
								{
									return;
								}
							}

							return;
						}
						else 
						{
							// A branch that turns away from the run ends the segment at this node.
							if (HaveNotCollinearChilds(systemTreeElement, vector))
							{
								point = SprinklerManager.GetPoint(systemTreeElement);

								return;
							}
						}
					}

					// Without a direction, a visible tee-like node with one distribution pipe is
					// searched again with that pipe's direction.
					if (vector == null && !systemTreeElement.InvisiblePoint &&  isQualifyed4DDtee(systemTreeElement) && !systemTreeElement.Childs.IsNullOrEmptyIList())
					{
						List<SystemTreeElement> spudPipes = new List<SystemTreeElement>();
						List<SystemTreeElement> distributionPipes = new List<SystemTreeElement>();

						Check4DistributionCross(systemTreeElement, ref spudPipes, ref distributionPipes);

						if (!distributionPipes.IsNullOrEmptyIList() && distributionPipes.Count == 1)
						{
							XYZ vector1 = LocationUtils.GetLocationCurveCurve(distributionPipes[0].Element)
								.Direction();

							GetNextDistributionFittingDiameterPoint(systemTreeElement, ref startPoint, diameter, ref point, ref insertPipeItem, ref lastProceededElement, vector1);

							if (point != null)
							{
								return;
							}
						}
					}
					else if (vector == null && systemTreeElement.InvisiblePoint && SprinklerManager.IsDistributionPipe(systemTreeElement.Parent) &&
						!systemTreeElement.Childs.IsNullOrEmptyIList())
					{
						XYZ vector1 = LocationUtils.GetLocationCurveCurve(systemTreeElement.Parent.Element)
							.Direction();

						GetNextDistributionFittingDiameterPoint(systemTreeElement.Parent, ref startPoint, diameter, ref point, ref insertPipeItem, ref lastProceededElement, vector1);

						if (point != null)
						{
							return;
						}
					}

					// Last resort: each child is searched in order, and the first end found wins.
					foreach (var item in systemTreeElement.Childs)
					{
						GetNextDistributionFittingDiameterPoint(item, ref startPoint, diameter, ref point, ref insertPipeItem, ref lastProceededElement, vector);

						if (point != null)
						{
							return;
						}
					}
				}
			}
			catch (Exception e)
			{
			}
		}

		/// <summary>
		/// True when the elbow's diameter differs by more than 0.001 from the diameter two levels
		/// up. If that element is a transition, the comparison skips two more levels past it.
		/// Negative values, such as the -100 failure default, never count as a difference.
		/// </summary>
		private bool ProceedDistributionElbowDiameter(SystemTreeElement systemTreeElement) 
		{
			try
			{
				if (systemTreeElement?.Parent?.Parent != null)
				{
					double currentDiameter = GetDistributionDiameter(systemTreeElement);
					double parentDiameter = GetDistributionDiameter(systemTreeElement.Parent.Parent);

					if (PartTypeUtils.GetPartType(systemTreeElement.Parent.Parent.Element) == PartType.Transition)
					{
						parentDiameter = GetDistributionDiameter(systemTreeElement.Parent.Parent.Parent.Parent);
					}

					if (DoubleUtilities.IsMoreOrEqual(currentDiameter, 0) && DoubleUtilities.IsMoreOrEqual(parentDiameter, 0) && Math.Abs(currentDiameter - parentDiameter) > 0.001)
					{
						return true;
					}
				}
			}
			catch (Exception e)
			{

			}

			return false;
		}

		/// <summary>
		/// Walks up to the first node whose mark has a PreviuosPoint and takes that node's
		/// diameter. A positive dParent on entry is kept, and reaching the root leaves it
		/// unchanged.
		/// </summary>
		private void GetParentPreviuosPointDiameter(ref double dParent, SystemTreeElement systemTreeElement) 
		{
			if (dParent > 0) return;

			SystemTreeElementAdditionalObject ignore = systemTreeElement.SystemTreeElementAdditionalInfo.AdditionalObject as SystemTreeElementAdditionalObject;

			if (ignore != null)
			{
				if (ignore.PreviuosPoint != null)
				{
					dParent = GetDistributionDiameter(systemTreeElement);
				}
				else
				{
					if (systemTreeElement.Parent != null)
					{
						GetParentPreviuosPointDiameter(ref dParent, systemTreeElement.Parent);
					}
				}
			}
			else
			{
				if (systemTreeElement.Parent != null)
				{
					GetParentPreviuosPointDiameter(ref dParent, systemTreeElement.Parent);
				}
			}
		}

		/// <summary>
		/// Range fittings use their own connection type and range sprinkler count. Other nodes use
		/// Range with the node's SK. The node's SK is always passed as the last argument, and an
		/// exception returns defaultValue.
		/// </summary>
		private double GetDistributionDiameter(SystemTreeElement systemTreeElement, double defaultValue = -100) 
		{
			try
			{
				int sk = systemTreeElement.PipeFixtureInformation.SK;
				RangeConnectionType type = RangeConnectionType.Range;

				if (systemTreeElement.SystemTreeElementAdditionalInfo.FittingType == FittingType.RangeFitting)
				{
					type = systemTreeElement.SystemTreeElementAdditionalInfo.RangeConnectionType;
					sk = systemTreeElement.SystemTreeElementAdditionalInfo.RangeSprinklerCount;
				}

				return _sprinklerManager._distributionDM.GetDiameter(type, sk, systemTreeElement.PipeFixtureInformation.SK);
			}
			catch (Exception e) 
			{

			}

			return defaultValue;
		}

		/// <summary>
		/// True as soon as one child with a location line is not collinear with vector. Children
		/// without a line are skipped.
		/// </summary>
		private bool HaveNotCollinearChilds(SystemTreeElement systemTreeElement, XYZ vector) 
		{
			try
			{
				foreach (var item in systemTreeElement.Childs)
				{
					XYZ vectorChild = LocationUtils.GetVectorOfElementLocationLine(item.Element);

					if (vectorChild != null)
					{
						if (!VectorUtils.IsCollinearVectors(vectorChild, vector))
						{
							return true;
						}
					}
				}
			}
			catch (Exception e)
			{

			}

			return false;
		}

		/// <summary>
		/// Checks all direct children (tolerance 0.01) before descending into any of them, so the
		/// shallowest match in each branch is found first. A non-null foundElement on entry stops
		/// at once.
		/// </summary>
		private void GetNextCollinearElement(SystemTreeElement systemTreeElement, XYZ vector, ref SystemTreeElement foundElement)
		{
			try
			{
				if (foundElement != null)
				{
					return;
				}

				foreach (var item in systemTreeElement.Childs)
				{
					XYZ vectorChild = LocationUtils.GetVectorOfElementLocationLine(item.Element);

					if (vectorChild != null)
					{
						if (VectorUtils.IsCollinearVectors(vectorChild, vector, 0.01))
						{
							foundElement = item;
							return;
						}
					}
				}

				foreach (var item in systemTreeElement.Childs)
				{
					GetNextCollinearElement(item, vector, ref foundElement);

					if (foundElement != null)
					{
						return;
					}
				}
			}
			catch (Exception e)
			{

			}
		}

		/// <summary>
		/// Only direct children are checked, with the 0.01 tolerance. No match gives an empty list,
		/// and only an exception gives null.
		/// </summary>
		private List<SystemTreeElement> GetCollinearChilds(SystemTreeElement systemTreeElement, XYZ vector)
		{
			try
			{
				var fittings = systemTreeElement.Childs.Select(item => new { item, lv = LocationUtils.GetVectorOfElementLocationLine(item.Element) })
					.Select(b => new { b.item, b.lv, isCol = b.lv != null && VectorUtils.IsCollinearVectors(b.lv, vector, 0.01) })
					.Select(b => new { b.isCol, b.lv, b.item })
					.Where(item => item.isCol);

				List<SystemTreeElement> fittings1 = new List<SystemTreeElement>(0);

				foreach (var item in fittings)
				{
					fittings1.Add(item.item);
				}

				return fittings1;
			}
			catch (Exception e)
			{

			}

			return null;
		}

		/// <summary>
		/// Decides whether one element ends the current segment. lastProceededElement is set first,
		/// so callers know where the walk stopped even when no point is found.
		/// </summary>
		private void ProceedDistributionFittingDiameter(SystemTreeElement systemTreeElement, ref XYZ startPoint, double diameter, ref XYZ point, InsertPipeItem insertPipeItem, ref SystemTreeElement lastProceededElement, XYZ vector = null)
		{
			lastProceededElement = systemTreeElement;

			if (systemTreeElement.Element is Pipe) 
			{
				// Only pipes with SK 0 can end a segment. Pipes with any other SK return without a
				// point.
				if (systemTreeElement.PipeFixtureInformation.SK == 0)
				{
					if (systemTreeElement.Childs.Count == 0)
					{
						foreach (var item in ConnectorUtils.GetConnectors(systemTreeElement.Element))
						{
							List<Connector> connected = item.GetConnectedConnector(typeof(PipingSystem));

							// The end must be unconnected and, when a direction is known, ahead of
							// startPoint. With start (0,0,0) and direction (1,0,0), a free
							// connector at (5,0,0) gives dot 5 and is taken, while one at (-2,0,0)
							// is skipped.
							if (connected != null && connected.Count == 0 && (vector == null || vector.DotProduct(item.Origin - startPoint) > 0))
							{
								point = item.GetConnectorOrigin();
								return;
							}
						}
					}

					if (systemTreeElement.Childs.Count > 0 && CapUtils.IsCap(systemTreeElement.Childs[0].Element))
					{
						Connector connector = ConnectorUtils.GetConnectorSingle(systemTreeElement.Childs[0].Element);

						point = connector.GetConnectorOrigin();
						// The cap's connector ends the segment. The cap is marked ignored but adds
						// no split point.
						AddIgnore(systemTreeElement.Childs[0], ref startPoint, insertPipeItem, null, false);
					}
				}

				return;
			}
			if (PartTypeUtils.GetPartType(systemTreeElement.Element) == PartType.MultiPort)
			{
				return;
			}

			int sk = systemTreeElement.PipeFixtureInformation.SK;
			RangeConnectionType type = RangeConnectionType.Range;

			if (systemTreeElement.SystemTreeElementAdditionalInfo.FittingType == FittingType.RangeFitting)
			{
				// A range fitting on a vertical parent, or one with no distribution pipe further
				// on, ends the run here.
				if (IsRiserParent(systemTreeElement))
				{
					ProceedDistributionEnd(systemTreeElement, ref point);
					return;
				}
				else
				{
					bool found = false;

					CheckDistributionAhead(systemTreeElement, ref found);

					if (found == false)
					{
						ProceedDistributionEnd(systemTreeElement, ref point);
						return;
					}
				}

				type = systemTreeElement.SystemTreeElementAdditionalInfo.RangeConnectionType;
				sk = systemTreeElement.SystemTreeElementAdditionalInfo.RangeSprinklerCount;
			}

			double diameterDistribution = _sprinklerManager._distributionDM.GetDiameter(type, sk, systemTreeElement.PipeFixtureInformation.SK);

			// A diameter change is placed on the line from the current start to this fitting, at
			// the split coefficient from the common rule parameters (isPc selects normalized
			// evaluation). For a start at (0,0,0), a fitting at (10,0,0) and a normalized 0.5, the
			// end is (5,0,0).
			if (Math.Abs(diameter - diameterDistribution) > 0.001)
			{
				XYZ nextPoint = SprinklerManager.GetPoint(systemTreeElement);
				Line line = LineUtils.NewLineBound(startPoint, nextPoint);

				MideLix.Revit.Extentions.Common.Serializations.RuleParameters.RuleParameterSet rps = _sprinklerManager.GetCommon();

				double coefficient = -100;
				bool isPc = false;

				SprinklerManager.GetDistributionSplitCoefficient(rps, ref coefficient, ref isPc);

				point = line.Evaluate(coefficient, isPc);

				// A new mark replaces any existing one. Its PreviuosPoint is where a later
				// ProceedElement call starts the next diameter's segment.
				SystemTreeElementAdditionalObject ignore = new SystemTreeElementAdditionalObject();
				ignore.PreviuosPoint = PointUtils.CloneXYZ(point);
				systemTreeElement.SystemTreeElementAdditionalInfo.AdditionalObject = ignore;
			}
			else 
			{
				// Same diameter: the fitting becomes a split point and the walk continues past it.
				AddIgnore(systemTreeElement, ref startPoint, insertPipeItem, vector);
			}
		}

		/// <summary>
		/// Marks the fitting Ignore with a new mark, replacing any old one. The segment ends at the
		/// fitting's connector nearest the parent's point, and that connector is rejoined.
		/// </summary>
		private void ProceedDistributionEnd(SystemTreeElement systemTreeElement, ref XYZ point)
		{
			SystemTreeElementAdditionalObject ignore = new SystemTreeElementAdditionalObject();
			ignore.Ignore = true;
			systemTreeElement.SystemTreeElementAdditionalInfo.AdditionalObject = ignore;

			XYZ startPoint = SprinklerManager.GetPoint(systemTreeElement.Parent);
			Connector connector = systemTreeElement.Element.GetConnectorNearest(startPoint);

			point = connector.GetConnectorOrigin();
			AddReconnectConnectors(connector);
		}

		/// <summary>
		/// Depth-first. The node itself counts, so a distribution pipe passed in sets found at
		/// once.
		/// </summary>
		private void CheckDistributionAhead(SystemTreeElement systemTreeElement, ref bool found)
		{
			try 
			{
				if (systemTreeElement.SystemTreeElementAdditionalInfo.PipeAssignedType == PipeAssignedType.PipeDistribution)
				{
					found = true;
					return;
				}

				foreach (var child in systemTreeElement.Childs)
				{
					CheckDistributionAhead(child, ref found);

					if (found) 
					{
						return;
					}
				}
			}
			catch (Exception e) 
			{
			}
		}

		/// <summary>
		/// True for an elbow range fitting whose parent's line is vertical. Also true for a tee
		/// range fitting on a vertical parent whose two children are collinear. An exception gives
		/// false.
		/// </summary>
		private bool IsRiserParent(SystemTreeElement systemTreeElement)
		{
			try 
			{
				if (PartTypeUtils.GetPartType(systemTreeElement.Element) == PartType.Elbow &&
					systemTreeElement.SystemTreeElementAdditionalInfo.FittingType == FittingType.RangeFitting &&
					VectorUtils.IsCollinearVectors(
						systemTreeElement.Parent.Element.GetVectorOfElementLocationLine(),
						XYZ.BasisZ))
				{
					return true;
				}

				if (PartTypeUtils.GetPartType(systemTreeElement.Element) == PartType.Tee &&
					systemTreeElement.SystemTreeElementAdditionalInfo.FittingType == FittingType.RangeFitting &&
					VectorUtils.IsCollinearVectors(systemTreeElement.Parent.Element.GetVectorOfElementLocationLine(),
						XYZ.BasisZ) && systemTreeElement.Childs != null && systemTreeElement.Childs.Count == 2)
				{
					XYZ vec0 = systemTreeElement.Childs[0].Element.GetVectorOfElementLocationLine();
					XYZ vec1 = systemTreeElement.Childs[1].Element.GetVectorOfElementLocationLine();

					if (VectorUtils.IsCollinearVectors(vec0, vec1))
					{
						return true;
					}
				}
			}
			catch (Exception ex) { }

			return false;
		}

		/// <summary>
		/// Reuses the element's mark if it has one. With a direction, only that direction is
		/// recorded as ignored; without one, the whole element is. startPoint then moves to a copy
		/// of the element's point.
		/// </summary>
		private static void AddIgnore(SystemTreeElement systemTreeElement, ref XYZ startPoint, InsertPipeItem insertPipeItem, XYZ vector, bool addSplitPoint = true)
		{
			SystemTreeElementAdditionalObject ignore = systemTreeElement.SystemTreeElementAdditionalInfo.AdditionalObject as SystemTreeElementAdditionalObject;

			if (ignore == null)
			{
				ignore = new SystemTreeElementAdditionalObject();
			}

			if (vector != null)
			{
				ignore.AddIgnoreVector(vector);
			}
			else 
			{
				ignore.Ignore = true;
			}
			
			systemTreeElement.SystemTreeElementAdditionalInfo.AdditionalObject = ignore;

			XYZ point = SprinklerManager.GetPoint(systemTreeElement);

			if (addSplitPoint)
			{
				insertPipeItem.AddSplitPoint(point);
			}
			
			startPoint = PointUtils.CloneXYZ(point);
		}

		/// <summary>
		/// Depth-first search for the first pipe other than rootElement. The result is where the
		/// unbound lines of root and that pipe intersect.
		/// </summary>
		private void GetNextPoint(Element rootElement, SystemTreeElement ste, ref XYZ nextPoint, ref bool found, XYZ nextPoint1)
		{
			if (ste.Element != null && ste.Element.UniqueId != rootElement.UniqueId)
			{
				if ((ste.Element is Pipe pipe) == true)
				{
					Line line0 = LocationUtils.GetLocationCurveCurveAsLineUnbound(rootElement);
					Line line1 = LocationUtils.GetLocationCurveCurveAsLineUnbound(pipe);

					nextPoint = IntersectionUtils.GetCurvesIntersectionPoint(line0, line1);
					found = true;
				}
			}

			if (found) 
			{
				return;
			}

			foreach (var child in ste.Childs)
			{
				GetNextPoint(rootElement, child, ref nextPoint, ref found, nextPoint1);

				if (found) 
				{
					return;
				}
			}
		}

		/// <summary>
		/// Null elements and ids already queued are skipped.
		/// </summary>
		public void AddDeleteElement(Element element)
		{
			try
			{
				if (DeleteElementsIds == null)
				{
					DeleteElementsIds = new List<string>();
				}

				if (element != null)
				{
					if (!DeleteElementsIds.Contains(element.UniqueId))
					{
						DeleteElementsIds.Add(element.UniqueId);
					}
				}
			}
			catch (Exception e)
			{

			}
		}

		/// <summary>
		/// The item joins the list before callers set its points, so it keeps whatever values they
		/// manage to assign.
		/// </summary>
		private InsertPipeItem AddInsertPipeEmpty() 
		{
			if (InsertPipes == null)
			{
				InsertPipes = new List<InsertPipeItem>();
			}

			InsertPipeItem insertPipeItem = new InsertPipeItem();
			InsertPipes.Add(insertPipeItem);

			return insertPipeItem;
		}

		/// <summary>
		/// The pipe only gates the call: a null pipe adds nothing. Unlike AddInsertPipeEmpty, the
		/// item is added with its points and diameter already set.
		/// </summary>
		private void AddInsertPipe(Pipe pipe, double diameter, XYZ point0, XYZ point1)
		{
			try
			{
				if (pipe == null)
				{
					return;
				}

				if (InsertPipes == null)
				{
					InsertPipes = new List<InsertPipeItem>();
				}

				InsertPipeItem insertPipeItem = new InsertPipeItem();
				insertPipeItem.Point0 = point0;
				insertPipeItem.Point1 = point1;
				insertPipeItem.Diameter = diameter;
				InsertPipes.Add(insertPipeItem);
			}
			catch (Exception e)
			{
			}
		}

		/// <summary>
		/// Connectors with no resolvable origin are skipped. Duplicates are not filtered.
		/// </summary>
		private void AddReconnectConnectors(Connector connector)
		{
			try
			{
				if (ReconnectConnectors == null)
				{
					ReconnectConnectors = new List<Connector>();
				}

				if (connector.GetConnectorOrigin() != null)
				{
					ReconnectConnectors.Add(connector);
				}
			}
			catch (Exception e)
			{
			}
		}

		/// <summary>
		/// True when any split point of any queued segment lies within 0.001 of point.
		/// </summary>
		private bool IsSplitPoint(XYZ point)
		{
			try
			{
				foreach (var item in InsertPipes)
				{
					if (item.SplitPoints != null)
					{
						foreach (var splitPoint in item.SplitPoints)
						{
							if (point.DistanceTo(splitPoint) < 0.001)
							{
								return true;
							}
						}
					}
				}
			}
			catch (Exception e)
			{
			}

			return false;
		}

		private XYZ GetTransitionVector(XYZ point)
		{
			try
			{
				// Collects every recorded pair within 0.001 of point. Zero matches or several
				// matches return null, so an ambiguous point gets no direction.
				List<PointAndElements> pes = TransitionVectors.Select(item => new { item, dist = point.DistanceTo(item.Point) })
					.Where(b => b.dist < 0.001).Select(b => b.item).ToList();
			
				if (pes.Count == 1)
				{
					return pes[0].AdditionalData as XYZ;
				}
			}
			catch (Exception e)
			{
				
			}
			
			return null;
		}

		/// <summary>
		/// Adds the inserted segment's end points that no reconnect connector already covers.
		/// ReconnectConnectors must not be null here, and ProceedData ensures that before calling.
		/// </summary>
		private void AddTransitionPoint(InsertPipeItem insertPipeItem)
		{
			try
			{
				if (TransitionPoints == null)
				{
					TransitionPoints = new List<XYZ>();
				}

				foreach (var item in insertPipeItem.GetEndPoints())
				{
					// FirstOrDefault on an empty match yields a default KeyValuePair whose Key is
					// null, which means no match. An end at (1,0,0) with a connector at
					// (1,0,0.0005) is therefore skipped.
					if (ReconnectConnectors.Select(item0 => new KeyValuePair<Connector, double>(item0, item.DistanceTo(item0.Origin)))
						 .Where(item0 => item0.Value < 0.001).FirstOrDefault().Key == null)
					{
						if (TransitionPoints.Select(item0 => new KeyValuePair<XYZ, double>(item0, item.DistanceTo(item0)))
						 .Where(item0 => item0.Value < 0.001).FirstOrDefault().Key == null)
						{
							TransitionPoints.Add(item);
						}
					}
				}
			}
			catch (Exception e)
			{
			}
		}

		/// <summary>
		/// Swaps Point0 and Point1 of every queued segment, using clones so the two ends do not
		/// share an instance.
		/// </summary>
		internal void ChangePoints()
		{
			try
			{
				if (InsertPipes != null)
				{
					foreach (var item in InsertPipes)
					{
						XYZ point0 = PointUtils.CloneXYZ(item.Point1);
						XYZ point1 = PointUtils.CloneXYZ(item.Point0);

						item.Point0 = point0;
						item.Point1 = point1;
					}
				}
			}
			catch (Exception e)
			{
			}
		}

		/// <summary>
		/// Applies the queues to the document in order: delete, stretch, create pipes, split, add
		/// fittings, rejoin connectors, add transitions. Each stage regenerates before the next
		/// reads geometry. User cancellation is checked between stages and returns false. Changes
		/// already made stay in place, and the Revit API needs an open transaction for them.
		/// </summary>
		internal bool ProceedData(ref List<XYZ> wrongPoints, Level levelForNewPipes, PipingSystemType pipingSystemType)
		{
			try
			{
				JunctionType junctionType = _sprinklerManager._distributionPipeType.GetPreferredJunctionType();

				if (ReconnectConnectors == null)
				{
					ReconnectConnectors = new List<Connector>();
				}

				if (Progress.WasTerminatedByUser)
				{
					return false;
				}

				if (!DeleteElementsIds.IsNullOrEmptyIList())
				{
					foreach (var item in DeleteElementsIds)
					{
						_sprinklerManager.DocH.Doc.DeleteElement(item);
					}

					// Old elements are removed and regenerated first, so the new pipes do not meet
					// them.
					_sprinklerManager.DocH.Doc.RegenerateDocument();
				}

				if (Progress.WasTerminatedByUser)
				{
					return false;
				}

				if (!StrechPipes.IsNullOrEmptyIList())
				{
					foreach (var item in StrechPipes)
					{
						MepCurveUtils.StrechPipe(item.Element as Pipe, item.Point);
					}

					_sprinklerManager.DocH.Doc.RegenerateDocument();
				}

				if (Progress.WasTerminatedByUser)
				{
					return false;
				}

				Progress.SetComment(Localization.GetString("messageInsertingPipes"));

				if (!InsertPipes.IsNullOrEmptyIList())
				{
					Progress.ProgressInit(InsertPipes.Count);

					// Pipes are created only when both a level and a system type are given.
					// Otherwise every item keeps a null InsertedPipe.
					if (levelForNewPipes != null && pipingSystemType != null)
					{
						foreach (var item in InsertPipes)
						{
							if (Progress.WasTerminatedByUser)
							{
								return false;
							}
							Progress.ProgressNext();

							Pipe pipe = MepCurveUtils.NewPipe(_sprinklerManager._distributionPipeType, levelForNewPipes.Id, pipingSystemType.Id, item.Point0, item.Point1, item.Diameter);

							// A failed pipe reports both of its intended end points as wrong
							// points.
							if (pipe == null)
							{
								AddWrongPoint(ref wrongPoints, item.Point0);
								AddWrongPoint(ref wrongPoints, item.Point1);
							}

							item.InsertedPipe = pipe;

							AddTransitionPoint(item);
						}
					}

					_sprinklerManager.DocH.Doc.RegenerateDocument();
				}

				if (Progress.WasTerminatedByUser)
				{
					return false;
				}

				// Splitting is done only for Tap and Tee junction types.
				if (junctionType == JunctionType.Tap || junctionType == JunctionType.Tee)
				{
					if (InsertPipes != null)
					{
						if (Progress.WasTerminatedByUser)
						{
							return false;
						}

						Progress.SetComment("Spliting pipes ...");

						Progress.ProgressInit(InsertPipes.Count);

						foreach (var item in InsertPipes)
						{
							if (Progress.WasTerminatedByUser)
							{
								return false;
							}

							Progress.ProgressNext();

							Line line = LocationUtils.GetLocationCurveCurve(item.InsertedPipe) as Line;

							if (line == null)
							{
								continue;
							}

							XYZ startPoint = CurveUtils.GetEndPoint(line, 0);

							if (!CollectionUtils.IsNullOrEmptyIList(item.SplitPoints))
							{
								// Split points are applied from the farthest to the nearest
								// relative to the pipe's start end. Splits at 2 and 7 units from
								// the start are applied at 7 first, then at 2.
								foreach (var split in item.SplitPoints.Select(split => new { split, dist = startPoint.DistanceTo(split) })
									.OrderByDescending(b => b.dist).Select(b => new { b.dist, b.split }))
								{
									XYZ point = split.split;

									MepCurveUtils.SplitPipe(item.InsertedPipe, point);
								}
							}
						}
					}
				}

				if (Progress.WasTerminatedByUser)
				{
					return false;
				}

				Progress.SetComment("Inserting fittings ...");

				if (!InsertPipes.IsNullOrEmptyIList())
				{
					Progress.ProgressInit(InsertPipes.Count);

					foreach (var item in InsertPipes)
					{
						if (Progress.WasTerminatedByUser)
						{
							return false;
						}

						Progress.ProgressNext();

						if (!CollectionUtils.IsNullOrEmptyIList(item.SplitPoints))
						{
							foreach (var point in item.SplitPoints)
							{
								// Tee junctions place a fitting on the inserted pipe at the split
								// point. Tap junctions place one at the point in the document. A
								// missing fitting is reported as a wrong point.
								if (junctionType == JunctionType.Tee)
								{
									FamilyInstance newFitting = null;

									SprinklerManager.AddFittings(item.InsertedPipe, point, ref newFitting);

									if (newFitting == null)
									{
										AddWrongPoint(ref wrongPoints, point);
									}
								}
								else if (junctionType == JunctionType.Tap)
								{
									FamilyInstance tee = null;
									SprinklerManager.AddFittings(_sprinklerManager.DocH.Doc, point, ref tee, junctionType);

									if (tee == null)
									{
										AddWrongPoint(ref wrongPoints, point);
									}
								}
							}
						}
					}

					_sprinklerManager.DocH.Doc.RegenerateWithRefreshActiveView();
				}

				if (Progress.WasTerminatedByUser)
				{
					return false;
				}

				if (ReconnectConnectors != null)
				{
					foreach (var item in ReconnectConnectors)
					{
						// Connectors are rejoined only after the new pipes and fittings exist.
						item.ConnectAtConnectorOriginWithPipeRadius();
					}

					_sprinklerManager.DocH.Doc.RegenerateDocument();
				}

				if (Progress.WasTerminatedByUser)
				{
					return false;
				}

				Progress.ProgressMargue();

				if (TransitionPoints != null)
				{
					foreach (var point in TransitionPoints)
					{
						XYZ vector = GetTransitionVector(point);
						// A transition is oriented by the recorded segment direction. If none is
						// placed and the point is not a split point, which already got a fitting,
						// general fittings are tried.
						FamilyInstance fis = ConnectorUtils.ConnectAtPointWithTransition(_sprinklerManager.DocH.Doc, point, vector);

						if (fis == null && !IsSplitPoint(point))
						{
							SprinklerManager.AddFittings(_sprinklerManager.DocH.Doc, point, ref fis, junctionType);
						}
					}

					_sprinklerManager.DocH.Doc.RegenerateWithRefreshActiveView();
				}

				if (Progress.WasTerminatedByUser)
				{
					return false;
				}

				return true;
			}
			catch (Exception e)
			{

			}

			return false;
		}

		/// <summary>
		/// Creates the list through ref, so the caller's variable receives it. Null points are
		/// skipped, and stored points are clones.
		/// </summary>
		private void AddWrongPoint(ref List<XYZ> wrongPoints, XYZ point)
		{
			try 
			{
				if (wrongPoints == null) 
				{
					wrongPoints = new List<XYZ>();
				}

				if (point != null) 
				{
					wrongPoints.Add(PointUtils.CloneXYZ(point));
				}
			}
			catch (Exception e) 
			{ 
			
			}
		}
	}
}
