using System;
using System.Collections.Generic;
using System.Text;
using Fenvato.PopUpWindows;

namespace FuelConfigurator.Device
{
    /// <summary>
    /// Checks the firmware of the found devices against <see cref="KnownDeviceFirmwares"/>
    /// </summary>
    internal static class FirmwareChecker
    {
        /// <summary>
        /// Logs every device with unknown, test or outdated firmware and tells the user about them once
        /// </summary>
        /// <returns>true when all devices have the latest known firmware</returns>
        public static bool CheckDevices(IEnumerable<F2Device> devices)
        {
            var stringBuilder = new StringBuilder();

            foreach (var device in devices)
            {
                // Only the first problem of a device is reported.
                string problem = CheckDevice(device);
                if (problem == null)
                    continue;

                Logging.Logger.Log($"FirmwareChecker: {device} '{device.FirmwareString}' - {problem}");
                stringBuilder.AppendLine($"{device}:  {problem}");
            }

            // No dialog when every device passes, including when there are no devices.
            if (stringBuilder.Length == 0)
                return true;

            // One dialog lists all devices with problems.
            MessageBoxPresets.ShowWarning(stringBuilder.ToString(), "Перевірка прошивки", System.Windows.Forms.MessageBoxButtons.OK);
            return false;
        }

        /// <returns>Description of the problem, null when the firmware is the latest known</returns>
        private static string CheckDevice(F2Device device)
        {
            // The order matters: later checks use FirmwareType and FirmwareVersion, which mean
            // nothing without a firmware string.
            if (string.IsNullOrEmpty(device.FirmwareString))
                return "прошивку не отримано, пристрій вимкнено";

            if (device.FirmwareVersion == null || !KnownDeviceFirmwares.IsKnownFirmwareType(device.FirmwareType))
                return $"невідома прошивка '{device.FirmwareString}', пристрій вимкнено";

            if (KnownDeviceFirmwares.IsTestFirmware(device.FirmwareType))
                return $"тестова прошивка '{device.FirmwareString}'";

            if (!KnownDeviceFirmwares.IsLatestFirmwareVersion(device.FirmwareType, device.FirmwareVersion))
            {
                Version latest = KnownDeviceFirmwares.GetLatestVersionFor(device.FirmwareType);
                if (device.FirmwareVersion < latest)
                    return $"прошивка {device.FirmwareString} застаріла, доступна {device.FirmwareType.ToUpper()}_{latest.ToString(3)}";

                // Firmware newer than any known one also makes CheckDevices return false.
                return $"прошивка {device.FirmwareString} новіша за відомі програмі ({latest.ToString(3)})";
            }

            return null;
        }
    }
}
