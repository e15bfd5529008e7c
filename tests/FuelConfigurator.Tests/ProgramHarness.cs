using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using FuelConfigurator.Login;
using Newtonsoft.Json.Linq;

namespace FuelConfigurator.Tests
{
    /// <summary>
    /// The program as Program.Main starts it: a MainForm on its own STA thread with its message loop,
    /// in a fresh working folder (UserData/, Logs/). An access level, when given, is a session that passed
    /// the check: its auth file is written before the program starts.
    /// </summary>
    internal sealed class FcApp : IDisposable
    {
        /// <summary>
        /// A unique folder per instance, so parallel or successive apps never share UserData or
        /// Logs.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "fc_app_" + Guid.NewGuid().ToString("N"));
        public MainForm Form { get; private set; }
        private readonly Thread _ui;
        private readonly string _oldDir = Environment.CurrentDirectory;

        public FcApp(LocalLoginManager.AccessLevel? level = null, DateTime? authCreated = null, string settingsJson = null)
        {
            Directory.CreateDirectory(Path.Combine(Dir, "UserData"));
            // Written before the UI thread starts, so MainForm finds the session when it loads.
            if (level != null)
                File.WriteAllText(Path.Combine(Dir, "UserData", "auth.json"), new JObject
                {
                    ["AccessLevel"] = (int)level.Value,
                    ["Created"] = authCreated ?? DateTime.Now,
                }.ToString());
            if (settingsJson != null)
                File.WriteAllText(Path.Combine(Dir, "UserData", "settings.json"), settingsJson);
            // The program uses relative paths, so it is given the fresh folder as its working
            // directory.
            Environment.CurrentDirectory = Dir;

            var ready = new ManualResetEventSlim();
            Exception error = null;
            // error is assigned before ready is set, so it is visible once the wait returns.
            _ui = new Thread(() =>
            {
                try
                {
                    // Mono posts every await's continuation through one static control, made on the thread that first
                    // used the WinForms sync context: point it at this UI thread (the one of an earlier app is gone)
                    _ = WindowsFormsSynchronizationContext.AutoInstall;
                    var invoker = new Control();
                    invoker.CreateControl();
                    // A private Mono field, set through reflection; where it does not exist,
                    // GetField returns null and the start fails.
                    typeof(WindowsFormsSynchronizationContext).GetField("invoke_control", BindingFlags.Static | BindingFlags.NonPublic)
                        .SetValue(null, invoker);
                    Form = new MainForm();
                    Form.Shown += (_, _) => ready.Set();
                    Application.Run(Form);
                }
                catch (Exception e) { error = e; ready.Set(); }
            });
            // WinForms needs a single-threaded apartment thread.
            _ui.SetApartmentState(ApartmentState.STA);
            // A background thread, so a UI thread that never ends cannot keep the test process
            // alive.
            _ui.IsBackground = true;
            _ui.Start();
            if (!ready.Wait(TimeSpan.FromSeconds(30)))
                throw new TimeoutException("MainForm did not show");
            if (error != null)
                throw new Exception("MainForm failed to start", error);
        }

        // ----- running code on the UI thread
        public T Do<T>(Func<T> f) => (T)Form.Invoke(f);
        /// <summary>
        /// Invoke blocks until the action has run on the UI thread; Post does not wait.
        /// </summary>
        public void Do(Action a) => Form.Invoke(a);
        /// <summary>Starts a on the UI thread without waiting (for actions that open modal dialogs).</summary>
        public void Post(Action a) => Form.BeginInvoke(a);

