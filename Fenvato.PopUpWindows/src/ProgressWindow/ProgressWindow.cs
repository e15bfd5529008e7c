/*
 * Wraps a progress window, clamping Value into 0 to 1 before passing it to the bar and raising
 * ProgressChanged; after Close disposes the window, Value and SetLabel silently do nothing.
 */
using System;

namespace Fenvato.PopUpWindows.ProgressWindow
{
    public class ProgressWindow
    {
        private readonly ProgressWindowInternal _window;

        public ProgressWindow(string title, string label = "Progress...")
        {
            _window = new ProgressWindowInternal(title, true);
            _window.label1.Text = label;
        }

        public event EventHandler<float> ProgressChanged;

        public float Value
        {
            get => _value;
            set
            {
                if (IsDisposed) return;
                // -0.5 stores 0 and 1.3 stores 1; the event fires even if the value did not
                // change.
                if (value < 0) _value = 0;
                else if (value > 1) _value = 1;
                else _value = value;
                _window.progressBarControl1.Value = _value;
                ProgressChanged?.Invoke(this, _value);
            }
        }
        private float _value;

        public void Show() => _window.Visible = true;
        public void Hide() => _window.Visible = false;

        public void Close() 
        {
            _window.Hide();
            _window.Dispose();
        }

        /// <summary>
        /// True during disposal too, so updates made then are dropped.
        /// </summary>
        public bool IsDisposed => _window.Disposing || _window.IsDisposed;

        public void SetLabel(string label)
        {
            if (IsDisposed) return;
            _window.label1.Text = label;
        }

        /// <summary>
        /// Unlike Value, this is not guarded by IsDisposed.
        /// </summary>
        public string Tilte
        {
            get => _window.Text;
            set => _window.Text = value;
        }
    }
}
