/*
 * Handles the buttons on the device, calibration and settings pages of the main form. Most device
 * handlers follow one path: check readiness with CheckDeviceReadySerialReady, take
 * f2DevicesManager.SelectedDevice, change its cached fields, queue commands through
 * f2CommunicationsHandler and record the change with databaseManager. The calibration table is a
 * 6×3 grid of text boxes. Its tab-separated text form is shared by the clipboard, the notes
 * database and .ffc files through CalibrationTableToText and CalibrationTableFromText. Holding
 * Shift switches several handlers to another mode, and a reboot or a flowmap change can trigger a
 * bus rescan through DisconnectAndRescan.
 */
using FuelConfigurator.Device;
using FuelConfigurator.Logging;
using Fenvato.PopUpWindows.InputBox;
using Fenvato.PopUpWindows.ProgressWindow;
using Fenvato.SerialPortHandler;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Media;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;

using Fenvato.PopUpWindows;
using Fenvato.MathUtils;
using Rectangle = System.Drawing.Rectangle;
using CheckBox = System.Windows.Forms.CheckBox;
using Size = System.Drawing.Size;
using Fenvato;
using Fenvato.LLS_CRC;
using Point = System.Drawing.Point;

namespace FuelConfigurator
{
	public partial class MainForm : Form
	{
		/// <summary>
		/// Beeps when VolumeFromStart falls inside a band of 92%–110% of chartRemindVolume, for
		/// example between 92 and 110 for a target of 100. The stopwatch check allows one beep only
		/// after 0.8 of the auto-update interval has passed. Each beep flips the checkbox
		/// background between red and GhostWhite, so repeated beeps make it flash.
		/// </summary>
		private void PlaySoundIfNeeded(F2Device device)
        {
            if (cbTargetVolumeRemind.Checked
                && chartRemindLastPlayed.ElapsedMilliseconds > timerAutoUpdate.Interval * 0.8
                && device.VolumeFromStart < chartRemindVolume * 1.1
                && device.VolumeFromStart > chartRemindVolume * 0.92)
            {
                // The stopwatch is restarted before playing, so the throttle window starts at this
                // beep.
                chartRemindLastPlayed.Restart();
                SystemSounds.Hand.Play();
                cbTargetVolumeRemind.BackColor =
                    cbTargetVolumeRemind.BackColor == Color.Red
                    ? Color.GhostWhite : Color.Red;
            }
        }

        #region ======== OnClick callbacks =================

        #region ------------ Device page -------------
        private void btWorkResourceClear_Click(object sender, EventArgs e)
        {
            // Shift is sampled once, at click time, and selects the batch dialog over the
            // single-device confirmation.
            bool forAll = IsShiftPressed;

            Logger.LogMethod("btWorkResourceClear_Click", forAll);
            if (forAll)
            {
                ResourceClear_forAll();
            }
            else
            {
                ResourceClear_forSingle();
            }
        }

        /// <summary>
        /// Builds one checkbox entry per device, in the order of f2DevicesManager.Devices. Each
        /// label shows the device, its total volume to two decimals and its total work time.
        /// Cancelling the dialog only logs and returns.
        /// </summary>
        private void ResourceClear_forAll()
        {
            if (!CheckDeviceReadySerialReady())
            {
                return;
            }

            InputBoxData[] inputDatas
                = f2DevicesManager.Devices
                .Select(device => new BooleanInputBoxData(
                    $"{device}  -   {device.VolumeTotal:F2} л,  {device.Worktime_total} хв"))
                .ToArray();

            var result = InputBox.Show(inputDatas,
                "Оберіть лічильники, для яких стерти ЗАГАЛЬНИЙ ресурс роботи");
            if (result != DialogResult.OK)
            {
                Logger.Log("WorkResourceReset: user cancelled operation");
                return;
            }

            // The count of checked entries is used only for the log line.
            Logger.Log($"WorkResourceReset: reset all for {inputDatas.Cast<BooleanInputBoxData>().Where(x => x.BoolValue).Count()} devices");

            // Entry i pairs with Devices[i] because inputDatas was built from the same list in the
            // same order. Unchecked devices are skipped, and a reset command is queued for each
            // checked one.
            for (int i = 0; i < f2DevicesManager.Count; i++)
            {
                var entry = (BooleanInputBoxData)inputDatas[i];
                if (entry.BoolValue)
                {
                    f2CommunicationsHandler.ResetTotalCounters(f2DevicesManager.Devices[i]);
                }
            }
        }

