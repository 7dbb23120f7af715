using Autodesk.Revit.DB;

namespace MideLix.ElementUtils
{
    public static class SharedParameterUtils
    {
        public static void GetDefinitionBindingData(Document document, string parameterName, out Binding binding, out Definition definition)
        {
            binding = null;
            definition = null;
            DefinitionBindingMapIterator iterator = document.ParameterBindings.ForwardIterator();
            while (iterator.MoveNext())
            {
                if (iterator.Key.Name == parameterName)
                {
                    definition = iterator.Key;
                    binding = (Binding)iterator.Current;
                    return;
                }
            }
        }
    }
}
