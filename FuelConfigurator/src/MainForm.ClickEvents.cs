/*
 * Handles the main form's button clicks and checkbox changes for flow meter devices. These cover
 * changing a device's bus address, switching between assumed and calibrated flow display with a
 * timed return, correcting calibration coefficients from a measured reference volume, and reading
 * or writing dual-camera mode, direction flags and CAN parameters. Most handlers first call
 * CheckDeviceReadySerialReady, then work on f2DevicesManager.SelectedDevice and queue commands
 * through f2CommunicationsHandler. Edits that are not written to persistent memory right away set
 * device.HasUnsavedChanges so a later save picks them up. Coefficient correction refreshes debug
 * counters in the background while the user fills in dialogs, then rescales one flowmap row per
 * chosen device and writes it back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Fenvato.PopUpWindows;
using Fenvato.PopUpWindows.InputBox;

namespace FuelConfigurator
{
    public partial class MainForm
    {
        /// <summary>
        /// Asks for a new address and checks that it parses, is in range, differs from the current
        /// one and is not used by another device. It then sends the change and updates the local
        /// Address only after the serial queues have drained.
        /// </summary>
        private async void btChangeAddress_Click(object sender, EventArgs e)
        {
            Logging.Logger.LogMethod("btChangeAddress_Click", this.IsShiftPressed);

            if (!this.CheckDeviceReadySerialReady())
            {
                return;
            }

            var device = this.f2DevicesManager.SelectedDevice;

            int min_addr = 1;
            // Devices with the big-address feature accept 1 to 40; other devices accept 1 to 15.
            int max_addr = device.HasFeatureBigAddress ? 40 : 15;
            if (device.HasBugAddress157)
            {
                // Devices with the 1.5.7 address bug are limited to the 16-address block chosen by
                // FlowmapUsed. For example, FlowmapUsed = 1 gives (1 << 4) + 1 = 17 up to 31.
                min_addr = (device.FlowmapUsed << 4) + 1;
                max_addr = (device.FlowmapUsed << 4) + 15;
            }

            string s = InputBox.Show($"Нова адреса ({min_addr} - {max_addr})",
                                device.Address.ToString(),
                                "Нова адреса");
            // byte.TryParse rejects empty text, negative numbers and anything above 255 before the
            // range check runs.
            if (!byte.TryParse(s, out byte new_address))
            {
                Logging.Logger.Log($"'{s}' is not a valid address");
                MessageBoxPresets.ShowError($"'{s}' не є допустимою адресою", MessageBoxButtons.OK);
                return;
            }

            if (new_address < min_addr || new_address > max_addr)
            {
                Logging.Logger.Log($"Address {new_address} not supported by device");
                MessageBoxPresets.ShowError($"Адреса {new_address} не підтримується пристроєм", MessageBoxButtons.OK);
                return;
            }

            if (new_address == device.Address)
            {
                Logging.Logger.Log($"Address {new_address} same as previous");
                return;
            }

            // FindByAddress returns an index of 0 or more on a match. A match only counts as a
            // conflict when it is a different device object.
            if (this.f2DevicesManager.FindByAddress(new_address, out var found_device) >= 0 && found_device != device)
            {
                Logging.Logger.Log($"Device with address {new_address} already exists ({found_device.SerialNumber})");
                MessageBoxPresets.ShowError($"Пристрій з адресою {new_address} вже існує ({found_device.SerialNumber})", MessageBoxButtons.OK);
                return;
            }

            try
            {
                // Devices with the newer command get SetAddressV2. Older ones receive the address
                // together with the device's current cam1 direction and FlowmapUsed.
                if (device.HasFeatureNewAddressCommand)
                {
                    this.f2CommunicationsHandler.SetAddressV2(device, new_address);
                }
                else
                {
                    this.f2CommunicationsHandler.SetAddressDirectionFlowmap(device, new_address, device.cam1_direction, device.FlowmapUsed);
                }

                if (device.HasBugAddress157)
                {
                    // Keeps the low nibble and re-adds the FlowmapUsed block, so the stored
                    // address stays inside that block. For example, 20 with FlowmapUsed 1 gives
                    // (20 & 0xf) + 16 = 4 + 16 = 20.
                    new_address = (byte)((new_address & 0xf) + (device.FlowmapUsed << 4));
                }

                // Waiting for the queues to empty plus another 100 ms means the address command
                // has been sent before the device object takes the new address.
                await this.serialPortHandler.WaitForEmptyQueues();
                await Task.Delay(100);

                device.Address = new_address;

                // Users without config tab access cannot save later, so the address is written to
                // persistent memory at once. Otherwise the device is only flagged as changed.
                if (!this.loginManager.AllowConfigTabs)
                {
                    this.f2CommunicationsHandler.WriteToPersistentMemory(device); // save address change for device
                }
                else
                {
                    device.HasUnsavedChanges = true;
                }

                this.f2DevicesManager.ResetDeviceBinding(device);

                this.UpdateTitleText();
            }
            catch (Exception ex)
            {
                // Any exception from the send, the wait or the rebinding lands here. In that case
                // device.Address is left unchanged only if the throw came before the assignment
                // above.
                Logging.Logger.LogException(ex, "changing device address");
                Logging.Logger.Log(ex.ToString());
                MessageBoxPresets.ShowError(ex.Message, MessageBoxButtons.OK);
            }
        }

        private void bCalibrationPrevFlow_Click(object sender, EventArgs e)
        {
        }
        private void bCalibrationNextFlow_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Shows the firmware 1.5.7 notice about high-pressure mode adding 16 to the address, for a
        /// selected device that has the bug. The message appears at most once while the flag stays
        /// set. Without ignoreTabPage it also requires the high-pressure radio button to be checked
        /// and the Settings tab to be selected.
        /// </summary>
        void Show_rbFlowPressureHigh_HasAddress157BugApplied(bool ignoreTabPage)
        {
            if (!this.rbFlowPressureHigh_HasAddress157BugApplied_show &&
                this.f2DevicesManager.SelectedDevice.HasBugAddress157)
            {
                if (ignoreTabPage || this.rbPressureModeHigh.Checked)
                {
                    if (ignoreTabPage || this.tabControl1.SelectedTab == this.tabPageSettings)
                    {
                        // The flag is set before the modal box opens, so re-entry from events
                        // during the dialog does not show it again.
                        this.rbFlowPressureHigh_HasAddress157BugApplied_show = true;

                        MessageBoxPresets.ShowInfo("У прошивці CAN_1.5.7 присутня помилка, що змінює адресу пристрою (+16) при виборі режиму 'високий тиск'.\n\nЦе не впливає на загальну точність роботи приладу, але врахуйте це або зверніться до виробника для оновлення прошивки до 1.5.8+",
                                                    MessageBoxButtons.OK);
                    }
                }
            }
        }

        private void btClearLog_Click(object sender, EventArgs e)
        {
            // The log is cleared only when the warning is confirmed with OK.
            if (MessageBoxPresets.ShowWarning("Ви дійсно хочете очистити лог?", MessageBoxButtons.OKCancel) != DialogResult.OK)
            {
                return;
            }

            Logging.Logger.ClearLog();
        }

        /// <summary>
        /// Checked means assumed flowrate: the countdown stops and both debug impulse-time labels
        /// are forced on and read-only. Unchecking with calibration rights switches to calibrated
        /// flow for a limited time. Unchecking without those rights switches without a timer and
        /// leaves checkLabelCalibratedFlow as it was.
        /// </summary>
        private void cbAssumedFlowrate_CheckedChanged(object sender, EventArgs e)
        {
            if (cbAssumedFlowrate.Checked)
            {
                this.timerFlowTypeReturn.Stop();

                cbAssumedFlowrate.BackColor = System.Drawing.Color.Gainsboro;
                cbAssumedFlowrate.Text = "Орієнтовний потік";
                checkLabelDebugImpTimes.Checked = true;
                checkLabelDebugImpTimes.Readonly = true;
                checkLabelCam2DebugImpTimes.Checked = true;
                checkLabelCam2DebugImpTimes.Readonly = true;
                checkLabelCalibratedFlow.Readonly = true;
            }
            else if (this.loginManager.AllowCalibration)
            {
                // Starts a 600-step countdown. timerFlowTypeReturn_Tick takes one off per tick and
                // shows the remainder as seconds in the checkbox text.
                this.timerFlowTypeReturnSeconds = 600;
                this.timerFlowTypeReturn.Start();

                cbAssumedFlowrate.BackColor = System.Drawing.Color.Orange;
                cbAssumedFlowrate.Text = $"Калібрований потік ({this.timerFlowTypeReturnSeconds}с)";
                checkLabelDebugImpTimes.Checked = true;
                checkLabelDebugImpTimes.Readonly = false;
                checkLabelCam2DebugImpTimes.Checked = true;
                checkLabelCam2DebugImpTimes.Readonly = false;
                checkLabelCalibratedFlow.Readonly = false;
                checkLabelCalibratedFlow.Checked = true;
            }
            else
            {
                cbAssumedFlowrate.BackColor = System.Drawing.Color.Orange;
                cbAssumedFlowrate.Text = "Калібрований потік";
                checkLabelDebugImpTimes.Checked = true;
                checkLabelDebugImpTimes.Readonly = false;
                checkLabelCam2DebugImpTimes.Checked = true;
                checkLabelCam2DebugImpTimes.Readonly = false;
            }

            // The main tab is updated after every branch so it follows the checkbox state.
            this.SetAssumedFlowrateOnMainTab(cbAssumedFlowrate.Checked);
        }

        /// <summary>
        /// When the count reaches 0, setting Checked to true raises
        /// cbAssumedFlowrate_CheckedChanged. That handler stops this timer and restores the
        /// assumed-flow display.
        /// </summary>
        private void timerFlowTypeReturn_Tick(object sender, EventArgs e)
        {
            this.timerFlowTypeReturnSeconds--;
            this.cbAssumedFlowrate.Text = $"Калібрований потік ({this.timerFlowTypeReturnSeconds}с)";

            if (this.timerFlowTypeReturnSeconds <= 0)
            {
                cbAssumedFlowrate.Checked = true;
            }
        }

        private void checkAutoUpdate_CheckedChanged(object sender, EventArgs e)
        {
            if (checkAutoUpdate.Checked)
            {
                this.StartAutoUpdate();
            }
            else
            {
                this.StopAutoUpdate();
            }
        }

        private void bShowLog_Click(object sender, EventArgs e)
        {
            // Holding Shift toggles the fast console when it is available; otherwise the regular
            // log window opens.
            if (this.IsShiftPressed && Logging.FastConsole.IsAvailable)
            {
                Logging.FastConsole.Toggle();
            }
            else
            {
                Logging.Logger.ShowLog();
            }
        }

        /// <summary>
        /// Key releases that happen while another window has focus do not reach this form, so the
        /// Shift and Alt states are cleared when the form loses activation.
        /// </summary>
        private void MainForm_Deactivate(object sender, EventArgs e)
        {
            this.OnShiftReleased();
            this._alt_pressed = false;
        }

        private void bHallBeep_Click(object sender, EventArgs e)
        {
            Logging.Logger.LogMethod("bHallBeep_Click", false);

            // Toggles whether the Hall sensor view should beep; the button text shows the new
            // state.
            this.hall_need_beep = !this.hall_need_beep;
            this.bHallBeep.Text = this.hall_need_beep ? "Beep\n(on)" : "Beep\n(off)";
        }

        /// <summary>
        /// Calibration-only. Rescales one flowmap row per chosen device using the ratio between a
        /// real reference volume and the volume the device counted, then writes and re-reads that
        /// flowmap part.
        /// </summary>
        private void bCorrectCoefficient_Click(object sender, EventArgs e)
        {
            if (!this.loginManager.AllowCalibration)
            {
                return;
            }

            Logging.Logger.LogMethod("bCorrectCoefficient_Click", false);
            if (this.f2DevicesManager.Count == 0)
            {
                Logging.Logger.Log("CorrectCoeff, f2DevicesManager: no devices");
                MessageBoxPresets.ShowError("Пристроїв не знайдено", MessageBoxButtons.OK);
                return;
            }

            if (!this.f2CommunicationsHandler.Ready)
            {
                return;
            }

            // Not awaited, so it runs while the dialogs below are open. It pauses auto update on
            // the UI thread, requests debug fuel counters for every charted device, waits for the
            // serial queues to empty, then restarts auto update.
            Task.Run(async () =>
            {
                this.SafeInvoke(new MethodInvoker(() =>
                {
                    this.StopAutoUpdate();
                }), true);

                foreach (var device in this.f2DevicesManager.Devices.Where(x => x.IsShownInChart))
                {
                    this.f2CommunicationsHandler.GetDebugFuelUl(device);
                }

                await this.serialPortHandler.WaitForEmptyQueues();

                this.SafeBeginInvoke(new MethodInvoker(() =>
                {
                    this.StartAutoUpdate();
                }), true);
            });

            // Item 0 is a placeholder, so IntValue 0 means no row was chosen. Item i + 1 shows
            // BaseFlowrates[i], which makes the selected row 1-based.
            var flowrateInputData = new ListInputBoxData("Рядок для корекції",
                                                            FuelConfigurator.Database.AutoCalibratingControllerConfig.BaseFlowrates
                                                                .Select((x, i) => $"#{i + 1} - {x:F1} л/год")
                                                                .Prepend("- Оберіть рядок для корекції -")
                                                            .ToArray(), "");
            var volumeInputData = new TextInputBoxData("Реальний об'єм", this.tbTargetVolume.Text);
            var applyChangesData = new BooleanInputBoxData("Стерти об'єм \"від запуску\" у обраних", true);

            double targetVolumeFromStart;
            DialogResult dr;
            string message = "Корекція - оберіть параметри";
            // Shows the dialog again with an error message until the input is valid, or returns on
            // cancel. If both checks fail, the row message replaces the volume message. The 0.25
            // minimum is only checked when the other inputs passed.
            do
            {
                bool fail = false;

                dr = InputBox.Show(new InputBoxData[] { flowrateInputData, volumeInputData, applyChangesData }, message);
                if (DialogResult.OK != dr)
                {
                    Logging.Logger.Log("CorrectCoeff: user cancelled operation");
                    return;
                }

                if (!double.TryParse(NumberFormatter.NormalizeNumberText(volumeInputData.StringValue), out targetVolumeFromStart))
                {
                    fail = true;
                    message = "Об'єм не розпізнано.  Повторіть ввід";
                }

                if (flowrateInputData.IntValue == 0)
                {
                    fail = true;
                    message = "Не обрано рядок для корекції.  Повторіть ввід";
                }

                if (!fail && targetVolumeFromStart < 0.25)
                {
                    fail = true;
                    message = "Замалий об'єм.  Повторіть ввід";
                }

                if (!fail)
                {
                    break;
                }
            } while(true);

            int target_flowrate_row = (int)flowrateInputData.IntValue;
            // The flowmap is read and written in parts; this finds the part that holds the chosen
            // row.
            int target_flowrate_part = Device.Flowmap.GetPartFromRow(target_flowrate_row);

            // One checkbox per device, in Devices order. A box is pre-checked when the device is
            // charted and its volume is near the target. The loop below matches entries to devices
            // by this index.
            var applyToDevicesData = f2DevicesManager.Devices.Select(device =>
                                        new BooleanInputBoxData(
                                            $"{device} - {device.VolumeFromStartPrecise:F3} л",
                                            device.IsShownInChart && device.IsVolumeNear(targetVolumeFromStart))).ToArray();

            // Single-camera correction. The counted volume is VolumeFromStart plus fwd_fuel_uL
            // converted from µL to litres. At least 0.4 L is required before a new coefficient is
            // proposed.
            void Handle1camDevice(double targetVolume, Device.F2Device device, int row)
            {
                double currentVolume = device.VolumeFromStart + device.fwd_fuel_uL / 1e6f;

                if (currentVolume < 0.4)
                {
                    MessageBoxPresets.ShowInfo($"{device} - пролито замалий об'єм (мінімум 0.4л)", MessageBoxButtons.OK);
                    Logging.Logger.Log("CorrectCoeff: VolumeFromStart too small");
                    return;
                }

                int currentCoeff = device.flowmap.GetCoeffInRow(row, device.IsHighFlowmapUsed);
                // New coefficient = current × target ÷ counted, rounded half away from zero. For
                // example, 10000 × 10 ÷ 10.2 = 9803.92, which gives 9804.
                uint proposeCoeff = (uint)Fenvato.MathUtils.MathUtils.Round(
                                    currentCoeff * targetVolume / currentVolume,
                                    MidpointRounding.AwayFromZero);

                string msg = $"Пристрій: {device}\n" +
                                $"Поточний об'єм - {currentVolume:F3}\n" +
                                $"Цільовий об'єм - {targetVolume:F2}\n\n" +
                                $"Поточний коефіцієнт {currentCoeff}\n" +
                                $"Пропоную коефіцієнт {proposeCoeff}";

                DialogResult confirmation;
                // For 10000 µL pulse volume the usual range is 8000 to 13000; for 20000 µL it is
                // 16000 to 26000. Outside that range a warning is shown and still needs OK. In
                // range, a change of 2 or less is reported as negligible and nothing is written.
                if (device.pulseVolume_ul == 10000 && (proposeCoeff > 13000 || proposeCoeff < 8000))
                {
                    Logging.Logger.Log($"CorrectCoeff: coeff outside of 10ml usual range ({proposeCoeff})");
                    confirmation = MessageBoxPresets.ShowWarning(msg + " <- за звичайними межами", MessageBoxButtons.OKCancel);
                }
                else if (device.pulseVolume_ul == 20000 && (proposeCoeff > 26000 || proposeCoeff < 16000))
                {
                    Logging.Logger.Log($"CorrectCoeff: coeff outside of 20ml usual range  ({proposeCoeff})");
                    confirmation = MessageBoxPresets.ShowWarning(msg + " <- за звичайними межами", MessageBoxButtons.OKCancel);
                }
                else if (Fenvato.MathUtils.MathUtils.Abs(proposeCoeff - currentCoeff) <= 2)
                {
                    Logging.Logger.Log("CorrectCoeff: coeff not changed");
                    MessageBoxPresets.ShowInfo(msg + " <- несуттєва зміна", MessageBoxButtons.OK);
                    return;
                }
                else
                {
                    confirmation = MessageBoxPresets.ShowInfo(msg, MessageBoxButtons.OKCancel);
                }

                if (confirmation != DialogResult.OK)
                {
                    Logging.Logger.Log($"CorrectCoeff: user cancelled for {device}");
                    return;
                }

                Logging.Logger.Log($"CorrectCoeff: setting {proposeCoeff} for {device}");

                // This only edits the local flowmap. The caller validates it and sends it to the
                // device.
                device.flowmap.SetCoeffInRow(row, device.IsHighFlowmapUsed, proposeCoeff);
                device.HasUnsavedChanges = true;
            }

            // Camera F correction. It uses the cam1 forward volume in µL and needs at least 0.45
            // L. Passing false to the flowmap selects the row set used for this camera.
            void Handle2camDeviceCam1(double targetVolume, Device.F2Device device, int row)
            {
                if (device.cam1_fromstart_forward / 1e6f < 0.45f)
                {
                    MessageBoxPresets.ShowInfo($"{device} - замалий об'єм камери F (мінімум 0.45л)", MessageBoxButtons.OK);
                    Logging.Logger.Log("CorrectCoeff: cam1_fromstart_forward too small");
                    return;
                }

                int currentCoeff = device.flowmap.GetCoeffInRow(row, false);
                // Same ratio as the single-camera case, with cam1_fromstart_forward converted to
                // litres as the counted volume.
                uint proposeCoeff = (uint)Fenvato.MathUtils.MathUtils.Round(
                                    currentCoeff * targetVolume / (device.cam1_fromstart_forward / 1e6f),
                                    MidpointRounding.AwayFromZero);

                string msg = $"Пристрій: {device} - камера F\n" +
                                $"Поточний об'єм - {device.cam1_fromstart_forward / 1e6f:F2}\n" +
                                $"Цільовий об'єм - {targetVolume:F2}\n\n" +
                                $"Поточний коефіцієнт - {currentCoeff}\n" +
                                $"Пропоную коефіцієнт {proposeCoeff}";

                DialogResult confirmation;
                // The same range warnings and the negligible-change check of 2 or less apply here.
                if (device.pulseVolume_ul == 10000 && (proposeCoeff > 13000 || proposeCoeff < 8000))
                {
                    Logging.Logger.Log($"CorrectCoeff: coeff {proposeCoeff} outside of 10ml usual range");
                    confirmation = MessageBoxPresets.ShowWarning(msg + " <- за звичайними межами", MessageBoxButtons.OKCancel);
                }
                else if (device.pulseVolume_ul == 20000 && (proposeCoeff > 26000 || proposeCoeff < 16000))
                {
                    Logging.Logger.Log($"CorrectCoeff: coeff {proposeCoeff} outside of 20ml usual range)");
                    confirmation = MessageBoxPresets.ShowWarning(msg + " <- за звичайними межами", MessageBoxButtons.OKCancel);
                }
                else if (Fenvato.MathUtils.MathUtils.Abs(proposeCoeff - currentCoeff) <= 2)
                {
                    Logging.Logger.Log("CorrectCoeff: coeff not changed");
                    MessageBoxPresets.ShowInfo(msg + " <- несуттєва зміна", MessageBoxButtons.OK);
                    return;
                }
                else
                {
                    confirmation = MessageBoxPresets.ShowInfo(msg, MessageBoxButtons.OKCancel);
                }

                if (confirmation != DialogResult.OK)
                {
                    Logging.Logger.Log($"CorrectCoeff: user cancelled for {device} cam1");
                    return;
                }

                Logging.Logger.Log($"CorrectCoeff: set {proposeCoeff} for {device} cam1");
                device.flowmap.SetCoeffInRow(row, false, proposeCoeff);
                device.HasUnsavedChanges = true;
            }

            // Camera R correction. It uses the cam2 forward volume and the row set selected by
            // true, with the same 0.45 L minimum and the same checks as camera F.
            void Handle2camDeviceCam2(double targetVolume, Device.F2Device device, int row)
            {
                if (device.cam2_fromstart_forward / 1e6f < 0.45f)
                {
                    MessageBoxPresets.ShowInfo($"{device} - замалий об'єм камери R (мінімум 0.45л)", MessageBoxButtons.OK);
                    Logging.Logger.Log("CorrectCoeff: cam2_fromstart_forward too small");
                    return;
                }

                int currentCoeff = device.flowmap.GetCoeffInRow(row, true);
                uint proposeCoeff = (uint)Fenvato.MathUtils.MathUtils.Round(
                                    currentCoeff * targetVolume / (device.cam2_fromstart_forward / 1e6f),
                                    MidpointRounding.AwayFromZero);

                string msg = $"Пристрій: {device} - камера R\n" +
                                $"Поточний об'єм - {device.cam2_fromstart_forward / 1e6f:F2}\n" +
                                $"Цільовий об'єм - {targetVolume:F2}\n\n" +
                                $"Поточний коефіцієнт - {currentCoeff}\n" +
                                $"Пропоную коефіцієнт {proposeCoeff}";

                DialogResult confirmation;
                if (device.pulseVolume_ul == 10000 && (proposeCoeff > 13000 || proposeCoeff < 8000))
                {
                    Logging.Logger.Log($"CorrectCoeff: coeff {proposeCoeff} outside of 10ml usual range");
                    confirmation = MessageBoxPresets.ShowWarning(msg + " <- за звичайними межами", MessageBoxButtons.OKCancel);
                }
                else if (device.pulseVolume_ul == 20000 && (proposeCoeff > 26000 || proposeCoeff < 16000))
                {
                    Logging.Logger.Log($"CorrectCoeff: coeff {proposeCoeff} outside of 20ml usual range)");
                    confirmation = MessageBoxPresets.ShowWarning(msg + " <- за звичайними межами", MessageBoxButtons.OKCancel);
                }
                else if (Fenvato.MathUtils.MathUtils.Abs(proposeCoeff - currentCoeff) <= 2)
                {
                    Logging.Logger.Log("CorrectCoeff: coeff not changed");
                    MessageBoxPresets.ShowInfo(msg + " <- несуттєва зміна", MessageBoxButtons.OK);
                    return;
                }
                else
                {
                    confirmation = MessageBoxPresets.ShowInfo(msg, MessageBoxButtons.OKCancel);
                }

                if (confirmation != DialogResult.OK)
                {
                    Logging.Logger.Log($"CorrectCoeff: user cancelled for {device}");
                    return;
                }

                Logging.Logger.Log($"CorrectCoeff: set {proposeCoeff} for {device}");
                device.flowmap.SetCoeffInRow(row, true, proposeCoeff);
                device.HasUnsavedChanges = true;
            }

            // The second dialog picks the devices; cancelling here leaves all flowmaps unchanged.
            if (DialogResult.OK != InputBox.Show(applyToDevicesData, "Оберіть лічильники"))
            {
                Logging.Logger.Log("CorrectCoeff: user cancelled operation");
                return;
            }

            var resetUltralsData = applyChangesData.BoolValue;
            var devicesToResetUltrals = new List<Device.F2Device>();
            for (int i = 0; i < this.f2DevicesManager.Count; i++)
            {
                // Index i matches applyToDevicesData to Devices, so the device list must keep the
                // same order as when the checkboxes were built.
                if ((applyToDevicesData[i] as BooleanInputBoxData).BoolValue)
                {
                    var device = this.f2DevicesManager.Devices[i];

                    Logging.Logger.Log($"CorrectCoeff: processing {device}");
                    // Dual-camera devices get both cameras corrected separately against the same
                    // target volume.
                    if (device.IsDoubleCamDevice)
                    {
                        Handle2camDeviceCam1(targetVolumeFromStart, device, target_flowrate_row);
                        Handle2camDeviceCam2(targetVolumeFromStart, device, target_flowrate_row);
                    }
                    else
                    {
                        Handle1camDevice(targetVolumeFromStart, device, target_flowrate_row);
                    }

                    // If validation fails, the part is re-read from the device to replace the
                    // local edits. The device is then skipped, so it is neither written nor reset.
                    if (!FuelConfigurator.Device.Flowmap.Validate(device, showUnusualValueWarning: false))
                    {
                        this.f2CommunicationsHandler.GetFlowMap(device, target_flowrate_part); // restore flowmap
                        continue;
                    }

                    if (device.HasUnsavedChanges)
                    {
                        // A record of the correction is stored in the database before the part is
                        // written. The part is then read back so its contents are checked again
                        // after writing.
                        this.databaseManager.SaveAction(device.SerialNumber, $"CoeffCorrection (row {target_flowrate_row}) => {device.flowmap.ToDbString()}"); // log
                        this.f2CommunicationsHandler.SetFlowMap(device, target_flowrate_part);

                        this.f2CommunicationsHandler.GetFlowMap(device, target_flowrate_part); // because of its validation after writing
                    }

                    // Counter resets are collected and run after the loop, so they are queued
                    // after all flowmap writes.
                    if (resetUltralsData)
                    {
                        devicesToResetUltrals.Add(device);
                    }
                }
            }

            foreach (var device in devicesToResetUltrals)
            {
                // Resets the from-start counters on the device and clears the matching local
                // totals, so the next correction starts from zero.
                this.f2CommunicationsHandler.ResetFromStartCounters(device);
                device.fwd_fuel_uL = 0;
                device.integratedVolumeFromStart = 0;
            }
        }

        private void bAnalyseLog_Click(object sender, EventArgs e)
        {
            // Runs the log analyzer over the current log lines against the known devices.
            var la = new Logging.LogAnalyzer();
            la.Analyse(Logging.Logger.GetLogStrings(), this.f2DevicesManager);
        }

        private void bGetDcamMode_Click(object sender, EventArgs e)
        {
            Logging.Logger.LogMethod("bGetDcamMode_Click", false);

            if (!this.CheckDeviceReadySerialReady())
            {
                return;
            }

            // Only queues the read. The mode shown on screen updates when the reply is handled.
            this.f2CommunicationsHandler.GetDcamWorkMode(this.f2DevicesManager.SelectedDevice);
        }

        private void bApplyDcamMode_Click(object sender, EventArgs e)
        {
            Logging.Logger.LogMethod("bApplyDcamMode_Click", false);

            if (!this.CheckDeviceReadySerialReady())
            {
                return;
            }

            var device = this.f2DevicesManager.SelectedDevice;
            // The combo box index is cast straight to DCAM_MODE, so the item order must match the
            // enum values.
            Device.DCAM_MODE new_dcam_mode = (Device.DCAM_MODE)this.cbDcamMode.SelectedIndex;
            if (device.dcam_mode == new_dcam_mode)
            {
                Logging.Logger.Log($"New mode is same ({new_dcam_mode}) as current");
                return;
            }

            // The device is flagged as changed before sending; nothing is sent when the selected
            // mode equals the stored one.
            device.HasUnsavedChanges = true;
            this.f2CommunicationsHandler.SetDcamWorkMode(device, new_dcam_mode);
        }

        private void bReadCanParams_Click(object sender, EventArgs e)
        {
            Logging.Logger.LogMethod("bReadCanParams_Click", false);

            if (!this.CheckDeviceReadySerialReady())
            {
                return;
            }

            // Queues a CAN parameter read for the selected device.
            this.f2CommunicationsHandler.GetCanParams(this.f2DevicesManager.SelectedDevice);
        }

        private void btSetDoubleFlags_Click(object sender, EventArgs e)
        {
            Logging.Logger.LogMethod("btSetDoubleFlags_Click", false);

            if (!this.CheckDeviceReadySerialReady())
            {
                return;
            }

            Device.F2Device device = this.f2DevicesManager.SelectedDevice;

            // A checked Forward radio button gives +1; otherwise the flag is -1.
            sbyte new_forwardflag_cam1 = (sbyte)(this.rbFlowDirection1Forward.Checked ? 1 : -1);
            sbyte new_forwardflag_cam2 = (sbyte)(this.rbFlowDirection2Forward.Checked ? 1 : -1);

            // The skip applies only to dual-camera devices whose two flags both match.
            // Single-camera devices always get the command.
            if (device.IsDoubleCamDevice && device.cam1_direction == new_forwardflag_cam1 && device.cam2_direction == new_forwardflag_cam2)
            {
                Logging.Logger.Log($"New parameters (d1:{new_forwardflag_cam1}, f2:{new_forwardflag_cam2}) are same as on device");
                return;
            }

            try
            {
                // Only exceptions thrown while queuing the command are caught here; they are
                // logged and shown.
                this.f2CommunicationsHandler.SetFlagsV2(device, new_forwardflag_cam1, new_forwardflag_cam2);
            }
            catch (Exception ex)
            {
                Logging.Logger.LogException(ex, "writing general serrings");
                MessageBoxPresets.ShowError(ex.Message, MessageBoxButtons.OK);
            }
        }

        private void btGetDoubleFlags_Click(object sender, EventArgs e)
        {
            Logging.Logger.LogMethod("btGetDoubleFlags_Click", false);

            if (!this.CheckDeviceReadySerialReady())
            {
                return;
            }

            // Reads flowmap part 3 of the selected device to fetch the current flags.
            this.f2CommunicationsHandler.GetFlowMap(this.f2DevicesManager.SelectedDevice, 3);
        }
    }
}
