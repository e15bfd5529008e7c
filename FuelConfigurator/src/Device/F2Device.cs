using System;
using System.Diagnostics;
using System.Text.RegularExpressions;

namespace FuelConfigurator.Device
{
    /// <summary>
    /// F2 flowmeter on the RS-485 network: the data read from it by <see cref="F2CommunicationHandler"/>
    /// and the features its firmware (<see cref="FirmwareString"/>, e.g. "CAN_1.5.9") supports
    /// </summary>
    public class F2Device
    {
        #region Constants

        /// <summary>
        /// Device that did not answer for this time is shown as lost and rediscovered
        /// </summary>
        public const int LOST_DEVICE_TIMEOUT_MS = 10_000;

        private static readonly Regex firmwareRegex = new Regex(@"^([A-Za-z]+)_(\d+)\.(\d+)(?:\.(\d+))?(?:\.(\d+))?");

        private static readonly Version VERSION_REALTIME_TEST = new Version(1, 5, 6, 0);
        /// <summary>
        /// Only this exact version of CAN firmware has the bug. DCAN_1.5.7 and CAN_1.5.8 do not.
        /// </summary>
        private static readonly Version VERSION_ADDRESS_BUG = new Version(1, 5, 7, 0);
        private static readonly Version VERSION_NEW_ADDRESS_COMMAND = new Version(1, 5, 8, 0);

        #endregion

        /// <summary>
        /// Flow on the main tab (chart, grid): assumed (from impulse times) or calibrated (from the device)
        /// </summary>
        public static bool UseAssumedFlowrate;

        #region Identity and UI state

        public int Address { get; set; }
        public string SerialNumber { get; set; } = string.Empty;

        private string _firmwareString;
        private string _firmwareType;
        private Version _firmwareVersion;

        /// <summary>
        /// Firmware as the device reports it, e.g. "RS_1.5.6", "CAN_1.5.9", "DCAN_1.5.9".
        /// null - not received yet, empty - not received after all tries or not parsed
        /// </summary>
        public string FirmwareString
        {
            get => _firmwareString;
            set
            {
                // Cleared first, so a string that does not parse never keeps the type and version
                // of the previous firmware.
                _firmwareType = string.Empty;
                _firmwareVersion = null;

                // the string is set last: the scan takes a received firmware (HasFirmwareVersion) as parsed
                Match match = firmwareRegex.Match(value ?? string.Empty);
                if (match.Success)
                {
                    _firmwareType = match.Groups[1].Value;
                    _firmwareVersion = new Version(
                        int.Parse(match.Groups[2].Value),
                        int.Parse(match.Groups[3].Value),
                        match.Groups[4].Success ? int.Parse(match.Groups[4].Value) : 0,
                        match.Groups[5].Success ? int.Parse(match.Groups[5].Value) : 0);
                }
                _firmwareString = value;
            }
        }

        /// <summary> Firmware type as reported ("RS", "CAN", "DCAN"; lower case - test firmware), empty when unknown </summary>
        public string FirmwareType => _firmwareType ?? string.Empty;

        /// <summary> Firmware version (major.minor.build.0), null when unknown </summary>
        public Version FirmwareVersion => _firmwareVersion;

        public bool IsShownInChart { get; set; } = true;

        /// <summary> Chart group, 0 - no group </summary>
        public int ChartGroup { get; set; }

        public bool HasUnsavedChanges { get; set; }

        public readonly Stopwatch timeSinceLastUpdate = Stopwatch.StartNew();
        public readonly Stopwatch timeSinceLastVolUpdate = Stopwatch.StartNew();

        #endregion

        #region Read data flags

        public bool GeneralDataPresent;
        public bool HasFlowmapPart1;
        public bool HasFlowmapPart2;
        public bool HasFlowmapPart3;
        public bool HasLimitSettingsData;
        public bool HasCanParamsData;
        public bool HasAlternateDrpOptions;
        public bool HasUniqueID;

        private bool _hasDcamModeData;
        private bool _hasDcamVolumeCorrectionData;

        /// <summary> Always true for single camera devices: they have no DCAM mode to read </summary>
        public bool HasDcamModeData
        {
            get => !IsDoubleCamDevice || _hasDcamModeData;
            set => _hasDcamModeData = value;
        }

        /// <summary> Always true for devices without volume correction: they have nothing to read </summary>
        public bool HasDcamVolumeCorrectionData
        {
            get => !IsDoubleCamDevice || !HasFeatureDoubleCalibratedFlowrates || _hasDcamVolumeCorrectionData;
            set => _hasDcamVolumeCorrectionData = value;
        }

