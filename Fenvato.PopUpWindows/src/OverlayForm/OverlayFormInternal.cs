/*
 * A borderless, double-buffered tool window whose background color matches its transparency key,
 * so only what paint handlers draw shows. It refuses to minimize or be hidden by intercepting
 * window messages, and an optional background thread invalidates it on a fixed period until it is
 * disposed.
 */
using System.Threading;
using System.Windows.Forms;

namespace Fenvato.PopUpWindows
{
    internal sealed class OverlayFormInternal : Form
    {
        private const int WS_EX_TOOLWINDOW = 0x80;
        private const int WS_EX_TRANSPARENT = 0x20;
        private const int GWL_STYLE = -16;
        private const int WM_SHOWWINDOW = 0x0018;

        // https://learn.microsoft.com/en-us/dotnet/api/system.windows.forms.control.createparams
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                // turns on WS_EX_TOOLWINDOW and WS_EX_TRANSPARENT style bits
                cp.ExStyle |= WS_EX_TOOLWINDOW | WS_EX_TRANSPARENT;
                return cp;
            }
        }

        public OverlayFormInternal(int refreshPeriod)
        {
            InitializeComponent();

            // Create a new thread for the loop
            if (refreshPeriod > 0)
            {
                Thread thread = new(new ThreadStart(() =>
                {
                    while (!this.IsDisposed)
                    {
                        Thread.Sleep(refreshPeriod);
                        this.Invalidate(); // repaint
                    }
                }))
                { IsBackground = true};
                thread.Start();
            }
        }

        protected override void WndProc(ref Message m)
        {
            // Access the Mouse selected system menu command.
            //https://msdn.microsoft.com/en-us/library/windows/desktop/ms646360(v=vs.85).aspx
            if (m.Msg == 0x0112 && (m.WParam.ToInt32() & 0xFFF0) == 0xF020)
            {
                return; // skip minimizing
            }

            // Make sure that the form is visible
            if (m.Msg == WM_SHOWWINDOW && m.WParam.ToInt32() == 0)
            {
                this.Visible = true;
                return;
            }

            base.WndProc(ref m);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components = null;

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // OverlayFormInternal
            // 
            this.AccessibleRole = System.Windows.Forms.AccessibleRole.None;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(91)))), ((int)(((byte)(92)))), ((int)(((byte)(89)))));
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "HudFormInternal";
            this.Text = "HudFormInternal";
            this.TransparencyKey = System.Drawing.Color.FromArgb(((int)(((byte)(91)))), ((int)(((byte)(92)))), ((int)(((byte)(89)))));
            this.ResumeLayout(false);

        }
    }
}
