using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Plumbing;
using MideLix.ElementUtils;
using MideLix.ElementUtils.ExtensibleStorageUtils;
using MideLix.Revit.Extentions.Common.Serializations.RuleParameters;
using MideLix.Utilities.SerializationUtils;

namespace MideLix.Revit.SmartSprinklers.SprinklerManager.Serialization
{
    /// <summary>
    /// Whole sprinkler record, stored as XML in the AllData field of one holder element. Other
    /// elements reach it through the FirstElementUid in their own ElementData.
    /// </summary>
    public class SMData
    {
        public string GUID;
        public string RuleParameters;
        public List<LineData> ItemsLineData = new List<LineData>();

        public void SetRuleParameters(RuleParameterSetSet ruleParameterSetSet)
        {
            RuleParameters = MideLix.Revit.Extentions.Utilities.Serializer.SerializeXml(ruleParameterSetSet);
        }

        public void AddItemLineData(InsertDataItemLine itemLine, Schema schema)
        {
            // Every call makes a fresh GUID, so adding the same item line twice gives two separate
            // entries.
            var lineData = new LineData { GUID = Guid.NewGuid().ToString() };
            // Only top-level ranges (SuperItem null) are added here. Each takes the current
            // RuleParameters string, so SetRuleParameters must run first.
            foreach (var range in itemLine.ItemsRanges.Where(r => r.SuperItem == null))
            {
                lineData.AddItemRangeData(range, schema, RuleParameters);
            }

            ItemsLineData.Add(lineData);
        }

        public static SMData GetData(SprinklerManager sprinklerManager, Pipe pipe)
        {
            Schema schema = SprinklerManager.GetOrCreateSchema(pipe.Document, false);
            // Null when the pipe has no element data, or when its FirstElementUid names no element
            // in the document.
            ElementData elementData = ElementData.Deserialize(SchemaUtils.GetEntityValueString(schema, pipe, GlobalConstantsSS.ElementData_FieldName));
            Element first = elementData == null ? null : CollectorUtils.GetElement(pipe.Document, elementData.FirstElementUid);
            return first == null ? null : Serializer.DeserializeXml(SchemaUtils.GetEntityValueString(schema, first, GlobalConstantsSS.AllData_FieldName), typeof(SMData), true) as SMData;
        }

        // The record of the range that one of the pipes is recorded in, and that range's data.
        public static SMData GetData(SprinklerManager sprinklerManager, IEnumerable<Pipe> pipes, out RangeData range)
        {
            // Pipes are tried in order. A pipe with no record, or whose record has no range naming
            // it, is passed over.
            foreach (Pipe pipe in pipes)
            {
                SMData data = GetData(sprinklerManager, pipe);
                range = data?.GetRangeByPipe(pipe);
                if (range != null)
                {
                    return data;
                }
            }

            range = null;
            return null;
        }

        // After a job re-laid or split the range: its data names the elements still there and the given new pipes and
        // fittings, these marked as the range's, and the record is written again on the element that holds it.
        public void UpdateRange(Document document, RangeData range, IEnumerable<Element> elements)
        {
            Schema schema = SprinklerManager.GetOrCreateSchema(document, false);
            // Throws if no pipe in the range has a non-empty FirstElementUid. New items are tied
            // to this same holder.
            string firstElementUid = range.Pipes.Select(item => item.FirstElementUid).First(uid => !string.IsNullOrEmpty(uid));
            foreach (List<ElementData> recorded in new[] { range.Pipes, range.Fittings, range.Caps })
            {
                // Records of elements deleted from the document are dropped first, so the
                // rewritten data names only existing elements.
                recorded.RemoveAll(item => CollectorUtils.GetElement(document, item.ElementUid) == null);
            }

            foreach (Element element in elements.Where(item => item.IsValidObject))
            {
                // Anything that is not a Pipe, caps included, is filed under Fittings.
                List<ElementData> list = element is Pipe ? range.Pipes : range.Fittings;
                // Recomputed on each pass, so an element already in any of the three lists is
                // skipped, including one added earlier in this loop.
                if (!GetElementsUids(range).Contains(element.UniqueId))
                {
                    ElementData.AddItem2List(ref list, element, range.GUID, range.ItemLine, schema, firstElementUid);
                }
            }

            // The whole record, all lines and ranges, is serialized again and overwrites the
            // holder's AllData field.
            SchemaUtils.SetSchemaEntity(schema, CollectorUtils.GetElement(document, firstElementUid), GlobalConstantsSS.AllData_FieldName, MideLix.Revit.Extentions.Utilities.Serializer.SerializeXml(this));
        }

        public RangeData GetRangeByPipe(Pipe pipe)
        {
            // Ranges are searched in line order and the first range naming the pipe wins.
            return GetRanges().FirstOrDefault(range => range.Pipes != null && range.Pipes.Any(item => item.ElementUid == pipe.UniqueId));
        }

        public List<string> GetRangeElementsUids(string rangeUid)
        {
            return GetRanges().Where(range => range.GUID == rangeUid).SelectMany(GetElementsUids).ToList();
        }

        public List<string> GetAllElementsUids()
        {
            return GetRanges().SelectMany(GetElementsUids).ToList();
        }

        private IEnumerable<RangeData> GetRanges()
        {
            // Lines whose range list is null are skipped.
            return ItemsLineData.Where(line => line.ItemsRangeData != null).SelectMany(line => line.ItemsRangeData);
        }

        private static IEnumerable<string> GetElementsUids(RangeData range)
        {
            return new[] { range.Pipes, range.Fittings, range.Caps }
                .Where(list => list != null)
                .SelectMany(list => list)
                .Select(item => item.ElementUid);
        }
    }
}
