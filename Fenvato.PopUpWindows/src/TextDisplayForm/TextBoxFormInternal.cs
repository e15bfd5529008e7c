using System;
using System.Drawing;
using System.Windows.Forms;

namespace Fenvato.PopUpWindows
{
    /// <summary>
    /// Window with a multiline text; editable windows have Save (DialogResult.Yes) and Cancel, others have Close.
    /// </summary>
    internal sealed class TextBoxFormInternal : Form
    {
        internal TextBox textBoxMain;
        internal Button buttonSave;
        internal Button buttonClose;

        internal TextBoxFormInternal(string data, string title, bool monospace, bool editable)
        {
            InitializeComponent();
            Text = title;
            textBoxMain.Text = data;
            textBoxMain.ReadOnly = !editable;
            if (monospace)
                textBoxMain.Font = new Font(FontFamily.GenericMonospace, 10);
            buttonSave.Visible = editable;
            buttonClose.Text = editable ? "Cancel" : "Close";
            buttonClose.DialogResult = editable ? DialogResult.Cancel : DialogResult.OK;
        }

        /// <summary>
        /// Scrolls the text to its end
        /// </summary>
        internal new void Scroll()
        {
            textBoxMain.SelectionStart = textBoxMain.TextLength;
            textBoxMain.SelectionLength = 0;
            textBoxMain.ScrollToCaret();
        }

        // Mono's ShowDialog() takes the active window as the owner and disables it; after Show-Scroll-Hide
        // (TextDisplayForm.show_dialog) that is this form itself, which would leave the dialog dead.
        protected override void OnVisibleChanged(EventArgs e)
        {
            if (Visible && Modal && !Enabled)
                Enabled = true;
            base.OnVisibleChanged(e);
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            if (!Modal)
                Close();
        }

        private void InitializeComponent()
        {
            this.textBoxMain = new TextBox();
            this.buttonSave = new Button();
            this.buttonClose = new Button();
            this.SuspendLayout();
            // 
            // textBoxMain
            // 
            this.textBoxMain.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.textBoxMain.Font = new Font(SystemFonts.MessageBoxFont.FontFamily, 10);
            this.textBoxMain.Location = new Point(8, 8);
            this.textBoxMain.Multiline = true;
            this.textBoxMain.Name = "textBoxMain";
            this.textBoxMain.ScrollBars = ScrollBars.Both;
            this.textBoxMain.Size = new Size(584, 404);
            this.textBoxMain.TabIndex = 0;
            this.textBoxMain.WordWrap = false;
            // 
            // buttonSave
            // 
            this.buttonSave.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonSave.DialogResult = DialogResult.Yes;
            this.buttonSave.Location = new Point(384, 420);
            this.buttonSave.Name = "buttonSave";
            this.buttonSave.Size = new Size(100, 29);
            this.buttonSave.TabIndex = 1;
            this.buttonSave.Text = "Save";
            this.buttonSave.UseVisualStyleBackColor = true;
            // 
            // buttonClose
            // 
            this.buttonClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.buttonClose.Location = new Point(492, 420);
            this.buttonClose.Name = "buttonClose";
            this.buttonClose.Size = new Size(100, 29);
            this.buttonClose.TabIndex = 2;
            this.buttonClose.Text = "Close";
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new EventHandler(this.buttonClose_Click);
            // 
            // TextBoxFormInternal
            // 
            this.CancelButton = this.buttonClose;
            this.ClientSize = new Size(600, 457);
            this.Controls.Add(this.textBoxMain);
            this.Controls.Add(this.buttonSave);
            this.Controls.Add(this.buttonClose);
            this.MinimizeBox = false;
            this.Name = "TextBoxFormInternal";
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