        /// <summary>
        /// Resets only the selected device, after a warning with OK/Cancel. Any result other than
        /// OK aborts without sending.
        /// </summary>
        private void ResourceClear_forSingle()
        {
            if (!CheckDeviceReadySerialReady())
            {
                return;
            }

            if (DialogResult.OK !=
                MessageBoxPresets.ShowWarning(
                    $"Ви впевнені, що хочете cтерти ресурс роботи\nлічильника {f2DevicesManager.SelectedDevice}?",
                    MessageBoxButtons.OKCancel))
            {
                return;
            }

            f2CommunicationsHandler.ResetTotalCounters(f2DevicesManager.SelectedDevice);
        }
        #endregion
        #region ------------ Calibration page -------------
        /// <summary>
        /// Without calibration permission the click is ignored silently. Shift first replaces the
        /// table with the default one and writes it to table 0. In both cases the table is then
        /// read back, so the form shows what the device holds.
        /// </summary>
        private void btCalibrationTableRead_Click(object sender, EventArgs e)
        {
            if (!loginManager.AllowCalibration)
            {
                return;
            }

            Logger.LogMethod("btCalibrationTableRead_Click", IsShiftPressed);

            if (!CheckDeviceReadySerialReady())
            {
                return;
            }

            F2Device device = f2DevicesManager.SelectedDevice;
            if (IsShiftPressed)
            {
                if (MessageBoxPresets.ShowWarning("Таблиця буде змінена на стандартну. Продовжити?",
                    MessageBoxButtons.OKCancel) != DialogResult.OK)
                {
                    return;
                }

                // Order matters: reset in memory, record the resulting table in the database, then
                // push it. The read that follows reflects the reset table.
                device.flowmap.Reset();
                databaseManager.SaveAction(device.SerialNumber, $"CalibrationReset => {device.flowmap.ToDbString()}");
                f2CommunicationsHandler.SetFlowMap(device, 0);
            }

            f2CommunicationsHandler.GetFlowMap(f2DevicesManager.SelectedDevice, 0);
        }

        /// <summary>
        /// Serialises the grid row by row, three cells per row, as 18 tab-separated values with no
        /// header and no trailing tab. This matches the 18-part branch of CalibrationTableFromText,
        /// so the text round-trips.
        /// </summary>
        private string CalibrationTableToText()
        {
            return tbFlowCalibration11.Text + "\t" + tbFlowCalibration12.Text + "\t" + tbFlowCalibration13.Text + "\t" +
                   tbFlowCalibration21.Text + "\t" + tbFlowCalibration22.Text + "\t" + tbFlowCalibration23.Text + "\t" +
                   tbFlowCalibration31.Text + "\t" + tbFlowCalibration32.Text + "\t" + tbFlowCalibration33.Text + "\t" +
                   tbFlowCalibration41.Text + "\t" + tbFlowCalibration42.Text + "\t" + tbFlowCalibration43.Text + "\t" +
                   tbFlowCalibration51.Text + "\t" + tbFlowCalibration52.Text + "\t" + tbFlowCalibration53.Text + "\t" +
                   tbFlowCalibration61.Text + "\t" + tbFlowCalibration62.Text + "\t" + tbFlowCalibration63.Text;
        }

