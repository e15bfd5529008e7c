extern alias PortsStub;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

// Forms are shown by the tests: run them one at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FuelConfigurator.Tests
{
    /// <summary>Runs code on its own STA thread and answers the dialogs it opens.</summary>
    internal static class Ui
    {
        public static void RunSta(Action action)
        {
            Exception error = null;
            var thread = new Thread(() => { try { action(); } catch (Exception e) { error = e; } });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            // An unanswered modal dialog blocks forever; after the timeout the thread keeps
            // running, but the test fails.
            if (!thread.Join(TimeSpan.FromSeconds(30)))
                throw new TimeoutException("UI test hangs (a dialog was not answered?)");
            // Rethrown on the test thread with the original stack trace.
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
        }

        /// <summary>When the next modal dialog is shown on this thread, passes it to answer.</summary>
        public static void OnDialog(Action<Form> answer)
        {
            // Call before the code that shows the dialog, on the same STA thread.
            var timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += (_, _) =>
            {
                // The newest visible modal form is the one just opened. This timer ticks only
                // while this thread pumps messages, which the dialog's own modal loop does.
                var form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible);
                if (form == null)
                    return;
                // Stop before answering, so a tick during answer (which may open another dialog)
                // cannot answer the same form twice.
                timer.Stop();
                timer.Dispose();
                answer(form);
            };
            timer.Start();
        }

        public static IEnumerable<Control> All(Control parent)
            => parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        public static T Find<T>(Control parent, Func<T, bool> match = null) where T : Control
            => All(parent).OfType<T>().First(c => match == null || match(c));

        /// <summary>
        /// First throws when no visible button has this text.
        /// </summary>
        public static void Click(Form form, string buttonText)
            => Find<Button>(form, b => b.Text == buttonText && b.Visible).PerformClick();

        /// <summary>
        /// OnKeyDown is protected, so reflection raises KeyDown without focus or a message loop.
        /// </summary>
        public static void PressEnter(Control control)
            => typeof(Control).GetMethod("OnKeyDown", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(control, new object[] { new KeyEventArgs(Keys.Return) });
    }

    /// <summary>A pair of linked pseudo terminals made by socat: A for the code under test, B for the test.</summary>
    internal sealed class PtyPair : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "fc_pty_" + Guid.NewGuid().ToString("N"));
        private readonly Process _socat;
        private readonly PortsStub::System.IO.Ports.SerialPort _peer;
        private readonly List<byte> _peerReceived = new List<byte>();

        public string A => Path.Combine(_dir, "a");
        public string B => Path.Combine(_dir, "b");

        public PtyPair()
        {
            Directory.CreateDirectory(_dir);
            _socat = Process.Start(new ProcessStartInfo("socat", $"pty,raw,echo=0,link={A} pty,raw,echo=0,link={B}") { UseShellExecute = false });
            var sw = Stopwatch.StartNew();
            // socat makes the links asynchronously; after 5 s the loop gives up and opening B
            // below decides.
            while (!(File.Exists(A) && File.Exists(B)) && sw.ElapsedMilliseconds < 5000)
                Thread.Sleep(20);
            _peer = new PortsStub::System.IO.Ports.SerialPort(B, 9600, PortsStub::System.IO.Ports.Parity.None, 8);
            _peer.DataReceived += (_, _) =>
            {
                var buf = new byte[_peer.BytesToRead];
                // Only the n bytes actually read are kept.
                int n = _peer.Read(buf, 0, buf.Length);
                lock (_peerReceived)
                    _peerReceived.AddRange(buf.Take(n));
            };
            _peer.Open();
        }

        /// <summary>Bytes that arrived at B; waits until count bytes came (or the timeout), then a little more for extras.</summary>
        public byte[] PeerReceived(int count, int timeoutMs = 3000)
        {
            var sw = Stopwatch.StartNew();
            while (sw.ElapsedMilliseconds < timeoutMs)
            {
                lock (_peerReceived)
                    if (_peerReceived.Count >= count)
                        break;
                Thread.Sleep(10);
            }
            // Waits longer so that bytes beyond count also show up.
            Thread.Sleep(150);
            lock (_peerReceived)
                return _peerReceived.ToArray();
        }

        public void PeerWrite(params byte[] data) => _peer.Write(data, 0, data.Length);

        /// <summary>Ends socat: the pty A is then gone for whoever has it open.</summary>
        public void Unplug()
        {
            _peer.Close();
            if (!_socat.HasExited)
            {
                _socat.Kill();
                _socat.WaitForExit();
            }
        }

        public void Dispose()
        {
            Unplug();
            Directory.Delete(_dir, true);
        }
    }
}
