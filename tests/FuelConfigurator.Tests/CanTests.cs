/*
 * The tests drive the FuelConfigurator window through FcApp against a StandIn and check both the
 * UI and the StandIn's per-device JSON (config, saved, requests, last_write). Each test builds its
 * own StandIn and app. Start then connects, waits for the scan and selects an address, in that
 * order, before any tab is used. Control reads and writes go through app.Do so that they run on
 * the UI thread. Dialogs are closed with Answer, and effects on the device are polled with
 * FcApp.WaitFor because writes arrive asynchronously.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using FuelConfigurator.Device;
using FuelConfigurator.Login;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FuelConfigurator.Tests
{
    /// <summary>CAN/RS tab (R1, R2) and DoubleCAN tab (D1..D3) jobs against the F2 stand-in, and the rules they rest on.</summary>
    public class CanTests
    {
        /// <summary>
        /// Device descriptions handed to StandIn; the tests select the RS one at address 3, CAN at
        /// 5 and DCAN at 7.
        /// </summary>
        private const string RS = "3:RS_1.5.9:RS0000301", CAN = "5:CAN_1.5.9:1234567", DCAN = "7:DCAN_1.5.9:7654321";

        // ----- helpers

        private static F2DevicesManager Manager(FcApp app) => app.Get<F2DevicesManager>("f2DevicesManager");

        /// <summary>Starts the program (Support unless given), connects to the stand-in and selects the device at address.</summary>
        private static FcApp Start(StandIn standIn, int devices, int address, LocalLoginManager.AccessLevel level = LocalLoginManager.AccessLevel.Support)
        {
            // Created outside the try so that the catch can dispose it when connecting, scanning
            // or selecting fails.
            var app = new FcApp(level);
            try
            {
                app.Connect(standIn);
                app.WaitScan(devices);
                Select(app, address);
                return app;
            }
            catch
            {
                try { app.Dispose(); } catch (TimeoutException) { }   // a dialog left open (e.g. the firmware check) holds the window
                throw;
            }
        }

        private static void Select(FcApp app, int address)
        {
            app.Do(() =>
            {
                var grid = app.Get<DataGridView>("dgvMeters");
                // The row index comes from the order of Manager.Devices, so the grid rows must
                // follow that order; an absent address gives -1, and Rows[-1] throws.
                int row = Manager(app).Devices.ToList().FindIndex(d => d.Address == address);
                grid.CurrentCell = grid.Rows[row].Cells[0];
            });
            // Setting CurrentCell only starts the selection; the manager's SelectedAddress is
            // polled for up to 5 s.
            FcApp.WaitFor(() => Manager(app).SelectedAddress == address, 5000, "selection");
        }

        /// <summary>Switches the tab as a click on it does (OnTabSwitch may refuse); true when switched.</summary>
        private static bool Tab(FcApp app, string page)
            => app.Do(() =>
            {
                var tabs = app.Get<TabControl>("tabControl1");
                tabs.SelectedTab = app.Get<TabPage>(page);
                // A refused switch leaves another tab selected, so the comparison returns false.
                return tabs.SelectedTab == app.Get<TabPage>(page);
            });

        /// <summary>Answers the next dialog with its button; returns the text it showed.</summary>
        private static string Answer(FcApp app, string button = "OK")
        {
            var dialog = app.WaitDialog();
            // When the reflected field is missing, its null value adds nothing to the string, so
            // only TextOf's text and the newline remain.
            string shown = app.TextOf(dialog) + "\n" + app.Do(() => dialog.GetType()   // Mono's MessageBox draws its text itself
                .GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(dialog));
            // The click runs on the dialog's own thread via Invoke, and the dialog is then polled
            // until hidden so that the next step doesn't race its closing.
            dialog.Invoke((Action)(() => Ui.Click(dialog, button)));
            FcApp.WaitFor(() => !app.Do(() => dialog.Visible), 5000, "dialog closed");
            return shown;
        }

        private static T Ctl<T>(FcApp app, string name) where T : Control => app.Get<T>(name);
        private static string Text(FcApp app, string name) => app.Do(() => app.Get<Control>(name).Text);
        private static JToken Config(StandIn standIn, int address, string key) => standIn.Device(address)["config"][key];
        /// <summary>Clicks a write button that must send nothing (the stand-in's state is written at once after a write).</summary>
        private static void AssertNothingWritten(FcApp app, StandIn standIn, int address, string button)
        {
            string before = standIn.Device(address)["last_write"]?.ToString();
            app.ClickAndWait(button);
            // The pause gives any write the button might send time to reach the StandIn before
            // last_write is compared.
            System.Threading.Thread.Sleep(500);
            Assert.Equal(before, standIn.Device(address)["last_write"]?.ToString());
        }

        /// <summary>
        /// A command that was never asked has no entry; the int? cast then yields null and the
        /// count is 0.
        /// </summary>
        private static int Requests(StandIn standIn, int address, string cmd) => (int?)standIn.Device(address)["requests"][cmd] ?? 0;

        // ----- jobs

        [Fact]
        public void R1_Can_timeout_read_and_write_with_10_s_minimum_and_off_then_switch_to_CAN_mode()
        {
            using var standIn = new StandIn(CAN);
            using var app = Start(standIn, 1, 5);
            Assert.True(Tab(app, "tabPageCanRs"));
            // The box starts at 30, matching the 30000 ms that the test later finds still saved.
            Assert.Equal("30", Text(app, "cbCanSettingsTimeToSwitch"));

            app.Do(() => Ctl<ComboBox>(app, "cbCanSettingsTimeToSwitch").Text = "5");   // below the minimum: 10 s written
            // Click rather than ClickAndWait, since the reminder dialog that follows is answered
            // by Answer.
            app.Click("bCanSettingsWrite");
            Assert.Contains("Не забудьте записати зміни у постійну пам'ять", Answer(app));
            // 5 s typed becomes 10000 ms in the device config.
            FcApp.WaitFor(() => (int)Config(standIn, 5, "can_timeout_ms") == 10000, 5000, "timeout 10 s");
            Assert.Equal(30000, (int)standIn.Device(5)["saved"]["can_timeout_ms"]);   // Support: not saved to persistent memory
            Assert.Equal("10", Text(app, "cbCanSettingsTimeToSwitch"));

            // The last item means off: it writes 0 ms and reads back as Вимкнено.
            app.Do(() => { var cb = Ctl<ComboBox>(app, "cbCanSettingsTimeToSwitch"); cb.SelectedIndex = cb.Items.Count - 1; });
            app.ClickAndWait("bCanSettingsWrite");
            FcApp.WaitFor(() => (int)Config(standIn, 5, "can_timeout_ms") == 0, 5000, "timeout off");

            // A different value is set first, so the read must visibly restore the device's
            // setting.
            app.Do(() => Ctl<ComboBox>(app, "cbCanSettingsTimeToSwitch").Text = "60");
            app.ClickAndWait("bCanSettingsRead");
            FcApp.WaitFor(() => Text(app, "cbCanSettingsTimeToSwitch") == "Вимкнено", 5000, "read back off");

            app.Click("bSwitchToCanMode");
            Assert.Contains("Зв'язок з пристроєм буде втрачено", Answer(app, "Cancel"));
            // Cancel sends nothing: CAN mode stays off and address 5 is still listed.
            Assert.False((bool)standIn.Device(5)["can_mode"]);
            Assert.NotNull(Manager(app).FindByAddress(5));

            app.Click("bSwitchToCanMode");
            Answer(app, "OK");
            FcApp.WaitFor(() => Manager(app).FindByAddress(5) == null, 5000, "device left the list");
            Assert.True((bool)standIn.Device(5)["can_mode"]);
            // After the switch, the device leaves the list and the window returns to the
            // connection tab.
            Assert.Equal(app.Get<TabPage>("tabPageConnection"), app.Do(() => app.Get<TabControl>("tabControl1").SelectedTab));
        }

        [Fact]
        public void R2_Drp_simulation_on_a_second_address_read_and_write()
        {
            using var standIn = new StandIn(RS);
            using var app = Start(standIn, 1, 3);
            Assert.True(Tab(app, "tabPageCanRs"));
            Assert.False(app.Do(() => Ctl<CheckBox>(app, "cbCommunication_simulateAltDrp").Checked));

            app.Do(() => { Ctl<CheckBox>(app, "cbCommunication_simulateAltDrp").Checked = true; Ctl<NumericUpDown>(app, "numSettings_AltDrpAddr").Value = 3; });
            app.Click("bRsSettingsWrite");
            Assert.Contains("Друга адреса повинна відрізнятися від основної", Answer(app));
            // The equal address is refused before any request reaches the device.
            Assert.Equal(0, Requests(standIn, 3, "CMD_SET_DRP_OPTIONS"));
            Assert.Equal(15, app.Do(() => Ctl<NumericUpDown>(app, "numSettings_AltDrpAddr").Maximum));   // the command carries 4 bits

            app.Do(() => Ctl<NumericUpDown>(app, "numSettings_AltDrpAddr").Value = 9);
            app.Click("bRsSettingsWrite");
            Assert.Contains("Не забудьте записати", Answer(app));
            FcApp.WaitFor(() => (int)Config(standIn, 3, "second_drp_addr") == 9, 5000, "second address 9");
            // Support access writes the address to config but leaves saved at 0.
            Assert.Equal(0, (int)standIn.Device(3)["saved"]["second_drp_addr"]);

            // The box is unchecked first, so the read has to restore both the check and the
            // address 9.
            app.Do(() => Ctl<CheckBox>(app, "cbCommunication_simulateAltDrp").Checked = false);
            app.ClickAndWait("bRsSettingsRead");
            FcApp.WaitFor(() => app.Do(() => Ctl<CheckBox>(app, "cbCommunication_simulateAltDrp").Checked
                                             && Ctl<NumericUpDown>(app, "numSettings_AltDrpAddr").Value == 9), 5000, "read back 9");
        }

        [Fact]
        public void D1_Dcam_mode_read_and_apply()
        {
            using var standIn = new StandIn(DCAN);
            using var app = Start(standIn, 1, 7);
            Assert.True(Tab(app, "tabPageDoubleCAN"));
            Assert.Equal("NONE", Text(app, "cbDcamMode"));

            // The combo's item index equals the DCAM_MODE value.
            app.Do(() => Ctl<ComboBox>(app, "cbDcamMode").SelectedIndex = (int)DCAM_MODE.SUM);
            app.ClickAndWait("bApplyDcamMode");
            FcApp.WaitFor(() => (int)Config(standIn, 7, "dcam_mode") == (int)DCAM_MODE.SUM, 5000, "mode SUM");

            // Counted before the repeated apply, so the later read can be checked as the only new
            // request.
            int asked = Requests(standIn, 7, "CMD_DCAM_WORK_MODE");
            AssertNothingWritten(app, standIn, 7, "bApplyDcamMode");   // the same mode again

            // SEPARATE is only chosen, not applied, so the read must bring back SUM.
            app.Do(() => Ctl<ComboBox>(app, "cbDcamMode").SelectedIndex = (int)DCAM_MODE.SEPARATE);
            app.ClickAndWait("bGetDcamMode");
            FcApp.WaitFor(() => Text(app, "cbDcamMode") == "SUM", 5000, "mode read back");
            FcApp.WaitFor(() => Requests(standIn, 7, "CMD_DCAM_WORK_MODE") == asked + 1, 3000, "one request: the read");
        }

        [Fact]
        public void D2_Directions_of_both_cameras_written_and_flowmap_part_3_read()
        {
            using var standIn = new StandIn(DCAN);
            using var app = Start(standIn, 1, 7);
            Assert.True(Tab(app, "tabPageDoubleCAN"));

            AssertNothingWritten(app, standIn, 7, "btSetDoubleFlags");   // unchanged directions

            // Reverse in both cameras is stored as -1 in cam1_direction and cam2_direction.
            app.Do(() => { Ctl<RadioButton>(app, "rbFlowDirection1Reverse").Checked = true; Ctl<RadioButton>(app, "rbFlowDirection2Reverse").Checked = true; });
            app.ClickAndWait("btSetDoubleFlags");
            FcApp.WaitFor(() => (int)Config(standIn, 7, "cam1_direction") == -1 && (int)Config(standIn, 7, "cam2_direction") == -1, 5000, "directions");
            var device = Manager(app).SelectedDevice;   // part 3 is read again after the write
            // The device model is polled, not the UI, to see the part 3 data fetched after the
            // write.
            FcApp.WaitFor(() => device.HasFlowmapPart3 && device.cam1_direction == -1 && device.cam2_direction == -1, 5000, "part 3 after the write");

            // Forward is set in the UI only; the read must restore reverse and ask for part 3
            // again.
            app.Do(() => { Ctl<RadioButton>(app, "rbFlowDirection1Forward").Checked = true; Ctl<RadioButton>(app, "rbFlowDirection2Forward").Checked = true; });
            int asked = Requests(standIn, 7, "CMD_READ_FLOWMAP3");
            app.ClickAndWait("btGetDoubleFlags");
            FcApp.WaitFor(() => app.Do(() => Ctl<RadioButton>(app, "rbFlowDirection1Reverse").Checked && Ctl<RadioButton>(app, "rbFlowDirection2Reverse").Checked),
                5000, "directions read back");
            // Any increase counts, so extra part 3 requests during the read don't fail the test.
            FcApp.WaitFor(() => Requests(standIn, 7, "CMD_READ_FLOWMAP3") > asked, 3000, "part 3 asked");
        }

        [Fact]
        public void D3_Volume_correction_written_from_the_boxes_clamped_and_read()
        {
            using var standIn = new StandIn(DCAN);
            using var app = Start(standIn, 1, 7);
            Assert.True(Tab(app, "tabPageDoubleCAN"));
            // Each box shows a factor with three decimals; 1.000 is the unedited value.
            Assert.Equal("1.000", Text(app, "tbDoubleCalibration12"));

            app.Do(() =>
            {
                Ctl<TextBox>(app, "tbDoubleCalibration12").Text = "1.2";
                Ctl<TextBox>(app, "tbDoubleCalibration22").Text = "2";     // clamped to 1.5
                Ctl<TextBox>(app, "tbDoubleCalibration32").Text = "0,3";   // clamped to 0.5
                Ctl<TextBox>(app, "tbDoubleCalibration42").Text = "abc";   // not a number: the row keeps its value
            });
            app.ClickAndWait("bVolumeCorrectionWrite");
            // Values are stored times 1000: 1.2 gives 1200, 2 is clamped to 1.5 for 1500, "0,3" is
            // read as 0.3 and clamped to 0.5 for 500, "abc" keeps 1000, and the two unedited rows
            // stay at 1000.
            FcApp.WaitFor(() => standIn.Device(7)["config"]["volume_correction"].Select(v => (int)v).SequenceEqual(new[] { 1200, 1500, 500, 1000, 1000, 1000 }),
                5000, "correction written");
            // After the write, the boxes show the clamped values with three decimals.
            FcApp.WaitFor(() => Text(app, "tbDoubleCalibration22") == "1.500" && Text(app, "tbDoubleCalibration32") == "0.500"
                                && Text(app, "tbDoubleCalibration42") == "1.000", 5000, "written values read back");

            Assert.True(Tab(app, "tabPageConnection"));
            Assert.True(Tab(app, "tabPageDoubleCAN"));   // the data was read again after the write

            // 1.4 is typed but not written, so the read has to restore 1.200.
            app.Do(() => Ctl<TextBox>(app, "tbDoubleCalibration12").Text = "1.4");
            app.ClickAndWait("bVolumeCorrectionRead");
            FcApp.WaitFor(() => Text(app, "tbDoubleCalibration12") == "1.200", 5000, "correction read");
        }

        // ----- rules beneath the jobs

        [Fact]
        public void Tabs_follow_the_device_features_and_refuse_devices_without_their_data()
        {
            // Two devices: RS at address 3 is selected first, and CAN at 5 later.
            using var standIn = new StandIn(RS, CAN);
            using var app = Start(standIn, 2, 3);
            Assert.False(Tab(app, "tabPageDoubleCAN"));
            // The refusal comes with a dialog, closed here before the next step.
            Assert.Contains("лише для лічильників з двома камерами", Answer(app));

            Assert.True(Tab(app, "tabPageCanRs"));   // RS: DRP simulation, no CAN
            Assert.Contains("не підтримує функцію CAN", Text(app, "labelCanSettingsBaudrate"));
            Assert.False(app.Do(() => Ctl<Button>(app, "bCanSettingsWrite").Enabled || Ctl<Button>(app, "bSwitchToCanMode").Enabled));
            // The RS device keeps its RS write enabled for DRP simulation.
            Assert.True(app.Do(() => Ctl<Button>(app, "bRsSettingsWrite").Enabled));

            Assert.True(Tab(app, "tabPageConnection"));
            Select(app, 5);
            Assert.True(Tab(app, "tabPageCanRs"));   // CAN: no DRP simulation
            Assert.Contains("не підтримується", Text(app, "cbCommunication_simulateDRP"));
            Assert.False(app.Do(() => Ctl<Button>(app, "bRsSettingsWrite").Enabled || Ctl<NumericUpDown>(app, "numSettings_AltDrpAddr").Visible));
            Assert.True(app.Do(() => Ctl<Button>(app, "bCanSettingsWrite").Enabled));

            Assert.True(Tab(app, "tabPageConnection"));
            // The flag is cleared on the model directly, so that the tab's guard for missing
            // CAN/RS data can be reached.
            Manager(app).SelectedDevice.HasCanParamsData = false;   // CAN/RS data not received (yet)
            Assert.False(Tab(app, "tabPageCanRs"));
            Assert.Contains("Налаштування CAN/RS цього лічильника ще не отримані", Answer(app));
        }
    }
}
