using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Plumbing;
using MideLix.Revit.Extentions.Common.Serializations.RuleParameters;

namespace MideLix.Revit.SmartSprinklers.SprinklerManager.Serialization
{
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
            var lineData = new LineData { GUID = Guid.NewGuid().ToString() };
            foreach (var range in itemLine.ItemsRanges.Where(r => r.SuperItem == null))
            {
                lineData.AddItemRangeData(range, schema, RuleParameters);
            }

            ItemsLineData.Add(lineData);
        }

        public static SMData GetData(SprinklerManager sprinklerManager, Pipe pipe)
        {
            throw new NotImplementedException("SMData.GetData");
        }

        public RangeData GetRangeByPipe(Pipe pipe)
        {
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
            return ItemsLineData.Where(line => line.ItemsRangeData != null).SelectMany(line => line.ItemsRangeData);
        }

        private static IEnumerable<string> GetElementsUids(RangeData range)
        {
            return new[] { range.Pipes, range.Fittings, range.Caps, range.Sprinklers }
                .Where(list => list != null)
                .SelectMany(list => list)
                .Select(item => item.ElementUid);
        }
    }
}
