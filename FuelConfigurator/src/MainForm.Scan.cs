/*
 * Scans an RS-485 address range for devices, then fetches each found device's data in fixed stages
 * and refreshes the chart and settings UI. Scan485 disables the controls, raises the minimum
 * message priority to High, saves per-device chart groups and unsaved flags, clears the device
 * list and asks each address for its serial number. It repeats up to ten passes over addresses
 * flagged in addressesWithSerialError. It then runs five numbered request blocks, each retried up
 * to ten times until no device lacks that block's data. Each batch of requests ends with
 * WaitForEmptyQueues. RecalcChartControlsScale sizes the meter grid and places the chart panels
 * below it.
 */
using FuelConfigurator.Device;
using FuelConfigurator.Logging;
using Fenvato.PopUpWindows.ProgressWindow;
using Fenvato.PopUpWindows.SegmentedBarWindow;
using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace FuelConfigurator
{
    partial class MainForm
    {
        /// <summary>
        /// Needs max_address strictly greater than min_address and a ready serial port. Every exit
        /// after the readiness check restores the auto-update timer, priority and button states at
        /// the end.
        /// </summary>
        private async Task Scan485(int min_address, int max_address)
        {
            // Rejects equal bounds too, so a one-address scan such as 5..5 cannot be requested.
            if (max_address <= min_address) throw new ArgumentOutOfRangeException("max_address should be bigger");

            if (!serialPortHandler.IsReady)
            {
                Logger.Log("SerialHandler: not ready to scan");
                return;
            }
            UpdateTitleText();

            tabControl1.Enabled = false;
            btScan485.Enabled = false; // OnTabSwitch: "scan in progress"
            // Auto-update is stopped so its polling does not mix with scan traffic; it is
            // restarted at the end with a 500 ms interval.
            StopAutoUpdate();

            // Drains requests already queued, then admits only High-priority messages until the
            // scan loop ends.
            await serialPortHandler.WaitForEmptyQueues();
            serialPortHandler.MinMessagePriority = Fenvato.SerialPortHandler.MessagePriority.High;

            // Both snapshots are keyed by serial number because Clear below drops the device
            // objects; they are reapplied to matching devices found again.
            string[] UnsavedSerials = f2DevicesManager.Devices.Where(x => x.HasUnsavedChanges).Select(x => x.SerialNumber).ToArray();
            var Groups = f2DevicesManager.Devices.Where(x => x.ChartGroup > 0).Select(x => (x.SerialNumber, x.ChartGroup, x.IsShownInChart)).ToArray();

            // After clearing, only devices that answer during this scan are counted in the list.
            f2DevicesManager.Clear();

            Logger.Log($"==== Scanning RS-485 network [{min_address} - {max_address}]");

            labelAvailableDevices.Text = "Сканування...";

            // One progress cell per address, so scanning 1..247 gives end = 247 cells, and address
            // 5 maps to cell 4.
            int end = max_address - min_address + 1;
            SegmentedBarWindow segmentedProgressWindow = new SegmentedBarWindow(end, "Сканування", "Progress...");

            // Subscribed only for the scan passes and removed before the data-fetch blocks.
            f2DevicesManager.DevicesAdded += F2DevicesManager_DevicesAdded;
            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

            // Also asks address 0 for its serial number before the per-address passes.
            f2CommunicationsHandler.GetSerialNumber(0, Fenvato.SerialPortHandler.MessagePriority.High);

            // The first pass asks every address in order; later passes ask only the addresses
            // gathered into addressesWithSerialError.
            int[] addressesToScan = new int[end];
            for (int i = min_address; i <= max_address; i++)
            {
                addressesToScan[i - min_address] = i;
            }

            await Task.Delay(100);

            for (int scanTry = 1; scanTry <= 10; scanTry++)
            {
                // reset "servicing" data
                addressesWithSerialError.Clear();

                // No retry addresses left means the scan is finished before all ten passes are
                // used.
                if (addressesToScan.Length == 0)
                {
                    break;
                }

                Logger.Log($"Scan iteration {scanTry}/{10}, asking {addressesToScan.Length} addresses");

                foreach (var asked_address in addressesToScan)
                {
                    int colorCell = asked_address - min_address;
                    // Marks the cell as being asked; the 41 ms delay below spaces the requests on
                    // the bus.
                    segmentedProgressWindow[colorCell] = Color.CornflowerBlue;
                    segmentedProgressWindow.SetLabel($"Сканування - адреса {asked_address}  (спроба {scanTry}/{10})");

                    f2CommunicationsHandler.GetSerialNumber(asked_address, Fenvato.SerialPortHandler.MessagePriority.High);
                    await Task.Delay(41);

                    // A cell still marked as being asked after the delay was not recolored
                    // meanwhile, so it is shown as asked with no result yet.
                    if (segmentedProgressWindow[colorCell] == Color.CornflowerBlue)
                    {
                        segmentedProgressWindow[colorCell] = Color.Bisque;
                    }

                    // Repaints every address flagged so far as red after each request, because
                    // flags can arrive for addresses asked earlier.
                    foreach (var address in addressesWithSerialError)
                    {
                        segmentedProgressWindow[address - min_address] = Color.Red;
                    }
                }

                // Waits until every queued request of this pass has been handled before counting
                // devices or building the retry list.
                await serialPortHandler.WaitForEmptyQueues();

                Logger.Log($"Scan iteration {scanTry} done, found {f2DevicesManager.Count} device" + (f2DevicesManager.Count == 1 ? "" : "s") +
                    (addressesWithSerialError.Count == 0 ? "" : $", errors may hide {addressesWithSerialError.Count} more"));

                // Only on the first pass of a scan starting at address 1: addresses
                // 1..min(max_address, 15) that gave no device are added to the retry list. For
                // 1..247 this retries the empty ones among 1..15; for 1..8 only 1..8.
                if (scanTry == 1 && min_address == 1)
                {
                    for (int i = 1, end2 = Fenvato.MathUtils.MathUtils.Min(max_address, 15); i <= end2; i++)
                    {
                        if (!addressesWithSerialError.Contains(i) && f2DevicesManager.FindByAddress(i) == null)
                        {
                            addressesWithSerialError.Add(i);
                        }
                    }
                }

                // The next pass scans only these addresses; an empty list ends the loop at the top
                // of the next pass.
                addressesToScan = addressesWithSerialError.ToArray();
            }

            // Normal message priority is restored once the address scan is complete.
            serialPortHandler.MinMessagePriority = Fenvato.SerialPortHandler.MessagePriority.Low;

            Logger.Log($"====== RS-485 scanned ====== ");

            await Task.Delay(200);

            f2DevicesManager.DevicesAdded -= F2DevicesManager_DevicesAdded;
            ProgressWindow progressWindow = new ProgressWindow("Сканування", "Progress...");

            segmentedProgressWindow.Close();

            if (f2DevicesManager.Count == 0)
            {
                labelAvailableDevices.Text = "Пристрої не знайдені";
            }
            else
            {
                // Reapplies the saved chart group and visibility to devices found again by serial
                // number; devices that did not reply are skipped.
                foreach ((string group_serial_number, int group_index, bool show_in_group) in Groups)
                {
                    var device = f2DevicesManager.FindBySerial(group_serial_number);
                    if (device != null)
                    {
                        device.IsShownInChart = show_in_group;
                        device.ChartGroup = group_index;
                    }
                }

                Invoke((MethodInvoker)(() => f2DevicesManager.UpdateRecentSerialsContextMenu()));
                // Runs in the background without being awaited; its token is cancelled near the
                // end of this method.
                Task.Run(chartPanel_set_devices, cancellationTokenSource.Token);
                tabControl1.Enabled = true;

                #region Block 1, get serial no + version
                // Block 1 asks only devices still without a firmware version; after ten tries the
                // remaining ones get an empty firmware string.
                for (int scanTry = 1; scanTry <= 10; scanTry++)
                {
                    var devices = (f2DevicesManager.Devices
                        .Where(device => !device.HasFirmwareVersion)
                        .ToArray());

                    if (devices.Length == 0) break;

                    progressWindow.SetLabel($"Отримання версії прошивки (спроба {scanTry}/{10})");
                    Logger.Log($"- Required block 1 - ask {scanTry}/{10}...");

                    foreach (var device in devices)
                        f2CommunicationsHandler.GetFirmwareVersion(device);

                    await serialPortHandler.WaitForEmptyQueues();
                }
                
                Logger.Log($"- Required block 1 done");

                foreach (var device in f2DevicesManager.Devices.Where(x => !x.HasFirmwareVersion))
                {
                    device.FirmwareString = string.Empty;
                }
                #endregion

                #region Block 2, get Limit settings
                // From block 2 on, devices disabled by firmware are skipped. Block 2 must precede
                // block 3, which asks only devices that already have limit settings.
                for (int scanTry = 1; scanTry <= 10; scanTry++)
                {
                    F2Device[] devices = f2DevicesManager.Devices
                         .Where(device => !device.IsDisabledByFirmware)
                         .Where(device => !device.HasLimitSettingsData).ToArray();

                    if (devices.Length == 0) break;

                    progressWindow.SetLabel($"Отримання основних налаштувань (спроба {scanTry}/{10})");
                    Logger.Log($"- Required block 2 - ask {scanTry}/{10}...");

                    foreach (var device in devices)
                    {
                        f2CommunicationsHandler.GetLimitSettings(device);
                    }

                    await serialPortHandler.WaitForEmptyQueues();
                }
                Logger.Log($"- Required block 2 done");
                #endregion

                #region Block 3, get Calibrations
                for (int scanTry = 1; scanTry <= 10; scanTry++)
                {
                    F2Device[] devices;
                    devices = f2DevicesManager.Devices
                        .Where(device => !device.IsDisabledByFirmware)
                        .Where(device => device.HasLimitSettingsData).Where(device => !device.HasFlowmapData).ToArray();

                    if (devices.Length == 0) break;

                    progressWindow.SetLabel($"Отримання калібровок (спроба {scanTry}/{10})");
                    Logger.Log($"- Required block 3 - ask {scanTry}/{10}...");

                    // Requests only the flow-map parts still missing, so a retry does not ask
                    // again for parts 1 to 3 that already arrived.
                    foreach (var device in devices)
                    {
                        if (!device.HasFlowmapPart1)
                        {
                            f2CommunicationsHandler.GetFlowMap(device, 1);
                        }
                        if (!device.HasFlowmapPart2)
                        {
                            f2CommunicationsHandler.GetFlowMap(device, 2);
                        }
                        if (!device.HasFlowmapPart3)
                        {
                            f2CommunicationsHandler.GetFlowMap(device, 3);
                        }
                    }

                    await serialPortHandler.WaitForEmptyQueues();
                }

                Logger.Log($"- Required block 3 done");
                #endregion

                #region Block 4, get Additional parameters
                // A device stays in this block while any one of its three parameter sets is
                // missing; only the missing ones are requested.
                for (int scanTry = 1; scanTry <= 10; scanTry++)
                {
                    F2Device[] devices = f2DevicesManager.Devices
                        .Where(device => !device.IsDisabledByFirmware)
                        .Where(x => !x.HasCanParamsData || !x.HasDcamModeData || !x.HasDcamVolumeCorrectionData).ToArray();

                    if (devices.Length == 0) break;

                    progressWindow.SetLabel($"Отримання додаткових опцій (спроба {scanTry}/{10})");
                    Logger.Log($"- Required block 4 - ask {scanTry}/{10}...");

                    foreach (var device in devices)
                    {
                        if (!device.HasCanParamsData)
                        {
                            f2CommunicationsHandler.GetCanParams(device);
                        }

                        if (!device.HasDcamModeData)
                        {
                            f2CommunicationsHandler.GetDcamWorkMode(device);
                        }

                        if (!device.HasDcamVolumeCorrectionData)
                        {
                            f2CommunicationsHandler.GetDoubleVolumeCorrection(device);
                        }
                    }

                    await serialPortHandler.WaitForEmptyQueues();
                }

                Logger.Log($"- Required block 4 done");
                #endregion

                #region Block 5, get DRP options
                // Retries until every enabled device has both its alternate DRP options and its
                // unique ID.
                for (int scanTry = 1; scanTry <= 10; scanTry++)
                {
                    F2Device[] devices = f2DevicesManager.Devices
                        .Where(device => !device.IsDisabledByFirmware)
                        .Where(x => !x.HasAlternateDrpOptions || !x.HasUniqueID).ToArray();

                    if (devices.Length == 0) break;

                    progressWindow.SetLabel($"Отримання додаткових опцій (спроба {scanTry}/{10})");
                    Logger.Log($"- Required block 5 - ask {scanTry}/{10}...");

                    foreach (var device in devices)
                    {
                        if (!device.HasAlternateDrpOptions)
                        {
                            f2CommunicationsHandler.GetAltDrpOptions(device);
                        }

                        if (!device.HasUniqueID)
                        {
                            f2CommunicationsHandler.GetUniqueID(device);
                        }
                    }

                    await serialPortHandler.WaitForEmptyQueues();
                }

                Logger.Log($"- Required block 5 done");
                #endregion

                #region debug info + 'null' replacement
                // Logs one warning for each data item an enabled device still lacks after all
                // retries; the scan goes on without it.
                foreach (var device in f2DevicesManager.Devices.Where(device => !device.IsDisabledByFirmware))
                {
                    if (!device.HasFlowmapPart1)
                    {
                        Logger.Log($"- WRN: device {device} not received FlowmapPart1");
                    }
                    if (!device.HasFlowmapPart2)
                    {
                        Logger.Log($"- WRN: device {device} not received FlowmapPart2");
                    }
                    if (!device.HasFlowmapPart3)
                    {
                        Logger.Log($"- WRN: device {device} not received FlowmapPart3");
                    }
                    if (!device.HasLimitSettingsData)
                    {
                        Logger.Log($"- WRN: device {device} not received LimitSettingsData");
                    }
                    if (!device.HasFirmwareVersion)
                    {
                        Logger.Log($"- WRN: device {device} not received FirmwareVersion");
                    }
                    if (!device.HasCanParamsData)
                    {
                        Logger.Log($"- WRN: device {device} not received HasCanParams");
                    }
                    if (!device.HasDcamModeData)
                    {
                        Logger.Log($"- WRN: device {device} not received HasDcamMode");
                    }
                    if (!device.HasDcamVolumeCorrectionData)
                    {
                        Logger.Log($"- WRN: device {device} not received HasDcamVolumeCorrection");
                    }
                }
                #endregion

                Logger.Log($"====== Data from devices obtained ======");

                // Restores the unsaved-changes flag on devices whose serial numbers had it before
                // the list was cleared.
                foreach (F2Device device in f2DevicesManager.Devices.Where(x => UnsavedSerials.Contains(x.SerialNumber)))
                {
                    device.HasUnsavedChanges = true;
                }

                FirmwareChecker.CheckDevices(f2DevicesManager.Devices);

                // Chart and settings controls are refreshed together through SafeBeginInvoke after
                // all data blocks have finished.
                SafeBeginInvoke((MethodInvoker)(() =>
                {
                    RecalcChartControlsScale();
                    writeChartPanelData();
                    writeChartPanelUI();

                    writeDeviceSummary();
                    UpdateSettingsPage(f2DevicesManager.SelectedDevice);
                    UpdateCanRsPage(f2DevicesManager.SelectedDevice);
                }), true);
            }
            cancellationTokenSource?.Cancel();

            progressWindow.SetLabel("Сканування завершено");
            // Fills the progress bar and keeps it visible for 300 ms before closing.
            progressWindow.Value = 1;
            await Task.Delay(300);
            progressWindow.Close();

            timerAutoUpdate.Interval = 500;
            StartAutoUpdate();
            tabControl1.Enabled = true;

            // Test-pulse and change-address buttons are enabled only when at least one device was
            // found.
            btTestPulse.Enabled = btChangeAddress.Enabled = f2DevicesManager.Count > 0;
            btScan485.Enabled = serialPortHandler.IsReady;
        }

        /// <summary>
        /// Rows are 28 pixels, with room for at least five. Three devices give max(5, 4) × 28 =
        /// 140; ten give 11 × 28 = 308. Charts start 6 pixels below the grid.
        /// </summary>
        private void RecalcChartControlsScale()
        {
            this.SuspendLayout();
            dgvMeters.Height = 28 * Fenvato.MathUtils.MathUtils.Max(5, f2DevicesManager.Count + 1);
            int CONSTANT_TOP = dgvMeters.Bottom + 6;
            int AVAIL_SIZE = this.Height - 60;
            
            chartPanel1.Top = chartPanel2.Top = chartPanel3.Top = chartPanel4.Top = chartFlow.Top = CONSTANT_TOP;
            // Second chart row sits one panel height plus 5 pixels below the first; chartFlow.Top
            // was set to CONSTANT_TOP just above.
            chartPanel5.Top = chartPanel6.Top = chartPanel7.Top = chartPanel8.Top = chartFlow.Top + chartPanel5.Height + 5;
            // The flow chart fills from the chart top to 60 pixels above the form's bottom edge.
            chartFlow.Height = AVAIL_SIZE - CONSTANT_TOP;
            // The button panel follows the chart top but never sits lower than 260.
            panelChartButtons.Top = Fenvato.MathUtils.MathUtils.Min(CONSTANT_TOP, 260);
            this.ResumeLayout(false);
        }
    }
}
