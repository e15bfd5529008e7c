/*
 * Drives the whole program through FcApp against a StandIn that simulates devices on a serial
 * port, and checks each Settings-tab job both in the UI and in the device state that StandIn
 * reports as JSON. Each StandIn device is given as "address:firmware:serial[:options]". Private
 * helpers are reached by reflection with the Any flags. Helpers run every control access on the UI
 * thread through app.Do or app.Post, and answer modal dialogs with Answer, holding Shift where a
 * job has a Shift variant. The last group of tests calls Flowmap, the volume correction, the paste
 * parsers, DirectFlowProcessor and DialGauge directly to pin down the arithmetic that the jobs
 * rely on.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using FuelConfigurator.Device;
using FuelConfigurator.DirectFlowTest;
using FuelConfigurator.Login;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FuelConfigurator.Tests
{
    /// <summary>Settings tab jobs (S1..S10) against the F2 stand-in, and the rules under them.</summary>
    public class SettingsTests
    {
        /// <summary>
        /// Each device spec is address, firmware string and serial, joined by colons; these three
        /// are reused by several tests at addresses 3, 5 and 7.
        /// </summary>
        private const string RS = "3:RS_1.5.9:RS0000301", CAN = "5:CAN_1.5.9:1234567", DCAN = "7:DCAN_1.5.9:7654321";
        /// <summary>
        /// Every binding kind at once, so that private and static members of the program can be
        /// read and called by reflection.
        /// </summary>
        private const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

        // ----- helpers

        private static int _ports;

        /// <summary>A stand-in on a free one of this class's own /dev/ttyUSB251..269 (other runs may use the harness's numbers).</summary>
        private static StandIn NewStandIn(params string[] devices)
        {
            // Temporarily rewrites StandIn's static _next so the new instance takes a chosen port,
            // and the finally block restores it whatever the constructor does.
            var next = typeof(StandIn).GetField("_next", Any);
            object saved = next.GetValue(null);
            // Tries the 19 numbers 251..269 in turn, starting from an offset that moves by one on
            // each call, and picks the first with no /dev/ttyUSB node; for example, with _ports at
            // 0 and 251 in use, it gives 252. If none is free, FirstOrDefault gives 0 and 251 is
            // used.
            int free = Enumerable.Range(0, 19).Select(i => 251 + (_ports + i) % 19).FirstOrDefault(n => !File.Exists("/dev/ttyUSB" + n));
            _ports++;
            // _next is set one below the chosen number.
            next.SetValue(null, (free == 0 ? 251 : free) - 1);
            try { return new StandIn(devices); }
            finally { next.SetValue(null, saved); }
        }

        private static F2DevicesManager Manager(FcApp app) => app.Get<F2DevicesManager>("f2DevicesManager");
        private static F2Device Selected(FcApp app) => Manager(app).SelectedDevice;

        /// <summary>Program (Production unless given) connected to the stand-in, device at address selected, Settings tab open.</summary>
        private static FcApp Start(StandIn standIn, int devices, int address, LocalLoginManager.AccessLevel level = LocalLoginManager.AccessLevel.Production)
        {
            var app = new FcApp(level);
            Connect(app, standIn, devices);
            Select(app, address);
            // A Production login with a device selected must be allowed onto the Settings tab;
            // every job test starts from here.
            Assert.True(Tab(app, "tabPageSettings"));
            return app;
        }

        private static void Connect(FcApp app, StandIn standIn, int devices)
        {
            app.Connect(standIn);
            app.WaitScan(devices);
        }

        /// <summary>A scan that the program starts by itself: waits for its start, then for its end.</summary>
        private static void Rescan(FcApp app, int devices)
        {
            // First waits for the scan button to grey out, which marks the start of the scan.
            // Without this step WaitScan could see the list from the previous scan and return too
            // early.
            FcApp.WaitFor(() => !app.Do(() => app.Get<Button>("btScan485").Enabled), 10000, "rescan started");
            app.WaitScan(devices);
        }

        private static void Select(FcApp app, int address)
        {
            // The meter grid is on the Connection tab, so that tab is opened first if needed.
            if (app.Do(() => app.Get<TabControl>("tabControl1").SelectedTab != app.Get<TabPage>("tabPageConnection")))
                Tab(app, "tabPageConnection");
            app.Do(() =>
            {
                var grid = app.Get<DataGridView>("dgvMeters");
                // The grid row is taken as the index of the address in the manager's Devices list,
                // which assumes the rows follow that order.
                grid.CurrentCell = grid.Rows[Manager(app).Devices.ToList().FindIndex(d => d.Address == address)].Cells[0];
            });
            // Selection goes through the grid's own events, so the test waits for the manager to
            // report the address.
            FcApp.WaitFor(() => Manager(app).SelectedAddress == address, 5000, "selection");
        }

        /// <summary>Switches the tab as a click on it does (OnTabSwitch may refuse); true when switched.</summary>
        private static bool Tab(FcApp app, string page)
            => app.Do(() =>
            {
                var tabs = app.Get<TabControl>("tabControl1");
                tabs.SelectedTab = app.Get<TabPage>(page);
                // Reading SelectedTab back shows whether a handler refused the switch.
                return tabs.SelectedTab == app.Get<TabPage>(page);
            });

        /// <summary>Title and text of a dialog (Mono's MessageBox draws its text: read from its field).</summary>
        private static string Shown(Form dialog)
        {
            // Walks up the type chain, because the text field may be declared on a base class of
            // the dialog.
            for (var t = dialog.GetType(); t != null; t = t.BaseType)
                if (t.GetField("msgbox_text", Any) is FieldInfo f)
                    return dialog.Text + "\n" + f.GetValue(dialog);
            // For any other form, the text of all its controls is joined line by line.
            return dialog.Text + "\n" + string.Join("\n", Ui.All(dialog).Select(c => c.Text));
        }

        /// <summary>Answers the next dialog with its button; returns what it showed.</summary>
        private static string Answer(FcApp app, string button = "OK", Action<Form> fill = null)
        {
            var dialog = app.WaitDialog();
            string shown = app.Do(() => Shown(dialog));
            // Matches the first visible button by text with the mnemonic '&' removed, so "OK" also
            // matches "&OK". The fill callback runs before the click, on the UI thread.
            app.Do(() => { fill?.Invoke(dialog); Ui.All(dialog).OfType<Button>().First(b => b.Visible && b.Text.Replace("&", "") == button).PerformClick(); });
            FcApp.WaitFor(() => !app.Do(() => dialog.Visible), 5000, "dialog closed");
            return shown;
        }

        /// <summary>Clicks with Shift held until the handler has shown its dialog (or returned), then answers it.</summary>
        private static string ShiftClick(FcApp app, string control, string button = "OK", Action<Form> fill = null)
        {
            FcApp.SetShift(true);
            // Shift stays down until the dialog is open, so a handler that reads the key state
            // after some delay still sees it; the finally block releases it even if no dialog
            // comes.
            try { Click(app, control); app.WaitDialog(); }
            finally { FcApp.SetShift(false); }
            return Answer(app, button, fill);
        }

        private static Control C(FcApp app, string name) => app.Do(() => Ui.All(app.Form).First(c => c.Name == name));
        /// <summary>
        /// The click is posted and not waited on, so a handler that opens a modal dialog leaves the
        /// test free to answer it. ClickAndWait runs the click through Do and returns only when it
        /// is done.
        /// </summary>
        private static void Click(FcApp app, string name) { var c = (Button)C(app, name); app.Post(() => c.PerformClick()); }
        private static void ClickAndWait(FcApp app, string name) { var c = (Button)C(app, name); app.Do(() => c.PerformClick()); }
        private static string Text(FcApp app, string name) { var c = C(app, name); return app.Do(() => c.Text); }
        private static void Set(FcApp app, string name, string text) { var c = C(app, name); app.Do(() => c.Text = text); }
        private static void Fill(Form dialog, string text) => Ui.Find<TextBox>(dialog).Text = text;

        private static JToken Config(StandIn s, int address, string key) => s.Device(address)["config"][key];
        /// <summary>
        /// A command that was never requested has no entry and counts as 0.
        /// </summary>
        private static int Requests(StandIn s, int address, string cmd) => (int?)s.Device(address)["requests"][cmd] ?? 0;
        private static string Db(FcApp app) => File.ReadAllText(Path.Combine(app.Dir, "UserData", "actions_db.txt"));
        /// <summary>
        /// The save-to-memory button turns light green while the device has unsaved changes; this
        /// is how the tests read that state.
        /// </summary>
        private static bool Green(FcApp app, string name) { var c = C(app, name); return app.Do(() => c.BackColor == Color.LightGreen); }

        private static object Call(object target, string method, params object[] args)
            => target.GetType().GetMethod(method, Any).Invoke(target, args);

        private static F2Device Device()
        {
            // Three sensors, a 60000 ms minute and 10000 µl pulses; after the flowmap Reset, rows
            // 1..6 read 1, 2, 4, 8, 20 and 50 L/h.
            var device = new F2Device(1) { sensorCount = 3, minute_ms = 60000, pulseVolume_ul = 10000 };
            Call(device.flowmap, "Reset");
            return device;
        }

        // ----- jobs

        [Fact]
        public void S_Tab_blocked_without_device_scanning_unknown_firmware_lost_device_Shift_forces()
        {
            using var standIn = NewStandIn(RS, "9:XX_1.0.0:9999999");
            // Support level, so that the Shift override on an unknown firmware can be tested.
            using var app = new FcApp(LocalLoginManager.AccessLevel.Support);
            // With nothing connected, the switch is refused and a message box explains why.
            Assert.False(Tab(app, "tabPageSettings"));
            Assert.Contains("Пристрій не вибрано", Answer(app));

            Connect(app, standIn, 2);

            // Address 9 has the firmware "XX_1.0.0", which the program does not recognise.
            Select(app, 9);
            Assert.False(Tab(app, "tabPageSettings"));
            Assert.Contains("Функціонал пристрою невідомий", Answer(app));
            FcApp.SetShift(true);
            try { Assert.True(Tab(app, "tabPageSettings")); }
            finally { FcApp.SetShift(false); }
            Assert.Contains("Таб буде відкрито за допомогою Shift", Answer(app));

            Select(app, 3);
            // Muting address 3 stops its replies until IsLongTimeSinceLastUpdate is set, and the
            // tab is then refused as having no link.
            standIn.Send("mute 3");
            FcApp.WaitFor(() => Selected(app).IsLongTimeSinceLastUpdate, 15000, "device lost");
            Assert.False(Tab(app, "tabPageSettings"));
            Assert.Contains("Зв'язок із пристроєм відсутній", Answer(app));
            standIn.Send("unmute 3");

            // the second scan stops at its firmware warning: the scan is still running there
            app.Click("btScan485");
            Form warning = null;
            // The scan shows a modal message box about the unknown firmware and waits there, so
            // the scan is still in progress while the test goes on.
            FcApp.WaitFor(() => (warning = app.Do(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible && f.GetType().Name.Contains("MessageBox")))) != null, 30000, "firmware warning");
            Assert.Contains("невідома прошивка", app.Do(() => Shown(warning)));
            Select(app, 3);
            Assert.False(Tab(app, "tabPageSettings"));
            Form blocked = null;
            // The refusal message is the newest modal form that is neither the firmware warning
            // nor the main form.
            FcApp.WaitFor(() => (blocked = app.Do(() => Application.OpenForms.Cast<Form>().LastOrDefault(f => f != warning && f != app.Form && f.Modal && f.Visible))) != null, 10000, "tab message");
            Assert.Contains("Пристрій не вибрано", app.Do(() => Shown(blocked)));
            app.Do(() => Ui.Click(blocked, "OK"));
            FcApp.WaitFor(() => !app.Do(() => blocked.Visible), 5000, "tab message closed");
            // The log confirms that the refusal came from the running scan.
            Assert.Contains("cancelled - scan in progress", app.Log);
            app.Do(() => Ui.Click(warning, "OK"));
            // Closing the warning lets the scan finish with both devices found, and after that the
            // tab opens.
            app.WaitScan(2);
            Select(app, 3);
            Assert.True(Tab(app, "tabPageSettings"));
        }

        [Fact]
        public void S1_Info_blocks_show_the_device_data()
        {
            // Option fields add to the device spec: an RFID value of 777 on address 3, and two
            // sensors on the DCAN device at 7.
            using var standIn = NewStandIn("3:RS_1.5.9:RS0000301:rfid=777", DCAN + ":sensors=2");
            using var app = Start(standIn, 2, 3);
            // Debug blocks show nothing until their check labels are ticked.
            foreach (var name in new[] { "checkLabelDebugFuelUl", "checkLabelDebugFuelUnsaved", "checkLabelDebugWorktimeMs", "checkLabelDebugRotations", "checkLabelBlockRfidDrpTest" })
                app.Do(() => app.Get<Controls.CheckLabelBlock>(name).Checked = true);
            var expected = new (string, string)[]
            {
                ("checkLabelHallStates", @"Датчиків Холла: 3 шт\s+cтан датчиків: [01]  [01]  [01]"),
                ("checkLabelTotal", @"Об'єм за весь час:\s+\d+\.\d\d л"),
                ("checkLabelDebugImpTimes", @"Час імпульсів F:\s+\d+,\s+\d+,\s+\d+"),
                ("checkLabelDebugFuelUl", @"\d мл / оберт  F"),
                ("checkLabelDebugFuelUnsaved", @"зберігає кожні 1 000 мл"),
                ("checkLabelDebugWorktimeMs", @"Останній імпульс F: \d+ мс тому"),
                ("checkLabelDebugRotations", @"Оборотів F: \d+"),
                ("checkLabelBlockRfidDrpTest", @"Тест RFID:\s+777"),
            };
            // Each block is filled as the program polls, so each pattern is waited for, up to 10
            // s.
            foreach (var (name, pattern) in expected)
                FcApp.WaitFor(() => Regex.IsMatch(Text(app, name), pattern), 10000, name + " ~ " + pattern);

            // Beep toggles, and the button caption shows the new state.
            app.ClickAndWait("bHallBeep");
            Assert.Equal("Beep\n(on)", Text(app, "bHallBeep"));
            app.ClickAndWait("bHallBeep");
            Assert.Equal("Beep\n(off)", Text(app, "bHallBeep"));

            Select(app, 7);
            Assert.True(Tab(app, "tabPageSettings"));
            app.Do(() => app.Get<Controls.CheckLabelBlock>("checkLabelDoubleForward").Checked = true);
            FcApp.WaitFor(() => Regex.IsMatch(Text(app, "checkLabelDoubleForward"), @"камера F: \d+\.\d\d л"), 10000, "double forward");
            FcApp.WaitFor(() => Regex.IsMatch(Text(app, "checkLabelHallStates"), @"камери R: [01]  [01]  [01]"), 10000, "camera R hall states");
            // With two sensors, the third impulse time reads 0, yet a non-zero assumed flow is
            // still shown for both chambers.
            foreach (var name in new[] { "checkLabelDebugImpTimes", "checkLabelCam2DebugImpTimes" })   // two sensors: third time 0
                FcApp.WaitFor(() => Regex.IsMatch(Text(app, name), @", +0\n[\s\S]*Орієнтовний потік: +[1-9]"), 10000, name + " assumed flow");
        }

        [Fact]
        public void S2_Serial_write_refuses_length_and_duplicate()
        {
            using var standIn = NewStandIn(RS, CAN);
            using var app = Start(standIn, 2, 3);
            Set(app, "tbSerialNumber", "12345");
            Click(app, "bSerialNumberWrite");
            // Five characters are rejected before anything is sent.
            Assert.Contains("Неправильна довжина серійного номера", Answer(app));
            Set(app, "tbSerialNumber", "1234567");
            Click(app, "bSerialNumberWrite");
            // "1234567" is the serial of the CAN device at 5, so the write is refused as a
            // duplicate and the device keeps RS0000301.
            Assert.Contains("вже має серійний номер 1234567", Answer(app));
            Assert.Equal("RS0000301", (string)Config(standIn, 3, "serial"));

            Set(app, "tbSerialNumber", "RS0000999");
            ClickAndWait(app, "bSerialNumberWrite");
            FcApp.WaitFor(() => Selected(app).SerialNumber == "RS0000999", 5000, "serial read back");
            Assert.Equal("RS0000999", (string)Config(standIn, 3, "serial"));
            // A successful write leaves unsaved changes on the device, which lights the save
            // button.
            FcApp.WaitFor(() => Green(app, "btWriteToPersistentMemory"), 3000, "save-all highlighted");
            Assert.Contains("SetSerial => RS0000999", Db(app));
            // Surrounding spaces are trimmed before the serial is written.
            Set(app, "tbSerialNumber", " RS0000998 ");
            ClickAndWait(app, "bSerialNumberWrite");
            FcApp.WaitFor(() => Selected(app).SerialNumber == "RS0000998", 5000, "trimmed serial read back");
            Assert.Equal("RS0000998", (string)Config(standIn, 3, "serial"));
        }

        [Fact]
        public void S3_Calibration_table_read_write_reset_copy_paste_notes()
        {
            using var standIn = NewStandIn(RS);
            using var app = Start(standIn, 1, 3);
            var standard = standIn.Device(3)["config"]["flowmap"].ToString();

            Set(app, "tbFlowCalibration11", "1.5");
            Set(app, "tbFlowCalibration12", "10500");
            ClickAndWait(app, "btCalibrationTableWrite");
            // Row 1 is stored per sensor: flow 1.5 gives 36000 / 1.5 / 3 = 8000, and the
            // coefficient 10500 gives 10500 / 3 = 3500.
            FcApp.WaitFor(() => (int)Config(standIn, 3, "flowmap")[0] == 8000 && (int)Config(standIn, 3, "flowmap")[1] == 3500, 5000, "row 1 written");
            Assert.Contains("CalibrationWrite (low) => 1.50\t10500", Db(app));
            // A wrong value is typed into the box first, so a later "1.50" proves the table was
            // read back from the device.
            Set(app, "tbFlowCalibration11", "9");
            ClickAndWait(app, "btCalibrationTableRead");
            FcApp.WaitFor(() => Text(app, "tbFlowCalibration11") == "1.50", 5000, "table re-read");

            // Row 1's flow may not exceed row 2's; the write is refused and flowmap[0] stays 8000.
            Set(app, "tbFlowCalibration11", "3");   // above row 2
            Click(app, "btCalibrationTableWrite");
            Assert.Contains("менший за попередній", Answer(app));
            Assert.Equal(8000, (int)Config(standIn, 3, "flowmap")[0]);

            Set(app, "tbFlowCalibration11", "1.50");
            ClickAndWait(app, "btCalibrationTableCopy");
            string copied = app.Do(() => Clipboard.GetText());
            // The clipboard text starts with a title line containing the serial, then
            // tab-separated values, with thousands grouped by a space.
            Assert.StartsWith("Калібровочна таблиця, S/N RS0000301, розрідження\r\n1.50\t10 500\t", copied);
            Set(app, "tbFlowCalibration11", "7");
            ClickAndWait(app, "btCalibrationTablePaste");
            Assert.Equal("1.50", Text(app, "tbFlowCalibration11"));
            app.Do(() => Clipboard.SetText("1.5 x 3"));
            Click(app, "btCalibrationTablePaste");
            // Text that is neither 12 nor 18 values is rejected.
            Assert.Contains("12- or 18-part", Answer(app));

            // Shift: named note (+ image), then load it; a missing name is asked again
            ShiftClick(app, "btCalibrationTableCopy", fill: d => { Fill(d, "cam-A1"); Ui.Find<CheckBox>(d).Checked = true; });
            Assert.Contains("10 500", File.ReadAllText(Path.Combine(app.Dir, "UserData", "Notes", "cam-A1.txt")));
            Assert.True(File.Exists(Path.Combine(app.Dir, "Images", "cam-A1.jpg")));
            Set(app, "tbFlowCalibration11", "7");
            ShiftClick(app, "btCalibrationTablePaste", fill: d => Fill(d, "nope"));
            // An unknown name gets a message and the name is asked for again, in the same answer.
            Assert.Contains("Вказаного файлу не існує", Answer(app, fill: d => Fill(d, "cam-A1")));
            Assert.Equal("1.50", Text(app, "tbFlowCalibration11"));

            // Shift: standard table written and re-read
            Assert.Contains("стандартну", ShiftClick(app, "btCalibrationTableRead"));
            FcApp.WaitFor(() => Config(standIn, 3, "flowmap").ToString() == standard, 5000, "standard table written");
            FcApp.WaitFor(() => Text(app, "tbFlowCalibration11") == "1.00", 5000, "standard table shown");
            Assert.Contains("CalibrationReset", Db(app));

            Click(app, "btCalibrationTableShowTime");
            // The times dialog shows row 1 as 12000 (36000 / 1 L/h / 3) and 3567 for both
            // coefficients (10700 / 3, rounded).
            Assert.Matches(@"Час датчика.*\n12000\s+3567\s+3567", Answer(app));
            FcApp.SetShift(true);
            // With Shift, the same button opens a chart and repeatedly sends CMD_TEST_FLOWMAP.
            try { ClickAndWait(app, "btCalibrationTableShowTime"); }
            finally { FcApp.SetShift(false); }
            FcApp.WaitFor(() => app.Do(() => app.Get<Form>("chartForm")?.Visible == true), 10000, "flowmap test chart");
            FcApp.WaitFor(() => Requests(standIn, 3, "CMD_TEST_FLOWMAP") > 80, 30000, "flowmap test requests");
        }

        [Fact]
        public void S4_Limits_apply_refuses_pulse_not_multiple_of_10_ml()
        {
            using var standIn = NewStandIn(RS);
            using var app = Start(standIn, 1, 3);
            Set(app, "tbLimitSettingsPulseVolume", "15");
            Click(app, "btLimitSettingsApply");
            // 15 ml is not a multiple of 10 ml, so nothing is written and both the device and the
            // program keep 10000 µl.
            Assert.Contains("кратний 10 мл", Answer(app));
            Assert.Equal(10000, (int)Config(standIn, 3, "pulse_volume_ul"));
            Assert.Equal(10000u, Selected(app).pulseVolume_ul);

            Set(app, "tbLimitSettingsInactiveTime", "25000");
            Set(app, "tbThresholdFlow", "6.0");
            Set(app, "tbLimitSettingsPulseVolume", "20");
            ClickAndWait(app, "btLimitSettingsApply");
            // Values are entered in ml and L/h but stored scaled by 1000: 20 ml becomes 20000 µl,
            // and 6.0 becomes 6000.
            FcApp.WaitFor(() => (int)Config(standIn, 3, "pulse_volume_ul") == 20000, 5000, "limits written");
            Assert.Equal(25000, (int)Config(standIn, 3, "max_time_inactive_ms"));
            Assert.Equal(6000, (int)Config(standIn, 3, "threshold_flow"));
            Assert.Contains("SetLimit =>", Db(app));

            Set(app, "tbLimitSettingsInactiveTime", "1");
            ClickAndWait(app, "btLimitSettingsRead");
            // Values read back are shown with thousands grouped by a space, as "25 000".
            FcApp.WaitFor(() => Text(app, "tbLimitSettingsInactiveTime") == "25 000", 5000, "limits read back");
        }

        [Fact]
        public void S5_Direction_and_pressure_mode_written_CAN_157_rescanned()
        {
            using var standIn = NewStandIn(RS, "5:CAN_1.5.7:1234567", "9:RS_1.5.9:000000000");
            using var app = Start(standIn, 3, 9);
            // The device at 9 has the serial 000000000, and its general settings group is
            // disabled.
            Assert.False(app.Do(() => app.Get<GroupBox>("gbGeneralSettings").Enabled));   // default serial
            Select(app, 3);
            Assert.True(Tab(app, "tabPageSettings"));
            app.Do(() => { app.Get<RadioButton>("rbFlowDirectionReverse").Checked = true; app.Get<RadioButton>("rbPressureModeHigh").Checked = true; });
            ClickAndWait(app, "bGeneralSettingsWrite");
            // Reverse direction is stored as -1, and high pressure mode as flowmap_used 1.
            FcApp.WaitFor(() => (int)Config(standIn, 3, "cam1_direction") == -1 && (int)Config(standIn, 3, "flowmap_used") == 1, 5000, "flags written");
            ClickAndWait(app, "bGeneralSettingsWrite");   // nothing changed: not sent again
            Assert.Contains("are same as on device", app.Log);
            // A second write with nothing changed is skipped, so the device counts a single flags
            // request.
            Assert.Equal(1, Requests(standIn, 3, "CMD_WRITE_FLAGS_V2"));

            Select(app, 5);
            Assert.True(Tab(app, "tabPageSettings"));
            app.Do(() => app.Get<RadioButton>("rbPressureModeHigh").Checked = true);
            ClickAndWait(app, "bGeneralSettingsWrite");
            // After this write to CAN_1.5.7, the program starts a rescan by itself, and the device
            // turns up again at address 21, still found by its serial.
            Rescan(app, 3);
            Assert.Equal(21, (int)Config(standIn, 21, "address"));
            Assert.NotNull(Manager(app).FindBySerial("1234567"));
            Assert.Equal(21, Manager(app).FindBySerial("1234567").Address);
        }

        [Fact]
        public void S6_Timer_calibration_shows_the_new_minute()
        {
            using var standIn = NewStandIn(RS);
            using var app = Start(standIn, 1, 3);
            Click(app, "bCalibrateInternalTimer");
            // Calibration takes a long time; the box leaves its initial "60 000" once a new minute
            // is known.
            FcApp.WaitFor(() => Text(app, "tbCalibratedMinute") != "60 000", 45000, "new minute");
            int minute = (int)Config(standIn, 3, "minute_ms");
            // The measured minute must lie within 200 ms of 60000.
            Assert.InRange(minute, 59800, 60200);
            Assert.Equal(minute, int.Parse(Text(app, "tbCalibratedMinute").Replace(" ", "")));
            // The tab control is disabled during calibration and comes back afterwards.
            FcApp.WaitFor(() => app.Do(() => app.Get<TabControl>("tabControl1").Enabled), 5000, "tabs back");
            FcApp.WaitFor(() => Green(app, "btWriteToPersistentMemory"), 3000, "unsaved minute");

            Click(app, "bCalibrateInternalTimer");   // calibrated already: asked first
            Assert.Contains("Провести повторну калібровку", Answer(app, "Cancel"));
            // Cancelling the repeat prompt sends no second start request.
            Assert.Equal(1, Requests(standIn, 3, "CMD_MINUTEMARK_START"));
        }

        [Fact]
        public void S7_Persistent_save_and_button_state()
        {
            using var standIn = NewStandIn(RS);
            using var app = Start(standIn, 1, 3);
            Assert.False(Green(app, "btWriteToPersistentMemory"));
            Set(app, "tbLimitSettingsInactiveTime", "30000");
            ClickAndWait(app, "btLimitSettingsApply");
            FcApp.WaitFor(() => (bool)standIn.Device(3)["unsaved_changes"] && Green(app, "btWriteToPersistentMemory"), 5000, "unsaved");
            ClickAndWait(app, "btWriteToPersistentMemory");
            FcApp.WaitFor(() => !(bool)standIn.Device(3)["unsaved_changes"], 5000, "saved");
            // Saving copies the live value into the device's saved set and clears its unsaved
            // flag.
            Assert.Equal(30000, (int)standIn.Device(3)["saved"]["max_time_inactive_ms"]);
            FcApp.WaitFor(() => !Green(app, "btWriteToPersistentMemory"), 3000, "button back");

            app.Do(() => app.Get<RadioButton>("rbFlowDirectionReverse").Checked = true);   // a general-settings write (flags V2)
            ClickAndWait(app, "bGeneralSettingsWrite");
            // A flags V2 write also leaves unsaved changes, which lights the button again.
            FcApp.WaitFor(() => Green(app, "btWriteToPersistentMemory"), 5000, "unsaved flags");
        }

        [Fact]
        public void S8_Reboot_re_reads_and_with_Shift_rescans()
        {
            using var standIn = NewStandIn(RS, CAN);
            using var app = Start(standIn, 2, 3);
            Set(app, "tbLimitSettingsInactiveTime", "33000");
            ClickAndWait(app, "btLimitSettingsApply");
            FcApp.WaitFor(() => (int)Config(standIn, 3, "max_time_inactive_ms") == 33000, 5000, "unsaved limit");

            Click(app, "btRebootDevice");
            Assert.Contains("перезавантажити", Answer(app, "Cancel"));
            // Cancelling the prompt leaves the device un-rebooted.
            Assert.Equal(0, (int)standIn.Device(3)["reboots"]);

            Click(app, "btRebootDevice");
            Answer(app);
            // The unsaved 33000 is gone after the reboot, and the re-read shows the saved 20 000.
            FcApp.WaitFor(() => Text(app, "tbLimitSettingsInactiveTime") == "20 000" && Selected(app).SerialNumber == "RS0000301", 15000, "re-read after reboot");
            Assert.Equal(1, (int)standIn.Device(3)["reboots"]);

            // Shift adds a rescan after the reboot; afterwards the program returns to the Settings
            // tab with address 3 still selected.
            ShiftClick(app, "btRebootDevice");
            Rescan(app, 2);
            Assert.Equal(2, (int)standIn.Device(3)["reboots"]);
            FcApp.WaitFor(() => app.Do(() => app.Get<TabControl>("tabControl1").SelectedTab == app.Get<TabPage>("tabPageSettings")), 10000, "back on settings");
            Assert.Equal(3, Manager(app).SelectedAddress);
        }

        [Fact]
        public void S9_Work_resource_clear_selected_and_chosen()
        {
            using var standIn = NewStandIn(RS, CAN);
            using var app = Start(standIn, 2, 3);
            // Waits until the device has counted some volume, so the reset can be seen in the
            // counters.
            FcApp.WaitFor(() => (double)standIn.Device(3)["counters"]["volume_total_l"] > 0.05, 10000, "some volume");
            Click(app, "btWorkResourceClear");
            Assert.Contains("cтерти ресурс роботи", Answer(app, "Cancel"));
            Assert.Equal(0, Requests(standIn, 3, "CMD_SAVE_RESET_ALL"));
            Click(app, "btWorkResourceClear");
            Answer(app);
            FcApp.WaitFor(() => Requests(standIn, 3, "CMD_SAVE_RESET_ALL") == 1, 5000, "reset sent");
            Assert.True((double)standIn.Device(3)["counters"]["volume_total_l"] < 0.05);

            // The Shift dialog lists the devices with check boxes. Checking only the second one,
            // which the dialog shows with serial 1234567, resets the CAN device at 5 and leaves
            // the count at 3 unchanged.
            string shown = ShiftClick(app, "btWorkResourceClear", fill: d => Ui.All(d).OfType<CheckBox>().ElementAt(1).Checked = true);
            Assert.Contains("1234567", shown);
            FcApp.WaitFor(() => Requests(standIn, 5, "CMD_SAVE_RESET_ALL") == 1, 5000, "reset of the chosen");
            Assert.Equal(1, Requests(standIn, 3, "CMD_SAVE_RESET_ALL"));
        }

        [Fact]
        public void S10_Hall_test_window_shows_the_stream_and_closes_itself()
        {
            using var standIn = NewStandIn(RS, "5:CAN_1.5.5:1234567");
            using var app = Start(standIn, 2, 5);
            Click(app, "bSwitchToHallTestMode");
            // CAN_1.5.5 is below the required firmware version, so the test mode is refused.
            Assert.Contains("1.5.6 або вище", Answer(app));

            Select(app, 3);
            Assert.True(Tab(app, "tabPageSettings"));
            Click(app, "bSwitchToHallTestMode");
            Assert.Contains("30 секунд", Answer(app));
            // After the 30-second notice is answered, the program opens DirectFlowForm and the
            // device starts streaming.
            var form = (DirectFlowForm)app.WaitDialog();
            FcApp.WaitFor(() => (bool)standIn.Device(3)["realtime"], 5000, "stream started");
            Control Part(string name) => app.Do(() => Ui.All(form).First(c => c.Name == name));
            FcApp.WaitFor(() => app.Do(() => Part("lHall1").Text + Part("lHall2").Text + Part("lHall3").Text).Contains(": 1 "), 10000, "a hall sensor on");
            // The smoothed flow of the stream must show between 35 and 45 L/h.
            FcApp.WaitFor(() => Regex.IsMatch(app.Do(() => Part("lSmoothedFlow").Text), @"потік: (3[5-9]|4[0-5])\.\d л/год"), 10000, "flow of the stream");
            Assert.Matches(@"Отримано байтів: [1-9]\d*", app.Do(() => Part("lReceived").Text));
            // The form closes by itself, within 45 s.
            FcApp.WaitFor(() => app.Do(() => form.IsDisposed || !form.Visible), 45000, "form closed itself");
            Assert.Equal(1, Requests(standIn, 3, "CMD_SWITCH_TO_REALTIME"));
            // While the stream runs, the minimum send priority is raised; it must drop back to Low
            // so that polling goes on.
            FcApp.WaitFor(() => app.Get<Fenvato.SerialPortHandler.SerialPortHandler>("serialPortHandler").MinMessagePriority == Fenvato.SerialPortHandler.MessagePriority.Low, 5000, "polling allowed again");
        }

        // ----- rules under the jobs

        [Fact]
        public void Flowmap_bytes_rows_parts_closest_row_and_reset()
        {
            var device = Device();
            Assert.Equal(new[] { 1f, 2f, 4f, 8f, 20f, 50f }, Enumerable.Range(1, 6).Select(device.flowmap.GetFlowInRow));
            // 10700 / 3 = 3566.67, stored as 3567, and read back as 3567 × 3 = 10701.
            Assert.Equal(10701, device.flowmap.GetCoeffInRow(1, false));   // 10700 / 3 sensors, rounded
            Assert.Equal(12000, device.flowmap[0]);                          // 36000 (one unit) / 1 L/h / 3
            var d20 = Device();
            d20.pulseVolume_ul = 20000;
            // Doubling the pulse volume doubles the flow computed from the same stored times.
            Assert.Equal(2f, d20.flowmap.GetFlowInRow(1));                   // same times, 20 ml pulses

            device.flowmap.SetFlowInRow(2, -2.5f);
            device.flowmap.SetCoeffInRow(2, true, 11000);
            // Setting a negative flow still stores it as 2.5.
            Assert.Equal(2.5f, device.flowmap.GetFlowInRow(2));
            // 11000 / 3 rounds to 3667 per sensor, which reads back as 11001.
            Assert.Equal(11001, device.flowmap.GetCoeffInRow(2, true));

            var copy = Device();
            // Each part holds six values, two rows of three (time, low coefficient, high
            // coefficient). Part p starts at flowmap[(p - 1) × 6] and is written here after a
            // 3-byte offset.
            for (int part = 1; part <= 3; part++)
            {
                var bytes = new byte[3 + Flowmap.PART_SIZE_BYTES];
                device.flowmap.WriteToBytesArray(bytes, 3, part);
                copy.flowmap.ReadFromBytesArray(bytes, 3, part);
                Assert.Equal(device.flowmap[(part - 1) * 6], BitConverter.ToInt32(bytes, 3));
            }
            Assert.Equal(device.flowmap.ToDbString(), copy.flowmap.ToDbString());
            // Part 0 is out of range, as is a 20-byte buffer that is too short for part 1, and row
            // 7.
            Assert.Throws<ArgumentOutOfRangeException>(() => device.flowmap.WriteToBytesArray(new byte[30], 0, 0));
            Assert.Throws<ArgumentOutOfRangeException>(() => device.flowmap.ReadFromBytesArray(new byte[20], 0, 1));
            Assert.Throws<ArgumentOutOfRangeException>(() => device.flowmap.GetFlowInRow(7));
            Assert.Equal(new[] { 1, 1, 2, 2, 3, 3 }, Enumerable.Range(1, 6).Select(Flowmap.GetPartFromRow));
            // A device whose sensorCount was never set cannot compute flows.
            Assert.Throws<ArgumentException>(() => new F2Device(1) { minute_ms = 60000, pulseVolume_ul = 10000 }.flowmap.GetFlowInRow(1));

            var reset = Device();
            // The result is a 1-based row: 7 L/h is closest to row 4 (8 L/h), and 30 L/h is closer
            // to row 5 (20) than to row 6 (50).
            Assert.Equal(4, (int)Call(reset.flowmap, "FindClosestFlowIndex", 7.0));
            Assert.Equal(5, (int)Call(reset.flowmap, "FindClosestFlowIndex", 30.0));
        }

        [Fact]
        public void Flowmap_validation_branches()
        {
            (bool ok, string shown) Validate(Action<F2Device> spoil, string button = "OK", bool warn = true)
            {
                var device = Device();
                spoil(device);
                bool ok = false;
                string shown = null;
                // Flowmap.Validate blocks while its message box is open, so it runs on an STA
                // thread. A WinForms timer on that thread finds the modal box, records its text,
                // clicks the chosen button and then stops.
                Ui.RunSta(() =>
                {
                    using var timer = new Timer { Interval = 100 };   // answers the message box (none is left waiting)
                    timer.Tick += (_, _) =>
                    {
                        var d = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                        if (d == null) return;
                        timer.Stop();
                        shown = Shown(d);
                        Ui.Click(d, button);
                    };
                    timer.Start();
                    ok = Flowmap.Validate(device, showUnusualValueWarning: warn);
                });
                return (ok, shown);
            }

            // An untouched table passes with no dialog at all.
            Assert.Equal((true, (string)null), Validate(_ => { }));
            var falling = Validate(d => d.flowmap.SetFlowInRow(3, 1.5f));
            Assert.False(falling.ok);
            Assert.Contains("Потік 1.5 у рядку 3 менший за попередній (має бути більше 2)", falling.shown);
            Assert.Contains("надто малий", Validate(d => d.flowmap.SetFlowInRow(1, 0.001f)).shown);
            // flowmap[9] is the first value of row 4 (three values per row), so zeroing it breaks
            // that row's flow.
            Assert.Contains("Хибний потік у рядку 4", Validate(d => d.flowmap[9] = 0).shown);
            var zero = Validate(d => d.flowmap.SetCoeffInRow(2, true, 0));
            Assert.False(zero.ok);
            Assert.Contains("Нульовий коефіцієнт в рядку 2", zero.shown);
            var unusual = Validate(d => d.flowmap.SetCoeffInRow(5, false, 7000), "Cancel");
            Assert.False(unusual.ok);
            // 7000 is stored as 2333 per sensor and shown as 2333 × 3 = 6999, outside the usual
            // range. Cancel fails the check, and OK accepts the value.
            Assert.Contains("Значення 6999 в рядку 5 за звичайними межами", unusual.shown);
            Assert.True(Validate(d => d.flowmap.SetCoeffInRow(5, false, 7000), "OK").ok);
            Assert.Equal((true, (string)null), Validate(d => d.flowmap.SetCoeffInRow(5, false, 5000)));      // 4000..6200 is usual
            // With warnings off, the same unusual value passes silently.
            Assert.Equal((true, (string)null), Validate(d => d.flowmap.SetCoeffInRow(5, false, 7000), warn: false));
        }

        [Fact]
        public void VolumeCorrection_permille_clamped_double_cam_only()
        {
            var dcan = new F2Device(7) { FirmwareString = "DCAN_1.5.9" };
            object vc = typeof(F2Device).GetField("volumeCorrection", Any).GetValue(dcan);
            // Coefficients are stored in permille and clamped: 1.2346 becomes 1235, 0.1 is raised
            // to 500 and 9 is cut to 1500. Rows 4..6, never set, are written as 0.
            Call(vc, "SetCoeffInRow", 1, 1.2346f);
            Call(vc, "SetCoeffInRow", 2, 0.1f);
            Call(vc, "SetCoeffInRow", 3, 9f);
            var bytes = new byte[16];
            Call(vc, "WriteToBytesArray", bytes, 3);
            Assert.Equal(new ushort[] { 1235, 500, 1500, 0, 0, 0 }, Enumerable.Range(0, 6).Select(i => BitConverter.ToUInt16(bytes, 3 + 2 * i)));
            // Offset 13 = 3 + 2 × 5, so 980 lands in row 6 and reads back as 0.98.
            BitConverter.GetBytes((ushort)980).CopyTo(bytes, 13);
            Call(vc, "ReadFromBytesArray", bytes, 3);
            Assert.Equal(0.98f, (float)Call(vc, "GetCoeffInRow", 6));
            // Six 2-byte values from offset 3 need 15 bytes, so a 12-byte array fails.
            Assert.Throws<TargetInvocationException>(() => Call(vc, "ReadFromBytesArray", new byte[12], 3));

            var rs = new F2Device(3) { FirmwareString = "RS_1.5.9" };
            object rsVc = typeof(F2Device).GetField("volumeCorrection", Any).GetValue(rs);
            Call(rsVc, "SetCoeffInRow", 1, 1.2f);
            // On an RS device the coefficient stays 1, since the correction is only used on
            // double-chamber firmware.
            Assert.Equal(1f, (float)Call(rsVc, "GetCoeffInRow", 1));
        }

        [Fact]
        public void Paste_formats_12_18_parts_and_bar_lines()
        {
            using var app = new FcApp(LocalLoginManager.AccessLevel.Production);
            string Row(int row) => string.Join(" | ", new[] { 1, 2, 3 }.Select(col => Text(app, $"tbFlowCalibration{row}{col}")));

            // With 12 values, as flow and coefficient pairs, the one coefficient fills both
            // columns.
            app.Call("CalibrationTableFromText", "1\t10700\t2\t10400\t4\t10200\t8\t10100\t20\t10100\t50\t10000");
            Assert.Equal("1.00 | 10 700 | 10 700", Row(1));
            Assert.Equal("50.00 | 10 000 | 10 000", Row(6));
            // With 18 values, each row gets its flow and separate low and high coefficients; row 3
            // reads 3.5, 10003 and 11003.
            app.Call("CalibrationTableFromText", string.Join("\t", Enumerable.Range(1, 6).SelectMany(r => new[] { $"{r}.5", $"{10000 + r}", $"{11000 + r}" })));
            Assert.Equal("3.50 | 10 003 | 11 003", Row(3));
            var wrong = Assert.ThrowsAny<Exception>(() => app.Call("CalibrationTableFromText", "1\t2\t3"));
            Assert.Contains("(current=3)", wrong.ToString());

            // two lines of three "flow<TAB>coeff" blocks: rows 1,3,5 above rows 2,4,6
            var args = new object[] { "1.00\t10700 | 4.00\t10200 | 20.00\t10100\n2.00\t10400 | 8.00\t10100 | 50.00\t10100" };
            // The regenerated string comes back through args[0]; the blocks of both lines are
            // interleaved into row order 1..6.
            app.Call("RegenerateFormattedFlowString", args);
            Assert.Equal("1.00\t10700\t2.00\t10400\t4.00\t10200\t8.00\t10100\t20.00\t10100\t50.00\t10100", args[0]);
        }

        [Fact]
        public void DirectFlowProcessor_hall_states_impulse_times_flow()
        {
            var p = new DirectFlowProcessor();
            // The packet is a 3-byte little-endian time in ms, then the state byte, then a zero
            // byte.
            byte[] Packet(uint ms, byte state) => new byte[] { (byte)ms, (byte)(ms >> 8), (byte)(ms >> 16), state, 0 };

            // A single byte is taken as a bare state: 0x01 sets sensor 2, and 0x12 sets sensors 1
            // and 3.
            p.ProcessData(new byte[] { 0x01 });
            Assert.Equal((0, 1, 0), (p.Hall1.State, p.Hall2.State, p.Hall3.State));
            p.ProcessData(new byte[] { 0x12 });
            Assert.Equal((1, 0, 1), (p.Hall1.State, p.Hall2.State, p.Hall3.State));

            p = new DirectFlowProcessor();
            p.ProcessData(Packet(100, 0x10));
            p.ProcessData(Packet(400, 0x01));
            // At 450 no sensor is on, so it adds no impulse; sensor 3 at 700 measures 300 ms from
            // sensor 2 at 400.
            p.ProcessData(Packet(450, 0x00));        // between the sensors: no impulse
            p.ProcessData(Packet(700, 0x02));
            p.ProcessData(Packet(1000, 0x10));
            Assert.Equal(1000u, p.CurrentTime);
            Assert.Equal((300u, 300u, 300u), (p.Hall1.ImpTime, p.Hall2.ImpTime, p.Hall3.ImpTime));
            // 36000 / (3 × 300 ms) = 40 L/h.
            Assert.Equal(40f, p.MomentaryFlow, 3);   // 36000 / (3 x 300 ms)
            Assert.InRange(p.SmoothedFlow, 41f, 50f);   // still lags behind the first, faster impulses
            for (uint t = 1300; t < 30000; t += 300)
                p.ProcessData(Packet(t, new byte[] { 0x01, 0x02, 0x10 }[(t / 300 - 4) % 3]));
            Assert.Equal(40f, p.SmoothedFlow, 2);

            // the gauge's needle at its minimum lies on the first tick (-50°), here with the default 0..100 by 10
            using var gauge = new DialGauge { Text = "0", Size = new Size(200, 200) };
            using var image = new Bitmap(200, 200);
            Ui.RunSta(() => gauge.DrawToBitmap(image, new Rectangle(0, 0, 200, 200)));
            // The centre is (100, 161). The point (54, 122) is 46 px left and 39 px up, about 60
            // px away at about -50° from vertical, so it lies on the needle.
            Assert.Equal(Color.Black.ToArgb(), image.GetPixel(100 - 46, 161 - 39).ToArgb());   // 60 px out from the centre
        }
    }
}
