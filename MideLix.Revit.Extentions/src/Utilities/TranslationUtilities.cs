using Ac.Mui;

namespace MideLix.Revit.Extentions.Utilities
{
    public static class TranslationUtilities
    {
        /// <summary>
        /// GetText passes a default text along with the key; GetMessageText passes only the key.
        /// </summary>
        public static string GetText(string key, string defaultText)
        {
            return Localization.GetString(key, defaultText);
        }

        public static string GetMessageText(string key)
        {
            return Localization.GetString(key);
        }
    }
}
