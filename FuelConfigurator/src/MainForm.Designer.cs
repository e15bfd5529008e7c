namespace FuelConfigurator
{
    partial class MainForm
    {
        #region Windows Form Designer generated code

        /// <summary>
        /// Creates the controls of the main window, places them on their tab pages and wires their events.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.DataVisualization.Charting.ChartArea chartArea1 = new System.Windows.Forms.DataVisualization.Charting.ChartArea();
            System.Windows.Forms.DataVisualization.Charting.Legend legend1 = new System.Windows.Forms.DataVisualization.Charting.Legend();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPageConnection = new System.Windows.Forms.TabPage();
            this.tabPageSettings = new System.Windows.Forms.TabPage();
            this.tabPageCanRs = new System.Windows.Forms.TabPage();
            this.tabPageDoubleCAN = new System.Windows.Forms.TabPage();
            this.tabPageLocalDB = new System.Windows.Forms.TabPage();
            this.tabPageRemoteDB = new System.Windows.Forms.TabPage();
            this.btScan485 = new System.Windows.Forms.Button();
            this.btTestPulse = new System.Windows.Forms.Button();
            this.btChangeAddress = new System.Windows.Forms.Button();
            this.btDevicesClearFromStart = new System.Windows.Forms.Button();
            this.labelAvailableDevices = new System.Windows.Forms.Label();
            this.dgvMeters = new FuelConfigurator.Controls.DataGridViewDoubleBuffered();
            this.chartFlow = new FuelConfigurator.Controls.ChartDoubleBuffered();
            this.chartPanel1 = new FuelConfigurator.DirectFlowTest.DialGauge();
            this.chartPanel2 = new FuelConfigurator.DirectFlowTest.DialGauge();
            this.chartPanel3 = new FuelConfigurator.DirectFlowTest.DialGauge();
            this.chartPanel4 = new FuelConfigurator.DirectFlowTest.DialGauge();
            this.chartPanel5 = new FuelConfigurator.DirectFlowTest.DialGauge();
            this.chartPanel6 = new FuelConfigurator.DirectFlowTest.DialGauge();
            this.chartPanel7 = new FuelConfigurator.DirectFlowTest.DialGauge();
            this.chartPanel8 = new FuelConfigurator.DirectFlowTest.DialGauge();
            this.panelCOMButtons = new System.Windows.Forms.Panel();
            this.labelComAvailable = new System.Windows.Forms.Label();
            this.cmbComList = new System.Windows.Forms.ComboBox();
            this.panelRX = new FuelConfigurator.Controls.Led();
            this.panelTX = new FuelConfigurator.Controls.Led();
            this.btComRefresh = new System.Windows.Forms.Button();
            this.btComConnect = new System.Windows.Forms.Button();
            this.btAuthorise = new System.Windows.Forms.Button();
            this.btAbout = new System.Windows.Forms.Button();
            this.bShowLog = new System.Windows.Forms.Button();
            this.bAnalyseLog = new System.Windows.Forms.Button();
            System.Windows.Forms.Button btClearLog = new System.Windows.Forms.Button();
            this.checkAutoUpdate = new System.Windows.Forms.CheckBox();
            this.panelChartButtons = new System.Windows.Forms.Panel();
            this.cbAssumedFlowrate = new System.Windows.Forms.CheckBox();
            this.btChartClear = new System.Windows.Forms.Button();
            this.btChartSave = new System.Windows.Forms.Button();
            this.btChartPanelToggle = new System.Windows.Forms.Button();
            this.cbTargetVolumeRemind = new System.Windows.Forms.CheckBox();
            this.tbTargetVolume = new System.Windows.Forms.TextBox();
            this.bFlowCorrection = new System.Windows.Forms.Button();
            this.bCorrectCoefficient = new System.Windows.Forms.Button();
            this.lChart_coordinate = new System.Windows.Forms.Label();
            this.gbCalibrationTable = new System.Windows.Forms.GroupBox();
            this.labelCalibrationTableTitle = new System.Windows.Forms.Label();
            this.tbFlowCalibration11 = new System.Windows.Forms.TextBox();
            this.tbFlowCalibration12 = new System.Windows.Forms.TextBox();
            this.tbFlowCalibration13 = new System.Windows.Forms.TextBox();
            this.tbFlowCalibration21 = new System.Windows.Forms.TextBox();
            this.tbFlowCalibration22 = new System.Windows.Forms.TextBox();
            this.tbFlowCalibration23 = new System.Windows.Forms.TextBox();
            this.tbFlowCalibration31 = new System.Windows.Forms.TextBox();
            this.tbFlowCalibration32 = new System.Windows.Forms.TextBox();
            this.tbFlowCalibration33 = new System.Windows.Forms.TextBox();
            this.tbFlowCalibration41 = new System.Windows.Forms.TextBox();
            this.tbFlowCalibration42 = new System.Windows.Forms.TextBox();
            this.tbFlowCalibration43 = new System.Windows.Forms.TextBox();
            this.tbFlowCalibration51 = new System.Windows.Forms.TextBox();
            this.tbFlowCalibration52 = new System.Windows.Forms.TextBox();
            this.tbFlowCalibration53 = new System.Windows.Forms.TextBox();
            this.tbFlowCalibration61 = new System.Windows.Forms.TextBox();
            this.tbFlowCalibration62 = new System.Windows.Forms.TextBox();
            this.tbFlowCalibration63 = new System.Windows.Forms.TextBox();
            this.btCalibrationTableRead = new System.Windows.Forms.Button();
            this.btCalibrationTableWrite = new System.Windows.Forms.Button();
            this.btCalibrationTableCopy = new System.Windows.Forms.Button();
            this.btCalibrationTablePaste = new System.Windows.Forms.Button();
            this.btCalibrationTableShowTime = new System.Windows.Forms.Button();
            System.Windows.Forms.Button btFlowCalibrationSave = new System.Windows.Forms.Button();
            System.Windows.Forms.Button btFlowCalibrationLoad = new System.Windows.Forms.Button();
            this.btWriteToPersistentMemory = new System.Windows.Forms.Button();
            this.btRebootDevice = new System.Windows.Forms.Button();
            this.btWorkResourceClear = new System.Windows.Forms.Button();
            this.bSwitchToHallTestMode = new System.Windows.Forms.Button();
            this.gbSerial = new System.Windows.Forms.GroupBox();
            this.labelSerialTitle = new System.Windows.Forms.Label();
            this.tbSerialNumber = new System.Windows.Forms.TextBox();
            this.bSerialNumberWrite = new System.Windows.Forms.Button();
            this.labelUniqueID = new System.Windows.Forms.Label();
            this.gbLimitSettings = new System.Windows.Forms.GroupBox();
            this.labelLimitSettingsInactiveTime = new System.Windows.Forms.Label();
            this.tbLimitSettingsInactiveTime = new System.Windows.Forms.TextBox();
            this.labelLimitSettingsThresholdFlow = new System.Windows.Forms.Label();
            this.tbThresholdFlow = new System.Windows.Forms.TextBox();
            this.labelLimitSettingsPulseVolume = new System.Windows.Forms.Label();
            this.tbLimitSettingsPulseVolume = new System.Windows.Forms.TextBox();
            System.Windows.Forms.Button btLimitSettingsRead = new System.Windows.Forms.Button();
            this.btLimitSettingsApply = new System.Windows.Forms.Button();
            this.gbTimerCalibration = new System.Windows.Forms.GroupBox();
            this.tbCalibratedMinute = new System.Windows.Forms.TextBox();
            this.bCalibrateInternalTimer = new System.Windows.Forms.Button();
            this.gbGeneralSettings = new System.Windows.Forms.GroupBox();
            this.gbGeneralSettingsFlowDirection = new System.Windows.Forms.GroupBox();
            this.rbFlowDirectionForward = new System.Windows.Forms.RadioButton();
            this.rbFlowDirectionReverse = new System.Windows.Forms.RadioButton();
            this.gbGeneralSettingsPressureMode = new System.Windows.Forms.GroupBox();
            this.rbPressureModeLow = new System.Windows.Forms.RadioButton();
            this.rbPressureModeHigh = new System.Windows.Forms.RadioButton();
            this.bGeneralSettingsWrite = new System.Windows.Forms.Button();
            this.checkLabelCalibratedFlow = new FuelConfigurator.Controls.CheckLabelBlock();
            this.checkLabelHallStates = new FuelConfigurator.Controls.CheckLabelBlock();
            this.bHallBeep = new System.Windows.Forms.Button();
            this.checkLabelTotal = new FuelConfigurator.Controls.CheckLabelBlock();
            this.checkLabelFromStart = new FuelConfigurator.Controls.CheckLabelBlock();
            this.checkLabelBlockRfidDrpTest = new FuelConfigurator.Controls.CheckLabelBlock();
            this.checkLabelDebugImpTimes = new FuelConfigurator.Controls.CheckLabelBlock();
            this.checkLabelCam2DebugImpTimes = new FuelConfigurator.Controls.CheckLabelBlock();
            this.checkLabelDebugFuelUl = new FuelConfigurator.Controls.CheckLabelBlock();
            this.checkLabelDebugFuelUnsaved = new FuelConfigurator.Controls.CheckLabelBlock();
            this.checkLabelDebugWorktimeMs = new FuelConfigurator.Controls.CheckLabelBlock();
            this.checkLabelDebugRotations = new FuelConfigurator.Controls.CheckLabelBlock();
            this.checkLabelCam2DebugRotations = new FuelConfigurator.Controls.CheckLabelBlock();
            this.checkLabelDoubleForward = new FuelConfigurator.Controls.CheckLabelBlock();
            this.gbCanSettings = new System.Windows.Forms.GroupBox();
            this.labelCanSettingsBaudrate = new System.Windows.Forms.Label();
            this.cbCanSettingsBaudrate = new System.Windows.Forms.ComboBox();
            this.labelCanSettingsTimeToSwitch = new System.Windows.Forms.Label();
            this.cbCanSettingsTimeToSwitch = new System.Windows.Forms.ComboBox();
            this.bCanSettingsRead = new System.Windows.Forms.Button();
            this.bCanSettingsWrite = new System.Windows.Forms.Button();
            this.bSwitchToCanMode = new System.Windows.Forms.Button();
            this.gbRsSettings = new System.Windows.Forms.GroupBox();
            this.labelRsSettingsBaudrate = new System.Windows.Forms.Label();
            this.cbRsSettingsBaudrate = new System.Windows.Forms.ComboBox();
            this.cbCommunication_simulateDRP = new System.Windows.Forms.CheckBox();
            this.cbCommunication_simulateAltDrp = new System.Windows.Forms.CheckBox();
            this.numSettings_AltDrpAddr = new System.Windows.Forms.NumericUpDown();
            this.bRsSettingsRead = new System.Windows.Forms.Button();
            this.bRsSettingsWrite = new System.Windows.Forms.Button();
            this.gbDcamMode = new System.Windows.Forms.GroupBox();
            this.cbDcamMode = new System.Windows.Forms.ComboBox();
            this.bGetDcamMode = new System.Windows.Forms.Button();
            this.bApplyDcamMode = new System.Windows.Forms.Button();
            this.gbDoubleFlowDirection = new System.Windows.Forms.GroupBox();
            this.gbFlowDirection1 = new System.Windows.Forms.GroupBox();
            this.rbFlowDirection1Forward = new System.Windows.Forms.RadioButton();
            this.rbFlowDirection1Reverse = new System.Windows.Forms.RadioButton();
            this.gbFlowDirection2 = new System.Windows.Forms.GroupBox();
            this.rbFlowDirection2Forward = new System.Windows.Forms.RadioButton();
            this.rbFlowDirection2Reverse = new System.Windows.Forms.RadioButton();
            this.btSetDoubleFlags = new System.Windows.Forms.Button();
            this.btGetDoubleFlags = new System.Windows.Forms.Button();
            this.gbVolumeCorrection = new System.Windows.Forms.GroupBox();
            this.labelVolumeCorrectionTitle = new System.Windows.Forms.Label();
            this.tbDoubleCalibration11 = new System.Windows.Forms.TextBox();
            this.tbDoubleCalibration12 = new System.Windows.Forms.TextBox();
            this.tbDoubleCalibration21 = new System.Windows.Forms.TextBox();
            this.tbDoubleCalibration22 = new System.Windows.Forms.TextBox();
            this.tbDoubleCalibration31 = new System.Windows.Forms.TextBox();
            this.tbDoubleCalibration32 = new System.Windows.Forms.TextBox();
            this.tbDoubleCalibration41 = new System.Windows.Forms.TextBox();
            this.tbDoubleCalibration42 = new System.Windows.Forms.TextBox();
            this.tbDoubleCalibration51 = new System.Windows.Forms.TextBox();
            this.tbDoubleCalibration52 = new System.Windows.Forms.TextBox();
            this.tbDoubleCalibration61 = new System.Windows.Forms.TextBox();
            this.tbDoubleCalibration62 = new System.Windows.Forms.TextBox();
            this.bVolumeCorrectionRead = new System.Windows.Forms.Button();
            this.bVolumeCorrectionWrite = new System.Windows.Forms.Button();
            this.dtpBase_date = new System.Windows.Forms.DateTimePicker();
            this.btBase_DateSearch = new System.Windows.Forms.Button();
            this.tbBase_searchPrompt = new System.Windows.Forms.TextBox();
            this.btBase_TextSearch = new System.Windows.Forms.Button();
            this.cbDatabase_useRegex = new System.Windows.Forms.CheckBox();
            this.btBase_OpenFile = new System.Windows.Forms.Button();
            this.gbDatabaseNotes = new System.Windows.Forms.GroupBox();
            this.btDatabase_MakeNote = new System.Windows.Forms.Button();
            this.btDatabase_SearchNote = new System.Windows.Forms.Button();
            this.tbBase_searchResult = new System.Windows.Forms.TextBox();
            this.label_remoteDb_accountName = new System.Windows.Forms.Label();
            this.bRemoteDB_login = new System.Windows.Forms.Button();
            this.bRemoteDB_createNew = new System.Windows.Forms.Button();
            this.bRemoteDB_search = new System.Windows.Forms.Button();
            this.bRemoteDB_uploadLocal = new System.Windows.Forms.Button();
            this.contextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this._toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.timerAutoUpdate = new System.Windows.Forms.Timer(this.components);
            this.timerFlowTypeReturn = new System.Windows.Forms.Timer(this.components);
            this.tabControl1.SuspendLayout();
            this.tabPageConnection.SuspendLayout();
            this.tabPageSettings.SuspendLayout();
            this.tabPageCanRs.SuspendLayout();
            this.tabPageDoubleCAN.SuspendLayout();
            this.tabPageLocalDB.SuspendLayout();
            this.tabPageRemoteDB.SuspendLayout();
            this.panelCOMButtons.SuspendLayout();
            this.panelChartButtons.SuspendLayout();
            this.gbCalibrationTable.SuspendLayout();
            this.gbSerial.SuspendLayout();
            this.gbLimitSettings.SuspendLayout();
            this.gbTimerCalibration.SuspendLayout();
            this.gbGeneralSettings.SuspendLayout();
            this.gbGeneralSettingsFlowDirection.SuspendLayout();
            this.gbGeneralSettingsPressureMode.SuspendLayout();
            this.gbCanSettings.SuspendLayout();
            this.gbRsSettings.SuspendLayout();
            this.gbDcamMode.SuspendLayout();
            this.gbDoubleFlowDirection.SuspendLayout();
            this.gbFlowDirection1.SuspendLayout();
            this.gbFlowDirection2.SuspendLayout();
            this.gbVolumeCorrection.SuspendLayout();
            this.gbDatabaseNotes.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvMeters)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numSettings_AltDrpAddr)).BeginInit();
            this.SuspendLayout();

            // chartArea1, legend1 (the code reads chartFlow.ChartAreas[0]; a series per device is added at run time)
            chartArea1.Name = "ChartArea1";
            legend1.Name = "Legend1";

            // tabControl1
            this.tabControl1.Controls.Add(this.tabPageConnection);
            this.tabControl1.Controls.Add(this.tabPageSettings);
            this.tabControl1.Controls.Add(this.tabPageCanRs);
            this.tabControl1.Controls.Add(this.tabPageDoubleCAN);
            this.tabControl1.Controls.Add(this.tabPageLocalDB);
            this.tabControl1.Controls.Add(this.tabPageRemoteDB);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.Size = new System.Drawing.Size(1280, 800);
            this.tabControl1.TabIndex = 0;
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Selecting += new System.Windows.Forms.TabControlCancelEventHandler(this.OnTabSwitch);

            // tabPageConnection
            this.tabPageConnection.Controls.Add(this.btScan485);
            this.tabPageConnection.Controls.Add(this.btTestPulse);
            this.tabPageConnection.Controls.Add(this.btChangeAddress);
            this.tabPageConnection.Controls.Add(this.btDevicesClearFromStart);
            this.tabPageConnection.Controls.Add(this.labelAvailableDevices);
            this.tabPageConnection.Controls.Add(this.dgvMeters);
            this.tabPageConnection.Controls.Add(this.chartFlow);
            this.tabPageConnection.Controls.Add(this.chartPanel1);
            this.tabPageConnection.Controls.Add(this.chartPanel2);
            this.tabPageConnection.Controls.Add(this.chartPanel3);
            this.tabPageConnection.Controls.Add(this.chartPanel4);
            this.tabPageConnection.Controls.Add(this.chartPanel5);
            this.tabPageConnection.Controls.Add(this.chartPanel6);
            this.tabPageConnection.Controls.Add(this.chartPanel7);
            this.tabPageConnection.Controls.Add(this.chartPanel8);
            this.tabPageConnection.Controls.Add(this.panelCOMButtons);
            this.tabPageConnection.Controls.Add(this.panelChartButtons);
            this.tabPageConnection.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageConnection.UseVisualStyleBackColor = true;
            this.tabPageConnection.Location = new System.Drawing.Point(4, 22);
            this.tabPageConnection.Name = "tabPageConnection";
            this.tabPageConnection.Size = new System.Drawing.Size(1272, 774);
            this.tabPageConnection.TabIndex = 0;
            this.tabPageConnection.Text = "Підключення";

            // tabPageSettings
            this.tabPageSettings.Controls.Add(this.gbCalibrationTable);
            this.tabPageSettings.Controls.Add(this.btWriteToPersistentMemory);
            this.tabPageSettings.Controls.Add(this.btRebootDevice);
            this.tabPageSettings.Controls.Add(this.btWorkResourceClear);
            this.tabPageSettings.Controls.Add(this.bSwitchToHallTestMode);
            this.tabPageSettings.Controls.Add(this.gbSerial);
            this.tabPageSettings.Controls.Add(this.gbLimitSettings);
            this.tabPageSettings.Controls.Add(this.gbTimerCalibration);
            this.tabPageSettings.Controls.Add(this.gbGeneralSettings);
            this.tabPageSettings.Controls.Add(this.checkLabelCalibratedFlow);
            this.tabPageSettings.Controls.Add(this.checkLabelHallStates);
            this.tabPageSettings.Controls.Add(this.bHallBeep);
            this.tabPageSettings.Controls.Add(this.checkLabelTotal);
            this.tabPageSettings.Controls.Add(this.checkLabelFromStart);
            this.tabPageSettings.Controls.Add(this.checkLabelBlockRfidDrpTest);
            this.tabPageSettings.Controls.Add(this.checkLabelDebugImpTimes);
            this.tabPageSettings.Controls.Add(this.checkLabelCam2DebugImpTimes);
            this.tabPageSettings.Controls.Add(this.checkLabelDebugFuelUl);
            this.tabPageSettings.Controls.Add(this.checkLabelDebugFuelUnsaved);
            this.tabPageSettings.Controls.Add(this.checkLabelDebugWorktimeMs);
            this.tabPageSettings.Controls.Add(this.checkLabelDebugRotations);
            this.tabPageSettings.Controls.Add(this.checkLabelCam2DebugRotations);
            this.tabPageSettings.Controls.Add(this.checkLabelDoubleForward);
            this.tabPageSettings.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageSettings.UseVisualStyleBackColor = true;
            this.tabPageSettings.Location = new System.Drawing.Point(4, 22);
            this.tabPageSettings.Name = "tabPageSettings";
            this.tabPageSettings.Size = new System.Drawing.Size(1272, 774);
            this.tabPageSettings.TabIndex = 1;
            this.tabPageSettings.Text = "Налаштування";

            // tabPageCanRs
            this.tabPageCanRs.Controls.Add(this.gbCanSettings);
            this.tabPageCanRs.Controls.Add(this.gbRsSettings);
            this.tabPageCanRs.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageCanRs.UseVisualStyleBackColor = true;
            this.tabPageCanRs.Location = new System.Drawing.Point(4, 22);
            this.tabPageCanRs.Name = "tabPageCanRs";
            this.tabPageCanRs.Size = new System.Drawing.Size(1272, 774);
            this.tabPageCanRs.TabIndex = 2;
            this.tabPageCanRs.Text = "CAN / RS";

            // tabPageDoubleCAN
            this.tabPageDoubleCAN.Controls.Add(this.gbDcamMode);
            this.tabPageDoubleCAN.Controls.Add(this.gbDoubleFlowDirection);
            this.tabPageDoubleCAN.Controls.Add(this.gbVolumeCorrection);
            this.tabPageDoubleCAN.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageDoubleCAN.UseVisualStyleBackColor = true;
            this.tabPageDoubleCAN.Location = new System.Drawing.Point(4, 22);
            this.tabPageDoubleCAN.Name = "tabPageDoubleCAN";
            this.tabPageDoubleCAN.Size = new System.Drawing.Size(1272, 774);
            this.tabPageDoubleCAN.TabIndex = 3;
            this.tabPageDoubleCAN.Text = "Дві камери";

            // tabPageLocalDB
            this.tabPageLocalDB.Controls.Add(this.dtpBase_date);
            this.tabPageLocalDB.Controls.Add(this.btBase_DateSearch);
            this.tabPageLocalDB.Controls.Add(this.tbBase_searchPrompt);
            this.tabPageLocalDB.Controls.Add(this.btBase_TextSearch);
            this.tabPageLocalDB.Controls.Add(this.cbDatabase_useRegex);
            this.tabPageLocalDB.Controls.Add(this.btBase_OpenFile);
            this.tabPageLocalDB.Controls.Add(this.gbDatabaseNotes);
            this.tabPageLocalDB.Controls.Add(this.tbBase_searchResult);
            this.tabPageLocalDB.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageLocalDB.UseVisualStyleBackColor = true;
            this.tabPageLocalDB.Location = new System.Drawing.Point(4, 22);
            this.tabPageLocalDB.Name = "tabPageLocalDB";
            this.tabPageLocalDB.Size = new System.Drawing.Size(1272, 774);
            this.tabPageLocalDB.TabIndex = 4;
            this.tabPageLocalDB.Text = "Локальна база";

            // tabPageRemoteDB
            this.tabPageRemoteDB.Controls.Add(this.label_remoteDb_accountName);
            this.tabPageRemoteDB.Controls.Add(this.bRemoteDB_login);
            this.tabPageRemoteDB.Controls.Add(this.bRemoteDB_createNew);
            this.tabPageRemoteDB.Controls.Add(this.bRemoteDB_search);
            this.tabPageRemoteDB.Controls.Add(this.bRemoteDB_uploadLocal);
            this.tabPageRemoteDB.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageRemoteDB.UseVisualStyleBackColor = true;
            this.tabPageRemoteDB.Location = new System.Drawing.Point(4, 22);
            this.tabPageRemoteDB.Name = "tabPageRemoteDB";
            this.tabPageRemoteDB.Size = new System.Drawing.Size(1272, 774);
            this.tabPageRemoteDB.TabIndex = 5;
            this.tabPageRemoteDB.Text = "Віддалена база";

            // btScan485
            this.btScan485.BackColor = System.Drawing.Color.Gainsboro;
            this.btScan485.Enabled = false;
            this.btScan485.Location = new System.Drawing.Point(6, 6);
            this.btScan485.Name = "btScan485";
            this.btScan485.Size = new System.Drawing.Size(150, 40);
            this.btScan485.TabIndex = 0;
            this.btScan485.Text = "Сканувати мережу";
            this.btScan485.Click += new System.EventHandler(this.btScan485_Click);

            // btTestPulse
            this.btTestPulse.BackColor = System.Drawing.Color.Gainsboro;
            this.btTestPulse.Enabled = false;
            this.btTestPulse.Location = new System.Drawing.Point(162, 6);
            this.btTestPulse.Name = "btTestPulse";
            this.btTestPulse.Size = new System.Drawing.Size(130, 40);
            this.btTestPulse.TabIndex = 1;
            this.btTestPulse.Text = "Тестовий імпульс";
            this.btTestPulse.Click += new System.EventHandler(this.btTestPulse_Click);

            // btChangeAddress
            this.btChangeAddress.BackColor = System.Drawing.Color.Gainsboro;
            this.btChangeAddress.Enabled = false;
            this.btChangeAddress.Location = new System.Drawing.Point(298, 6);
            this.btChangeAddress.Name = "btChangeAddress";
            this.btChangeAddress.Size = new System.Drawing.Size(130, 40);
            this.btChangeAddress.TabIndex = 2;
            this.btChangeAddress.Text = "Змінити адресу";
            this.btChangeAddress.Click += new System.EventHandler(this.btChangeAddress_Click);

            // btDevicesClearFromStart
            this.btDevicesClearFromStart.BackColor = System.Drawing.Color.WhiteSmoke;
            this.btDevicesClearFromStart.Location = new System.Drawing.Point(434, 6);
            this.btDevicesClearFromStart.Name = "btDevicesClearFromStart";
            this.btDevicesClearFromStart.Size = new System.Drawing.Size(150, 40);
            this.btDevicesClearFromStart.TabIndex = 3;
            this.btDevicesClearFromStart.Text = "Стерти об'єм\nвід запуску";
            this.btDevicesClearFromStart.MouseDown += new System.Windows.Forms.MouseEventHandler(this.btDevicesClearFromStart_MouseDown);

            // labelAvailableDevices
            this.labelAvailableDevices.AutoSize = true;
            this.labelAvailableDevices.Location = new System.Drawing.Point(596, 19);
            this.labelAvailableDevices.Name = "labelAvailableDevices";
            this.labelAvailableDevices.TabIndex = 4;
            this.labelAvailableDevices.Text = "Доступні пристрої";
            this.labelAvailableDevices.Click += new System.EventHandler(this.labelAvailableDevices_Click);

            // dgvMeters
            this.dgvMeters.AllowUserToAddRows = false;
            this.dgvMeters.AllowUserToDeleteRows = false;
            this.dgvMeters.AllowUserToResizeRows = false;
            this.dgvMeters.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.dgvMeters.AutoGenerateColumns = true;
            this.dgvMeters.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgvMeters.BackgroundColor = System.Drawing.SystemColors.Window;
            this.dgvMeters.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.dgvMeters.ColumnHeadersHeight = 26;
            this.dgvMeters.MultiSelect = false;
            this.dgvMeters.RowHeadersVisible = false;
            this.dgvMeters.RowTemplate.Height = 26;
            this.dgvMeters.RowTemplate.ReadOnly = true;   // cells toggled by dgvMeters_CellClick only (Mono's check box cell toggles after CellClick)
            this.dgvMeters.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvMeters.Location = new System.Drawing.Point(6, 52);
            this.dgvMeters.Name = "dgvMeters";
            this.dgvMeters.Size = new System.Drawing.Size(1000, 140);
            this.dgvMeters.TabIndex = 5;
            this.dgvMeters.ColumnAdded += new System.Windows.Forms.DataGridViewColumnEventHandler(this.dgvMeters_ColumnAdded);
            this.dgvMeters.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvMeters_CellClick);
            this.dgvMeters.SelectionChanged += new System.EventHandler(this.dgvMeters_SelectionChanged);

            // chartFlow
            this.chartFlow.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.chartFlow.ChartAreas.Add(chartArea1);
            this.chartFlow.Legends.Add(legend1);
            this.chartFlow.Location = new System.Drawing.Point(6, 198);
            this.chartFlow.Name = "chartFlow";
            this.chartFlow.Size = new System.Drawing.Size(1000, 542);
            this.chartFlow.TabIndex = 6;
            this.chartFlow.Click += new System.EventHandler(this.chartFlow_Click);

            // chartPanel1
            this.chartPanel1.Visible = false;
            this.chartPanel1.Location = new System.Drawing.Point(6, 198);
            this.chartPanel1.Name = "chartPanel1";
            this.chartPanel1.Size = new System.Drawing.Size(245, 268);
            this.chartPanel1.TabIndex = 7;
            this.chartPanel1.Text = "";
            this.chartPanel1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.chartPanel_MouseDown);

            // chartPanel2
            this.chartPanel2.Visible = false;
            this.chartPanel2.Location = new System.Drawing.Point(257, 198);
            this.chartPanel2.Name = "chartPanel2";
            this.chartPanel2.Size = new System.Drawing.Size(245, 268);
            this.chartPanel2.TabIndex = 8;
            this.chartPanel2.Text = "";
            this.chartPanel2.MouseDown += new System.Windows.Forms.MouseEventHandler(this.chartPanel_MouseDown);

            // chartPanel3
            this.chartPanel3.Visible = false;
            this.chartPanel3.Location = new System.Drawing.Point(508, 198);
            this.chartPanel3.Name = "chartPanel3";
            this.chartPanel3.Size = new System.Drawing.Size(245, 268);
            this.chartPanel3.TabIndex = 9;
            this.chartPanel3.Text = "";
            this.chartPanel3.MouseDown += new System.Windows.Forms.MouseEventHandler(this.chartPanel_MouseDown);

            // chartPanel4
            this.chartPanel4.Visible = false;
            this.chartPanel4.Location = new System.Drawing.Point(759, 198);
            this.chartPanel4.Name = "chartPanel4";
            this.chartPanel4.Size = new System.Drawing.Size(245, 268);
            this.chartPanel4.TabIndex = 10;
            this.chartPanel4.Text = "";
            this.chartPanel4.MouseDown += new System.Windows.Forms.MouseEventHandler(this.chartPanel_MouseDown);

            // chartPanel5
            this.chartPanel5.Visible = false;
            this.chartPanel5.Location = new System.Drawing.Point(6, 471);
            this.chartPanel5.Name = "chartPanel5";
            this.chartPanel5.Size = new System.Drawing.Size(245, 268);
            this.chartPanel5.TabIndex = 11;
            this.chartPanel5.Text = "";
            this.chartPanel5.MouseDown += new System.Windows.Forms.MouseEventHandler(this.chartPanel_MouseDown);

            // chartPanel6
            this.chartPanel6.Visible = false;
            this.chartPanel6.Location = new System.Drawing.Point(257, 471);
            this.chartPanel6.Name = "chartPanel6";
            this.chartPanel6.Size = new System.Drawing.Size(245, 268);
            this.chartPanel6.TabIndex = 12;
            this.chartPanel6.Text = "";
            this.chartPanel6.MouseDown += new System.Windows.Forms.MouseEventHandler(this.chartPanel_MouseDown);

            // chartPanel7
            this.chartPanel7.Visible = false;
            this.chartPanel7.Location = new System.Drawing.Point(508, 471);
            this.chartPanel7.Name = "chartPanel7";
            this.chartPanel7.Size = new System.Drawing.Size(245, 268);
            this.chartPanel7.TabIndex = 13;
            this.chartPanel7.Text = "";
            this.chartPanel7.MouseDown += new System.Windows.Forms.MouseEventHandler(this.chartPanel_MouseDown);

            // chartPanel8
            this.chartPanel8.Visible = false;
            this.chartPanel8.Location = new System.Drawing.Point(759, 471);
            this.chartPanel8.Name = "chartPanel8";
            this.chartPanel8.Size = new System.Drawing.Size(245, 268);
            this.chartPanel8.TabIndex = 14;
            this.chartPanel8.Text = "";
            this.chartPanel8.MouseDown += new System.Windows.Forms.MouseEventHandler(this.chartPanel_MouseDown);

            // panelCOMButtons
            this.panelCOMButtons.Controls.Add(this.labelComAvailable);
            this.panelCOMButtons.Controls.Add(this.cmbComList);
            this.panelCOMButtons.Controls.Add(this.panelRX);
            this.panelCOMButtons.Controls.Add(this.panelTX);
            this.panelCOMButtons.Controls.Add(this.btComRefresh);
            this.panelCOMButtons.Controls.Add(this.btComConnect);
            this.panelCOMButtons.Controls.Add(this.btAuthorise);
            this.panelCOMButtons.Controls.Add(this.btAbout);
            this.panelCOMButtons.Controls.Add(this.bShowLog);
            this.panelCOMButtons.Controls.Add(this.bAnalyseLog);
            this.panelCOMButtons.Controls.Add(btClearLog);
            this.panelCOMButtons.Controls.Add(this.checkAutoUpdate);
            this.panelCOMButtons.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.panelCOMButtons.Location = new System.Drawing.Point(1012, 6);
            this.panelCOMButtons.Name = "panelCOMButtons";
            this.panelCOMButtons.Size = new System.Drawing.Size(254, 188);
            this.panelCOMButtons.TabIndex = 15;

            // labelComAvailable
            this.labelComAvailable.AutoSize = true;
            this.labelComAvailable.Location = new System.Drawing.Point(3, 4);
            this.labelComAvailable.Name = "labelComAvailable";
            this.labelComAvailable.TabIndex = 0;
            this.labelComAvailable.Text = "Доступні порти: 0";

            // cmbComList
            this.cmbComList.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbComList.FormattingEnabled = true;
            this.cmbComList.Location = new System.Drawing.Point(3, 22);
            this.cmbComList.Name = "cmbComList";
            this.cmbComList.Size = new System.Drawing.Size(200, 21);
            this.cmbComList.TabIndex = 1;

            // panelRX
            this.panelRX.Location = new System.Drawing.Point(210, 25);
            this.panelRX.Name = "panelRX";
            this.panelRX.Size = new System.Drawing.Size(16, 16);
            this.panelRX.TabIndex = 2;

            // panelTX
            this.panelTX.Location = new System.Drawing.Point(232, 25);
            this.panelTX.Name = "panelTX";
            this.panelTX.Size = new System.Drawing.Size(16, 16);
            this.panelTX.TabIndex = 3;

            // btComRefresh
            this.btComRefresh.BackColor = System.Drawing.Color.Gainsboro;
            this.btComRefresh.Location = new System.Drawing.Point(3, 50);
            this.btComRefresh.Name = "btComRefresh";
            this.btComRefresh.Size = new System.Drawing.Size(122, 30);
            this.btComRefresh.TabIndex = 4;
            this.btComRefresh.Text = "Оновити";
            this.btComRefresh.Click += new System.EventHandler(this.btComRefresh_Click);

            // btComConnect
            this.btComConnect.BackColor = System.Drawing.Color.Gainsboro;
            this.btComConnect.Location = new System.Drawing.Point(129, 50);
            this.btComConnect.Name = "btComConnect";
            this.btComConnect.Size = new System.Drawing.Size(122, 30);
            this.btComConnect.TabIndex = 5;
            this.btComConnect.Text = "Під'єднати";
            this.btComConnect.Click += new System.EventHandler(this.btComConnect_Click);

            // btAuthorise
            this.btAuthorise.BackColor = System.Drawing.Color.Gainsboro;
            this.btAuthorise.Location = new System.Drawing.Point(3, 84);
            this.btAuthorise.Name = "btAuthorise";
            this.btAuthorise.Size = new System.Drawing.Size(122, 30);
            this.btAuthorise.TabIndex = 6;
            this.btAuthorise.Text = "Авторизація";
            this.btAuthorise.Click += new System.EventHandler(this.btAuthoriseLocal_Click);

            // btAbout
            this.btAbout.BackColor = System.Drawing.Color.Gainsboro;
            this.btAbout.Location = new System.Drawing.Point(129, 84);
            this.btAbout.Name = "btAbout";
            this.btAbout.Size = new System.Drawing.Size(122, 30);
            this.btAbout.TabIndex = 7;
            this.btAbout.Text = "Довідка";
            this.btAbout.Click += new System.EventHandler(this.btAbout_Click);

            // bShowLog
            this.bShowLog.BackColor = System.Drawing.Color.Gainsboro;
            this.bShowLog.Location = new System.Drawing.Point(3, 118);
            this.bShowLog.Name = "bShowLog";
            this.bShowLog.Size = new System.Drawing.Size(122, 30);
            this.bShowLog.TabIndex = 8;
            this.bShowLog.Text = "Показати лог";
            this.bShowLog.Click += new System.EventHandler(this.bShowLog_Click);

            // bAnalyseLog
            this.bAnalyseLog.BackColor = System.Drawing.Color.Gainsboro;
            this.bAnalyseLog.Location = new System.Drawing.Point(129, 118);
            this.bAnalyseLog.Name = "bAnalyseLog";
            this.bAnalyseLog.Size = new System.Drawing.Size(122, 30);
            this.bAnalyseLog.TabIndex = 9;
            this.bAnalyseLog.Text = "Аналіз логу";
            this.bAnalyseLog.Click += new System.EventHandler(this.bAnalyseLog_Click);

            // btClearLog
            btClearLog.BackColor = System.Drawing.Color.Gainsboro;
            btClearLog.Location = new System.Drawing.Point(3, 152);
            btClearLog.Name = "btClearLog";
            btClearLog.Size = new System.Drawing.Size(122, 30);
            btClearLog.TabIndex = 10;
            btClearLog.Text = "Очистити лог";
            btClearLog.Click += new System.EventHandler(this.btClearLog_Click);

            // checkAutoUpdate
            this.checkAutoUpdate.AutoSize = true;
            this.checkAutoUpdate.Location = new System.Drawing.Point(133, 158);
            this.checkAutoUpdate.Name = "checkAutoUpdate";
            this.checkAutoUpdate.TabIndex = 11;
            this.checkAutoUpdate.Text = "Автооновлення";
            this.checkAutoUpdate.Checked = true;
            this.checkAutoUpdate.CheckState = System.Windows.Forms.CheckState.Checked;
            this.checkAutoUpdate.CheckedChanged += new System.EventHandler(this.checkAutoUpdate_CheckedChanged);

            // panelChartButtons
            this.panelChartButtons.Controls.Add(this.cbAssumedFlowrate);
            this.panelChartButtons.Controls.Add(this.btChartClear);
            this.panelChartButtons.Controls.Add(this.btChartSave);
            this.panelChartButtons.Controls.Add(this.btChartPanelToggle);
            this.panelChartButtons.Controls.Add(this.cbTargetVolumeRemind);
            this.panelChartButtons.Controls.Add(this.tbTargetVolume);
            this.panelChartButtons.Controls.Add(this.bFlowCorrection);
            this.panelChartButtons.Controls.Add(this.bCorrectCoefficient);
            this.panelChartButtons.Controls.Add(this.lChart_coordinate);
            this.panelChartButtons.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.panelChartButtons.Location = new System.Drawing.Point(1012, 198);
            this.panelChartButtons.Name = "panelChartButtons";
            this.panelChartButtons.Size = new System.Drawing.Size(254, 280);
            this.panelChartButtons.TabIndex = 16;

            // cbAssumedFlowrate
            this.cbAssumedFlowrate.Appearance = System.Windows.Forms.Appearance.Button;
            this.cbAssumedFlowrate.BackColor = System.Drawing.Color.Gainsboro;
            this.cbAssumedFlowrate.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.cbAssumedFlowrate.Location = new System.Drawing.Point(3, 3);
            this.cbAssumedFlowrate.Name = "cbAssumedFlowrate";
            this.cbAssumedFlowrate.Size = new System.Drawing.Size(248, 34);
            this.cbAssumedFlowrate.TabIndex = 0;
            this.cbAssumedFlowrate.Text = "Орієнтовний потік";
            this.cbAssumedFlowrate.Checked = true;
            this.cbAssumedFlowrate.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbAssumedFlowrate.CheckedChanged += new System.EventHandler(this.cbAssumedFlowrate_CheckedChanged);

            // btChartClear
            this.btChartClear.BackColor = System.Drawing.Color.Gainsboro;
            this.btChartClear.Location = new System.Drawing.Point(3, 42);
            this.btChartClear.Name = "btChartClear";
            this.btChartClear.Size = new System.Drawing.Size(122, 34);
            this.btChartClear.TabIndex = 1;
            this.btChartClear.Text = "Очистити графік";
            this.btChartClear.Click += new System.EventHandler(this.btChartClear_Click);

            // btChartSave
            this.btChartSave.BackColor = System.Drawing.Color.Gainsboro;
            this.btChartSave.Location = new System.Drawing.Point(129, 42);
            this.btChartSave.Name = "btChartSave";
            this.btChartSave.Size = new System.Drawing.Size(122, 34);
            this.btChartSave.TabIndex = 2;
            this.btChartSave.Text = "Зберегти графік...";
            this.btChartSave.Click += new System.EventHandler(this.btChartSave_Click);

            // btChartPanelToggle
            this.btChartPanelToggle.BackColor = System.Drawing.Color.Gainsboro;
            this.btChartPanelToggle.Location = new System.Drawing.Point(3, 80);
            this.btChartPanelToggle.Name = "btChartPanelToggle";
            this.btChartPanelToggle.Size = new System.Drawing.Size(248, 34);
            this.btChartPanelToggle.TabIndex = 3;
            this.btChartPanelToggle.Text = "[Графік] <> Панель";
            this.btChartPanelToggle.Click += new System.EventHandler(this.btChartPanelToggle_Click);

            // cbTargetVolumeRemind
            this.cbTargetVolumeRemind.BackColor = System.Drawing.Color.Gainsboro;
            this.cbTargetVolumeRemind.Location = new System.Drawing.Point(3, 121);
            this.cbTargetVolumeRemind.Name = "cbTargetVolumeRemind";
            this.cbTargetVolumeRemind.Size = new System.Drawing.Size(160, 24);
            this.cbTargetVolumeRemind.TabIndex = 4;
            this.cbTargetVolumeRemind.Text = "Нагадати при об'ємі, л:";
            this.cbTargetVolumeRemind.CheckedChanged += new System.EventHandler(this.cbTargetVolumeRemind_CheckedChanged);

            // tbTargetVolume
            this.tbTargetVolume.Location = new System.Drawing.Point(168, 123);
            this.tbTargetVolume.Name = "tbTargetVolume";
            this.tbTargetVolume.Size = new System.Drawing.Size(83, 20);
            this.tbTargetVolume.TabIndex = 5;
            this.tbTargetVolume.Text = "";
            this.tbTargetVolume.KeyUp += new System.Windows.Forms.KeyEventHandler(this.tbTargetVolume_KeyUp);

            // bFlowCorrection
            this.bFlowCorrection.BackColor = System.Drawing.Color.Gainsboro;
            this.bFlowCorrection.Location = new System.Drawing.Point(3, 152);
            this.bFlowCorrection.Name = "bFlowCorrection";
            this.bFlowCorrection.Size = new System.Drawing.Size(248, 34);
            this.bFlowCorrection.TabIndex = 6;
            this.bFlowCorrection.Text = "Корекція потоку";
            this.bFlowCorrection.Click += new System.EventHandler(this.bFlowCorrection_Click);

            // bCorrectCoefficient
            this.bCorrectCoefficient.BackColor = System.Drawing.Color.Gainsboro;
            this.bCorrectCoefficient.Location = new System.Drawing.Point(3, 190);
            this.bCorrectCoefficient.Name = "bCorrectCoefficient";
            this.bCorrectCoefficient.Size = new System.Drawing.Size(248, 34);
            this.bCorrectCoefficient.TabIndex = 7;
            this.bCorrectCoefficient.Text = "Корекція коефіцієнта";
            this.bCorrectCoefficient.Click += new System.EventHandler(this.bCorrectCoefficient_Click);

            // lChart_coordinate
            this.lChart_coordinate.Location = new System.Drawing.Point(3, 232);
            this.lChart_coordinate.Name = "lChart_coordinate";
            this.lChart_coordinate.Size = new System.Drawing.Size(248, 40);
            this.lChart_coordinate.TabIndex = 8;
            this.lChart_coordinate.Text = "";

            // gbCalibrationTable
            this.gbCalibrationTable.Controls.Add(this.labelCalibrationTableTitle);
            this.gbCalibrationTable.Controls.Add(this.tbFlowCalibration11);
            this.gbCalibrationTable.Controls.Add(this.tbFlowCalibration12);
            this.gbCalibrationTable.Controls.Add(this.tbFlowCalibration13);
            this.gbCalibrationTable.Controls.Add(this.tbFlowCalibration21);
            this.gbCalibrationTable.Controls.Add(this.tbFlowCalibration22);
            this.gbCalibrationTable.Controls.Add(this.tbFlowCalibration23);
            this.gbCalibrationTable.Controls.Add(this.tbFlowCalibration31);
            this.gbCalibrationTable.Controls.Add(this.tbFlowCalibration32);
            this.gbCalibrationTable.Controls.Add(this.tbFlowCalibration33);
            this.gbCalibrationTable.Controls.Add(this.tbFlowCalibration41);
            this.gbCalibrationTable.Controls.Add(this.tbFlowCalibration42);
            this.gbCalibrationTable.Controls.Add(this.tbFlowCalibration43);
            this.gbCalibrationTable.Controls.Add(this.tbFlowCalibration51);
            this.gbCalibrationTable.Controls.Add(this.tbFlowCalibration52);
            this.gbCalibrationTable.Controls.Add(this.tbFlowCalibration53);
            this.gbCalibrationTable.Controls.Add(this.tbFlowCalibration61);
            this.gbCalibrationTable.Controls.Add(this.tbFlowCalibration62);
            this.gbCalibrationTable.Controls.Add(this.tbFlowCalibration63);
            this.gbCalibrationTable.Controls.Add(this.btCalibrationTableRead);
            this.gbCalibrationTable.Controls.Add(this.btCalibrationTableWrite);
            this.gbCalibrationTable.Controls.Add(this.btCalibrationTableCopy);
            this.gbCalibrationTable.Controls.Add(this.btCalibrationTablePaste);
            this.gbCalibrationTable.Controls.Add(this.btCalibrationTableShowTime);
            this.gbCalibrationTable.Controls.Add(btFlowCalibrationSave);
            this.gbCalibrationTable.Controls.Add(btFlowCalibrationLoad);
            this.gbCalibrationTable.Location = new System.Drawing.Point(6, 4);
            this.gbCalibrationTable.Name = "gbCalibrationTable";
            this.gbCalibrationTable.Size = new System.Drawing.Size(325, 436);
            this.gbCalibrationTable.TabIndex = 0;
            this.gbCalibrationTable.Text = "Калібровочна таблиця";

            // labelCalibrationTableTitle
            this.labelCalibrationTableTitle.AutoSize = true;
            this.labelCalibrationTableTitle.Location = new System.Drawing.Point(8, 22);
            this.labelCalibrationTableTitle.Name = "labelCalibrationTableTitle";
            this.labelCalibrationTableTitle.TabIndex = 0;
            this.labelCalibrationTableTitle.Text = "Час, як потік   Об'єм (низ.)   Об'єм (вис.)";

            // tbFlowCalibration11
            this.tbFlowCalibration11.Tag = NumberFormatter.nfi_float2;
            this.tbFlowCalibration11.Location = new System.Drawing.Point(10, 44);
            this.tbFlowCalibration11.Name = "tbFlowCalibration11";
            this.tbFlowCalibration11.Size = new System.Drawing.Size(95, 20);
            this.tbFlowCalibration11.TabIndex = 1;
            this.tbFlowCalibration11.TextChanged += new System.EventHandler(this.tb_float_TextChanged);
            this.tbFlowCalibration11.Leave += new System.EventHandler(this.textBox_float_Leave);

            // tbFlowCalibration12
            this.tbFlowCalibration12.Tag = NumberFormatter.nfi_int;
            this.tbFlowCalibration12.Location = new System.Drawing.Point(115, 44);
            this.tbFlowCalibration12.Name = "tbFlowCalibration12";
            this.tbFlowCalibration12.Size = new System.Drawing.Size(95, 20);
            this.tbFlowCalibration12.TabIndex = 2;
            this.tbFlowCalibration12.TextChanged += new System.EventHandler(this.tb_int_TextChanged);
            this.tbFlowCalibration12.Leave += new System.EventHandler(this.textBox_int_Leave);

            // tbFlowCalibration13
            this.tbFlowCalibration13.Tag = NumberFormatter.nfi_int;
            this.tbFlowCalibration13.Location = new System.Drawing.Point(220, 44);
            this.tbFlowCalibration13.Name = "tbFlowCalibration13";
            this.tbFlowCalibration13.Size = new System.Drawing.Size(95, 20);
            this.tbFlowCalibration13.TabIndex = 3;
            this.tbFlowCalibration13.TextChanged += new System.EventHandler(this.tb_int_TextChanged);
            this.tbFlowCalibration13.Leave += new System.EventHandler(this.textBox_int_Leave);

            // tbFlowCalibration21
            this.tbFlowCalibration21.Tag = NumberFormatter.nfi_float2;
            this.tbFlowCalibration21.Location = new System.Drawing.Point(10, 84);
            this.tbFlowCalibration21.Name = "tbFlowCalibration21";
            this.tbFlowCalibration21.Size = new System.Drawing.Size(95, 20);
            this.tbFlowCalibration21.TabIndex = 4;
            this.tbFlowCalibration21.TextChanged += new System.EventHandler(this.tb_float_TextChanged);
            this.tbFlowCalibration21.Leave += new System.EventHandler(this.textBox_float_Leave);

            // tbFlowCalibration22
            this.tbFlowCalibration22.Tag = NumberFormatter.nfi_int;
            this.tbFlowCalibration22.Location = new System.Drawing.Point(115, 84);
            this.tbFlowCalibration22.Name = "tbFlowCalibration22";
            this.tbFlowCalibration22.Size = new System.Drawing.Size(95, 20);
            this.tbFlowCalibration22.TabIndex = 5;
            this.tbFlowCalibration22.TextChanged += new System.EventHandler(this.tb_int_TextChanged);
            this.tbFlowCalibration22.Leave += new System.EventHandler(this.textBox_int_Leave);

            // tbFlowCalibration23
            this.tbFlowCalibration23.Tag = NumberFormatter.nfi_int;
            this.tbFlowCalibration23.Location = new System.Drawing.Point(220, 84);
            this.tbFlowCalibration23.Name = "tbFlowCalibration23";
            this.tbFlowCalibration23.Size = new System.Drawing.Size(95, 20);
            this.tbFlowCalibration23.TabIndex = 6;
            this.tbFlowCalibration23.TextChanged += new System.EventHandler(this.tb_int_TextChanged);
            this.tbFlowCalibration23.Leave += new System.EventHandler(this.textBox_int_Leave);

            // tbFlowCalibration31
            this.tbFlowCalibration31.Tag = NumberFormatter.nfi_float2;
            this.tbFlowCalibration31.Location = new System.Drawing.Point(10, 124);
            this.tbFlowCalibration31.Name = "tbFlowCalibration31";
            this.tbFlowCalibration31.Size = new System.Drawing.Size(95, 20);
            this.tbFlowCalibration31.TabIndex = 7;
            this.tbFlowCalibration31.TextChanged += new System.EventHandler(this.tb_float_TextChanged);
            this.tbFlowCalibration31.Leave += new System.EventHandler(this.textBox_float_Leave);

            // tbFlowCalibration32
            this.tbFlowCalibration32.Tag = NumberFormatter.nfi_int;
            this.tbFlowCalibration32.Location = new System.Drawing.Point(115, 124);
            this.tbFlowCalibration32.Name = "tbFlowCalibration32";
            this.tbFlowCalibration32.Size = new System.Drawing.Size(95, 20);
            this.tbFlowCalibration32.TabIndex = 8;
            this.tbFlowCalibration32.TextChanged += new System.EventHandler(this.tb_int_TextChanged);
            this.tbFlowCalibration32.Leave += new System.EventHandler(this.textBox_int_Leave);

            // tbFlowCalibration33
            this.tbFlowCalibration33.Tag = NumberFormatter.nfi_int;
            this.tbFlowCalibration33.Location = new System.Drawing.Point(220, 124);
            this.tbFlowCalibration33.Name = "tbFlowCalibration33";
            this.tbFlowCalibration33.Size = new System.Drawing.Size(95, 20);
            this.tbFlowCalibration33.TabIndex = 9;
            this.tbFlowCalibration33.TextChanged += new System.EventHandler(this.tb_int_TextChanged);
            this.tbFlowCalibration33.Leave += new System.EventHandler(this.textBox_int_Leave);

            // tbFlowCalibration41
            this.tbFlowCalibration41.Tag = NumberFormatter.nfi_float2;
            this.tbFlowCalibration41.Location = new System.Drawing.Point(10, 164);
            this.tbFlowCalibration41.Name = "tbFlowCalibration41";
            this.tbFlowCalibration41.Size = new System.Drawing.Size(95, 20);
            this.tbFlowCalibration41.TabIndex = 10;
            this.tbFlowCalibration41.TextChanged += new System.EventHandler(this.tb_float_TextChanged);
            this.tbFlowCalibration41.Leave += new System.EventHandler(this.textBox_float_Leave);

            // tbFlowCalibration42
            this.tbFlowCalibration42.Tag = NumberFormatter.nfi_int;
            this.tbFlowCalibration42.Location = new System.Drawing.Point(115, 164);
            this.tbFlowCalibration42.Name = "tbFlowCalibration42";
            this.tbFlowCalibration42.Size = new System.Drawing.Size(95, 20);
            this.tbFlowCalibration42.TabIndex = 11;
            this.tbFlowCalibration42.TextChanged += new System.EventHandler(this.tb_int_TextChanged);
            this.tbFlowCalibration42.Leave += new System.EventHandler(this.textBox_int_Leave);

            // tbFlowCalibration43
            this.tbFlowCalibration43.Tag = NumberFormatter.nfi_int;
            this.tbFlowCalibration43.Location = new System.Drawing.Point(220, 164);
            this.tbFlowCalibration43.Name = "tbFlowCalibration43";
            this.tbFlowCalibration43.Size = new System.Drawing.Size(95, 20);
            this.tbFlowCalibration43.TabIndex = 12;
            this.tbFlowCalibration43.TextChanged += new System.EventHandler(this.tb_int_TextChanged);
            this.tbFlowCalibration43.Leave += new System.EventHandler(this.textBox_int_Leave);

            // tbFlowCalibration51
            this.tbFlowCalibration51.Tag = NumberFormatter.nfi_float2;
            this.tbFlowCalibration51.Location = new System.Drawing.Point(10, 204);
            this.tbFlowCalibration51.Name = "tbFlowCalibration51";
            this.tbFlowCalibration51.Size = new System.Drawing.Size(95, 20);
            this.tbFlowCalibration51.TabIndex = 13;
            this.tbFlowCalibration51.TextChanged += new System.EventHandler(this.tb_float_TextChanged);
            this.tbFlowCalibration51.Leave += new System.EventHandler(this.textBox_float_Leave);

            // tbFlowCalibration52
            this.tbFlowCalibration52.Tag = NumberFormatter.nfi_int;
            this.tbFlowCalibration52.Location = new System.Drawing.Point(115, 204);
            this.tbFlowCalibration52.Name = "tbFlowCalibration52";
            this.tbFlowCalibration52.Size = new System.Drawing.Size(95, 20);
            this.tbFlowCalibration52.TabIndex = 14;
            this.tbFlowCalibration52.TextChanged += new System.EventHandler(this.tb_int_TextChanged);
            this.tbFlowCalibration52.Leave += new System.EventHandler(this.textBox_int_Leave);

            // tbFlowCalibration53
            this.tbFlowCalibration53.Tag = NumberFormatter.nfi_int;
            this.tbFlowCalibration53.Location = new System.Drawing.Point(220, 204);
            this.tbFlowCalibration53.Name = "tbFlowCalibration53";
            this.tbFlowCalibration53.Size = new System.Drawing.Size(95, 20);
            this.tbFlowCalibration53.TabIndex = 15;
            this.tbFlowCalibration53.TextChanged += new System.EventHandler(this.tb_int_TextChanged);
            this.tbFlowCalibration53.Leave += new System.EventHandler(this.textBox_int_Leave);

            // tbFlowCalibration61
            this.tbFlowCalibration61.Tag = NumberFormatter.nfi_float2;
            this.tbFlowCalibration61.Location = new System.Drawing.Point(10, 244);
            this.tbFlowCalibration61.Name = "tbFlowCalibration61";
            this.tbFlowCalibration61.Size = new System.Drawing.Size(95, 20);
            this.tbFlowCalibration61.TabIndex = 16;
            this.tbFlowCalibration61.TextChanged += new System.EventHandler(this.tb_float_TextChanged);
            this.tbFlowCalibration61.Leave += new System.EventHandler(this.textBox_float_Leave);

            // tbFlowCalibration62
            this.tbFlowCalibration62.Tag = NumberFormatter.nfi_int;
            this.tbFlowCalibration62.Location = new System.Drawing.Point(115, 244);
            this.tbFlowCalibration62.Name = "tbFlowCalibration62";
            this.tbFlowCalibration62.Size = new System.Drawing.Size(95, 20);
            this.tbFlowCalibration62.TabIndex = 17;
            this.tbFlowCalibration62.TextChanged += new System.EventHandler(this.tb_int_TextChanged);
            this.tbFlowCalibration62.Leave += new System.EventHandler(this.textBox_int_Leave);

            // tbFlowCalibration63
            this.tbFlowCalibration63.Tag = NumberFormatter.nfi_int;
            this.tbFlowCalibration63.Location = new System.Drawing.Point(220, 244);
            this.tbFlowCalibration63.Name = "tbFlowCalibration63";
            this.tbFlowCalibration63.Size = new System.Drawing.Size(95, 20);
            this.tbFlowCalibration63.TabIndex = 18;
            this.tbFlowCalibration63.TextChanged += new System.EventHandler(this.tb_int_TextChanged);
            this.tbFlowCalibration63.Leave += new System.EventHandler(this.textBox_int_Leave);

            // btCalibrationTableRead
            this.btCalibrationTableRead.BackColor = System.Drawing.Color.Gainsboro;
            this.btCalibrationTableRead.Location = new System.Drawing.Point(10, 290);
            this.btCalibrationTableRead.Name = "btCalibrationTableRead";
            this.btCalibrationTableRead.Size = new System.Drawing.Size(150, 42);
            this.btCalibrationTableRead.TabIndex = 19;
            this.btCalibrationTableRead.Text = "Перечитати\r\nз лічильника";
            this.btCalibrationTableRead.Click += new System.EventHandler(this.btCalibrationTableRead_Click);

            // btCalibrationTableWrite
            this.btCalibrationTableWrite.BackColor = System.Drawing.Color.Gainsboro;
            this.btCalibrationTableWrite.Location = new System.Drawing.Point(165, 290);
            this.btCalibrationTableWrite.Name = "btCalibrationTableWrite";
            this.btCalibrationTableWrite.Size = new System.Drawing.Size(150, 42);
            this.btCalibrationTableWrite.TabIndex = 20;
            this.btCalibrationTableWrite.Text = "Записати";
            this.btCalibrationTableWrite.Click += new System.EventHandler(this.btCalibrationTableWrite_Click);

            // btCalibrationTableCopy
            this.btCalibrationTableCopy.BackColor = System.Drawing.Color.Gainsboro;
            this.btCalibrationTableCopy.Location = new System.Drawing.Point(10, 338);
            this.btCalibrationTableCopy.Name = "btCalibrationTableCopy";
            this.btCalibrationTableCopy.Size = new System.Drawing.Size(98, 42);
            this.btCalibrationTableCopy.TabIndex = 21;
            this.btCalibrationTableCopy.Text = "Копіювати";
            this.btCalibrationTableCopy.Click += new System.EventHandler(this.btCalibrationTableCopy_Click);

            // btCalibrationTablePaste
            this.btCalibrationTablePaste.BackColor = System.Drawing.Color.Gainsboro;
            this.btCalibrationTablePaste.Location = new System.Drawing.Point(113, 338);
            this.btCalibrationTablePaste.Name = "btCalibrationTablePaste";
            this.btCalibrationTablePaste.Size = new System.Drawing.Size(98, 42);
            this.btCalibrationTablePaste.TabIndex = 22;
            this.btCalibrationTablePaste.Text = "Вставити";
            this.btCalibrationTablePaste.Click += new System.EventHandler(this.btCalibrationTablePaste_Click);

            // btCalibrationTableShowTime
            this.btCalibrationTableShowTime.BackColor = System.Drawing.Color.Gainsboro;
            this.btCalibrationTableShowTime.Location = new System.Drawing.Point(216, 338);
            this.btCalibrationTableShowTime.Name = "btCalibrationTableShowTime";
            this.btCalibrationTableShowTime.Size = new System.Drawing.Size(99, 42);
            this.btCalibrationTableShowTime.TabIndex = 23;
            this.btCalibrationTableShowTime.Text = "Показати\r\nчас";
            this.btCalibrationTableShowTime.Click += new System.EventHandler(this.btCalibrationTableShowTime_Click);

            // btFlowCalibrationSave
            btFlowCalibrationSave.BackColor = System.Drawing.Color.Gainsboro;
            btFlowCalibrationSave.Location = new System.Drawing.Point(10, 386);
            btFlowCalibrationSave.Name = "btFlowCalibrationSave";
            btFlowCalibrationSave.Size = new System.Drawing.Size(150, 42);
            btFlowCalibrationSave.TabIndex = 24;
            btFlowCalibrationSave.Text = "Зберегти у файл .ffc";
            btFlowCalibrationSave.Click += new System.EventHandler(this.btFlowCalibrationSave_Click);

            // btFlowCalibrationLoad
            btFlowCalibrationLoad.BackColor = System.Drawing.Color.Gainsboro;
            btFlowCalibrationLoad.Location = new System.Drawing.Point(165, 386);
            btFlowCalibrationLoad.Name = "btFlowCalibrationLoad";
            btFlowCalibrationLoad.Size = new System.Drawing.Size(150, 42);
            btFlowCalibrationLoad.TabIndex = 25;
            btFlowCalibrationLoad.Text = "Відкрити файл .ffc";
            btFlowCalibrationLoad.Click += new System.EventHandler(this.btFlowCalibrationLoad_Click);

            // btWriteToPersistentMemory
            this.btWriteToPersistentMemory.BackColor = System.Drawing.Color.WhiteSmoke;
            this.btWriteToPersistentMemory.Location = new System.Drawing.Point(6, 450);
            this.btWriteToPersistentMemory.Name = "btWriteToPersistentMemory";
            this.btWriteToPersistentMemory.Size = new System.Drawing.Size(325, 40);
            this.btWriteToPersistentMemory.TabIndex = 1;
            this.btWriteToPersistentMemory.Text = "Зберегти в постійну пам'ять";
            this.btWriteToPersistentMemory.Click += new System.EventHandler(this.btWriteToPersistentMemory_Click);

            // btRebootDevice
            this.btRebootDevice.BackColor = System.Drawing.Color.WhiteSmoke;
            this.btRebootDevice.Location = new System.Drawing.Point(6, 496);
            this.btRebootDevice.Name = "btRebootDevice";
            this.btRebootDevice.Size = new System.Drawing.Size(325, 44);
            this.btRebootDevice.TabIndex = 2;
            this.btRebootDevice.Text = "ПЕРЕЗАВАНТАЖИТИ\r\n(скасує незбережені зміни)";
            this.btRebootDevice.Click += new System.EventHandler(this.btRebootDevice_Click);

            // btWorkResourceClear
            this.btWorkResourceClear.BackColor = System.Drawing.Color.Gainsboro;
            this.btWorkResourceClear.Location = new System.Drawing.Point(6, 546);
            this.btWorkResourceClear.Name = "btWorkResourceClear";
            this.btWorkResourceClear.Size = new System.Drawing.Size(325, 36);
            this.btWorkResourceClear.TabIndex = 3;
            this.btWorkResourceClear.Text = "Стерти ресурс роботи";
            this.btWorkResourceClear.Click += new System.EventHandler(this.btWorkResourceClear_Click);

            // bSwitchToHallTestMode
            this.bSwitchToHallTestMode.BackColor = System.Drawing.Color.WhiteSmoke;
            this.bSwitchToHallTestMode.Location = new System.Drawing.Point(6, 588);
            this.bSwitchToHallTestMode.Name = "bSwitchToHallTestMode";
            this.bSwitchToHallTestMode.Size = new System.Drawing.Size(325, 44);
            this.bSwitchToHallTestMode.TabIndex = 4;
            this.bSwitchToHallTestMode.Text = "РЕЖИМ ТЕСТУ КАМЕРИ F\r\n(тимчасово відключає інші лічильники)";
            this.bSwitchToHallTestMode.Click += new System.EventHandler(this.bSwitchToHallTestMode_Click);

            // gbSerial
            this.gbSerial.Controls.Add(this.labelSerialTitle);
            this.gbSerial.Controls.Add(this.tbSerialNumber);
            this.gbSerial.Controls.Add(this.bSerialNumberWrite);
            this.gbSerial.Controls.Add(this.labelUniqueID);
            this.gbSerial.Location = new System.Drawing.Point(340, 4);
            this.gbSerial.Name = "gbSerial";
            this.gbSerial.Size = new System.Drawing.Size(300, 120);
            this.gbSerial.TabIndex = 5;
            this.gbSerial.Text = "Серійний номер";

            // labelSerialTitle
            this.labelSerialTitle.AutoSize = true;
            this.labelSerialTitle.Location = new System.Drawing.Point(8, 22);
            this.labelSerialTitle.Name = "labelSerialTitle";
            this.labelSerialTitle.TabIndex = 0;
            this.labelSerialTitle.Text = "Серійний номер (6-15 символів):";

            // tbSerialNumber
            this.tbSerialNumber.MaxLength = 15;
            this.tbSerialNumber.Location = new System.Drawing.Point(10, 42);
            this.tbSerialNumber.Name = "tbSerialNumber";
            this.tbSerialNumber.Size = new System.Drawing.Size(180, 20);
            this.tbSerialNumber.TabIndex = 1;
            this.tbSerialNumber.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tbSerialNumber_KeyDown);
            this.tbSerialNumber.TextChanged += new System.EventHandler(this.tbSerialNumber_TextChanged);

            // bSerialNumberWrite
            this.bSerialNumberWrite.BackColor = System.Drawing.Color.Gainsboro;
            this.bSerialNumberWrite.Location = new System.Drawing.Point(196, 38);
            this.bSerialNumberWrite.Name = "bSerialNumberWrite";
            this.bSerialNumberWrite.Size = new System.Drawing.Size(94, 28);
            this.bSerialNumberWrite.TabIndex = 2;
            this.bSerialNumberWrite.Text = "Записати";
            this.bSerialNumberWrite.Click += new System.EventHandler(this.bSerialNumberWrite_Click);

            // labelUniqueID
            this.labelUniqueID.Visible = false;
            this.labelUniqueID.Location = new System.Drawing.Point(8, 74);
            this.labelUniqueID.Name = "labelUniqueID";
            this.labelUniqueID.Size = new System.Drawing.Size(284, 38);
            this.labelUniqueID.TabIndex = 3;
            this.labelUniqueID.Text = "";

            // gbLimitSettings
            this.gbLimitSettings.Controls.Add(this.labelLimitSettingsInactiveTime);
            this.gbLimitSettings.Controls.Add(this.tbLimitSettingsInactiveTime);
            this.gbLimitSettings.Controls.Add(this.labelLimitSettingsThresholdFlow);
            this.gbLimitSettings.Controls.Add(this.tbThresholdFlow);
            this.gbLimitSettings.Controls.Add(this.labelLimitSettingsPulseVolume);
            this.gbLimitSettings.Controls.Add(this.tbLimitSettingsPulseVolume);
            this.gbLimitSettings.Controls.Add(btLimitSettingsRead);
            this.gbLimitSettings.Controls.Add(this.btLimitSettingsApply);
            this.gbLimitSettings.Location = new System.Drawing.Point(340, 130);
            this.gbLimitSettings.Name = "gbLimitSettings";
            this.gbLimitSettings.Size = new System.Drawing.Size(300, 160);
            this.gbLimitSettings.TabIndex = 6;
            this.gbLimitSettings.Text = "Обмеження";

            // labelLimitSettingsInactiveTime
            this.labelLimitSettingsInactiveTime.AutoSize = true;
            this.labelLimitSettingsInactiveTime.Location = new System.Drawing.Point(8, 26);
            this.labelLimitSettingsInactiveTime.Name = "labelLimitSettingsInactiveTime";
            this.labelLimitSettingsInactiveTime.TabIndex = 0;
            this.labelLimitSettingsInactiveTime.Text = "Час неактивності, мс";

            // tbLimitSettingsInactiveTime
            this.tbLimitSettingsInactiveTime.Tag = NumberFormatter.nfi_int;
            this.tbLimitSettingsInactiveTime.Location = new System.Drawing.Point(190, 22);
            this.tbLimitSettingsInactiveTime.Name = "tbLimitSettingsInactiveTime";
            this.tbLimitSettingsInactiveTime.Size = new System.Drawing.Size(100, 20);
            this.tbLimitSettingsInactiveTime.TabIndex = 1;
            this.tbLimitSettingsInactiveTime.TextChanged += new System.EventHandler(this.tb_int_TextChanged);
            this.tbLimitSettingsInactiveTime.Leave += new System.EventHandler(this.textBox_int_Leave);

            // labelLimitSettingsThresholdFlow
            this.labelLimitSettingsThresholdFlow.AutoSize = true;
            this.labelLimitSettingsThresholdFlow.Location = new System.Drawing.Point(8, 54);
            this.labelLimitSettingsThresholdFlow.Name = "labelLimitSettingsThresholdFlow";
            this.labelLimitSettingsThresholdFlow.TabIndex = 2;
            this.labelLimitSettingsThresholdFlow.Text = "Поріг потоку, л/год";

            // tbThresholdFlow
            this.tbThresholdFlow.Location = new System.Drawing.Point(190, 50);
            this.tbThresholdFlow.Name = "tbThresholdFlow";
            this.tbThresholdFlow.Size = new System.Drawing.Size(100, 20);
            this.tbThresholdFlow.TabIndex = 3;
            this.tbThresholdFlow.TextChanged += new System.EventHandler(this.tb_float_TextChanged);
            this.tbThresholdFlow.Leave += new System.EventHandler(this.textBox_float_Leave);

            // labelLimitSettingsPulseVolume
            this.labelLimitSettingsPulseVolume.AutoSize = true;
            this.labelLimitSettingsPulseVolume.Location = new System.Drawing.Point(8, 82);
            this.labelLimitSettingsPulseVolume.Name = "labelLimitSettingsPulseVolume";
            this.labelLimitSettingsPulseVolume.TabIndex = 4;
            this.labelLimitSettingsPulseVolume.Text = "Об'єм імпульсу, мл";

            // tbLimitSettingsPulseVolume
            this.tbLimitSettingsPulseVolume.Location = new System.Drawing.Point(190, 78);
            this.tbLimitSettingsPulseVolume.Name = "tbLimitSettingsPulseVolume";
            this.tbLimitSettingsPulseVolume.Size = new System.Drawing.Size(100, 20);
            this.tbLimitSettingsPulseVolume.TabIndex = 5;
            this.tbLimitSettingsPulseVolume.TextChanged += new System.EventHandler(this.tb_float_TextChanged);
            this.tbLimitSettingsPulseVolume.Leave += new System.EventHandler(this.textBox_float_Leave);

            // btLimitSettingsRead
            btLimitSettingsRead.BackColor = System.Drawing.Color.Gainsboro;
            btLimitSettingsRead.Location = new System.Drawing.Point(10, 112);
            btLimitSettingsRead.Name = "btLimitSettingsRead";
            btLimitSettingsRead.Size = new System.Drawing.Size(135, 34);
            btLimitSettingsRead.TabIndex = 6;
            btLimitSettingsRead.Text = "Зчитати";
            btLimitSettingsRead.Click += new System.EventHandler(this.btLimitSettingsRead_Click);

            // btLimitSettingsApply
            this.btLimitSettingsApply.BackColor = System.Drawing.Color.Gainsboro;
            this.btLimitSettingsApply.Location = new System.Drawing.Point(155, 112);
            this.btLimitSettingsApply.Name = "btLimitSettingsApply";
            this.btLimitSettingsApply.Size = new System.Drawing.Size(135, 34);
            this.btLimitSettingsApply.TabIndex = 7;
            this.btLimitSettingsApply.Text = "Застосувати";
            this.btLimitSettingsApply.Click += new System.EventHandler(this.btLimitSettingsApply_Click);

            // gbTimerCalibration
            this.gbTimerCalibration.Controls.Add(this.tbCalibratedMinute);
            this.gbTimerCalibration.Controls.Add(this.bCalibrateInternalTimer);
            this.gbTimerCalibration.Location = new System.Drawing.Point(340, 296);
            this.gbTimerCalibration.Name = "gbTimerCalibration";
            this.gbTimerCalibration.Size = new System.Drawing.Size(300, 70);
            this.gbTimerCalibration.TabIndex = 7;
            this.gbTimerCalibration.Text = "Калібровка часу (хвилина, мс)";

            // tbCalibratedMinute
            this.tbCalibratedMinute.ReadOnly = true;
            this.tbCalibratedMinute.Location = new System.Drawing.Point(10, 30);
            this.tbCalibratedMinute.Name = "tbCalibratedMinute";
            this.tbCalibratedMinute.Size = new System.Drawing.Size(120, 20);
            this.tbCalibratedMinute.TabIndex = 0;

            // bCalibrateInternalTimer
            this.bCalibrateInternalTimer.BackColor = System.Drawing.Color.Gainsboro;
            this.bCalibrateInternalTimer.Location = new System.Drawing.Point(140, 22);
            this.bCalibrateInternalTimer.Name = "bCalibrateInternalTimer";
            this.bCalibrateInternalTimer.Size = new System.Drawing.Size(150, 36);
            this.bCalibrateInternalTimer.TabIndex = 1;
            this.bCalibrateInternalTimer.Text = "Калібрувати час";
            this.bCalibrateInternalTimer.Click += new System.EventHandler(this.bCalibrateInternalTimer_Click);

            // gbGeneralSettings
            this.gbGeneralSettings.Controls.Add(this.gbGeneralSettingsFlowDirection);
            this.gbGeneralSettings.Controls.Add(this.gbGeneralSettingsPressureMode);
            this.gbGeneralSettings.Controls.Add(this.bGeneralSettingsWrite);
            this.gbGeneralSettings.Location = new System.Drawing.Point(340, 372);
            this.gbGeneralSettings.Name = "gbGeneralSettings";
            this.gbGeneralSettings.Size = new System.Drawing.Size(300, 170);
            this.gbGeneralSettings.TabIndex = 8;
            this.gbGeneralSettings.Text = "Загальні налаштування";

            // gbGeneralSettingsFlowDirection
            this.gbGeneralSettingsFlowDirection.Controls.Add(this.rbFlowDirectionForward);
            this.gbGeneralSettingsFlowDirection.Controls.Add(this.rbFlowDirectionReverse);
            this.gbGeneralSettingsFlowDirection.Location = new System.Drawing.Point(10, 20);
            this.gbGeneralSettingsFlowDirection.Name = "gbGeneralSettingsFlowDirection";
            this.gbGeneralSettingsFlowDirection.Size = new System.Drawing.Size(135, 80);
            this.gbGeneralSettingsFlowDirection.TabIndex = 0;
            this.gbGeneralSettingsFlowDirection.Text = "Напрямок потоку";

            // rbFlowDirectionForward
            this.rbFlowDirectionForward.AutoSize = true;
            this.rbFlowDirectionForward.TabStop = true;
            this.rbFlowDirectionForward.Location = new System.Drawing.Point(10, 22);
            this.rbFlowDirectionForward.Name = "rbFlowDirectionForward";
            this.rbFlowDirectionForward.TabIndex = 0;
            this.rbFlowDirectionForward.Text = "Прямий";
            this.rbFlowDirectionForward.Checked = true;

            // rbFlowDirectionReverse
            this.rbFlowDirectionReverse.AutoSize = true;
            this.rbFlowDirectionReverse.Location = new System.Drawing.Point(10, 48);
            this.rbFlowDirectionReverse.Name = "rbFlowDirectionReverse";
            this.rbFlowDirectionReverse.TabIndex = 1;
            this.rbFlowDirectionReverse.Text = "Зворотній";

            // gbGeneralSettingsPressureMode
            this.gbGeneralSettingsPressureMode.Controls.Add(this.rbPressureModeLow);
            this.gbGeneralSettingsPressureMode.Controls.Add(this.rbPressureModeHigh);
            this.gbGeneralSettingsPressureMode.Location = new System.Drawing.Point(155, 20);
            this.gbGeneralSettingsPressureMode.Name = "gbGeneralSettingsPressureMode";
            this.gbGeneralSettingsPressureMode.Size = new System.Drawing.Size(135, 80);
            this.gbGeneralSettingsPressureMode.TabIndex = 1;
            this.gbGeneralSettingsPressureMode.Text = "Режим тиску";

            // rbPressureModeLow
            this.rbPressureModeLow.AutoSize = true;
            this.rbPressureModeLow.TabStop = true;
            this.rbPressureModeLow.Location = new System.Drawing.Point(10, 22);
            this.rbPressureModeLow.Name = "rbPressureModeLow";
            this.rbPressureModeLow.TabIndex = 0;
            this.rbPressureModeLow.Text = "Розрідження";
            this.rbPressureModeLow.Checked = true;
            this.rbPressureModeLow.CheckedChanged += new System.EventHandler(this.rbPressureModeLow_CheckedChanged);

            // rbPressureModeHigh
            this.rbPressureModeHigh.AutoSize = true;
            this.rbPressureModeHigh.Location = new System.Drawing.Point(10, 48);
            this.rbPressureModeHigh.Name = "rbPressureModeHigh";
            this.rbPressureModeHigh.TabIndex = 1;
            this.rbPressureModeHigh.Text = "Тиск";

            // bGeneralSettingsWrite
            this.bGeneralSettingsWrite.BackColor = System.Drawing.Color.Gainsboro;
            this.bGeneralSettingsWrite.Location = new System.Drawing.Point(10, 110);
            this.bGeneralSettingsWrite.Name = "bGeneralSettingsWrite";
            this.bGeneralSettingsWrite.Size = new System.Drawing.Size(280, 40);
            this.bGeneralSettingsWrite.TabIndex = 2;
            this.bGeneralSettingsWrite.Text = "Записати";
            this.bGeneralSettingsWrite.Click += new System.EventHandler(this.bGeneralSettingsWrite_Click);

            // checkLabelCalibratedFlow
            this.checkLabelCalibratedFlow.Location = new System.Drawing.Point(650, 8);
            this.checkLabelCalibratedFlow.Name = "checkLabelCalibratedFlow";
            this.checkLabelCalibratedFlow.Size = new System.Drawing.Size(300, 44);
            this.checkLabelCalibratedFlow.TabIndex = 9;
            this.checkLabelCalibratedFlow.Text = "Калібрований потік";
            this.checkLabelCalibratedFlow.Readonly = true;

            // checkLabelHallStates
            this.checkLabelHallStates.Location = new System.Drawing.Point(650, 58);
            this.checkLabelHallStates.Name = "checkLabelHallStates";
            this.checkLabelHallStates.Size = new System.Drawing.Size(232, 44);
            this.checkLabelHallStates.TabIndex = 10;
            this.checkLabelHallStates.Text = "Датчики Холла";
            this.checkLabelHallStates.Checked = true;
            this.checkLabelHallStates.Readonly = true;

            // bHallBeep
            this.bHallBeep.BackColor = System.Drawing.Color.Gainsboro;
            this.bHallBeep.Location = new System.Drawing.Point(886, 58);
            this.bHallBeep.Name = "bHallBeep";
            this.bHallBeep.Size = new System.Drawing.Size(64, 44);
            this.bHallBeep.TabIndex = 11;
            this.bHallBeep.Text = "Beep\n(off)";
            this.bHallBeep.Click += new System.EventHandler(this.bHallBeep_Click);

            // checkLabelTotal
            this.checkLabelTotal.Location = new System.Drawing.Point(650, 108);
            this.checkLabelTotal.Name = "checkLabelTotal";
            this.checkLabelTotal.Size = new System.Drawing.Size(300, 124);
            this.checkLabelTotal.TabIndex = 12;
            this.checkLabelTotal.Text = "Об'єм за весь час";
            this.checkLabelTotal.Checked = true;

            // checkLabelFromStart
            this.checkLabelFromStart.Location = new System.Drawing.Point(650, 238);
            this.checkLabelFromStart.Name = "checkLabelFromStart";
            this.checkLabelFromStart.Size = new System.Drawing.Size(300, 124);
            this.checkLabelFromStart.TabIndex = 13;
            this.checkLabelFromStart.Text = "Об'єм від запуску";
            this.checkLabelFromStart.Checked = true;

            // checkLabelBlockRfidDrpTest
            this.checkLabelBlockRfidDrpTest.Location = new System.Drawing.Point(650, 368);
            this.checkLabelBlockRfidDrpTest.Name = "checkLabelBlockRfidDrpTest";
            this.checkLabelBlockRfidDrpTest.Size = new System.Drawing.Size(300, 80);
            this.checkLabelBlockRfidDrpTest.TabIndex = 14;
            this.checkLabelBlockRfidDrpTest.Text = "Тест RFID / ДРП";

            // checkLabelDebugImpTimes
            this.checkLabelDebugImpTimes.Location = new System.Drawing.Point(960, 8);
            this.checkLabelDebugImpTimes.Name = "checkLabelDebugImpTimes";
            this.checkLabelDebugImpTimes.Size = new System.Drawing.Size(300, 60);
            this.checkLabelDebugImpTimes.TabIndex = 15;
            this.checkLabelDebugImpTimes.Text = "Час імпульсів F";
            this.checkLabelDebugImpTimes.Checked = true;
            this.checkLabelDebugImpTimes.Readonly = true;

            // checkLabelCam2DebugImpTimes
            this.checkLabelCam2DebugImpTimes.Location = new System.Drawing.Point(960, 74);
            this.checkLabelCam2DebugImpTimes.Name = "checkLabelCam2DebugImpTimes";
            this.checkLabelCam2DebugImpTimes.Size = new System.Drawing.Size(300, 60);
            this.checkLabelCam2DebugImpTimes.TabIndex = 16;
            this.checkLabelCam2DebugImpTimes.Text = "Час імпульсів R";
            this.checkLabelCam2DebugImpTimes.Checked = true;
            this.checkLabelCam2DebugImpTimes.Readonly = true;

            // checkLabelDebugFuelUl
            this.checkLabelDebugFuelUl.Location = new System.Drawing.Point(960, 140);
            this.checkLabelDebugFuelUl.Name = "checkLabelDebugFuelUl";
            this.checkLabelDebugFuelUl.Size = new System.Drawing.Size(300, 92);
            this.checkLabelDebugFuelUl.TabIndex = 17;
            this.checkLabelDebugFuelUl.Text = "Буфер палива";

            // checkLabelDebugFuelUnsaved
            this.checkLabelDebugFuelUnsaved.Location = new System.Drawing.Point(960, 238);
            this.checkLabelDebugFuelUnsaved.Name = "checkLabelDebugFuelUnsaved";
            this.checkLabelDebugFuelUnsaved.Size = new System.Drawing.Size(300, 70);
            this.checkLabelDebugFuelUnsaved.TabIndex = 18;
            this.checkLabelDebugFuelUnsaved.Text = "Об'єм з останнього збереження";

            // checkLabelDebugWorktimeMs
            this.checkLabelDebugWorktimeMs.Location = new System.Drawing.Point(960, 314);
            this.checkLabelDebugWorktimeMs.Name = "checkLabelDebugWorktimeMs";
            this.checkLabelDebugWorktimeMs.Size = new System.Drawing.Size(300, 120);
            this.checkLabelDebugWorktimeMs.TabIndex = 19;
            this.checkLabelDebugWorktimeMs.Text = "Буфер часу роботи";

            // checkLabelDebugRotations
            this.checkLabelDebugRotations.Location = new System.Drawing.Point(960, 440);
            this.checkLabelDebugRotations.Name = "checkLabelDebugRotations";
            this.checkLabelDebugRotations.Size = new System.Drawing.Size(300, 26);
            this.checkLabelDebugRotations.TabIndex = 20;
            this.checkLabelDebugRotations.Text = "Оборотів F";

            // checkLabelCam2DebugRotations
            this.checkLabelCam2DebugRotations.Location = new System.Drawing.Point(960, 472);
            this.checkLabelCam2DebugRotations.Name = "checkLabelCam2DebugRotations";
            this.checkLabelCam2DebugRotations.Size = new System.Drawing.Size(300, 26);
            this.checkLabelCam2DebugRotations.TabIndex = 21;
            this.checkLabelCam2DebugRotations.Text = "Оборотів R";

            // checkLabelDoubleForward
            this.checkLabelDoubleForward.Location = new System.Drawing.Point(960, 504);
            this.checkLabelDoubleForward.Name = "checkLabelDoubleForward";
            this.checkLabelDoubleForward.Size = new System.Drawing.Size(300, 60);
            this.checkLabelDoubleForward.TabIndex = 22;
            this.checkLabelDoubleForward.Text = "Об'єм від запуску (дві камери)";

            // gbCanSettings
            this.gbCanSettings.Controls.Add(this.labelCanSettingsBaudrate);
            this.gbCanSettings.Controls.Add(this.cbCanSettingsBaudrate);
            this.gbCanSettings.Controls.Add(this.labelCanSettingsTimeToSwitch);
            this.gbCanSettings.Controls.Add(this.cbCanSettingsTimeToSwitch);
            this.gbCanSettings.Controls.Add(this.bCanSettingsRead);
            this.gbCanSettings.Controls.Add(this.bCanSettingsWrite);
            this.gbCanSettings.Controls.Add(this.bSwitchToCanMode);
            this.gbCanSettings.Location = new System.Drawing.Point(6, 6);
            this.gbCanSettings.Name = "gbCanSettings";
            this.gbCanSettings.Size = new System.Drawing.Size(420, 200);
            this.gbCanSettings.TabIndex = 0;
            this.gbCanSettings.Text = "Налаштування CAN";

            // labelCanSettingsBaudrate
            this.labelCanSettingsBaudrate.AutoSize = true;
            this.labelCanSettingsBaudrate.Location = new System.Drawing.Point(8, 26);
            this.labelCanSettingsBaudrate.Name = "labelCanSettingsBaudrate";
            this.labelCanSettingsBaudrate.TabIndex = 0;
            this.labelCanSettingsBaudrate.Text = "Швидкість мережі CAN, бод";

            // cbCanSettingsBaudrate
            this.cbCanSettingsBaudrate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbCanSettingsBaudrate.Enabled = false;
            this.cbCanSettingsBaudrate.FormattingEnabled = true;
            this.cbCanSettingsBaudrate.Items.AddRange(new object[] { "250 000" });
            this.cbCanSettingsBaudrate.Location = new System.Drawing.Point(260, 22);
            this.cbCanSettingsBaudrate.Name = "cbCanSettingsBaudrate";
            this.cbCanSettingsBaudrate.Size = new System.Drawing.Size(150, 21);
            this.cbCanSettingsBaudrate.TabIndex = 1;
            this.cbCanSettingsBaudrate.SelectedIndex = 0;

            // labelCanSettingsTimeToSwitch
            this.labelCanSettingsTimeToSwitch.AutoSize = true;
            this.labelCanSettingsTimeToSwitch.Location = new System.Drawing.Point(8, 60);
            this.labelCanSettingsTimeToSwitch.Name = "labelCanSettingsTimeToSwitch";
            this.labelCanSettingsTimeToSwitch.TabIndex = 2;
            this.labelCanSettingsTimeToSwitch.Text = "Час до перемикання на CAN, с";

            // cbCanSettingsTimeToSwitch
            this.cbCanSettingsTimeToSwitch.FormattingEnabled = true;
            this.cbCanSettingsTimeToSwitch.Items.AddRange(new object[] { "10", "15", "20", "30", "60", "120", "300", "600", "Вимкнено" });
            this.cbCanSettingsTimeToSwitch.Location = new System.Drawing.Point(260, 56);
            this.cbCanSettingsTimeToSwitch.Name = "cbCanSettingsTimeToSwitch";
            this.cbCanSettingsTimeToSwitch.Size = new System.Drawing.Size(150, 21);
            this.cbCanSettingsTimeToSwitch.TabIndex = 3;
            this.cbCanSettingsTimeToSwitch.SelectedIndexChanged += new System.EventHandler(this.cbCanSettingsTimeToSwitch_SelectedIndexChanged);

            // bCanSettingsRead
            this.bCanSettingsRead.BackColor = System.Drawing.Color.Gainsboro;
            this.bCanSettingsRead.Location = new System.Drawing.Point(10, 100);
            this.bCanSettingsRead.Name = "bCanSettingsRead";
            this.bCanSettingsRead.Size = new System.Drawing.Size(195, 34);
            this.bCanSettingsRead.TabIndex = 4;
            this.bCanSettingsRead.Text = "Зчитати";
            this.bCanSettingsRead.Click += new System.EventHandler(this.bReadCanParams_Click);

            // bCanSettingsWrite
            this.bCanSettingsWrite.BackColor = System.Drawing.Color.Gainsboro;
            this.bCanSettingsWrite.Location = new System.Drawing.Point(215, 100);
            this.bCanSettingsWrite.Name = "bCanSettingsWrite";
            this.bCanSettingsWrite.Size = new System.Drawing.Size(195, 34);
            this.bCanSettingsWrite.TabIndex = 5;
            this.bCanSettingsWrite.Text = "Записати";
            this.bCanSettingsWrite.Click += new System.EventHandler(this.bCanSettingsWrite_Click);

            // bSwitchToCanMode
            this.bSwitchToCanMode.BackColor = System.Drawing.Color.Gainsboro;
            this.bSwitchToCanMode.Location = new System.Drawing.Point(10, 146);
            this.bSwitchToCanMode.Name = "bSwitchToCanMode";
            this.bSwitchToCanMode.Size = new System.Drawing.Size(400, 40);
            this.bSwitchToCanMode.TabIndex = 6;
            this.bSwitchToCanMode.Text = "Перемкнути пристрій у режим CAN";
            this.bSwitchToCanMode.Click += new System.EventHandler(this.bSwitchToCanMode_Click);

            // gbRsSettings
            this.gbRsSettings.Controls.Add(this.labelRsSettingsBaudrate);
            this.gbRsSettings.Controls.Add(this.cbRsSettingsBaudrate);
            this.gbRsSettings.Controls.Add(this.cbCommunication_simulateDRP);
            this.gbRsSettings.Controls.Add(this.cbCommunication_simulateAltDrp);
            this.gbRsSettings.Controls.Add(this.numSettings_AltDrpAddr);
            this.gbRsSettings.Controls.Add(this.bRsSettingsRead);
            this.gbRsSettings.Controls.Add(this.bRsSettingsWrite);
            this.gbRsSettings.Location = new System.Drawing.Point(440, 6);
            this.gbRsSettings.Name = "gbRsSettings";
            this.gbRsSettings.Size = new System.Drawing.Size(420, 200);
            this.gbRsSettings.TabIndex = 1;
            this.gbRsSettings.Text = "Налаштування RS-485";

            // labelRsSettingsBaudrate
            this.labelRsSettingsBaudrate.AutoSize = true;
            this.labelRsSettingsBaudrate.Location = new System.Drawing.Point(8, 26);
            this.labelRsSettingsBaudrate.Name = "labelRsSettingsBaudrate";
            this.labelRsSettingsBaudrate.TabIndex = 0;
            this.labelRsSettingsBaudrate.Text = "Швидкість мережі RS-485, бод";

            // cbRsSettingsBaudrate
            this.cbRsSettingsBaudrate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbRsSettingsBaudrate.Enabled = false;
            this.cbRsSettingsBaudrate.FormattingEnabled = true;
            this.cbRsSettingsBaudrate.Items.AddRange(new object[] { "19 200" });
            this.cbRsSettingsBaudrate.Location = new System.Drawing.Point(260, 22);
            this.cbRsSettingsBaudrate.Name = "cbRsSettingsBaudrate";
            this.cbRsSettingsBaudrate.Size = new System.Drawing.Size(150, 21);
            this.cbRsSettingsBaudrate.TabIndex = 1;
            this.cbRsSettingsBaudrate.SelectedIndex = 0;

            // cbCommunication_simulateDRP
            this.cbCommunication_simulateDRP.AutoCheck = false;
            this.cbCommunication_simulateDRP.Location = new System.Drawing.Point(10, 56);
            this.cbCommunication_simulateDRP.Name = "cbCommunication_simulateDRP";
            this.cbCommunication_simulateDRP.Size = new System.Drawing.Size(400, 20);
            this.cbCommunication_simulateDRP.TabIndex = 2;
            this.cbCommunication_simulateDRP.Text = "Симуляція ДРП на адресі пристрою";

            // cbCommunication_simulateAltDrp
            this.cbCommunication_simulateAltDrp.Location = new System.Drawing.Point(10, 82);
            this.cbCommunication_simulateAltDrp.Name = "cbCommunication_simulateAltDrp";
            this.cbCommunication_simulateAltDrp.Size = new System.Drawing.Size(240, 20);
            this.cbCommunication_simulateAltDrp.TabIndex = 3;
            this.cbCommunication_simulateAltDrp.Text = "Симуляція ДРП на другій адресі:";
            this.cbCommunication_simulateAltDrp.CheckedChanged += new System.EventHandler(this.cbCommunication_simulateAltDrp_CheckedChanged);

            // numSettings_AltDrpAddr
            this.numSettings_AltDrpAddr.Enabled = false;
            this.numSettings_AltDrpAddr.Maximum = new decimal(new int[] { 15, 0, 0, 0 });
            this.numSettings_AltDrpAddr.Minimum = new decimal(new int[] { 1, 0, 0, 0 });
            this.numSettings_AltDrpAddr.Location = new System.Drawing.Point(260, 81);
            this.numSettings_AltDrpAddr.Name = "numSettings_AltDrpAddr";
            this.numSettings_AltDrpAddr.Size = new System.Drawing.Size(70, 20);
            this.numSettings_AltDrpAddr.TabIndex = 4;
            this.numSettings_AltDrpAddr.Value = new decimal(new int[] { 2, 0, 0, 0 });
            this.numSettings_AltDrpAddr.ValueChanged += new System.EventHandler(this.numSettings_AltDrpAddr_ValueChanged);

            // bRsSettingsRead
            this.bRsSettingsRead.BackColor = System.Drawing.Color.Gainsboro;
            this.bRsSettingsRead.Location = new System.Drawing.Point(10, 146);
            this.bRsSettingsRead.Name = "bRsSettingsRead";
            this.bRsSettingsRead.Size = new System.Drawing.Size(195, 40);
            this.bRsSettingsRead.TabIndex = 5;
            this.bRsSettingsRead.Text = "Зчитати";
            this.bRsSettingsRead.Click += new System.EventHandler(this.bRsSettingsRead_Click);

            // bRsSettingsWrite
            this.bRsSettingsWrite.BackColor = System.Drawing.Color.Gainsboro;
            this.bRsSettingsWrite.Location = new System.Drawing.Point(215, 146);
            this.bRsSettingsWrite.Name = "bRsSettingsWrite";
            this.bRsSettingsWrite.Size = new System.Drawing.Size(195, 40);
            this.bRsSettingsWrite.TabIndex = 6;
            this.bRsSettingsWrite.Text = "Записати";
            this.bRsSettingsWrite.Click += new System.EventHandler(this.bRsSettingsWrite_Click);

            // gbDcamMode
            this.gbDcamMode.Controls.Add(this.cbDcamMode);
            this.gbDcamMode.Controls.Add(this.bGetDcamMode);
            this.gbDcamMode.Controls.Add(this.bApplyDcamMode);
            this.gbDcamMode.Location = new System.Drawing.Point(6, 6);
            this.gbDcamMode.Name = "gbDcamMode";
            this.gbDcamMode.Size = new System.Drawing.Size(300, 110);
            this.gbDcamMode.TabIndex = 0;
            this.gbDcamMode.Text = "Режим роботи двох камер";

            // cbDcamMode
            this.cbDcamMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbDcamMode.FormattingEnabled = true;
            this.cbDcamMode.Items.AddRange(System.Enum.GetNames(typeof(FuelConfigurator.Device.DCAM_MODE)));
            this.cbDcamMode.Location = new System.Drawing.Point(10, 24);
            this.cbDcamMode.Name = "cbDcamMode";
            this.cbDcamMode.Size = new System.Drawing.Size(280, 21);
            this.cbDcamMode.TabIndex = 0;

            // bGetDcamMode
            this.bGetDcamMode.BackColor = System.Drawing.Color.Gainsboro;
            this.bGetDcamMode.Location = new System.Drawing.Point(10, 60);
            this.bGetDcamMode.Name = "bGetDcamMode";
            this.bGetDcamMode.Size = new System.Drawing.Size(135, 36);
            this.bGetDcamMode.TabIndex = 1;
            this.bGetDcamMode.Text = "Зчитати";
            this.bGetDcamMode.Click += new System.EventHandler(this.bGetDcamMode_Click);

            // bApplyDcamMode
            this.bApplyDcamMode.BackColor = System.Drawing.Color.Gainsboro;
            this.bApplyDcamMode.Location = new System.Drawing.Point(155, 60);
            this.bApplyDcamMode.Name = "bApplyDcamMode";
            this.bApplyDcamMode.Size = new System.Drawing.Size(135, 36);
            this.bApplyDcamMode.TabIndex = 2;
            this.bApplyDcamMode.Text = "Застосувати";
            this.bApplyDcamMode.Click += new System.EventHandler(this.bApplyDcamMode_Click);

            // gbDoubleFlowDirection
            this.gbDoubleFlowDirection.Controls.Add(this.gbFlowDirection1);
            this.gbDoubleFlowDirection.Controls.Add(this.gbFlowDirection2);
            this.gbDoubleFlowDirection.Controls.Add(this.btSetDoubleFlags);
            this.gbDoubleFlowDirection.Controls.Add(this.btGetDoubleFlags);
            this.gbDoubleFlowDirection.Location = new System.Drawing.Point(6, 122);
            this.gbDoubleFlowDirection.Name = "gbDoubleFlowDirection";
            this.gbDoubleFlowDirection.Size = new System.Drawing.Size(300, 200);
            this.gbDoubleFlowDirection.TabIndex = 1;
            this.gbDoubleFlowDirection.Text = "Напрямок потоку";

            // gbFlowDirection1
            this.gbFlowDirection1.Controls.Add(this.rbFlowDirection1Forward);
            this.gbFlowDirection1.Controls.Add(this.rbFlowDirection1Reverse);
            this.gbFlowDirection1.Location = new System.Drawing.Point(10, 20);
            this.gbFlowDirection1.Name = "gbFlowDirection1";
            this.gbFlowDirection1.Size = new System.Drawing.Size(135, 80);
            this.gbFlowDirection1.TabIndex = 0;
            this.gbFlowDirection1.Text = "Камера F";

            // rbFlowDirection1Forward
            this.rbFlowDirection1Forward.AutoSize = true;
            this.rbFlowDirection1Forward.TabStop = true;
            this.rbFlowDirection1Forward.Location = new System.Drawing.Point(10, 22);
            this.rbFlowDirection1Forward.Name = "rbFlowDirection1Forward";
            this.rbFlowDirection1Forward.TabIndex = 0;
            this.rbFlowDirection1Forward.Text = "Прямий";
            this.rbFlowDirection1Forward.Checked = true;

            // rbFlowDirection1Reverse
            this.rbFlowDirection1Reverse.AutoSize = true;
            this.rbFlowDirection1Reverse.Location = new System.Drawing.Point(10, 48);
            this.rbFlowDirection1Reverse.Name = "rbFlowDirection1Reverse";
            this.rbFlowDirection1Reverse.TabIndex = 1;
            this.rbFlowDirection1Reverse.Text = "Зворотній";

            // gbFlowDirection2
            this.gbFlowDirection2.Controls.Add(this.rbFlowDirection2Forward);
            this.gbFlowDirection2.Controls.Add(this.rbFlowDirection2Reverse);
            this.gbFlowDirection2.Location = new System.Drawing.Point(155, 20);
            this.gbFlowDirection2.Name = "gbFlowDirection2";
            this.gbFlowDirection2.Size = new System.Drawing.Size(135, 80);
            this.gbFlowDirection2.TabIndex = 1;
            this.gbFlowDirection2.Text = "Камера R";

            // rbFlowDirection2Forward
            this.rbFlowDirection2Forward.AutoSize = true;
            this.rbFlowDirection2Forward.TabStop = true;
            this.rbFlowDirection2Forward.Location = new System.Drawing.Point(10, 22);
            this.rbFlowDirection2Forward.Name = "rbFlowDirection2Forward";
            this.rbFlowDirection2Forward.TabIndex = 0;
            this.rbFlowDirection2Forward.Text = "Прямий";
            this.rbFlowDirection2Forward.Checked = true;

            // rbFlowDirection2Reverse
            this.rbFlowDirection2Reverse.AutoSize = true;
            this.rbFlowDirection2Reverse.Location = new System.Drawing.Point(10, 48);
            this.rbFlowDirection2Reverse.Name = "rbFlowDirection2Reverse";
            this.rbFlowDirection2Reverse.TabIndex = 1;
            this.rbFlowDirection2Reverse.Text = "Зворотній";

            // btSetDoubleFlags
            this.btSetDoubleFlags.BackColor = System.Drawing.Color.Gainsboro;
            this.btSetDoubleFlags.Location = new System.Drawing.Point(10, 108);
            this.btSetDoubleFlags.Name = "btSetDoubleFlags";
            this.btSetDoubleFlags.Size = new System.Drawing.Size(280, 36);
            this.btSetDoubleFlags.TabIndex = 2;
            this.btSetDoubleFlags.Text = "Записати напрямки";
            this.btSetDoubleFlags.Click += new System.EventHandler(this.btSetDoubleFlags_Click);

            // btGetDoubleFlags
            this.btGetDoubleFlags.BackColor = System.Drawing.Color.Gainsboro;
            this.btGetDoubleFlags.Location = new System.Drawing.Point(10, 150);
            this.btGetDoubleFlags.Name = "btGetDoubleFlags";
            this.btGetDoubleFlags.Size = new System.Drawing.Size(280, 36);
            this.btGetDoubleFlags.TabIndex = 3;
            this.btGetDoubleFlags.Text = "Зчитати з лічильника";
            this.btGetDoubleFlags.Click += new System.EventHandler(this.btGetDoubleFlags_Click);

            // gbVolumeCorrection
            this.gbVolumeCorrection.Controls.Add(this.labelVolumeCorrectionTitle);
            this.gbVolumeCorrection.Controls.Add(this.tbDoubleCalibration11);
            this.gbVolumeCorrection.Controls.Add(this.tbDoubleCalibration12);
            this.gbVolumeCorrection.Controls.Add(this.tbDoubleCalibration21);
            this.gbVolumeCorrection.Controls.Add(this.tbDoubleCalibration22);
            this.gbVolumeCorrection.Controls.Add(this.tbDoubleCalibration31);
            this.gbVolumeCorrection.Controls.Add(this.tbDoubleCalibration32);
            this.gbVolumeCorrection.Controls.Add(this.tbDoubleCalibration41);
            this.gbVolumeCorrection.Controls.Add(this.tbDoubleCalibration42);
            this.gbVolumeCorrection.Controls.Add(this.tbDoubleCalibration51);
            this.gbVolumeCorrection.Controls.Add(this.tbDoubleCalibration52);
            this.gbVolumeCorrection.Controls.Add(this.tbDoubleCalibration61);
            this.gbVolumeCorrection.Controls.Add(this.tbDoubleCalibration62);
            this.gbVolumeCorrection.Controls.Add(this.bVolumeCorrectionRead);
            this.gbVolumeCorrection.Controls.Add(this.bVolumeCorrectionWrite);
            this.gbVolumeCorrection.Location = new System.Drawing.Point(320, 6);
            this.gbVolumeCorrection.Name = "gbVolumeCorrection";
            this.gbVolumeCorrection.Size = new System.Drawing.Size(250, 316);
            this.gbVolumeCorrection.TabIndex = 2;
            this.gbVolumeCorrection.Text = "Корекція об'єму";

            // labelVolumeCorrectionTitle
            this.labelVolumeCorrectionTitle.AutoSize = true;
            this.labelVolumeCorrectionTitle.Location = new System.Drawing.Point(8, 22);
            this.labelVolumeCorrectionTitle.Name = "labelVolumeCorrectionTitle";
            this.labelVolumeCorrectionTitle.TabIndex = 0;
            this.labelVolumeCorrectionTitle.Text = "Потік, л/год        Корекція";

            // tbDoubleCalibration11
            this.tbDoubleCalibration11.ReadOnly = true;
            this.tbDoubleCalibration11.Tag = NumberFormatter.nfi_float2;
            this.tbDoubleCalibration11.Location = new System.Drawing.Point(10, 44);
            this.tbDoubleCalibration11.Name = "tbDoubleCalibration11";
            this.tbDoubleCalibration11.Size = new System.Drawing.Size(110, 20);
            this.tbDoubleCalibration11.TabIndex = 1;

            // tbDoubleCalibration12
            this.tbDoubleCalibration12.Tag = NumberFormatter.nfi_float3;
            this.tbDoubleCalibration12.Location = new System.Drawing.Point(130, 44);
            this.tbDoubleCalibration12.Name = "tbDoubleCalibration12";
            this.tbDoubleCalibration12.Size = new System.Drawing.Size(110, 20);
            this.tbDoubleCalibration12.TabIndex = 2;
            this.tbDoubleCalibration12.TextChanged += new System.EventHandler(this.tb_float_TextChanged);
            this.tbDoubleCalibration12.Leave += new System.EventHandler(this.textBox_float_Leave);

            // tbDoubleCalibration21
            this.tbDoubleCalibration21.ReadOnly = true;
            this.tbDoubleCalibration21.Tag = NumberFormatter.nfi_float2;
            this.tbDoubleCalibration21.Location = new System.Drawing.Point(10, 80);
            this.tbDoubleCalibration21.Name = "tbDoubleCalibration21";
            this.tbDoubleCalibration21.Size = new System.Drawing.Size(110, 20);
            this.tbDoubleCalibration21.TabIndex = 3;

            // tbDoubleCalibration22
            this.tbDoubleCalibration22.Tag = NumberFormatter.nfi_float3;
            this.tbDoubleCalibration22.Location = new System.Drawing.Point(130, 80);
            this.tbDoubleCalibration22.Name = "tbDoubleCalibration22";
            this.tbDoubleCalibration22.Size = new System.Drawing.Size(110, 20);
            this.tbDoubleCalibration22.TabIndex = 4;
            this.tbDoubleCalibration22.TextChanged += new System.EventHandler(this.tb_float_TextChanged);
            this.tbDoubleCalibration22.Leave += new System.EventHandler(this.textBox_float_Leave);

            // tbDoubleCalibration31
            this.tbDoubleCalibration31.ReadOnly = true;
            this.tbDoubleCalibration31.Tag = NumberFormatter.nfi_float2;
            this.tbDoubleCalibration31.Location = new System.Drawing.Point(10, 116);
            this.tbDoubleCalibration31.Name = "tbDoubleCalibration31";
            this.tbDoubleCalibration31.Size = new System.Drawing.Size(110, 20);
            this.tbDoubleCalibration31.TabIndex = 5;

            // tbDoubleCalibration32
            this.tbDoubleCalibration32.Tag = NumberFormatter.nfi_float3;
            this.tbDoubleCalibration32.Location = new System.Drawing.Point(130, 116);
            this.tbDoubleCalibration32.Name = "tbDoubleCalibration32";
            this.tbDoubleCalibration32.Size = new System.Drawing.Size(110, 20);
            this.tbDoubleCalibration32.TabIndex = 6;
            this.tbDoubleCalibration32.TextChanged += new System.EventHandler(this.tb_float_TextChanged);
            this.tbDoubleCalibration32.Leave += new System.EventHandler(this.textBox_float_Leave);

            // tbDoubleCalibration41
            this.tbDoubleCalibration41.ReadOnly = true;
            this.tbDoubleCalibration41.Tag = NumberFormatter.nfi_float2;
            this.tbDoubleCalibration41.Location = new System.Drawing.Point(10, 152);
            this.tbDoubleCalibration41.Name = "tbDoubleCalibration41";
            this.tbDoubleCalibration41.Size = new System.Drawing.Size(110, 20);
            this.tbDoubleCalibration41.TabIndex = 7;

            // tbDoubleCalibration42
            this.tbDoubleCalibration42.Tag = NumberFormatter.nfi_float3;
            this.tbDoubleCalibration42.Location = new System.Drawing.Point(130, 152);
            this.tbDoubleCalibration42.Name = "tbDoubleCalibration42";
            this.tbDoubleCalibration42.Size = new System.Drawing.Size(110, 20);
            this.tbDoubleCalibration42.TabIndex = 8;
            this.tbDoubleCalibration42.TextChanged += new System.EventHandler(this.tb_float_TextChanged);
            this.tbDoubleCalibration42.Leave += new System.EventHandler(this.textBox_float_Leave);

            // tbDoubleCalibration51
            this.tbDoubleCalibration51.ReadOnly = true;
            this.tbDoubleCalibration51.Tag = NumberFormatter.nfi_float2;
            this.tbDoubleCalibration51.Location = new System.Drawing.Point(10, 188);
            this.tbDoubleCalibration51.Name = "tbDoubleCalibration51";
            this.tbDoubleCalibration51.Size = new System.Drawing.Size(110, 20);
            this.tbDoubleCalibration51.TabIndex = 9;

            // tbDoubleCalibration52
            this.tbDoubleCalibration52.Tag = NumberFormatter.nfi_float3;
            this.tbDoubleCalibration52.Location = new System.Drawing.Point(130, 188);
            this.tbDoubleCalibration52.Name = "tbDoubleCalibration52";
            this.tbDoubleCalibration52.Size = new System.Drawing.Size(110, 20);
            this.tbDoubleCalibration52.TabIndex = 10;
            this.tbDoubleCalibration52.TextChanged += new System.EventHandler(this.tb_float_TextChanged);
            this.tbDoubleCalibration52.Leave += new System.EventHandler(this.textBox_float_Leave);

            // tbDoubleCalibration61
            this.tbDoubleCalibration61.ReadOnly = true;
            this.tbDoubleCalibration61.Tag = NumberFormatter.nfi_float2;
            this.tbDoubleCalibration61.Location = new System.Drawing.Point(10, 224);
            this.tbDoubleCalibration61.Name = "tbDoubleCalibration61";
            this.tbDoubleCalibration61.Size = new System.Drawing.Size(110, 20);
            this.tbDoubleCalibration61.TabIndex = 11;

            // tbDoubleCalibration62
            this.tbDoubleCalibration62.Tag = NumberFormatter.nfi_float3;
            this.tbDoubleCalibration62.Location = new System.Drawing.Point(130, 224);
            this.tbDoubleCalibration62.Name = "tbDoubleCalibration62";
            this.tbDoubleCalibration62.Size = new System.Drawing.Size(110, 20);
            this.tbDoubleCalibration62.TabIndex = 12;
            this.tbDoubleCalibration62.TextChanged += new System.EventHandler(this.tb_float_TextChanged);
            this.tbDoubleCalibration62.Leave += new System.EventHandler(this.textBox_float_Leave);

            // bVolumeCorrectionRead
            this.bVolumeCorrectionRead.BackColor = System.Drawing.Color.Gainsboro;
            this.bVolumeCorrectionRead.Location = new System.Drawing.Point(10, 264);
            this.bVolumeCorrectionRead.Name = "bVolumeCorrectionRead";
            this.bVolumeCorrectionRead.Size = new System.Drawing.Size(110, 36);
            this.bVolumeCorrectionRead.TabIndex = 13;
            this.bVolumeCorrectionRead.Text = "Зчитати";
            this.bVolumeCorrectionRead.Click += new System.EventHandler(this.bVolumeCorrectionRead_Click);

            // bVolumeCorrectionWrite
            this.bVolumeCorrectionWrite.BackColor = System.Drawing.Color.Gainsboro;
            this.bVolumeCorrectionWrite.Location = new System.Drawing.Point(130, 264);
            this.bVolumeCorrectionWrite.Name = "bVolumeCorrectionWrite";
            this.bVolumeCorrectionWrite.Size = new System.Drawing.Size(110, 36);
            this.bVolumeCorrectionWrite.TabIndex = 14;
            this.bVolumeCorrectionWrite.Text = "Записати";
            this.bVolumeCorrectionWrite.Click += new System.EventHandler(this.bVolumeCorrectionWrite_Click);

            // dtpBase_date
            this.dtpBase_date.Format = System.Windows.Forms.DateTimePickerFormat.Short;
            this.dtpBase_date.Location = new System.Drawing.Point(6, 12);
            this.dtpBase_date.Name = "dtpBase_date";
            this.dtpBase_date.Size = new System.Drawing.Size(200, 20);
            this.dtpBase_date.TabIndex = 0;

            // btBase_DateSearch
            this.btBase_DateSearch.BackColor = System.Drawing.Color.Gainsboro;
            this.btBase_DateSearch.Location = new System.Drawing.Point(212, 6);
            this.btBase_DateSearch.Name = "btBase_DateSearch";
            this.btBase_DateSearch.Size = new System.Drawing.Size(160, 32);
            this.btBase_DateSearch.TabIndex = 1;
            this.btBase_DateSearch.Text = "Пошук за датою";
            this.btBase_DateSearch.Click += new System.EventHandler(this.btBase_DateSearch_Click);

            // tbBase_searchPrompt
            this.tbBase_searchPrompt.Location = new System.Drawing.Point(6, 50);
            this.tbBase_searchPrompt.Name = "tbBase_searchPrompt";
            this.tbBase_searchPrompt.Size = new System.Drawing.Size(200, 20);
            this.tbBase_searchPrompt.TabIndex = 2;
            this.tbBase_searchPrompt.KeyDown += new System.Windows.Forms.KeyEventHandler(this.tbBase_searchPrompt_KeyDown);

            // btBase_TextSearch
            this.btBase_TextSearch.BackColor = System.Drawing.Color.Gainsboro;
            this.btBase_TextSearch.Location = new System.Drawing.Point(212, 44);
            this.btBase_TextSearch.Name = "btBase_TextSearch";
            this.btBase_TextSearch.Size = new System.Drawing.Size(160, 32);
            this.btBase_TextSearch.TabIndex = 3;
            this.btBase_TextSearch.Text = "Пошук тексту";
            this.btBase_TextSearch.Click += new System.EventHandler(this.btBase_TextSearch_Click);

            // cbDatabase_useRegex
            this.cbDatabase_useRegex.AutoSize = true;
            this.cbDatabase_useRegex.Location = new System.Drawing.Point(382, 51);
            this.cbDatabase_useRegex.Name = "cbDatabase_useRegex";
            this.cbDatabase_useRegex.TabIndex = 4;
            this.cbDatabase_useRegex.Text = "Регулярний вираз";
            this.cbDatabase_useRegex.CheckedChanged += new System.EventHandler(this.cbDatabase_useRegex_CheckedChanged);

            // btBase_OpenFile
            this.btBase_OpenFile.BackColor = System.Drawing.Color.Gainsboro;
            this.btBase_OpenFile.Location = new System.Drawing.Point(560, 6);
            this.btBase_OpenFile.Name = "btBase_OpenFile";
            this.btBase_OpenFile.Size = new System.Drawing.Size(180, 32);
            this.btBase_OpenFile.TabIndex = 5;
            this.btBase_OpenFile.Text = "Відкрити файл бази";
            this.btBase_OpenFile.Click += new System.EventHandler(this.btBase_OpenFile_Click);

            // gbDatabaseNotes
            this.gbDatabaseNotes.Controls.Add(this.btDatabase_MakeNote);
            this.gbDatabaseNotes.Controls.Add(this.btDatabase_SearchNote);
            this.gbDatabaseNotes.Location = new System.Drawing.Point(760, 0);
            this.gbDatabaseNotes.Name = "gbDatabaseNotes";
            this.gbDatabaseNotes.Size = new System.Drawing.Size(380, 80);
            this.gbDatabaseNotes.TabIndex = 6;
            this.gbDatabaseNotes.Text = "Записи (примітки)";

            // btDatabase_MakeNote
            this.btDatabase_MakeNote.BackColor = System.Drawing.Color.Gainsboro;
            this.btDatabase_MakeNote.Location = new System.Drawing.Point(10, 24);
            this.btDatabase_MakeNote.Name = "btDatabase_MakeNote";
            this.btDatabase_MakeNote.Size = new System.Drawing.Size(175, 44);
            this.btDatabase_MakeNote.TabIndex = 0;
            this.btDatabase_MakeNote.Text = "Створити / змінити запис";
            this.btDatabase_MakeNote.Click += new System.EventHandler(this.btDatabase_MakeNote_Click);

            // btDatabase_SearchNote
            this.btDatabase_SearchNote.BackColor = System.Drawing.Color.Gainsboro;
            this.btDatabase_SearchNote.Location = new System.Drawing.Point(195, 24);
            this.btDatabase_SearchNote.Name = "btDatabase_SearchNote";
            this.btDatabase_SearchNote.Size = new System.Drawing.Size(175, 44);
            this.btDatabase_SearchNote.TabIndex = 1;
            this.btDatabase_SearchNote.Text = "Знайти запис";
            this.btDatabase_SearchNote.Click += new System.EventHandler(this.btDatabase_SearchNote_Click);

            // tbBase_searchResult
            this.tbBase_searchResult.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.tbBase_searchResult.Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 9F);
            this.tbBase_searchResult.Multiline = true;
            this.tbBase_searchResult.ReadOnly = true;
            this.tbBase_searchResult.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.tbBase_searchResult.WordWrap = false;
            this.tbBase_searchResult.Location = new System.Drawing.Point(6, 88);
            this.tbBase_searchResult.Name = "tbBase_searchResult";
            this.tbBase_searchResult.Size = new System.Drawing.Size(1254, 652);
            this.tbBase_searchResult.TabIndex = 7;

            // label_remoteDb_accountName
            this.label_remoteDb_accountName.Location = new System.Drawing.Point(6, 10);
            this.label_remoteDb_accountName.Name = "label_remoteDb_accountName";
            this.label_remoteDb_accountName.Size = new System.Drawing.Size(400, 40);
            this.label_remoteDb_accountName.TabIndex = 0;
            this.label_remoteDb_accountName.Text = "Користувач:\r\n- не авторизовано -";

            // bRemoteDB_login
            this.bRemoteDB_login.BackColor = System.Drawing.Color.WhiteSmoke;
            this.bRemoteDB_login.Location = new System.Drawing.Point(6, 56);
            this.bRemoteDB_login.Name = "bRemoteDB_login";
            this.bRemoteDB_login.Size = new System.Drawing.Size(220, 36);
            this.bRemoteDB_login.TabIndex = 1;
            this.bRemoteDB_login.Text = "Увійти";
            this.bRemoteDB_login.Click += new System.EventHandler(this.bRemoteDB_login_Click);

            // bRemoteDB_createNew
            this.bRemoteDB_createNew.BackColor = System.Drawing.Color.Gainsboro;
            this.bRemoteDB_createNew.Location = new System.Drawing.Point(6, 102);
            this.bRemoteDB_createNew.Name = "bRemoteDB_createNew";
            this.bRemoteDB_createNew.Size = new System.Drawing.Size(220, 36);
            this.bRemoteDB_createNew.TabIndex = 2;
            this.bRemoteDB_createNew.Text = "Створити лічильник";
            this.bRemoteDB_createNew.Click += new System.EventHandler(this.bRemoteDB_createNew_Click);

            // bRemoteDB_search
            this.bRemoteDB_search.BackColor = System.Drawing.Color.Gainsboro;
            this.bRemoteDB_search.Location = new System.Drawing.Point(6, 144);
            this.bRemoteDB_search.Name = "bRemoteDB_search";
            this.bRemoteDB_search.Size = new System.Drawing.Size(220, 36);
            this.bRemoteDB_search.TabIndex = 3;
            this.bRemoteDB_search.Text = "Пошук лічильника";
            this.bRemoteDB_search.Click += new System.EventHandler(this.bRemoteDB_search_Click);

            // bRemoteDB_uploadLocal
            this.bRemoteDB_uploadLocal.BackColor = System.Drawing.Color.Gainsboro;
            this.bRemoteDB_uploadLocal.Location = new System.Drawing.Point(6, 186);
            this.bRemoteDB_uploadLocal.Name = "bRemoteDB_uploadLocal";
            this.bRemoteDB_uploadLocal.Size = new System.Drawing.Size(220, 36);
            this.bRemoteDB_uploadLocal.TabIndex = 4;
            this.bRemoteDB_uploadLocal.Text = "Вивантажити локальні дані";
            this.bRemoteDB_uploadLocal.Click += new System.EventHandler(this.bRemoteDB_uploadLocal_Click);

            // contextMenuStrip (filled on demand: chart save menu, About menu, gauge panel menu)
            this.contextMenuStrip.Name = "contextMenuStrip";

            // timerAutoUpdate (polls the devices; the tick handler adapts the interval to the bus load)
            this.timerAutoUpdate.Interval = 1000;
            this.timerAutoUpdate.Tick += new System.EventHandler(this.timerAutoUpdate_TickAsync);

            // timerFlowTypeReturn (counts down the seconds of the calibrated flow mode)
            this.timerFlowTypeReturn.Interval = 1000;
            this.timerFlowTypeReturn.Tick += new System.EventHandler(this.timerFlowTypeReturn_Tick);

            // _toolTip
            this._toolTip.Popup += new System.Windows.Forms.PopupEventHandler(this._toolTip_Popup);
            this._toolTip.SetToolTip(this.btScan485, "Shift - сканувати адреси 1..255");
            this._toolTip.SetToolTip(this.btTestPulse, "Shift - безперервні імпульси");
            this._toolTip.SetToolTip(this.btDevicesClearFromStart, "Shift або права кнопка миші - для всіх показаних на графіку");
            this._toolTip.SetToolTip(this.bShowLog, "Shift - консоль");
            this._toolTip.SetToolTip(this.btChartPanelToggle, "Alt - перемкнути графік / панель");
            this._toolTip.SetToolTip(this.labelAvailableDevices, "Пристрої: F1..F12 - вибір");

            // MainForm
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(1280, 800);
            this.Controls.Add(this.tabControl1);
            this.KeyPreview = true;
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Deactivate += new System.EventHandler(this.MainForm_Deactivate);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MainForm_FormClosing);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.MainForm_KeyDown);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.MainForm_KeyUp);
            ((System.ComponentModel.ISupportInitialize)(this.dgvMeters)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numSettings_AltDrpAddr)).EndInit();
            this.tabControl1.ResumeLayout(false);
            this.tabPageConnection.ResumeLayout(false);
            this.tabPageConnection.PerformLayout();
            this.tabPageSettings.ResumeLayout(false);
            this.tabPageSettings.PerformLayout();
            this.tabPageCanRs.ResumeLayout(false);
            this.tabPageCanRs.PerformLayout();
            this.tabPageDoubleCAN.ResumeLayout(false);
            this.tabPageDoubleCAN.PerformLayout();
            this.tabPageLocalDB.ResumeLayout(false);
            this.tabPageLocalDB.PerformLayout();
            this.tabPageRemoteDB.ResumeLayout(false);
            this.tabPageRemoteDB.PerformLayout();
            this.panelCOMButtons.ResumeLayout(false);
            this.panelCOMButtons.PerformLayout();
            this.panelChartButtons.ResumeLayout(false);
            this.panelChartButtons.PerformLayout();
            this.gbCalibrationTable.ResumeLayout(false);
            this.gbCalibrationTable.PerformLayout();
            this.gbSerial.ResumeLayout(false);
            this.gbSerial.PerformLayout();
            this.gbLimitSettings.ResumeLayout(false);
            this.gbLimitSettings.PerformLayout();
            this.gbTimerCalibration.ResumeLayout(false);
            this.gbTimerCalibration.PerformLayout();
            this.gbGeneralSettings.ResumeLayout(false);
            this.gbGeneralSettings.PerformLayout();
            this.gbGeneralSettingsFlowDirection.ResumeLayout(false);
            this.gbGeneralSettingsFlowDirection.PerformLayout();
            this.gbGeneralSettingsPressureMode.ResumeLayout(false);
            this.gbGeneralSettingsPressureMode.PerformLayout();
            this.gbCanSettings.ResumeLayout(false);
            this.gbCanSettings.PerformLayout();
            this.gbRsSettings.ResumeLayout(false);
            this.gbRsSettings.PerformLayout();
            this.gbDcamMode.ResumeLayout(false);
            this.gbDcamMode.PerformLayout();
            this.gbDoubleFlowDirection.ResumeLayout(false);
            this.gbDoubleFlowDirection.PerformLayout();
            this.gbFlowDirection1.ResumeLayout(false);
            this.gbFlowDirection1.PerformLayout();
            this.gbFlowDirection2.ResumeLayout(false);
            this.gbFlowDirection2.PerformLayout();
            this.gbVolumeCorrection.ResumeLayout(false);
            this.gbVolumeCorrection.PerformLayout();
            this.gbDatabaseNotes.ResumeLayout(false);
            this.gbDatabaseNotes.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
