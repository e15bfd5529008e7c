using System.Drawing;
using System.Windows.Forms;

namespace Fenvato.PopUpWindows.ProgressWindow
{
    /// <summary>
    /// Window with a label and a progress bar; it shows itself when created.
    /// </summary>
    internal sealed class ProgressWindowInternal : Form
    {
        internal Label label1;
        internal ProgressBarControl progressBarControl1;

        /// <param name="title">Window title</param>
        /// <param name="closable">Whether the user may close the window (its owner then sees IsDisposed)</param>
        internal ProgressWindowInternal(string title, bool closable)
        {
            InitializeComponent();
            Text = title;
            // With ControlBox false the window has no close button, so the user cannot close it.
            ControlBox = closable;
            // Shows itself non-modally as soon as it is constructed.
            Show();
        }

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.progressBarControl1 = new ProgressBarControl();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Text = "Progress...";
            // 
            // progressBarControl1
            // 
            this.progressBarControl1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.progressBarControl1.BackColor = Color.White;
            this.progressBarControl1.ForeColor = Color.CornflowerBlue;
            this.progressBarControl1.Location = new Point(12, 32);
            this.progressBarControl1.Name = "progressBarControl1";
            this.progressBarControl1.Size = new Size(360, 24);
            // 
            // ProgressWindowInternal
            // 
            this.ClientSize = new Size(384, 68);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.progressBarControl1);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ProgressWindowInternal";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
