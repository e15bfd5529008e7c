/*
 * Part of the main window that moves device data between F2Device objects and the form. It fills
 * the six-row calibration table, the limit settings and the serial number from a device, and reads
 * calibration rows back into the device's flowmap. It also plots each device's flow rate on
 * chartFlow and exports that chart as a JPEG or as tab-separated CSV. A missed serial reply flags
 * the target address and free neighbouring addresses, and the window title is rebuilt from the
 * access level and the selected device. Chart series are keyed by device serial number, with "_F"
 * or "_R" appended for the separate cam flows.
 */
using Fenvato.PopUpWindows;
using Fenvato.SerialPortHandler;
using FuelConfigurator.Controls;
using FuelConfigurator.Database;
using FuelConfigurator.Device;
using FuelConfigurator.DirectFlowTest;
using FuelConfigurator.LocalDB;
using FuelConfigurator.Logging;
using FuelConfigurator.Login;
using FuelConfigurator.RemoteDB;
using System;
using System.Collections.Frozen;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;

namespace FuelConfigurator
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Used here only as per-device padding on the chart's right edge: each device in
        /// f2DevicesManager adds 42 ms, so 5 devices add 0.21 s to the X maximum.
        /// </summary>
        private const int Serial_DataSendPeriod_ms = 42;
        private const string STATIC_NAME_PART = "M2M Fuel Configurator";
        private readonly LocalFileDbManager databaseManager;
        private readonly LocalLoginManager loginManager;
        private readonly LocalSettings localSettings;
        private readonly RemoteDBHandler remoteDBHandler;
        private readonly SerialPortHandler serialPortHandler;
        private readonly F2CommunicationHandler f2CommunicationsHandler;
        private const int REMOTE_DB_DATA_STORAGE_ID = 0;
        private bool sendTestPulseForSelected;
        private int randomAddress;
        private FormChart chartForm;
        private double chartRemindVolume;
        private bool dgvMeters_EditableColumnsAchieved;
        private bool _alt_pressed;
        private bool rbFlowPressureHigh_HasAddress157BugApplied_show;
        private int timerFlowTypeReturnSeconds;
        private bool hall_need_beep;
        private bool ChartPanelVisible;
        private IContainer components;
        private ToolTip _toolTip;
        private TabPage tabPageSettings;
        private GroupBox gbCalibrationTable;
        private Label labelCalibrationTableTitle;
        private TextBox tbFlowCalibration11;
        private TextBox tbFlowCalibration52;
        private TextBox tbFlowCalibration12;
        private TextBox tbFlowCalibration51;
        private TextBox tbFlowCalibration21;
        private TextBox tbFlowCalibration42;
        private TextBox tbFlowCalibration22;
        private TextBox tbFlowCalibration41;
        private TextBox tbFlowCalibration31;
        private TextBox tbFlowCalibration32;
        private Button btCalibrationTableWrite;
        private Button btCalibrationTableRead;
        private TabPage tabPageConnection;
        private Button btScan485;
        private Label labelAvailableDevices;
        private TextBox tbSerialNumber;
        private Button btWriteToPersistentMemory;
        private Button btWorkResourceClear;
        private RadioButton rbFlowDirectionReverse;
        private RadioButton rbFlowDirectionForward;
        private TextBox tbThresholdFlow;
        private Label labelLimitSettingsThresholdFlow;
        private Label labelLimitSettingsInactiveTime;
        private TextBox tbLimitSettingsInactiveTime;
        private GroupBox gbLimitSettings;
        private Button btLimitSettingsApply;
        private TextBox tbFlowCalibration62;
        private TextBox tbFlowCalibration61;
        private Button btRebootDevice;
        private Button btTestPulse;
        private GroupBox gbGeneralSettings;
        private Button bGeneralSettingsWrite;
        internal TabControl tabControl1;
        private Button btCalibrationTablePaste;
        private Button btCalibrationTableCopy;
        private Button btAuthorise;
        private Button btAbout;
        private DataGridViewDoubleBuffered dgvMeters;
        private Button bCalibrateInternalTimer;
        private TabPage tabPageLocalDB;
        private DateTimePicker dtpBase_date;
        internal Button btBase_DateSearch;
        internal Button btBase_TextSearch;
        private TextBox tbBase_searchPrompt;
        internal TextBox tbBase_searchResult;
        private TextBox tbLimitSettingsPulseVolume;
        private Label labelLimitSettingsPulseVolume;
        private CheckBox cbDatabase_useRegex;
        private Timer timerAutoUpdate;
        private TextBox tbFlowCalibration63;
        private TextBox tbFlowCalibration53;
        private TextBox tbFlowCalibration43;
        private TextBox tbFlowCalibration33;
        private TextBox tbFlowCalibration23;
        private TextBox tbFlowCalibration13;
        private GroupBox gbSerial;
        private GroupBox gbGeneralSettingsPressureMode;
        private RadioButton rbPressureModeHigh;
        private RadioButton rbPressureModeLow;
        private GroupBox gbGeneralSettingsFlowDirection;
        private Label labelSerialTitle;
        private GroupBox gbTimerCalibration;
        private Button bSerialNumberWrite;
        private TextBox tbCalibratedMinute;
        private Button btCalibrationTableShowTime;
        internal Button btBase_OpenFile;
        private TabPage tabPageCanRs;
        private GroupBox gbCanSettings;
        private ComboBox cbCanSettingsBaudrate;
        private Button bCanSettingsWrite;
        private Label labelCanSettingsBaudrate;
        private Label labelCanSettingsTimeToSwitch;
        private ComboBox cbCanSettingsTimeToSwitch;
        private Button bSwitchToCanMode;
        private Button bSwitchToHallTestMode;
        private Panel panelChartButtons;
        private CheckBox cbTargetVolumeRemind;
        private TextBox tbTargetVolume;
        private Label lChart_coordinate;
        internal Button btDevicesClearFromStart;
        private Button btChartClear;
        private ChartDoubleBuffered chartFlow;
        private Panel panelCOMButtons;
        private Label labelComAvailable;
        internal Button btComConnect;
        internal Button btComRefresh;
        private ComboBox cmbComList;
        private Led panelRX;
        private Led panelTX;
        internal Button btDatabase_MakeNote;
        internal Button btDatabase_SearchNote;
        private Button btChangeAddress;
        private CheckBox cbAssumedFlowrate;
        private GroupBox gbDatabaseNotes;
        private Timer timerFlowTypeReturn;
        private CheckBox checkAutoUpdate;
        private Button bShowLog;
        private CheckLabelBlock checkLabelHallStates;
        private CheckLabelBlock checkLabelDebugWorktimeMs;
        private CheckLabelBlock checkLabelCalibratedFlow;
        private CheckLabelBlock checkLabelDebugFuelUnsaved;
        private CheckLabelBlock checkLabelDebugFuelUl;
        private CheckLabelBlock checkLabelDebugImpTimes;
        private CheckLabelBlock checkLabelFromStart;
        private CheckLabelBlock checkLabelTotal;
        private CheckLabelBlock checkLabelDebugRotations;
        private Button bHallBeep;
        internal Button bCorrectCoefficient;
        private Button bAnalyseLog;
        private CheckLabelBlock checkLabelCam2DebugRotations;
        private CheckLabelBlock checkLabelCam2DebugImpTimes;
        private TabPage tabPageDoubleCAN;
        private GroupBox gbDcamMode;
        private Button bGetDcamMode;
        private ComboBox cbDcamMode;
        private Button bApplyDcamMode;
        private GroupBox gbDoubleFlowDirection;
        private GroupBox gbFlowDirection2;
        private RadioButton rbFlowDirection2Forward;
        private RadioButton rbFlowDirection2Reverse;
        private GroupBox gbFlowDirection1;
        private RadioButton rbFlowDirection1Forward;
        private RadioButton rbFlowDirection1Reverse;
        private Button btSetDoubleFlags;
        private Button bCanSettingsRead;
        private Button btGetDoubleFlags;
        private CheckLabelBlock checkLabelDoubleForward;
        internal Button bFlowCorrection;
        private Button btChartSave;
        private TabPage tabPageRemoteDB;
        private Label label_remoteDb_accountName;
        internal Button bRemoteDB_login;
        private GroupBox gbVolumeCorrection;
        private TextBox tbDoubleCalibration62;
        private TextBox tbDoubleCalibration61;
        private Button bVolumeCorrectionWrite;
        private Button bVolumeCorrectionRead;
        private Label labelVolumeCorrectionTitle;
        private TextBox tbDoubleCalibration11;
        private TextBox tbDoubleCalibration52;
        private TextBox tbDoubleCalibration12;
        private TextBox tbDoubleCalibration51;
        private TextBox tbDoubleCalibration21;
        private TextBox tbDoubleCalibration42;
        private TextBox tbDoubleCalibration22;
        private TextBox tbDoubleCalibration41;
        private TextBox tbDoubleCalibration31;
        private TextBox tbDoubleCalibration32;
        internal Button bRemoteDB_createNew;
        internal Button bRemoteDB_search;
        internal Button button11;
        internal Button button10;
        private Label label2;
        internal Button bRemoteDB_uploadLocal;
        private TextBox textBox1;
        private GroupBox gbRsSettings;
        private NumericUpDown numSettings_AltDrpAddr;
        private CheckBox cbCommunication_simulateAltDrp;
        private CheckBox cbCommunication_simulateDRP;
        private CheckBox cbCommunication_simulateRFID;
        private Button bRsSettingsWrite;
        private Button bRsSettingsRead;
        private ComboBox cbRsSettingsBaudrate;
        private Label labelRsSettingsBaudrate;
        private Label labelUniqueID;
        private Button btChartPanelToggle;
        private DialGauge chartPanel1;
        private DialGauge chartPanel8;
        private DialGauge chartPanel7;
        private DialGauge chartPanel6;
        private DialGauge chartPanel5;
        private DialGauge chartPanel4;
        private DialGauge chartPanel3;
        private DialGauge chartPanel2;
        private CheckLabelBlock checkLabelBlockRfidDrpTest;
        /// <summary>
        /// Maps a byte key to an action run on a device; a FrozenDictionary cannot change after it
        /// is built, so the whole table must be assembled in one step.
        /// </summary>
        private FrozenDictionary<byte, Action<F2Device>> commandHandlers;

        /// <summary>
        /// The table is filled in three parts, rows 1-2, 3-4 and 5-6, so the form shows a complete
        /// table only after all three parts have run.
        /// </summary>
        private void writeCalibrationPart1ToForm(F2Device device)
        {
            writeCalibrationToForm(tbFlowCalibration11, tbFlowCalibration12, tbFlowCalibration13, device, 1);
            writeCalibrationToForm(tbFlowCalibration21, tbFlowCalibration22, tbFlowCalibration23, device, 2);
        }

        private void writeCalibrationPart2ToForm(F2Device device)
        {
            writeCalibrationToForm(tbFlowCalibration31, tbFlowCalibration32, tbFlowCalibration33, device, 3);
            writeCalibrationToForm(tbFlowCalibration41, tbFlowCalibration42, tbFlowCalibration43, device, 4);
        }

        /// <summary>
        /// Besides rows 5 and 6, this last part sets the mode controls and resets the write button,
        /// so it is the step that finishes loading the table.
        /// </summary>
        private void writeCalibrationPart3ToForm(F2Device device)
        {
            writeCalibrationToForm(tbFlowCalibration51, tbFlowCalibration52, tbFlowCalibration53, device, 5);
            writeCalibrationToForm(tbFlowCalibration61, tbFlowCalibration62, tbFlowCalibration63, device, 6);

            // Double-cam devices are handed to UpdateDoublePage, and the single-cam pressure mode
            // and direction buttons are left as they were.
            if (device.IsDoubleCamDevice)
            {
                UpdateDoublePage(device);
            }
            else
            {
                // Only FlowmapUsed == 1 selects high pressure mode; any other value, including 0,
                // shows low.
                if (device.FlowmapUsed == 1)
                {
                    rbPressureModeHigh.Checked = true;
                }
                else
                {
                    rbPressureModeLow.Checked = true;
                }

                // Only cam1_direction == 1 shows forward; every other value shows reverse.
                if (device.cam1_direction == 1)
                {
                    rbFlowDirectionForward.Checked = true;
                }
                else
                {
                    rbFlowDirectionReverse.Checked = true;
                }
            }
            // The write button goes back to the neutral Gainsboro colour once the last rows from
            // the device are on the form.
            btCalibrationTableWrite.BackColor = Color.Gainsboro;
        }

        /// <summary>
        /// Copies the device's timing and limit values into their text boxes through
        /// NumberFormatter; flow threshold and pulse volume are divided by 1000f, so a stored 2500
        /// is shown as 2.5.
        /// </summary>
        private void writeLimitSettingsToForm(F2Device device)
        {
            NumberFormatter.SetFormat(tbCalibratedMinute, device.minute_ms);
            // The test compares formatted text, not the number, so it matches only if
            // NumberFormatter renders 60000 with a space as digit separator; that value turns the
            // timer calibration button green, and anything else turns it gray.
            if (tbCalibratedMinute.Text == "60 000")
            {
                bCalibrateInternalTimer.BackColor = BUTTON_GREEN_HIGHLIGHT_COLOR;
            }
            else
            {
                bCalibrateInternalTimer.BackColor = Color.Gainsboro;
            }
            NumberFormatter.SetFormat(tbLimitSettingsInactiveTime, device.max_time_inactive_ms);
            NumberFormatter.SetFormat(tbThresholdFlow, device.thresholdFlow / 1000f);
            NumberFormatter.SetFormat(tbLimitSettingsPulseVolume, device.pulseVolume_ul / 1000f);
        }

        private void writeSerialToForm(F2Device device)
        {
            tbSerialNumber.Text = device.SerialNumber;
        }

        /// <summary>
        /// Inverse of writeCalibrationToForm for one table row: each box is normalized, parsed and
        /// stored at once. float.Parse and uint.Parse throw on text that does not parse, and
        /// uint.Parse also throws OverflowException on negative or too large values. A failure on a
        /// coefficient leaves the row's flow, or flow and low coefficient, already written to the
        /// flowmap.
        /// </summary>
        public static void readCalibrationFromForm(TextBox tbFlow, TextBox tbLow, TextBox tbHigh, F2Device device, int row)
        {
            float flow = float.Parse(NumberFormatter.NormalizeNumberText(tbFlow.Text));
            device.flowmap.SetFlowInRow(row, flow);
            uint lowCoeff = uint.Parse(NumberFormatter.NormalizeNumberText(tbLow.Text));
            device.flowmap.SetCoeffInRow(row, false, lowCoeff);
            uint highCoeff = uint.Parse(NumberFormatter.NormalizeNumberText(tbHigh.Text));
            device.flowmap.SetCoeffInRow(row, true, highCoeff);
        }

        /// <summary>
        /// Reads flow and both coefficients of one row from the device's flowmap and formats them
        /// into the three boxes; the coefficients are taken as float before formatting.
        /// </summary>
        public static void writeCalibrationToForm(TextBox tbFlow, TextBox tbLow, TextBox tbHigh, F2Device device, int row)
        {
            float flow = device.flowmap.GetFlowInRow(row);
            NumberFormatter.SetFormat(tbFlow, flow);
            float lowCoeff = device.flowmap.GetCoeffInRow(row, false);
            NumberFormatter.SetFormat(tbLow, lowCoeff);
            float highCoeff = device.flowmap.GetCoeffInRow(row, true);
            NumberFormatter.SetFormat(tbHigh, highCoeff);
        }

        /// <summary>
        /// Caps the series at 2501 points by dropping the oldest ones. For example, 2503 points
        /// lose the first two, and lastIndex stops at 2500. Trimming happens for every call; the X
        /// axis is rescaled only when firstSeria is true.
        /// </summary>
        private void chart_rescale(DataPointCollection points, bool firstSeria)
        {
            int lastIndex = points.Count - 1;
            for (; lastIndex > 2500; lastIndex--)
            {
                points.RemoveAt(0);
            }

            if (!firstSeria)
            {
                return;
            }

            // Restarting here is what AddFlowOnChart measures to decide whether the next call
            // rescales again.
            chart_rescale_stopwatch.Restart();

            // Right edge is the newest X plus 0.8 s plus device padding. For example, a last point
            // at 20.0 s with 3 devices gives 20 + 0.8 + 0.126 = 20.926, which falls below 30 and
            // gets an interval of 2.
            double maxX = points[lastIndex].XValue + 0.8 + f2DevicesManager.Count * Serial_DataSendPeriod_ms / 1000d;
            int interval;
            if (maxX < 16d)
            {
                interval = 1;
            }
            else if (maxX < 30d)
            {
                interval = 2;
            }
            else
            {
                // For long spans the interval starts at 5 and doubles each time halving the span
                // still leaves more than 45. For example, maxX 200 halves to 100 (interval 10),
                // then 50 (interval 20), then 25, which ends the loop with an interval of 20. maxX
                // 60 halves to 30 at once and keeps 5.
                double span = maxX;
                interval = 5;
                while ((span = span / 2d) > 45d)
                {
                    interval *= 2;
                }
            }

            // Left edge is the earliest first point over all non-empty series minus 0.1 s, clamped
            // at 0, so trimmed series move the window forward.
            double minX = chartFlow.Series.Where(x => x.Points.Count > 0).Select(x => x.Points[0].XValue).Min() - 0.1;
            minX = Fenvato.MathUtils.MathUtils.Max(minX, 0d);

            Axis axisX = chartFlow.ChartAreas[0].AxisX;
            axisX.Minimum = minX;
            axisX.Maximum = maxX;
            axisX.Interval = interval;
            axisX.IntervalOffset = -minX;
        }

        /// <summary>
        /// Appends the current flow value of one device and type to its series, creating the series
        /// on first use. Devices without a serial number are skipped, since the series name is
        /// built from it.
        /// </summary>
        private void AddFlowOnChart(F2Device device, FlowChartType flowType)
        {
            if (string.IsNullOrEmpty(device.SerialNumber))
            {
                return;
            }

            string seriesName = device.SerialNumber;
            double flowrate = 0d;
            // "_F" is added only for double-cam devices, while "_R" is always added. For a
            // single-cam device, forward and total therefore write into the same series, named by
            // the bare serial number.
            switch (flowType)
            {
                case FlowChartType.AssumedForward:
                    if (device.IsDoubleCamDevice)
                    {
                        seriesName += "_F";
                    }
                    flowrate = device.cam1_MappedAssumedFlowrate;
                    break;
                case FlowChartType.AssumedBackward:
                    seriesName += "_R";
                    flowrate = device.cam2_MappedAssumedFlowrate;
                    break;
                case FlowChartType.AssumedTotal:
                    flowrate = device.MappedAssumedFlowrate;
                    break;
                case FlowChartType.CalibratedForward:
                    if (device.IsDoubleCamDevice)
                    {
                        seriesName += "_F";
                    }
                    flowrate = device.cam1_calibratedFlowrate;
                    break;
                case FlowChartType.CalibratedBackward:
                    seriesName += "_R";
                    flowrate = device.cam2_calibratedFlowrate;
                    break;
                case FlowChartType.CalibratedTotal:
                    flowrate = device.Flowrate;
                    break;
            }

            Series series = chartFlow.Series.FindByName(seriesName);
            if (series == null)
            {
                // A new series starts as diamond markers because one point cannot draw a line;
                // AddXY switches it to FastLine when the second point arrives. Enabled follows
                // IsShownInChart only at creation.
                series = new Series
                {
                    Name = seriesName,
                    ChartType = SeriesChartType.Point,
                    BorderWidth = 2,
                    MarkerSize = 7,
                    MarkerStyle = MarkerStyle.Diamond,
                    Enabled = device.IsShownInChart
                };
                chartFlow.Series.Add(series);
            }

            // X is seconds since chartTimePassedStopwatch. The axis is rescaled only when more
            // than timerAutoUpdate.Interval minus 100 ms have passed since the last rescale; for a
            // 1000 ms interval, that is 900 ms.
            AddXY(series, chartTimePassedStopwatch.ElapsedMilliseconds / 1000d, flowrate);
            chart_rescale(series.Points, chart_rescale_stopwatch.ElapsedMilliseconds > timerAutoUpdate.Interval - 100);
        }

        /// <summary>
        /// Keeps series short by merging runs of nearly collinear points. The first two points are
        /// always added. After that, a new point either moves the last point or is appended.
        /// </summary>
        private void AddXY(Series series, double time, double flowrate)
        {
            int count = series.Points.Count;
            if (count == 0)
            {
                series.Points.AddXY(time, flowrate);
                return;
            }

            DataPoint last = series.Points[count - 1];
            double lastY = last.YValues[0];
            if (count == 1)
            {
                series.Points.AddXY(time, flowrate);
                series.ChartType = SeriesChartType.FastLine;
                series.MarkerStyle = MarkerStyle.None;
                return;
            }

            DataPoint previous = series.Points[count - 2];
            double previousY = previous.YValues[0];
            // The expected value of the last point on the line from the previous point to the new
            // one. For example, with previous (0, 100), new (2, 102) and last at x 1 with 101.1:
            // the expected value is 101, and the difference of 0.1 is within 0.15% (0.1515), so
            // the last point is moved. When the expected value is 0, only an exact match merges.
            double expectedY = Fenvato.MathUtils.MathUtils.Map(last.XValue, previous.XValue, time, previousY, flowrate);

            // The last point lies on the line between its neighbours: move it instead of adding a new one
            if (Fenvato.MathUtils.MathUtils.Abs(lastY - expectedY) <= 0.0015 * Fenvato.MathUtils.MathUtils.Abs(expectedY))
            {
                last.SetValueXY(time, flowrate);
                // This path changes an existing point instead of adding one, so the axes are
                // recalculated here.
                chartFlow.ChartAreas[0].RecalculateAxesScale();
                return;
            }

            series.Points.AddXY(time, flowrate);
        }

        /// <summary>
        /// Shows the value under the mouse in lChart_coordinate. Any exception from the pixel
        /// conversion, a NaN, or a position outside the axis limits leaves the label unchanged.
        /// </summary>
        private void ShowChartClickInfo(MouseEventArgs me)
        {
            Axis axisX = chartFlow.ChartAreas[0].AxisX;
            double x;
            try
            {
                x = axisX.PixelPositionToValue(me.X);
            }
            catch
            {
                return;
            }
            if (double.IsNaN(x) || x < axisX.Minimum || x > axisX.Maximum)
            {
                return;
            }

            Axis axisY = chartFlow.ChartAreas[0].AxisY;
            double y = axisY.PixelPositionToValue(me.Y);
            if (double.IsNaN(y) || y < axisY.Minimum || y > axisY.Maximum)
            {
                return;
            }

            // Precision shrinks as the value grows: 1.5 shows as "1.50", 45.67 as "45.7" and 150.4
            // as "150"; X is always shown as whole seconds.
            string format = y >= 100d ? "F0" : "F1";
            if (y < 3d)
            {
                format = "F2";
            }
            lChart_coordinate.Text = string.Format("{0:F0} с\n{1} л/год", x, y.ToString(format));
        }

        /// <summary>
        /// Saves the chart as a JPEG through a save dialog. Cancelling does nothing, and a failed
        /// save is logged and shown as an error box.
        /// </summary>
        private void chart_saveAsImage()
        {
            Logger.Log("== [chart_saveAsImage]");
            if (!IsChartContainsData())
            {
                return;
            }

            string initialFileName = string.Format("F2_ChartImage_d{0:g}", DateTime.Now);
            // The date text can contain characters not allowed in file names, such as ':' and '/'
            // on Windows; each one is replaced by '.'.
            foreach (char c in Path.GetInvalidFileNameChars().Where(x => initialFileName.Contains(x)))
            {
                initialFileName = initialFileName.Replace(c, '.');
            }

            using var dialog = new SaveFileDialog { FileName = initialFileName, Filter = "Image|*.jpg" };
            if (DialogResult.OK == dialog.ShowDialog(this))
            {
                try
                {
                    chartFlow.SaveImage(dialog.FileName, ChartImageFormat.Jpeg);
                    Logger.Log("File " + dialog.FileName + " saved");
                }
                catch (Exception ex)
                {
                    Logger.LogException(ex, "saving chart as image");
                    MessageBoxPresets.ShowError(ex.Message, MessageBoxButtons.OK);
                }
            }
        }

        /// <summary>
        /// Exports all series as CSV with a time column. The times come from the points of the last
        /// series. Every series, including that one, is sampled at those times through InterpolateY
        /// and shifted down by the Y axis minimum.
        /// </summary>
        private void chart_saveAsCSV()
        {
            Logger.Log("== [chart_saveAsCSV]");
            if (!IsChartContainsData())
            {
                return;
            }

            string initialFileName = string.Format("F2_ChartData_d{0:g}", DateTime.Now);
            foreach (char c in Path.GetInvalidFileNameChars().Where(x => initialFileName.Contains(x)))
            {
                initialFileName = initialFileName.Replace(c, '.');
            }

            using var dialog = new SaveFileDialog { FileName = initialFileName, Filter = "Comma-separated values|*.csv" };
            if (DialogResult.OK != dialog.ShowDialog(this))
            {
                return;
            }

            int seriesCount = chartFlow.Series.Count;
            IEnumerable<double> times = chartFlow.Series[seriesCount - 1].Points.Select(x => x.XValue);
            var lines = new List<string>();
            // Header row is "Time" followed by ",\tS" and the legend text for each series, in
            // series order.
            var line = new StringBuilder("Time");
            foreach (Series series in chartFlow.Series)
            {
                line.Append(",\tS" + series.LegendText);
            }
            lines.Add(line.ToString());
            line.Clear();

            double minY = chartFlow.ChartAreas[0].AxisY.Minimum;
            foreach (double time in times)
            {
                // Times are written with the invariant culture, so the decimal separator is always
                // '.', and values below 1000 s get three integer digits, e.g. 12.3 becomes
                // "012.3".
                line.Append(time.ToString("000.0", CultureInfo.InvariantCulture));
                foreach (Series series in chartFlow.Series)
                {
                    double value = InterpolateY(series, time) - minY;
                    line.Append(",\t\t" + FormatNumber(value));
                }
                // Removing index 7 deletes one of the two tabs after the time's comma.
                // "012.3,\t\t" becomes "012.3,\t", so only the first value is separated by a
                // single tab; for "1234.5" the index still lands on a tab. This needs at least one
                // series, which IsChartContainsData guarantees.
                lines.Add(line.Remove(7, 1).ToString());
                line.Clear();
            }

            try
            {
                // Existing files are overwritten; with Encoding.UTF8 the StreamWriter writes a
                // byte order mark, and rows are joined with "\n" only.
                using (var writer = new StreamWriter(dialog.FileName, false, Encoding.UTF8))
                {
                    writer.Write(string.Join("\n", lines));
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "saving chart as CSV");
                MessageBoxPresets.ShowError(ex.Message, MessageBoxButtons.OK);
            }
        }

        /// <summary>
        /// Shows an info box and returns false when the chart has no series at all; a series with
        /// zero points still counts as data.
        /// </summary>
        private bool IsChartContainsData()
        {
            if (chartFlow.Series.Count == 0)
            {
                MessageBoxPresets.ShowInfo("Немає даних для збереження", "Графік - пусто", MessageBoxButtons.OK);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads Control.ModifierKeys at the moment it is called, not at the time of an earlier
        /// event.
        /// </summary>
        private bool IsShiftPressed => (ModifierKeys & Keys.Shift) == Keys.Shift;

        /// <summary>
        /// Runs when a reply was not received and acts only when the handler's minimum priority is
        /// High. It takes byte 1 of the last sent buffer as the target address. Buffers shorter
        /// than 4 bytes are ignored.
        /// </summary>
        private void FailedToReceive()
        {
            if (serialPortHandler.MinMessagePriority != MessagePriority.High)
            {
                return;
            }
            if (last_sent_buffer.Length < 4)
            {
                return;
            }

            // The byte is promoted to int for the arithmetic, so address 0 gives a lower neighbour
            // of -1 and 255 gives an upper neighbour of 256. Neighbours are flagged only where no
            // known device sits, while the address itself is always flagged.
            byte address = last_sent_buffer[1];
            if (f2DevicesManager.FindByAddress(address - 1) == null)
            {
                AddAddressWithSerialError(address - 1);
            }
            AddAddressWithSerialError(address);
            if (f2DevicesManager.FindByAddress(address + 1) == null)
            {
                AddAddressWithSerialError(address + 1);
            }
        }

        /// <summary>
        /// The device manager is checked before the communication handler; both must report ready
        /// for a true result.
        /// </summary>
        private bool CheckDeviceReadySerialReady()
        {
            if (!f2DevicesManager.DeviceReady)
            {
                return false;
            }
            if (!f2CommunicationsHandler.Ready)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds the window title in three steps. Without a login manager or at access level 0, it
        /// shows the name and version only. With no selected device, it adds the access level in
        /// brackets. Otherwise it adds the selected device and its firmware string, or an empty
        /// string when that is null.
        /// </summary>
        private void UpdateTitleText()
        {
            if (loginManager == null || loginManager.CurrentAccessLevel == 0)
            {
                Text = "M2M Fuel Configurator " + Program.AssemblyVersionString;
                return;
            }

            if (f2DevicesManager == null || !f2DevicesManager.IsDeviceSelected)
            {
                Text = string.Format("{0} {1}  [{2}]", STATIC_NAME_PART, Program.AssemblyVersionString, loginManager.CurrentAccessLevel);
                return;
            }

            Text = string.Format("{0} {1}  [{2}]     Пристрій: {3}   {4}",
                STATIC_NAME_PART, Program.AssemblyVersionString, loginManager.CurrentAccessLevel,
                f2DevicesManager.SelectedDevice, f2DevicesManager.SelectedDevice.FirmwareString ?? "");
        }
    }
}
