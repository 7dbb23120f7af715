/*
 * Holds the data for one line of sprinkler placement: the line is split into ranges, and each
 * range has its own pipe holders. InsertDataItemLine owns its ranges and numbers them. It can find
 * the range under a point, build one line spanning every range, and hand its single plain range to
 * the parent line of a super item. It also drops a pipe from its ranges before calling
 * DeleteElement on it. InsertDataPipeHoldersData tracks registered and already-seen pipes by Revit
 * UniqueId, so no pipe is registered twice. It also collects converted elements and UIDs queued
 * for deletion.
 */
namespace MideLix.Revit.SmartSprinklers.SprinklerManager
{
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Plumbing;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using MideLix.Geometry;
    using StorageClasses;
    using MideLix.ElementUtils;
    using Parameter = Autodesk.Revit.DB.Parameter;

    public class InsertDataItemLine
    {
        public List<InsertDataItemRange> ItemsRanges;
        public Line ItemLine;
        public XYZ ItemPoint;
        public XYZ ItemVector;
        /// <summary>
        /// Both lists start empty; SubContoures4Pipes stays null unless another line's
        /// CorrectSubContoures4Pipes assigns it.
        /// </summary>
        public InsertDataItemLine()
        {
            if (ItemsSprinklers == null)
            {
                ItemsSprinklers = [];
            }
            if (ItemsRanges == null)
            {
                ItemsRanges = [];
            }
        }
        public SprinklerDirectionEnum SprinklerDirection;
        public List<InsertDataItemSprinkler> ItemsSprinklers;
        public List<InsertDataItemRange> SubContoures4Pipes;


        /// <summary>
        /// Index is the count before adding, so ranges are numbered 0, 1, 2 in insertion order, and
        /// each gets a fresh GUID string.
        /// </summary>
        public InsertDataItemRange AddRange()
        {
            InsertDataItemRange range = new()
            {
                Index = ItemsRanges.Count(),
                GUID = Guid.NewGuid().ToString()
            };
            ItemsRanges.Add(range);
            return range;
        }

        /// <summary>
        /// True as soon as at least one range points to a SuperItem.
        /// </summary>
        public bool HaveSuperItem()
        {
            if (ItemsRanges.Where(conture => conture.SuperItem != null).Count() > 0)
                return true;
            return false;
        }

        /// <summary>
        /// Returns the super range only when exactly one exists; none, or two or more, give null.
        /// </summary>
        public InsertDataItemRange GetSuperItem()
        {
            try
            {
                IEnumerable<InsertDataItemRange> superItems = ItemsRanges.Where(conture => conture.SuperItem != null);
                if (superItems.Count() == 1)
                {
                    return superItems.FirstOrDefault();
                }
                return null;
            }
            catch (Exception) { }
            return null;
        }

