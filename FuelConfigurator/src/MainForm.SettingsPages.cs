/*
 * Handles the test-pulse button, number formatting when leaving text boxes, and the refresh of the
 * settings and CAN/RS pages for one device. UpdateSettingsPage runs only when the settings tab is
 * selected. It sets which calibration and settings groups are editable from the device's serial
 * and the login rights, then writes the device's calibration, limit, serial and unique-ID data
 * into the controls. UpdateCanRsPage refreshes the CAN and DRP options. Each of those steps
 * returns early on a null device.
 */
using FuelConfigurator.Device;
using FuelConfigurator.Logging;
using Fenvato.SerialPortHandler;
using System;
using System.Windows.Forms;

namespace FuelConfigurator
{
    partial class MainForm
    {
        /// <summary>
        /// Three cases. If continuous test pulses are on, a click turns them off. With Shift held,
        /// it turns them on. Otherwise it sends one High-priority pulse to the selected device, but
        /// only if the ready check passes.
        /// </summary>
        private void btTestPulse_Click(object sender, EventArgs e)
        {
            Logger.LogMethod(nameof(btTestPulse_Click), IsShiftPressed);

            if (sendTestPulseForSelected)
            {
                Logger.Log("TestPulse: disabled continuous");
                sendTestPulseForSelected = false;
                Update_btTestPulseBackColor();
            }
            else if ((ModifierKeys & Keys.Shift) == Keys.Shift)
            {
                Logger.Log("TestPulse: enabled continuous");
                sendTestPulseForSelected = true;
                Update_btTestPulseBackColor();
            }
            else
            {
                if (!CheckDeviceReadySerialReady())
                {
                    return;
                }
                f2CommunicationsHandler.TestPulse(f2DevicesManager.SelectedDevice, MessagePriority.High);
            }
        }

        /// <summary>
        /// Shift held shows the button in light blue, taking precedence. Otherwise green means
        /// continuous mode is on and gray means it is off.
        /// </summary>
        private void Update_btTestPulseBackColor()
        {
            if (IsShiftPressed)
            {
                btTestPulse.BackColor = System.Drawing.Color.LightBlue;
            }
            else
            {
                if (sendTestPulseForSelected)
                {
                    btTestPulse.BackColor = BUTTON_GREEN_HIGHLIGHT_COLOR;
                }
                else
                {
                    btTestPulse.BackColor = System.Drawing.Color.Gainsboro;
                }
            }
        }

        private void textBox_ushort_Leave(object sender, EventArgs e)
        {
            TextBox textBox = sender as TextBox;
            // Skips formatting while the box still has focus.
            if (textBox.Focused) return;

            NumberFormatter.textBox_ushort_format(textBox);
        }

        private void textBox_int_Leave(object sender, EventArgs e)
        {
            TextBox textBox = (TextBox)sender;
            if (textBox.Focused) return;

            NumberFormatter.textBox_int_format(textBox);
        }

        private void textBox_float_Leave(object sender, EventArgs e)
        {
            // Ignores senders that are not text boxes and formats regardless of focus.
            if (sender is TextBox textBox)
            {
                NumberFormatter.textBox_float_format(textBox);
            }
        }

        private void UpdateSettingsPage(F2Device device)
        {
            // Does nothing unless the settings tab is shown.
            if (tabControl1.SelectedTab != tabPageSettings) return;

            // Calibration controls need both a non-default serial number and calibration rights.
            gbTimerCalibration.Enabled
                = gbCalibrationTable.Enabled
                = tbLimitSettingsPulseVolume.Enabled
                = !device.IsDefaultSerialNumber
                && loginManager.AllowCalibration;

            gbGeneralSettings.Enabled
                = gbLimitSettings.Enabled
                = btWorkResourceClear.Enabled
                = btWriteToPersistentMemory.Enabled
                = !device.IsDefaultSerialNumber;

            // Double-camera devices always get general settings disabled, overriding the
            // assignment above. Other devices keep the serial-number rule.
            if (device.IsDoubleCamDevice)
            {
                gbGeneralSettings.Enabled = false;
                checkLabelCam2DebugImpTimes.Text = string.Empty;
            }
            else
            {
                gbGeneralSettings.Enabled = !device.IsDefaultSerialNumber;
                checkLabelCam2DebugImpTimes.Text = "Камера 2 - відсутня";
            }

            // Runs before the calibration parts are written, so the table's enabled columns
            // already match the device.
            UpdateCalibrationTableUI(device);

            writeCalibrationPart1ToForm(device);
            writeCalibrationPart2ToForm(device);
            writeCalibrationPart3ToForm(device);

            writeLimitSettingsToForm(device);
            writeSerialToForm(device);

            UpdateCheckLabelBlockRfidDrpTest(device);
            UpdateUniqueID(device);
        }

