/*
 * Drives the running app, opened at Support level, through its own controls to test the local
 * action log, notes, remote login and shutdown. The helpers do the common steps. Connect attaches
 * a StandIn device and waits for the scan. Answer reads the next dialog's text and then answers it
 * on that dialog's thread. Search fills the search fields and returns the result box. Each dialog
 * the app opens must be answered in the order it appears, because every Answer takes whichever
 * dialog comes next. Control values are read and written inside app.Do so that they run on the UI
 * thread.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using FuelConfigurator.Login;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FuelConfigurator.Tests
{
    /// <summary>Local DB (L1, L2), Remote DB (B1) and closing (X1) from a Support session.</summary>
    public class DatabaseTests
    {
        /// <summary>
        /// Every test in this class opens the app at this access level.
        /// </summary>
        private const LocalLoginManager.AccessLevel Support = LocalLoginManager.AccessLevel.Support;

        // ----- helpers

        private static void Connect(FcApp app, StandIn standIn)
        {
            app.Connect(standIn);
            // Waits up to 60 s until the device count label shows one device and the auto-update
            // timer is running. Both are read on the UI thread.
            FcApp.WaitFor(() => app.Do(() => app.Get<Label>("labelAvailableDevices").Text == "Доступні пристрої: 1"
                && app.Get<System.Windows.Forms.Timer>("timerAutoUpdate").Enabled), 60000, "scan");
        }

        /// <summary>Answers the next dialog on its own thread (the remote login shows its result from a worker thread)
        /// and returns its title and text (a MessageBox draws its text: read from its field).</summary>
        private static string Answer(FcApp app, Action<Form> answer)
        {
            // The text is collected before answering, because the dialog may be disposed once it
            // closes.
            var dialog = app.WaitDialog();
            // Joins, newline-separated, the title, every non-public string field of the form and
            // the text of each child control. The fields are needed because a MessageBox paints
            // its message instead of holding it in a control.
            string text = (string)dialog.Invoke((Func<string>)(() => dialog.Text + "\n"
                + string.Join("\n", dialog.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                    .Where(f => f.FieldType == typeof(string)).Select(f => f.GetValue(dialog)))
                + "\n" + string.Join("\n", Ui.All(dialog).Select(c => c.Text))));
            // Runs the answer on the dialog's own thread, so the edits and clicks are made where
            // the controls live.
            dialog.Invoke((Action)(() => answer(dialog)));
            // Polls for up to 5 s, so the following call starts only after this dialog is gone.
            FcApp.WaitFor(() => dialog.IsDisposed || !dialog.Visible, 5000, "dialog closed");   // its thread may have ended: no Invoke
            return text;
        }

        /// <summary>
        /// For plain message boxes: clicks OK and returns the text for the assertions.
        /// </summary>
        private static string Ok(FcApp app) => Answer(app, d => Ui.Click(d, "OK"));

        /// <summary>
        /// Boxes come in Ui.All order: the tests use [0] as the note text or user name and [1] as
        /// the password.
        /// </summary>
        private static TextBox[] Boxes(Form dialog) => Ui.All(dialog).OfType<TextBox>().ToArray();

        /// <summary>
        /// A null text or date leaves that field unchanged. The regex box is always set, so it is
        /// off unless asked for.
        /// </summary>
        private static string Search(FcApp app, string button, string text = null, bool regex = false, DateTime? date = null)
        {
            app.Do(() =>
            {
                if (text != null) app.Get<TextBox>("tbBase_searchPrompt").Text = text;
                if (date != null) app.Get<DateTimePicker>("dtpBase_date").Value = date.Value;
                app.Get<CheckBox>("cbDatabase_useRegex").Checked = regex;
            });
            // The result is read only after ClickAndWait returns.
            app.ClickAndWait(button);
            return app.Do(() => app.Get<TextBox>("tbBase_searchResult").Text);
        }

        // ----- jobs

        [Fact]
        public void L1_Actions_recorded_by_other_tabs_found_by_date_and_text_and_the_file_opened()
        {
            using var app = new FcApp(Support);
            using var standIn = new StandIn("5:CAN_1.5.9:1234567");
            // Later checks find this device by address 5 (Device(5) and "[5]" in the title) and by
            // the serial 1234567.
            Connect(app, standIn);
            // OnKeyDown is protected, so it is called by reflection on the UI thread to press F1
            // on the main form.
            app.Do(() => typeof(Control).GetMethod("OnKeyDown", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(app.Form, new object[] { new KeyEventArgs(Keys.F1) }));
            FcApp.WaitFor(() => app.Do(() => app.Form.Text.Contains("1234567 [5]")), 3000, "device selected");
            app.Do(() => app.Get<TabControl>("tabControl1").SelectedTab = app.Get<TabPage>("tabPageSettings"));

            // limits: a threshold that is no number is refused and not recorded; a good one is written and recorded
            app.Do(() => app.Get<TextBox>("tbThresholdFlow").Text = "six");
            // Click, not ClickAndWait, because the refusal is a modal dialog that Ok answers.
            app.Click("btLimitSettingsApply");
            Assert.StartsWith("Error", Ok(app));
            app.Do(() => app.Get<TextBox>("tbThresholdFlow").Text = "6.0");
            app.ClickAndWait("btLimitSettingsApply");
            // The entered value 6.0 shows up in the device config as 6000.
            FcApp.WaitFor(() => (int)standIn.Device(5)["config"]["threshold_flow"] == 6000, 5000, "limits written");

            app.Do(() => app.Get<TabControl>("tabControl1").SelectedTab = app.Get<TabPage>("tabPageLocalDB"));
            string today = Search(app, "btBase_DateSearch", date: DateTime.Today);
            // Exactly one line for today: only the accepted SetLimit was recorded, not the refused
            // "six".
            Assert.Single(today.Split('\n'));
            // The fields are timestamp, serial, action and the M, I, T, P values, tab-separated.
            // \s inside the numbers matches the group separator, as in "60 000".
            Assert.Matches(@"^\S+ \S+\t1234567\tSetLimit =>\tM:60\s000\tI:20\s000\tT:6\.0\tP:10\.0$", today);
            Assert.Equal("", Search(app, "btBase_DateSearch", date: DateTime.Today.AddDays(-1)));

            Assert.Equal(today, Search(app, "btBase_TextSearch", "setlimit"));                 // any case
            Assert.Equal(today, Search(app, "btBase_TextSearch", @"T:\d\.0\s+P:10", true));
            // With regex off, "\d" is searched literally, so nothing matches.
            Assert.Equal("", Search(app, "btBase_TextSearch", @"T:\d\.0", false));             // plain text, not a pattern
            // A broken pattern puts an error message in the result box instead of throwing.
            Assert.StartsWith("Помилка у регулярному виразі", Search(app, "btBase_TextSearch", "T:[6", true));
            Assert.Equal("", Search(app, "btBase_TextSearch", "six"));                         // the refused value is not there

            // open the file: with no opener on Linux the user gets the error with the file's path, no crash
            bool opener = (Environment.GetEnvironmentVariable("PATH") ?? "").Split(':')
                .Any(d => new[] { "xdg-open", "gnome-open", "kfmclient" }.Any(x => File.Exists(Path.Combine(d, x))));
            // If no opener is found on PATH, the app shows an error naming the file, which Ok
            // answers. If one exists, no dialog is expected.
            app.Click("btBase_OpenFile");
            if (!opener)
                Assert.Contains(Path.Combine(app.Dir, "UserData", "actions_db.txt"), Ok(app));
            // The handler's log line is awaited either way, then the main form must still be
            // visible.
            FcApp.WaitFor(() => app.Log.Contains("btBase_OpenFile_Click"), 3000, "open file clicked");
            Assert.True(app.Do(() => app.Form.Visible));
        }

        [Fact]
        public void L2_Notes_made_edited_found_listed_with_Shift_and_a_missing_one_reported()
        {
            using var app = new FcApp(Support);
            app.Do(() => app.Get<TabControl>("tabControl1").SelectedTab = app.Get<TabPage>("tabPageLocalDB"));
            // The search prompt gives the key the note is stored under.
            app.Do(() => app.Get<TextBox>("tbBase_searchPrompt").Text = "cam/A");

            app.Click("btDatabase_MakeNote");
            // The first dialog shows the key in its first box. The second is the editor, whose
            // text contains "cam/A - створення".
            Assert.Contains("cam/A", Answer(app, d => { Assert.Equal("cam/A", Boxes(d)[0].Text); Ui.Click(d, "OK"); }));
            // The trailing space is typed on purpose: the edit below expects it trimmed away on
            // save.
            Assert.Contains("cam/A - створення", Answer(app, d => { Boxes(d)[0].Text = "Camera F replaced "; Ui.Click(d, "Save"); }));

            // On the second pass the editor opens with the saved text.
            app.Click("btDatabase_MakeNote");                     // again: the note is there to edit
            Answer(app, d => Ui.Click(d, "OK"));
            Answer(app, d =>
            {
                Assert.Equal("Camera F replaced", Boxes(d)[0].Text);
                // Appends a second line with CRLF; the later regex accepts either line ending.
                Boxes(d)[0].Text += "\r\nflow checked";
                Ui.Click(d, "Save");
            });
            app.Click("btDatabase_MakeNote");                     // Cancel keeps the note
            Answer(app, d => Ui.Click(d, "OK"));
            // Cancel discards "lost", so the later search still shows the saved text.
            Answer(app, d => { Boxes(d)[0].Text = "lost"; Ui.Click(d, "Cancel"); });

            app.Click("btDatabase_SearchNote");
            Answer(app, d => Ui.Click(d, "OK"));
            Assert.Matches("Camera F replaced\r?\nflow checked", Answer(app, d => Ui.Click(d, "Close")));

            app.Do(() => app.Get<TextBox>("tbBase_searchPrompt").Text = "9999999");
            app.Click("btDatabase_SearchNote");
            Answer(app, d => Ui.Click(d, "OK"));
            // A key with no note reports that key in the message.
            Assert.Contains("Для '9999999' дані відсутні", Ok(app));

            // Shift is held only during the click that lists notes, and the finally block resets
            // it so the state does not leak into later tests.
            FcApp.SetShift(true);
            try
            {
                app.Click("btDatabase_SearchNote");
                // The listing shows "cam_A": the slash in the key becomes an underscore in the
                // file name.
                Assert.Contains("cam_A", Answer(app, d => Ui.Click(d, "Close")));
            }
            finally { FcApp.SetShift(false); }
            // Exactly one note file, so every edit rewrote the same file.
            Assert.Equal(new[] { "cam_A.txt" }, Directory.GetFiles(Path.Combine(app.Dir, "UserData", "Notes")).Select(Path.GetFileName));
        }

        [Fact]
        public void B1_Remote_login_keeps_the_user_or_shows_the_servers_errors_and_the_rest_is_not_ready()
        {
            // no server address set (the default): the login fails saying so; the other buttons are not ready
            using (var app = new FcApp(Support))
            {
                app.Do(() => app.Get<TabControl>("tabControl1").SelectedTab = app.Get<TabPage>("tabPageRemoteDB"));
                app.Click("bRemoteDB_login");
                Answer(app, d => { Boxes(d)[0].Text = "op@m2m.ua"; Boxes(d)[1].Text = "secret1"; Ui.Click(d, "OK"); });
                // With the default settings the login error names the RemoteDbAddress setting, and
                // no API key is held.
                Assert.Contains("RemoteDbAddress", Ok(app));
                Assert.False(app.Get<RemoteDB.RemoteDBHandler>("remoteDBHandler").HasApiKey);
                // Each of the three other buttons answers with its own not-ready message.
                foreach (var (button, what) in new[] { ("bRemoteDB_createNew", "створення"), ("bRemoteDB_search", "пошуку"), ("bRemoteDB_uploadLocal", "вивантаження") })
                {
                    app.Click(button);
                    Assert.Contains($"Функціонал {what}", Ok(app));
                }
            }

            int port;
            // Port 0 lets the OS pick a free port. The listener is stopped so that the Python
            // server can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            // The server gets the port and the one user:password pair it accepts.
            using var server = Process.Start(new ProcessStartInfo("python3",
                $"\"{Path.Combine(StandIn.RepoRoot, "stubs", "remote-db-server.py")}\" {port} op@m2m.ua:secret1")
                { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            server.ErrorDataReceived += (_, _) => { };
            // Standard error is drained and discarded, so a full pipe cannot block the server.
            server.BeginErrorReadLine();
            try
            {
                // The first stdout line signals that the server is ready before the app starts.
                Assert.StartsWith("remote-db stand-in on", server.StandardOutput.ReadLine());
                var created = DateTime.Now.AddMinutes(-5);
                // The app starts with a session created five minutes ago and settings that point
                // at the server.
                using var app = new FcApp(Support, created, $"{{\"RemoteDbAddress\": \"http://127.0.0.1:{port}\"}}");
                app.Do(() => app.Get<TabControl>("tabControl1").SelectedTab = app.Get<TabPage>("tabPageRemoteDB"));
                var handler = app.Get<RemoteDB.RemoteDBHandler>("remoteDBHandler");

                app.Click("bRemoteDB_login");
                Answer(app, d => { Boxes(d)[0].Text = "op@m2m.ua"; Boxes(d)[1].Text = "wrong"; Ui.Click(d, "OK"); });
                Assert.Contains("Wrong password", Ok(app));
                // A failed login records the server's error code, then its message, in that order.
                Assert.Equal(new[] { "wrong_password", "Wrong password" }, handler.ErrorsList);
                Assert.False(handler.HasApiKey);

                app.Click("bRemoteDB_login");
                Answer(app, d => { Boxes(d)[0].Text = "op@m2m.ua"; Boxes(d)[1].Text = "secret1"; Ui.Click(d, "OK"); });
                // The success message reports the Support level, and the key is now held.
                Assert.Contains("Авторизація успішна, рівень доступу: Підтримка", Ok(app));
                Assert.True(handler.HasApiKey);
                FcApp.WaitFor(() => app.Do(() => app.Get<Label>("label_remoteDb_accountName").Text).EndsWith("op@m2m.ua"), 3000, "user on the tab");

                // kept in the session's auth file (stored data) for the next start, the session not extended
                var auth = JObject.Parse(File.ReadAllText(Path.Combine(app.Dir, "UserData", "auth.json")));
                Assert.Equal(1, (int)auth["AccessLevel"]);
                // Created equals the given time within 1 s, so the login did not refresh the
                // session.
                Assert.Equal(created, (DateTime)auth["Created"], TimeSpan.FromSeconds(1));
                // StoredData["0"] holds a JSON string, which is parsed a second time.
                var stored = JObject.Parse((string)auth["StoredData"]["0"]);
                Assert.Equal("op@m2m.ua", (string)stored["Username"]);
                // The API key is 32 lowercase hex characters.
                Assert.Matches("^[0-9a-f]{32}$", (string)stored["ApiKey"]);
            }
            finally
            {
                // Runs even when an assertion fails. The app was already disposed when the try
                // block ended.
                server.Kill();
            }
        }

        [Fact]
        public void X1_Closing_while_connected_saves_settings_ends_the_DB_and_writes_the_log_archive()
        {
            using var app = new FcApp(Support);
            using var standIn = new StandIn("5:CAN_1.5.9:1234567");
            Connect(app, standIn);
            // Writes an action just before closing, so the DB has fresh content to close.
            app.Get<Database.LocalFileDbManager>("databaseManager").SaveAction("1234567", "before closing");
            var sw = Stopwatch.StartNew();
            app.Close();
            // The whole shutdown must finish within 10 s.
            Assert.True(sw.ElapsedMilliseconds < 10000, $"closing took {sw.ElapsedMilliseconds} ms");

            // StoredVersion must equal the assembly version cut to three parts
            // (major.minor.build).
            Assert.Equal(typeof(MainForm).Assembly.GetName().Version.ToString(3),
                (string)JObject.Parse(File.ReadAllText(Path.Combine(app.Dir, "UserData", "settings.json")))["StoredVersion"]);
            // the DB file is closed: it can be opened for writing alone
            using (new FileStream(Path.Combine(app.Dir, "UserData", "actions_db.txt"), FileMode.Open, FileAccess.ReadWrite, FileShare.None)) { }
            // Exactly one zip archive must be in Logs.
            string zip = Directory.GetFiles(Path.Combine(app.Dir, "Logs"), "*.zip").Single();
            // Python reads the archive's first entry as UTF-8, replacing bytes it cannot decode.
            var unzip = Process.Start(new ProcessStartInfo("python3", "-c \"import sys,zipfile; z=zipfile.ZipFile(sys.argv[1]); "
                + $"sys.stdout.write(z.read(z.namelist()[0]).decode('utf-8', 'replace'))\" \"{zip}\"") { UseShellExecute = false, RedirectStandardOutput = true });
            string log = unzip.StandardOutput.ReadToEnd();
            unzip.WaitForExit();
            // Both the start of closing and the DB manager's finish must be in the archived log.
            Assert.Contains("MainForm_Closing...", log);
            Assert.Contains("DatabaseManager - done", log);
        }
    }
}
