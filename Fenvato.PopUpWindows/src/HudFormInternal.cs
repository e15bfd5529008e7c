/*
 * Provides the overlay window itself. Its background colour equals TransparencyKey, so only what
 * Paint handlers draw shows on screen, and the form stays topmost with no border.
 */
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace Fenvato.PopUpWindows
{
    internal sealed class HudFormInternal : Form
    {
        private IContainer components;

        public HudFormInternal(int refreshPeriod)
        {
            InitializeComponent();
            TopMost = true;
            // A positive period starts a background thread that invalidates the form every
            // refreshPeriod milliseconds until it is disposed; zero or less leaves repainting to
            // the caller.
            if (refreshPeriod > 0)
                new Thread(() => { while (!IsDisposed) { Thread.Sleep(refreshPeriod); Invalidate(); } }) { IsBackground = true }.Start();
        }

        protected override CreateParams CreateParams
        {
            get
            {
                var p = base.CreateParams;
                // Adds an extended window style bit here because these parameters are read when
                // the window handle is created.
                p.ExStyle |= 0x20;
                return p;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.AccessibleRole = AccessibleRole.None;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = Color.FromArgb(91, 92, 89);
            this.ClientSize = new Size(800, 450);
            this.DoubleBuffered = true;
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "HudFormInternal";
            this.Text = "HudFormInternal";
            this.TransparencyKey = Color.FromArgb(91, 92, 89);
            this.ResumeLayout(false);
        }
    }
}
