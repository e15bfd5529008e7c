using System;
using System.Drawing;
using System.Windows.Forms;
using Fenvato.PopUpWindows.CharInputBox;

namespace Fenvato.PopUpWindows
{
    /// <summary>
    /// Small dialog that takes one char of the expected type; OK is enabled only when the char fits
    /// </summary>
    internal sealed class CharInputBoxInternal : Form
    {
        private readonly ExpectedCharType _expected;
        internal char _resultChar;
        internal TextBox textBoxChar;
        internal Button ButtonOK;
        internal Button buttonCancel;

        internal CharInputBoxInternal(ExpectedCharType expected)
        {
            _expected = expected;
            InitializeComponent();
        }

        /// <summary>
        /// Only Number has a rule. Any other kind never fits, so OK stays disabled.
        /// </summary>
        private bool Fits(char c) => _expected switch
        {
            ExpectedCharType.Number => char.IsDigit(c),
            _ => false
        };

        /// <summary>
        /// char.IsDigit also accepts Unicode decimal digits outside 0 to 9.
        /// </summary>
        private void textBoxChar_TextChanged(object sender, EventArgs e)
            => ButtonOK.Enabled = textBoxChar.TextLength == 1 && Fits(textBoxChar.Text[0]);

        private void textBoxChar_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter acts as OK only while OK is enabled.
            if (e.KeyCode == Keys.Return && ButtonOK.Enabled)
                ButtonOK_Click(sender, e);
        }

        private void ButtonOK_Click(object sender, EventArgs e)
        {
            // Text holds exactly one fitting char here, because OK is enabled only in that case.
            _resultChar = textBoxChar.Text[0];
            // Setting DialogResult closes the modal dialog.
            DialogResult = DialogResult.OK;
        }

        private void InitializeComponent()
        {
            this.textBoxChar = new TextBox();
            this.ButtonOK = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();
            // 
            // textBoxChar
            // 
            this.textBoxChar.Font = new Font(SystemFonts.MessageBoxFont.FontFamily, 16);
            this.textBoxChar.Location = new Point(12, 12);
            this.textBoxChar.MaxLength = 1;
            this.textBoxChar.Name = "textBoxChar";
            this.textBoxChar.Size = new Size(40, 32);
            this.textBoxChar.TabIndex = 0;
            this.textBoxChar.TextAlign = HorizontalAlignment.Center;
            this.textBoxChar.TextChanged += new EventHandler(this.textBoxChar_TextChanged);
            this.textBoxChar.KeyDown += new KeyEventHandler(this.textBoxChar_KeyDown);
            // 
            // ButtonOK
            // 
            this.ButtonOK.Enabled = false;
            this.ButtonOK.Location = new Point(64, 14);
            this.ButtonOK.Name = "ButtonOK";
            this.ButtonOK.Size = new Size(80, 29);
            this.ButtonOK.TabIndex = 1;
            this.ButtonOK.Text = "OK";
            this.ButtonOK.UseVisualStyleBackColor = true;
            this.ButtonOK.Click += new EventHandler(this.ButtonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(150, 14);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(80, 29);
            this.buttonCancel.TabIndex = 2;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            // 
            // CharInputBoxInternal
            // 
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(244, 58);
            this.Controls.Add(this.textBoxChar);
            this.Controls.Add(this.ButtonOK);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CharInputBoxInternal";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "InputBox";
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
