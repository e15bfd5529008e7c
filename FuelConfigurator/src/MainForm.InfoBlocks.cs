/*
 * Turns the live readings of an F2Device into the multi-line text of the settings-page check
 * labels, and supplies small helpers the form shares. Each UpdateCheckLabel method returns early
 * for a null device. Apart from the Hall states label while a beep is pending, each also returns
 * early when any tab other than the settings tab is selected. UpdateInfoBlocks runs them all in
 * one pass. Detail lines pass the label's Checked state to Format, so an unchecked label shows
 * dashes while the headline totals stay numeric. SafeInvoke and SafeBeginInvoke move work onto the
 * UI thread and log failures instead of throwing.
 */
using System;
using System.Drawing.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using FuelConfigurator.Device;
using FuelConfigurator.Login;
using Fenvato.PopUpWindows;

namespace FuelConfigurator
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Runs the delegate on the UI thread and waits for it to finish. Once the form is
        /// disposing or disposed, the call is dropped without notice. With checkIfInvokeRequired
        /// false, the delegate always goes through Invoke, even from the UI thread, instead of
        /// being called directly.
        /// </summary>
        private void SafeInvoke(MethodInvoker method, bool checkIfInvokeRequired = true)
        {
            if (Disposing || IsDisposed)
                return;

            try
            {
                if (!checkIfInvokeRequired || InvokeRequired)
                    Invoke(method);
                else
                    method.Invoke();
            }
            catch (Exception ex)
            {
                // Exceptions from marshalling or from the delegate are logged and not rethrown, so
                // callers cannot tell whether the delegate ran.
                Logging.Logger.LogException(ex, "calling SafeInvoke()");
            }
        }
        /// <summary>
        /// Выполняет метод поддерживающий делегат вида void SomeMethod()
        /// </summary>
        private void SafeBeginInvoke(MethodInvoker method, bool checkIfInvokeRequired = true)
        {
            // Same disposal guard as SafeInvoke, but BeginInvoke only posts the delegate and
            // returns at once, so the delegate runs later on the UI thread.
            if (Disposing || IsDisposed)
                return;

            try
            {
                // Off the UI thread, an exception thrown inside the queued delegate surfaces later
                // on the UI thread, not in this catch. When called on the UI thread with the check
                // enabled, the delegate runs here synchronously and its exceptions are caught.
                if (!checkIfInvokeRequired || InvokeRequired)
                    BeginInvoke(method);
                else
                    method.Invoke();
            }
            catch (Exception ex)
            {
                Logging.Logger.LogException(ex, "calling SafeBeginInvoke()");
            }
        }
        /// <summary>
        /// Formats with the "n" specifier and the shared integer format info. When
        /// actualDataPresent is false the value is ignored and "--" is returned; the int overload
        /// behaves the same way.
        /// </summary>
        public static string Format(uint value, bool actualDataPresent = true)
        {
            return actualDataPresent
                ? value.ToString("n", NumberFormatter.nfi_int)
                : "--";
        }
        public static string Format(int value, bool actualDataPresent = true)
        {
            return actualDataPresent
                ? value.ToString("n", NumberFormatter.nfi_int)
                : "--";
        }
        /// <summary>
        /// Doubles use the two-digit float format info and a "-.--" placeholder, so a dashed field
        /// keeps the look of a decimal number.
        /// </summary>
        public static string Format(double value, bool actualDataPresent = true)
        {
            return actualDataPresent
                ? value.ToString("n", NumberFormatter.nfi_float2)
                : "-.--";
        }
        /// <summary>
        /// The second line with per-camera F and R flows is added only for double-cam devices whose
        /// label is checked or read-only. A single-cam device always gets the one-line form.
        /// </summary>
        private void UpdateCheckLabelCalibratedFlow(F2Device device)
        {
            if (device == null || !tabControl1.SelectedTab.Equals(tabPageSettings))
                return;

            if (device.IsDoubleCamDevice && (checkLabelCalibratedFlow.Checked || checkLabelCalibratedFlow.Readonly))
            {
                checkLabelCalibratedFlow.Text = $"Калібрований потік: {Format(device.Flowrate)} л/год" +
                    $"\nF:  {Format(device.cam1_calibratedFlowrate)}     R:  {Format(device.cam2_calibratedFlowrate)}";
            }
            else
            {
                checkLabelCalibratedFlow.Text = $"Калібрований потік: {Format(device.Flowrate)} л/год";
            }
        }
        private void UpdateCheckLabelHallStates(F2Device device)
        {
            // && binds tighter than ||, so this returns for a null device, or when no beep is
            // pending and the settings tab is not selected. With a beep pending it runs on any tab
            // and still rewrites the label text.
            if (device == null || hall_need_beep == false && !tabControl1.SelectedTab.Equals(tabPageSettings))
                return;

            //          (DRP# 3 bit)<-- cam1 B   cam1 C   cam1 A -->  (DRP# 0 bit)
            int state1 = (device.hall_states >> 4) & 1;
            // Example: hall_states 0x11 (binary 10001) gives state1 = 1 from bit 4, state2 = 1
            // from bit 0 and state3 = 0 from bit 1.
            int state2 = (device.hall_states >> 0) & 1;
            int state3 = (device.hall_states >> 1) & 1;

            // The tones play on a thread-pool task because Console.Beep blocks for the length of
            // each tone. Each active sensor adds one 80 ms tone, and its pitch tells which sensor
            // it is. hall_need_beep is only read here, never cleared.
            if (hall_need_beep)
                Task.Run(() =>
                {
                    if (state1 == 1) Console.Beep(602, 80);
                    if (state2 == 1) Console.Beep(700, 80);
                    if (state3 == 1) Console.Beep(790, 80);
                });

            // For double-cam devices the second camera is read from bits 5, 2 and 3, and the
            // sensor-count line is left out.
            if (device.IsDoubleCamDevice)
            {
                //          (DRP# 7 bit)<-- cam2 B   cam2 C   cam2 A -->  (DRP# 2 bit)
                int state4 = (device.hall_states >> 5) & 1;
                int state5 = (device.hall_states >> 2) & 1;
                int state6 = (device.hall_states >> 3) & 1;

                checkLabelHallStates.Text = $"Датчики камери F:  {state1}  {state2}  {state3}\n" +
                                            $"                камери R: {state4}  {state5}  {state6}";
            }
            else
            {
                checkLabelHallStates.Text = $"Датчиків Холла: {device.sensorCount} шт" +
                                       $"\n  cтан датчиків: {state1}  {state2}  {state3}";
            }
        }
        private void UpdateCheckLabelTotal(F2Device device)
        {
            if (device == null || !tabControl1.SelectedTab.Equals(tabPageSettings))
                return;

            // Grand totals of volume and work time are always formatted. The high-load, low-load
            // and error breakdown lines show dashes while the label is unchecked.
            checkLabelTotal.Text = $"Об'єм за весь час:   {Format(device.VolumeTotal)} л" +
                $"\n   з високим потоком: {Format(device.total_fuel_highLoad, checkLabelTotal.Checked)} л," +
                $"\n   з низьким потоком: {Format(device.total_fuel_lowLoad, checkLabelTotal.Checked)} л" +
                $"\n\nЗагальний час роботи: {Format(device.Worktime_total)} хв" +
                $"\n   під високим потоком: {Format(device.worktime_minutes_highLoad, checkLabelTotal.Checked)} хв," +
                $"\n   під низьким потоком: {Format(device.worktime_minutes_lowLoad, checkLabelTotal.Checked)} хв," +
                $"\n   під впливом: {Format(device.worktime_minutes_underError, checkLabelTotal.Checked)} хв";
        }
        private void UpdateCheckLabelFromStart(F2Device device)
        {
            if (device == null || !tabControl1.SelectedTab.Equals(tabPageSettings))
                return;

            // Same layout and dash rule as the all-time block, but fed from the since-start
            // counters.
            checkLabelFromStart.Text = $"Об'єм від запуску:   {Format(device.VolumeFromStart)} л" +
                $"\n   під високим потоком: {Format(device.fromStart_fuel_highLoad, checkLabelFromStart.Checked)} л," +
                $"\n   під низьким потоком: {Format(device.fromStart_fuel_lowLoad, checkLabelFromStart.Checked)} л" +
                $"\n\nЧас роботи від запуску:  {Format(device.Worktime_fromstart)} хв" +
                $"\n   під високим потоком: {Format(device.worktime_minutes_fromstart_highLoad, checkLabelFromStart.Checked)} хв," +
                $"\n   під низьким потоком: {Format(device.worktime_minutes_fromstart_lowLoad, checkLabelFromStart.Checked)} хв," +
                $"\n   під впливом: {Format(device.worktime_minutes_fromstart_underError, checkLabelFromStart.Checked)} хв";
        }
        private void UpdateCheckLabelDebugImpTimes(F2Device device)
        {
            if (device == null || !tabControl1.SelectedTab.Equals(tabPageSettings))
                return;

            // The revolution time is the pulse time passed through MathUtils.Abs, multiplied by
            // sensorCount. For example, a cam1_imp_time of -40 with 3 sensors shows 120 ms.
            checkLabelDebugImpTimes.Text = $"Час імпульсів F:  {Format(device.cam1_imp_time_0, checkLabelDebugImpTimes.Checked)}, " +
                $" {Format(device.cam1_imp_time_1, checkLabelDebugImpTimes.Checked)}, " +
                $" {Format(device.cam1_imp_time_2, checkLabelDebugImpTimes.Checked)}" +
                $"\n   оберт за " +
                $" {Format(Fenvato.MathUtils.MathUtils.Abs(device.cam1_imp_time) * device.sensorCount, checkLabelDebugImpTimes.Checked)} мс" +
                $"\nОрієнтовний потік:  " +
                $"{Format(device.cam1_AssumedFlowrate, checkLabelDebugImpTimes.Checked)} л/год";
        }
        private void UpdateCheckLabelCam2DebugImpTimes(F2Device device)
        {
            // Single-cam devices return here, so the R label keeps whatever text it last held.
            if (device == null || !device.IsDoubleCamDevice || !tabControl1.SelectedTab.Equals(tabPageSettings))
                return;

            checkLabelCam2DebugImpTimes.Text = $"Час імпульсів R:  {Format(device.cam2_imp_time_0, checkLabelCam2DebugImpTimes.Checked)}, " +
                $" {Format(device.cam2_imp_time_1, checkLabelCam2DebugImpTimes.Checked)}, " +
                $" {Format(device.cam2_imp_time_2, checkLabelCam2DebugImpTimes.Checked)}" +
                $"\n   оберт за " +
                $" {Format(Fenvato.MathUtils.MathUtils.Abs(device.cam2_imp_time) * device.sensorCount, checkLabelCam2DebugImpTimes.Checked)} мс" +
                $"\nОрієнтовний потік:  " +
                $"{Format(device.cam2_AssumedFlowrate, checkLabelCam2DebugImpTimes.Checked)} л/год";
        }
        private void UpdateCheckLabelDebugFuelUl(F2Device device)
        {
            if (device == null || !tabControl1.SelectedTab.Equals(tabPageSettings))
                return;

            // The forward and backward buffers are divided by 1000.0 to go from the uL fields to
            // the millilitres shown. The R per-revolution line reads "--" for single-cam devices,
            // whatever the checkbox state.
            checkLabelDebugFuelUl.Text = $"Буфер палива:" +
                $"\n   вперед: {Format(device.fwd_fuel_uL / 1000.0, checkLabelDebugFuelUl.Checked)} мл," +
                $"\n   назад:  {Format(device.back_fuel_uL / 1000.0, checkLabelDebugFuelUl.Checked)} мл," +
                $"\nдодається:" +
                $"\n   {Format(device.cam1_delta_ul * device.sensorCount, checkLabelDebugFuelUl.Checked)} мл / оберт  F,   " +
                $"\n   {(device.IsDoubleCamDevice ? Format(device.cam2_delta_ul * device.sensorCount, checkLabelDebugFuelUl.Checked) : "--")} мл / оберт  R";
        }
        private void UpdateCheckLabelDebugFuelUnsaved(F2Device device)
        {
            if (device == null || !tabControl1.SelectedTab.Equals(tabPageSettings))
                return;

            checkLabelDebugFuelUnsaved.Text = $"Об'єм з останнього збереження:" +
                $"\n   на низькому: {Format(device.unsaved_fuel_lowLoad, checkLabelDebugFuelUnsaved.Checked)} мл," +
                $"\n   на високому: {Format(device.unsaved_fuel_highLoad, checkLabelDebugFuelUnsaved.Checked)} мл," +
                $"\n   зберігає кожні {Format(device.unsaved_fuel_limit, checkLabelDebugFuelUnsaved.Checked)} мл";
        }
        private void UpdateCheckLabelDebugWorktimeMs(F2Device device)
        {
            if (device == null || !tabControl1.SelectedTab.Equals(tabPageSettings))
                return;

            // For single-cam devices the last interpolation is empty, which leaves a trailing
            // blank line in the label.
            checkLabelDebugWorktimeMs.Text = $"Буфер часу роботи:" +
                $"\n   на високому потоці: {Format(device.cam1_worktime_ms_highLoad, checkLabelDebugWorktimeMs.Checked)} мс," +
                $"\n   на низькому потоці: {Format(device.cam1_worktime_ms_lowLoad, checkLabelDebugWorktimeMs.Checked)} мс," +
                $"\n   під впливом: {Format(device.cam1_worktime_ms_underError, checkLabelDebugWorktimeMs.Checked)} мс" +
                $"\n\nОстанній імпульс F: {Format(device.cam1_rotation3_ms, checkLabelDebugWorktimeMs.Checked)} мс тому" +
                $"\n{(device.IsDoubleCamDevice ? "Останній імпульс R: " + Format(device.cam2_rotation3_ms, checkLabelDebugWorktimeMs.Checked) + " мс тому" : "")}";
        }
        private void UpdateCheckLabelDebugRotations(F2Device device)
        {
            if (device == null || !tabControl1.SelectedTab.Equals(tabPageSettings))
                return;

            checkLabelDebugRotations.Text = $"Оборотів F: {Format(device.cam1_rotations, checkLabelDebugRotations.Checked)}";
        }
        private void UpdateCheckLabelDebugCam2Rotations(F2Device device)
        {
            if (device == null || !tabControl1.SelectedTab.Equals(tabPageSettings))
                return;

            checkLabelCam2DebugRotations.Text = $"Оборотів R: {Format(device.cam2_rotations, checkLabelCam2DebugRotations.Checked)}";
        }
        /// <summary>
        /// Refreshes every info block from one device in a fixed order, with no thread marshalling,
        /// so it must be called on the UI thread. The callees defined in this class apply their own
        /// null and tab guards, so callers need not check either.
        /// </summary>
        private void UpdateInfoBlocks(F2Device device)
        {
            UpdateCheckLabelCalibratedFlow(device);
            UpdateCheckLabelHallStates(device);
            UpdateCheckLabelTotal(device);
            UpdateCheckLabelFromStart(device);
            UpdateCheckLabelDebugImpTimes(device);
            UpdateCheckLabelCam2DebugImpTimes(device);
            UpdateCheckLabelDebugFuelUl(device);
            UpdateCheckLabelDebugFuelUnsaved(device);
            UpdateCheckLabelDebugWorktimeMs(device);
            UpdateCheckLabelDebugRotations(device);
            UpdateCheckLabelDebugCam2Rotations(device);
            UpdateCheckLabelDoubleForward(device);
        }
        /// <summary>
        /// Development maps to zero, Production to 15 minutes and Support to 30 minutes. Any other
        /// level, including values cast outside the enum, falls to the 12-hour arm.
        /// </summary>
        internal static TimeSpan DurationByLevel(LocalLoginManager.AccessLevel accessLevel) => accessLevel switch
        {
            LocalLoginManager.AccessLevel.Development   => TimeSpan.Zero,
            LocalLoginManager.AccessLevel.Production    => TimeSpan.FromMinutes(15),
            LocalLoginManager.AccessLevel.Support       => TimeSpan.FromMinutes(30),
            _                                           => TimeSpan.FromHours(12),
        };
        /// <summary>
        /// Builds the suffix for the title: empty with no selection, the double-cam wording
        /// whenever the device has two cams, and otherwise the vacuum wording for FlowmapUsed 0 or
        /// the pressure wording for any other value.
        /// </summary>
        private string GetAdditionalName()
        {
            if (!f2DevicesManager.IsDeviceSelected)
                return "";

            F2Device device = f2DevicesManager.SelectedDevice;
            if (device.IsDoubleCamDevice)
                return ", двохкамерний";

            return device.FlowmapUsed == 0
                ? ", розрідження"
                : ", тиск";
        }
        internal static bool CheckIfNameIsAcceptable(string proposedName)
        {
            // Accepts names of 1 to 127 characters. An empty string fails the check, and a null
            // string throws on Length.
            return proposedName.Length > 0 && proposedName.Length < 128;
        }
        internal static void ShowInfoAboutAppVersion()
        {
            // Static and reads no form state: it shows the about box with the assembly version
            // string and the support e-mail from DocsHelper.
            MessageBoxPresets.ShowInfo(
                $"PELNOTOR Fuel Configurator {Program.AssemblyVersionString}" +
                $"\nРозроблено:  PELNOTOR {'\u00A9'} 2023-2025" +
                $"\n\n{'\u00A9'} Тех. підтримка: +380 (00) 000-00-00" +
                $"\n{Utils.DocsHelper.GetSupportEmail()}", "Про програму", MessageBoxButtons.OK);
        }
    }
}
