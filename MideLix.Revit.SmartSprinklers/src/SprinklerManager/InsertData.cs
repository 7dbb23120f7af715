/*
 * Groups sprinklers around one straight pipe into branch lines that run perpendicular to it. Init
 * checks the pipe and reads its offset and level, then builds a working line from the pipe axis.
 * That line is raised by DeltaVertical and, when a main-line direction is set, lengthened at both
 * ends; an unshifted copy is also kept. Init returns null after showing a message on any failure.
 * AddItem needs a successful Init, since it uses the lines and Items; each call projects one
 * sprinkler onto the working line and either joins an existing branch line or starts a new one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MideLix.ElementUtils;
using MideLix.Geometry;
using MideLix.Revit.SmartSprinklers.SprinklerManager.StorageClasses;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using MideLix.ElementExtentions;

namespace MideLix.Revit.SmartSprinklers.SprinklerManager
{
    public partial class InsertData
    {
        /// <summary>
        /// Branch lines, one per distinct projected point and sprinkler direction; null until Init
        /// succeeds.
        /// </summary>
        public List<InsertDataItemLine> Items;
        /// <summary>
        /// Random identifier created by Init for this grouping.
        /// </summary>
        public string GUID;
        public XYZ RangeVector;
        private Pipe _pipe;
        private Level _pipeLevel;
        private double _pipeOffset;
        private DocumentContainer _docH;
        /// <summary>
        /// Working pipe line that AddItem projects sprinklers onto; shifted and possibly lengthened
        /// by Init.
        /// </summary>
        private Line _line;
        /// <summary>
        /// Copy of the pipe axis without any shift or lengthening, used by AddItem to test
        /// main-line sprinklers.
        /// </summary>
        private Line _mainLine;
        private XYZ _vectorPipeLine;
        private List<Pipe> _proceededPapeholders;
        private Schema _schemaSprinklerManager_GUID;
        private string _libraryLocation;
        private SprinklerManager _sprinklerManager;

        public Pipe SelectedPipe
        {
            get
            {
                return _pipe;
            }
        }

        /// <summary>
        /// Returns null after a message when the pipe is null, has no double offset value, has no
        /// level, is not a Line, has no direction, or an exception is thrown.
        /// </summary>
        public static InsertData Init(UIApplication uiApp, SpatialElement room, Pipe pipe, string libraryLocation,
            SprinklerManager sprinklerManager)
        {
            try
            {
                var result = new InsertData();
                result._libraryLocation = libraryLocation;
                result._pipe = pipe;
                result.GUID = Guid.NewGuid().ToString();

                if (result._pipe == null)
                {
                    UtilitiesSS.ShowMessage("message023", true);
                    return null;
                }

                Parameter po = result._pipe.GetParameter(BuiltInParameter.RBS_OFFSET_PARAM);
                if (po == null || !po.HasValue || po.StorageType != StorageType.Double)
                {
                    string s = LabelUtils.GetLabelFor(BuiltInParameter.RBS_OFFSET_PARAM);
                    UtilitiesSS.ShowMessage("message026", new[] { s }, true);
                    return null;
                }

                result._pipeOffset = po.AsDouble();
                result._pipeLevel = LevelUtils.GetLevel(pipe);
                if (result._pipeLevel == null)
                {
                    UtilitiesSS.ShowMessage("message023", true);
                    return null;
                }

                result._docH = new DocumentContainer(uiApp, false, true);
                Line line = pipe.GetLocationCurveCurve() as Line;
                if (line == null)
                {
                    UtilitiesSS.ShowMessage("message023", true);
                    return null;
                }
                // A DeltaVertical under 0.001 in size keeps the pipe line as it is; otherwise both
                // endpoints move up by it, e.g. 0.5 turns z = 10 into z = 10.5.
                if (Math.Abs(GlobalConstantsSS.DeltaVertical) < 0.001)
                {
                    result._line = line;
                    result._mainLine = line.Clone() as Line;
                }
                else
                {
                    XYZ xyzb1 = CurveUtils.GetEndPoint(line, 0) + XYZ.BasisZ*GlobalConstantsSS.DeltaVertical;
                    XYZ xyzb2 = CurveUtils.GetEndPoint(line, 1) + XYZ.BasisZ*GlobalConstantsSS.DeltaVertical;
                    result._line = xyzb1.NewLineBound(xyzb2);
                    result._mainLine = line.Clone() as Line;
                }

                result._vectorPipeLine = result._line.GetVectorOfCurve();
                if (result._vectorPipeLine == null)
                {
                    UtilitiesSS.ShowMessage("message023", true);
                    return null;
                }
                if (!string.IsNullOrEmpty(GlobalConstantsSS.MainLineSprinklerDirection))
                {
                    // Pushes each end outward along the pipe direction by MaxPedantUpright plus
                    // 0.01; with 1.0, a 10-unit line becomes 12.02 long.
                    XYZ p0 = CurveUtils.GetEndPoint(result._line, 0) + result._vectorPipeLine * -1 * (GlobalConstantsSS.MaxPedantUpright + 0.01);
                    XYZ p1 = CurveUtils.GetEndPoint(result._line, 1) + result._vectorPipeLine * (GlobalConstantsSS.MaxPedantUpright + 0.01);
                    result._line = p0.NewLineBound(p1);
                }

                result.Items = new List<InsertDataItemLine>();
                result._sprinklerManager = sprinklerManager;
                return result;
            }
            catch (Exception)
            {
            }
            UtilitiesSS.ShowMessage("message023", true);
            return null;
        }

        /// <summary>
        /// Adds one sprinkler at point lp; a sprinkler that fails a check, or any exception, is
        /// silently dropped.
        /// </summary>
        public void AddItem(XYZ lp, FamilyInstance sprinkler)
        {
            try
            {
                XYZ proj = this._line.GetPointProjected(lp);
                XYZ cur = (proj - lp).Normalize();
                double angle = this._vectorPipeLine.AngleTo(cur);

                // The direction from the sprinkler to its projection must be within 0.001 radians
                // of a right angle to the pipe; otherwise the sprinkler is skipped.
                if (Math.Abs((Math.PI / 2) - angle) > 0.001)
                {
                    return;
                }

                // Horizontal direction at a right angle to the pipe; the branch line through proj
                // runs along it.
                XYZ vec = this._vectorPipeLine.CrossProduct(XYZ.BasisZ).Normalize();
              
                Line l = proj.NewLineUnbound(vec);
                SprinklerDirectionEnum sdSprinkler = SprinklerManager.GetSprinklerDirection(sprinkler);
                // Sprinklers whose direction matches the main-line setting ("U" for up, "D" for
                // down) are kept only if the unshifted pipe line gives a perpendicular projection
                // for lp.
                if ((sdSprinkler == SprinklerDirectionEnum.Up && GlobalConstantsSS.MainLineSprinklerDirection == "U") ||
                    (sdSprinkler == SprinklerDirectionEnum.Down && GlobalConstantsSS.MainLineSprinklerDirection == "D"))
                {
                    if (this._mainLine.GetPointProjectedPerpendicular(lp) == null)
                    {
                        return;
                    }
                }

                // Picks the existing branch line with the same sprinkler direction whose ItemPoint
                // is nearest to proj.
                var q = Items
                    .Select(item1 => new
                    {
                        item1,
                        dist = proj.DistanceTo(item1.ItemPoint)
                    })
                    .Select(b => new
                    {
                        b,
                        sd = b.item1.SprinklerDirection
                    })
                    .Where(b => b.sd == sdSprinkler)
                    .OrderBy(b => b.b.dist)
                    .Select(b => new
                    {
                        dist = b.b.dist,
                        sd = b.sd,
                        item1 = b.b.item1
                    })
                    .FirstOrDefault();
                // A match within 0.001 joins that branch line; otherwise a new one is made. E.g.
                // two down sprinklers that both project to (5,0,10) share one item, but an up
                // sprinkler projecting there gets its own.
                if (q == null || q.dist > 0.001)
                {
                    AddNewItemLine(proj, l, lp, sprinkler, vec);
                }
                else
                {
                    AddExistinItemLine(q.item1, sprinkler, lp, l);
                }
            }
            catch(Exception)
            {
            }
        }

        /// <summary>
        /// Appends the sprinkler to foundItem, storing its projection onto the branch line l.
        /// </summary>
        private void AddExistinItemLine(InsertDataItemLine foundItem, FamilyInstance sprinkler, XYZ lp, Line l)
        {
            InsertDataItemSprinkler ids = new InsertDataItemSprinkler();
            ids.Sprinkler = sprinkler;
            ids.LocationPoint = lp;
            ids.PointProjected = l.GetPointProjected(lp);
            foundItem.ItemsSprinklers.Add(ids);
        }

        /// <summary>
        /// Creates a branch line at pp with the given direction and this sprinkler as its first
        /// member. Its Index equals its position in Items.
        /// </summary>
        private void AddNewItemLine(XYZ pp, Line l, XYZ lp, FamilyInstance sprinkler, XYZ vector)
        {
            InsertDataItemLine lineItem = new InsertDataItemLine();
            lineItem.ItemParent = this;
            lineItem.ItemPoint = pp;
            lineItem.ItemVector = vector;
            lineItem.ItemLine = l;
            lineItem.SprinklerDirection = SprinklerManager.GetSprinklerDirection(sprinkler);
            lineItem.ItemsSprinklers = new List<InsertDataItemSprinkler>();
            InsertDataItemSprinkler ids = new InsertDataItemSprinkler();
            ids.Sprinkler = sprinkler;
            ids.LocationPoint = lp;
            ids.PointProjected = l.GetPointProjected(lp);
            lineItem.ItemsSprinklers.Add(ids);
            lineItem.Index = Items.Count;
            lineItem.GUID = Guid.NewGuid().ToString();
            Items.Add(lineItem);
        }
    }
}