        // ----- MainForm's private parts, by name
        public object Get(string name)
        {
            // Private members of base classes are not returned through a derived type, so each
            // type in the chain is asked in turn.
            for (var t = Form.GetType(); t != null; t = t.BaseType)
            {
                var f = t.GetField(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                if (f != null) return f.GetValue(Form);
                var p = t.GetProperty(name, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                if (p != null) return p.GetValue(Form);
            }
            throw new MissingMemberException(Form.GetType().Name, name);
        }
        public T Get<T>(string name) => (T)Get(name);
        /// <summary>
        /// Runs through Do, so the method executes on the UI thread.
        /// </summary>
        public object Call(string method, params object[] args)
            => Do(() => Form.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .Invoke(Form, args));

        /// <summary>Clicks a control of the form as the user does (the wired handler runs); does not wait for it.</summary>
        public void Click(string controlName) => Post(() => Get<Button>(controlName).PerformClick());
        /// <summary>Clicks and waits until the handler has returned (for handlers that open no dialog).</summary>
        public void ClickAndWait(string controlName) => Do(() => Get<Button>(controlName).PerformClick());

        /// <summary>Picks the stand-in's port in the COM list (once the start has filled it, or that fill would replace
        /// the port) and presses Connect, which scans; does not wait for the scan.</summary>
        public void Connect(StandIn standIn)
        {
            WaitFor(() => Do(() => Get<ComboBox>("cmbComList").Items.Count > 0 && Get<Button>("btComRefresh").Enabled), 10000, "COM list");
            Do(() =>
            {
                var list = Get<ComboBox>("cmbComList");
                list.Items.Clear();
                list.Items.Add(standIn.Port);
                list.SelectedIndex = 0;
            });
            Click("btComConnect");
        }

        /// <summary>Waits for the end of a scan that found devices; the firmware warnings it shows are answered.</summary>
        public void WaitScan(int devices)
            => WaitFor(() =>
            {
                // Each poll closes at most one message box, so several warnings are answered over
                // several polls.
                var box = Do(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible && f.GetType().Name.Contains("MessageBox")));
                if (box != null)
                    Do(() => Ui.Click(box, "OK"));
                // The scan has ended only when the count shows, the scan button is enabled again
                // and auto update runs.
                return Do(() => Get<Label>("labelAvailableDevices").Text.StartsWith($"Доступні пристрої: {devices}")
                    && Get<Button>("btScan485").Enabled && Get<System.Windows.Forms.Timer>("timerAutoUpdate").Enabled);
            }, 60000, "scan");

        /// <summary>Holds Shift for Control.ModifierKeys (Mono's X11 keyboard state) while a runs.</summary>
        public void WithShift(Action a)
        {
            SetShift(true);
            try { a(); }
            finally { SetShift(false); }
        }
        public static void SetShift(bool down)
        {
            var x11 = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUIX11");
            var keyboard = x11.GetField("Keyboard", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).GetValue(null);
            var table = (byte[])keyboard.GetType().GetField("key_state_table", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(keyboard);
            // The high bit 0x80 marks the key as down; the table is indexed by the key code.
            table[(int)Keys.ShiftKey] = (byte)(down ? 0x80 : 0);
        }

        // ----- dialogs
        /// <summary>Waits for a modal dialog (other than the main window) and returns it.</summary>
        public Form WaitDialog(int timeoutMs = 10000)
        {
            Form found = null;
            // The last matching form is taken, so of nested dialogs the newest one is answered.
            WaitFor(() => (found = Do(() => Application.OpenForms.Cast<Form>().LastOrDefault(f => f != Form && f.Visible && f.Modal))) != null,
                timeoutMs, "no dialog shown");
            return found;
        }
        /// <summary>Waits for a modal dialog and passes it to answer on the UI thread.</summary>
        public void Answer(Action<Form> answer, int timeoutMs = 10000)
        {
            var dialog = WaitDialog(timeoutMs);
            // Posted, so an answer that opens another modal dialog does not block the test thread.
            Post(() => answer(dialog));
        }
        /// <summary>Text of a dialog: its title and all its labels (Mono's message box draws its text itself).</summary>
        public string TextOf(Form dialog)
            => Do(() => dialog.Text + "\n" + string.Join("\n", Ui.All(dialog).Select(c => c.Text)) + "\n"
                + dialog.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(dialog));

        /// <summary>
        /// The condition runs on the caller's thread, so callers wrap UI access in Do.
        /// </summary>
        public static void WaitFor(Func<bool> condition, int timeoutMs = 10000, string what = "condition")
        {
            var sw = Stopwatch.StartNew();
            while (!condition())
            {
                // The timeout is checked only after a failed try, so the condition is always tried
                // at least once.
                if (sw.ElapsedMilliseconds > timeoutMs)
                    throw new TimeoutException("timed out waiting for " + what);
                Thread.Sleep(50);
            }
        }

        /// <summary>The program's log; the serial thread may add lines while it is read, so a failed read is retried.</summary>
        public string Log
        {
            get
            {
                // Up to 21 reads: the 21st failure is no longer caught and propagates.
                for (int i = 0; ; i++)
                    try { return string.Join("\n", Logging.Logger.GetLogStrings().ToArray()); }
                    catch (InvalidOperationException) when (i < 20) { Thread.Sleep(10); }
            }
        }

        /// <summary>Closes the dialogs still open (a failed test may leave one), then the main window.</summary>
        public void Close()
        {
            if (Form != null && !Form.IsDisposed)
                Post(() =>
                {
                    // Newest dialogs close first, so no dialog is closed while one opened above it
                    // is still running.
                    foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f != Form && f.Modal).Reverse().ToArray())
                        dialog.Close();
                    // Queued after the dialogs' modal loops have unwound, so the main window
                    // closes last.
                    Form.BeginInvoke((Action)Form.Close);
                });
            if (!_ui.Join(TimeSpan.FromSeconds(20)))
                throw new TimeoutException("MainForm did not close");
        }