        public int Index;
        public string GUID;
        public InsertDataPipeHoldersData InsertPipeHolders;
        public InsertData ItemParent;
        /// <summary>
        /// The start is endpoint 0 of the first range, and the end is whichever endpoint of any
        /// range lies farthest from that start, so range order does not matter. Example: start
        /// (0,0,0) with ranges ending at (5,0,0) and (12,0,0) gives a line from 0 to 12. An empty
        /// ItemsRanges throws on index 0, which is caught and returns null.
        /// </summary>
        public Line GetContouresLine(Document document)
        {
            try
            {
                XYZ firstPoint = CurveUtils.GetEndPoint(ItemsRanges[0].ItemLine, 0);

                XYZ lastPoint = (from item in ItemsRanges
                                     .Select(item => new { pItem0 = CurveUtils.GetEndPoint(item.ItemLine, 0), pItem1 = CurveUtils.GetEndPoint(item.ItemLine, 1) })
                                     .Select(t => new { t.pItem0, t.pItem1, dist0 = firstPoint.DistanceTo(t.pItem0), dist1 = firstPoint.DistanceTo(t.pItem1) })
                                     .Select(t => new { dist = t.dist0 > t.dist1 ? t.dist0 : t.dist1, point = t.dist0 > t.dist1 ? t.pItem0 : t.pItem1 })
                                 orderby item.dist descending
                                 select item.point).FirstOrDefault();
                return LineUtils.NewLineBound(firstPoint, lastPoint);
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// A range matches when GetPointProjected of p on its line lies within 0.001 of p. The
        /// range is returned only if exactly one matches, so a point shared by two ranges at their
        /// junction gives null.
        /// </summary>
        public InsertDataItemRange GetContoureOnPoint(XYZ p)
        {
            try
            {
                var c = from item in ItemsRanges
                        .Select(item => new { item, pp = item.ItemLine.GetPointProjected(p) })
                        .Select(b => new { b, dist = p.DistanceTo(b.pp) })
                        .Where(b => b.dist < 0.001)
                        .Select(b => new { dist = b.dist, item = b.b.item })
                        select item;

                if (c.Count() == 1)
                {
                    return c.FirstOrDefault().item;
                }
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// Splits the ranges into those without a SuperItem and notes the parent line of the last
        /// one that has it. Example: ranges [A with SuperItem S, B] set
        /// S.ItemParent.SubContoures4Pipes to [B]. With two plain ranges, or more than one super
        /// range, nothing changes.
        /// </summary>
        public void CorrectSubContoures4Pipes()
        {
            List<InsertDataItemRange> subRanges = [];
            InsertDataItemLine superRange = null;
            foreach (var item in ItemsRanges)
            {
                if (item.SuperItem == null)
                {
                    subRanges.Add(item);
                }
                else
                {
                    superRange = item.SuperItem.ItemParent;
                }
            }
            if (GetSuperItem() != null)
                if (superRange != null)
                    if (subRanges.Count == 1)
                    {
                        superRange.SubContoures4Pipes = subRanges;
                    }
        }

        /// <summary>
        /// Flattens every range's pipe holders into their pipes. If any range's holder list is
        /// null, the exception is caught and null is returned instead of a partial list.
        /// </summary>
        public List<Pipe> GetAllPipes()
        {
            try
            {
                return ItemsRanges
                    .SelectMany(itemsContoures => itemsContoures.ItemsPipeholders, (itemsContoures, pipe) => pipe.ItemPipe).ToList();
            }
            catch (Exception) { }
            return null;
        }

        /// <summary>
        /// The holder is detached from its range first, so no range keeps a reference to the
        /// deleted pipe.
        /// </summary>
        public void DeleletePipe(Pipe pipe)
        {
            RemoveInsertPipeHolder(pipe);
            pipe.DeleteElement();
        }

        /// <summary>
        /// Matches by UniqueId and returns right after Remove, so the modified list is never
        /// enumerated again. Only the first matching holder is removed; null means no range held
        /// the pipe.
        /// </summary>
        public InsertDataItemRange RemoveInsertPipeHolder(Pipe pipe)
        {
            var uid = pipe.UniqueId;

            foreach (InsertDataItemRange conture in ItemsRanges)
            {
                if (conture.ItemsPipeholders != null)
                {
                    foreach (StorageClasses.InsertDataItemPipe pipeHolder in conture.ItemsPipeholders)
                    {
                        if (pipeHolder.ItemPipe.UniqueId == uid)
                        {
                            conture.ItemsPipeholders.Remove(pipeHolder);
                            return conture;
                        }
                    }
                }
            }
            return null;
        }
    }

    public class InsertDataItemPipeData
    {
        public InsertDataItemPipeData()
        {

        }

        public int Index;
        public double Diameter;
        public XYZ Point1;
        public XYZ Point2;
    }

    public class InsertDataPipeHoldersData
    {

        public InsertDataPipeHoldersData()
        {
            NewPipeHolders = [];
            OldPipeHolders = [];
            ConvertedElements = [];
        }

        /// <summary>
        /// pipeNew goes into both lists and pipe1 only into OldPipeHolders, so a later call naming
        /// either pipe is rejected.
        /// </summary>
        public bool AddPipeHolder(Pipe pipeNew, Pipe pipe1)
        {
            if (!ContainsPipeHolder(OldPipeHolders, pipeNew) && !ContainsPipeHolder(OldPipeHolders, pipe1))
            {
                NewPipeHolders.Add(pipeNew);
                OldPipeHolders.Add(pipeNew);
                OldPipeHolders.Add(pipe1);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Compares the pipe's UniqueId with GetElementUniqueId of each stored pipe, not by
        /// reference.
        /// </summary>
        private bool ContainsPipeHolder(List<Pipe> OldPipeHolders, Pipe pipe)
        {
            if (OldPipeHolders.Where(item => pipe.UniqueId == item.GetElementUniqueId()).Count() > 0)
            {
                return true;
            }
            return false;
        }

        public bool AddPipeHolder(Pipe pipe)
        {
            if (!ContainsPipeHolder(OldPipeHolders, pipe))
            {
                NewPipeHolders.Add(pipe);
                OldPipeHolders.Add(pipe);
                return true;
            }
            return false;
        }


        /// <summary>
        /// NewPipeHolders lists the pipes registered as holders; OldPipeHolders holds every pipe
        /// seen so far and is the list used for duplicate checks.
        /// </summary>
        public List<Pipe> NewPipeHolders;
        public List<Pipe> OldPipeHolders;

        public List<Element> ConvertedElements;

        /// <summary>
        /// Every element is recorded, but only a Pipe gets its start level parameter set to
        /// levelId, and only when that parameter exists.
        /// </summary>
        public void AddConverted(Element element, ElementId levelId)
        {
            ConvertedElements.Add(element);
            if (element is Pipe)
            {
                Parameter pLevel = element.GetParameter(BuiltInParameter.RBS_START_LEVEL_PARAM);
                if (pLevel != null)
                    pLevel.Set(levelId);
            }
        }

        /// <summary>
        /// Only pipe and pipe1 are checked for duplicates; newPipe enters both lists, while the
        /// other two go only into OldPipeHolders.
        /// </summary>
        public bool AddPipeHolder(Pipe pipe, Pipe pipe1, Pipe newPipe)
        {
            if (!ContainsPipeHolder(OldPipeHolders, pipe) && !ContainsPipeHolder(OldPipeHolders, pipe1))
            {
                NewPipeHolders.Add(newPipe);
                OldPipeHolders.Add(newPipe);
                OldPipeHolders.Add(pipe);
                OldPipeHolders.Add(pipe1);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Each loop breaks right after Remove, because enumerating on after the list changes would
        /// throw. It returns true even when no match is found; false means an exception was caught.
        /// </summary>
        public bool RemovePipeHolder(Pipe pipe)
        {
            try
            {
                foreach (Pipe pipeNew in NewPipeHolders)
                {
                    if (pipe.UniqueId == pipeNew.GetElementUniqueId())
                    {
                        NewPipeHolders.Remove(pipeNew);
                        break;
                    }
                }
                foreach (Pipe pipeNew in OldPipeHolders)
                {
                    if (pipe.UniqueId == pipeNew.GetElementUniqueId())
                    {
                        OldPipeHolders.Remove(pipeNew);
                        break;
                    }
                }
                return true;
            }
            catch (Exception) { }
            return false;
        }

        public List<string> Pipeholders2DeleteUids;

        /// <summary>
        /// The list is created on the first call; the same UID can be added more than once.
        /// </summary>
        public void AddPipeholders2DeleteUid(string uid)
        {
            Pipeholders2DeleteUids ??= [];
            Pipeholders2DeleteUids.Add(uid);
        }
    }
}
