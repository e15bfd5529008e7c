/*
 * Gates tab changes on the main form's tab control and runs the serial-port connection lifecycle.
 * OnTabSwitch checks the selected device's state for each device-dependent page. It either
 * refreshes that page and lets the switch through, or cancels it with a logged reason and a
 * warning; holding Shift forces the switch anyway. The serial path runs refresh, connect, then
 * scan, and disconnect resets the buttons, waits, and re-lists ports, optionally reconnecting to
 * the same port. The scan button's Enabled state is shared: the connection code sets it, and the
 * tab gating reads a disabled scan button as a scan in progress.
 */
using Fenvato.PopUpWindows;
using System;
using System.Drawing;
using System.IO.Ports;
using System.Threading.Tasks;
using System.Windows.Forms;
using FuelConfigurator.Device;
using Logger = FuelConfigurator.Logging.Logger;

namespace FuelConfigurator
{
  public partial class MainForm : Form
  {
    /// <summary>
    /// Decides a cancelable tab change by the target page. Each device page runs an ordered chain
    /// of checks, and the first that fails sets a log reason and a user message. Only the final
    /// else of a chain refreshes the page and allows the change.
    /// </summary>
    private void OnTabSwitch(object sender, TabControlCancelEventArgs e)
    {
      // Starts false, so a switch goes through without Shift only where a branch below sets it to
      // true.
      var isTabSwitchAllowed = false;

      // Read once when the event fires; when true, every block found below is overridden.
      var forceSwitch = (ModifierKeys == Keys.Shift);
      // Stays empty when no check failed; the forced-switch branch tests for exactly this.
      var tabBlockReason = string.Empty;
      (string popUpMessage, string popUpCaption) userMessage = (string.Empty, string.Empty);
      if (e.TabPage == tabPageConnection)
      {
        isTabSwitchAllowed = true;
      }
      else if (e.TabPage == tabPageSettings)
      {
        // The selection check comes first because every later check dereferences SelectedDevice.
        if (!f2DevicesManager.IsDeviceSelected)
        {
          tabBlockReason = "no selected device";
          userMessage = ("Пристрій не вибрано", "Помилка відображення вкладки");
        }
        else if (!btScan485.Enabled)
        {
          tabBlockReason = "scan in progress";
          userMessage = ("Пристрій не вибрано", "Помилка відображення вкладки");
        }
        else if (f2DevicesManager.SelectedDevice.IsDisabledByFirmware)
        {
          tabBlockReason = "device disabled by firmware";
          userMessage = ("Функціонал пристрою невідомий, налаштування недоступні",
                         $"Помилка відображення вкладки для {f2DevicesManager.SelectedDevice}");
        }
        else if (f2DevicesManager.SelectedDevice.IsLongTimeSinceLastUpdate)
        {
          tabBlockReason = "device not responding";
          userMessage = ("Зв'язок із пристроєм відсутній. Перевірте підключення",
                         $"Помилка відображення вкладки для {f2DevicesManager.SelectedDevice}");
        }
        else
        {
          isTabSwitchAllowed = true;

          var selectedF2Device = f2DevicesManager.SelectedDevice;

          // Chained assignment: all four controls take the single value of
          // loginManager.AllowCalibration, so calibration inputs follow the login's rights.
          gbSerial.Enabled
            = gbTimerCalibration.Enabled
              = gbCalibrationTable.Enabled
                = tbLimitSettingsPulseVolume.Enabled
                  = loginManager.AllowCalibration;
          // The page is filled from the selected device before it becomes visible, so it never
          // shows another device's values.
          UpdateSettingsPage(selectedF2Device);
          UpdateInfoBlocks(selectedF2Device);
          UpdateSaveAllButtonState(selectedF2Device);

          Task.Run(async () =>
          {
          });
        }
      }
      else if (e.TabPage == tabPageCanRs)
      {
        if (!f2DevicesManager.IsDeviceSelected)
        {
          tabBlockReason = "no selected device";
          userMessage = ("Пристрій не вибрано", "Помилка відображення вкладки");
        }
        else if (!btScan485.Enabled)
        {
          tabBlockReason = "scan in progress";
          userMessage = ("Пристрій не вибрано", "Помилка відображення вкладки");
        }
        else if (f2DevicesManager.SelectedDevice.IsDisabledByFirmware)
        {
          tabBlockReason = "device disabled by firmware";
          userMessage = ("Функціонал пристрою невідомий, налаштування недоступні",
                         $"Помилка відображення вкладки для {f2DevicesManager.SelectedDevice}");
        }
        else if (!f2DevicesManager.SelectedDevice.HasCanParamsData
                 || !f2DevicesManager.SelectedDevice.HasAlternateDrpOptions)
        {
          tabBlockReason = ("RS/CAN settings for device not received yet");
          userMessage = ("Налаштування CAN/RS цього лічильника ще не отримані\n\nВкладка недоступна",
                         $"Помилка відображення вкладки для {f2DevicesManager.SelectedDevice}");
        }
        else if (f2DevicesManager.SelectedDevice.IsLongTimeSinceLastUpdate)
        {
          tabBlockReason = "device not responding";
          userMessage = ("Зв'язок із пристроєм відсутній. Перевірте підключення",
                         $"Помилка відображення вкладки для {f2DevicesManager.SelectedDevice}");
        }
        else
        {
          isTabSwitchAllowed = true;
          UpdateCanRsPage(f2DevicesManager.SelectedDevice);
        }
      }
      else if (e.TabPage == tabPageDoubleCAN)
      {
        if (!f2DevicesManager.IsDeviceSelected)
        {
          tabBlockReason = "no selected device";
          userMessage = ("Пристрій не вибрано", "Помилка відображення вкладки");
        }
        else if (!btScan485.Enabled)
        {
          tabBlockReason = "scan in progress";
          userMessage = ("Пристрій не вибрано", "Помилка відображення вкладки");
        }
        else if (f2DevicesManager.SelectedDevice.IsDisabledByFirmware)
        {
          tabBlockReason = "device disabled by firmware";
          userMessage = ("Функціонал пристрою невідомий, налаштування недоступні",
                         $"Помилка відображення вкладки для {f2DevicesManager.SelectedDevice}");
        }
        else if (!f2DevicesManager.SelectedDevice.IsDoubleCamDevice)
        {
          tabBlockReason = "no available DoubleCAN settings for device";
          userMessage = ("Ці налаштування доступні лише для лічильників з двома камерами",
                         $"Помилка відображення вкладки для {f2DevicesManager.SelectedDevice}");
        }
        else if (!f2DevicesManager.SelectedDevice.HasDcamModeData
                 || !f2DevicesManager.SelectedDevice.HasDcamVolumeCorrectionData)
        {
          tabBlockReason = ("DoubleCAN settings for device not received yet");
          userMessage = ("Налаштування роботи двох камер цього лічильника ще не отримані\n\nВкладка недоступна",
                         $"Помилка відображення вкладки для {f2DevicesManager.SelectedDevice}");
        }
        else if (f2DevicesManager.SelectedDevice.IsLongTimeSinceLastUpdate)
        {
          tabBlockReason = "device not responding";
          userMessage = ("Зв'язок із пристроєм відсутній. Перевірте підключення",
                         $"Помилка відображення вкладки для {f2DevicesManager.SelectedDevice}");
        }
        else
        {
          isTabSwitchAllowed = true;
          UpdateDoublePage(f2DevicesManager.SelectedDevice);
        }
      }
      else if (e.TabPage == tabPageLocalDB)
      {
        isTabSwitchAllowed = true;
      }
      else if (e.TabPage == tabPageRemoteDB)
      {
        isTabSwitchAllowed = true;
        // Refreshed on every visit so the login state shown is current.
        UpdateRemoteDbPage();
      }

      // A forced switch never sets e.Cancel, so the change happens even when a check failed; the
      // error dialog appears only if one did.
      if (forceSwitch)
      {
        // With nothing blocking, the log gets "(no blocks)" instead of an empty reason.
        if (tabBlockReason.Equals(string.Empty)) tabBlockReason = "(no blocks)";
        else SafeBeginInvoke(() =>
        {
          MessageBoxPresets.ShowError($"{userMessage.popUpMessage}\nТаб буде відкрито за допомогою Shift, але може виникнути помилка",
                                      userMessage.popUpCaption, MessageBoxButtons.OK);
        }, false);

        Logger.Log($"[OnTabSwitch] Force tab change to {e.TabPage.Name} - {tabBlockReason}");
      }
      else if (isTabSwitchAllowed) Logger.Log($"[OnTabSwitch] Tab changed to {e.TabPage.Name}");
      else
      {
        // Cancelling leaves the previously selected tab in place.
        e.Cancel = true;
        Logger.Log($"[OnTabSwitch] Change to {e.TabPage.Name} cancelled - {tabBlockReason}");

        SafeBeginInvoke(() =>
        {
          MessageBoxPresets.ShowWarning(userMessage.popUpMessage, userMessage.popUpCaption, MessageBoxButtons.OK);
        }, false);
      }
    }

