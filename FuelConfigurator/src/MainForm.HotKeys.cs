/*
 * Wires keyboard shortcuts and the Shift key into the main window, and handles several grid and
 * button events. MainForm_KeyDown routes each key: Shift swaps button captions and colours to
 * their alternate meanings, Alt is remembered until MainForm_KeyUp toggles the chart panel, F1–F12
 * select meter rows, and Control combinations pass through CheckHotkeys_Ctrl to HotKey_* methods.
 * Each HotKey_* method checks the tab and the button state, flashes the button grey, then calls
 * the button's own click handler. The meter grid handlers decide which columns are editable and
 * toggle chart series visibility, either for one device or for a whole chart group. The note
 * buttons read and write the notes database by a serial name, and the hall test button hands the
 * serial port to a timed modal DirectFlowForm.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using FuelConfigurator.Database;
using FuelConfigurator.Device;
using FuelConfigurator.DirectFlowTest;
using FuelConfigurator.Login;
using Fenvato.PopUpWindows;
using Fenvato.PopUpWindows.InputBox;
using Fenvato.PopUpWindows.TextDisplayForm;
using Fenvato.SerialPortHandler;
using Timer = System.Windows.Forms.Timer;
using FuelConfigurator.Controls;
using FuelConfigurator.Logging;

namespace FuelConfigurator
{
  public partial class MainForm : Form
  {
    private async void bSwitchToHallTestMode_Click(object sender, EventArgs e)
    {
      // The Shift state is read once at entry so the log records it, but the camera choice below
      // reads ModifierKeys again at that later point.
      var shiftPressed = IsShiftPressed;
      Logger.LogMethod(nameof(bSwitchToHallTestMode_Click), shiftPressed);

      if (shiftPressed)
        Logger.Log("== [bSwitchToHallTestMode_Click] +shift");
      else
        Logger.Log("== [bSwitchToHallTestMode_Click]");

      // Nothing is sent unless a device is selected and the serial link is ready, as judged by
      // CheckDeviceReadySerialReady.
      if (!CheckDeviceReadySerialReady())
      {
        return;
      }

      var device = f2DevicesManager.SelectedDevice;
      var secondCameraTestSelected = false;
      // Devices without the realtime test feature are refused before any dialog appears or any
      // port state changes.
      if (!device.HasFeatureRealtimeTest)
      {
        Logger.Log("SwitchToHallTest: Device doesn`t support this feature");
        MessageBoxPresets.ShowError("Функція підтримується для пристроїв з прошивкою 1.5.6 або вище");
        return;
      }

      if (device.IsDoubleCamDevice)
      {
        // Only a double-camera device can pick the second camera. The test is exact equality, so
        // Shift held together with Ctrl or Alt still selects camera 1.
        secondCameraTestSelected = ModifierKeys == Keys.Shift;
      }

      // The user must confirm with OK. Cancel or closing the box returns before the port priority
      // or the event subscriptions are touched.
      var dialogResult = MessageBoxPresets.ShowWarning(
        $"Процес перевірки буде запущено на 30 секунд\n\nДо закінчення процесу буде втрачено зв'язок з усіма лічильниками.\nПродовжити?",
        MessageBoxButtons.OKCancel);
      if (dialogResult != DialogResult.OK)
      {
        Logger.Log("SwitchToHallTest: Operation cancelled by user");
        return;
      }

      // The minimum message priority is raised to Normal, and the queues are awaited until empty,
      // before the switch command goes out. This keeps the switch from being interleaved with
      // traffic that was already queued. The priority is set back to Low once the dialog closes.
      serialPortHandler.MinMessagePriority = MessagePriority.Normal;
      await serialPortHandler.WaitForEmptyQueues();

      using (var form = new DirectFlowForm())
      {
        // The form subscribes to received data before the device is switched, so it sees the
        // replies from the start of the test.
        serialPortHandler.OnDataReceived += form.SerialPort_DataReceived;
        if (secondCameraTestSelected)
        {
          f2CommunicationsHandler.SwitchToRealtimeCam2(f2DevicesManager.SelectedDevice);
        }
        else
        {
          f2CommunicationsHandler.SwitchToRealtimeCam1(f2DevicesManager.SelectedDevice);
        }

        // The closing timer is started before ShowDialog because ShowDialog blocks until the form
        // closes. The timer then closes the form without user action.
        form.StartClosingTimer(35);
        form.ShowDialog();
        // The handler is detached after the dialog returns and before the using block disposes the
        // form, so no data is delivered to a disposed form.
        serialPortHandler.OnDataReceived -= form.SerialPort_DataReceived;

        serialPortHandler.MinMessagePriority = MessagePriority.Low;
      }
    }

    /// <summary>
    /// Every column is made unsortable. The read-only flag latches on the first column named
    /// IsShownInChart, and that flag is a field that keeps its value across calls. So this depends
    /// on the order columns are added: with A, B, IsShownInChart, ChartGroup, columns A and B are
    /// read-only, and the last two columns are editable.
    /// </summary>
    private void dgvMeters_ColumnAdded(object sender, DataGridViewColumnEventArgs e)
    {
      var column = e.Column;
      column.SortMode = DataGridViewColumnSortMode.NotSortable;

      if (!dgvMeters_EditableColumnsAchieved)
      {
        dgvMeters_EditableColumnsAchieved = column.Name == "IsShownInChart";
      }

      column.ReadOnly = !dgvMeters_EditableColumnsAchieved;
    }

    private void dgvMeters_CellClick(object sender, DataGridViewCellEventArgs e)
    {
      // Header clicks report a row or column index of -1 and are ignored.
      if (e.RowIndex < 0 || e.ColumnIndex < 0)
        return;

      var cell = dgvMeters.Rows[e.RowIndex].Cells[e.ColumnIndex];
      if (cell.OwningColumn.ReadOnly)
        return;

      // The row index is used directly as an index into DevicesWrappers, so grid rows must keep
      // the same order as that list.
      var deviceWrapper = f2DevicesManager.DevicesWrappers[e.RowIndex];
      if (deviceWrapper == null)
        return;

      // Group 0 means the device stands alone. Any other number links every wrapper with the same
      // ChartGroup, so one click toggles all of them together.
      int group = deviceWrapper.ChartGroup;

      if (cell.OwningColumn.Name == "IsShownInChart")
      {
        if (group == 0)
        {
          Logger.Log(
              $"Changing IsShownInChart to {!deviceWrapper.IsShownInChart} for single {deviceWrapper.GetUnderlyingDevice()}");

          deviceWrapper.IsShownInChart = !deviceWrapper.IsShownInChart;

          var f2Device = deviceWrapper.GetUnderlyingDevice();

          // FindByName returns null when no series has that name, so devices without a plotted
          // series are skipped. A double-camera device may also have series suffixed _F and _R,
          // and these are toggled together with it.
          var series = chartFlow.Series.FindByName(f2Device.SerialNumber);
          if (series != null)
          {
            series.Enabled = deviceWrapper.IsShownInChart;
          }

          if (f2Device.IsDoubleCamDevice)
          {
            series = chartFlow.Series.FindByName($"{f2Device.SerialNumber}_F");
            if (series != null)
            {
              series.Enabled = deviceWrapper.IsShownInChart;
            }

            series = chartFlow.Series.FindByName($"{f2Device.SerialNumber}_R");
            if (series != null)
            {
              series.Enabled = deviceWrapper.IsShownInChart;
            }
          }

          f2DevicesManager.ResetIndex(e.RowIndex);
        }
        else
        {
          // Every member of the group is set to the inverse of the clicked device's value, not
          // toggled one by one. For example, in group 2 with A shown and B hidden, a click on A
          // hides both A and B.
          var newValue = !deviceWrapper.IsShownInChart;
          Logger.Log($"Changing IsShownInChart to {newValue} for group {group}");

          var wrappers = f2DevicesManager.DevicesWrappers.Where(x => x.ChartGroup == group);
          foreach (var wrapper in wrappers)
          {
            wrapper.IsShownInChart = newValue;
            var f2Device = wrapper.GetUnderlyingDevice();

            Logger.Log($"Changing IsShownInChart to {newValue} for {f2Device} from group {group}");

            var series = chartFlow.Series.FindByName(f2Device.SerialNumber);
            if (series != null)
            {
              series.Enabled = newValue;
            }

            if (f2Device.IsDoubleCamDevice)
            {
              series = chartFlow.Series.FindByName($"{f2Device.SerialNumber}_F");
              if (series != null)
              {
                series.Enabled = newValue;
              }

              series = chartFlow.Series.FindByName($"{f2Device.SerialNumber}_R");
              if (series != null)
              {
                series.Enabled = newValue;
              }
            }

            f2DevicesManager.ResetDeviceBinding(f2Device);
          }
        }
      }
      else if (cell.OwningColumn.Name == "ChartGroup")
      {
        // The value returned by the input box is offset by 48 before it is stored, so a returned
        // 50 becomes group 2.
        var newValue = CharInputBox.AskForNumber("Група", deviceWrapper.ChartGroup) - 48;
        deviceWrapper.ChartGroup = newValue;

        var f2Device = deviceWrapper.GetUnderlyingDevice();
        Logger.Log($"Changed group to {newValue} for {f2Device}");

        // Every chart panel found for this serial has its caption rebuilt, so the caption reflects
        // the new group number.
        var foundPanels = FindChartPanelsFor(f2Device.SerialNumber);
        foreach (var panel in foundPanels)
        {
          panel.Text = getPanelTextFor(f2Device);
        }

        f2DevicesManager.ResetIndex(e.RowIndex);
      }
    }

    private void bStartAutoCalibration_Click(object sender, EventArgs e)
    {
    }

    /// <summary>
    /// The prompt is pre-filled from the database search box first, then from the selected device's
    /// serial, and otherwise left empty. The method returns null on cancel and the trimmed text on
    /// OK. That text can be empty, and callers treat empty the same as cancel.
    /// </summary>
    private string GetOrEnterSerial()
    {
      string foundSerial = null;

      if (!string.IsNullOrEmpty(tbBase_searchPrompt.Text))
      {
        foundSerial = tbBase_searchPrompt.Text;
      }
      else if (f2DevicesManager.IsDeviceSelected)
      {
        foundSerial = f2DevicesManager.SelectedDevice.SerialNumber;
      }

      var inputBoxData = new TextInputBoxData(name: "Ім'я примітки:", foundSerial ?? "");
      var promptDialogResult = InputBox.Show(new InputBoxData[] { inputBoxData });
      if (promptDialogResult != DialogResult.OK)
      {
        return null;
      }

      return inputBoxData.StringValue.Trim();
    }

    private void btDatabase_MakeNote_Click(object sender, EventArgs e)
    {
      Logger.LogMethod(nameof(btDatabase_MakeNote_Click));

      var serial = GetOrEnterSerial();
      if (string.IsNullOrEmpty(serial))
      {
        return;
      }

      // The result's Length is read directly, so SearchNote is expected to return an empty string,
      // not null, when no note exists. An empty result selects the create title instead of the
      // edit title.
      var alreadyExistingNote = notesDatabase.SearchNote(serial);

      var resultOfEditingNote = TextDisplayForm.ShowEditableDialog(
        alreadyExistingNote, $"Запис {serial} - {(alreadyExistingNote.Length == 0 ? "створення" : "редагування")}");
      // The note is saved only when the editor returns Yes. The text is trimmed before writing.
      if (resultOfEditingNote == DialogResult.Yes)
      {
        notesDatabase.WriteNote(serial, TextDisplayForm.LastDialogText.Trim());
      }
    }

    private void btDatabase_SearchNote_Click(object sender, EventArgs e)
    {
      var shiftPressed = IsShiftPressed;
      Logger.LogMethod(nameof(btDatabase_SearchNote_Click), shiftPressed);

      // With Shift held, every note name is listed instead, and the serial prompt is skipped
      // entirely.
      if (shiftPressed)
      {
        {
          var names = notesDatabase.GetAllNotesNames();
          TextDisplayForm.ShowDialog(string.Join(Environment.NewLine, names), $"Усі наявні імена записів ({names.Length})");
          // The normal captions are restored here explicitly. The Shift release can happen while
          // the modal dialog has focus, and then MainForm_KeyUp would not see it.
          OnShiftReleased();
          return;
        }
      }

      var serial = GetOrEnterSerial();
      if (string.IsNullOrEmpty(serial))
      {
        return;
      }

      var foundNote = notesDatabase.SearchNote(serial);
      if (string.IsNullOrEmpty(foundNote))
      {
        MessageBoxPresets.ShowError($"Для '{serial}' дані відсутні", MessageBoxButtons.OK);
        return;
      }

      TextDisplayForm.ShowDialog(foundNote, $"Записи {serial}");
    }

    /// <summary>
    /// Shows the alternate captions for the buttons that act differently while Shift is held, and
    /// highlights those buttons light blue. SuspendLayout and ResumeLayout batch the many text
    /// changes into one layout pass.
    /// </summary>
    private void OnShiftPressed()
    {
      SuspendLayout();
      btCalibrationTableShowTime.Text = "Перевірка таблиці";

      btDatabase_SearchNote.Text = "Список усіх записів";

      bSwitchToHallTestMode.Text = "РЕЖИМ ТЕСТУ КАМЕРИ R\r\n(тимчасово відключає інші лічильники)";
      btRebootDevice.Text = "ПЕРЕЗАВАНТАЖИТИ\r\n(без пересканування)";
      btCalibrationTableCopy.Text = "Зберегти\r\n у файл";
      btCalibrationTablePaste.Text = "Зчитати\r\nз файлу";
      btCalibrationTableRead.Text = "Відновити\r\nстандартну";

      // The console caption and highlight are shown only when FastConsole is available.
      if (FastConsole.IsAvailable)
      {
        bShowLog.Text = "Показати консоль";
        bShowLog.BackColor = Color.LightBlue;
      }

      bSwitchToHallTestMode.BackColor =
      btCalibrationTableShowTime.BackColor =
      btDatabase_SearchNote.BackColor =
      btCalibrationTableCopy.BackColor =
      btCalibrationTablePaste.BackColor =
      btCalibrationTableRead.BackColor =
      btRebootDevice.BackColor =
      btScan485.BackColor =
          Color.LightBlue;
      // The test-pulse button's colour is recomputed by Update_btTestPulseBackColor instead of
      // being set in the chained assignment.
      Update_btTestPulseBackColor();

      // The clear-from-start button is highlighted only while it is enabled. OnShiftReleased
      // resets its text and colour whether or not it is enabled.
      if (btDevicesClearFromStart.Enabled)
      {
        btDevicesClearFromStart.BackColor = Color.LightBlue;
        btDevicesClearFromStart.Text = "Стерти об'єм обраних\nвід запуску";
      }

      ResumeLayout();
    }

    /// <summary>
    /// Restores the normal captions and the two base colours. WhiteSmoke and Gainsboro mirror the
    /// grouping used when the buttons were highlighted.
    /// </summary>
    private void OnShiftReleased()
    {
      SuspendLayout();
      btDevicesClearFromStart.Text = "Стерти об'єм\nвід запуску";
      btCalibrationTableShowTime.Text = "Показати" + Environment.NewLine + "час";

      btDatabase_SearchNote.Text = "Знайти запис";

      bSwitchToHallTestMode.Text = "РЕЖИМ ТЕСТУ КАМЕРИ F\r\n(тимчасово відключає інші лічильники)";
      btRebootDevice.Text = "ПЕРЕЗАВАНТАЖИТИ\r\n(скасує незбережені зміни)";
      btCalibrationTableCopy.Text = "Копіювати";
      btCalibrationTablePaste.Text = "Вставити";
      btCalibrationTableRead.Text = "Перечитати\r\nз лічильника";
      bShowLog.Text = "Показати лог";

      bSwitchToHallTestMode.BackColor =
      btDevicesClearFromStart.BackColor =
      btRebootDevice.BackColor =
          Color.WhiteSmoke;
      btCalibrationTableShowTime.BackColor =
      btDatabase_SearchNote.BackColor =
      btCalibrationTableCopy.BackColor =
      btCalibrationTablePaste.BackColor =
      btCalibrationTableRead.BackColor =
      bShowLog.BackColor =
      btScan485.BackColor =
          Color.Gainsboro;
      Update_btTestPulseBackColor();
      ResumeLayout();
    }

    private void MainForm_KeyDown(object sender, KeyEventArgs e)
    {
      // the key alone, as KeyValue is on .NET (Mono's KeyValue carries the modifier bits too)
      int keyValue = (int)e.KeyCode;
      // Auto-repeat raises KeyDown again and again while Shift is held. Each repeat reapplies the
      // same captions.
      if (keyValue == (int)Keys.ShiftKey)
      {
        OnShiftPressed();
        return;
      }

      // Alt only sets a flag here. The action happens on release in MainForm_KeyUp, and only if
      // this press was seen.
      if (keyValue == (int)Keys.Menu)
      {
        _alt_pressed = true;
        Debug.WriteLine("Alt pressed");
        return;
      }

      // F1 through F12 are consecutive Keys values, so they form one range check.
      if (keyValue >= (int)Keys.F1 && keyValue <= (int)Keys.F12)
      {
        CheckHotkeys_Fn(keyValue);
        return;
      }

      // All other keys fall through to the Control-combination switch, which matches the full
      // KeyData including modifiers.
      CheckHotkeys_Ctrl(e.KeyData, keyValue);
    }

    private void CheckHotkeys_Fn(int keyValue)
    {
      if (!tabControl1.Enabled)
      {
        return;
      }

      if (tabControl1.SelectedTab != tabPageConnection)
      {
        return;
      }

      // The function key becomes a zero-based row index: F1 is row 0, and F3 selects row 2 only
      // when the manager holds at least 3 devices. Rows past the device count are ignored.
      var index = keyValue - (int)Keys.F1;
      if (f2DevicesManager.Count <= index)
      {
        return;
      }

      dgvMeters.ClearSelection();
      dgvMeters.Rows[index].Selected = true;
    }

    private void CheckHotkeys_Ctrl(Keys keyData, int keyValue)
    {
      // Each case matches an exact modifier set, so Ctrl+Alt+P, for example, matches nothing. Most
      // cases also require a specific tab, and the HotKey_* methods check that tab again
      // themselves.
      switch (keyData)
      {
        // Ctrl+Shift+P and Ctrl+P do the same thing. The Shift variant lets the shortcut fire
        // while the Shift-highlighted clear-from-start action is showing.
        case Keys.Control | Keys.Shift | Keys.P:
        case Keys.Control | Keys.P:
          if (tabControl1.SelectedTab != tabPageConnection)
          {
            return;
          }

          HotKey_ClearFromStart();

          break;

        // Ctrl+R depends on the tab: it rescans on the connection tab and re-reads the calibration
        // table on the settings tab.
        case Keys.Control | Keys.R:
          if (tabControl1.SelectedTab == tabPageConnection)
          {
            HotKey_Rescan485();
          }
          else if (tabControl1.SelectedTab == tabPageSettings)
          {
            HotKey_ReadCalibrationTable();
          }

          break;

        case Keys.Control | Keys.E:
          if (tabControl1.SelectedTab != tabPageConnection)
          {
            return;
          }

          HotKey_ConnectToCom();

          break;

        case Keys.Control | Keys.F:
          if (tabControl1.SelectedTab != tabPageConnection && tabControl1.SelectedTab != tabPageSettings)
          {
            return;
          }

          HotKey_SwitchToSearch();

          break;

        case Keys.Control | Keys.Y:
          if (tabControl1.SelectedTab != tabPageConnection)
          {
            return;
          }

          HotKey_ChangeAddress();

          break;

        // On the connection tab, Ctrl+Shift+T and Ctrl+T both send a test pulse. On the settings
        // tab, only Ctrl+T does anything, and there it calibrates the internal timer.
        case Keys.Control | Keys.Shift | Keys.T:
          if (tabControl1.SelectedTab != tabPageConnection)
          {
            return;
          }

          HotKey_TestPulse();

          break;

        case Keys.Control | Keys.U:
          if (tabControl1.SelectedTab != tabPageConnection)
          {
            return;
          }

          HotKey_ClearChart();

          break;

        case Keys.Control | Keys.I:
          if (tabControl1.SelectedTab != tabPageConnection)
          {
            return;
          }

          HotKey_UpdateFlows();

          break;

        case Keys.Control | Keys.O:
          if (tabControl1.SelectedTab != tabPageConnection)
          {
            return;
          }

          HotKey_UpdateCoefficients();

          break;

        case Keys.Control | Keys.L:
          if (tabControl1.SelectedTab != tabPageConnection)
          {
            return;
          }

          HotKey_ShowLog();

          break;

        case Keys.Control | Keys.W:
          if (tabControl1.SelectedTab != tabPageSettings)
          {
            return;
          }

          HotKey_WriteCalibrationTable();

          break;

        case Keys.Control | Keys.T:
          if (tabControl1.SelectedTab == tabPageConnection)
          {
            HotKey_TestPulse();
          }
          else if (tabControl1.SelectedTab == tabPageSettings)
          {
            HotKey_CalibrateTime();
          }

          break;

        case Keys.Control | Keys.S:
          if (tabControl1.SelectedTab != tabPageConnection && tabControl1.SelectedTab != tabPageSettings)
          {
            return;
          }

          HotKey_WriteToPersistentMemory();

          break;

        case Keys.Control | Keys.D1:
        case Keys.Control | Keys.D2:
        case Keys.Control | Keys.D3:
        case Keys.Control | Keys.D4:
        case Keys.Control | Keys.D5:
        case Keys.Control | Keys.D6:
        case Keys.Control | Keys.D7:
        case Keys.Control | Keys.D8:
        case Keys.Control | Keys.D9:
          {
            // The key code is taken relative to D1: Ctrl+3 gives index 2, which is selected only
            // if at least 3 tab pages exist. Unlike the other shortcuts, this one does not check
            // tabControl1.Enabled.
            int tabIndex = keyValue - (int)Keys.D1;
            if (tabIndex >= 0 && tabControl1.TabPages.Count > tabIndex)
            {
              tabControl1.SelectedIndex = tabIndex;
            }

            break;
          }
      }
    }

    private void HotKey_SwitchToSearch()
    {
      if (!tabControl1.Enabled)
      {
        return;
      }

      // The database tab is reached only when the login allows configuration tabs and the page is
      // actually in the tab control.
      if (!loginManager.AllowConfigTabs)
      {
        return;
      }

      if (!tabControl1.TabPages.Contains(tabPageLocalDB))
      {
        return;
      }

      tabControl1.SelectedTab = tabPageLocalDB;
    }

    private void HotKey_ConnectToCom()
    {
      if (!tabControl1.Enabled)
      {
        return;
      }

      if (tabControl1.SelectedTab != tabPageConnection)
      {
        return;
      }

      if (!btComConnect.Enabled)
      {
        return;
      }

      // The button flashes first, then its click handler runs synchronously. Each HotKey_* method
      // checks Enabled so that a disabled button is never triggered through the keyboard.
      HotKeyUtil_AnimateButton(btComConnect);
      btComConnect_Click(btComConnect, EventArgs.Empty);
    }

    private void HotKey_Rescan485()
    {
      if (!tabControl1.Enabled)
      {
        return;
      }

      if (tabControl1.SelectedTab != tabPageConnection)
      {
        return;
      }

      if (!btScan485.Enabled)
      {
        return;
      }

      HotKeyUtil_AnimateButton(btScan485);
      btScan485_Click(btScan485, EventArgs.Empty);
    }

    private void HotKey_TestPulse()
    {
      if (!tabControl1.Enabled)
      {
        return;
      }

      if (tabControl1.SelectedTab != tabPageConnection)
      {
        return;
      }

      if (!btTestPulse.Enabled)
      {
        return;
      }

      HotKeyUtil_AnimateButton(btTestPulse);
      btTestPulse_Click(btTestPulse, EventArgs.Empty);
    }

    private void HotKey_ChangeAddress()
    {
      if (!tabControl1.Enabled)
      {
        return;
      }

      if (tabControl1.SelectedTab != tabPageConnection)
      {
        return;
      }

      if (!btChangeAddress.Enabled)
      {
        return;
      }

      HotKeyUtil_AnimateButton(btChangeAddress);
      btChangeAddress_Click(btChangeAddress, EventArgs.Empty);
    }

    private void HotKey_ClearChart()
    {
      if (!tabControl1.Enabled)
      {
        return;
      }

      if (tabControl1.SelectedTab != tabPageConnection)
      {
        return;
      }

      // Unlike most hotkeys, this one does not check whether the clear button is enabled.
      HotKeyUtil_AnimateButton(btChartClear);
      btChartClear_Click(btChartClear, EventArgs.Empty);
    }

    private void HotKey_UpdateFlows()
    {
      if (!tabControl1.Enabled)
      {
        return;
      }

      if (tabControl1.SelectedTab != tabPageConnection)
      {
        return;
      }

      if (!bFlowCorrection.Enabled)
      {
        return;
      }

      HotKeyUtil_AnimateButton(bFlowCorrection);
      bFlowCorrection_Click(bFlowCorrection, EventArgs.Empty);
    }

    private void HotKey_UpdateCoefficients()
    {
      if (!tabControl1.Enabled)
      {
        return;
      }

      if (tabControl1.SelectedTab != tabPageConnection)
      {
        return;
      }

      if (!bCorrectCoefficient.Enabled)
      {
        return;
      }

      HotKeyUtil_AnimateButton(bCorrectCoefficient);
      bCorrectCoefficient_Click(bCorrectCoefficient, EventArgs.Empty);
    }

    private void HotKey_ClearFromStart()
    {
      if (!tabControl1.Enabled)
      {
        return;
      }

      if (tabControl1.SelectedTab != tabPageConnection)
      {
        return;
      }

      if (!btDevicesClearFromStart.Enabled)
      {
        return;
      }

      HotKeyUtil_AnimateButton(btDevicesClearFromStart);
      // The handler is given a MouseEventArgs: a single left click at 0,0 with no wheel delta,
      // standing in for a real mouse click.
      btDevicesClearFromStart_Click(btDevicesClearFromStart, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
    }

    private void HotKey_ShowLog()
    {
      if (!tabControl1.Enabled)
      {
        return;
      }

      if (tabControl1.SelectedTab != tabPageConnection)
      {
        return;
      }

      // The log button is triggered without an Enabled check.
      HotKeyUtil_AnimateButton(bShowLog);
      bShowLog_Click(bShowLog, EventArgs.Empty);
    }

    private void HotKey_ReadCalibrationTable()
    {
      if (!tabControl1.Enabled)
      {
        return;
      }

      if (tabControl1.SelectedTab != tabPageSettings)
      {
        return;
      }

      if (!btCalibrationTableRead.Enabled)
      {
        return;
      }

      HotKeyUtil_AnimateButton(btCalibrationTableRead);
      btCalibrationTableRead_Click(btCalibrationTableRead, EventArgs.Empty);
    }

    private void HotKey_WriteCalibrationTable()
    {
      if (!tabControl1.Enabled)
      {
        return;
      }

      if (tabControl1.SelectedTab != tabPageSettings)
      {
        return;
      }

      if (!btCalibrationTableWrite.Enabled)
      {
        return;
      }

      HotKeyUtil_AnimateButton(btCalibrationTableWrite);
      btCalibrationTableWrite_Click(btCalibrationTableWrite, EventArgs.Empty);
    }

    private void HotKey_CalibrateTime()
    {
      if (!tabControl1.Enabled)
      {
        return;
      }

      if (tabControl1.SelectedTab != tabPageSettings)
      {
        return;
      }

      if (!bCalibrateInternalTimer.Enabled)
      {
        return;
      }

      HotKeyUtil_AnimateButton(bCalibrateInternalTimer);
      bCalibrateInternalTimer_Click(bCalibrateInternalTimer, EventArgs.Empty);
    }

    private void HotKey_WriteToPersistentMemory()
    {
      if (!tabControl1.Enabled)
      {
        return;
      }

      // This hotkey works from both the connection tab and the settings tab. The Enabled check
      // comes before the tab check, but both must pass.
      if (!btWriteToPersistentMemory.Enabled)
      {
        return;
      }

      if (tabControl1.SelectedTab != tabPageConnection && tabControl1.SelectedTab != tabPageSettings)
      {
        return;
      }

      HotKeyUtil_AnimateButton(btWriteToPersistentMemory);
      btWriteToPersistentMemory_Click(btWriteToPersistentMemory, EventArgs.Empty);
    }

    /// <summary>
    /// Flashes a button grey for 150 ms, then puts back the colour it had before.
    /// </summary>
    private void HotKeyUtil_AnimateButton(Button button)
    {
      var oldColor = button.BackColor;
      // A button that is already grey is left alone. Otherwise a second press within 150 ms would
      // capture Gray as the old colour and leave the button grey for good.
      if (oldColor == Color.Gray)
      {
        return;
      }

      button.BackColor = Color.Gray;
      // The delay runs on the thread pool, so the colour is restored through Invoke on the UI
      // thread. The task is not awaited, so the caller's click handler runs straight away.
      Task.Run(async () =>
      {
        await Task.Delay(150);
        Invoke((Action)(() =>
        {
          button.BackColor = oldColor;
        }));
      });
    }

    private void MainForm_KeyUp(object sender, KeyEventArgs e)
    {
      // Releasing Shift always restores the normal captions, whether or not the press was seen.
      if (e.KeyCode == Keys.ShiftKey)
      {
        OnShiftReleased();
        return;
      }

      if (e.KeyCode == Keys.Menu)
      {
        // The chart panel is toggled only when a matching Alt press was recorded. The flag is
        // cleared first, so one press gives exactly one toggle.
        if (_alt_pressed)
        {
          _alt_pressed = false;
          Debug.WriteLine("Alt released");
          btChartPanelToggle.PerformClick();
        }
      }
    }
  }//class

}//ns