        /// <summary>
        /// The table has six rows and two value columns, named with suffixes 2 and 3. Double-camera
        /// devices can edit both columns. Other devices can edit column 2 only when FlowmapUsed is
        /// 0 and column 3 otherwise.
        /// </summary>
        private void UpdateCalibrationTableUI(F2Device device)
        {
            if (device == null) return;

            if (device.IsDoubleCamDevice)
            {
                labelCalibrationTableTitle.Text = "Час, як потік       Камера F        Камера R";

                tbFlowCalibration12.Enabled = true;
                tbFlowCalibration22.Enabled = true;
                tbFlowCalibration32.Enabled = true;
                tbFlowCalibration42.Enabled = true;
                tbFlowCalibration52.Enabled = true;
                tbFlowCalibration62.Enabled = true;

                tbFlowCalibration13.Enabled = true;
                tbFlowCalibration23.Enabled = true;
                tbFlowCalibration33.Enabled = true;
                tbFlowCalibration43.Enabled = true;
                tbFlowCalibration53.Enabled = true;
                tbFlowCalibration63.Enabled = true;
            }
            else
            {
                labelCalibrationTableTitle.Text = "Час, як потік   Об'єм (низ.)   Об'єм (вис.)";

                if (device.FlowmapUsed == 0)
                {
                    tbFlowCalibration12.Enabled = true;
                    tbFlowCalibration22.Enabled = true;
                    tbFlowCalibration32.Enabled = true;
                    tbFlowCalibration42.Enabled = true;
                    tbFlowCalibration52.Enabled = true;
                    tbFlowCalibration62.Enabled = true;

                    tbFlowCalibration13.Enabled = false;
                    tbFlowCalibration23.Enabled = false;
                    tbFlowCalibration33.Enabled = false;
                    tbFlowCalibration43.Enabled = false;
                    tbFlowCalibration53.Enabled = false;
                    tbFlowCalibration63.Enabled = false;
                }
                else
                {
                    tbFlowCalibration12.Enabled = false;
                    tbFlowCalibration22.Enabled = false;
                    tbFlowCalibration32.Enabled = false;
                    tbFlowCalibration42.Enabled = false;
                    tbFlowCalibration52.Enabled = false;
                    tbFlowCalibration62.Enabled = false;

                    tbFlowCalibration13.Enabled = true;
                    tbFlowCalibration23.Enabled = true;
                    tbFlowCalibration33.Enabled = true;
                    tbFlowCalibration43.Enabled = true;
                    tbFlowCalibration53.Enabled = true;
                    tbFlowCalibration63.Enabled = true;
                }
            }
        }

        private void UpdateUniqueID(F2Device device)
        {
            if (device == null) return;
            // A 12-byte ID is shown through unique_id_string. Any other length is shown as
            // hyphenated hex, for example bytes 0x01 and 0xAB as 01-AB. A null ID is shown as null
            // and logged.
            if (device.HasFeatureUniqueID)
            {
                if (device.unique_id == null)
                {
                    Logger.Log($"device.unique_id is null");
                    labelUniqueID.Text = "Unique ID:   null";
                }
                else if (device.unique_id.Length != 12)
                {
                    labelUniqueID.Text = "Unique ID:   " + BitConverter.ToString(device.unique_id);
                }
                else
                {
                    labelUniqueID.Text = "Unique ID:  " + device.unique_id_string;
                }
                // The PCB type is added on a second line in all three cases.
                labelUniqueID.Text += $"\r\nMain PCB:  {device.pcbType}";
                labelUniqueID.Visible = true;
            }
            else
            {
                labelUniqueID.Visible = false;
            }
        }

