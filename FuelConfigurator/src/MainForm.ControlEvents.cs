/*
 * Event handlers of the main form connect its buttons, text boxes, chart and dial gauges to the
 * device manager, the serial communications handler, the local login manager and the remote
 * database handler. Most handlers first check the access level or that a device is selected and
 * the port is ready, then either queue a read or write for the selected device or recolour a write
 * button green when the edited value differs from the device's stored one. Flow correction copies
 * each chosen device's current flow into a chosen flowmap row, validates it, writes that data part
 * and reads it back. The chart area switches between a flow chart and eight dial gauges, and each
 * gauge is tied to a device only through the serial number in its Text.
 */
using FuelConfigurator.Controls;
using FuelConfigurator.Database;
using FuelConfigurator.Device;
using FuelConfigurator.DirectFlowTest;
using FuelConfigurator.Extensions;
using FuelConfigurator.Login;
using FuelConfigurator.Logging;
using FuelConfigurator.RemoteDB;
using Fenvato.LLS_CRC;
using Fenvato.MathUtils;
using Fenvato.PopUpWindows;
using Fenvato.PopUpWindows.InputBox;
using Fenvato.SerialPortHandler;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using static FuelConfigurator.Logging.Logger;
using static Fenvato.SerialPortHandler.SerialPortHandler;

