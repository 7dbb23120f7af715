using Autodesk.Revit.DB;

namespace MideLix.ElementUtils
{
    public static class ParameterUtilsAc
    {
        public static Parameter GetParameter(this Element element, BuiltInParameter builtInParameter)
        {
            return element.get_Parameter(builtInParameter);
        }

        // A Yes/No parameter's value, false when the element has none.
        public static bool GetParameterValueAsBooleanNotNullable(this Element element, string parameterName)
        {
            Parameter parameter = element.LookupParameter(parameterName);
            return parameter != null && parameter.HasValue && parameter.AsInteger() != 0;
        }

        public static double GetParameterValueAsDoubleNotNullable(this Element element, BuiltInParameter builtInParameter)
        {
            return element.get_Parameter(builtInParameter)?.AsDouble() ?? 0.0;
        }

        public static int GetParameterValueAsInteger(this Element element, BuiltInParameter builtInParameter, int defaultValue)
        {
            Parameter parameter = element.get_Parameter(builtInParameter);
            return parameter != null && parameter.HasValue ? parameter.AsInteger() : defaultValue;
        }

        public static ElementId GetParameterValueAsElementId(this Element element, BuiltInParameter builtInParameter)
        {
            return element.get_Parameter(builtInParameter)?.AsElementId() ?? ElementId.InvalidElementId;
        }

        public static Element GetParameterValueAsElement(this Element element, BuiltInParameter builtInParameter)
        {
            return element.Document.GetElement(element.GetParameterValueAsElementId(builtInParameter));
        }

        public static void SetParameterValue(this Element element, BuiltInParameter builtInParameter, double value)
        {
            element.get_Parameter(builtInParameter)?.Set(value);
        }

        public static void SetParameterValue(this Element element, BuiltInParameter builtInParameter, ElementId value)
        {
            element.get_Parameter(builtInParameter)?.Set(value);
        }

        public static void SetParameterValue(this Element element, string parameterName, bool value)
        {
            element.LookupParameter(parameterName)?.Set(value ? 1 : 0);
        }
    }
}
