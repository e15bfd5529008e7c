/*
 * Maps firmware type names to the latest known firmware version and answers lookups against that
 * table, uppercasing the type first so lookups ignore case.
 */
using System;
using System.Collections.Generic;

namespace FuelConfigurator.Device
{
    internal static class KnownDeviceFirmwares
    {
        private static readonly Dictionary<string, Version> knownData
            = new Dictionary<string, Version>()
                {
                    { "RS", new Version(1, 5, 9, 0) },
                    { "CAN", new Version(1, 5, 9, 0) },
                    { "DCAN", new Version(1, 5, 9, 0) }
                };

        /// <summary>
        /// True when ToUpper changes the string, meaning it contains a lowercase letter, as in "rs"
        /// or "Can"; "RS" is not a test firmware.
        /// </summary>
        internal static bool IsTestFirmware(string firmwareType)
        {
            return firmwareType.ToUpper().Equals(firmwareType) == false;
        }

        internal static bool IsKnownFirmwareType(string firmwareType)
        {
            return knownData.ContainsKey(firmwareType.ToUpper());
        }

        internal static bool TryGetLatestVersionFor(string firmwareType, out Version version)
        {
            return knownData.TryGetValue(firmwareType.ToUpper(), out version);
        }

        /// <summary>
        /// Version equality compares every component, so a different version, or an unknown type,
        /// gives false.
        /// </summary>
        internal static bool IsLatestFirmwareVersion(string firmwareType, Version firmwareVersion)
        {
            Version latestVersion;
            return TryGetLatestVersionFor(firmwareType.ToUpper(), out latestVersion)
                && latestVersion == firmwareVersion;
        }

        internal static Version GetLatestVersionFor(string firmwareType)
        {
            // Throws KeyNotFoundException for an unknown type, which TryGetLatestVersionFor
            // avoids.
            return knownData[firmwareType.ToUpper()];
        }
    }
}
