using Autodesk.Revit.DB;

namespace MideLix.Revit.Extentions.Utilities
{
    public static class FailureHandlingUtilities
    {
        public static void SetFailureHandling(ref Transaction transaction, IFailuresPreprocessor preprocessor)
        {
            // Changed options take effect only once they are set back on the transaction.
            FailureHandlingOptions options = transaction.GetFailureHandlingOptions();
            options.SetFailuresPreprocessor(preprocessor);
            transaction.SetFailureHandlingOptions(options);
        }
    }
}
