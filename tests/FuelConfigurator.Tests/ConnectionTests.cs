using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using Fenvato.LLS_CRC;
using Fenvato.SerialPortHandler;
using FuelConfigurator.Device;
using FuelConfigurator.Login;
using Xunit;

namespace FuelConfigurator.Tests
{
    /// <summary>Connection tab jobs C2..C10 against the F2 stand-in, and the protocol rules they rest on.</summary>
    public class ConnectionTests
    {
        /// <summary>
        /// Specs read as address:firmware:serial; the DCAN device at address 7 draws two chart
        /// series, named with _F and _R after its serial.
        /// </summary>
        private const string RS = "3:RS_1.5.9:RS0000301", CAN = "5:CAN_1.5.9:1234567", DCAN = "7:DCAN_1.5.9:7654321";

        // ----- helpers

        /// <summary>
        /// The program as FcApp starts it. Mono's WindowsFormsSynchronizationContext posts every await continuation to ONE
        /// static control, made on the thread that first used the class (the UI thread of an earlier FcApp, gone by now):
        /// it is made again on this app's UI thread, or the program's awaits never resume.
        /// </summary>
        private static FcApp NewApp(LocalLoginManager.AccessLevel? level = null)
        {
            var app = new FcApp(level);
            app.Do(() =>
            {
                // Reading AutoInstall runs the class's static constructor first, so the field set
                // below is not reset by it afterwards.
                _ = WindowsFormsSynchronizationContext.AutoInstall;   // its static constructor has run
                var control = new Control();
                // CreateControl gives the control its handle on this app's UI thread, where posted
                // continuations will then run.
                control.CreateControl();
                // invoke_control is Mono's private static field holding the control every
                // continuation is posted through.
                typeof(WindowsFormsSynchronizationContext).GetField("invoke_control", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, control);
            });
            return app;
        }

        private static F2DevicesManager Manager(FcApp app) => app.Get<F2DevicesManager>("f2DevicesManager");

        /// <summary>Picks the stand-in's port, clicks Connect and waits for the scan (1..40) to end.</summary>
        private static void Connect(FcApp app, StandIn standIn, int expectedDevices)
        {
            app.Connect(standIn);
            WaitScan(app, expectedDevices);
        }

        /// <summary>
        /// All three must hold: the label's device count, the test-pulse button enabled and the
        /// auto-update timer running, which together mark the scan as over.
        /// </summary>
        private static void WaitScan(FcApp app, int expectedDevices)
            => FcApp.WaitFor(() => app.Do(() => app.Get<Label>("labelAvailableDevices").Text == $"Доступні пристрої: {expectedDevices}"
                    && app.Get<Button>("btTestPulse").Enabled && app.Get<System.Windows.Forms.Timer>("timerAutoUpdate").Enabled),
                60000, $"scan finding {expectedDevices} devices");

        /// <summary>A mouse click as the X11 driver delivers it (button down and up through the control's WndProc).</summary>
        private static void MouseClick(FcApp app, Control control, Point p, MouseButtons button = MouseButtons.Left)
            => app.Do(() =>
            {
                // 0x201 and 0x204 are the Windows left and right button-down messages, and down +
                // 1 is the matching button-up.
                int down = button == MouseButtons.Left ? 0x201 : 0x204;
                var wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic);
                // Y goes into the high 16 bits and X into the low 16; the point (100, 50) gives
                // (50 << 16) | 100 = 3276900.
                var lParam = (IntPtr)((p.Y << 16) | (p.X & 0xFFFF));
                wndProc.Invoke(control, new object[] { Message.Create(control.Handle, down, (IntPtr)(button == MouseButtons.Left ? 1 : 2), lParam) });
                wndProc.Invoke(control, new object[] { Message.Create(control.Handle, down + 1, IntPtr.Zero, lParam) });
            });

