/*
 * Sets up the main window at startup and keeps its device views current. The constructor makes the
 * log and user-data folders, loads the settings, and builds the login, local database, notes and
 * remote database objects. It then connects the serial port handler, the device manager and the
 * communication handler: each sent request is remembered and blinks the TX panel, a good reply
 * goes to UpdateData and a failed one to FailedToReceive. On the chart tab, chartPanel_set_devices
 * gives each scanned device one of eight dial gauges and adds it to unscaledChartPanels.
 * writeChartPanelData scales a gauge once its device reports a flow.
 */
using Fenvato.SerialPortHandler;
using FuelConfigurator.Database;
using FuelConfigurator.Device;
using FuelConfigurator.DirectFlowTest;
using FuelConfigurator.LocalDB;
using FuelConfigurator.Logging;
using FuelConfigurator.Login;
using FuelConfigurator.RemoteDB;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace FuelConfigurator
{
    public partial class MainForm : Form
    {
        private const string USER_DATA_FOLDER_NAME = "UserData";
        private static readonly Color BUTTON_GREEN_HIGHLIGHT_COLOR = Color.LightGreen;

        private readonly F2DevicesManager f2DevicesManager;
        private readonly NotesDatabase notesDatabase;
        // created in InitializeComponent; filled on demand (chart save menu, About menu, gauge panel menu)
        private ContextMenuStrip contextMenuStrip;

        // адреси, на яких під час сканування були помилки прийому (їх опитують повторно)
        private readonly List<int> addressesWithSerialError = new List<int>();

        // час графіка потоку: іде від під'єднання до COM-порта
        private readonly Stopwatch chartTimePassedStopwatch = new Stopwatch();
        private readonly Stopwatch chart_rescale_stopwatch = Stopwatch.StartNew();
        private readonly Stopwatch chartRemindLastPlayed = Stopwatch.StartNew();

        // останній надісланий запит (його адресу позначає FailedToReceive)
        private byte[] last_sent_buffer = Array.Empty<byte>();

        // нагадування про запис у постійну пам'ять показується один раз
        private bool bCanSettingsWrite_WriteToSystemMemoryReminderActive = true;

        public MainForm()
        {
            InitializeComponent();

            // Relative names resolve against the working directory, and CreateDirectory does
            // nothing if the folder already exists. The log folder is made before the first
            // Logger.Log line below.
            Directory.CreateDirectory(Logger.LOG_FOLDER_NAME);
            Directory.CreateDirectory(USER_DATA_FOLDER_NAME);
            Logger.Log($"==== {STATIC_NAME_PART} {Program.AssemblyVersionString} started");
            Logger.CheckLocalFiles();

            // Settings must be loaded before RemoteDBHandler is built, because it takes this
            // object. StoredVersion is then overwritten with the running version.
            localSettings = LocalSettings.Load();
            localSettings.StoredVersion = Program.AssemblyVersionString;

            loginManager = new LocalLoginManager();
            databaseManager = new LocalFileDbManager();
            notesDatabase = new NotesDatabase();
            // Restores the remote sign-in from the login manager's stored string. An empty string
            // leaves the handler with no key and no user name.
            remoteDBHandler = new RemoteDBHandler(localSettings, loginManager.GetStoredData(REMOTE_DB_DATA_STORAGE_ID));

            serialPortHandler = new SerialPortHandler(Serial_DataSendPeriod_ms);
            serialPortHandler.Message += (_, e) => Logger.Log(e.String);
            serialPortHandler.OnDataSent += (_, e) =>
            {
                // Overwritten on every send, so it only ever holds the latest request.
                last_sent_buffer = e.Buffer;
                panelTX.Blink();
            };
            serialPortHandler.OnDataReceived += (_, _) => panelRX.Blink();

            // The device manager is bound to the dgvMeters grid.
            f2DevicesManager = new F2DevicesManager(dgvMeters);

            // The command handler table is filled before the communication handler is created.
            FillCommandHandlersDict();
            f2CommunicationsHandler = new F2CommunicationHandler(serialPortHandler, f2DevicesManager);
            // A good reply's buffer is handed to UpdateData. A failure ignores its event data and
            // calls FailedToReceive, which works from last_sent_buffer.
            f2CommunicationsHandler.ReceivedSuccess += (_, e) => UpdateData(e.Buffer);
            f2CommunicationsHandler.ReceivedFail += (_, e) => FailedToReceive();

            // Without permission for the configuration tabs, five pages are removed right after
            // InitializeComponent built them.
            if (!loginManager.AllowConfigTabs)
            {
                tabControl1.TabPages.Remove(tabPageSettings);
                tabControl1.TabPages.Remove(tabPageCanRs);
                tabControl1.TabPages.Remove(tabPageDoubleCAN);
                tabControl1.TabPages.Remove(tabPageLocalDB);
                tabControl1.TabPages.Remove(tabPageRemoteDB);
            }

            // Applies the checkbox's starting state to the static F2Device flag, which all devices
            // share.
            SetAssumedFlowrateOnMainTab(cbAssumedFlowrate.Checked);
            UpdateTitleText();

            // The task is not awaited, so the constructor returns before the port list refresh
            // finishes.
            _ = SerialListRefresh(false);
        }

        private void F2DevicesManager_DevicesAdded(object sender, EventArgs e)
        {
            // Shows the running device count while a scan goes on, and rescales the chart controls
            // each time devices are added.
            SafeBeginInvoke(new MethodInvoker(() =>
            {
                labelAvailableDevices.Text = $"Сканування... знайдено: {f2DevicesManager.Count}";
                RecalcChartControlsScale();
            }));
        }

        private void ShowAboutBox()
        {
            Logger.LogMethod(nameof(ShowAboutBox));
            ShowInfoAboutAppVersion();
        }

        private void SetAssumedFlowrateOnMainTab(bool useAssumedFlowrate)
        {
            // One static switch chooses assumed or calibrated flowrate for every device at once.
            F2Device.UseAssumedFlowrate = useAssumedFlowrate;
            Logger.Log($"Flowrate on chart: {(useAssumedFlowrate ? "assumed" : "calibrated")}");
        }

        private void UpdateCheckLabelDoubleForward(F2Device device)
        {
            // Does nothing unless the settings tab is selected, so hidden labels are not rebuilt.
            if (device == null || !tabControl1.SelectedTab.Equals(tabPageSettings))
                return;

            if (!device.IsDoubleCamDevice)
            {
                checkLabelDoubleForward.Text = "Об'єм камер від запуску:\n   - лише для двокамерних -";
                return;
            }

            // Chamber volumes are divided by 1e6 to show litres; for example, 2,500,000 gives 2.5
            // л.
            checkLabelDoubleForward.Text = $"Об'єм камер від запуску:" +
                $"\n   камера F: {Format(device.cam1_fromstart_forward / 1e6, checkLabelDoubleForward.Checked)} л," +
                $"\n   камера R: {Format(device.cam2_fromstart_forward / 1e6, checkLabelDoubleForward.Checked)} л";
        }

        private void UpdateCheckLabelBlockRfidDrpTest(F2Device device)
        {
            if (device == null || !tabControl1.SelectedTab.Equals(tabPageSettings))
                return;

            // ДРП (LLS): [temp i8] << 16 | [level u16]
            string drpText(uint value) =>
                $"рівень {Format(value & 0xFFFF, checkLabelBlockRfidDrpTest.Checked)}, t {(sbyte)(value >> 16)} °C";

            // The low 16 bits of a ДРП value are the level, and bits 16 to 23, cast to sbyte, are
            // the temperature. For example, 0x00E803E8 gives level 1000 and t -24 °C.
            string text = $"Тест RFID:  {Format(device.singleParamRfid, checkLabelBlockRfidDrpTest.Checked)}";
            if (device.HasFeatureDrpSimulation)
            {
                text += $"\nТест ДРП (адреса {device.Address}):  {drpText(device.singleParamDrp)}";
                // A second ДРП line appears only when a second address is set; zero means there is
                // none.
                if (device.second_drp_addr != 0)
                {
                    text += $"\nТест ДРП (адреса {device.second_drp_addr}):  {drpText(device.singleParamDrp2)}";
                }
            }
            else
            {
                text += "\nТест ДРП:  - не підтримується -";
            }

            checkLabelBlockRfidDrpTest.Text = text;
        }

        #region Панель стрілкових індикаторів на вкладці графіка

        /// <summary>
        /// Builds a new array on each access, always in the order gauge 1 to gauge 8.
        /// </summary>
        private DialGauge[] ChartPanels => new[]
        {
            chartPanel1, chartPanel2, chartPanel3, chartPanel4,
            chartPanel5, chartPanel6, chartPanel7, chartPanel8
        };

        /// <summary>Панелі, заповнені скануванням, шкала яких ще не встановлена (потік лічильника ще не відомий)</summary>
        private readonly HashSet<DialGauge> unscaledChartPanels = new HashSet<DialGauge>();

        /// <summary>Після сканування: панелі з лічильниками, яких вже немає, звільняються,
        /// вільні панелі отримують ще не показані лічильники (по порядку)</summary>
        private void chartPanel_set_devices()
        {
            SafeInvoke(new MethodInvoker(() =>
            {
                DialGauge[] panels = ChartPanels;
                // Devices with no serial number get no gauge.
                F2Device[] devices = f2DevicesManager.Devices.Where(x => !string.IsNullOrEmpty(x.SerialNumber)).ToArray();

                foreach (DialGauge panel in panels)
                {
                    // A gauge whose trimmed text matches no current device is emptied, which frees
                    // it for the loop below.
                    if (panel.Text != "" && !devices.Any(x => panel.Text == getPanelTextFor(x).TrimStart()))
                    {
                        panel.Text = "";
                    }
                }

                // Devices already on a gauge are skipped. The rest take empty gauges in order.
                // With ten devices and eight gauges, the last two stay unshown until a gauge is
                // freed.
                foreach (F2Device device in devices)
                {
                    string panelText = getPanelTextFor(device).TrimStart();
                    if (panels.Any(x => x.Text == panelText))
                        continue;

                    DialGauge freePanel = panels.FirstOrDefault(x => x.Text == "");
                    if (freePanel == null)
                        break;

                    freePanel.Text = panelText;
                    // A newly filled gauge waits in the set until writeChartPanelData can scale
                    // it.
                    unscaledChartPanels.Add(freePanel);
                }
            }));
        }

        /// <summary>Шкала кожної заповненої скануванням панелі - навколо найближчого рядка калібровки до потоку,
        /// щойно він відомий</summary>
        private void writeChartPanelData()
        {
            // Loops over a copy of the set, so the set may change during the loop. Gauges emptied
            // since the scan are left out by the text filter.
            foreach (DialGauge panel in unscaledChartPanels.Where(x => x.Text != "").ToArray())
            {
                F2Device device = f2DevicesManager.Devices.FirstOrDefault(x => panel.Text == getPanelTextFor(x).TrimStart());
                // no flow read yet (right after the scan): no closest row to scale around
                if (device == null || !device.HasFlowmapData || device.cam1_AssumedFlowrate == 0)
                    continue;

                // The scale is centred on the flowmap row whose flow is closest to the first
                // chamber's assumed flowrate.
                int iRow = device.flowmap.FindClosestFlowIndex(device.cam1_AssumedFlowrate);
                ApplyDeviceToPanel(device, device.flowmap.GetFlowInRow(iRow), panel);
            }
        }

        private void writeChartPanelUI()
        {
            // Shows or hides the gauge panel, then redraws all eight gauges.
            if (ChartPanelVisible)
            {
                ShowChartPanel();
            }
            else
            {
                HideChartPanel();
            }

            foreach (DialGauge panel in ChartPanels)
            {
                panel.Invalidate();
            }
        }

        #endregion

        private void writeDeviceSummary()
        {
            // The firmware note is added to the label only when at least one device is disabled by
            // its firmware. Every device is still logged with its firmware string.
            int unknownFirmware = f2DevicesManager.Devices.Count(x => x.IsDisabledByFirmware);
            labelAvailableDevices.Text = $"Доступні пристрої: {f2DevicesManager.Count}"
                + (unknownFirmware > 0 ? $"  (невідома прошивка: {unknownFirmware})" : "");

            foreach (F2Device device in f2DevicesManager.Devices)
            {
                Logger.Log($"Device {device}: firmware '{device.FirmwareString}'" +
                    (device.IsDisabledByFirmware ? " - disabled by firmware" : ""));
            }
        }
    }
}
