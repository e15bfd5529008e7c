/*
 * Main-form handlers for timer calibration, resetting from-start counters, searching the action
 * database and closing the form. Calibration pauses the auto-update timer and disables the tabs,
 * so polling does not interleave with it. Counter resets are recorded through
 * databaseManager.SaveAction.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Fenvato.PopUpWindows;

namespace FuelConfigurator;

public partial class MainForm
{
    private async void bCalibrateInternalTimer_Click(object sender, EventArgs e)
    {
        Logging.Logger.LogMethod(nameof(bCalibrateInternalTimer_Click));

        // The click is ignored with no message unless the current login allows calibration.
        if (!loginManager.AllowCalibration)
        {
            return;
        }

        if (!CheckDeviceReadySerialReady())
        {
            return;
        }

        // Any text in tbCalibratedMinute other than exactly "60 000" asks for confirmation before
        // calibrating again.
        if (tbCalibratedMinute.Text != "60 000")
        {
            if (MessageBoxPresets.ShowWarning("Провести повторну калібровку часу?", MessageBoxButtons.OKCancel) == DialogResult.Cancel)
            {
                return;
            }
        }

        // The tabs are disabled and polling is stopped while MinuteCalibration runs, so no other
        // command is queued in between. Both are restored after the await.
        tabControl1.Enabled = false;
        StopAutoUpdate();

        await f2CommunicationsHandler.MinuteCalibration(f2DevicesManager.SelectedDevice);

        tabControl1.Enabled = true;
        StartAutoUpdate();
    }

    private void btDevicesClearFromStart_Click(object sender, EventArgs e)
    {
        var args = (MouseEventArgs)e;
        Logging.Logger.LogMethod(nameof(btDevicesClearFromStart_Click), args.Button, IsShiftPressed);

        if (!CheckDeviceReadySerialReady())
        {
            return;
        }

        var anySetted = false;
        var stringBuilder = new StringBuilder();

        // Shift or a right click resets every device shown in the chart, while a plain click
        // resets only the selected device.
        if ((ModifierKeys & Keys.Shift) == Keys.Shift || args?.Button == MouseButtons.Right)
        {
            foreach (var device in f2DevicesManager.Devices.Where(x => x.IsShownInChart))
            {
                device.integratedVolumeFromStart = 0.0;

                // Every chart device is reset, but only those with a positive VolumeFromStart go
                // into the log line and count as a change.
                if (device.VolumeFromStart > 0.0)
                {
                    anySetted = true;
                    stringBuilder.Append($"{device.SerialNumber}: {device.VolumeFromStart:F2}L / {device.Worktime_fromstart}m  ");
                }

                f2CommunicationsHandler.ResetFromStartCounters(device);
                device.fwd_fuel_uL = 0;
            }
        }
        else if (f2DevicesManager.IsDeviceSelected)
        {
            var device = f2DevicesManager.SelectedDevice;
            device.integratedVolumeFromStart = 0.0;

            // The selected device is always recorded, even when its volume is zero.
            stringBuilder.Append($"{device.SerialNumber}: {device.VolumeFromStart:F2}L / {device.Worktime_fromstart}m");
            anySetted = true;
            f2CommunicationsHandler.ResetFromStartCounters(device);
            device.fwd_fuel_uL = 0;
        }
        else
        {
            Logging.Logger.Log("DeviceManager: - no device");
        }

        // Nothing is written to the database when no device was recorded.
        if (anySetted)
        {
            databaseManager.SaveAction(string.Empty, "[ResetFromStart]   " + stringBuilder.ToString());
        }
    }

    private void btBase_DateSearch_Click(object sender, EventArgs e)
    {
        // The date is formatted with the current culture's short date pattern and searched as
        // plain text, never as a regex.
        var timestring = dtpBase_date.Value.ToString("d");
        Logging.Logger.LogMethod(nameof(btBase_DateSearch_Click), $"\"{timestring}\"");

        tbBase_searchResult.Text = databaseManager.SearchForString(timestring, false);
        // The caret is moved to the end before scrolling, so the last matches are in view.
        tbBase_searchResult.SelectionStart = tbBase_searchResult.TextLength;
        tbBase_searchResult.ScrollToCaret();
    }

    private void btBase_TextSearch_Click(object sender, EventArgs e)
    {
        Logging.Logger.LogMethod(nameof(btBase_TextSearch_Click), $"\"{tbBase_searchPrompt.Text}\"");

        tbBase_searchResult.Text = databaseManager.SearchForString(tbBase_searchPrompt.Text, cbDatabase_useRegex.Checked);
        tbBase_searchResult.SelectionStart = tbBase_searchResult.TextLength;
        tbBase_searchResult.ScrollToCaret();
    }

    private void tbBase_searchPrompt_KeyDown(object sender, KeyEventArgs e)
    {
        // Enter runs the same search as the button.
        if (e.KeyCode == Keys.Return)
        {
            btBase_TextSearch.PerformClick();
        }
    }

    private async void MainForm_FormClosing(object sender, FormClosingEventArgs e)
    {
        Logging.Logger.Log("MainForm_Closing...");

        if (serialPortHandler != null)
        {
            if (serialPortHandler.IsReady)
            {
                // Blocks the closing handler until the serial queues drain, so queued commands are
                // sent before the database, settings and logs are closed.
                System.Threading.Tasks.Task.Run(serialPortHandler.WaitForEmptyQueues).Wait();
            }
        }

        // Shutdown order is database first, then local settings, then the log archive last, so the
        // archive holds the messages logged above.
        databaseManager.EndWork();
        Logging.Logger.Log("DatabaseManager - done");

        LocalDB.LocalSettings.Save(localSettings);

        Logging.Logger.SaveLogArchive();
    }

    private void cbDatabase_useRegex_CheckedChanged(object sender, EventArgs e) => Logging.Logger.Log($"cbDbUseRegex: {cbDatabase_useRegex.Checked}");
}
