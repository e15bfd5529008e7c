/*
 * Draws a horizontal bar filled from the left in proportion to Value, which is expected between 0
 * and 1, over a background with a black border; the brushes track ForeColor and BackColor.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Fenvato.PopUpWindows.ProgressWindow
{
    public class ProgressBarControl : Control
    {
        private float _value = 0;
        public float Value
        {
            get => _value;
            set
            {
                // Unchanged values skip the repaint.
                if (_value == value) return;
                _value = value;
                Invalidate(); // Repaint the control
            }
        }

        public ProgressBarControl()
        {
            DoubleBuffered = true;

            ForegroundBrush = new SolidBrush(ForeColor);
            BackgroundBrush = new SolidBrush(BackColor);

            // Old brushes are disposed before they are replaced, so color changes do not leak GDI
            // handles.
            ForeColorChanged += (_, _) => { ForegroundBrush.Dispose(); ForegroundBrush = new SolidBrush(ForeColor); };
            BackColorChanged += (_, _) => { BackgroundBrush.Dispose(); BackgroundBrush = new SolidBrush(BackColor); };
        }

        private Brush ForegroundBrush;
        private Brush BackgroundBrush;
        protected override void OnPaint(PaintEventArgs e)
        {
            // Width 200 and Value 0.25 give a 50-pixel fill starting at x 1 and a 149-pixel
            // background starting at x 50.
            int width = (int)(Width * Value);
            var foreground = new Rectangle(1, 1, width, Height - 2);
            var background = new Rectangle(width, 1, Width - width - 1, Height - 2);
            // One pixel smaller because DrawRectangle outlines width plus one pixels.
            var area = new Rectangle(0, 0, Width-1, Height-1);

            e.Graphics.FillRectangle(ForegroundBrush, foreground);
            e.Graphics.FillRectangle(BackgroundBrush, background);
            e.Graphics.DrawRectangle(Pens.Black, area);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ForegroundBrush.Dispose();
                BackgroundBrush.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