    /// <summary>
    /// Shows the username when an API key is held. Otherwise it shows a not-authorized label and
    /// highlights the login button green to prompt a login.
    /// </summary>
    private void UpdateRemoteDbPage()
    {
      if (remoteDBHandler.HasApiKey)
      {
        label_remoteDb_accountName.Text = $"Користувач:\r\n{remoteDBHandler.Username}";
        bRemoteDB_login.BackColor = Color.WhiteSmoke;
      }
      else
      {
        label_remoteDb_accountName.Text = $"Користувач:\r\n- не авторизовано -";
        bRemoteDB_login.BackColor = BUTTON_GREEN_HIGHLIGHT_COLOR;
      }
    }

    /// <summary>
    /// Copies the device's double-camera settings into the DoubleCAN page controls.
    /// </summary>
    private void UpdateDoublePage(F2Device device)
    {
      // The combo index is the numeric value of dcam_mode, so the combo items must stay in the
      // same order as that value's range.
      cbDcamMode.SelectedIndex = (int)device.dcam_mode;

      // Only the value 1 means forward; any other value selects reverse.
      if (device.cam1_direction == 1) rbFlowDirection1Forward.Checked = true;
      else rbFlowDirection1Reverse.Checked = true;

      if (device.cam2_direction == 1) rbFlowDirection2Forward.Checked = true;
      else rbFlowDirection2Reverse.Checked = true;

      gbVolumeCorrection.Enabled = device.HasFeatureDoubleVolumeCorrection;

      // Text box names end in row then column: column 1 holds flow for rows 1–6, and column 2
      // holds the correction coefficient for the same rows.
      NumberFormatter.SetFormat(tbDoubleCalibration11, device.flowmap.GetFlowInRow(1));
      NumberFormatter.SetFormat(tbDoubleCalibration21, device.flowmap.GetFlowInRow(2));
      NumberFormatter.SetFormat(tbDoubleCalibration31, device.flowmap.GetFlowInRow(3));
      NumberFormatter.SetFormat(tbDoubleCalibration41, device.flowmap.GetFlowInRow(4));
      NumberFormatter.SetFormat(tbDoubleCalibration51, device.flowmap.GetFlowInRow(5));
      NumberFormatter.SetFormat(tbDoubleCalibration61, device.flowmap.GetFlowInRow(6));

      NumberFormatter.SetFormat(tbDoubleCalibration12, device.volumeCorrection.GetCoeffInRow(1));
      NumberFormatter.SetFormat(tbDoubleCalibration22, device.volumeCorrection.GetCoeffInRow(2));
      NumberFormatter.SetFormat(tbDoubleCalibration32, device.volumeCorrection.GetCoeffInRow(3));
      NumberFormatter.SetFormat(tbDoubleCalibration42, device.volumeCorrection.GetCoeffInRow(4));
      NumberFormatter.SetFormat(tbDoubleCalibration52, device.volumeCorrection.GetCoeffInRow(5));
      NumberFormatter.SetFormat(tbDoubleCalibration62, device.volumeCorrection.GetCoeffInRow(6));
    }

