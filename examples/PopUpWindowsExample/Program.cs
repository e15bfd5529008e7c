/*
 * Main builds one form: a flow panel of buttons that fills it and a result label docked at the
 * bottom, then hands control to Application.Run. Each button calls one handler that opens a
 * pop-up, and the handlers report through Show, which writes the same text to the label and the
 * console. The async handlers run on the UI thread, and each await Task.Delay resumes there, so
 * they update their windows between delays without blocking other clicks.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows.Forms;
using Fenvato.PopUpWindows;
using Fenvato.PopUpWindows.InputBox;
using Fenvato.PopUpWindows.ProgressWindow;
using Fenvato.PopUpWindows.SegmentedBarWindow;
using Fenvato.PopUpWindows.TextDisplayForm;

// A window with one button per pop-up of Fenvato.PopUpWindows; results go to the label and the console.
// (OverlayForm is left out: under Mono its Hide()/Close() never return, see README.)
namespace PopUpWindowsExample
{
    internal static class Program
    {
        /// <summary>
        /// Set once in Main before any button exists, so every Show call made from a click finds
        /// it.
        /// </summary>
        private static Label _result;

        [STAThread]
        private static void Main()
        {
            var form = new Form { Text = "Fenvato.PopUpWindows example", ClientSize = new Size(420, 330), StartPosition = FormStartPosition.CenterScreen };
            var panel = new FlowLayoutPanel { Dock = DockStyle.Fill, Padding = new Padding(8) };
            _result = new Label { Dock = DockStyle.Bottom, Height = 60, Text = "Result: -" };
            form.Controls.Add(panel);
            form.Controls.Add(_result);

            // Each call appends one button to the panel, which wraps them: 190 px plus the default
            // 3 px margin on each side is 196, so two buttons fit in the 404 px left of 420 after
            // the 8 px padding.
            void AddButton(string text, Action action)
            {
                var button = new Button { Text = text, Width = 190, Height = 30 };
                button.Click += (_, _) => action();
                panel.Controls.Add(button);
            }

            AddButton("InputBox", AskAll);
            AddButton("CharInputBox", () => Show("group " + CharInputBox.AskForNumber("Chart group", 1)));
            AddButton("MessageBoxPresets", () => Show("warning answered " + MessageBoxPresets.ShowWarning("Write to the device?")));
            AddButton("ProgressWindow", RunProgress);
            AddButton("SegmentedBarWindow", RunSegments);
            AddButton("HudForm", ShowHud);
            AddButton("TextDisplayForm (editable)", () =>
            {
                var answer = TextDisplayForm.ShowEditableDialog("Edit this note and press Save", "Note");
                // The edited text is taken from the static LastDialogText after ShowEditableDialog
                // has returned.
                Show($"{answer}: {TextDisplayForm.LastDialogText}");
            });
            AddButton("TextBoxForm (monospace)", () => TextBoxForm.ShowMonospace(string.Join(Environment.NewLine, new[] { "addr  serial", "   1  F2-0001", "   2  F2-0002" }), "Devices"));

            Application.Run(form);
        }

        private static void Show(string text)
        {
            _result.Text = "Result: " + text;
            Console.WriteLine(text);
        }

        private static void AskAll()
        {
            var name = new TextInputBoxData("Name", "F2 meter");
            var password = new PasswordInputBoxData("Password");
            var address = new IntegerInputBoxData("Address", 1);
            var save = new BooleanInputBoxData("Save to memory", true);
            var mode = new ListInputBoxData("Mode", new[] { "RS-485", "CAN" }, "CAN");
            // The values are read back from the same data objects after Show returns, which is why
            // each one is kept in its own local.
            DialogResult answer = InputBox.Show(new InputBoxData[] { name, password, address, save, mode }, "Device");
            Show($"{answer}: {name.StringValue}, password of {password.StringValue.Length} chars, address {address.IntValue}, save {save.BoolValue}, {mode.StringValue}");
        }

        private static async void RunProgress()
        {
            var window = new ProgressWindow("Reboot", "Rebooting...");
            // i runs 0..20, so Value climbs 0, 0.05 ... 1.0 over about 2.1 s; IsDisposed ends the
            // loop early once the window has been disposed.
            for (int i = 0; i <= 20 && !window.IsDisposed; i++)
            {
                window.Value = i * 0.05f;
                await Task.Delay(100);
            }
            window.Close();
            Show("progress done");
        }

        private static async void RunSegments()
        {
            var window = new SegmentedBarWindow(10, "Scan", "Scanning...");
            for (int i = 0; i < 10; i++)
            {
                window[i] = Color.CornflowerBlue;
                window.SetLabel($"Scanning - address {i + 1}");
                await Task.Delay(150);
                // Each segment is blue while its address is shown, then after 150 ms turns green
                // when i % 3 == 0 (segments 0, 3, 6 and 9) and bisque otherwise.
                window[i] = i % 3 == 0 ? Color.LimeGreen : Color.Bisque;
            }
            await Task.Delay(500);
            window.Close();
            Show("scan done");
        }

        private static async void ShowHud()
        {
            var hud = new HudForm(100, 100, 400, 120, 200);
            // The font is disposed only when the method returns, after hud.Close, so every Paint
            // during the 3 s draws with a live font.
            using var font = new Font(FontFamily.GenericSansSerif, 24);
            hud.Paint += (_, e) => e.Graphics.DrawString($"HUD {DateTime.Now:HH:mm:ss}", font, Brushes.DarkRed, 10, 10);
            await Task.Delay(3000);
            hud.Close();
            Show("HUD closed");
        }
    }
}
