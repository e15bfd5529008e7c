// STAND-IN for System.IO.Ports (not the real library).
// Mono's System.IO.Ports.SerialPort never raises DataReceived and fails on a pseudo terminal (pty),
// so Fenvato.SerialPortHandler is built against this small replacement instead. It has only the members
// that SerialPortHandler calls: it opens the device file (e.g. /dev/ttyUSB0 or a pty), puts the line into
// raw mode with `stty`, reads it on its own thread and raises DataReceived when bytes arrive; Close stops
// the reading. It works only where `stty` exists (Linux), not on Windows.
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace System.IO.Ports
{
    public enum Parity
    {
        None,
        Odd,
        Even
    }

    public enum SerialData
    {
        Chars = 1,
        Eof = 2
    }

    public class SerialDataReceivedEventArgs : EventArgs
    {
        internal SerialDataReceivedEventArgs(SerialData eventType)
        {
            EventType = eventType;
        }

        public SerialData EventType { get; private set; }
    }

    public delegate void SerialDataReceivedEventHandler(object sender, SerialDataReceivedEventArgs e);

    public class SerialPort : IDisposable
    {
        private readonly string _portName;
        private readonly int _baudRate;
        private readonly Parity _parity;
        private readonly int _dataBits;

        private readonly Queue<byte> _received = new Queue<byte>();
        private FileStream _readStream;
        private FileStream _writeStream;
        private Thread _reader;
        private volatile bool _stopReading;

        public event SerialDataReceivedEventHandler DataReceived;

        public SerialPort(string portName, int baudRate, Parity parity, int dataBits)
        {
            _portName = portName;
            _baudRate = baudRate;
            _parity = parity;
            _dataBits = dataBits;
        }

        public bool IsOpen => _readStream != null;

        public int BytesToRead
        {
            get
            {
                lock (_received)
                    return _received.Count;
            }
        }

        /// <summary>
        /// Opens the device file. Throws UnauthorizedAccessException or IOException (FileNotFoundException...)
        /// when the port can't be opened, as the real SerialPort does.
        /// </summary>
        public void Open()
        {
            if (IsOpen)
                throw new InvalidOperationException("The port is already open.");

            var readStream = new FileStream(_portName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite, 1);
            FileStream writeStream;
            try
            {
                writeStream = new FileStream(_portName, FileMode.Open, FileAccess.Write, FileShare.ReadWrite, 1);
                SetRawMode();
            }
            catch
            {
                readStream.Dispose();
                throw;
            }

            _readStream = readStream;
            _writeStream = writeStream;
            _stopReading = false;
            _reader = new Thread(ReadLoop) { IsBackground = true, Name = "SerialPort reader " + _portName };
            _reader.Start();
        }

        // raw 8N1 line; "min 0 time 1": a read returns after 0.1 s without data, so the reader sees Close
        private void SetRawMode()
        {
            string parity = _parity == Parity.None ? "-parenb" : _parity == Parity.Odd ? "parenb parodd" : "parenb -parodd";
            var info = new ProcessStartInfo("stty", $"-F {_portName} raw -echo {parity} cs{_dataBits} min 0 time 1 {_baudRate}")
            {
                UseShellExecute = false,
                RedirectStandardError = true,
                CreateNoWindow = true
            };
            using (var stty = Process.Start(info))
            {
                string error = stty.StandardError.ReadToEnd();
                stty.WaitForExit();
                if (stty.ExitCode != 0)
                    throw new IOException($"Can't set up the port {_portName}: {error.Trim()}");
            }
        }

        private void ReadLoop()
        {
            var buffer = new byte[4096];
            while (!_stopReading)
            {
                int count;
                try
                {
                    count = _readStream.Read(buffer, 0, buffer.Length);
                }
                catch (Exception) // device gone (e.g. the other side of the pty closed) or stream closed
                {
                    return;
                }

                if (count == 0)
                {
                    Thread.Sleep(10);
                    continue;
                }

                lock (_received)
                {
                    for (int i = 0; i < count; i++)
                        _received.Enqueue(buffer[i]);
                    Monitor.PulseAll(_received);
                }
                if (!_stopReading)
                    DataReceived?.Invoke(this, new SerialDataReceivedEventArgs(SerialData.Chars));
            }
        }

        /// <summary>
        /// Reads up to count received bytes; waits until at least one byte is there (or the port is closed).
        /// </summary>
        public int Read(byte[] buffer, int offset, int count)
        {
            if (!IsOpen)
                throw new InvalidOperationException("The port is closed.");

            lock (_received)
            {
                while (_received.Count == 0 && IsOpen)
                    Monitor.Wait(_received, 100);

                int n = Math.Min(count, _received.Count);
                for (int i = 0; i < n; i++)
                    buffer[offset + i] = _received.Dequeue();
                return n;
            }
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            if (!IsOpen)
                throw new InvalidOperationException("The port is closed.");

            _writeStream.Write(buffer, offset, count);
            _writeStream.Flush();
        }

        public void Close()
        {
            if (!IsOpen)
                return;

            _stopReading = true;
            if (_reader != Thread.CurrentThread)
                _reader.Join(1000);

            try
            {
                _readStream.Dispose();
                _writeStream.Dispose(); // flushes: fails when the device is gone
            }
            catch (IOException)
            {
            }
            _readStream = null;
            _writeStream = null;
            lock (_received)
            {
                _received.Clear();
                Monitor.PulseAll(_received);
            }
        }

        public void Dispose()
        {
            Close();
        }
    }
}