    private void UpdateSaveAllButtonState(F2Device device)
    {
      // Green means the device has changes not yet written to persistent memory.
      if (device.HasUnsavedChanges) btWriteToPersistentMemory.BackColor = BUTTON_GREEN_HIGHLIGHT_COLOR;
      else btWriteToPersistentMemory.BackColor = Color.WhiteSmoke;
    }

    private async void btComRefresh_Click(object sender, EventArgs e)
    {
      Logger.LogMethod(nameof(btComRefresh_Click), false);
      await SerialListRefresh(false);
    }

    /// <summary>
    /// Rebuilds the port list and tries to keep the previous selection. If the previous port is
    /// still listed, it is reselected, and when allowReconnect is true it is reconnected. Otherwise
    /// the last item is selected, e.g. with COM1 and COM3 present and COM5 gone, COM3 is chosen.
    /// </summary>
    private async Task SerialListRefresh(bool allowReconnect)
    {
      // Re-enabled on every path except reconnect. There SerialConnect leaves it disabled on
      // success, and on failure SerialDisconnect enables it again.
      btComRefresh.Enabled = false;
      var lastPortName = cmbComList.Text;
      cmbComList.Items.Clear();

      var portsAvailable = SerialPort.GetPortNames();
      Logger.Log($"=== Serial ports refresh - {portsAvailable.Length} available");
      foreach (var port in portsAvailable)
      {
        cmbComList.Items.Add(port);
      }
      labelComAvailable.Text = $"Доступні порти: {cmbComList.Items.Count}";

      // With no ports, a placeholder item is added so the combo is not empty, and connecting is
      // disabled.
      if (cmbComList.Items.Count == 0)
      {
        cmbComList.Items.Add("- Не знайдено -");
        cmbComList.Enabled = false;
        btComConnect.Enabled = false;
      }
      else
      {
        dgvMeters.Enabled = true;
        cmbComList.Enabled = true;
        btComConnect.Enabled = true;
      }

      // The placeholder is excluded so it can never be taken as a port to reconnect to.
      if (lastPortName != "- Не знайдено -" && cmbComList.Items.Contains(lastPortName))
      {
        Logger.Log($"Last port name ({lastPortName}) still present");
        cmbComList.Text = lastPortName;

        if (allowReconnect)
        {
          await SerialConnect();
          // Test pulse and address change make sense only once at least one device is known.
          btTestPulse.Enabled = btChangeAddress.Enabled = f2DevicesManager.Count > 0;
        }
        else
        {
          btComRefresh.Enabled = true;
        }
      }
      else
      {
        // When no ports were found this selects the placeholder, since it is the only item.
        cmbComList.SelectedIndex = (cmbComList.Items.Count - 1);
        btComRefresh.Enabled = true;
      }
    }

