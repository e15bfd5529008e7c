/*
 * Drives periodic polling of the connected devices over the serial link. Each timer tick queues
 * requests through f2CommunicationsHandler: some for every device, and more for the selected
 * device depending on the visible tab and the checked labels. The tick then resizes the timer
 * interval to the time those requests should take. After the queues drain, it asks one incomplete
 * device for one missing item. StopAutoUpdate and StartAutoUpdate gate the timer around long
 * operations, and the address probes send serial-number queries to find devices on addresses 1 to
 * 40.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using FuelConfigurator.Extensions;
using Fenvato;

namespace FuelConfigurator;

public partial class MainForm
{
    private void StopAutoUpdate()
    {
        // Stopping an already stopped timer only logs that fact.
        if (timerAutoUpdate.Enabled)
        {
            Logging.Logger.Log("F2AutoUpdate: stopped");
            timerAutoUpdate.Enabled = false;
        }
        else
        {
            Logging.Logger.Log("F2AutoUpdate: already stopped");
        }
    }

    private void StartAutoUpdate()
    {
        // The checkbox is the user's switch: while it is off, callers that paused the timer for an
        // operation do not restart it.
        if (!checkAutoUpdate.Checked)
        {
            Logging.Logger.Log("F2AutoUpdate: not started, checkbox is off");
            return;
        }

        Logging.Logger.Log("F2AutoUpdate: started");
        timerAutoUpdate.Enabled = true;
    }

    private async void timerAutoUpdate_TickAsync(object sender, EventArgs e)
    {
        // A tick after disposal, or with no serial port present, queues nothing and leaves the
        // interval unchanged.
        if (IsDisposed || !serialPortHandler.IsSerialExist)
        {
            return;
        }

        // While a device is selected, the system is kept awake, and the display too when the form
        // is not minimised, so polling keeps running.
        if (f2DevicesManager.IsDeviceSelected)
        {
            if (WindowState == FormWindowState.Minimized)
            {
                Utils.SleepManager.RequireSystem();
            }
            else
            {
                Utils.SleepManager.RequireDisplay();
            }
        }

        // This adds up one Serial_DataSendPeriod_ms for each counted request queued this tick and
        // is used to size the next interval.
        var totalTimeCost = 0;

        var connectionTabPageSelected = tabControl1.SelectedTab == tabPageConnection;
        var settingsTabPageSelected = tabControl1.SelectedTab == tabPageSettings;
        var canrsTabPageSelected = tabControl1.SelectedTab == tabPageCanRs || tabControl1.SelectedTab == tabPageDoubleCAN;

        foreach (var device in f2DevicesManager.Devices)
        {
            // On the connection tab, any device that has not updated for a long time loses its
            // binding before it is polled.
            if (device.IsLongTimeSinceLastUpdate && connectionTabPageSelected)
            {
                f2DevicesManager.ResetDeviceBinding(device);
            }

            // Devices disabled by firmware are neither polled nor counted in the time budget.
            if (device.IsDisabledByFirmware)
            {
                continue;
            }

            // Every other device gets the minimal request on each tick. Impulse-time requests are
            // added when the chart or the assumed flowrate needs them and the device has flow-map
            // data, with one more for a second cam.
            f2CommunicationsHandler.GetMinRequired(device);
            totalTimeCost += Serial_DataSendPeriod_ms;

            if ((cbAssumedFlowrate.Checked || ChartPanelVisible) && device.HasFlowmapData)
            {
                f2CommunicationsHandler.GetDebugImpTimes(device);
                totalTimeCost += Serial_DataSendPeriod_ms;
                if (device.IsDoubleCamDevice)
                {
                    f2CommunicationsHandler.GetDebugCam2ImpTimes(device);
                    totalTimeCost += Serial_DataSendPeriod_ms;
                }
            }

            // Everything below this point is done only for the device at the selected address.
            if (device.Address != f2DevicesManager.SelectedAddress)
            {
                continue;
            }

            // A stale selected device on the settings or CAN/RS tabs sends the user back to the
            // connection tab and drops its binding, unless test pulses are being sent.
            if (device.IsLongTimeSinceLastUpdate && (settingsTabPageSelected || canrsTabPageSelected) && !sendTestPulseForSelected)
            {
                tabControl1.SelectedTab = tabPageConnection;
                f2DevicesManager.ResetDeviceBinding(device);
            }

            if (sendTestPulseForSelected)
            {
                // Test pulses are not added to totalTimeCost.
                f2CommunicationsHandler.TestPulse(device);
            }

            if (device.IsDoubleCamDevice && device.HasFeatureDoubleCalibratedFlowrates && checkLabelCalibratedFlow.Checked)
            {
                f2CommunicationsHandler.GetDoubleFlowrates(device);
                totalTimeCost += Serial_DataSendPeriod_ms;
            }

            // Settings-page values are polled only while that tab is shown and the form is not
            // minimised, and each checked label adds one request.
            if (settingsTabPageSelected && WindowState != FormWindowState.Minimized)
            {
                if (checkLabelTotal.Checked)
                {
                    f2CommunicationsHandler.GetTotal(device);
                    totalTimeCost += Serial_DataSendPeriod_ms;
                }

                if (checkLabelFromStart.Checked)
                {
                    f2CommunicationsHandler.GetFromStart(device);
                    totalTimeCost += Serial_DataSendPeriod_ms;
                }

                if (checkLabelBlockRfidDrpTest.Checked)
                {
                    f2CommunicationsHandler.GetSingleParamRFID(device);
                    totalTimeCost += Serial_DataSendPeriod_ms;

                    if (device.HasFeatureDrpSimulation)
                    {
                        f2CommunicationsHandler.GetSingleParamDrp(device);
                        totalTimeCost += Serial_DataSendPeriod_ms;

                        // The second DRP is polled only if its address is non-zero and
                        // FindByDrpAddress returns no device for it.
                        if (device.second_drp_addr != 0 && f2DevicesManager.FindByDrpAddress(device.second_drp_addr, device) == null)
                        {
                            f2CommunicationsHandler.GetSingleParamDrp2(device);
                            totalTimeCost += Serial_DataSendPeriod_ms;
                        }
                    }
                }

                if (checkLabelDebugImpTimes.Checked)
                {
                    f2CommunicationsHandler.GetDebugImpTimes(device);
                    totalTimeCost += Serial_DataSendPeriod_ms;
                }

                if (device.IsDoubleCamDevice && checkLabelCam2DebugImpTimes.Checked)
                {
                    f2CommunicationsHandler.GetDebugCam2ImpTimes(device);
                    totalTimeCost += Serial_DataSendPeriod_ms;
                }

                if (checkLabelDebugFuelUl.Checked)
                {
                    f2CommunicationsHandler.GetDebugFuelUl(device);
                    totalTimeCost += Serial_DataSendPeriod_ms;
                }

                if (checkLabelDebugWorktimeMs.Checked)
                {
                    f2CommunicationsHandler.GetDebugWorktimeMs(device);
                    totalTimeCost += Serial_DataSendPeriod_ms;
                }

                if (checkLabelDebugFuelUnsaved.Checked)
                {
                    f2CommunicationsHandler.GetDebugFuelUnsaved(device);
                    totalTimeCost += Serial_DataSendPeriod_ms;
                }

                if (checkLabelDebugRotations.Checked)
                {
                    f2CommunicationsHandler.GetDebugRotations(device);
                    totalTimeCost += Serial_DataSendPeriod_ms;
                }

                if (device.IsDoubleCamDevice)
                {
                    // Cam 2 worktime reuses the cam 1 worktime checkbox, while cam 2 rotations
                    // have a checkbox of their own.
                    if (checkLabelDebugWorktimeMs.Checked)
                    {
                        f2CommunicationsHandler.GetDebugCam2WorktimeMs(device);
                        totalTimeCost += Serial_DataSendPeriod_ms;
                    }

                    if (checkLabelCam2DebugRotations.Checked)
                    {
                        f2CommunicationsHandler.GetDebugCam2Rotations(device);
                        totalTimeCost += Serial_DataSendPeriod_ms;
                    }

                    if (checkLabelDoubleForward.Checked)
                    {
                        f2CommunicationsHandler.GetDoubleFromStart(device);
                        totalTimeCost += Serial_DataSendPeriod_ms;
                    }
                }
            }
        }

        // The interval is the request time with a 400 ms floor, plus 600 ms. For example, a budget
        // of 250 ms gives 1000 ms, and 900 ms gives 1500 ms.
        totalTimeCost = Math.Max(400, totalTimeCost) + 600;
        if (timerAutoUpdate.Interval != totalTimeCost)
        {
            timerAutoUpdate.Interval = totalTimeCost;
        }

        // The awaited method first waits for the queues to empty, so its request goes in behind
        // this tick's polling.
        await AskOneDeviceWithMissingData();
    }

    /// <summary>
    /// Returns false without sending anything when more than two devices are known, or when 15
    /// random picks all hit known addresses. Otherwise it queries a free address.
    /// </summary>
    private bool AskOneRandomAddress()
    {
        if (f2DevicesManager.Count > 2)
        {
            return false;
        }

        var tries = 0;
        do
        {
            // Next's upper bound is exclusive, so addresses run from 1 to 40. The pick is kept in
            // the randomAddress field, which AskOneConsecutiveAddress continues from.
            randomAddress = Program.randomGenerator.Next(1, 41);
            tries++;
        } while (f2DevicesManager.FindByAddress(randomAddress) != null && tries < 15);

        if (f2DevicesManager.FindByAddress(randomAddress) != null)
        {
            return false;
        }

        f2CommunicationsHandler.GetSerialNumber(randomAddress, Fenvato.SerialPortHandler.MessagePriority.Low);

        return true;
    }

    /// <summary>
    /// Steps randomAddress forward, wrapping from 40 to 1, and skips known addresses for up to 12
    /// steps before querying the address it stopped on. For example, starting from 39 with 40
    /// known, 40 is skipped and 1 is queried.
    /// </summary>
    private void AskOneConsecutiveAddress()
    {
        var tries = 0;
        do
        {
            randomAddress++;
            if (randomAddress > 40)
            {
                randomAddress = 1;
            }

            tries++;
        } while (f2DevicesManager.FindByAddress(randomAddress, out _) > -1 && tries < 12);

        f2CommunicationsHandler.GetSerialNumber(randomAddress, Fenvato.SerialPortHandler.MessagePriority.Low);
    }

    /// <summary>
    /// Picks one random device that lacks some data and requests its first missing item. Returns
    /// false when no such device is picked.
    /// </summary>
    private async Task<bool> AskOneDeviceWithMissingData()
    {
        // Waiting first keeps these low-priority requests from piling on top of queued polling.
        await serialPortHandler.WaitForEmptyQueues();

        var device = f2DevicesManager.Devices
            .Where(x => !x.HasAllData)
            .ToArray()
            .RandomElement(Program.randomGenerator);

        if (device == null)
        {
            return false;
        }

        Logging.Logger.Log($"ReAsk for {device}");

        // Only one request is sent per call, in this fixed order, so a new device fills in over
        // several ticks, starting with its firmware version.
        if (!device.HasFirmwareVersion)
        {
            f2CommunicationsHandler.GetFirmwareVersion(device);
        }
        else if (!device.HasLimitSettingsData)
        {
            f2CommunicationsHandler.GetLimitSettings(device);
        }
        else if (!device.HasFlowmapPart1)
        {
            f2CommunicationsHandler.GetFlowMap(device, 1);
        }
        else if (!device.HasFlowmapPart2)
        {
            f2CommunicationsHandler.GetFlowMap(device, 2);
        }
        else if (!device.HasFlowmapPart3)
        {
            f2CommunicationsHandler.GetFlowMap(device, 3);
        }
        else if (!device.HasCanParamsData)
        {
            f2CommunicationsHandler.GetCanParams(device);
        }
        else if (!device.HasUniqueID)
        {
            f2CommunicationsHandler.GetUniqueID(device);
        }
        else if (!device.HasDcamModeData)
        {
            f2CommunicationsHandler.GetDcamWorkMode(device);
        }
        else if (!device.HasAlternateDrpOptions)
        {
            f2CommunicationsHandler.GetAltDrpOptions(device);
        }
        else
        {
            Logging.Logger.Log("Device has all checked fields, why I'm here?");
        }

        return true;
    }
}
