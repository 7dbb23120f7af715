namespace MideLix.Revit.Extentions.Common.Serializations.RuleParameters
{
    public class RuleParameterKeyValue
    {
        public string Key { get; set; }

        public string Caption { get; set; }

        public override string ToString() => Caption;
    }
}
