using System.Windows.Forms;
using MideLix.ProgressBar.ProgressFormLight;

namespace MideLix.ProgressBar
{
    // The modeless progress window of a running job; every member works with no window open.
    public static class Progress
    {
        private static ProgressForm _form;
        /// <summary>
        /// Kept apart from the form, so a choice made while no window is open applies to the next
        /// one.
        /// </summary>
        private static bool _cancelButtonVisible;

        public static bool WasTerminatedByUser { get; private set; }

        public static void Show(string caption)
        {
            ProgressForm form = GetForm();
            form.Text = caption;
            form.Status = caption;
            Refresh();
        }

        public static void Hide()
        {
            if (_form == null)
            {
                return;
            }

            _form.Close();
            _form.Dispose();
            // WasTerminatedByUser keeps its value after Hide, until the next window opens.
            _form = null;
        }

        public static void ShowCancelButton()
        {
            SetCancelButtonVisible(true);
        }

        public static void HideCancelButton()
        {
            SetCancelButtonVisible(false);
        }

        public static void ProgressInit(int count)
        {
            GetForm().Init(count);
            Refresh();
        }

        public static void ProgressNext()
        {
            GetForm().Next();
            Refresh();
        }

        public static void ProgressMargue()
        {
            GetForm().SetMarquee();
            Refresh();
        }

        public static void SetStatus(string status)
        {
            GetForm().Status = status;
            Refresh();
        }

        public static void SetComment(string comment)
        {
            GetForm().Comment = comment;
            Refresh();
        }

        private static void SetCancelButtonVisible(bool visible)
        {
            _cancelButtonVisible = visible;
            if (_form != null)
            {
                _form.CancelButtonVisible = visible;
                Refresh();
            }
        }

        private static ProgressForm GetForm()
        {
            // A form closed or disposed some other way is replaced rather than reused.
            if (_form == null || _form.IsDisposed)
            {
                // The cancel flag resets only when a window opens, so each window starts a new
                // job.
                WasTerminatedByUser = false;
                _form = new ProgressForm { CancelButtonVisible = _cancelButtonVisible };
                _form.CancelClicked += (sender, e) => WasTerminatedByUser = true;
                _form.Show();
            }

            return _form;
        }

        private static void Refresh()
        {
            _form?.Refresh();
            // DoEvents lets the window paint and handle a Cancel click while the caller's loop
            // holds the same thread.
            Application.DoEvents();
        }
    }
}
