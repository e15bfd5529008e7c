/*
 * Creates a borderless overlay window and shows it immediately from every constructor, then lets
 * callers move, resize, hide, close and repaint it. Drawing is done by handlers attached to the
 * Paint event, which forwards straight to the inner form; a positive refresh period makes that
 * form repaint itself periodically.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Fenvato.PopUpWindows.OverlayForm
{
    public class OverlayForm
    {
        private readonly OverlayFormInternal _form;

        public OverlayForm(Point location, Size size, int refreshPeriod)
        {
            _form = new OverlayFormInternal(refreshPeriod)
            {
                StartPosition = FormStartPosition.Manual,
                Location = location,
                Size = size,
            };
            _form.Show();
        }

        public OverlayForm(int left, int top, int width, int height, int refreshPeriod) 
            : this(new Point(left, top), new Size(width, height), refreshPeriod) { }

        public OverlayForm(int margin, int refreshPeriod)
        {
            _form = new OverlayFormInternal(refreshPeriod);
            // The form is shown before measuring so the screen is looked up from where the form
            // appears; a 1920x1080 screen with margin 10 gives a 1900x1060 form at (10, 10).
            _form.Show();
            // Fit the form into the entire display
            Rectangle bounds = Screen.FromControl(_form).Bounds;
            _form.Location = new Point(margin, margin);
            _form.Size = new Size(bounds.Width - margin * 2, bounds.Height - margin * 2);
        }

        public void Invalidate() => _form.Invalidate();
        public void Show() => _form.Show();
        public void Hide() => _form.Hide();
        public int Width
        {
            get => _form.Width;
            set => _form.Width = value;
        }

        public int Height
        {
            get => _form.Height;
            set => _form.Height = value;
        }

        public void Close() 
        {
            _form.Hide();
            _form.Dispose();
        }

        /// <summary>
        /// Also true while disposal is in progress.
        /// </summary>
        public bool IsDisposed => _form.Disposing || _form.IsDisposed;

        public event PaintEventHandler Paint
        {
            add => _form.Paint += value;
            remove => _form.Paint -= value;
        }

        public Form UnderlineForm => _form;
    }
}