    private async void btComConnect_Click(object sender, EventArgs e)
    {
      Logger.LogMethod(nameof(btComConnect_Click), false);

      // IsReady makes the button a toggle: an open port is closed, otherwise it connects and then
      // scans addresses 1 through 40.
      if (serialPortHandler.IsReady)
      {
        await SerialDisconnect(false);
      }
      else
      {
        await SerialConnect();
        await Scan485(1, 40);
      }
    }

    /// <summary>
    /// Opens the chosen port at 19200 baud and then requires both the port handler and the
    /// communications handler to report ready. Any failure, including exceptions, goes through
    /// SerialDisconnect with allowReconnect false. That call resets the UI and refreshes the list
    /// without connecting again.
    /// </summary>
    private async Task SerialConnect()
    {
      btComConnect.Enabled = false;
      Logger.Log("==== CONNECTING TO " + cmbComList.Text + " ======");

      try
      {
        await serialPortHandler.Open(cmbComList.Text, 19200);

        if (!serialPortHandler.IsReady)
        {
          await SerialDisconnect(false);
          return;
        }

        if (!f2CommunicationsHandler.Ready)
        {
          Logger.Log($"F2Handler: not ready to connect");
          await SerialDisconnect(false);
          return;
        }
        // The chart stopwatch starts only after both readiness checks have passed.
        chartTimePassedStopwatch.Start();

        btComConnect.Enabled = true;
        btComConnect.Text = "Від'єднати";
        // Refreshing ports is locked while a connection is open.
        btComRefresh.Enabled = false;
        dgvMeters.Enabled = true;
        btScan485.Enabled = true;
      }
      catch (UnauthorizedAccessException ex)
      {
        var errorStr = "Немає доступу до '" + cmbComList.Text + "'\nМожливо, він вже використовується іншою програмою";
        Logger.LogException(ex, "connecting to serial");
        await SerialDisconnect(false);
        MessageBoxPresets.ShowError(errorStr, MessageBoxButtons.OK);
      }
      catch (Exception ex)
      {
        var errorStr = "Помилка відкриття '" + cmbComList.Text + "'";
        Logger.LogException(ex, "connecting to serial");
        await SerialDisconnect(false);
        MessageBoxPresets.ShowError(errorStr, MessageBoxButtons.OK);
      }
    }

    /// <summary>
    /// Closes the port and returns the UI to the disconnected state. It selects the first tab, and
    /// a close error is reported but does not stop the reset. It ends by re-listing ports, passing
    /// allowReconnect through.
    /// </summary>
    private async Task SerialDisconnect(bool allowReconnect)
    {
      Logger.Log("== [SerialDisconnect]");
      btComConnect.Enabled = false;
      dgvMeters.Enabled = false;
      tabControl1.SelectedIndex = 0;
      try
      {
        await serialPortHandler.Close();
      }
      catch (Exception ex)
      {
        Logger.LogException(ex, "disconnecting from serial");
        MessageBoxPresets.ShowError("Помилка під час від'єднання\n" + ex.Message, MessageBoxButtons.OK);
      }

      btComConnect.Text = "Під'єднати";
      btComRefresh.Enabled = true;
      btTestPulse.Enabled = false;
      btChangeAddress.Enabled = false;
      btScan485.Enabled = false;

      Logger.Log($"==== DISCONNECTED FROM " + cmbComList.Text + " ====="
                 + Environment.NewLine);

      // Waits 300 ms after closing before the port list is read again.
      await Task.Delay(300);
      await SerialListRefresh(allowReconnect);
    }

    private async void btScan485_Click(object sender, EventArgs e)
    {
      Logger.LogMethod(nameof(btScan485_Click), false);

      // Shift widens the scan from addresses 1–40 to 1–255.
      if (IsShiftPressed)
      {
        await Scan485(1, 255);
        return;
      }

      await Scan485(1, 40);
    }

    /// <summary>
    /// Records an address at most once, and only within 1–40, the same range as the default scan;
    /// for example, 0 or 41 is ignored.
    /// </summary>
    private void AddAddressWithSerialError(int address)
    {
      if (address <= 0 || address > 40) return;
      if (addressesWithSerialError.Contains(address)) return;
      addressesWithSerialError.Add(address);
    }
  }
}
