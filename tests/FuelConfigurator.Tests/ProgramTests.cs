using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Fenvato.LLS_CRC;
using FuelConfigurator.Device;
using FuelConfigurator.Logging;
using FuelConfigurator.Login;
using Xunit;

namespace FuelConfigurator.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void C1_Start_shows_the_window_and_closing_saves_settings_and_log()
        {
            string dir;
            using (var app = new FcApp())
            {
                dir = app.Dir;
                // ToString(3) is major.minor.build.
                Assert.StartsWith("M2M Fuel Configurator " + typeof(MainForm).Assembly.GetName().Version.ToString(3), app.Do(() => app.Form.Text));
                FcApp.WaitFor(() => app.Do(() => app.Get<ComboBox>("cmbComList").Items.Count) > 0, 5000, "COM list");
                Assert.True(Directory.Exists(Path.Combine(dir, "Logs")));
                // Closed inside the using block so the files written on close can be checked;
                // Dispose then finds the thread finished.
                app.Close();
                Assert.True(File.Exists(Path.Combine(dir, "UserData", "settings.json")));
                Assert.NotEmpty(Directory.GetFiles(Path.Combine(dir, "Logs"), "*.zip"));
            }
        }

        // the text of a Mono MessageBox (its message is a private string field)
        private static string DialogText(FcApp app, Form dialog) => app.Do(() => dialog.Text + "\n" + string.Join("\n",
            dialog.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(f => f.FieldType == typeof(string))
                .Select(f => f.GetValue(dialog) as string)));

        // answers the modal dialog of that title (an earlier one may still be closing)
        private static void Answer(FcApp app, string title, Action<Form> answer)
        {
            Form dialog = null;
            // Matching the title keeps a different dialog that is still closing from being taken.
            FcApp.WaitFor(() => (dialog = app.Do(() => Application.OpenForms.Cast<Form>()
                .LastOrDefault(f => f != app.Form && f.Visible && f.Modal && f.Text == title))) != null, 10000, "dialog " + title);
            app.Post(() => answer(dialog));
            // Waits until it hides, so the next Answer cannot find the same dialog again.
            FcApp.WaitFor(() => !app.Do(() => dialog.Visible), 5000, title + " closed");
        }

        private static void AnswerOk(FcApp app, string title) => Answer(app, title, d => Ui.Click(d, "OK"));

        // starts a on the UI thread; the check returned is true once a (with the dialogs it opened) has returned
        private static Func<bool> Start(FcApp app, Action a)
        {
            bool done = false;
            // done is set only after a returns, that is, after every modal dialog it opened has
            // closed.
            app.Post(() => { a(); done = true; });
            return () => done;
        }

        private static Func<bool> Press(FcApp app, string name) => Start(app, () => Ui.Find<Button>(app.Form, b => b.Name == name).PerformClick());

        // the serial thread writes the (static) log while it is read: read again then
        private static bool LogHas(FcApp app, string text)
        {
            try { return app.Log.Contains(text); }
            catch (Exception e) when (e.GetBaseException() is InvalidOperationException) { return false; }
        }

        private static LocalLoginManager.AccessLevel Level(FcApp app) => app.Get<LocalLoginManager>("loginManager").CurrentAccessLevel;
        private static int TabCount(FcApp app) => app.Do(() => app.Get<TabControl>("tabControl1").TabPages.Count);
        private static string AuthFile(FcApp app) => Path.Combine(app.Dir, "UserData", "auth.json");

        [Fact]
        public void C16_Authorise_refuses_a_wrong_code_and_restores_or_drops_a_stored_session()
        {
            // no session: only the Connection tab; a wrong code through the button and its InputBox is refused
            using (var app = new FcApp())
            {
                Assert.Equal(1, TabCount(app));
                var done = Press(app, "btAuthorise");
                Answer(app, "Авторизація", box =>
                {
                    Ui.Find<TextBox>(box).Text = "123456";
                    Ui.Click(box, "OK");
                });
                AnswerOk(app, "Error");
                FcApp.WaitFor(done);
                Assert.Equal(LocalLoginManager.AccessLevel.Client, Level(app));
                Assert.Equal(1, TabCount(app));
                Assert.False(File.Exists(AuthFile(app)));
                Assert.True(LogHas(app, "Auth: wrong password"));
            }

            // a fresh Production session is restored: config tabs and calibration; Logout through the same button
            using (var app = new FcApp(LocalLoginManager.AccessLevel.Production))
            {
                Assert.True(Level(app) == LocalLoginManager.AccessLevel.Production && app.Get<LocalLoginManager>("loginManager").AllowCalibration);
                Assert.Equal(6, TabCount(app));

                var done = Press(app, "btAuthorise");
                AnswerOk(app, "Warning");                                     // "already authorised: remove?"
                Answer(app, "Авторизація", box => Ui.Click(box, "Cancel"));   // then no new code
                FcApp.WaitFor(done);
                Assert.Equal(LocalLoginManager.AccessLevel.Client, Level(app));
                Assert.False(File.Exists(AuthFile(app)));
            }

            // an expired session (older than DurationByLevel) is removed at start
            var level = LocalLoginManager.AccessLevel.Production;
            // Private and static, so it is reached through reflection.
            var duration = (TimeSpan)typeof(MainForm).GetMethod("DurationByLevel", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, new object[] { level });
            // One minute past the limit, so the session is surely expired.
            using (var app = new FcApp(level, DateTime.Now - duration - TimeSpan.FromMinutes(1)))
            {
                Assert.Equal(LocalLoginManager.AccessLevel.Client, Level(app));
                Assert.Equal(1, TabCount(app));
                Assert.False(File.Exists(AuthFile(app)));
            }
        }

        [Fact]
        public void C16_About_menu_lists_local_docs_and_links_and_opens_the_about_box()
        {
            using (var app = new FcApp())
            {
                string docs = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Docs");   // beside the program, not in its working folder
                Directory.CreateDirectory(docs);
                File.WriteAllText(Path.Combine(docs, "Manual.pdf"), "manual");
                app.Click("btAbout");
                var menu = app.Get<ContextMenuStrip>("contextMenuStrip");
                FcApp.WaitFor(() => app.Do(() => menu.Visible), 5000, "About menu");
                var items = app.Do(() => menu.Items.Cast<ToolStripItem>().Select(i => i.Text).ToArray());
                Assert.Equal("- ЛОКАЛЬНІ ДОКУМЕНТИ -", items[0]);
                Assert.Equal("Опис конфігуратора", items[1]);
                Assert.Contains("Головний сайт Fabrikam", items);
                Assert.Contains("Електронна пошта", items);

                // The menu is closed first; its last item opens the about box.
                var done = Start(app, () => { menu.Close(); menu.Items.Cast<ToolStripItem>().Last().PerformClick(); });
                string text = null;
                Answer(app, "Про програму", about => { text = DialogText(app, about); Ui.Click(about, "OK"); });
                FcApp.WaitFor(done);
                Assert.Contains("Fuel Configurator " + typeof(MainForm).Assembly.GetName().Version.ToString(3), text);
                Assert.Contains("support@fabrikam.example", text);
                Directory.Delete(docs, true);
            }
        }

        // runs one analysis through the button: the list InputBox answered with the type, the result window read and closed
        private static string Analyse(FcApp app, LogAnalyzeType type)
        {
            var done = Press(app, "bAnalyseLog");
            Answer(app, "Аналіз логу", box =>
            {
                // Relies on the list variants being in the order of the LogAnalyzeType values.
                Ui.Find<ComboBox>(box).SelectedIndex = (int)type;
                Ui.Click(box, "OK");
            });
            string text = null;
            Answer(app, "Результат аналізу", result =>
            {
                text = Ui.Find<TextBox>(result).Text;
                result.Close();
            });
            FcApp.WaitFor(done);
            return text;
        }

        [Fact]
        public void C15_Log_analyser_reads_the_programs_own_log()
        {
            using (var standIn = new StandIn())
            using (var app = new FcApp())
            {
                // cleared log (btClearLog, confirmed): the analyser only notes the empty log
                var done = Press(app, "btClearLog");
                AnswerOk(app, "Warning");
                FcApp.WaitFor(done);
                FcApp.WaitFor(Press(app, "bAnalyseLog"));                    // returns at once, no dialog
                // Cutting TIME_FORMAT.Length characters assumes the timestamp is as long as its
                // format string.
                Assert.Equal("LogAnalyzer: null/empty log", app.Do(() => Logger.GetLogStrings().Single()).Substring(Logger.TIME_FORMAT.Length));

                // ports listed but not connected
                app.ClickAndWait("btComRefresh");
                FcApp.WaitFor(() => LogHas(app, "Serial ports refresh"), 5000, "COM list refreshed");
                Assert.Contains("не підключені", Analyse(app, LogAnalyzeType.F2DeviceNotFound));

                app.Do(() =>
                {
                    var list = app.Get<ComboBox>("cmbComList");
                    list.Items.Clear();
                    list.Items.Add(standIn.Port);
                    list.SelectedIndex = 0;
                });
                app.Click("btComConnect");
                FcApp.WaitFor(() => LogHas(app, "Data from devices obtained"), 30000, "scan and data");

                string scan = Analyse(app, LogAnalyzeType.F2DeviceNotFound);
                Assert.Contains("Отримано коректні відповіді із серійниками від адрес 3, 5, 7", scan);
                Assert.DoesNotContain("містили помилки у полі довжини", scan);   // serial answers of L + 4 bytes
                foreach (var type in new[] { LogAnalyzeType.F2DeviceDataMissing, LogAnalyzeType.F2DeviceHasSerialMark, LogAnalyzeType.F2DeviceSettingsMissing })
                    Assert.Contains("Помилки прийому не виявлені, усі отримані відповіді коректні", Analyse(app, type));

                app.Do(() => { var grid = app.Get<DataGridView>("dgvMeters"); grid.CurrentCell = grid.Rows[1].Cells[0]; });   // address 5
                // the selected device counts forward flow in the polls of the last two minutes
                FcApp.WaitFor(() => LogHas(app, " < 23 05 01 "), 10000, "a poll of address 5");
                string volume = Analyse(app, LogAnalyzeType.F2DeviceWrongVolume);
                var forward = Regex.Match(volume, @"зафіксовано (\d+) повідомлень з потоком уперед");
                Assert.True(forward.Success && int.Parse(forward.Groups[1].Value) > 0, volume);
                Assert.Contains("лише у один бік (уперед)", volume);

                // a device that stops answering shows in the last minute's connection analysis
                standIn.Send("mute 5 3");
                // Sleeps longer than the mute lasts, so the missed replies are already in the log.
                System.Threading.Thread.Sleep(3500);
                Assert.Contains("5 на деякі запити не було отримано відповіді", Analyse(app, LogAnalyzeType.F2DeviceBecomeUnavailable));
            }

            // a port closed again after a reconnection; a scan answered only by a too short reply (its comment is no byte)
            Assert.False(LogAnalyserChecks.CheckIfConnectedToCOM(new[] { "==== DISCONNECTED FROM a", "==== CONNECTING TO a", "==== DISCONNECTED FROM a" }, new StringBuilder()));
            var scanOf5 = new StringBuilder();
            LogAnalyserChecks.CheckDeviceScanResponses(new[] { "12:00:00.000 >  3E 05 10 00 00", "12:00:00.050  < 23 05 <- too short message" }, scanOf5, -1, 2);
            Assert.Contains("адреси 5 отримано нерозпізнані уривки даних", scanOf5.ToString());
            Assert.Contains("не отримала жодної коректної відповіді на запити сканування", scanOf5.ToString());
        }

        [Fact]
        public void LLS_CRC_is_CRC8_Maxim_over_all_but_the_last_byte()
        {
            var check = Encoding.ASCII.GetBytes("123456789_");      // published check value of CRC-8/MAXIM: 0xA1
            // The trailing byte is only a placeholder; it is overwritten by the CRC of the first
            // nine bytes.
            LlsCrcCalc.Add_LLS_CRC(check);
            Assert.Equal(0xA1, check[9]);

            // the serial response "RS0000301" of address 3 (CRC 0x28 by the bitwise Maxim definition); one bit changed fails
            var frame = new byte[] { 0x23, 0x03, 0x10, 0x0A, 0x52, 0x53, 0x30, 0x30, 0x30, 0x30, 0x33, 0x30, 0x31, 0x28 };
            Assert.True(LlsCrcCalc.Check_LLS_CRC(frame, out byte crc) && crc == 0x28);
            // Flipping one bit of a payload byte must make the check fail.
            frame[4] ^= 0x01;
            Assert.False(LlsCrcCalc.Check_LLS_CRC(frame));
        }
    }
}
