namespace FuelConfigurator.Logging
{
    /// <summary>
    /// Problems that LogAnalyzer looks for in the log
    /// </summary>
    public enum LogAnalyzeType
    {
        /// <summary>
        /// LogAnalyzer casts the chosen list index back to this enum, so values must stay 0..n-1 in
        /// declaration order.
        /// </summary>
        F2DeviceNotFound,
        F2DeviceDataMissing,
        F2DeviceHasSerialMark,
        F2DeviceSettingsMissing,
        F2DeviceBecomeUnavailable,
        F2DeviceWrongVolume,
    }
}
