using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using FuelConfigurator.Device;
using FuelConfigurator.DirectFlowTest;
using FuelConfigurator.Login;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FuelConfigurator.Tests
{
    /// <summary>Connection tab jobs C11..C15, C17, C18 (chart, gauge panels, corrections, flow switch, log, test device, hot keys).</summary>
    public class ChartAndToolsTests
    {
        /// <summary>
        /// Device specs read as address:firmware:serial, so RS sits at address 3 and CAN at address
        /// 5; further ":key=value" parts such as flow=45 tune a device elsewhere in these tests.
        /// </summary>
        private const string RS = "3:RS_1.5.9:RS0000301", CAN = "5:CAN_1.5.9:1234567";
        private const LocalLoginManager.AccessLevel Production = LocalLoginManager.AccessLevel.Production;

        // ----- helpers

        private static F2DevicesManager Manager(FcApp app) => app.Get<F2DevicesManager>("f2DevicesManager");
        /// <summary>
        /// Looks a control up by its field name through FcApp.Get; the Control constraint keeps it
        /// to form controls.
        /// </summary>
        private static T Ctl<T>(FcApp app, string name) where T : Control => app.Get<T>(name);
        private static Chart ChartOf(FcApp app) => app.Get<Chart>("chartFlow");

        /// <summary>Connects to the stand-in and waits for the scan and the first flows on the chart.</summary>
        private static void Connect(FcApp app, StandIn standIn, int devices)
        {
            app.Connect(standIn);
            // The label counts the devices the scan found, and the auto-update timer is enabled
            // once the scan is over, so both must hold before polling starts; the failure message
            // carries the label's text at that moment.
            FcApp.WaitFor(() => app.Do(() => Ctl<Label>(app, "labelAvailableDevices").Text == $"Доступні пристрої: {devices}"
                && app.Get<System.Windows.Forms.Timer>("timerAutoUpdate").Enabled), 60000,
                "scan, " + app.Do(() => Ctl<Label>(app, "labelAvailableDevices").Text));
            // Each series needs at least two points, so every device has been polled twice and
            // later checks on the chart's points or its clearing have something to work on.
            FcApp.WaitFor(() => app.Do(() => ChartOf(app).Series.Count >= devices && ChartOf(app).Series.All(s => s.Points.Count >= 2)), 15000, "flows on the chart");
        }

        /// <summary>
        /// Calls the form's protected OnKeyDown or OnKeyUp on the UI thread, as a real key would
        /// reach the form's handlers; up selects the release.
        /// </summary>
        private static void Key(FcApp app, Keys key, bool up = false)
            => app.Do(() => typeof(Control).GetMethod(up ? "OnKeyUp" : "OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(app.Form, new object[] { new KeyEventArgs(key) }));

        private static void Mouse(FcApp app, Control control, Point p, MouseButtons button)
            => app.Do(() =>
            {
                // 0x201 and 0x204 are the Windows left and right button-down messages, and down +
                // 1 is the matching button-up, so a single call makes one full click.
                int down = button == MouseButtons.Left ? 0x201 : 0x204;
                var wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic);
                // lParam packs Y into the high 16 bits and X into the low 16; for the point (100,
                // 50) that is (50 << 16) | 100 = 3276900.
                var lParam = (IntPtr)((p.Y << 16) | (p.X & 0xFFFF));
                // wParam 1 or 2 marks the left or the right button as held during the button-down;
                // the button-up that follows is sent with no button held.
                wndProc.Invoke(control, new object[] { Message.Create(control.Handle, down, (IntPtr)(button == MouseButtons.Left ? 1 : 2), lParam) });
                wndProc.Invoke(control, new object[] { Message.Create(control.Handle, down + 1, IntPtr.Zero, lParam) });
            });

        /// <summary>Text of a dialog: title, Mono MessageBox's message (a private field), labels.</summary>
        private static string TextOf(FcApp app, Form dialog) => app.Do(() => dialog.Text + "\n" + string.Join("\n",
            dialog.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(f => f.FieldType == typeof(string))
                .Select(f => f.GetValue(dialog) as string).Concat(Ui.All(dialog).Select(c => c.Text))));

        /// <summary>Waits for the next dialog, lets fill change it, clicks button; returns the dialog's text.</summary>
        private static string Answer(FcApp app, string button, Action<Form> fill = null)
        {
            // The text is read before the click, while the dialog is still open and its controls
            // still hold what it showed.
            var dialog = app.WaitDialog();
            string text = TextOf(app, dialog);
            // Posted to the UI thread, so fill can set the dialog's controls and the button click
            // runs there; the wait below then checks that the dialog is gone.
            app.Post(() => { fill?.Invoke(dialog); Ui.Click(dialog, button); });
            FcApp.WaitFor(() => !app.Do(() => dialog.Visible), 5000, "dialog closed");
            return text;
        }

        /// <summary>
        /// Each of these three helpers takes the first matching control on the dialog: the only
        /// combo box, the check box whose text starts with the given prefix, the only text box.
        /// </summary>
        private static void Row(Form box, int row) => Ui.Find<ComboBox>(box).SelectedIndex = row;
        private static void Check(Form box, string start, bool value) => Ui.Find<CheckBox>(box, c => c.Text.StartsWith(start)).Checked = value;
        private static void Volume(Form box, string text) => Ui.Find<TextBox>(box).Text = text;

        /// <summary>
        /// Gives the "cmd" of the device's last write, or null while last_write is not a JSON
        /// object, as it is before the program has written anything.
        /// </summary>
        private static string LastWrite(StandIn standIn, int address) => (standIn.Device(address)["last_write"] as JObject)?["cmd"]?.ToString();
        /// <summary>
        /// The flowmap is the device's stored table; index 15 and index 16 are the entries the
        /// correction tests check.
        /// </summary>
        private static JArray Flowmap(StandIn standIn, int address) => (JArray)standIn.Device(address)["config"]["flowmap"];

        /// <summary>Saves the chart through the "save" button's menu item and the save dialog.</summary>
        private static void SaveChart(FcApp app, int item, string path)
        {
            // The save button opens the context menu; item 0 gives the image and item 1 the CSV,
            // as the test at its call sites shows.
            app.ClickAndWait("btChartSave");
            app.Post(() => app.Get<ContextMenuStrip>("contextMenuStrip").Items[item].PerformClick());
            var dialog = app.WaitDialog();
            // The save dialog is ready once its file-name box shows the default name starting with
            // "F2_Chart"; that box is also how the name field is found.
            FcApp.WaitFor(() => app.Do(() => Ui.All(dialog).OfType<ComboBox>().Any(c => c.Text.StartsWith("F2_Chart"))), 5000, "file name box");
            app.Post(() =>
            {
                Ui.Find<ComboBox>(dialog, c => c.Text.StartsWith("F2_Chart")).Text = path;
                // The ampersand marks the mnemonic in the button text and is stripped before the
                // comparison.
                Ui.Find<Button>(dialog, b => b.Text.Replace("&", "") == "Save").PerformClick();
            });
            // Waits for a non-empty file, because a file that exists may still be in the middle of
            // being written.
            FcApp.WaitFor(() => File.Exists(path) && new FileInfo(path).Length > 0, 10000, "saved " + path);
        }

        // ----- the jobs

        [Fact]
        public void C11_Chart_click_save_clear_gauge_panels_and_volume_reminder()
        {
            // Two devices, so the CSV has two value columns and the gauge menu offers two devices.
            using var standIn = new StandIn(RS, CAN);
            using var app = new FcApp(Production);
            Connect(app, standIn, 2);
            var chart = ChartOf(app);

            // a click on the plot shows time and flow under the mouse
            var (shown, expected) = app.Do(() =>
            {
                // Clicks at half width and a third of the height; the expected text converts that
                // same pixel to axis values, X rounded to whole seconds and Y to one decimal of
                // litres per hour.
                Mouse(app, chart, new Point(chart.Width / 2, chart.Height / 3), MouseButtons.Left);
                return (Ctl<Label>(app, "lChart_coordinate").Text, $"{chart.ChartAreas[0].AxisX.PixelPositionToValue(chart.Width / 2):F0} с\n"
                    + $"{chart.ChartAreas[0].AxisY.PixelPositionToValue(chart.Height / 3):F1} л/год");
            });
            Assert.Equal(expected, shown);

            // image and CSV through the context menu of the save button
            string jpg = Path.Combine(app.Dir, "chart.jpg"), csv = Path.Combine(app.Dir, "chart.csv");
            SaveChart(app, 0, jpg);
            // 0xFF 0xD8 is the start-of-image marker that opens every JPEG file.
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, File.ReadAllBytes(jpg).Take(2));
            SaveChart(app, 1, csv);
            string[] lines = File.ReadAllLines(csv);
            // The header may begin with a byte-order mark, which is trimmed; the columns are the
            // time followed by each device's serial with an S in front.
            Assert.Equal("Time,\tSRS0000301,\tS1234567", lines[0].TrimStart('\uFEFF'));
            // One data row: a three-digit time with one decimal, then the two flows with two
            // decimals each, the second one after an empty tab-separated field.
            Assert.Matches(@"^\d{3}\.\d,\t\d+\.\d\d,\t\t\d+\.\d\d$", lines[1]);

            // clear
            app.ClickAndWait("btChartClear");
            // After clearing, either no series remain or each holds at most two points, as the
            // next poll may already have added some.
            FcApp.WaitFor(() => app.Do(() => chart.Series.Count == 0 || chart.Series.All(s => s.Points.Count <= 2)), 5000, "chart cleared");

            // gauge panels (Alt pressed and released), a device assigned by a right click, its scale around the closest row
            Key(app, Keys.Menu | Keys.Alt);
            // Pressing and releasing Alt on its own switches the view from the chart to the gauge
            // panels.
            Key(app, Keys.Menu | Keys.Alt, up: true);
            var panel = Ctl<DialGauge>(app, "chartPanel4");
            Assert.True(app.Do(() => panel.Visible && !chart.Visible));
            // Panel 1 got the RS device from the scan; its scale sits between 49 and 51, around
            // the flow of 50 that the menu below also lists.
            var filled = Ctl<DialGauge>(app, "chartPanel1");   // filled by the scan: scaled once the flow is known
            Assert.True(app.Do(() => filled.Text == "RS0000301" && filled.Minimum > 49 && filled.Maximum < 51), app.Do(() => $"{filled.Text} {filled.Minimum}..{filled.Maximum}"));
            // A right click on the unassigned panel 4 opens the shared context menu: a remove
            // entry first, then one entry per device with its row and flow.
            Mouse(app, panel, new Point(20, 20), MouseButtons.Right);
            var menu = app.Get<ContextMenuStrip>("contextMenuStrip");
            Assert.Equal(new[] { "      - Видалити елемент -", "    RS0000301 - #6  (50 л/год)", "    1234567 - #6  (50 л/год)" },
                app.Do(() => menu.Items.Cast<ToolStripItem>().Select(x => x.Text).ToArray()));
            // Item 2 is the CAN device, so panel 4 takes its serial and scales itself to bracket a
            // flow of 50.
            app.Do(() => menu.Items[2].PerformClick());
            Assert.Equal("1234567", app.Do(() => panel.Text));
            Assert.True(app.Do(() => panel.Minimum < 50 && panel.Maximum > 50 && panel.Minimum > 49));
            app.ClickAndWait("btChartPanelToggle");
            Assert.True(app.Do(() => chart.Visible && !panel.Visible));

            // the reminder: Enter in the volume box arms it, a volume near it makes it flash
            standIn.Send("flow all 0");
            // With every flow at 0 the volume from start stops growing, so the target written
            // below equals the volume the device shows.
            Thread.Sleep(1500);
            double volume = Manager(app).Devices[1].VolumeFromStart;
            app.Do(() =>
            {
                // The target is the current volume of device 1 (the CAN device) written with two
                // decimals, so the reminder's condition is met at once.
                Ctl<TextBox>(app, "tbTargetVolume").Text = volume.ToString("F2");
                // Enter is delivered as a key-up on the text box, and that arms the reminder check
                // box.
                typeof(Control).GetMethod("OnKeyUp", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(Ctl<TextBox>(app, "tbTargetVolume"), new object[] { new KeyEventArgs(Keys.Return) });
            });
            Assert.True(app.Do(() => Ctl<CheckBox>(app, "cbTargetVolumeRemind").Checked));
            // Reaching the target makes the check box flash red; the wait allows ten seconds for
            // the flashing.
            FcApp.WaitFor(() => app.Do(() => Ctl<CheckBox>(app, "cbTargetVolumeRemind").BackColor == Color.Red), 10000, "reminder flashes");
        }

        [Fact]
        public void C12_Flow_correction_writes_the_current_flow_into_the_row_of_the_chosen_device()
        {
            // The CAN device runs at flow 45, so the row written for it has a predictable value.
            using var standIn = new StandIn(RS, "5:CAN_1.5.9:1234567:flow=45");
            using var app = new FcApp(Production);
            Connect(app, standIn, 2);
            // A snapshot of the RS device's table, which must come out unchanged because that
            // device gets unchecked in the dialog.
            var rsBefore = Flowmap(standIn, 3).ToString();

            app.Click("bFlowCorrection");
            // no row chosen: asked again
            Answer(app, "OK");
            // The second dialog picks row 6 and unchecks the RS device; its text starts with the
            // message that no row was chosen, showing the first OK was refused.
            string again = Answer(app, "OK", box => { Row(box, 6); Check(box, "RS0000301", false); });
            Assert.StartsWith("Ви не обрали рядок потоку", again);

            // Reads the flow the program has for the CAN device; the written row value is derived
            // from it.
            double flow = Manager(app).Devices[1].cam1_AssumedFlowrate;
            // The table goes out in parts and part 3 is the last write awaited here, so the table
            // is complete before it is read.
            FcApp.WaitFor(() => LastWrite(standIn, 5) == "CMD_WRITE_FLOWMAP3", 5000, "flowmap part 3 written");
            // row 6 sensor time = one unit time / flow / 3 sensors (36000 for 10 ml pulses, 60 s minute)
            Assert.InRange((int)Flowmap(standIn, 5)[15], (int)(36000 / flow / 3) - 1, (int)(36000 / flow / 3) + 1);
            Assert.Equal(rsBefore, Flowmap(standIn, 3).ToString());
            // FileShare.ReadWrite lets the file be opened while the program may still hold it open
            // for writing.
            using var db = new StreamReader(new FileStream(Path.Combine(app.Dir, "UserData", "actions_db.txt"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            // Exactly one line of the action log records the row-6 correction, and it names the
            // corrected device.
            Assert.Contains("1234567", db.ReadToEnd().Split('\n').Single(l => l.Contains("FlowCorrection (row 6)")));
        }

        [Fact]
        public void C13_Coefficient_correction_proposes_the_coefficient_from_the_real_volume()
        {
            // A flow of 400 pours the half litre the test needs within the wait below.
            using var standIn = new StandIn("5:CAN_1.5.9:1234567:flow=400");
            using var app = new FcApp(Production);
            Connect(app, standIn, 1);
            FcApp.WaitFor(() => Manager(app).Devices[0].VolumeFromStart > 0.5, 20000, "0.5 L poured");

            app.Click("bCorrectCoefficient");
            // Row 6 with a volume of 0.1 L; the next dialog starts with the message refusing too
            // small a volume, and 0.5 is given instead.
            Answer(app, "OK", box => { Row(box, 6); Volume(box, "0.1"); });
            Assert.StartsWith("Замалий об'єм", Answer(app, "OK", box => Volume(box, "0.5")));
            Answer(app, "OK", box => Check(box, "1234567", true));
            string proposal = Answer(app, "OK");
            // Picks the shown current volume (comma or dot decimal), the current coefficient and
            // the proposed one from the proposal text.
            var m = System.Text.RegularExpressions.Regex.Match(proposal, @"Поточний об'єм - ([\d.,]+)[\s\S]*Поточний коефіцієнт (\d+)\nПропоную коефіцієнт (\d+)");
            Assert.True(m.Success, proposal);
            double current = double.Parse(m.Groups[1].Value.Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture);
            int coeff = int.Parse(m.Groups[2].Value), proposed = int.Parse(m.Groups[3].Value);
            Assert.Equal(10101, coeff);
            // The proposal is the coefficient scaled by the entered 0.5 L against the current
            // volume; for a current of 0.52 that is 10101 * 0.5 / 0.52 ≈ 9712, allowed within ±0.3
            // % since the shown volume is rounded.
            Assert.InRange(proposed, coeff * 0.5 / current * 0.997, coeff * 0.5 / current * 1.003);   // current is shown rounded
            FcApp.WaitFor(() => LastWrite(standIn, 5) == "CMD_RESET_FROMSTART", 5000, "from start reset");
            // After the reset the table entry 16 holds about a third of the proposed coefficient,
            // within one unit either way.
            Assert.InRange((int)Flowmap(standIn, 5)[16], proposed / 3 - 1, proposed / 3 + 1);
        }

        [Fact]
        public void C13_Rules_out_of_range_is_warned_and_cancel_writes_nothing_too_small_poured_volume_is_refused()
        {
            // The second device has no flow, so its poured volume stays below the minimum and gets
            // refused.
            using var standIn = new StandIn("5:CAN_1.5.9:1234567:flow=400", "6:CAN_1.5.9:2345678:flow=0");
            using var app = new FcApp(Production);
            Connect(app, standIn, 2);
            FcApp.WaitFor(() => Manager(app).Devices[0].VolumeFromStart > 0.45, 20000, "0.45 L poured");
            var before = Flowmap(standIn, 5).ToString();

            app.Click("bCorrectCoefficient");
            // A real volume of 2 L against about 0.5 poured; unchecking the box whose text starts
            // with "Стерти" means nothing is cleared on the way.
            Answer(app, "OK", box => { Row(box, 6); Volume(box, "2"); Check(box, "Стерти", false); });
            Answer(app, "OK", box => { Check(box, "1234567", true); Check(box, "2345678", true); });
            // Cancel on the out-of-range warning for the first device, whose coefficient would
            // land far above 13000.
            string warning = Answer(app, "Cancel");   // 2 L against ~0.5 L: far above 13000
            Assert.Contains("за звичайними межами", warning);
            // The second device is then refused for its small poured volume, 0.4 L being the
            // minimum stated in the message.
            Assert.Contains("пролито замалий об'єм (мінімум 0.4л)", Answer(app, "OK"));
            Thread.Sleep(500);
            Assert.Equal(before, Flowmap(standIn, 5).ToString());
            Assert.Contains("CorrectCoeff: user cancelled for 1234567", app.Log);
            // last_write still JSON null shows the program sent address 5 no write at all, not
            // even a reset.
            Assert.Equal(JTokenType.Null, standIn.Device(5)["last_write"].Type);
        }

        [Fact]
        public void C14_Calibrated_flow_switch_and_its_return_after_600_s()
        {
            using var standIn = new StandIn(CAN);
            using var app = new FcApp(Production);
            Connect(app, standIn, 1);
            var box = Ctl<CheckBox>(app, "cbAssumedFlowrate");
            var timer = app.Get<System.Windows.Forms.Timer>("timerFlowTypeReturn");

            // Unchecking at Production level switches to calibrated flow, sets the static F2Device
            // flag and starts the return timer with 600 seconds in the text.
            app.Do(() => box.Checked = false);
            Assert.False(F2Device.UseAssumedFlowrate);
            Assert.True(app.Do(() => timer.Enabled));
            Assert.Equal("Калібрований потік (600с)", app.Do(() => box.Text));
            // the calibrated flow goes on the chart from the next poll
            app.ClickAndWait("btChartClear");
            FcApp.WaitFor(() => app.Do(() => ChartOf(app).Series.Any(s => s.Points.Count > 0)), 5000, "calibrated flow");

            // the return: the tick counts the seconds down; at 0 the assumed flow is back and the timer stops
            app.Do(() => app.Form.GetType().GetField("timerFlowTypeReturnSeconds", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(app.Form, 2));
            // Each tick takes one second off and shows the rest in the check box text.
            app.Call("timerFlowTypeReturn_Tick", timer, EventArgs.Empty);
            Assert.Equal("Калібрований потік (1с)", app.Do(() => box.Text));
            Assert.False(app.Do(() => box.Checked));
            // The tick that reaches 0 checks the box, stops the timer and sets the static flag
            // back to assumed flow.
            app.Call("timerFlowTypeReturn_Tick", timer, EventArgs.Empty);
            Assert.True(app.Do(() => box.Checked && !timer.Enabled));
            Assert.True(F2Device.UseAssumedFlowrate);
            Assert.Equal("Орієнтовний потік", app.Do(() => box.Text));
        }

        [Fact]
        public void C14_Rule_without_calibration_access_the_switch_has_no_timed_return()
        {
            using var app = new FcApp(LocalLoginManager.AccessLevel.Support);
            var box = Ctl<CheckBox>(app, "cbAssumedFlowrate");
            // At Support level the switch goes to calibrated flow with no seconds in its text and
            // no timer started.
            app.Do(() => box.Checked = false);
            Assert.Equal("Калібрований потік", app.Do(() => box.Text));
            Assert.False(app.Do(() => app.Get<System.Windows.Forms.Timer>("timerFlowTypeReturn").Enabled));
            // Puts the switch back on so the static flag is not left on calibrated flow.
            app.Do(() => box.Checked = true);
        }

        [Fact]
        public void C15_Log_show_and_clear()
        {
            using var app = new FcApp();
            // The line written straight to the logger must appear in the log window.
            FuelConfigurator.Logging.Logger.Log("marker line");
            app.Click("bShowLog");
            Assert.Contains("marker line", app.Do(() => Ui.Find<TextBox>(app.WaitDialog()).Text));
            Answer(app, "Close");
            // Shift: no console window on Linux, so the log is shown as well
            app.WithShift(() => app.Click("bShowLog"));
            Assert.Contains("marker line", app.Do(() => Ui.Find<TextBox>(app.WaitDialog()).Text));
            Answer(app, "Close");

            app.Click("bAnalyseLog");
            // The analysis button opens a dialog whose text contains "Аналіз логу"; Cancel closes
            // it.
            Assert.Contains("Аналіз логу", Answer(app, "Cancel"));

            // the clear button is a local of InitializeComponent: found by its name
            void ClickClear() => app.Post(() => Ui.Find<Button>(app.Form, b => b.Name == "btClearLog").PerformClick());
            ClickClear();
            Answer(app, "Cancel");
            // Cancelling the confirmation leaves the log as it was.
            Assert.Contains("marker line", app.Log);
            ClickClear();
            Assert.Contains("очистити лог", Answer(app, "OK"));
            // After OK the marker line disappears from the log within three seconds.
            FcApp.WaitFor(() => !app.Log.Contains("marker line"), 3000, "log cleared");

        }

        [Fact]
        public void C17_Test_device_added_from_the_devices_label_only_in_development()
        {
            using (var app = new FcApp(LocalLoginManager.AccessLevel.Development))
            {
                var label = Ctl<Label>(app, "labelAvailableDevices");
                // Invokes the label's protected OnClick through a post, since the click opens a
                // dialog the test then answers.
                void ClickLabel() => app.Post(() => typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(label, new object[] { EventArgs.Empty }));

                ClickLabel();
                // Address 300 is out of range, so nothing is added; the Single() below proves that
                // only the address-20 device exists.
                Answer(app, "OK", box => Ui.Find<NumericUpDown>(box).Value = 300);   // out of range: nothing made
                ClickLabel();
                Assert.Contains("Новий пристрій", Answer(app, "OK", box => Ui.Find<NumericUpDown>(box).Value = 20));
                var device = Manager(app).Devices.Single();
                // The test device carries the chosen address, the serial TEST_DEVICE and firmware
                // CAN_1.5.9.
                Assert.Equal((20, "TEST_DEVICE", "CAN_1.5.9"), (device.Address, device.SerialNumber, device.FirmwareString));
                FcApp.WaitFor(() => app.Do(() => app.Get<DataGridView>("dgvMeters").Rows.Count) == 1, 3000, "grid row");
            }
            using (var app = new FcApp(Production))
            {
                // Called directly, not posted: at Production level the click opens no dialog and
                // adds no device.
                app.Do(() => typeof(Control).GetMethod("OnClick", BindingFlags.Instance | BindingFlags.NonPublic)
                    .Invoke(Ctl<Label>(app, "labelAvailableDevices"), new object[] { EventArgs.Empty }));
                Assert.Empty(Manager(app).Devices);
            }
        }

        [Fact]
        public void C18_Hot_keys_do_what_their_buttons_do()
        {
            using var standIn = new StandIn(RS, CAN);
            using var app = new FcApp(Production);
            Connect(app, standIn, 2);
            var tabs = Ctl<TabControl>(app, "tabControl1");

            // Shift labels (Mono's KeyValue carries the modifier bit)
            Key(app, Keys.ShiftKey | Keys.Shift);
            // While Shift is down the clear button's text speaks of the selected devices and the
            // scan button turns light blue; releasing Shift restores the text.
            Assert.Equal("Стерти об'єм обраних\nвід запуску", app.Do(() => Ctl<Button>(app, "btDevicesClearFromStart").Text));
            Assert.Equal(Color.LightBlue, app.Do(() => Ctl<Button>(app, "btScan485").BackColor));
            Key(app, Keys.ShiftKey | Keys.Shift, up: true);
            Assert.Equal("Стерти об'єм\nвід запуску", app.Do(() => Ctl<Button>(app, "btDevicesClearFromStart").Text));

            // F-keys pick rows by their order: F2 is the second row, the CAN device at address 5.
            Key(app, Keys.F2);
            FcApp.WaitFor(() => Manager(app).SelectedDevice?.Address == 5, 3000, "F2 selects the second row");

            // Ctrl+T, Ctrl+P and Ctrl+S act on the selected device, so each effect is checked at
            // address 5.
            Key(app, Keys.Control | Keys.T);
            FcApp.WaitFor(() => (int)standIn.Device(5)["test_pulses"] == 1, 5000, "Ctrl+T test pulse");
            Key(app, Keys.Control | Keys.P);
            FcApp.WaitFor(() => LastWrite(standIn, 5) == "CMD_RESET_FROMSTART", 5000, "Ctrl+P clears from start");
            Key(app, Keys.Control | Keys.S);
            FcApp.WaitFor(() => LastWrite(standIn, 5) == "CMD_SAVE_CALIBRATION", 5000, "Ctrl+S saves");
            Key(app, Keys.Control | Keys.U);
            FcApp.WaitFor(() => app.Do(() => ChartOf(app).Series.All(s => s.Points.Count <= 2)), 5000, "Ctrl+U clears the chart");

            (Keys key, string dialog)[] dialogs =
            {
                (Keys.Control | Keys.L, "Log state"), (Keys.Control | Keys.Y, "Нова адреса"),
                (Keys.Control | Keys.I, "Оберіть лічильники"), (Keys.Control | Keys.O, "Корекція - оберіть параметри"),
            };
            foreach (var (key, title) in dialogs)
            {
                // Posted, since each key opens a dialog that the loop then waits for, checks by
                // its text and closes.
                app.Post(() => Key(app, key));
                var d = app.WaitDialog();
                Assert.Contains(title, TextOf(app, d));
                app.Post(() => d.Close());
                FcApp.WaitFor(() => !app.Do(() => d.Visible), 5000, "closed " + title);
            }

            // Ctrl+2 selects the second tab; Ctrl+1 returns to the first before Ctrl+F is tried.
            Key(app, Keys.Control | Keys.D2);
            Assert.Equal(1, app.Do(() => tabs.SelectedIndex));
            Key(app, Keys.Control | Keys.D1);
            Key(app, Keys.Control | Keys.F);
            // Ctrl+F opens the local database tab, checked by the page name.
            Assert.Equal("tabPageLocalDB", app.Do(() => tabs.SelectedTab.Name));
            Key(app, Keys.Control | Keys.D1);

            // The count of serial reads at address 3 before the rescan; a rise shows that Ctrl+R
            // scanned again.
            int scans = (int?)standIn.Device(3)["requests"]["CMD_READ_SERIAL"] ?? 0;
            app.Post(() => Key(app, Keys.Control | Keys.R));
            FcApp.WaitFor(() => ((int?)standIn.Device(3)["requests"]["CMD_READ_SERIAL"] ?? 0) > scans, 20000, "Ctrl+R rescans");
            // The rescan ends once two devices are listed again, the tabs are enabled and auto
            // update is back on.
            FcApp.WaitFor(() => app.Do(() => Ctl<Label>(app, "labelAvailableDevices").Text == "Доступні пристрої: 2" && tabs.Enabled
                && app.Get<System.Windows.Forms.Timer>("timerAutoUpdate").Enabled), 60000, "rescan ends");
            app.Do(() => Key(app, Keys.Control | Keys.E));
            // Ctrl+E disconnects; the connect button text returns to "Під'єднати".
            FcApp.WaitFor(() => app.Do(() => Ctl<Button>(app, "btComConnect").Text) == "Під'єднати", 5000, "Ctrl+E disconnects");
        }
    }
}
