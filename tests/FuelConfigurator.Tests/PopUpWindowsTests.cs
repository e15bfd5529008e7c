/*
 * Drives the pop-up dialogs through their public entry points on an STA thread. Each answer for a
 * modal dialog is registered with OnDialog before the blocking Show call, and that answer then
 * runs while the dialog is open. It edits the dialog's controls and presses a button by its text,
 * and the test checks the returned DialogResult and the values written back to the data objects.
 * The non-modal windows are created, changed through their properties, and closed in the test's
 * own flow.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Fenvato.PopUpWindows;
using Fenvato.PopUpWindows.InputBox;
using Fenvato.PopUpWindows.ProgressWindow;
using Fenvato.PopUpWindows.SegmentedBarWindow;
using Fenvato.PopUpWindows.TextDisplayForm;
using Xunit;
using static FuelConfigurator.Tests.Ui;

namespace FuelConfigurator.Tests
{
    public class PopUpWindowsTests
    {
        /// <summary>
        /// The input box is expected to tag each editor control with its position in the data
        /// array, written as a string. Item finds a control by that tag.
        /// </summary>
        private static Control Item(Form form, int index) => Find<Control>(form, c => (c.Tag as string) == index.ToString());

        [Fact]
        public void U1_InputBox_returns_the_entered_values() => RunSta(() =>
        {
            // The array order passed to Show fixes the tags: text is 0, password 1, number 2, flag
            // 3 and list 4.
            var text = new TextInputBoxData("Name", "old");
            var password = new PasswordInputBoxData("Password");
            var number = new IntegerInputBoxData("Number", 5);
            var flag = new BooleanInputBoxData("Flag");
            var list = new ListInputBoxData("List", new[] { "x", "y", "z" }, "y");
            // The answer runs while the modal dialog is open. It first checks that the defaults
            // "old" and "y" were shown, then overwrites every field.
            OnDialog(form =>
            {
                Assert.Equal("old", Item(form, 0).Text);
                Assert.Equal("y", Item(form, 4).Text);
                Item(form, 0).Text = "new";
                Item(form, 1).Text = "secret";
                ((NumericUpDown)Item(form, 2)).Value = 42;
                ((CheckBox)Item(form, 3)).Checked = true;
                ((ComboBox)Item(form, 4)).SelectedIndex = 2;
                Click(form, "OK");
            });

            Assert.Equal(DialogResult.OK, InputBox.Show(new InputBoxData[] { text, password, number, flag, list }, "Test"));
            Assert.Equal("new", text.StringValue);
            Assert.Equal("secret", password.StringValue);
            Assert.Equal(42, number.IntValue);
            Assert.True(flag.BoolValue);
            // A list entry reports the chosen index (2) and not the text "z".
            Assert.Equal(2, list.IntValue);
        });

        [Fact]
        public void U1_InputBox_Enter_moves_on_and_applies_on_the_last_item() => RunSta(() =>
        {
            var first = new TextInputBoxData("First");
            var second = new TextInputBoxData("Second");
            OnDialog(form =>
            {
                Item(form, 0).Text = "a";
                PressEnter(Item(form, 0));
                Assert.True(form.Visible); // Enter on a middle item only moves on
                Item(form, 1).Text = "b";
                // Enter on the last item closes the dialog with OK and applies both texts.
                PressEnter(Item(form, 1));
            });

            Assert.Equal(DialogResult.OK, InputBox.Show(new InputBoxData[] { first, second }));
            Assert.Equal("a", first.StringValue);
            Assert.Equal("b", second.StringValue);
        });

        [Fact]
        public void U1_InputBox_Cancel_keeps_the_values() => RunSta(() =>
        {
            OnDialog(form =>
            {
                Item(form, 0).Text = "typed";
                Click(form, "Cancel");
            });

            // After Cancel, the typed text is discarded and the given default comes back.
            Assert.Equal("default", InputBox.Show("Prompt", "default"));

            OnDialog(form => Click(form, "Cancel")); // a list without variants still builds the dialog
            Assert.Equal(DialogResult.Cancel, InputBox.Show(new InputBoxData[] { new ListInputBoxData("List", new string[0]) }));
        });

        [Fact]
        public void U1_CharInputBox_takes_one_digit() => RunSta(() =>
        {
            bool okForLetter = true;
            OnDialog(form =>
            {
                var box = Find<TextBox>(form);
                box.Text = "a";
                // OK is read while the letter is in the box, so its disabled state is recorded
                // before the digit enables it again.
                okForLetter = Find<Button>(form, b => b.Text == "OK").Enabled;
                box.Text = "7";
                Click(form, "OK");
            });
            Assert.Equal('7', CharInputBox.AskForNumber("Group", 3));
            Assert.False(okForLetter);

            OnDialog(form => Click(form, "Cancel"));
            // Cancel returns the default number 3 as the character '3'.
            Assert.Equal('3', CharInputBox.AskForNumber("Group", 3));
        });

        [Fact]
        public void U1_Editable_text_dialog_returns_the_edited_text() => RunSta(() =>
        {
            OnDialog(form =>
            {
                Find<TextBox>(form).Text = "edited";
                Click(form, "Save");
            });
            // Save maps to DialogResult.Yes, and the edited text stays readable afterwards through
            // LastDialogText.
            Assert.Equal(DialogResult.Yes, TextDisplayForm.ShowEditableDialog("note", "Note"));
            Assert.Equal("edited", TextDisplayForm.LastDialogText);

            bool readOnly = false;
            OnDialog(form =>
            {
                readOnly = Find<TextBox>(form).ReadOnly;
                Click(form, "Close");
            });
            // The read-only flag is captured inside the answer, because the box is gone once the
            // dialog closes.
            Assert.NotEqual(DialogResult.Yes, TextBoxForm.ShowMonospaceDialog("log", "Log"));
            Assert.True(readOnly);
        });

        [Fact]
        public void U1_MessageBoxPresets_return_the_clicked_button() => RunSta(() =>
        {
            OnDialog(form => Click(form, "Cancel"));
            Assert.Equal(DialogResult.Cancel, MessageBoxPresets.ShowWarning("Sure?"));
        });

        [Fact]
        public void U1_ProgressWindow_shows_itself_and_keeps_value_in_0_1() => RunSta(() =>
        {
            var window = new ProgressWindow("Progress test", "Working");
            float reported = -1;
            window.ProgressChanged += (_, v) => reported = v;
            // The constructor alone makes the window visible, with no Show call.
            Assert.Contains(Application.OpenForms.Cast<Form>(), f => f.Text == "Progress test" && f.Visible);

            // Out-of-range values are clamped to 0..1, and the event receives the clamped value
            // rather than 1.7.
            window.Value = 1.7f;
            Assert.Equal(1f, window.Value);
            Assert.Equal(1f, reported);
            window.Value = -3;
            Assert.Equal(0f, window.Value);

            window.Close();
            Assert.True(window.IsDisposed);
        });

        [Fact]
        public void U1_SegmentedBarWindow_colours_segments() => RunSta(() =>
        {
            var window = new SegmentedBarWindow(5, "Scan test");
            int changedIndex = -1;
            window.SegmentedColorChanged += (_, e) => changedIndex = e.Index;

            // Setting a segment raises the event with that segment's index, which the handler
            // stores in changedIndex.
            window[3] = Color.Red;
            Assert.Equal(3, changedIndex);
            Assert.Equal(Color.Red, window[3]);
            Assert.Equal(5, window.SegmentsCount);

            window.Close();
            Assert.True(window.IsDisposed);
        });

        [Fact]
        public void U1_HudForm_stands_where_it_is_given() => RunSta(() =>
        {
            var hud = new HudForm(100, 100, 400, 120, 200);
            // Pending window messages are processed first, so the location is read after the form
            // is laid out.
            Application.DoEvents();
            Assert.Equal(new Point(100, 100), hud.UnderlineForm.Location);
            hud.Close();
        });
    }
}