        /// <summary>
        /// Trims the input, splits it on tabs and fills the grid. Any count other than 12 or 18
        /// throws ArgumentException before any text box changes. After filling, the first column is
        /// re-formatted as float and the other two as integers.
        /// </summary>
        private void CalibrationTableFromText(string source_str)
        {
            string[] parts = source_str.Trim().Split('\t');

            // In the 12-part layout each row gets a pair, and the second value fills both columns
            // 2 and 3. For example, "1.5\t300" for a row gives 1.5, 300, 300.
            if (parts.Length == 12)
            {
                tbFlowCalibration11.Text = parts[0];
                tbFlowCalibration12.Text = tbFlowCalibration13.Text = parts[1];

                tbFlowCalibration21.Text = parts[2];
                tbFlowCalibration22.Text = tbFlowCalibration23.Text = parts[3];

                tbFlowCalibration31.Text = parts[4];
                tbFlowCalibration32.Text = tbFlowCalibration33.Text = parts[5];

                tbFlowCalibration41.Text = parts[6];
                tbFlowCalibration42.Text = tbFlowCalibration43.Text = parts[7];

                tbFlowCalibration51.Text = parts[8];
                tbFlowCalibration52.Text = tbFlowCalibration53.Text = parts[9];

                tbFlowCalibration61.Text = parts[10];
                tbFlowCalibration62.Text = tbFlowCalibration63.Text = parts[11];
            }
            else if (parts.Length == 18)
            {
                tbFlowCalibration11.Text = parts[0];
                tbFlowCalibration12.Text = parts[1];
                tbFlowCalibration13.Text = parts[2];

                tbFlowCalibration21.Text = parts[3];
                tbFlowCalibration22.Text = parts[4];
                tbFlowCalibration23.Text = parts[5];

                tbFlowCalibration31.Text = parts[6];
                tbFlowCalibration32.Text = parts[7];
                tbFlowCalibration33.Text = parts[8];

                tbFlowCalibration41.Text = parts[9];
                tbFlowCalibration42.Text = parts[10];
                tbFlowCalibration43.Text = parts[11];

                tbFlowCalibration51.Text = parts[12];
                tbFlowCalibration52.Text = parts[13];
                tbFlowCalibration53.Text = parts[14];

                tbFlowCalibration61.Text = parts[15];
                tbFlowCalibration62.Text = parts[16];
                tbFlowCalibration63.Text = parts[17];
            }
            else
                throw new ArgumentException($"Required to be tab-splitted 12- or 18-part string\n(current={parts.Length})", nameof(source_str));

            // Re-formatting runs after either branch, so pasted or loaded text is normalised the
            // same way as typed text.
            NumberFormatter.textBox_float_format(tbFlowCalibration11);
            NumberFormatter.textBox_float_format(tbFlowCalibration21);
            NumberFormatter.textBox_float_format(tbFlowCalibration31);
            NumberFormatter.textBox_float_format(tbFlowCalibration41);
            NumberFormatter.textBox_float_format(tbFlowCalibration51);
            NumberFormatter.textBox_float_format(tbFlowCalibration61);

            NumberFormatter.textBox_int_format(tbFlowCalibration12);
            NumberFormatter.textBox_int_format(tbFlowCalibration22);
            NumberFormatter.textBox_int_format(tbFlowCalibration32);
            NumberFormatter.textBox_int_format(tbFlowCalibration42);
            NumberFormatter.textBox_int_format(tbFlowCalibration52);
            NumberFormatter.textBox_int_format(tbFlowCalibration62);

            NumberFormatter.textBox_int_format(tbFlowCalibration13);
            NumberFormatter.textBox_int_format(tbFlowCalibration23);
            NumberFormatter.textBox_int_format(tbFlowCalibration33);
            NumberFormatter.textBox_int_format(tbFlowCalibration43);
            NumberFormatter.textBox_int_format(tbFlowCalibration53);
            NumberFormatter.textBox_int_format(tbFlowCalibration63);
        }

        /// <summary>
        /// Copies the six form rows into the device's flowmap, validates it, logs it and sends it
        /// as table 0. The local function labels the table for the database log: "double" for
        /// double-cam devices, otherwise "low" when FlowmapUsed is 0 and "high" for any other
        /// value.
        /// </summary>
        private void btCalibrationTableWrite_Click(object sender, EventArgs e)
        {
            string FlowmapUsedName(F2Device device)
            {
                if (device.IsDoubleCamDevice)
                {
                    return "double";
                }
                else
                {
                    if (device.FlowmapUsed == 0)
                    {
                        return "low";
                    }
                    else
                    {
                        return "high";
                    }
                }
            }

            if (!loginManager.AllowCalibration)
            {
                return;
            }

            Logger.LogMethod("btCalibrationTableWrite_Click", IsShiftPressed);

            if (!CheckDeviceReadySerialReady())
            {
                return;
            }

            F2Device device = f2DevicesManager.SelectedDevice;
            try
            {
                // Each call parses one row of three boxes into the device for row index 1–6. Parse
                // errors surface as the FormatException or OverflowException caught below, and
                // other exception types are not caught here. Rows parsed before a failing one stay
                // in the device object.
                readCalibrationFromForm(tbFlowCalibration11, tbFlowCalibration12, tbFlowCalibration13, device, 1);
                readCalibrationFromForm(tbFlowCalibration21, tbFlowCalibration22, tbFlowCalibration23, device, 2);
                readCalibrationFromForm(tbFlowCalibration31, tbFlowCalibration32, tbFlowCalibration33, device, 3);
                readCalibrationFromForm(tbFlowCalibration41, tbFlowCalibration42, tbFlowCalibration43, device, 4);
                readCalibrationFromForm(tbFlowCalibration51, tbFlowCalibration52, tbFlowCalibration53, device, 5);
                readCalibrationFromForm(tbFlowCalibration61, tbFlowCalibration62, tbFlowCalibration63, device, 6);

                // Validate can warn about unusual values. A false result stops before anything is
                // logged or sent, but the device object already holds the form values.
                if (!Flowmap.Validate(device, showUnusualValueWarning: true))
                {
                    return;
                }

                databaseManager.SaveAction(device.SerialNumber, $"CalibrationWrite ({FlowmapUsedName(device)}) => {device.flowmap.ToDbString()}");

                f2CommunicationsHandler.SetFlowMap(device, 0);
            }
            catch (FormatException ex)
            {
                Logger.LogException(ex, "writing calibration table");
                MessageBoxPresets.ShowError(ex.Message, MessageBoxButtons.OK);
            }
            catch (OverflowException ex)
            {
                Logger.LogException(ex, "writing calibration table");
                MessageBoxPresets.ShowError(ex.Message, MessageBoxButtons.OK);
            }
        }
        #endregion
        #region ------------- Settings page ------------
        private void btWorkResourceRead_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Only requests the limit settings from the selected device. There is no permission check,
        /// unlike the calibration handlers.
        /// </summary>
        private void btLimitSettingsRead_Click(object sender, EventArgs e)
        {
            Logger.Log($"== [btLimitSettingsRead]");

            if (!CheckDeviceReadySerialReady())
            {
                return;
            }

            f2CommunicationsHandler.GetLimitSettings(f2DevicesManager.SelectedDevice);
        }

