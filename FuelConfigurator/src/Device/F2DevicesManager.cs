using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace FuelConfigurator.Device
{
    /// <summary>
    /// Devices found on the network, the selected one, and their rows in the devices grid
    /// </summary>
    public class F2DevicesManager
    {
        /// <summary>
        /// Oldest serial numbers beyond this count are dropped from the context menu list.
        /// </summary>
        private const int RECENT_SERIALS_MAX_COUNT = 20;

        /// <summary>
        /// Only writers take this lock. Readers use whatever array the field holds at that moment.
        /// </summary>
        private readonly object devicesLock = new object();

        /// <summary>
        /// Replaced as a whole on every change, so it can be enumerated while the serial thread adds devices
        /// </summary>
        private F2Device[] devices = Array.Empty<F2Device>();

        /// <summary>
        /// Bound to the grid, so it is changed only on the grid's thread (through InvokeOnGrid or
        /// by callers already on it).
        /// </summary>
        private readonly BindingList<F2DeviceWrapper> wrappers = new BindingList<F2DeviceWrapper>();
        private readonly DataGridView dataGridView;
        private readonly ContextMenuStrip recentSerialsContextMenu = new ContextMenuStrip();
        private readonly List<string> recentSerials = new List<string>();

        /// <summary>
        /// Raised when a device is created (may be raised from the serial port thread)
        /// </summary>
        public event EventHandler DevicesAdded;

        /// <param name="dataGridView">Grid of devices: its rows are bound to <see cref="DevicesWrappers"/>,
        /// its context menu shows the recent serial numbers</param>
        public F2DevicesManager(DataGridView dataGridView)
        {
            this.dataGridView = dataGridView;
            this.dataGridView.AutoGenerateColumns = true;
            // Attached before DataSource is set, because setting it generates the columns and each
            // one must get its header as it is added.
            this.dataGridView.ColumnAdded += (_, e) =>
            {
                if (F2DeviceWrapper.HeaderTexts.TryGetValue(e.Column.Name, out string headerText))
                    e.Column.HeaderText = headerText;
            };
            this.dataGridView.DataSource = wrappers;
            this.dataGridView.ContextMenuStrip = recentSerialsContextMenu;
            UpdateRecentSerialsContextMenu();
        }

        /// <summary>
        /// The snapshot current at the call. A later Create or Remove replaces the field and leaves
        /// this array as it was.
        /// </summary>
        public IReadOnlyList<F2Device> Devices => devices;

        /// <summary> Rows of the devices grid, same order as <see cref="Devices"/> </summary>
        public IReadOnlyList<F2DeviceWrapper> DevicesWrappers => wrappers;

        public int Count => devices.Length;

        public F2Device SelectedDevice { get; set; }

        public bool IsDeviceSelected => SelectedDevice != null;

        /// <summary> Address of the selected device, 0 when none </summary>
        public int SelectedAddress => SelectedDevice?.Address ?? 0;

        /// <summary> A device is selected to work with </summary>
        public bool DeviceReady
        {
            get
            {
                if (IsDeviceSelected)
                    return true;

                // Logged on every read while nothing is selected.
                Logging.Logger.Log("DeviceManager: no device selected");
                return false;
            }
        }

        /// <summary>
        /// Devices without a serial number are ignored, so any number of them never count as
        /// duplicates.
        /// </summary>
        public bool IsDevicesWithSameSerialFound => devices
            .Where(x => x.HasSerialNumber)
            .GroupBy(x => x.SerialNumber)
            .Any(x => x.Count() > 1);

        public F2Device Create(int address)
        {
            var device = new F2Device(address);
            lock (devicesLock)
            {
                // A new array is built and swapped in, so a reader already enumerating the old one
                // is not disturbed.
                devices = devices.Append(device).ToArray();
            }
            Logging.Logger.Log($"DeviceManager: created device on address {address}");

            // Asynchronous when called from another thread: the row appears later than the device
            // does in Devices.
            InvokeOnGrid(() =>
            {
                // the device may be removed (Clear) before the grid gets it
                if (IndexOf(device) >= 0)
                    wrappers.Add(new F2DeviceWrapper(device));
            });
            // Raised on the caller's thread, possibly before the grid row exists.
            DevicesAdded?.Invoke(this, EventArgs.Empty);
            return device;
        }

        public void Remove(F2Device device)
        {
            // A null device is ignored. A device not in the list changes nothing in the array.
            if (device == null)
                return;

            lock (devicesLock)
            {
                devices = devices.Where(x => x != device).ToArray();
            }
            // Cleared so the selection never points at a device that is no longer listed.
            if (SelectedDevice == device)
                SelectedDevice = null;

            InvokeOnGrid(() =>
            {
                var wrapper = wrappers.FirstOrDefault(x => x.GetUnderlyingDevice() == device);
                if (wrapper != null)
                    wrappers.Remove(wrapper);
            });
        }

        public void Clear()
        {
            lock (devicesLock)
            {
                devices = Array.Empty<F2Device>();
            }
            SelectedDevice = null;

            InvokeOnGrid(() => wrappers.Clear());
        }

        public F2Device FindByAddress(int address)
        {
            return devices.FirstOrDefault(x => x.Address == address);
        }

        /// <returns>Index of the device, -1 when not found</returns>
        public int FindByAddress(int address, out F2Device device)
        {
            // Copied to a local so the index and the device come from the same array even if the
            // field is replaced meanwhile.
            var currentDevices = devices;
            int index = Array.FindIndex(currentDevices, x => x.Address == address);
            device = index >= 0 ? currentDevices[index] : null;
            return index;
        }

        /// <summary> Device that simulates DRP on the given second address </summary>
        public F2Device FindBySecondAddress(int address)
        {
            // Zero means no second address, so it must not match every device that has none.
            return address == 0 ? null : devices.FirstOrDefault(x => x.second_drp_addr == address);
        }

        /// <summary> Another device answering on the given DRP address (its own or its second one) </summary>
        public F2Device FindByDrpAddress(byte drpAddress, F2Device exceptDevice)
        {
            // The non-zero test keeps DRP address 0 from matching devices that have no second
            // address.
            return devices.FirstOrDefault(x => x != exceptDevice
                && (x.Address == drpAddress || (x.second_drp_addr != 0 && x.second_drp_addr == drpAddress)));
        }

        public F2Device FindBySerial(string serialNumber)
        {
            // Null or empty returns null so it never matches devices that have no serial number.
            return string.IsNullOrEmpty(serialNumber) ? null : devices.FirstOrDefault(x => x.SerialNumber == serialNumber);
        }

        public int IndexOf(F2Device device)
        {
            // Reads the field without the lock, like the other lookups. The result refers to the
            // array current at the call.
            return Array.IndexOf(devices, device);
        }

        /// <summary> Refreshes the grid row of the device </summary>
        public void ResetDeviceBinding(F2Device device)
        {
            // Touches the bound list directly, so call it on the grid's thread.
            for (int i = 0; i < wrappers.Count; i++)
            {
                if (wrappers[i].GetUnderlyingDevice() == device)
                {
                    wrappers.ResetItem(i);
                    return;
                }
            }
        }

        /// <summary> Refreshes the grid row </summary>
        public void ResetIndex(int index)
        {
            // An index outside the grid rows is ignored.
            if (index >= 0 && index < wrappers.Count)
                wrappers.ResetItem(index);
        }

        /// <summary>
        /// Remembers the serial numbers of the found devices and lists the recent ones in the context menu of the grid:
        /// the found ones are checked, a click copies the serial number
        /// </summary>
        public void UpdateRecentSerialsContextMenu()
        {
            // Walking in reverse and inserting at the front leaves the found serials on top in
            // device order. Devices A,B with list [C,A] give [B,C,A], then [A,B,C]. Removing first
            // keeps each serial once.
            foreach (var device in devices.Where(x => x.HasSerialNumber).Reverse())
            {
                recentSerials.Remove(device.SerialNumber);
                recentSerials.Insert(0, device.SerialNumber);
            }
            if (recentSerials.Count > RECENT_SERIALS_MAX_COUNT)
                recentSerials.RemoveRange(RECENT_SERIALS_MAX_COUNT, recentSerials.Count - RECENT_SERIALS_MAX_COUNT);

            recentSerialsContextMenu.Items.Clear();
            recentSerialsContextMenu.Items.Add(new ToolStripLabel("- Нещодавні серійні номери -") { Enabled = false });
            if (recentSerials.Count == 0)
            {
                recentSerialsContextMenu.Items.Add(new ToolStripMenuItem("- немає -") { Enabled = false });
                return;
            }

            foreach (var serial in recentSerials)
            {
                // The lambda captures this iteration's serial, so each item copies its own number.
                recentSerialsContextMenu.Items.Add(new ToolStripMenuItem(serial, null, (_, _) => Clipboard.SetText(serial))
                {
                    Checked = FindBySerial(serial) != null,
                    ToolTipText = "Копіювати серійний номер",
                });
            }
        }

        private void InvokeOnGrid(Action action)
        {
            // BeginInvoke on a disposed control throws. Updates after the grid is gone are
            // dropped.
            if (dataGridView.IsDisposed)
                return;

            // Queued updates run in the order they were posted, so a Create followed by a Clear
            // leaves the grid empty.
            if (dataGridView.InvokeRequired)
                dataGridView.BeginInvoke(action);
            else
                action();
        }
    }

    /// <summary>
    /// Row of the devices grid: the grid makes its columns from these properties (in this order);
    /// the columns from IsShownInChart on are editable
    /// </summary>
    public class F2DeviceWrapper
    {
        /// <summary>
        /// Shown instead of values that are missing or not valid.
        /// </summary>
        private const string NO_DATA = "-";

        /// <summary>
        /// Column headers by property name (a DisplayName attribute would change the column name under Mono)
        /// </summary>
        internal static readonly Dictionary<string, string> HeaderTexts = new Dictionary<string, string>
        {
            [nameof(Address)] = "Адреса",
            [nameof(SerialNumber)] = "Серійний номер",
            [nameof(Firmware)] = "Прошивка",
            [nameof(Flowrate)] = "Потік, л/год",
            [nameof(VolumeFromStart)] = "Від запуску, л",
            [nameof(VolumeTotal)] = "Загалом, л",
            [nameof(IsShownInChart)] = "Графік",
            [nameof(ChartGroup)] = "Група",
        };

        private readonly F2Device device;

        public F2DeviceWrapper(F2Device device)
        {
            this.device = device;
        }

        public F2Device GetUnderlyingDevice() => device;

        /// <summary>
        /// Lost or firmware-disabled devices show NO_DATA instead of stale numbers.
        /// </summary>
        private bool IsLost => device.IsLongTimeSinceLastUpdate;

        public int Address => device.Address;

        /// <summary> "!" marks a device with data still missing </summary>
        public string SerialNumber => (device.HasAllData ? "" : "!") + device.SerialNumber;

        public string Firmware => device.FirmwareString ?? NO_DATA;

        /// <summary>
        /// Values are computed on each read. The grid shows new ones only after ResetItem.
        /// </summary>
        public string Flowrate => IsLost || device.IsDisabledByFirmware
            ? NO_DATA
            : (F2Device.UseAssumedFlowrate ? device.MappedAssumedFlowrate : device.Flowrate).ToString("F2");

        public string VolumeFromStart => IsLost || device.IsDisabledByFirmware
            ? NO_DATA
            : device.VolumeFromStart.ToString("F2");

        public string VolumeTotal => IsLost || device.IsDisabledByFirmware
            ? NO_DATA
            : device.VolumeTotal.ToString("F2");

        public bool IsShownInChart
        {
            get => device.IsShownInChart;
            // Grid edits go straight to the device.
            set => device.IsShownInChart = value;
        }

        public int ChartGroup
        {
            get => device.ChartGroup;
            set => device.ChartGroup = value;
        }
    }
}
