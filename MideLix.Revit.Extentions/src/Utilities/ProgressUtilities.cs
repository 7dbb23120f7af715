using System;
using MideLix.ProgressBar;

namespace MideLix.Revit.Extentions.Utilities
{
    public static class ProgressUtilities
    {
        public static bool WasTerminatedByUser => Progress.WasTerminatedByUser;

        public static void Show(string status)
        {
            Progress.Show(status);
        }

        public static void ShowByCode(string statusKey)
        {
            // The key is translated before display, whereas Show takes its text as given.
            Show(TranslationUtilities.GetMessageText(statusKey));
        }

        public static void SetStatus(string status)
        {
            Progress.SetStatus(status);
        }

        public static void SetComment(string comment)
        {
            Progress.SetComment(comment);
        }

        public static void SetProgressMargue(bool marquee, bool refresh)
        {
            // Only switches marquee on: false does nothing, and refresh is not read.
            if (marquee)
            {
                Progress.ProgressMargue();
            }
        }

        public static void ShowCancelButton()
        {
            Progress.ShowCancelButton();
        }

        public static void HideCancelButton()
        {
            Progress.HideCancelButton();
        }

        public static void Hide()
        {
            Progress.Hide();
        }
    }
}