namespace FuelConfigurator
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Writes each chosen device's current flow into one user-selected flowmap row, then pushes
        /// the changed part to the device and refreshes the gauges that show it.
        /// </summary>
        private void bFlowCorrection_Click(object sender, EventArgs e)
        {
            // Leaves without any log or message when the login does not allow calibration.
            if (!loginManager.AllowCalibration) { return; }

            LogMethod(nameof(bFlowCorrection_Click), false);

            if (f2DevicesManager.Count == 0)
            {
                Log($"CorrectFlow, {nameof(f2DevicesManager)}: no devices");
                _ = MessageBoxPresets.ShowError("Пристроїв не знайдено", MessageBoxButtons.OK);
                return;
            }

            // Returns silently when the handler is busy or not ready; unlike the empty-device
            // case, no message is shown.
            if (!f2CommunicationsHandler.Ready) { return; }

            // запоминим лічильники та їх відповідні витрати відповідно до поточної мапи витрат
            (F2Device device, float currFlow)[] deviceFlowPairs =
                f2DevicesManager.Devices
                    .Select(dev => (device: dev,
                        currFlow: (float)(dev.IsDoubleCamDevice
                                   ? (MathUtils.Abs(dev.cam1_AssumedFlowrate) + MathUtils.Abs(dev.cam2_AssumedFlowrate)) / 2d
                                   : MathUtils.Abs(dev.cam1_AssumedFlowrate))
                    ))
                    .ToArray();


            // формуємо об'єкти для вікна
            ListInputBoxData listInputBoxData = new ListInputBoxData(
                "Рядок для корекції",
                AutoCalibratingControllerConfig.BaseFlowrates
                    .Select((double x, int i) => $"#{i + 1} - {x:F1} л/год")
                    .Prepend("- Оберіть рядок для корекції -")
                    .ToArray(),
                ""
            );
            // Index 0 holds the row list and index i+1 holds the checkbox for deviceFlowPairs[i],
            // which the result loop relies on. Flows above were taken as absolute values, and
            // double-cam devices use the mean of both cams: cam1 10.0 and cam2 -12.0 give 11.0. A
            // box starts ticked only when that flow exceeds 0.5 l/h and the device is shown in the
            // chart.
            InputBoxData[] inputBoxDatas =
                deviceFlowPairs
                    .Select(pair => new BooleanInputBoxData($"{pair.device} - {pair.currFlow:F2} л/год", pair.currFlow > 0.5 && pair.device.IsShownInChart))
                    .Cast<InputBoxData>()
                    .Prepend(listInputBoxData)
                    .ToArray();
            // Starts as the plain prompt and is swapped for a retry message after an OK with no
            // row chosen.
            string hintText = "Оберіть лічильники";


            // виклик вікна
            do
            {
                // The dialog writes its results back into the data objects, so listInputBoxData
                // and the checkboxes hold the user's choices after it returns.
                DialogResult result = InputBox.Show(inputBoxDatas, hintText);

                if (result != DialogResult.OK)
                {
                    Log("CorrectFlow: user cancelled operation");
                    return;
                }

                // Index 0 is the prepended placeholder, so 0 means no row was picked; only OK with
                // a real row ends the loop, and Cancel leaves at any time.
                if (listInputBoxData.IntValue == 0)
                {
                    hintText = "Ви не обрали рядок потоку.  Повторіть ввід:";
                }

            } while (listInputBoxData.IntValue == 0);


            // Because of the placeholder, the chosen index is already the row number shown in the
            // list: picking "#3 - …" (BaseFlowrates[2]) gives 3.
            int iFlowRange = (int)listInputBoxData.IntValue;


            // обрабатуємо результати
            for (int i = 0; i < deviceFlowPairs.Length; i++)
            {
                // Offset by one to skip the row list at index 0.
                BooleanInputBoxData currInputBox = inputBoxDatas[i + 1] as BooleanInputBoxData;
                if (currInputBox.BoolValue)
                {
                    F2Device device = deviceFlowPairs[i].device;
                    Flowmap flowmap = device.flowmap;

                    // The local flowmap is edited before validation, so the new value is in memory
                    // even if validation then fails.
                    flowmap.SetFlowInRow(iFlowRange, deviceFlowPairs[i].currFlow);

                    // Only the data part containing this row is later written and read, not the
                    // whole flowmap.
                    int dataPartNumber = Flowmap.GetPartFromRow(iFlowRange);

                    // On a failed check the part is requested from the device instead of being
                    // written, and saving, gauge updates and the database log are skipped for this
                    // device.
                    if (!Flowmap.Validate(device, showUnusualValueWarning: false))
                    {
                        f2CommunicationsHandler.GetFlowMap(device, dataPartNumber);
                        continue;
                    }

                    device.HasUnsavedChanges = true;

                    //активуємо потрібну область зовнішнього вигляду
                    IEnumerable<DialGauge> references = FindChartPanelsFor(device.SerialNumber);

                    //оновлюємо області зовнішнього вигляду
                    foreach (DialGauge cc in references)
                    {
                        // Each gauge showing this device is re-centred on the newly written flow.
                        ApplyDeviceToPanel(device, deviceFlowPairs[i].currFlow, cc);
                    }


                    // Records the row and the full flowmap text in the local database before the
                    // write is queued.
                    databaseManager.SaveAction(device.SerialNumber, string.Format("FlowCorrection (row {0}) => {1}", iFlowRange, flowmap.ToDbString()));
                    // The write is followed by a read of the same part so the shown flowmap comes
                    // from the device.
                    f2CommunicationsHandler.SetFlowMap(device, dataPartNumber);
                    f2CommunicationsHandler.GetFlowMap(device, dataPartNumber);
                }
            }

        }

        /// <summary>
        /// Yields every gauge whose Text contains the serial number. This is a substring test, so
        /// group-prefixed text such as "2: SN" from getPanelTextFor also matches, and one device
        /// can be found on several gauges.
        /// </summary>
        private IEnumerable<DialGauge> FindChartPanelsFor(string serialNumber)
        {
            if (chartPanel1.Text.Contains(serialNumber)) { yield return chartPanel1; }

            if (chartPanel2.Text.Contains(serialNumber)) { yield return chartPanel2; }

            if (chartPanel3.Text.Contains(serialNumber)) { yield return chartPanel3; }

            if (chartPanel4.Text.Contains(serialNumber)) { yield return chartPanel4; }

            if (chartPanel5.Text.Contains(serialNumber)) { yield return chartPanel5; }

            if (chartPanel6.Text.Contains(serialNumber)) { yield return chartPanel6; }

            if (chartPanel7.Text.Contains(serialNumber)) { yield return chartPanel7; }

            if (chartPanel8.Text.Contains(serialNumber)) { yield return chartPanel8; }
        }


        /// <summary>
        /// The Click event arguments are cast to MouseEventArgs so the pressed button can be logged
        /// and the click position used by ShowChartClickInfo.
        /// </summary>
        private void chartFlow_Click(object sender, EventArgs e)
        {
            MouseEventArgs clickArgs = (MouseEventArgs)e;


            LogMethod(nameof(chartFlow_Click), clickArgs.Button, false);

            ShowChartClickInfo(clickArgs);
        }

        /// <summary>
        /// The context menu is shared with chartPanel_MouseDown, so it is cleared and rebuilt with
        /// the two export entries each time before showing at the cursor.
        /// </summary>
        private void btChartSave_Click(object sender, EventArgs e)
        {
            contextMenuStrip.Items.Clear();
            ToolStripItem saveAsImage = new ToolStripMenuItem("Зберегти як зображення", null, (_, _) => chart_saveAsImage());
            contextMenuStrip.Items.Add(saveAsImage);

            ToolStripItem saveAsCsv = new ToolStripMenuItem("Експортувати в .csv", null, (_, _) => chart_saveAsCSV());
            contextMenuStrip.Items.Add(saveAsCsv);

            contextMenuStrip.Show(MousePosition);
        }




        private void bRemoteDB_createNew_Click(object sender, EventArgs e)
        {
            MessageBoxPresets.ShowInfo("Функціонал створення лічильників не готовий", MessageBoxButtons.OK);
        }

        private void bRemoteDB_search_Click(object sender, EventArgs e)
        {
            MessageBoxPresets.ShowInfo("Функціонал пошуку не готовий", MessageBoxButtons.OK);
        }

        /// <summary>
        /// Asks for e-mail and password and logs in to the remote database on a pool thread,
        /// storing the result through the login manager on success.
        /// </summary>
        private void bRemoteDB_login_Click(object sender, EventArgs e)
        {
            Log("== [bRemoteDB_login]");

            // Client-level logins are refused before any dialog is shown.
            if (loginManager.CurrentAccessLevel == LocalLoginManager.AccessLevel.Client)
            {
                Log("Access error");
                MessageBoxPresets.ShowError("Поточний режим доступу 'Клієнт' не дозволяє авторизацію", MessageBoxButtons.OK);
                return;
            }



            // An existing API key is replaced only after the user confirms; Cancel keeps it.
            if (remoteDBHandler.HasApiKey)
            {
                if (DialogResult.OK != MessageBoxPresets.ShowWarning("Ключ доступу вже отримано. Бажаєте змінити аккаунт?", MessageBoxButtons.OKCancel))
                {
                    Log($"User cancelled operation");
                    return;
                }

            }


            // The e-mail field is prefilled with the handler's stored username.
            TextInputBoxData loginInput = new TextInputBoxData("E-mail", remoteDBHandler.Username);
            PasswordInputBoxData passwordInput = new PasswordInputBoxData("Пароль");
            InputBoxData[] inputBoxes = new InputBoxData[]
            {
                loginInput,
                passwordInput
            };

            if (DialogResult.OK != InputBox.Show(inputBoxes, "Авторизація")) { return; }


            // Runs off the UI thread, so the page refresh is marshalled through SafeBeginInvoke.
            async Task loginAsync()
            {
                // створиьт токен
                bool result = await remoteDBHandler.TryLoginAsync(loginInput.StringValue, passwordInput.StringValue);


                // покажем результат
                if (result)
                {
                    // The handler's data string is stored under REMOTE_DB_DATA_STORAGE_ID, and the
                    // auth file is then written so the stored data takes effect.
                    loginManager.SetStoredData(REMOTE_DB_DATA_STORAGE_ID, remoteDBHandler.ProduceDataString());
                    loginManager.CreateAuthFile();
                    SafeBeginInvoke(UpdateRemoteDbPage);

                    string accessLevelTrueName = loginManager.CurrentAccessLevel.GetTrueName();
                    string message = $"Авторизація успішна, рівень доступу: {accessLevelTrueName}";

                    _ = MessageBoxPresets.ShowInfo(message, MessageBoxButtons.OK);
                }
                else
                {
                    // Only entries at odd positions of ErrorsList are joined: a four-item list
                    // gives items 1 and 3.
                    string reasonsList = remoteDBHandler.ErrorsList.Where((x, i) => i % 2 == 1).Join();
                    string message = $"Не вдалося авторизуватися.  Перевірте правильність вводу справних даних.\n\nПричина:\n{reasonsList}";

                    _ = MessageBoxPresets.ShowError(message, MessageBoxButtons.OK);
                }

            }

            // Fire and forget: the click handler returns at once and the result arrives later as a
            // message box.
            _ = Task.Run(loginAsync);

        }



        private void bRemoteDB_uploadLocal_Click(object sender, EventArgs e)
        {
            MessageBoxPresets.ShowInfo("Функціонал вивантаження не готовий", MessageBoxButtons.OK);
        }




        
        /// <summary>
        /// Queues a read of the selected device's double volume correction; the reply is handled
        /// elsewhere.
        /// </summary>
        private void bVolumeCorrectionRead_Click(object sender, EventArgs e)
        {
            Log("== [bVolumeCorrectionRead_Click]");

            if (!CheckDeviceReadySerialReady()) { return; }

            f2CommunicationsHandler.GetDoubleVolumeCorrection(f2DevicesManager.SelectedDevice);
        }

        /// <summary>
        /// Copies the six coefficient boxes into the selected device's volume correction and sends
        /// it.
        /// </summary>
        private void bVolumeCorrectionWrite_Click(object sender, EventArgs e)
        {
            Log("== [bVolumeCorrectionWrite_Click]");

            if (!CheckDeviceReadySerialReady()) { return; }
            TextBox[] coeffBoxes = { tbDoubleCalibration12, tbDoubleCalibration22, tbDoubleCalibration32, tbDoubleCalibration42, tbDoubleCalibration52, tbDoubleCalibration62 };
            // Row r reads coeffBoxes[r - 1], so CORRECTION_ROWS must not exceed the six boxes. A
            // box that does not parse leaves that row's current coefficient unchanged, and the
            // whole correction is still sent.
            for (int row = 1; row <= VolumeCorrection.CORRECTION_ROWS; row++)
                if (float.TryParse(NumberFormatter.NormalizeNumberText(coeffBoxes[row - 1].Text), out float coeff))
                    f2DevicesManager.SelectedDevice.volumeCorrection.SetCoeffInRow(row, coeff);
            f2CommunicationsHandler.SetDoubleVolumeCorrection(f2DevicesManager.SelectedDevice);
        }

        /// <summary>
        /// Only recolours the CAN write button. Nothing is sent from here.
        /// </summary>
        private void cbCanSettingsTimeToSwitch_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!f2DevicesManager.IsDeviceSelected) { return; }

            // The box holds seconds; 1 to 9 is raised to 10, so "5" is compared as 10 000 ms. A
            // failed parse leaves 0, which is compared as is.
            if (uint.TryParse(NumberFormatter.NormalizeNumberText(cbCanSettingsTimeToSwitch.Text), out uint currentValue))
            {
                if (currentValue > 0 && currentValue < 10)
                    currentValue = 10;
            }

            // The device stores milliseconds, hence the factor of 1000.
            if (f2DevicesManager.SelectedDevice.can_timeout_ms != currentValue * 1000)
            {
                bCanSettingsWrite.BackColor = BUTTON_GREEN_HIGHLIGHT_COLOR;
                return;
            }

            bCanSettingsWrite.BackColor = Color.Gainsboro;
        }

        /// <summary>
        /// Sends the alternative DRP address setting, and for Client logins also saves it to
        /// persistent memory.
        /// </summary>
        private async void bRsSettingsWrite_Click(object sender, EventArgs e)
        {
            LogMethod(nameof(bRsSettingsWrite_Click), false);

            if (!CheckDeviceReadySerialReady()) { return; }



            F2Device device = f2DevicesManager.SelectedDevice;

            // Devices without DRP simulation are skipped with only a log entry.
            if (!device.HasFeatureDrpSimulation)
            {
                Log($"Device {device} do not support this feature");
                return;
            }



            // The numeric control value is cast to a byte to match the device address.
            byte drpAddr = (byte)numSettings_AltDrpAddr.Value;

            // The alternative address may not equal the main one; the device is left unchanged.
            if (drpAddr == device.Address)
            {
                MessageBoxPresets.ShowError("Друга адреса повинна відрізнятися від основної", MessageBoxButtons.OK);
                return;
            }

            // Address 0 turns simulation off, and an unchecked box always sends 0.
            if (cbCommunication_simulateAltDrp.Checked)
            {
                device.second_drp_addr = drpAddr;
            }
            else
            {
                device.second_drp_addr = 0;
            }



            // Only queues the command, which is why the Client path below waits for the queues to
            // empty before saving.
            f2CommunicationsHandler.SetAltDrpOptions(device);

            if (loginManager.CurrentAccessLevel == LocalLoginManager.AccessLevel.Client)
            {
                // чекаем коли серійний порт закінчить підготовку команди яка стоїть в черзі
                await serialPortHandler.WaitForEmptyQueues();

                // зберігаємо налаштування пристрою в НЕ-ЗАЛЕЖНУ пам'ять (для можливості застосування налаштувань після перезавантаження пристрою)
                Log("Saving...");
                // Client logins get the persistent-memory write done for them after the settings
                // command has gone out.
                f2CommunicationsHandler.WriteToPersistentMemory(device);
            }
            else if (bCanSettingsWrite_WriteToSystemMemoryReminderActive)
            {
                // The reminder shows only while the flag is set, and clearing it means it shows
                // once until something sets it again.
                bCanSettingsWrite_WriteToSystemMemoryReminderActive = false;
                MessageBoxPresets.ShowInfo("Не забудьте записати зміни у постійну пам'ять\n(на вкладці загальних налаштувань)", MessageBoxButtons.OK);
            }
        }


        /// <summary>
        /// Queues a read of the alternative DRP options; devices without the feature are ignored
        /// silently.
        /// </summary>
        private void bRsSettingsRead_Click(object sender, EventArgs e)
        {
            LogMethod(nameof(bRsSettingsRead_Click), false);

            if (!CheckDeviceReadySerialReady()) { return; }



            F2Device device = f2DevicesManager.SelectedDevice;

            if (!device.HasFeatureDrpSimulation) { return; }



            f2CommunicationsHandler.GetAltDrpOptions(device);
        }

        /// <summary>
        /// The address box is editable only while simulation is ticked; the write button turns
        /// green when the ticked state and address differ from the device's stored second_drp_addr,
        /// with an unticked box counting as 0.
        /// </summary>
        private void cbCommunication_simulateAltDrp_CheckedChanged(object sender, EventArgs e)
        {
            numSettings_AltDrpAddr.Enabled = cbCommunication_simulateAltDrp.Checked;

            if (f2DevicesManager.SelectedDevice == null) { return; }

            int currentAddr = cbCommunication_simulateAltDrp.Checked ? (int)numSettings_AltDrpAddr.Value : 0;

            bRsSettingsWrite.BackColor = f2DevicesManager.SelectedDevice.second_drp_addr != currentAddr
                                            ? BUTTON_GREEN_HIGHLIGHT_COLOR
                                            : Color.Gainsboro;
        }

        /// <summary>
        /// Previews the calibration table for the chosen pressure mode without changing the
        /// device's mode.
        /// </summary>
        private void rbPressureModeLow_CheckedChanged(object sender, EventArgs e)
        {
            if (!f2DevicesManager.IsDeviceSelected) { return; }

            F2Device device = f2DevicesManager.SelectedDevice;

            byte oldFlowmapUsed = device.FlowmapUsed;
            // Low pressure selects flowmap 0, any other choice selects flowmap 1.
            byte newFlowmapUsed = (byte)(rbPressureModeLow.Checked ? 0 : 1);

            // FlowmapUsed is switched only for the duration of UpdateCalibrationTableUI and then
            // restored, so the real mode changes only through the general settings write, whose
            // button turns green.
            device.FlowmapUsed = newFlowmapUsed;
            UpdateCalibrationTableUI(device);

            device.FlowmapUsed = oldFlowmapUsed;

            bGeneralSettingsWrite.BackColor = oldFlowmapUsed != newFlowmapUsed
                                                ? BUTTON_GREEN_HIGHLIGHT_COLOR
                                                : Color.Gainsboro;
        }

        /// <summary>
        /// Same comparison as cbCommunication_simulateAltDrp_CheckedChanged, run when the address
        /// changes.
        /// </summary>
        private void numSettings_AltDrpAddr_ValueChanged(object sender, EventArgs e)
        {
            if (f2DevicesManager.SelectedDevice == null) { return; }

            int currentAddr = cbCommunication_simulateAltDrp.Checked ? (int)numSettings_AltDrpAddr.Value : 0;

            bRsSettingsWrite.BackColor = f2DevicesManager.SelectedDevice.second_drp_addr != currentAddr
                                            ? BUTTON_GREEN_HIGHLIGHT_COLOR
                                            : Color.Gainsboro;
        }



        /// <summary>
        /// With development features allowed and Shift not held, adds a device built from typed
        /// values to the device manager without contacting hardware.
        /// </summary>
        private void labelAvailableDevices_Click(object sender, EventArgs e)
        {
            if (!loginManager.AllowDevelopmentFeatures) { return; }



            if (IsShiftPressed) { return; }


            IntegerInputBoxData inputDeviceAddress = new IntegerInputBoxData("Адреса пристрою:", 1);
            TextInputBoxData inputDeviceSNString = new TextInputBoxData("Серійний номер:", "TEST_DEVICE");
            TextInputBoxData inputFirmwareString = new TextInputBoxData("Прошивка", "CAN_1.5.9");

            InputBoxData[] inputBoxDatas = new InputBoxData[]
            {
                inputDeviceAddress,
                inputDeviceSNString,
                inputFirmwareString
            };

            if (InputBox.Show(inputBoxDatas, "Новий пристрій (експериментальна функція)") != DialogResult.OK) { return; }


            // Addresses outside 1 to 255 are dropped without a message.
            if (inputDeviceAddress.IntValue <= 0 || inputDeviceAddress.IntValue > 255) { return; }

            // The device is created first, then its serial number and firmware string are set from
            // the dialog.
            F2Device device = f2DevicesManager.Create((int)inputDeviceAddress.IntValue);
            device.SerialNumber = inputDeviceSNString.StringValue;
            device.FirmwareString = inputFirmwareString.StringValue;

        }

        /// <summary>
        /// Forwards the mouse press to the click handler, so the clear action runs on press.
        /// </summary>
        private void btDevicesClearFromStart_MouseDown(object sender, MouseEventArgs e)
        {
            btDevicesClearFromStart_Click(sender, e);
        }

        /// <summary>
        /// Enter moves focus to the write button and clicks it, which runs the same write as a
        /// mouse click.
        /// </summary>
        private void tbSerialNumber_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                bSerialNumberWrite.Focus();
                bSerialNumberWrite.PerformClick();
            }
        }

        /// <summary>
        /// Marks the serial number write button green only for a writable new value.
        /// </summary>
        private void tbSerialNumber_TextChanged(object sender, EventArgs e)
        {
            // A serial counts as valid with 5 to 15 characters.
            bool isSerialValid(string serial)
                => !string.IsNullOrEmpty(serial) && serial.Length >= 5 && serial.Length < 16;


            if (!f2DevicesManager.IsDeviceSelected) { return; }


            // The current serial may be written again when the device still has its default
            // serial; otherwise the text must differ from it.
            bool valueChanged = isSerialValid(tbSerialNumber.Text) && (tbSerialNumber.Text != f2DevicesManager.SelectedDevice.SerialNumber || f2DevicesManager.SelectedDevice.IsDefaultSerialNumber);

            bSerialNumberWrite.BackColor = valueChanged
                                                ? BUTTON_GREEN_HIGHLIGHT_COLOR
                                                : Color.Gainsboro;

        }

        private void _toolTip_Popup(object sender, PopupEventArgs e)
        {
            
        }

        /// <summary>
        /// Enter parses the target volume into chartRemindVolume and ticks the reminder box only on
        /// success; a failed parse sets the field to 0 and unticks it.
        /// </summary>
        private void tbTargetVolume_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                cbTargetVolumeRemind.Focus();
                if (double.TryParse(NumberFormatter.NormalizeNumberText(tbTargetVolume.Text), out chartRemindVolume))
                {
                    cbTargetVolumeRemind.Checked = true;
                }
                else
                {
                    cbTargetVolumeRemind.Checked = false;
                }
            }
        }

        /// <summary>
        /// Clears the flow chart series and the elapsed-time stopwatch; ignored while the gauge
        /// view is shown.
        /// </summary>
        private async void btChartClear_Click(object sender, EventArgs e)
        {
            LogMethod(nameof(btChartClear_Click), false);

            if (ChartPanelVisible) { return; }


            // Waits for queued serial work before clearing, only when the port is ready.
            if (serialPortHandler.IsReady)
            {
                await serialPortHandler.WaitForEmptyQueues();
            }

            chartFlow.Series.Clear();

            // A running stopwatch restarts from zero and keeps counting; a stopped one is zeroed
            // and stays stopped.
            if (chartTimePassedStopwatch.IsRunning)
            {
                chartTimePassedStopwatch.Restart();
            }
            else
            {
                chartTimePassedStopwatch.Reset();
            }

        }

        /// <summary>
        /// Flips between the chart and the gauge view; only logins allowed to calibrate can switch.
        /// </summary>
        private void btChartPanelToggle_Click(object sender, EventArgs e)
        {
            if (!loginManager.AllowCalibration) { return; }

            LogMethod(nameof(btChartPanelToggle_Click), false);

            ChartPanelVisible = !ChartPanelVisible;

            if (ChartPanelVisible)
            {
                ShowChartPanel();
            }
            else
            {
                HideChartPanel();
            }
        }

        /// <summary>
        /// Hides all eight gauges and shows the chart with its coordinate label; the brackets in
        /// the button text mark the active view.
        /// </summary>
        private void HideChartPanel()
        {
            chartPanel1.Visible = false;
            chartPanel2.Visible = false;
            chartPanel3.Visible = false;
            chartPanel4.Visible = false;
            chartPanel5.Visible = false;
            chartPanel6.Visible = false;
            chartPanel7.Visible = false;
            chartPanel8.Visible = false;

            btChartPanelToggle.Text = "[Графік] <> Панель";
            chartFlow.Visible = true;
            lChart_coordinate.Visible = true;
        }

        /// <summary>
        /// Reverse of HideChartPanel.
        /// </summary>
        private void ShowChartPanel()
        {
            chartFlow.Visible = false;
            lChart_coordinate.Visible = false;

            btChartPanelToggle.Text = "Графік <> [Панель]";
            chartPanel1.Visible = true;
            chartPanel4.Visible = true;
            chartPanel2.Visible = true;
            chartPanel3.Visible = true;
            chartPanel5.Visible = true;
            chartPanel6.Visible = true;
            chartPanel7.Visible = true;
            chartPanel8.Visible = true;
            return;
        }

        /// <summary>
        /// On right click, rebuilds the shared context menu for the clicked gauge with a delete
        /// entry and one entry per device.
        /// </summary>
        private void chartPanel_MouseDown(object sender, MouseEventArgs me)
        {
            if (me.Button != MouseButtons.Right) { return; }


            contextMenuStrip.Items.Clear();

            if (f2DevicesManager.Count == 0)
            {
                ToolStripMenuItem noDevicesMenuItem = new ToolStripMenuItem("- Лічильників не виявлено -")
                {
                    Enabled = false
                };
                contextMenuStrip.Items.Add(noDevicesMenuItem);
                contextMenuStrip.Show(MousePosition);
                return;
            }


            // The sender is kept for the menu lambdas, which act on this gauge when clicked later.
            DialGauge panel = sender as DialGauge;


            ToolStripMenuItem deleteMenuItem = new ToolStripMenuItem("      - Видалити елемент -", null,
                (object o, EventArgs e) =>
                {
                    // An empty Text unbinds the gauge, since FindChartPanelsFor matches on Text.
                    panel.Text = "";
                })
            {
                Enabled = panel.Text != ""
            };

            contextMenuStrip.Items.Add(deleteMenuItem);


            foreach (F2Device currDevice in f2DevicesManager.Devices)
            {
                // The label and the centre flow use the flowmap row closest to cam1's current
                // flow. Both are fixed when the menu is built, not when the item is clicked.
                int iRow = currDevice.flowmap.FindClosestFlowIndex(currDevice.cam1_AssumedFlowrate);
                float rowFlow = currDevice.flowmap.GetFlowInRow(iRow);

                ToolStripMenuItem newToolStripMenuItem = new ToolStripMenuItem($"{getPanelTextFor(currDevice)} - #{iRow}  ({rowFlow} л/год)", null,
                    (object o, EventArgs e) =>
                    {
                        ApplyDeviceToPanel(currDevice, rowFlow, panel);
                    })
                {
                    // Ticked when the gauge already shows this device; the length test keeps short
                    // texts from matching.
                    Checked = (panel.Text.Length > 5 && panel.Text == getPanelTextFor(currDevice).TrimStart())
                };


                contextMenuStrip.Items.Add(newToolStripMenuItem);
            }

            contextMenuStrip.Show(MousePosition);
        }

        /// <summary>
        /// Group 0 gives four spaces plus the serial, other groups give "N: serial". The padding
        /// shows only in menu labels, because gauge text and the comparison both use TrimStart.
        /// </summary>
        private string getPanelTextFor(F2Device device)
        {
            if (device.ChartGroup == 0)
            {
                return "    " + device.SerialNumber;
            }
            else
            {
                return $"{device.ChartGroup}: {device.SerialNumber}";
            }
        }

        /// <summary>
        /// Binds the device to a gauge and scales it around targetFlow; removal from
        /// unscaledChartPanels marks the gauge as scaled.
        /// </summary>
        private void ApplyDeviceToPanel(F2Device device, float targetFlow, DialGauge control)
        {
            control.Text = getPanelTextFor(device).TrimStart();
            unscaledChartPanels.Remove(control);

            // The half-width grows with the square root of flow: cam1 flow 5 gives sqrt(9)/11 ≈
            // 0.273, so target 5 spans about 4.727 to 5.273.
            float deviated = MathUtils.Sqrt(MathUtils.Abs((float)device.cam1_AssumedFlowrate) + 4) / 11;
            control.Minimum = targetFlow - deviated;
            control.Maximum = targetFlow + deviated;

            // Later tests override earlier ones: Maximum 100 or more keeps 0 decimals, under 100
            // gives 1, under 10 gives 2, under 1 gives 3. The example above uses 2.
            int deviationRounding = 0;
            if (control.Maximum < 100) { deviationRounding = 1; }
            if (control.Maximum < 10) { deviationRounding = 2; }
            if (control.Maximum < 1) { deviationRounding = 3; }
            control.Rounding = deviationRounding;

            // Four steps across the range: 0.545 / 4 ≈ 0.136 in the example.
            control.Step = (control.Maximum - control.Minimum) / 4;

            // The needle shows cam1's flow only, even on double-cam devices.
            control.Value = (float)device.cam1_AssumedFlowrate;
            control.Invalidate();
        }




        // перевірка кожного значення що його вводить користувач
        private void tb_int_TextChanged(object sender, EventArgs e) => NumberFormatter.HighlightIfNotInt(sender as TextBox);





        /// <summary>
        /// Same per-keystroke check as tb_int_TextChanged, for decimal input.
        /// </summary>
        private void tb_float_TextChanged(object sender, EventArgs e) => NumberFormatter.HighlightIfNotFloat(sender as TextBox);

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }


                // The serial port handler is disposed on a pool task, and base disposal does not
                // wait for it.
                if (serialPortHandler != null)
                {
                    Task.Run(() =>
                    {
                        serialPortHandler.Dispose();
                    });
                }
            }


            base.Dispose(disposing);
        }
    }

}
