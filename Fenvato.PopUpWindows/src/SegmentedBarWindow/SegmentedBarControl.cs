/*
 * Draws a bar split into equal segments, each with its own color, inside a gray border. Setting
 * the segment count rebuilds one brush and rectangle per segment, laid out from the control's size
 * at that moment and colored BackColor; the indexer then recolors single segments and raises
 * events.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Fenvato.PopUpWindows.SegmentedBarWindow
{
    public class SegmentColorChangedEventArgs(int index, Color value) : EventArgs
    {
        public int Index { get; private set; } = index;
        public Color NewColor { get; private set; } = value;
    }

    internal class SegmentedBarControl : Control
    {
        public SegmentedBarControl()
        {
            DoubleBuffered = true;
        }

        private int _segmentCount = 0;
        internal int SegmentsCount
        {
            get => _segmentCount;
            set
            {
                // The same count keeps the existing colors and raises no event.
                if (_segmentCount == value) return;
                _segmentCount = value;
                foreach (var brush in _brushes)
                    brush.Dispose();
                _brushes = new SolidBrush[_segmentCount];
                _rectangles = new Rectangle[_segmentCount];
                // Width 102 and 3 segments give a size of 33.33: x 1, 34 and 67 with widths 33, 33
                // and 34, tiling exactly from 1 to 101. The rectangles are not recomputed if the
                // control is later resized.
                var segSize = (float)(Width - 2) / _segmentCount;
                for (int i = 0; i < _segmentCount; i++) 
                {
                    int x = (int)(i * segSize) + 1;
                    int width = (int)((i + 1) * segSize) + 1 - x;
                    _rectangles[i] = new Rectangle(x, 1, width, Height - 2);
                    _brushes[i] = new SolidBrush(BackColor);
                }
                // Raised after the new brushes exist, so handlers may read and set segment colors.
                SegmentsCountChanged?.Invoke(this, EventArgs.Empty);
            }
        }
        internal event EventHandler SegmentsCountChanged;

        private SolidBrush[] _brushes = [];
        private Rectangle[] _rectangles = [];
        internal Color this[int index]
        {
            get => _brushes[index].Color;
            set
            {
                // The brush is recolored in place; an index outside 0 to SegmentsCount-1 throws
                // from the array access.
                if (_brushes[index].Color == value) return;
                _brushes[index].Color = value;
                SegmentColorChanged?.Invoke(this, new SegmentColorChangedEventArgs(index, value));
                Invalidate(); // Repaint the control
            }
        }
        internal event EventHandler<SegmentColorChangedEventArgs> SegmentColorChanged;

        protected override void OnPaint(PaintEventArgs e)
        {
            for (int i = 0; i < _segmentCount; i++)
            {
                e.Graphics.FillRectangle(_brushes[i], _rectangles[i]);
            }

            var area = new Rectangle(0, 0, Width-1, Height-1);
            e.Graphics.DrawRectangle(Pens.DimGray, area);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                foreach (var brush in _brushes)
                    brush.Dispose();
            base.Dispose(disposing);
        }
    }
}
