using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace FuelConfigurator.Controls
{
    /// <summary>
    /// An information block of the settings page: a check box (the data is polled while it is checked)
    /// and the multi-line text beside it.
    /// </summary>
    public class CheckLabelBlock : UserControl
    {
        private readonly CheckBox checkBox;
        private readonly Label label;

        public CheckLabelBlock()
        {
            label = new Label
            {
                Dock = DockStyle.Fill,
                AutoSize = false,
                TextAlign = ContentAlignment.TopLeft,
                Padding = new Padding(0, 2, 0, 0),
            };
            checkBox = new CheckBox
            {
                Dock = DockStyle.Left,
                Width = 20,
                CheckAlign = ContentAlignment.TopLeft,
            };
            // the filled label first: docking lays out the controls from the end of the list
            Controls.Add(label);
            Controls.Add(checkBox);
        }

        public bool Checked
        {
            get => checkBox.Checked;
            set => checkBox.Checked = value;
        }

        /// <summary>The user can't change the check box (the program holds it).</summary>
        public bool Readonly
        {
            get => !checkBox.AutoCheck;
            set => checkBox.AutoCheck = !value;
        }

        [Browsable(true)]
        [EditorBrowsable(EditorBrowsableState.Always)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public override string Text
        {
            get => label.Text;
            set => label.Text = value;
        }
    }
}