        public bool HasSerialNumber => !string.IsNullOrEmpty(SerialNumber);

        /// <summary> Serial number not set by the maker: the unprogrammed memory is read as dots (see CMD_READ_SERIAL) </summary>
        public bool IsDefaultSerialNumber => !HasSerialNumber || SerialNumber.Trim('.', '0', ' ').Length == 0;

        /// <summary> Firmware answer received (maybe empty, see <see cref="FirmwareString"/>) </summary>
        public bool HasFirmwareVersion => FirmwareString != null;

        /// <summary>
        /// The flowmap counts as read only when all three parts have arrived.
        /// </summary>
        public bool HasFlowmapData => HasFlowmapPart1 && HasFlowmapPart2 && HasFlowmapPart3;

        /// <summary>
        /// Everything that is re-asked when missing (see AskOneDeviceWithMissingData) is present;
        /// for a device disabled by firmware nothing else is asked
        /// </summary>
        public bool HasAllData => HasFirmwareVersion
            && (IsDisabledByFirmware
                || (HasLimitSettingsData && HasFlowmapData && HasCanParamsData && HasUniqueID
                    && HasDcamModeData && HasAlternateDrpOptions));

        /// <summary>
        /// Strictly more than the timeout. The stopwatch runs from creation, so a device never
        /// updated counts as lost after 10 s.
        /// </summary>
        public bool IsLongTimeSinceLastUpdate => timeSinceLastUpdate.ElapsedMilliseconds > LOST_DEVICE_TIMEOUT_MS;

        #endregion

        #region Firmware features

        /// <summary> Firmware is empty or of an unknown type: the device is not asked for data </summary>
        public bool IsDisabledByFirmware => string.IsNullOrEmpty(FirmwareString)
            || FirmwareVersion == null
            || !KnownDeviceFirmwares.IsKnownFirmwareType(FirmwareType);