        private void UpdateCanRsPage(F2Device device)
        {
            UpdateCanOptions(device);
            UpdateDrpOptions(device);
        }

        private void UpdateCanOptions(F2Device device)
        {
            if (device == null) return;
            // Write button color goes back to gray each time the page is refreshed for a device.
            bCanSettingsWrite.BackColor = System.Drawing.Color.Gainsboro;

            if (!device.IsCanDevice)
            {
                // For non-CAN devices the switch-time box is set to its last item and disabled,
                // and the baud-rate box is hidden.
                cbCanSettingsTimeToSwitch.SelectedIndex = cbCanSettingsTimeToSwitch.Items.Count - 1;

                cbCanSettingsTimeToSwitch.Enabled = false;
                labelCanSettingsBaudrate.Text = $"- Пристрій не підтримує функцію {nameof(FuelProduct.CAN)} -";
                cbCanSettingsBaudrate.Visible = false;
                labelCanSettingsTimeToSwitch.Enabled = false;

                bCanSettingsRead.Enabled = false;
                bCanSettingsWrite.Enabled = false;
                bSwitchToCanMode.Enabled = false;
            }
            else
            {
                cbCanSettingsTimeToSwitch.Enabled = true;
                labelCanSettingsBaudrate.Text = "Швидкість мережі CAN, бод";
                cbCanSettingsBaudrate.Visible = true;
                labelCanSettingsTimeToSwitch.Enabled = true;

                // Timeout is stored in milliseconds and shown in whole seconds by integer
                // division, so 2500 ms shows as 2. Zero or less selects the last item.
                if (device.can_timeout_ms > 0)
                {
                    NumberFormatter.SetFormat(cbCanSettingsTimeToSwitch, device.can_timeout_ms / 1000);
                }
                else
                {
                    cbCanSettingsTimeToSwitch.SelectedIndex = cbCanSettingsTimeToSwitch.Items.Count - 1;
                }
                bCanSettingsRead.Enabled = true;
                bCanSettingsWrite.Enabled = true;
                bSwitchToCanMode.Enabled = true;
            }
        }

        private void UpdateDrpOptions(F2Device device)
        {
            if (device == null) return;
            bRsSettingsWrite.BackColor = System.Drawing.Color.Gainsboro;

            if (!device.HasFeatureDrpSimulation)
            {
                cbCommunication_simulateDRP.Checked = false;
                cbCommunication_simulateDRP.Text = "- Симуляція ДРП не підтримується пристроєм -";
                cbCommunication_simulateAltDrp.Visible = false;
                numSettings_AltDrpAddr.Visible = false;
                bRsSettingsWrite.Enabled = false;
                bRsSettingsRead.Enabled = false;
            }
            else
            {
                // Supported devices always show DRP simulation checked. The alternate-address
                // option is checked only when a second address is stored.
                cbCommunication_simulateDRP.Checked = true;
                cbCommunication_simulateDRP.Text = "Симуляція ДРП на адресі пристрою";
                cbCommunication_simulateAltDrp.Visible = true;
                cbCommunication_simulateAltDrp.Checked = device.second_drp_addr != 0;
                numSettings_AltDrpAddr.Visible = true;
                // Clamped to the numeric box's range, so a device at address 10 with no second
                // address shows 11 unless the box's maximum is lower.
                numSettings_AltDrpAddr.Value = Fenvato.MathUtils.MathUtils.Clamp(getRecommendedSecondAddr(device), (int)numSettings_AltDrpAddr.Minimum, (int)numSettings_AltDrpAddr.Maximum);
                bRsSettingsWrite.Enabled = true;
                bRsSettingsRead.Enabled = true;
            }
        }

        /// <summary>
        /// Returns the stored second DRP address, or, when it is 0, the device address plus one.
        /// </summary>
        private int getRecommendedSecondAddr(F2Device device)
        {
            if (device.second_drp_addr != 0)
            {
                return device.second_drp_addr;
            }
            else
            {
                return device.Address + 1;
            }
        }
    }
}
