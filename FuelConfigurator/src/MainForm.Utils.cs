/*
 * Main-form helpers and handlers: reading a Y value off a chart series by interpolation,
 * formatting numbers with a precision chosen by magnitude, writing a device serial number, testing
 * or showing the flow map, the chart volume reminder, writing CAN settings and switching a device
 * to CAN mode. The device handlers follow one pattern. They check readiness with
 * CheckDeviceReadySerialReady, then queue commands through f2CommunicationsHandler. They await
 * serialPortHandler.WaitForEmptyQueues when a later step depends on those commands having been
 * sent.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using Fenvato;
using Fenvato.MathUtils;
using Fenvato.PopUpWindows;

namespace FuelConfigurator;

public partial class MainForm
{
    #region Interpolation

    /// <summary>
    /// Expects the points to be sorted by ascending X and at least one point to exist. It finds the
    /// first point whose X is greater than xval. Values before the first point, or at or past the
    /// last, are clamped to the end Y values. Values in between are mapped between that point and
    /// the one before it.
    /// </summary>
    private static double InterpolateY(Series s, double xval)
    {
        var seriesSize = s.Points.Count;

        var index = 0;
        while (index < seriesSize)
        {
            if (s.Points[index].XValue > xval)
            {
                break;
            }

            index++;
        }

        // For example, with points (0,10) and (5,20), an xval of -1 gives 10 here and an xval of 7
        // gives 20 below.
        if (index == 0)
        {
            return s.Points[0].YValues[0];
        }

        if (index == seriesSize)
        {
            return s.Points[seriesSize - 1].YValues[0];
        }

        return MathUtils.Map(xval, s.Points[index - 1].XValue, s.Points[index].XValue, s.Points[index - 1].YValues[0], s.Points[index].YValues[0]);
    }

    /// <summary>
    /// Larger magnitudes get fewer decimals: 3.14159 gives "3.142", 123.456 gives "123.46", 1234.56
    /// gives "1234.6" and 12345.6 gives "12346". The invariant culture keeps the dot separator
    /// whatever the system locale is.
    /// </summary>
    public static string FormatNumber(double number)
    {
        var format = "F0";
        var absnumber = MathUtils.Abs(number);
        if (absnumber < 10.0)
        {
            format = "F3";
        }
        else if (absnumber < 1000.0)
        {
            format = "F2";
        }
        else if (absnumber < 10000.0)
        {
            format = "F1";
        }

        return number.ToString(format, CultureInfo.InvariantCulture);
    }

    #endregion Interpolation

    #region Connection

    private async void bSerialNumberWrite_Click(object sender, EventArgs e)
    {
        var serialString = tbSerialNumber.Text.Trim();
        Logging.Logger.LogMethod(nameof(bSerialNumberWrite_Click), serialString);

        if (!CheckDeviceReadySerialReady())
        {
            return;
        }

        var device = f2DevicesManager.SelectedDevice;

        // Accepted lengths are 6 to 15 characters after trimming.
        if (serialString.Length < 6 || serialString.Length > 15)
        {
            Logging.Logger.Log($"Serial string '{serialString}' length error");
            MessageBoxPresets.ShowError("Неправильна довжина серійного номера", MessageBoxButtons.OK);
            return;
        }

        var stringBuilder = new StringBuilder(50);
        stringBuilder.Append("SetSerial => " + serialString);

        if (device.UniqueIDValid)
        {
            stringBuilder.Append($"; uniqueID: {device.unique_id_string}");
        }

        if (device.pcbType > 0)
        {
            stringBuilder.Append($"; PcbType: {device.pcbType}");
        }

        if (device.HasFirmwareVersion)
        {
            stringBuilder.Append("; Firmware: " + device.FirmwareString);
        }

        // The attempt is recorded under the current serial number before the same-value and
        // duplicate checks, so attempts rejected by those checks are logged too.
        databaseManager.SaveAction(device.SerialNumber, stringBuilder.ToString());

        if (serialString == device.SerialNumber)
        {
            Logging.Logger.Log($"Serial '{serialString}' already set");
            return;
        }

        // Duplicates are checked only against the other devices currently in the manager.
        var serials = f2DevicesManager.Devices.Where(x => x != device).Select(x => x.SerialNumber);
        if (serials.Any(x => x == serialString))
        {
            Logging.Logger.Log("Duplicated serial '" + serialString + "'");
            MessageBoxPresets.ShowError("Один із підключених пристроїв вже має серійний номер " + serialString, MessageBoxButtons.OK);
            return;
        }

        try
        {
            tbSerialNumber.Text = "...";
            f2CommunicationsHandler.SetSerialNumber(device, serialString);

            // Reading the serial back and waiting for the queues confirms the write. The
            // unsaved-changes flag is set only if the device now reports the new value.
            f2CommunicationsHandler.GetSerialNumber(device, Fenvato.SerialPortHandler.MessagePriority.Low);
            await serialPortHandler.WaitForEmptyQueues();

            if (device.SerialNumber == serialString)
            {
                device.HasUnsavedChanges = true;
                UpdateSaveAllButtonState(device);
            }
        }
        catch (ArgumentException aexception)
        {
            // An ArgumentException from these calls is shown to the user with its message instead
            // of escaping the async void handler.
            Logging.Logger.LogException(aexception, "writing serial number");
            MessageBoxPresets.ShowError("Перевірте серійний номер\n" + aexception.Message, MessageBoxButtons.OK);
        }
    }

    #endregion Connection

    private void btCalibrationTableShowTime_Click(object sender, EventArgs e)
    {
        Logging.Logger.LogMethod(nameof(btCalibrationTableShowTime_Click), IsShiftPressed);

        // Shift+click sweeps test flowrates through the device's flow map, while a plain click
        // shows the stored table as text.
        if (IsShiftPressed)
        {
            OnShiftReleased();

            if (!CheckDeviceReadySerialReady())
            {
                return;
            }

            chartForm?.ClearChart();

            // Each step adds an integer seventeenth of the current rate plus 1: 15, 16, 17, 19,
            // 21, ..., 33, 35, 38, and so on, stopping below 14200.
            for (uint testFlowrate = 15; testFlowrate < 14200u; testFlowrate += testFlowrate / 17u + 1)
            {
                f2CommunicationsHandler.TestFlowMap(f2DevicesManager.SelectedDevice, testFlowrate);
            }
        }
        else
        {
            if (f2DevicesManager.SelectedDevice == null)
            {
                Logging.Logger.Log("DeviceManager: SelectedDevice is null");
                return;
            }

            MessageBoxPresets.ShowInfo(f2DevicesManager.SelectedDevice.flowmap.ToDebugString(), "Оригінальна таблиця лічильника", MessageBoxButtons.OK);
        }
    }

    private void cbTargetVolumeRemind_CheckedChanged(object sender, EventArgs e)
    {
        Logging.Logger.LogMethod(nameof(cbTargetVolumeRemind_CheckedChanged));

        if (!cbTargetVolumeRemind.Checked)
        {
            Logging.Logger.Log($"VolumeReminder disabled");
            cbTargetVolumeRemind.BackColor = Color.Gainsboro;
            return;
        }

        // The text is normalised first and then parsed straight into the chartRemindVolume field.
        if (double.TryParse(NumberFormatter.NormalizeNumberText(tbTargetVolume.Text), out chartRemindVolume))
        {
            Logging.Logger.Log($"VolumeReminder set to {chartRemindVolume:F2}");
            cbTargetVolumeRemind.BackColor = BUTTON_GREEN_HIGHLIGHT_COLOR;
        }
        else
        {
            Logging.Logger.Log($"VolumeReminder set failed with '{tbTargetVolume.Text}'");
            // On a bad value the field is set to -1 and the box is unchecked. Unchecking raises
            // this handler again, which takes the disabled branch.
            chartRemindVolume = -1;
            cbTargetVolumeRemind.Checked = false;
            cbTargetVolumeRemind.BackColor = Color.Gainsboro;
        }
    }

    private void btBase_OpenFile_Click(object sender, EventArgs e)
    {
        Logging.Logger.LogMethod(nameof(btBase_OpenFile_Click));

        databaseManager?.OpenAsFile();
    }

    private async void bCanSettingsWrite_Click(object sender, EventArgs e)
    {
        Logging.Logger.LogMethod(nameof(bCanSettingsWrite_Click));

        if (!CheckDeviceReadySerialReady())
        {
            return;
        }

        var device = f2DevicesManager.SelectedDevice;
        var timeToSet = 0u;

        // Input is in seconds, raised to at least 10 and stored in milliseconds, so 5 becomes
        // 10000 and 30 becomes 30000. Text that does not parse leaves timeToSet at 0.
        if (uint.TryParse(NumberFormatter.NormalizeNumberText(cbCanSettingsTimeToSwitch.Text), out var timeToSetSeconds))
        {
            if (timeToSetSeconds < 10u)
            {
                timeToSetSeconds = 10u;
            }

            timeToSet = timeToSetSeconds * 1000;
        }

        // An unchanged value sends no command.
        if (device.can_timeout_ms == timeToSet)
        {
            Logging.Logger.Log($"CanTimeout: set equal to current ({timeToSet}). Ignoring...");
            return;
        }

        device.can_timeout_ms = timeToSet;
        UpdateCanRsPage(device);
        f2CommunicationsHandler.SetCanParams(device);

        // For Client-level users, the CAN params are saved to persistent memory automatically once
        // the queue has sent them. Other levels get a one-time reminder, after which the flag
        // stays cleared.
        if (loginManager.CurrentAccessLevel == Login.LocalLoginManager.AccessLevel.Client)
        {
            await serialPortHandler.WaitForEmptyQueues();
            Logging.Logger.Log("Saving...");
            f2CommunicationsHandler.WriteToPersistentMemory(device);
        }
        else if (bCanSettingsWrite_WriteToSystemMemoryReminderActive)
        {
            bCanSettingsWrite_WriteToSystemMemoryReminderActive = false;
            MessageBoxPresets.ShowInfo("Не забудьте записати зміни у постійну пам'ять\n(на вкладці загальних налаштувань)", MessageBoxButtons.OK);
        }
    }

    private async void bSwitchToCanMode_Click(object sender, EventArgs e)
    {
        Logging.Logger.LogMethod(nameof(bSwitchToCanMode_Click), $"{f2DevicesManager.SelectedDevice}");

        if (!CheckDeviceReadySerialReady())
        {
            return;
        }

        // Switching cuts serial contact until the device is physically restarted, so the user must
        // confirm.
        if (MessageBoxPresets.ShowWarning("Зв'язок з пристроєм буде втрачено (до фізичного перезавантаження)", MessageBoxButtons.OKCancel) != DialogResult.OK)
        {
            Logging.Logger.Log("User cancelled operation");
            return;
        }

        tabControl1.SelectedTab = tabPageConnection;
        var device = f2DevicesManager.SelectedDevice;
        f2CommunicationsHandler.SwitchToCan(device);

        // The device is removed from the manager only after the switch command has left the queue,
        // so the command still reaches it.
        await serialPortHandler.WaitForEmptyQueues();

        f2DevicesManager.Remove(device);
    }
}