        /// <summary>
        /// False for disabled firmware, so every feature flag built on it is false for unknown or
        /// empty firmware. Lower case test firmware matches too.
        /// </summary>
        private bool IsFirmwareType(string type)
            => !IsDisabledByFirmware && string.Equals(FirmwareType, type, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Compares numerically part by part, so 1.5.10 counts as newer than 1.5.9.
        /// </summary>
        private bool IsFirmwareFrom(Version version)
            => !IsDisabledByFirmware && FirmwareVersion >= version;

        public bool IsDoubleCamDevice => IsFirmwareType("DCAN");

        /// <summary>
        /// DCAN devices count as CAN devices as well.
        /// </summary>
        public bool IsCanDevice => IsFirmwareType(nameof(FuelProduct.CAN)) || IsFirmwareType(nameof(FuelProduct.DCAN));

        /// <summary> Realtime hall stream (CMD_SWITCH_TO_REALTIME) from 1.5.6 </summary>
        public bool HasFeatureRealtimeTest => IsFirmwareFrom(VERSION_REALTIME_TEST);

        /// <summary> CAN_1.5.7 adds 16 to the address when the high pressure flowmap is used </summary>
        public bool HasBugAddress157 => IsFirmwareType(nameof(FuelProduct.CAN)) && FirmwareVersion == VERSION_ADDRESS_BUG;

        /// <summary> CMD_WRITE_ADDRESS_V2 / CMD_WRITE_FLAGS_V2 from 1.5.8 </summary>
        public bool HasFeatureNewAddressCommand => IsFirmwareFrom(VERSION_NEW_ADDRESS_COMMAND);

        /// <summary> Addresses above 15 need the whole byte of the new address command </summary>
        public bool HasFeatureBigAddress => HasFeatureNewAddressCommand;

        /// <summary> DRP simulation on RS-485 (and on a second address) for RS devices </summary>
        public bool HasFeatureDrpSimulation => IsFirmwareType(nameof(FuelProduct.RS));

        /// <summary>
        /// Every known firmware type is asked for the unique id.
        /// </summary>
        public bool HasFeatureUniqueID => !IsDisabledByFirmware;

        public bool HasFeatureDoubleCalibratedFlowrates => IsDoubleCamDevice;

        public bool HasFeatureDoubleVolumeCorrection => IsDoubleCamDevice;

        #endregion

        #region General data (CMD_GET_MIN_REQUIRED)

        public double VolumeTotal;
        public double VolumeFromStart;
        public uint Worktime_total;
        public uint Worktime_fromstart;
        public double Flowrate;
        public int hall_states;
        public int last_hall_states;

        /// <summary> Volume from start with the unsaved forward buffer, L </summary>
        public double VolumeFromStartPrecise => VolumeFromStart + fwd_fuel_uL / 1e6;

        /// <summary> Volume from start is in the band of the target volume reminder (-8%..+10%) </summary>
        public bool IsVolumeNear(double targetVolume)
            => VolumeFromStartPrecise > targetVolume * 0.92 && VolumeFromStartPrecise < targetVolume * 1.1;

        #endregion

        #region Totals (CMD_GET_TOTAL, CMD_GET_FROMSTART, CMD_GET_UNSAVED)

        public double total_fuel_highLoad;
        public double total_fuel_lowLoad;
        public uint worktime_minutes_highLoad;
        public uint worktime_minutes_lowLoad;
        public uint worktime_minutes_underError;

        public double fromStart_fuel_highLoad;
        public double fromStart_fuel_lowLoad;
        public uint worktime_minutes_fromstart_highLoad;
        public uint worktime_minutes_fromstart_lowLoad;
        public uint worktime_minutes_fromstart_underError;

        public uint unsaved_fuel_lowLoad;
        public uint unsaved_fuel_highLoad;
        public uint unsaved_fuel_limit;

        /// <summary> Volume from start integrated by the program from the assumed flow, L </summary>
        public double integratedVolumeFromStart;

        #endregion

        #region Debug data of the cameras

        public uint singleParamRfid;
        public uint singleParamDrp;
        public uint singleParamDrp2;

        public uint cam1_rotation3_ms;
        public uint cam1_worktime_ms_underError;
        public uint cam1_worktime_ms_highLoad;
        public uint cam1_worktime_ms_lowLoad;
        public uint cam2_rotation3_ms;
        public uint cam2_worktime_ms_underError;
        public uint cam2_worktime_ms_highLoad;
        public uint cam2_worktime_ms_lowLoad;

        /// <summary>
        /// Added to VolumeFromStart as fwd_fuel_uL / 1e6 L, e.g. 250 000 µL adds 0.25 L.
        /// </summary>
        public uint fwd_fuel_uL;
        public uint back_fuel_uL;
        public uint cam1_delta_ul;
        public uint cam2_delta_ul;

        public uint cam1_imp_time_0;
        public uint cam1_imp_time_1;
        public uint cam1_imp_time_2;
        public int cam1_imp_time;
        public uint cam2_imp_time_0;
        public uint cam2_imp_time_1;
        public uint cam2_imp_time_2;
        public int cam2_imp_time;

        public int cam1_rotations;
        public int cam2_rotations;

        public int cam1_fromstart_forward;
        public int cam2_fromstart_forward;

        #endregion

        #region Flow

        /// <summary> Flow from the impulse times and the nominal pulse volume, L/h </summary>
        public double cam1_AssumedFlowrate;
        public double cam2_AssumedFlowrate;

        /// <summary> Flow calculated by double camera device, L/h </summary>
        public double cam1_calibratedFlowrate;
        public double cam2_calibratedFlowrate;

        /// <summary> Assumed flow of camera F corrected by the coefficient of the closest flowmap row </summary>
        public double cam1_MappedAssumedFlowrate => MapAssumedFlowrate(cam1_AssumedFlowrate, IsDoubleCamDevice ? false : IsHighFlowmapUsed);

        /// <summary> Assumed flow of camera R corrected by the coefficient of the closest flowmap row </summary>
        public double cam2_MappedAssumedFlowrate => MapAssumedFlowrate(cam2_AssumedFlowrate, true);

        /// <summary> Assumed flow of the device: camera F minus camera R for double camera devices </summary>
        public double MappedAssumedFlowrate => IsDoubleCamDevice
            ? cam1_MappedAssumedFlowrate - cam2_MappedAssumedFlowrate
            : cam1_MappedAssumedFlowrate;

        /// <summary>
        /// Falls back to the unmapped flow while the flowmap or settings are not read yet (zero).
        /// The zero check of pulseVolume_ul also guards the division below. Flow under 0.001 L/h is
        /// returned as is.
        /// </summary>
        private double MapAssumedFlowrate(double assumedFlowrate, bool highColumn)
        {
            if (!HasFlowmapData || sensorCount == 0 || minute_ms == 0 || pulseVolume_ul == 0 || Math.Abs(assumedFlowrate) < 0.001)
                return assumedFlowrate;

            // The row is found by the magnitude, so reverse flow uses the same row as forward
            // flow.
            int row = flowmap.FindClosestFlowIndex(Math.Abs(assumedFlowrate));
            // The sign comes from the original flow. The factor is coefficient / pulse volume,
            // e.g. coefficient 1050 with pulse volume 1000 scales the flow by 1.05.
            return assumedFlowrate * flowmap.GetCoeffInRow(row, highColumn) / pulseVolume_ul;
        }

        #endregion

        #region Settings

        public readonly Flowmap flowmap;
        internal readonly VolumeCorrection volumeCorrection;

        /// <summary> 0 - low pressure (low column of the flowmap), 1 - high pressure </summary>
        public byte FlowmapUsed;
        /// <summary>
        /// Any value other than 1 is treated as low pressure.
        /// </summary>
        public bool IsHighFlowmapUsed => FlowmapUsed == 1;
        public sbyte cam1_direction = 1;
        public sbyte cam2_direction = 1;
        public byte sensorCount;

        public uint max_time_inactive_ms;
        public uint thresholdFlow;
        public uint pulseVolume_ul;
        /// <summary>
        /// Used in one_unit_time = 3.6 × (pulseVolume_ul / 1000) × minute_ms / 60. For example,
        /// 1000 µL and 60 000 ms give 3600.
        /// </summary>
        public uint minute_ms;

        /// <summary> Time of one rotation unit as flow, see Process_CMD_TEST_FLOWMAP </summary>
        public float one_unit_time => 3.6f * (pulseVolume_ul / 1000f) * minute_ms / 60f;

        public uint can_timeout_ms;
        public byte second_drp_addr;
        public DCAM_MODE dcam_mode;

        public byte[] unique_id;
        public DevicePcbType pcbType;

        /// <summary>
        /// Needs exactly 12 bytes. An id made only of 0x00 and 0xFF bytes is not valid.
        /// </summary>
        public bool UniqueIDValid => HasUniqueID && unique_id != null && unique_id.Length == 12
            && Array.Exists(unique_id, x => x != 0x00 && x != 0xFF);

        /// <summary>
        /// Upper case hex without dashes, 24 characters for 12 bytes, e.g. {0x0A, 0x1B} gives
        /// "0A1B".
        /// </summary>
        public string unique_id_string => unique_id == null ? string.Empty : BitConverter.ToString(unique_id).Replace("-", "");

        #endregion

        public F2Device(int address)
        {
            Address = address;
            flowmap = new Flowmap(this);
            volumeCorrection = new VolumeCorrection(this);
        }

        /// <summary>
        /// Forgets everything read from the device (it is another device or was rebooted), so that it is asked again.
        /// Address and the chart settings stay
        /// </summary>
        public void ForgetAll()
        {
            SerialNumber = string.Empty;
            // Goes through the setter, so the type and version are cleared too. Null makes
            // HasFirmwareVersion false, so the firmware is asked again.
            FirmwareString = null;
            HasUnsavedChanges = false;

            GeneralDataPresent = false;
            // The flowmap object itself is kept. Clearing the part flags makes it count as missing
            // until all parts are read again.
            HasFlowmapPart1 = HasFlowmapPart2 = HasFlowmapPart3 = false;
            HasLimitSettingsData = false;
            HasCanParamsData = false;
            HasAlternateDrpOptions = false;
            HasUniqueID = false;
            // Backing fields are cleared, because the properties return true for single camera
            // devices.
            _hasDcamModeData = false;
            _hasDcamVolumeCorrectionData = false;

            VolumeTotal = VolumeFromStart = Flowrate = 0;
            Worktime_total = Worktime_fromstart = 0;
            hall_states = last_hall_states = 0;
            integratedVolumeFromStart = 0;
            fwd_fuel_uL = back_fuel_uL = 0;
            cam1_AssumedFlowrate = cam2_AssumedFlowrate = 0;
            cam1_calibratedFlowrate = cam2_calibratedFlowrate = 0;

            FlowmapUsed = 0;
            // Same default as the field initializers.
            cam1_direction = cam2_direction = 1;
            sensorCount = 0;
            max_time_inactive_ms = thresholdFlow = pulseVolume_ul = minute_ms = 0;
            can_timeout_ms = 0;
            second_drp_addr = 0;
            dcam_mode = DCAM_MODE.NONE;
            unique_id = null;
            pcbType = DevicePcbType.Unknown;
        }

        public override string ToString()
        {
            // For example "12345 [3]", or "[3]" without a serial number.
            return HasSerialNumber
                ? $"{SerialNumber} [{Address}]"
                : $"[{Address}]";
        }
    }
}
