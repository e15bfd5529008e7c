/*
 * Wraps the segmented bar window and forwards the segment count, per-segment colors and both
 * change events straight to the inner control, whose size at the time the count is set decides the
 * segment layout.
 */
using System;
using System.Drawing;

namespace Fenvato.PopUpWindows.SegmentedBarWindow
{
    public class SegmentedBarWindow
    {
        private readonly SegmentedBarWindowInternal _window;

        public SegmentedBarWindow(int segmentsCount, string title, string label = "Progress...")
        {
            _window = new SegmentedBarWindowInternal(title, false);
            _window.label1.Text = label;
            // This runs before any handler can be attached, so its SegmentsCountChanged is never
            // observed; a count of 0 raises nothing at all.
            SegmentsCount = segmentsCount;
        }

        public void Show() => _window.Visible = true;
        public void Hide() => _window.Visible = false;

        public void Close()
        {
            _window.Hide();
            _window.Dispose();
        }

        /// <summary>
        /// True while disposal runs as well.
        /// </summary>
        public bool IsDisposed => _window.Disposing || _window.IsDisposed;

        public void SetLabel(string label)
        {
            if (IsDisposed) return;
            _window.label1.Text = label;
        }

        public string Tilte
        {
            get => _window.Text;
            set => _window.Text = value;
        }

        /// <summary>
        /// Setting a different count rebuilds all segments and resets every color to the control's
        /// BackColor.
        /// </summary>
        public int SegmentsCount
        {
            get => _window.segmentedControl1.SegmentsCount;
            set => _window.segmentedControl1.SegmentsCount = value;
        }

        /// <summary>
        /// Valid indexes run from 0 to SegmentsCount-1; unlike SetLabel, these members do not check
        /// IsDisposed.
        /// </summary>
        public Color this[int index]
        {
            get => _window.segmentedControl1[index];
            set => _window.segmentedControl1[index] = value;
        }

        public event EventHandler<SegmentColorChangedEventArgs> SegmentedColorChanged
        {
            add => _window.segmentedControl1.SegmentColorChanged += value;
            remove => _window.segmentedControl1.SegmentColorChanged -= value;
        }

        public event EventHandler SegmentsCountChanged
        {
            add => _window.segmentedControl1.SegmentsCountChanged += value;
            remove => _window.segmentedControl1.SegmentsCountChanged -= value;
        }
    }
}
