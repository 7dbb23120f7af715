using System;
using System.Drawing;
using System.Windows.Forms;

namespace MideLix.ProgressBar.ProgressFormLight
{
    public class ProgressForm : Form
    {
        private readonly Label _statusLabel;
        private readonly Label _commentLabel;
        private readonly System.Windows.Forms.ProgressBar _progressBar;
        private readonly Button _cancelButton;

        public ProgressForm()
        {
            Text = "MideLix";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            // There is no close box. Cancel does not close the window; it only raises
            // CancelClicked.
            ControlBox = false;
            ShowInTaskbar = false;
            TopMost = true;
            ClientSize = new Size(400, 110);

            _statusLabel = new Label { Location = new Point(10, 8), Size = new Size(380, 18) };
            _progressBar = new System.Windows.Forms.ProgressBar { Location = new Point(10, 30), Size = new Size(380, 20) };
            _commentLabel = new Label { Location = new Point(10, 55), Size = new Size(380, 18) };
            _cancelButton = new Button { Text = "Cancel", Location = new Point(315, 78), Visible = false };
            _cancelButton.Click += (sender, e) => CancelClicked?.Invoke(this, EventArgs.Empty);

            Controls.Add(_statusLabel);
            Controls.Add(_progressBar);
            Controls.Add(_commentLabel);
            Controls.Add(_cancelButton);
        }

        public event EventHandler CancelClicked;

        public string Status
        {
            get => _statusLabel.Text;
            set => _statusLabel.Text = value;
        }

        public string Comment
        {
            get => _commentLabel.Text;
            set => _commentLabel.Text = value;
        }

        public bool CancelButtonVisible
        {
            get => _cancelButton.Visible;
            set => _cancelButton.Visible = value;
        }

        public void Init(int maximum)
        {
            // Init also switches the bar back from marquee to continuous.
            _progressBar.Style = ProgressBarStyle.Continuous;
            _progressBar.Minimum = 0;
            // The maximum is at least 1, so an empty job stays valid; Init(0) gives a bar of one
            // step.
            _progressBar.Maximum = Math.Max(maximum, 1);
            _progressBar.Value = 0;
        }

        public void Next()
        {
            // Steps are ignored in marquee style and past the maximum, so extra Next calls never
            // push Value out of range.
            if (_progressBar.Style != ProgressBarStyle.Marquee && _progressBar.Value < _progressBar.Maximum)
            {
                _progressBar.Value++;
            }
        }

        public void SetMarquee()
        {
            _progressBar.Style = ProgressBarStyle.Marquee;
        }
    }
}
