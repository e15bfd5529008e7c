/*
 * Wraps a borderless, always-on-top overlay form and exposes only sizing, visibility, repainting,
 * closing and its Paint event, so callers draw on it through Paint handlers. Each constructor
 * creates and shows the form at once, and refreshPeriod is passed through to drive periodic
 * repaints. Close hides and then disposes the form.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Fenvato.PopUpWindows
{
    public class HudForm
    {

        private readonly HudFormInternal _form;


        public HudForm(Point location, Size size, int refreshPeriod)
        {
            _form = new HudFormInternal(refreshPeriod) { StartPosition = FormStartPosition.Manual, Location = location, Size = size };
            _form.Show();
        }

        public HudForm(int left, int top, int width, int height, int refreshPeriod) : this(new Point(left, top), new Size(width, height), refreshPeriod)
        {
        }

        /// <summary>
        /// Shows the form first so Screen.FromControl can resolve its screen, then fills that
        /// screen minus margin on each side: a 1920x1080 screen with margin 10 gives a 1900x1060
        /// overlay at (10,10).
        /// </summary>
        public HudForm(int margin, int refreshPeriod)
        {
            _form = new HudFormInternal(refreshPeriod);
            _form.Show();
            var screen = Screen.FromControl(_form);
            _form.Location = new Point(margin, margin);
            _form.Size = new Size(screen.Bounds.Width - margin * 2, screen.Bounds.Height - margin * 2);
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
        /// Also true while disposal is still in progress, not only after it finishes.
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