        private void btLimitSettingsApply_Click(object sender, EventArgs e)
        {
            Logger.LogMethod("btLimitSettingsApply_Click", false);

            if (!CheckDeviceReadySerialReady())
            {
                return;
            }

            F2Device device = f2DevicesManager.SelectedDevice;

            try
            {
                // The text is taken as millilitres, scaled by 1000 and rounded away from zero to
                // whole microlitres. For example, "20" gives 20000, which is accepted. "25" gives
                // 25000, and 25000 % 10000 = 5000, so it is rejected.
                uint pulseVolume_ul = (uint)MathUtils.Round(float.Parse(NumberFormatter.NormalizeNumberText(tbLimitSettingsPulseVolume.Text)) * 1000, MidpointRounding.AwayFromZero);

                // This check runs before any device field is assigned, so a rejected pulse volume
                // leaves the device object unchanged.
                if (pulseVolume_ul % 10000 != 0) {
                    MessageBoxPresets.ShowError("Об'єм імпульсу має бути кратний 10 мл  (10, 20, 30...)", MessageBoxButtons.OK);
                    return;
                }

                // Fields are assigned one at a time. If the threshold parse below throws,
                // max_time_inactive_ms has already been updated but nothing is sent.
                device.max_time_inactive_ms = uint.Parse(NumberFormatter.NormalizeNumberText(tbLimitSettingsInactiveTime.Text));

                // The threshold uses the same ×1000 scaling and away-from-zero rounding as the
                // pulse volume, so "0.5" becomes 500.
                device.thresholdFlow = (uint)MathUtils.Round(float.Parse(NumberFormatter.NormalizeNumberText(tbThresholdFlow.Text)) * 1000, MidpointRounding.AwayFromZero);
                device.pulseVolume_ul = pulseVolume_ul;

                f2CommunicationsHandler.SetLimitSettings(f2DevicesManager.SelectedDevice);
                // The database line stores the raw text of four boxes, including
                // tbCalibratedMinute, which this handler does not parse or send.
                databaseManager.SaveAction(device.SerialNumber, $"SetLimit =>\tM:{tbCalibratedMinute.Text}\tI:{tbLimitSettingsInactiveTime.Text}\tT:{tbThresholdFlow.Text}\tP:{tbLimitSettingsPulseVolume.Text}");
            }
            catch (FormatException ex)
            {
                Logger.LogException(ex, "writing limit serrings");
                MessageBoxPresets.ShowError(ex.Message, MessageBoxButtons.OK);
            }
            catch (OverflowException ex)
            {
                Logger.LogException(ex, "writing limit serrings");
                MessageBoxPresets.ShowError(ex.Message, MessageBoxButtons.OK);
            }

        }

