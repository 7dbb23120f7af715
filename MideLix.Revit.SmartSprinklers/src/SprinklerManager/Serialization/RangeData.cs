/*
 * Serialized form of one range. InitInsertDataItemRange rebuilds a working InsertDataItemRange in
 * a document from it, finding sprinklers and pipes again by unique id.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using MideLix.ElementExtentions;
using MideLix.ElementUtils;
using MideLix.Revit.SmartSprinklers.SprinklerManager.StorageClasses;
using System.Collections.Generic;

namespace MideLix.Revit.SmartSprinklers.SprinklerManager.Serialization
{
    public class RangeData
    {
        public string GUID;
        public XYZgeo RangeVector;
        public LineGeo ItemLine;
        public List<ElementData> Pipes;
        public List<ElementData> Fittings;
        public List<ElementData> Caps;
        public List<ElementData> Sprinklers;
        public SprinklerDirectionEnum SprinklerDirection;


        internal InsertDataItemRange InitInsertDataItemRange(DocumentContainer docH)
        {
            try
            {
                var range = new InsertDataItemRange();
                range.DocH = docH;
                // The parent line is new and carries only the stored sprinkler direction.
                range.ItemParent = new InsertDataItemLine();
                range.ItemParent.SprinklerDirection = SprinklerDirection;
                range.ItemPointData = new List<PointData>();
                range.GUID = GUID;


                range.RangeVector = RangeVector.GetXyz();
                // May be null when the stored points no longer form a valid line.
                range.ItemLine = ItemLine.GetLine(docH.Doc);


                // Elements that are gone or no longer of the expected type are skipped silently.
                // Fittings and caps are not restored.
                foreach (var ed in Sprinklers)
                {
                    var s = CollectorUtils.GetElement(docH.Doc, ed.ElementUid) as FamilyInstance;
                    if (s != null)
                    {
                        range.AddItemSprinkler(s);
                    }
                }

                foreach (var ed in Pipes)
                {
                    var s = CollectorUtils.GetElement(docH.Doc, ed.ElementUid) as Pipe;
                    if (s != null)
                    {
                        // Every restored pipe is added as a main pipe, whatever role it had.
                        range.AddPipeholder(s, InserPipeType.MainPipe);
                    }
                }

                return range;
            }
            catch (System.Exception)
            {
            }
            // Any exception, such as a null list or a missing line, makes the whole range restore
            // as null.
            return null;
        }
    }
}
