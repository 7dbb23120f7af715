/*
 * Captures one placed range as a RangeData snapshot. Every sprinkler, pipe, fitting and cap of the
 * range gets an ElementData tagged with the range GUID and line, which is written to its own
 * element and collected in a per-category list. The snapshot is then appended to ItemsRangeData,
 * so calling AddItemRangeData once per range gathers all ranges of a line there.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using System.Collections.Generic;

namespace MideLix.Revit.SmartSprinklers.SprinklerManager.Serialization
{
    public class LineData
    {
        public List<RangeData> ItemsRangeData;
        public string GUID;


        internal void AddItemRangeData(InsertDataItemRange range, Schema schema,
            string _ruleParametersString)
        {
            // Created on first use, so a LineData with no ranges keeps a null list.
            if (ItemsRangeData == null) ItemsRangeData = new List<RangeData>();

            RangeData dr = new RangeData();

            dr.GUID = range.GUID;
            dr.RangeVector = new XYZgeo(range.RangeVector);
            dr.SprinklerDirection = range.ItemParent.SprinklerDirection;
            dr.ItemLine = new LineGeo(range.ItemLine);

            dr.Pipes = new List<ElementData>();
            dr.Fittings = new List<ElementData>();
            dr.Caps = new List<ElementData>();
            dr.Sprinklers = new List<ElementData>();

            LineGeo lg = new LineGeo(range.ItemLine);
            // Empty string when the range has no grandparent or no selected pipe, or when the pipe
            // has no id.
            string firstElementUid = range.ItemParent.ItemParent?.SelectedPipe?.UniqueId ?? "";


            if (range.ItemSprinklers != null)
            {
                foreach (var item in range.ItemSprinklers)
                {
                    ElementData.AddItem2List(
                        list: ref dr.Sprinklers,
                        element: item.Sprinkler, GUID: range.GUID, lg: lg, schema: schema, firstElementUid: firstElementUid, AdditionalData: _ruleParametersString);
                }
            }

            // Sprinklers of sub-ranges go into the same Sprinklers list under the parent range
            // GUID, so the snapshot does not record which sub-range they came from.
            if (range.SubItems != null)
            {
                foreach (var subrange in range.SubItems)
                {
                    foreach (var item in subrange.ItemSprinklers)
                    {
                        ElementData.AddItem2List(
                            list: ref dr.Sprinklers,
                            element: item.Sprinkler,
                            GUID: range.GUID, lg: lg, schema: schema, firstElementUid: firstElementUid, AdditionalData: _ruleParametersString);
                    }
                }
            }

            // Only sprinklers carry the rule parameters string; pipes, fittings and caps are
            // stored without additional data.
            range.ItemsPipeholders?.ForEach(item => ElementData.AddItem2List(ref dr.Pipes, item.ItemPipe, range.GUID, lg, schema, firstElementUid));
            range.ItemsFittings?.ForEach(item => ElementData.AddItem2List(ref dr.Fittings, item, range.GUID, lg, schema, firstElementUid));
            range.ItemsCaps?.ForEach(item => ElementData.AddItem2List(ref dr.Caps, item, range.GUID, lg, schema, firstElementUid));
            ItemsRangeData.Add(dr);
        }
    }
}