        private static void ClickCell(FcApp app, int row, string column)
        {
            var grid = app.Get<DataGridView>("dgvMeters");
            // Clicks the centre of the cell's display rectangle, so the grid sees a hit on that
            // row and column.
            var rect = app.Do(() => grid.GetCellDisplayRectangle(grid.Columns[column].Index, row, false));
            MouseClick(app, grid, new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2));
            // The short pause lets the grid's handlers for the click run before the test goes on.
            Thread.Sleep(100);
        }

        /// <summary>
        /// Presses only: OnKeyDown is called on the form and no key-up follows.
        /// </summary>
        private static void PressKey(FcApp app, Keys key)
            => app.Do(() => typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(app.Form, new object[] { new KeyEventArgs(key) }));

        /// <summary>Answers the next dialog: puts text into its text box (when given) and clicks its button.</summary>
        private static string AnswerDialog(FcApp app, string button, string text = null)
        {
            var dialog = app.WaitDialog();
            // Mono's message box draws its text itself (no label)
            string shown = app.TextOf(dialog) + "\n" + dialog.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(dialog);
            // Invoke runs the fill and the click on the dialog's thread and returns once they are
            // done.
            dialog.Invoke((Action)(() =>
            {
                if (text != null)
                    Ui.Find<TextBox>(dialog).Text = text;
                Ui.Click(dialog, button);
            }));
            FcApp.WaitFor(() => !app.Do(() => dialog.Visible), 5000, "dialog closed");
            return shown;
        }

        private static int Requests(StandIn standIn, int address, string cmd)
            => (int?)standIn.Device(address)["requests"][cmd] ?? 0;

        // ----- C2..C10

        [Fact]
        public void C2_Refresh_lists_a_new_port()
        {
            using var app = NewApp();
            using var standIn = new StandIn(RS);
            Assert.DoesNotContain(standIn.Port, app.Do(() => app.Get<ComboBox>("cmbComList").Items.Cast<string>().ToArray()));
            app.ClickAndWait("btComRefresh");
            FcApp.WaitFor(() => app.Do(() => app.Get<ComboBox>("cmbComList").Items.Contains(standIn.Port)), 5000, "the port in the list");
            Assert.True(app.Do(() => app.Get<Button>("btComConnect").Enabled));
        }

        [Fact]
        public void C3_Connect_scans_disconnect_and_an_unopenable_port_shows_the_error()
        {
            using var app = NewApp();
            using var standIn = new StandIn(RS, CAN);
            Connect(app, standIn, 2);
            // After a scan of two devices the port handler is open.
            Assert.True(app.Get<SerialPortHandler>("serialPortHandler").IsReady);
            Assert.Equal("Від'єднати", app.Do(() => app.Get<Button>("btComConnect").Text));

            app.Click("btComConnect");
            // Disconnecting turns the button text back to "Під'єднати", refreshes the port list
            // and disables the scan and pulse buttons.
            FcApp.WaitFor(() => app.Do(() => app.Get<Button>("btComConnect").Text == "Під'єднати" && app.Get<Button>("btComConnect").Enabled), 5000, "disconnect and the list refreshed");
            Assert.False(app.Get<SerialPortHandler>("serialPortHandler").IsReady);
            Assert.False(app.Do(() => app.Get<Button>("btScan485").Enabled || app.Get<Button>("btTestPulse").Enabled));

            app.Do(() =>
            {
                var list = app.Get<ComboBox>("cmbComList");
                list.Items.Clear();
                list.Items.Add("/dev/ttyUSB229");   // no such device
                list.SelectedIndex = 0;
            });
            app.Click("btComConnect");
            // Opening a port that cannot be opened shows an error naming it, and the handler stays
            // closed.
            Assert.Contains("Помилка відкриття '/dev/ttyUSB229'", AnswerDialog(app, "OK"));
            Assert.False(app.Get<SerialPortHandler>("serialPortHandler").IsReady);
        }

        [Fact]
        public void C4_Scan_finds_devices_with_their_data_and_Shift_scans_1_to_255()
        {
            using var app = NewApp();
            using var standIn = new StandIn(RS, DCAN, "200:CAN_1.5.9:CAN000200:pcb=2");
            Connect(app, standIn, 2);
            // The normal scan does not reach address 200, so that device is only found by the
            // Shift scan.
            Assert.Null(Manager(app).FindByAddress(200));

            app.WithShift(() => app.ClickAndWait("btScan485"));
            WaitScan(app, 3);
            foreach (var device in Manager(app).Devices)
            {
                var real = standIn.Device(device.Address);
                Assert.Equal((string)real["serial"], device.SerialNumber);
                Assert.Equal((string)real["firmware"], device.FirmwareString);
                Assert.True(device.HasAllData, device + " lacks data");
                Assert.Equal((uint)real["config"]["pulse_volume_ul"], device.pulseVolume_ul);
                Assert.Equal((uint)real["config"]["can_timeout_ms"], device.can_timeout_ms);
                Assert.Equal(real["config"]["flowmap"].Select(x => (int)x), Enumerable.Range(0, 18).Select(i => device.flowmap[i]));
                Assert.Equal(((string)real["unique_id"]).ToUpperInvariant(), device.unique_id_string);
                Assert.Equal((int)real["pcb_type"], (int)device.pcbType);
            }
            // The DCAN device reports no DCAM mode but has its volume correction data.
            Assert.Equal(DCAM_MODE.NONE, Manager(app).FindByAddress(7).dcam_mode);
            Assert.True(Manager(app).FindByAddress(7).HasDcamVolumeCorrectionData);
            var grid = app.Do(() => app.Get<DataGridView>("dgvMeters").Rows.Cast<DataGridViewRow>()
                .Select(r => $"{r.Cells["Address"].Value} {r.Cells["Firmware"].Value}").ToArray());
            // Grid rows follow address order, address and firmware in each.
            Assert.Equal(new[] { "3 RS_1.5.9", "7 DCAN_1.5.9", "200 CAN_1.5.9" }, grid);
        }

        [Fact]
        public void C5_Selecting_a_device_by_row_or_F_key_shows_it_in_the_title_and_the_settings_pages()
        {
            using var app = NewApp(LocalLoginManager.AccessLevel.Support);
            using var standIn = new StandIn(RS, CAN, DCAN);
            Connect(app, standIn, 3);
            // Row 1 is the CAN device at address 5; selecting it puts its serial, address and
            // firmware into the window title.
            ClickCell(app, 1, "SerialNumber");
            Assert.Equal(5, Manager(app).SelectedAddress);
            Assert.Contains("Пристрій: 1234567 [5]   CAN_1.5.9", app.Do(() => app.Form.Text));

            PressKey(app, Keys.F3);
            FcApp.WaitFor(() => Manager(app).SelectedAddress == 7, 3000, "F3 selects the third device");
            Assert.Contains("Пристрій: 7654321 [7]   DCAN_1.5.9", app.Do(() => app.Form.Text));

            PressKey(app, Keys.F1);
            FcApp.WaitFor(() => Manager(app).SelectedAddress == 3, 3000, "F1 selects the first device");
            // Switching tabs shows the selected device's serial and its unique id in upper case on
            // the settings page.
            app.Do(() => app.Get<TabControl>("tabControl1").SelectedTab = app.Get<TabPage>("tabPageSettings"));
            Assert.Equal("RS0000301", app.Do(() => app.Get<TextBox>("tbSerialNumber").Text));
            Assert.Contains(((string)standIn.Device(3)["unique_id"]).ToUpperInvariant(), app.Do(() => app.Get<Label>("labelUniqueID").Text));
            app.Do(() => app.Get<TabControl>("tabControl1").SelectedTab = app.Get<TabPage>("tabPageCanRs"));
            Assert.True(app.Do(() => app.Get<CheckBox>("cbCommunication_simulateDRP").Checked));   // RS device simulates DRP
        }

        [Fact]
        public void C6_Grid_toggles_chart_series_per_device_and_per_group()
        {
            using var app = NewApp();
            using var standIn = new StandIn(RS, CAN, DCAN);
            Connect(app, standIn, 3);
            var chart = app.Get<Chart>("chartFlow");
            // Four series for three devices, as the DCAN device has two.
            FcApp.WaitFor(() => app.Do(() => chart.Series.Count) == 4, 10000, "series of all devices");
            bool Shown(string name) => app.Do(() => chart.Series.FindByName(name).Enabled);
            var rows = Manager(app).DevicesWrappers;

            ClickCell(app, 2, "IsShownInChart");          // DCAN: both of its series
            // Clicking another cell makes the grid leave the check box cell and commit its value.
            ClickCell(app, 0, "Address");                 // the grid leaves the cell
            Assert.False(rows[2].IsShownInChart);
            Assert.False(Shown("7654321_F") || Shown("7654321_R"));
            Assert.True(Shown("RS0000301"));
            ClickCell(app, 2, "IsShownInChart");
            ClickCell(app, 0, "Address");
            Assert.True(rows[2].IsShownInChart && Shown("7654321_F") && Shown("7654321_R"));

            // Puts rows 0 and 1 into chart group 2 by answering the group dialog with "2"; the
            // click is posted because it opens that dialog.
            foreach (int row in new[] { 0, 1 })
            {
                app.Post(() => ClickCell(app, row, "ChartGroup"));
                AnswerDialog(app, "OK", "2");
                FcApp.WaitFor(() => rows[row].ChartGroup == 2, 3000, "group set");
            }
            // Unchecking one member of group 2 hides both its rows and their series, while the
            // DCAN row outside the group stays shown.
            ClickCell(app, 1, "IsShownInChart");
            ClickCell(app, 2, "Address");
            Assert.False(rows[0].IsShownInChart || rows[1].IsShownInChart || Shown("RS0000301") || Shown("1234567"));
            Assert.True(rows[2].IsShownInChart && Shown("7654321_F"));
        }

        [Fact]
        public void C7_Auto_update_polls_charts_rediscovers_lost_devices_and_re_asks_missing_data()
        {
            using var app = NewApp();
            using var standIn = new StandIn(RS, "5:CAN_1.5.9:1234567:flow=20");
            Connect(app, standIn, 2);
            var chart = app.Get<Chart>("chartFlow");
            // Waits for three points of the device with flow 20; the last must lie later in time
            // and read 18..22, as must the device's own flow.
            FcApp.WaitFor(() => app.Do(() => chart.Series.FindByName("1234567")?.Points.Count ?? 0) >= 3, 10000, "flow points over time");
            var points = app.Do(() => chart.Series.FindByName("1234567").Points.Select(p => (p.XValue, p.YValues[0])).ToArray());
            Assert.True(points.Last().XValue > points.First().XValue);
            Assert.InRange(points.Last().Item2, 18, 22);
            Assert.InRange(Manager(app).FindByAddress(5).Flowrate, 18, 22);

            // auto update off: the devices are not polled
            app.Do(() => app.Get<CheckBox>("checkAutoUpdate").Checked = false);
            // The pause lets any poll already under way finish; the count must then stay the same
            // over the next two seconds.
            Thread.Sleep(1500);
            int polls = Requests(standIn, 5, "CMD_GET_MIN_REQUIRED");
            Thread.Sleep(2000);
            Assert.Equal(polls, Requests(standIn, 5, "CMD_GET_MIN_REQUIRED"));
            app.Do(() => app.Get<CheckBox>("checkAutoUpdate").Checked = true);

            // missing data is asked again
            var device = Manager(app).FindByAddress(5);
            int asked = Requests(standIn, 5, "CMD_GET_UNIQUE_ID");
            // Clearing the flag makes auto update ask for the unique id again, exactly once more.
            device.HasUniqueID = false;
            FcApp.WaitFor(() => device.HasUniqueID, 10000, "unique id asked again");
            FcApp.WaitFor(() => Requests(standIn, 5, "CMD_GET_UNIQUE_ID") == asked + 1, 3000, "the stand-in asked once more");

            // lost and found again
            standIn.Send("mute 5");
            FcApp.WaitFor(() => app.Do(() => Manager(app).DevicesWrappers[1].Flowrate) == "-", 20000, "the lost device shown without data");
            int serialReads = Requests(standIn, 5, "CMD_READ_SERIAL");
            standIn.Send("unmute 5");
            // Unmuting brings the device back: the log records its rediscovery and its serial
            // number is read again.
            FcApp.WaitFor(() => app.Log.Contains("Rediscovered device on address 5"), 10000, "rediscovery");
            FcApp.WaitFor(() => Requests(standIn, 5, "CMD_READ_SERIAL") > serialReads, 5000, "the serial number read again");
            FcApp.WaitFor(() => app.Do(() => Manager(app).DevicesWrappers[1].Flowrate) != "-", 5000, "data shown again");
        }

        [Fact]
        public void C8_Test_pulse_single_and_continuous_with_Shift()
        {
            using var app = NewApp();
            using var standIn = new StandIn(RS, CAN);
            Connect(app, standIn, 2);
            ClickCell(app, 1, "Address");
            // One click on the selected CAN device sends one test pulse.
            app.ClickAndWait("btTestPulse");
            FcApp.WaitFor(() => (int)standIn.Device(5)["test_pulses"] == 1, 5000, "one test pulse");

            // With Shift the pulses keep going until the button is clicked again.
            app.WithShift(() => app.ClickAndWait("btTestPulse"));
            FcApp.WaitFor(() => (int)standIn.Device(5)["test_pulses"] >= 4, 10000, "continuous test pulses");
            app.ClickAndWait("btTestPulse");
            // The pause lets pulses in flight land; the count must then hold still, and the RS
            // device never got any.
            Thread.Sleep(1500);
            int pulses = (int)standIn.Device(5)["test_pulses"];
            Thread.Sleep(2000);
            Assert.Equal(pulses, (int)standIn.Device(5)["test_pulses"]);
            Assert.Equal(0, (int)standIn.Device(3)["test_pulses"]);
        }

        [Fact]
        public void C9_Change_address_refuses_bad_input_and_moves_the_device()
        {
            using var app = NewApp();
            using var standIn = new StandIn(RS, CAN);
            Connect(app, standIn, 2);
            ClickCell(app, 1, "Address");
            // Each bad input gives the address prompt and then its error: not a number, above 40,
            // or an address already in use.
            foreach (var (input, error) in new[] { ("abc", "'abc' не є допустимою адресою"), ("41", "Адреса 41 не підтримується"), ("3", "Пристрій з адресою 3 вже існує") })
            {
                app.Click("btChangeAddress");
                Assert.Contains("Нова адреса (1 - 40)", AnswerDialog(app, "OK", input));
                Assert.Contains(error, AnswerDialog(app, "OK"));
            }
            // None of them sent an address write to the device.
            Assert.Equal(0, Requests(standIn, 5, "CMD_WRITE_ADDRESS_V2"));

            app.Click("btChangeAddress");
            AnswerDialog(app, "OK", "12");
            FcApp.WaitFor(() => Manager(app).SelectedAddress == 12, 5000, "the device at its new address");
            Assert.NotNull(standIn.Device(12));
            Assert.Equal("1234567", (string)standIn.Device(12)["serial"]);
            // Under the comment's Client level the move is followed by exactly one save on the new
            // address.
            FcApp.WaitFor(() => Requests(standIn, 12, "CMD_SAVE_CALIBRATION") == 1, 3000, "Client level: saved at once");
            // The device is being polled again at its new address, updated within the last second.
            FcApp.WaitFor(() => Manager(app).FindByAddress(12).timeSinceLastUpdate.ElapsedMilliseconds < 1000, 5000, "polled at the new address");
        }

        [Fact]
        public void C10_Clear_from_start_selected_or_all_shown_is_recorded_in_the_local_DB()
        {
            using var app = NewApp();
            using var standIn = new StandIn(RS, CAN, DCAN);
            Connect(app, standIn, 3);
            var button = app.Get<Button>("btDevicesClearFromStart");
            var center = app.Do(() => new Point(button.Width / 2, button.Height / 2));

            ClickCell(app, 1, "Address");
            // A left click clears from start on the selected device only, and the local database
            // records it under its serial.
            MouseClick(app, button, center);
            FcApp.WaitFor(() => Requests(standIn, 5, "CMD_RESET_FROMSTART") == 1, 5000, "the selected device cleared");
            Assert.Equal(0, Requests(standIn, 3, "CMD_RESET_FROMSTART") + Requests(standIn, 7, "CMD_RESET_FROMSTART"));
            Assert.Contains("[ResetFromStart]   1234567:", app.Get<Database.LocalFileDbManager>("databaseManager").SearchForString("ResetFromStart", false));

            // Unchecking the RS row keeps it out of "all shown", so the right click clears
            // addresses 5 and 7 but not 3.
            ClickCell(app, 0, "IsShownInChart");          // RS not shown: not cleared with "all shown"
            MouseClick(app, button, center, MouseButtons.Right);
            FcApp.WaitFor(() => Requests(standIn, 7, "CMD_RESET_FROMSTART") == 1 && Requests(standIn, 5, "CMD_RESET_FROMSTART") == 2, 5000, "all shown cleared");
            // Shift with a left click also clears all shown, so address 7 is cleared a second
            // time.
            app.WithShift(() => MouseClick(app, button, center));
            FcApp.WaitFor(() => Requests(standIn, 7, "CMD_RESET_FROMSTART") == 2, 5000, "Shift: all shown cleared");
            Assert.Equal(0, Requests(standIn, 3, "CMD_RESET_FROMSTART"));
            // The CAN device's volume from start is near zero after these clears.
            Assert.True((double)standIn.Device(5)["counters"]["volume_fromstart_l"] < 0.05);
        }

        // ----- protocol rules

        [Fact]
        public void Protocol_bad_frames_are_refused_split_ones_joined_unknown_addresses_handled() => Ui.RunSta(() =>
        {
            using var pty = new PtyPair();
            // The long tick period keeps the handler's own tick from running during the test.
            using var serial = new SerialPortHandler(20000);   // its tick (which drops a half message) is called by the test
            serial.Open(pty.A, 19200).Wait();
            using var grid = new DataGridView();
            var manager = new F2DevicesManager(grid);
            var handler = new F2CommunicationHandler(serial, manager);
            int ok = 0, fail = 0;
            handler.ReceivedSuccess += (_, _) => Interlocked.Increment(ref ok);
            handler.ReceivedFail += (_, _) => Interlocked.Increment(ref fail);

            // Builds a command-20 answer from address 3: header, address, command, then four
            // 32-bit values from offset 3, the last being the 60000 ms minute only when length is
            // 20; the checksum fills the end.
            byte[] Limits(uint pulseUl, byte header = 0x23, int length = 20)
            {
                var b = new byte[length];
                b[0] = header; b[1] = 3; b[2] = 20;
                BitConverter.GetBytes(20000u).CopyTo(b, 3);
                BitConverter.GetBytes(5000u).CopyTo(b, 7);
                BitConverter.GetBytes(pulseUl).CopyTo(b, 11);
                if (length >= 20) BitConverter.GetBytes(60000u).CopyTo(b, 15);
                LlsCrcCalc.Add_LLS_CRC(b);
                return b;
            }
            // Writes bytes from the peer side and waits for the counters; the pause lets late
            // events arrive and the buffer is cleared so leftovers do not join the next frame.
            void Receive(byte[] bytes, int okExpected, int failExpected)
            {
                pty.PeerWrite(bytes);
                FcApp.WaitFor(() => ok == okExpected && fail >= failExpected, 3000, $"ok {okExpected}, fail {failExpected}");
                Thread.Sleep(50);
                handler.ClearMultiMessageBytes();
            }

            // a response from an unknown address makes the device (that is how a scan finds it)
            Receive(Limits(10000), 1, 0);
            var device = manager.FindByAddress(3);
            Assert.Equal(10000u, device.pulseVolume_ul);
            Assert.Equal(60000u, device.minute_ms);

            var wrongCrc = Limits(20000);
            // Flipping bits of the final byte spoils the checksum, so the frame fails.
            wrongCrc[19] ^= 0x5A;
            Receive(wrongCrc, 1, 1);
            Receive(Limits(20000, header: 0x24), 1, 2);             // wrong header
            Receive(Limits(20000).Take(3).ToArray(), 1, 3);         // too short
            Receive(Limits(20000, length: 19), 1, 4);               // CRC right, length wrong for the command
            // None of the four bad frames changed the device's pulse volume or added a device.
            Assert.Equal(10000u, device.pulseVolume_ul);
            Assert.Equal(1, manager.Count);

            // a response in two parts
            var full = Limits(30000);
            // The first seven bytes arrive alone; the remaining bytes then complete the frame, and
            // it applies pulse volume 30000.
            pty.PeerWrite(full.Take(7).ToArray());
            Thread.Sleep(150);
            Receive(full.Skip(7).ToArray(), 2, 5);
            Assert.Equal(30000u, device.pulseVolume_ul);

            // a DRP answer (0x3E) from an address nobody has: dropped, no device made
            var drp = new byte[] { 0x3E, 9, 6, 25, 1, 0, 0, 0, 0 };
            LlsCrcCalc.Add_LLS_CRC(drp);
            pty.PeerWrite(drp);
            Thread.Sleep(300);
            // Exactly two successes and five failures, and the DRP answer added neither.
            Assert.Equal((2, 5), (ok, fail));
            Assert.Null(manager.FindByAddress(9));
            Assert.Equal(1, manager.Count);
            handler.Dispose();
        });

        [Fact]
        public void Two_devices_with_one_serial_are_told_apart()
        {
            using var app = NewApp();
            using var standIn = new StandIn(RS, "4:CAN_1.5.9:RS0000301");
            app.Connect(standIn);
            // Two devices share one serial: a warning names it, then the second one gets the
            // serial with "_" and three digits added, the flag is cleared and it still has all its
            // data.
            Assert.Contains("однаковим серійним номером (RS0000301)", AnswerDialog(app, "OK"));
            WaitScan(app, 2);
            Assert.Equal("RS0000301", Manager(app).FindByAddress(3).SerialNumber);
            Assert.Matches(@"^RS0000301_\d{3}$", Manager(app).FindByAddress(4).SerialNumber);
            Assert.False(Manager(app).IsDevicesWithSameSerialFound);
            Assert.True(Manager(app).FindByAddress(4).HasAllData);
        }
    }
}