        /// <summary>
        /// The direction radio maps to +1 for forward and −1 otherwise, and the pressure radio maps
        /// to flowmap 1 for high and 0 otherwise. Single-cam devices whose cached values already
        /// match are skipped. Double-cam devices are always written.
        /// </summary>
        private async void bGeneralSettingsWrite_Click(object sender, EventArgs e)
        {
            Logger.LogMethod("bGeneralSettingsWrite_Click", false);

            if (!CheckDeviceReadySerialReady())
            {
                return;
            }

            F2Device device = f2DevicesManager.SelectedDevice;
            sbyte legacy_direction = rbFlowDirectionForward.Checked ? (sbyte)1 : (sbyte)-1;
            byte legacy_flowmap = rbPressureModeHigh.Checked ? (byte)1 : (byte)0;

            if (!device.IsDoubleCamDevice
                && device.cam1_direction == legacy_direction
                && device.FlowmapUsed == legacy_flowmap)
            {
                Logger.Log($"New parameters (d:{legacy_direction}, f:{legacy_flowmap}) are same as on device");
                return;
            }

            try
            {
                // The feature flag chooses the command. Older firmware gets the combined
                // address/direction/flowmap command and resends the device's current address
                // unchanged.
                if (device.HasFeatureNewAddressCommand)
                {
                    f2CommunicationsHandler.SetFlagsV2(device, legacy_direction, legacy_flowmap);
                }
                else
                {
                    f2CommunicationsHandler.SetAddressDirectionFlowmap(device, device.Address, legacy_direction, legacy_flowmap);
                }

                // This is computed before the cached fields are overwritten, because it compares
                // against the old FlowmapUsed. Moved below the assignments, it would always be
                // false.
                bool check_need_to_rescan
                    = device.FlowmapUsed != legacy_flowmap
                    && device.HasBugAddress157;

                device.cam1_direction = legacy_direction;
                device.FlowmapUsed = legacy_flowmap;
                // Resetting the button colour marks the general settings as no longer pending.
                bGeneralSettingsWrite.BackColor = System.Drawing.Color.Gainsboro;

                // The await sits inside the try, so exceptions from the rescan are also logged and
                // shown, not lost in the async void handler.
                if (check_need_to_rescan)
                {
                    await DisconnectAndRescan();
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "writing general serrings");
                MessageBoxPresets.ShowError(ex.Message, MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Setting TopMost to true and then straight back to false lifts the form above other
        /// windows without leaving it pinned on top.
        /// </summary>
        private void BringWindowToFront()
        {
            Activate();
            TopMost = true;
            this.BringToFront();
            TopMost = false;
        }

        /// <summary>
        /// Switches to the connection tab first, with a 50 ms pause only when the tab actually
        /// changes, then scans with the fixed arguments 1 and 40.
        /// </summary>
        private async Task DisconnectAndRescan()
        {
            Logger.Log($"== [DisconnectAndRescan]");
            if (tabControl1.SelectedTab != tabPageConnection)
            {
                tabControl1.SelectedTab = tabPageConnection;
                await Task.Delay(50);
            }
            await Scan485(1, 40);
        }

        /// <summary>
        /// Reboots the selected device. Without Shift it re-reads the device's data in place; with
        /// Shift it drops the device, rescans the bus and reselects it. The confirmation comes
        /// before the readiness check, so the user is asked even when the device isn't ready.
        /// </summary>
        private async void btRebootDevice_Click(object sender, EventArgs e)
        {
            bool needRescan = IsShiftPressed;
            Logger.LogMethod("btRebootDevice_Click", needRescan);

            if (MessageBoxPresets.ShowWarning("Ви впевнені, що хочете перезавантажити пристрій?", MessageBoxButtons.OKCancel)
                == DialogResult.Cancel)
            {
                return;
            }

            if (!CheckDeviceReadySerialReady())
            {
                return;
            }

            var device = f2DevicesManager.SelectedDevice;

            StopAutoUpdate();
            // Serial and address are captured before the reboot, because the rescan path removes
            // this device object and searches for its replacement by these values.
            string serial = device.SerialNumber;
            int address = device.Address;
            // Clearing the unsaved flag and refreshing the button keeps the Save-all button from
            // offering changes the reboot discards.
            device.HasUnsavedChanges = false;
            UpdateSaveAllButtonState(device);

            tabControl1.Enabled = false;
            ProgressWindow progressWindow = new ProgressWindow("Перезавантаження...", "");
            // Waiting for empty queues ensures the reboot command is not queued behind pending
            // traffic.
            await serialPortHandler.WaitForEmptyQueues();

            Logger.Log($"[btRebootDevice] Rebooting {device}");
            f2CommunicationsHandler.Reboot(device);

            // The progress bar runs 20 steps of 60 ms, about 1.2 s, with values from 0 to 0.95 in
            // steps of 0.05. This is the only wait before the device is queried again.
            int progress = 0;
            do {
                await Task.Delay(60);
                progressWindow.Value = progress * 0.05f;
                ++progress;
            }
            while (progress < 20);
            progressWindow.Close();

            // In-place path: cached data is forgotten and serial and firmware are read first. When
            // the serial comes back empty or the firmware disables the device, auto-update
            // restarts and the settings page is not refreshed.
            if (!needRescan)
            {
                BringWindowToFront();

                Logger.Log("Reboot: forgetting all data");
                device.ForgetAll();
                tabControl1.Enabled = true;

                f2CommunicationsHandler.GetSerialNumber(device);
                f2CommunicationsHandler.GetFirmwareVersion(device);
                await serialPortHandler.WaitForEmptyQueues();

                if (device.SerialNumber == string.Empty || device.IsDisabledByFirmware)
                {
                    Logger.Log("Reboot: device data not present");
                    StartAutoUpdate();
                    return;
                }

                // Limits and flowmap are read only after the identity check, and the page is
                // refreshed after the queue drains so it shows the replies.
                f2CommunicationsHandler.GetLimitSettings(device);
                f2CommunicationsHandler.GetFlowMap(device);
                await serialPortHandler.WaitForEmptyQueues();

                UpdateSettingsPage(device);
                StartAutoUpdate();
                return;
            }

            // Removing the device first lets the rescan rebuild the list without the stale entry.
            f2DevicesManager.Remove(device);

            Logger.Log("[btRebootDevice] Network rescan initiated");
            await DisconnectAndRescan();
            BringWindowToFront();

            Logger.Log($"[btRebootDevice] Searching for device with serial {serial}");
            // The serial is searched first. The address lookup is the fallback when the serial
            // isn't found.
            var newDevice = f2DevicesManager.FindBySerial(serial);
            if (newDevice == null)
            {
                Logger.Log($"[btRebootDevice] Serial not found, searching for device with address {address}");
                newDevice = f2DevicesManager.FindByAddress(address);
            }

            if (newDevice == null)
            {
                Logger.Log("[btRebootDevice] No device found, stopping");
                return;
            }

            // The grid row is selected by the device's list index, which assumes dgvMeters rows
            // follow f2DevicesManager order. The pauses give the selection time to apply before
            // the Settings tab is reopened.
            if (newDevice != f2DevicesManager.SelectedDevice)
            {
                await Task.Delay(100);
                Logger.Log("[btRebootDevice] Device found, but need to select first");

                int newIndex = f2DevicesManager.IndexOf(newDevice);
                dgvMeters.Rows[newIndex].Selected = true;
            }

            await Task.Delay(100);

            Logger.Log($"[btRebootDevice] device {f2DevicesManager.SelectedDevice} selected, switching back to Settings tab");
            tabControl1.SelectedTab = tabPageSettings;
        }

        /// <summary>
        /// Gated on config-tab permission and readiness. It only queues the write command.
        /// </summary>
        private void btWriteToPersistentMemory_Click(object sender, EventArgs e)
        {
            if (!loginManager.AllowConfigTabs)
            {
                return;
            }

            Logger.LogMethod("btWriteToPersistentMemory_Click", false);

            if (!CheckDeviceReadySerialReady())
            {
                return;
            }

            f2CommunicationsHandler.WriteToPersistentMemory(f2DevicesManager.SelectedDevice);
        }
        #endregion
        #region --------------------------- Common calibration tab operations --------------------------
        /// <summary>
        /// Builds a header line with the serial from tbSerialNumber and a mode suffix, then the
        /// table text. A plain click copies it to the clipboard. Exactly Shift, with no other
        /// modifier, saves it as a named note and can also save a screenshot.
        /// </summary>
        private void btCalibrationTableCopy_Click(object sender, EventArgs e)
        {
            // The suffix is empty when no device is selected. Otherwise it names double-cam,
            // vacuum for FlowmapUsed 0, or pressure for any other value.
            string GetCurrentDeviceFlowmapUsed()
            {
                if (!f2DevicesManager.IsDeviceSelected)
                {
                    return "";
                }

                F2Device me = f2DevicesManager.SelectedDevice;
                if (me.IsDoubleCamDevice)
                {
                    return ", двохкамерний";
                }
                else
                {
                    if (me.FlowmapUsed == 0)
                    {
                        return ", розрідження";
                    }
                    else
                    {
                        return ", тиск";
                    }
                }
            }

            // A valid name is 1 to 127 characters long. No other characters are checked here.
            bool isValidNoteName(string proposedName)
            {
                return proposedName.Length > 0
                    && proposedName.Length < 128;
            }

            Logger.LogMethod("btCalibrationTableCopy_Click", IsShiftPressed);
            string flowText =
                "Калібровочна таблиця, S/N " + tbSerialNumber.Text + GetCurrentDeviceFlowmapUsed() + "\r\n"
                + CalibrationTableToText();

            // shift + click = save note
            if (System.Windows.Forms.Control.ModifierKeys == Keys.Shift)
            {
                TextInputBoxData fileName = new TextInputBoxData("Камера:");
                BooleanInputBoxData alsoSaveAsImageData = new BooleanInputBoxData("Також зберегти як зображення", false);

                string message = "Оберіть назву файлу";
                string fileNameString;
                DialogResult result;
                // Loops until the result is OK and the name is valid. Commas become dots, so "a,b"
                // is stored as "a.b". For an existing name, Cancel quits, Yes becomes OK, and No
                // keeps the loop asking. An invalid name only changes the prompt text for the next
                // pass.
                do
                {
                    result = InputBox.Show(new InputBoxData[] { fileName, alsoSaveAsImageData }, message);
                    if (result != DialogResult.OK)
                    {
                        return;
                    }

                    fileNameString = fileName.StringValue.Replace(',', '.');
                    if (notesDatabase.NoteExists(fileNameString))
                    {
                        result = MessageBoxPresets.ShowWarning("Файл з такою назвою вже існує. Замінити?", MessageBoxButtons.YesNoCancel);

                        if (result == DialogResult.Cancel)
                        {
                            return;
                        }
                    }

                    if (!isValidNoteName(fileNameString))
                    {
                        message = "Введено некоректне ім'я.  Виправте ввід";
                    }

                    if (result == DialogResult.Yes)
                    {
                        result = DialogResult.OK;
                    }
                }
                while (result != DialogResult.OK
                    || !isValidNoteName(fileNameString));

                // The note is written before the image attempt, so an image failure does not lose
                // the note.
                notesDatabase.WriteNote(fileNameString, flowText);

                if (alsoSaveAsImageData.BoolValue)
                {
                    try
                    {
                        // "Images" is relative to the current working directory.
                        Directory.CreateDirectory("Images");

                        // Create a Bitmap of the calibration table area
                        Rectangle gbBounds = new Rectangle(10, 29, 325, 420);
                        // A fixed client rectangle is converted to screen coordinates and grabbed
                        // from the screen, so the capture shows whatever is visible there at the
                        // time.
                        Rectangle bounds = RectangleToScreen(gbBounds);
                        using Bitmap bmp = new Bitmap(bounds.Width, bounds.Height);

                        // Create a Graphics object from the Bitmap object
                        using (Graphics graphics = Graphics.FromImage(bmp))
                        {
                            graphics.CopyFromScreen(bounds.Left, bounds.Top, 0, 0, bmp.Size);
                            graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;

                            // A fixed strip inside the capture is painted over with the group box
                            // background, then the current time and the note name are drawn on it
                            // in dark red.
                            Rectangle frameBounds = new Rectangle(14, 310, 301, 47);
                            using var brush = new SolidBrush(gbCalibrationTable.BackColor);
                            graphics.FillRectangle(brush, frameBounds);
                            graphics.DrawString($"Час: {DateTime.Now:g}\nКамера: {fileNameString}", tbDoubleCalibration31.Font, Brushes.DarkRed, frameBounds.Location + new Size(5, 1));
                        }

                        // Save the image to the Images folder
                        bmp.Save(Path.Combine("Images", fileNameString + ".jpg"), ImageFormat.Jpeg);
                    }
                    catch (Exception ex)
                    {
                        Logger.LogException(ex, "saving calibration table as image");
                        MessageBoxPresets.ShowError("Помилка збереження зображення\n" + ex.Message, ex.GetType().ToString(), MessageBoxButtons.OK);
                    }
                }

            }
            //regular click = copy text
            else
            {
                try
                {
                    // Clipboard access can throw when another process holds the clipboard, so
                    // failures are logged and shown.
                    System.Windows.Forms.Clipboard.SetText(flowText);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "copying calibrationg table");
                    MessageBoxPresets.ShowError(ex.Message, MessageBoxButtons.OK);
                }
            }
        }

        /// <summary>
        /// Shift loads a named note, prompting again until a non-empty note is found or the dialog
        /// returns Cancel. A plain click reads clipboard text and turns double spaces into tabs.
        /// Either source is then normalised and parsed into the grid.
        /// </summary>
        private void btCalibrationTablePaste_Click(object sender, EventArgs e)
        {
            Logger.LogMethod("btCalibrationTablePaste_Click", IsShiftPressed);

            string clipboard = null;
            if (IsShiftPressed)
            {
                TextInputBoxData fileName = new TextInputBoxData("Камера:");

                string message = "Введіть ім'я файлу для завантаження";
                do
                {
                    if (InputBox.Show(new[] { fileName }, message) == DialogResult.Cancel)
                    {
                        return;
                    }

                    clipboard = notesDatabase.SearchNote(fileName.StringValue.Replace(',', '.'));

                    if (string.IsNullOrEmpty(clipboard))
                    {
                        message = "Вказаного файлу не існує.  Виправте ввід:";
                    }
                }
                while (string.IsNullOrEmpty(clipboard));
            }
            else
            {
                if (System.Windows.Forms.Clipboard.ContainsText())
                {
                    clipboard = System.Windows.Forms.Clipboard.GetText().Replace("  ", "\t");
                }

                if (string.IsNullOrEmpty(clipboard))
                {
                    return;
                }
            }

            // Text with '|' is first rearranged from the two-line block layout into tab-separated
            // values.
            if (clipboard.Contains("|")) // prepare string to load flow calibration table
            {
                RegenerateFormattedFlowString(ref clipboard);
            }

            // For multi-line text, the first line is kept when a tab comes before the first line
            // break. Otherwise everything after the break is kept. Text from the copy button has a
            // tab-free header, so the header is dropped. IndexOf returns -1 when there is no tab
            // at all, which also keeps the first line.
            if (clipboard.Contains("\n")) // cut string to load calibration table
            {
                int firstLineBreakPosition = clipboard.IndexOf("\n");
                if (clipboard.IndexOf("\t") < firstLineBreakPosition)
                {
                    clipboard = clipboard.Substring(0, firstLineBreakPosition); // cut before line break
                }
                else
                {
                    clipboard = clipboard.Substring(firstLineBreakPosition + 1); // cut after line break
                }
            }

            try
            {
                CalibrationTableFromText(clipboard);
                // The green write button signals that the grid now differs from what was last
                // sent.
                btCalibrationTableWrite.BackColor = BUTTON_GREEN_HIGHLIGHT_COLOR;
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "pasting calibration table");
                MessageBoxPresets.ShowError(ex.Message, MessageBoxButtons.OK);
            }
        }

        private void RegenerateFormattedFlowString(ref string str)
        {
            // Trimming each line also removes the '\r' of CRLF text.
            string[] lines = str.Split('\n').Select(x => x.Trim()).ToArray();
            if (lines.Length != 2)
            {
                return;
            }

            if (lines[0].Count(x => x == '|') != 2
                || lines[1].Count(x => x == '|') != 2)
            {
                return;
            }

            // Both separator positions exist because the counts were checked above, so the
            // Substring bounds are valid. Each block is trimmed, but tabs inside it are kept.
            static (string block1, string block2, string block3) getBlocks(string input)
            {
                int separatorPos = input.IndexOf('|');

                string block1 = input.Substring(0, separatorPos).Trim();

                int separatorPos2 = input.IndexOf('|', separatorPos + 1);
                string block2 = input.Substring(separatorPos + 1, separatorPos2 - separatorPos - 1).Trim();

                string block3 = input.Substring(separatorPos2 + 1).Trim();
                return (block1, block2, block3);
            }

            var (line1_block1, line1_block2, line1_block3) = getBlocks(lines[0]);
            var (line2_block1, line2_block2, line2_block3) = getBlocks(lines[1]);

            str = line1_block1 + "\t" + line2_block1
                + "\t" + line1_block2 + "\t" + line2_block2
                + "\t" + line1_block3 + "\t" + line2_block3;
        }

        /// <summary>
        /// The default name holds the serial and the current date in general format. Characters
        /// that are invalid in file names, such as the date's '/' and ':', become '.'. Only the
        /// 18-value table text is written, as UTF-8, with no header.
        /// </summary>
        private void btFlowCalibrationSave_Click(object sender, EventArgs e)
        {
            Logger.Log("== [btFlowCalibrationSave]");
            string initialFileName = $"Calibration_{tbSerialNumber.Text}_d{DateTime.Now:g}";
            foreach (char c in Path.GetInvalidFileNameChars().Where(x => initialFileName.Contains(x)))
            {
                initialFileName = initialFileName.Replace(c, '.');
            }

            using SaveFileDialog sfd = new SaveFileDialog
            {
                Filter = "F200/500 Flow Calibration Files|*.ffc",
                FileName = initialFileName
            };

            if (sfd.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    File.WriteAllText(sfd.FileName, CalibrationTableToText(), Encoding.UTF8);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "saving calibration table");
                    MessageBoxPresets.ShowError(ex.Message, MessageBoxButtons.OK);
                }
            }
        }

        /// <summary>
        /// The first line longer than 4 characters is trimmed and parsed, which skips blank or
        /// short leading lines. If no line qualifies, First throws, and the catch below reports it
        /// like a parse error.
        /// </summary>
        private void btFlowCalibrationLoad_Click(object sender, EventArgs e)
        {
            Logger.Log("== [btFlowCalibrationLoad]");
            using OpenFileDialog ofd = new OpenFileDialog
            {
                Filter = "F200/500 Flow Calibration Files|*.ffc",
            };
            if (ofd.ShowDialog() == DialogResult.OK)
            {
                try
                {
                    string flow = File.ReadAllText(ofd.FileName, Encoding.UTF8).Split('\n').First(x => (x.Length > 4)).Trim();
                    CalibrationTableFromText(flow);
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "loading calibration table");
                    MessageBoxPresets.ShowError(ex.Message, MessageBoxButtons.OK);
                }
            }
        }
        #endregion
        #endregion
    }
}