        public void Dispose()
        {
            // Tests that already called Close leave the thread finished, and nothing is done
            // twice.
            try { if (_ui.IsAlive) Close(); }
            catch (TimeoutException e)
            {
                Console.WriteLine(e.Message); // not thrown here: it would hide the test's own failure (C1 and X1 test closing)
            }
            finally
            {
                // the folder stays (build-and-test.sh gives each class its own TMPDIR): Mono's file dialogs keep
                // the last folder and fail in one that is gone
                Environment.CurrentDirectory = _oldDir;
            }
        }
    }

    /// <summary>The F2 flowmeter stand-in (stubs/f2-flowmeter-standin.py) on a pty linked as /dev/ttyUSB&lt;N&gt;.</summary>
    internal sealed class StandIn : IDisposable
    {
        /// <summary>
        /// Each test process starts at its own offset, 3 numbers apart. For example, pid 1234 gives
        /// 1234 % 60 = 34 and 20 + 102 = 122, so the first port is /dev/ttyUSB123.
        /// </summary>
        private static int _next = 20 + Process.GetCurrentProcess().Id % 60 * 3;
        private readonly Process _process;
        private readonly string _stateFile = Path.Combine(Path.GetTempPath(), "fc_state_" + Guid.NewGuid().ToString("N") + ".json");
        public readonly string Port;

        public static string RepoRoot
        {
            get
            {
                var dir = new DirectoryInfo(Path.GetDirectoryName(typeof(StandIn).Assembly.Location));
                // The solution file must be in some ancestor folder of the test assembly.
                while (!File.Exists(Path.Combine(dir.FullName, "FuelConfigurator.slnx")))
                    dir = dir.Parent;
                return dir.FullName;
            }
        }

        /// <param name="devices">ADDRESS:FIRMWARE:SERIAL[:key=value,...] each; none = the stand-in's default set</param>
        public StandIn(params string[] devices)
        {
            int n = Interlocked.Increment(ref _next);
            Port = "/dev/ttyUSB" + n;
            string args = $"\"{Path.Combine(RepoRoot, "stubs", "f2-flowmeter-standin.py")}\" -n {n} --state-file \"{_stateFile}\""
                + string.Concat(devices.Select(d => " --device " + d));
            _process = Process.Start(new ProcessStartInfo("python3", args)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            });
            _process.OutputDataReceived += (_, _) => { };
            _process.BeginOutputReadLine();
            FcApp.WaitFor(() => File.Exists(Port) && File.Exists(_stateFile), 10000, "the stand-in's port");
        }

        /// <summary>A control line: mute ADDR [S], unmute ADDR, flow ADDR LPH [LPH2], power ADDR, rfid ADDR V, drp ADDR on|off.</summary>
        public void Send(string line)
        {
            _process.StandardInput.WriteLine(line);
            _process.StandardInput.Flush();
            Thread.Sleep(200);
        }

        public JObject State()
        {
            // The file may be mid-rewrite and fail to read or parse; up to 21 tries are made.
            for (int i = 0; ; i++)
                try { return JObject.Parse(File.ReadAllText(_stateFile)); }
                catch (Exception) when (i < 20) { Thread.Sleep(50); }
        }

        /// <summary>The state of the device now at address (null when none).</summary>
        public JObject Device(int address)
            => State()["devices"].Cast<JObject>().FirstOrDefault(d => (int)d["address"] == address);

        public void Dispose()
        {
            try
            {
                if (!_process.HasExited)
                {
                    _process.StandardInput.WriteLine("quit");
                    _process.StandardInput.Flush();
                    if (!_process.WaitForExit(3000))
                        _process.Kill();
                }
            }
            catch (Exception) { }
            try { File.Delete(_stateFile); } catch (IOException) { }
        }
    }
}
