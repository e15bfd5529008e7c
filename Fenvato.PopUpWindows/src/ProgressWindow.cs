/*
 * Drives a progress window by widening panel2 in proportion to Percent and raising ProgressChanged
 * on every set. Percent sets and SetLabel calls made after Close or disposal are ignored.
 */
using System;

namespace Fenvato.PopUpWindows
{
    public class ProgressWindow
    {
        private readonly ProgressWindowInternal _window;
        private float _percent;

        public float Percent
        {
            get => _percent;
            set
            {
                if (IsDisposed)
                    return;
                // Clamps into 0..1, so 1.5 is stored as 1 and -0.2 as 0. The clamped value is what
                // ProgressChanged receives.
                if (value < 0)
                    _percent = 0;
                else if (value > 1)
                    _percent = 1;
                else
                    _percent = value;
                // panel2 gets that fraction of panel1's width minus 2: with panel1 302 wide and
                // Percent 0.5, panel2 becomes 150 wide.
                _window.panel2.Width = (int)(_percent * (_window.panel1.Width - 2));
                ProgressChanged?.Invoke(this, _percent);
            }
        }

        public ProgressWindow(string title, string label = "Progress...")
        {
            _window = new ProgressWindowInternal(title, true);
            _window.label1.Text = label;
        }

        public void Show() => _window.Visible = true;
        public void Hide() => _window.Visible = false;

        public void Close()
        {
            _window.Hide();
            _window.Dispose();
        }

        public bool IsDisposed => _window.Disposing || _window.IsDisposed;
        public event EventHandler<float> ProgressChanged;

        public void SetLabel(string label)
        {
            if (IsDisposed)
                return;
            _window.label1.Text = label;
        }

        public string Tilte
        {
            get => _window.Text;
            set => _window.Text = value;
        }
    }
}
