using System.Drawing;
using System.Windows.Forms;

namespace Fenvato.PopUpWindows.SegmentedBarWindow
{
    /// <summary>
    /// Window with a label and a bar of coloured segments; it shows itself when created.
    /// </summary>
    internal sealed class SegmentedBarWindowInternal : Form
    {
        internal Label label1;
        internal SegmentedBarControl segmentedControl1;

        /// <param name="title">Window title</param>
        /// <param name="closable">Whether the user may close the window</param>
        internal SegmentedBarWindowInternal(string title, bool closable)
        {
            InitializeComponent();
            Text = title;
            ControlBox = closable;
            Show();
        }

        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.segmentedControl1 = new SegmentedBarControl();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Text = "Progress...";
            // 
            // segmentedControl1
            // 
            this.segmentedControl1.BackColor = Color.White;
            this.segmentedControl1.Location = new Point(12, 32);
            this.segmentedControl1.Name = "segmentedControl1";
            this.segmentedControl1.Size = new Size(460, 24);
            // 
            // SegmentedBarWindowInternal
            // 
            this.ClientSize = new Size(484, 68);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.segmentedControl1);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SegmentedBarWindowInternal";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
