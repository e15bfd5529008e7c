/*
 * Builds the modal dialog behind InputBox. Each row gets a title label and an input control,
 * stacked from the top: a TextBox, masked TextBox, NumericUpDown, CheckBox or drop-down ComboBox,
 * chosen by the row's type. Every input control stores its row index as a string in Tag.
 * ApplyResults uses that Tag to find the control again and write its value into the same row
 * object. OK, or Enter in the last chained control, applies the results; Cancel writes nothing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Fenvato.PopUpWindows
{
    internal sealed class InputBoxInternal : Form
    {
        /// <summary>
        /// One 12-point font shared by every generated label and control, owned and disposed by
        /// this form.
        /// </summary>
        private readonly Font _font = new Font(SystemFonts.MessageBoxFont.FontFamily, 12);
        private readonly InputBoxData[] _lines;
        /// <summary>
        /// Vertical gap in pixels below each input control before the next row's label.
        /// </summary>
        private const int BetweenItems = 21;
        private IContainer components;
        internal Button ButtonOK;
        internal Button buttonCancel;

        internal InputBoxInternal(InputBoxData[] linesArray)
        {
            if (linesArray == null)
                throw new ArgumentNullException(nameof(linesArray));
            // At least one row is required; null and empty arrays throw before any control is
            // built.
            if (!linesArray.Any())
                throw new ArgumentException("linesArray is empty");
            _lines = linesArray;
            InitializeComponent();
            SuspendLayout();
            int w = Width;
            int ypos = 14;
            var controlsThatReactToEnter = new List<Control>();
            // True right after a checkbox row; only the checkbox case reads it, to pick its
            // vertical offset.
            bool labelHasAutoY = false;
            for (int i = 0; i < _lines.Length; i++)
            {
                var r = _lines[i];
                var lbl = new Label { AutoSize = true, Parent = this, Text = r.Title, Location = new Point(10, ypos), Font = _font, Anchor = AnchorStyles.Left | AnchorStyles.Top };
                // Forces the AutoSize label to measure itself so Height and Width are real. A
                // label 200 wide at Left 10 asks for a form at least 240 wide.
                lbl.PerformLayout();
                ypos += lbl.Height + 2;
                w = Math.Max(lbl.Width + lbl.Left + 30, w);

                switch (r)
                {
                    case TextInputBoxData ti:
                        {
                            // Width - 40 uses the form's current width, and the right anchor
                            // stretches the box when Width grows at the end. Tag and TabIndex
                            // carry the row index.
                            var tb = new TextBox { Parent = this, Text = ti.StringValue, Location = new Point(12, ypos), Width = Width - 40, Font = _font, Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right, Tag = i.ToString(), TabIndex = i };
                            controlsThatReactToEnter.Add(tb);
                            labelHasAutoY = false;
                            tb.PerformLayout();
                            ypos += tb.Height + BetweenItems;
                        }
                        break;

                    case PasswordInputBoxData pi:
                        {
                            var tb = new TextBox { Parent = this, Text = pi.StringValue, Location = new Point(12, ypos), Width = Width - 40, Font = _font, PasswordChar = '*', Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right, Tag = i.ToString(), TabIndex = i };
                            controlsThatReactToEnter.Add(tb);
                            labelHasAutoY = false;
                            tb.PerformLayout();
                            ypos += tb.Height + BetweenItems;
                        }
                        break;

                    case IntegerInputBoxData ii:
                        {
                            // The range spans all of long so any IntValue default fits;
                            // ApplyResults casts Value back to long.
                            var np = new NumericUpDown { Parent = this, Maximum = long.MaxValue, Minimum = long.MinValue, Value = ii.IntValue, Location = new Point(12, ypos), Width = Width - 40, Font = _font, Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right, Tag = i.ToString(), TabIndex = i };
                            // Selects the whole number on focus so typing replaces it.
                            np.Enter += NumOnEnter;
                            controlsThatReactToEnter.Add(np);
                            labelHasAutoY = false;
                            np.PerformLayout();
                            ypos += np.Height + BetweenItems;
                        }
                        break;

                    case BooleanInputBoxData bi:
                        {
                            // Checkboxes drop their label, so the box is placed relative to the
                            // label's top. With the label at Top 100 and 20 high, it lands at 110,
                            // or at 90 right after another checkbox.
                            if (labelHasAutoY)
                                ypos = lbl.Top - lbl.Height / 2; // double Y increase at this item
                            else
                                ypos = lbl.Top + lbl.Height / 2; // Y against increase at this item
                            // The title moves into the checkbox text, and checkboxes are left out
                            // of the Enter chain.
                            var cb = new CheckBox { AutoSize = true, Parent = this, Checked = bi.BoolValue, Location = new Point(12, ypos), Text = r.Title, Font = _font, Anchor = AnchorStyles.Left | AnchorStyles.Top, Tag = i.ToString(), TabIndex = i };
                            ypos += cb.Height + BetweenItems;
                            labelHasAutoY = true;
                            cb.PerformLayout();
                            lbl.Visible = false;
                            lbl.Dispose(); // [Title] label is useless here and it just produce disarray
                        }
                        break;

                    case ListInputBoxData li:
                        {
                            var cbx = new ComboBox { Parent = this, Location = new Point(12, ypos), Text = r.Title, Width = Width - 40, Font = _font, DropDownStyle = ComboBoxStyle.DropDownList, Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right, Tag = i.ToString(), TabIndex = i };
                            cbx.Items.AddRange(li.Variants);
                            controlsThatReactToEnter.Add(cbx);
                            // Preselects the default if it is in Variants, otherwise the first
                            // entry. With no variants the index stays -1 and nothing is selected.
                            int ind = Array.IndexOf(li.Variants, li.StringValue);
                            if (ind == -1 && li.Variants.Length > 0)
                                ind = 0;
                            cbx.SelectedIndex = ind;
                            labelHasAutoY = false;
                            cbx.PerformLayout();
                            ypos += cbx.Height + BetweenItems;
                        }
                        break;

                    default:
                        // Any other row type aborts construction of the dialog.
                        throw new InvalidCastException($"{r.GetType()} is not handled in InputBox.ctor()");
                }
            }
            {
                // Handling [Enter] key
                int num = controlsThatReactToEnter.Count;
                for (var ii = 0; ii < num; ii++)
                {
                    // Copies the loop counter; otherwise every lambda would share one ii and see
                    // its final value.
                    var i = ii;
                    var ctrl = controlsThatReactToEnter[i];
                    // Enter in the last chained control applies the results; in any other it moves
                    // focus to the next chained control.
                    if (i == num - 1)
                        ctrl.KeyDown += (_, kea) =>
                        {
                            if (kea.KeyCode == Keys.Return)
                                ApplyResults();
                        };
                    else
                        ctrl.KeyDown += (_, kea) =>
                        {
                            if (kea.KeyCode == Keys.Return)
                                controlsThatReactToEnter[i + 1].Focus();
                        };
                }
            }
            ResumeLayout(true);
            // The designer client area holds only the bottom-anchored buttons, so adding ypos
            // grows the form and pushes them below the rows.
            Height += ypos;
            Width = w;
            if (_lines.Length > 1)
                Width += 50;
            // Puts OK and Cancel after every row in tab order.
            ButtonOK.TabIndex = _lines.Length + 1;
            buttonCancel.TabIndex = _lines.Length + 2;
        }

        private void NumOnEnter(object sender, EventArgs e)
        {
            if (sender is NumericUpDown nud)
                nud.Select(0, nud.Text.Length);
        }

        private void ButtonOK_Click(object sender, EventArgs e) => ApplyResults();

        private void ApplyResults()
        {
            // Labels and buttons have no Tag, so only input controls match a row index.
            var controls = Controls.OfType<Control>().ToArray();
            for (int i = 0; i < _lines.Length; i++)
            {
                // First throws InvalidOperationException if no control carries this index.
                // Password rows also land in the TextBox case.
                var item = controls.First(x => (string)x.Tag == i.ToString());
                switch (item)
                {
                    case TextBox tb:
                        _lines[i].StringValue = tb.Text;
                        break;
                    case NumericUpDown nud:
                        _lines[i].IntValue = (long)nud.Value;
                        break;
                    case CheckBox chb:
                        _lines[i].BoolValue = chb.Checked;
                        break;
                    case ComboBox cbx:
                        // The Text of a DropDownList is its selected entry.
                        _lines[i].StringValue = cbx.Text;
                        break;
                    default:
                        throw new InvalidCastException($"{item.GetType()} is not handled in InputBox.ApplyResults()");
                }
            }
            // Setting DialogResult closes the modal dialog and makes ShowDialog return OK.
            DialogResult = DialogResult.OK;
        }

        /// <summary>
        /// Nothing is written back here, so every row keeps the value it had before the dialog.
        /// Escape takes the same path through CancelButton.
        /// </summary>
        private void buttonCancel_Click(object sender, EventArgs e) => DialogResult = DialogResult.Cancel;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The shared font is released only on explicit disposal.
            if (disposing)
                _font.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.ButtonOK = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();
            // 
            // ButtonOK
            // 
            this.ButtonOK.Anchor = AnchorStyles.Bottom;
            this.ButtonOK.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.ButtonOK.Location = new Point(80, 3);
            this.ButtonOK.Margin = new Padding(2);
            this.ButtonOK.Name = "ButtonOK";
            this.ButtonOK.Size = new Size(102, 29);
            this.ButtonOK.TabIndex = 2;
            this.ButtonOK.Text = "OK";
            this.ButtonOK.UseVisualStyleBackColor = true;
            this.ButtonOK.Click += new EventHandler(this.ButtonOK_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Anchor = AnchorStyles.Bottom;
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.buttonCancel.Location = new Point(199, 3);
            this.buttonCancel.Margin = new Padding(2);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(102, 29);
            this.buttonCancel.TabIndex = 3;
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.UseVisualStyleBackColor = true;
            this.buttonCancel.Click += new EventHandler(this.buttonCancel_Click);
            // 
            // InputBoxInternal
            // 
            this.AutoScaleDimensions = new SizeF(7F, 15F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.Control;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(387, 45);
            this.Controls.Add(this.buttonCancel);
            this.Controls.Add(this.ButtonOK);
            this.Font = new Font("Microsoft Sans Serif", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(204)));
            this.FormBorderStyle = FormBorderStyle.FixedSingle;
            this.Margin = new Padding(2);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InputBoxInternal";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "InputBox";
            this.TopMost = true;
            this.ResumeLayout(false);
        }
    }
}
