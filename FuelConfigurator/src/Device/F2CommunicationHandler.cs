/*
 * Builds request frames for fuel-flow devices that share one serial line, queues them on a serial
 * port handler with a priority, and decodes the replies into the matching F2Device objects.
 * GenerateByteBuffer creates each outgoing frame with header, address, command and a zeroed
 * payload. The public request method fills in the payload, and Send adds the checksum just before
 * queueing. Serial_DataReceived forwards single bytes to an open realtime chart, parses complete
 * frames, or collects fragments in multiMessageBytes until they form a valid frame or the port's
 * tick clears them. TryParseBuffer dispatches on the command byte, stores the decoded values on
 * the device that FindDevice returns, and answers write acknowledgements by reading the written
 * data back. MinuteCalibration runs a timed start/end exchange whose confirmation flag is set by
 * the parser.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Fenvato.MathUtils;
using Fenvato.LLS_CRC;
using Fenvato.PopUpWindows;
using Fenvato.PopUpWindows.ProgressWindow;
using Fenvato.SerialPortHandler;

namespace FuelConfigurator.Device {
    public class F2CommunicationHandler {

        /// <summary>
        /// These three values are the first entries of the channel list passed to the realtime
        /// chart for every single-byte packet; the list then continues with 2, 3 and 5.
        /// </summary>
        public const int HPIN0 = 0;
        public const int HPIN1 = 1;
        public const int HPIN2 = 4;
        /// <summary>
        /// Requests must start with one of the two request headers, or Send drops them. Replies are
        /// accepted with the normal response header for any command, but with the alternate
        /// response header only for CMD_SINGLEPARAM; CheckArrayValidMessage and FindDevice both
        /// enforce this.
        /// </summary>
        public const int REQUEST_HEADER = 0x33;
        public const int RESPONCE_HEADER = 0x23;
        public const int ALT_REQUEST_HEADER = 0x31;
        public const int ALT_RESPONCE_HEADER = 0x3E;
        /// <summary>
        /// Command codes travel in byte 2 of both requests and replies, and TryParseBuffer switches
        /// on that byte. Every write command in the switch is acknowledged by a 4-byte reply that
        /// echoes its code. The switch has no case for a few read-side codes, such as
        /// CMD_TEST_PULSE and CMD_REBOOT, so any reply to them is reported as unrecognised.
        /// </summary>
        public const int CMD_GET_MIN_REQUIRED = 1;
        public const int CMD_GET_TOTAL = 2;
        public const int CMD_GET_FROMSTART = 3;
        public const int CMD_TEST_FLOWMAP = 4;
        public const int CMD_GET_UNSAVED = 5;
        public const int CMD_SINGLEPARAM = 6;
        public const int CMD_GETWORKTIME_MS = 7;
        public const int CMD_GET_UL = 8;
        public const int CMD_GET_IMP_TIME = 9;
        public const int CMD_TEST_PULSE = 10;
        public const int CMD_REBOOT = 11;
        public const int CMD_MINUTEMARK_START = 12;
        public const int CMD_MINUTEMARK_END = 13;
        public const int CMD_READ_ROTATIONS = 14;
        public const int CMD_SWITCH_TO_CAN = 15;
        public const int CMD_READ_SERIAL = 16;
        public const int CMD_READ_FLOWMAP1 = 17;
        public const int CMD_READ_FLOWMAP2 = 18;
        public const int CMD_READ_FLOWMAP3 = 19;
        public const int CMD_READ_LIMIT_SETTINGS = 20;
        public const int CMD_READ_FW_VERSION = 21;
        public const int CMD_READ_CAN_PARAMS = 26;
        public const int CMD_GET_DRP_OPTIONS = 29;
        public const int CMD_GET_UNIQUE_ID = 30;
        public const int CMD_SWITCH_TO_REALTIME = 31;
        public const int CMD_WRITE_SERIAL = 32;
        public const int CMD_WRITE_FLOWMAP1 = 33;
        public const int CMD_WRITE_FLOWMAP2 = 34;
        public const int CMD_WRITE_FLOWMAP3 = 35;
        public const int CMD_WRITE_LIMIT_SETTINGS = 36;
        public const int CMD_WRITE_ADDRESS_FLAGS = 37;
        public const int CMD_SAVE_CALIBRATION = 38;
        public const int CMD_SAVE_RESET_ALL = 39;
        public const int CMD_RESET_FROMSTART = 40;
        public const int CMD_WRITE_CAN_PARAMS = 42;
        public const int CMD_SET_TOTAL = 44;
        public const int CMD_SET_DRP_OPTIONS = 45;
        public const int CMD_WRITE_ADDRESS_V2 = 46;
        public const int CMD_WRITE_FLAGS_V2 = 47;
        public const int CMD_DCAM_WORK_MODE = 64;
        public const int CMD_DOUBLE_FROMSTART = 65;
        public const int CMD_DOUBLE_FLOWRATES = 66;
        public const int CMD_DOUBLE_GET_VOLUMECORRECTION = 67;
        public const int CMD_DOUBLE_SET_VOLUMECORRECTION = 68;
        public const int CMD_GET_CAM2_WORKTIME_MS = 71;
        public const int CMD_GET_CAM2_IMP_TIME = 73;
        public const int CMD_CAM2_READ_ROTATIONS = 78;
        public const int CMD_CAM2_SWITCH_TO_REALTIME = 79;

        /// <summary>
        /// Holds the fragments of a reply that arrived in pieces. It is appended to on each
        /// fragment after the first frame starts with RESPONCE_HEADER, and it is emptied on a
        /// successful parse or on every port tick. A message split across a tick boundary is
        /// therefore lost.
        /// </summary>
        private readonly List<byte> multiMessageBytes = new List<byte>(0x21);
        private readonly SerialPortHandler _serialPortHandler;
        readonly F2DevicesManager _f2DevicesManager;

        /// <summary>
        /// Set from outside this class. While it is non-null and its handle exists, every one-byte
        /// packet is routed to it instead of the frame parser.
        /// </summary>
        public FormChart realtimeChartForm;

        /// <summary>
        /// Raised after a frame has or has not been parsed. Their BytesEventArgs buffer may hold
        /// the concatenated multi-part message rather than the last fragment.
        /// </summary>
        public EventHandler<BytesEventArgs> ReceivedSuccess;
        public EventHandler<BytesEventArgs> ReceivedFail;

        /// <summary>
        /// Receives the two 32-bit values of the CMD_TEST_FLOWMAP reply, copied in native byte
        /// order. Each reply overwrites both slots, whichever device sent it.
        /// </summary>
        public readonly uint[] test_uint_values = new uint[2];
        /// <summary>
        /// Written true by the CMD_MINUTEMARK_START reply handler and polled by MinuteCalibration.
        /// It is shared by all devices, so only one calibration can be tracked at a time.
        /// </summary>
        bool calibration_start_confirmed;

        public bool IsDisposed;

        /// <summary>
        /// Holds the most recently constructed handler; TryParseBufferStatic forwards to it.
        /// </summary>
        static F2CommunicationHandler Instance;

        /// <summary>
        /// Subscribes to the port handler's data and tick events; Dispose removes both
        /// subscriptions again. Both arguments are required, and a null one throws
        /// ArgumentNullException.
        /// </summary>
        public F2CommunicationHandler(SerialPortHandler serialPortHandler, F2DevicesManager devicesManager) {
            Instance = this;
            _f2DevicesManager = devicesManager ?? throw new ArgumentNullException(nameof(devicesManager));

            _serialPortHandler = serialPortHandler ?? throw new ArgumentNullException(nameof(serialPortHandler));
            _serialPortHandler.OnDataReceived += Serial_DataReceived;
            _serialPortHandler.OnTick += Serial_Tick;
        }

        /// <summary>
        /// True when the port handler reports ready. Every false read also writes a log line, so
        /// polling this in a loop produces one entry per check.
        /// </summary>
        public bool Ready {
            get {
                if (_serialPortHandler.IsReady)
                    return true;

                Logging.Logger.Log("SerialHandler not ready");
                return false;
            }
        }

        /// <summary>
        /// Single exit for frames built by the request methods. A frame whose first byte is not a
        /// request header is logged and discarded without a checksum. Otherwise the CRC is added
        /// and the frame is queued at the given priority. Callers must finish writing the payload
        /// before calling this, because the checksum is computed over the buffer as it stands here.
        /// </summary>
        void Send(byte[] buffer, MessagePriority priority = MessagePriority.Normal) {
            var header = buffer[0];
            if (header != REQUEST_HEADER && header != ALT_REQUEST_HEADER) {
                Logging.Logger.Log($"Cmd {buffer[2]} to addr {buffer[1]} ignored - wrong request header");
                return;
            }
            LlsCrcCalc.Add_LLS_CRC(buffer);
            _serialPortHandler.Send(buffer, priority);
        }
        
        /// <summary>
        /// Convenience overload that takes the target address from the device.
        /// </summary>
        static byte[] GenerateByteBuffer(int length, F2Device device, int command, int header = REQUEST_HEADER) =>
            GenerateByteBuffer(length, device.Address, command, header);
        
        /// <summary>
        /// Creates a zero-filled frame of 4 to 32 bytes with header, address and command in bytes 0
        /// to 2. Callers write their payload from index 3 on. A length outside the range throws
        /// before anything is sent. For example, length 4 gives a frame with no payload at all.
        /// </summary>
        static byte[] GenerateByteBuffer(int length, int address, int command, int header = REQUEST_HEADER) {
            if (length < 4 || length > 32)
                throw new ArgumentOutOfRangeException(nameof(length), $"Array length must be between 4 and 32 (inclusive)\n(current={length})");

            var buffer = new byte[length];
            // The cast keeps only the low 8 bits of the address.
            buffer[1] = (byte)address;
            buffer[2] = (byte)command;
            buffer[0] = (byte)header;
            return buffer;
        }

        public void GetUniqueID(F2Device f2Device) {
            // Request-only frames such as this one use the minimum length of 4.
            var buffer = GenerateByteBuffer(0x04, f2Device, CMD_GET_UNIQUE_ID);
            Send(buffer);
        }

        public void GetAltDrpOptions(F2Device device) {
            var buffer = GenerateByteBuffer(0x04, device, CMD_GET_DRP_OPTIONS);
            Send(buffer);
        }

        public void SetAltDrpOptions(F2Device device) {
            var buffer = GenerateByteBuffer(0x06, device, CMD_SET_DRP_OPTIONS);
            // Only the low four bits of the second DRP address are sent. A value of 0 is what
            // GetSingleParamDrp2 treats as disabled.
            buffer[3] = (byte)(device.second_drp_addr & 15);
            Send(buffer);
        }

        public void GetSingleParamDrp(F2Device device) {
            // Uses the alternate request header. The reply comes back under the alternate response
            // header and is stored as singleParamDrp when its address equals device.Address.
            var buffer = GenerateByteBuffer(0x04, device, CMD_SINGLEPARAM, ALT_REQUEST_HEADER);
            Send(buffer);
        }

        public void GetSingleParamDrp2(F2Device device) {
            // The second DRP is queried on its own address and needs a nonzero second_drp_addr;
            // zero throws instead of sending.
            if (device.second_drp_addr == 0)
                throw new InvalidOperationException("GetSingleParamDrp2 - drp2 disabled");

            var buffer = GenerateByteBuffer(0x04, device.second_drp_addr, CMD_SINGLEPARAM, ALT_REQUEST_HEADER);
            Send(buffer);
        }

        /// <summary>
        /// Defaults to High priority, unlike most read requests here, which use Normal.
        /// </summary>
        public void TestPulse(F2Device device, MessagePriority priority = MessagePriority.High) {
            var buffer = GenerateByteBuffer(0x04, device, CMD_TEST_PULSE);
            Send(buffer, priority);
        }

        public void Reboot(F2Device device) {
            var buffer = GenerateByteBuffer(0x04, device, CMD_REBOOT);
            Send(buffer, MessagePriority.High);
        }

        public void GetDcamWorkMode(F2Device device) {
            // The read request uses the same 5-byte layout as the write, with the mode byte left
            // at zero.
            var buffer = GenerateByteBuffer(0x05, device, CMD_DCAM_WORK_MODE);
            Send(buffer);
        }

        public void SetDcamWorkMode(F2Device device, DCAM_MODE mode = DCAM_MODE.NONE) {
            var buffer = GenerateByteBuffer(0x05, device, CMD_DCAM_WORK_MODE);
            // DCAM_MODE.NONE acts as "use the device's stored mode". For example,
            // SetDcamWorkMode(device) sends device.dcam_mode.
            if (mode == DCAM_MODE.NONE)
                buffer[3] = (byte)device.dcam_mode;
            else
                buffer[3] = (byte)mode;
            Send(buffer);
        }

        public void GetDebugRotations(F2Device device) {
            var buffer = GenerateByteBuffer(0x04, device, CMD_READ_ROTATIONS);
            Send(buffer);
        }

        public void GetDebugCam2Rotations(F2Device device) {
            var buffer = GenerateByteBuffer(0x04, device, CMD_CAM2_READ_ROTATIONS);
            Send(buffer);
        }

        public void GetMinRequired(F2Device device) {
            var buffer = GenerateByteBuffer(0x04, device, CMD_GET_MIN_REQUIRED);
            Send(buffer);
        }

        public void GetTotal(F2Device device) {
            var buffer = GenerateByteBuffer(0x04, device, CMD_GET_TOTAL);
            Send(buffer);
        }

        public void GetDoubleFromStart(F2Device device) {
            var buffer = GenerateByteBuffer(0x04, device, CMD_DOUBLE_FROMSTART);
            Send(buffer);
        }

        public void GetDoubleFlowrates(F2Device device) {
            var buffer = GenerateByteBuffer(0x04, device, CMD_DOUBLE_FLOWRATES);
            Send(buffer);
        }

        public void GetFromStart(F2Device device) {
            var buffer = GenerateByteBuffer(0x04, device, CMD_GET_FROMSTART);
            Send(buffer);
        }

        public void TestFlowMap(F2Device device, uint testValue) {
            // The value is wrapped in an array because Buffer.BlockCopy copies between arrays. It
            // lands in bytes 3 to 6 in the platform's native byte order.
            var tempBuffer = new[] { testValue };
            var buffer = GenerateByteBuffer(0x08, device, CMD_TEST_FLOWMAP);

            Buffer.BlockCopy(tempBuffer, 0, buffer, 3, 4);
            Send(buffer);
        }

        public void GetSingleParamRFID(F2Device device) {
            var buffer = GenerateByteBuffer(0x04, device, CMD_SINGLEPARAM);
            // Low priority, so this poll can be held back whenever the port handler raises its
            // minimum priority, as MinuteCalibration does.
            Send(buffer, MessagePriority.Low);
        }

        public void GetDoubleVolumeCorrection(F2Device device) {
            // Only double-cam devices that report calibrated double flowrates are asked. Any other
            // device throws before a frame is built. The same check guards
            // SetDoubleVolumeCorrection and the read-back after its acknowledgement.
            if (!device.IsDoubleCamDevice || !device.HasFeatureDoubleCalibratedFlowrates)
                throw new ArgumentException($"Device {device} should not be asked CMD_DOUBLE_GET_VOLUMECORRECTION");

            var buffer = GenerateByteBuffer(0x04, device, CMD_DOUBLE_GET_VOLUMECORRECTION);
            Send(buffer);
        }

        public void SetDoubleVolumeCorrection(F2Device device) {
            if (!device.IsDoubleCamDevice || !device.HasFeatureDoubleCalibratedFlowrates)
                throw new ArgumentException($"Device {device} should not be asked CMD_DOUBLE_SET_VOLUMECORRECTION");

            var buffer = GenerateByteBuffer(16, device, CMD_DOUBLE_SET_VOLUMECORRECTION);
            // The correction values are serialised from index 3 into the 16-byte frame, the same
            // length that the CMD_DOUBLE_GET_VOLUMECORRECTION reply must have.
            device.volumeCorrection.WriteToBytesArray(buffer, 3);

            Send(buffer, MessagePriority.High);
        }

        public void GetDebugCam2WorktimeMs(F2Device device) {
            var buffer = GenerateByteBuffer(0x04, device, CMD_GET_CAM2_WORKTIME_MS);
            Send(buffer);
        }

        public void GetDebugWorktimeMs(F2Device device) {
            var buffer = GenerateByteBuffer(0x04, device, CMD_GETWORKTIME_MS);
            Send(buffer);
        }

        public void GetDebugFuelUl(F2Device device) {
            var buffer = GenerateByteBuffer(0x04, device, CMD_GET_UL);
            Send(buffer);
        }

        public void GetDebugFuelUnsaved(F2Device device) {
            var buffer = GenerateByteBuffer(0x04, device, CMD_GET_UNSAVED);
            Send(buffer);
        }

        public void GetDebugImpTimes(F2Device device) {
            var buffer = GenerateByteBuffer(0x04, device, CMD_GET_IMP_TIME);
            Send(buffer);
        }

        public void GetDebugCam2ImpTimes(F2Device device) {
            var buffer = GenerateByteBuffer(0x04, device, CMD_GET_CAM2_IMP_TIME);
            Send(buffer);
        }

        public void GetSerialNumber(int addr, MessagePriority priority = MessagePriority.Normal) {
            // A temporary F2Device is created only to carry the address into GenerateByteBuffer.
            // This lets the serial number be requested for an address that the devices manager
            // does not know yet.
            var buffer = GenerateByteBuffer(0x04, new F2Device(addr), CMD_READ_SERIAL);
            Send(buffer, priority);
        }
        public void GetSerialNumber(F2Device device, MessagePriority priority = MessagePriority.Normal) {
            GetSerialNumber(device.Address, priority);
        }


        /// <summary>
        /// Part 0 queues the three part requests in the order 1, 2, 3; parts 1 to 3 queue a single
        /// request. Any other value throws. The part 3 reply also carries the flowmap, direction
        /// and sensor-count flags.
        /// </summary>
        public void GetFlowMap(F2Device device, int part = 0) {
            if (part == 0) {
                _getFlowmapPart1(device);
                _getFlowmapPart2(device);
                _getFlowmapPart3(device);
            }
            else if (part == 1)
                _getFlowmapPart1(device);
            else if (part == 2)
                _getFlowmapPart2(device);
            else if (part == 3)
                _getFlowmapPart3(device);
            else
                throw new ArgumentOutOfRangeException(nameof(part), $"Value is {part}, should be between 0 and 3 incl.");
        }
        void _getFlowmapPart1(F2Device device) {
            var buffer = GenerateByteBuffer(0x04, device, CMD_READ_FLOWMAP1);
            Send(buffer);
        }
        void _getFlowmapPart2(F2Device device) {
            var buffer = GenerateByteBuffer(0x04, device, CMD_READ_FLOWMAP2);
            Send(buffer);
        }
        void _getFlowmapPart3(F2Device device) {
            var buffer = GenerateByteBuffer(0x04, device, CMD_READ_FLOWMAP3);
            Send(buffer);
        }

        public void GetLimitSettings(F2Device device) {
            var buffer = GenerateByteBuffer(0x04, device, CMD_READ_LIMIT_SETTINGS);
            Send(buffer);
        }

        public void SetCanParams(F2Device device) {
            var buffer = GenerateByteBuffer(9, device, CMD_WRITE_CAN_PARAMS);
            // The timeout's bytes go in from index 3 in BitConverter's byte order. The frame is 9
            // bytes, and the CMD_READ_CAN_PARAMS reply is accepted at 8 or 9 bytes.
            BitConverter.GetBytes(device.can_timeout_ms).CopyTo(buffer, 3);
            Send(buffer);
        }

        public void GetCanParams(F2Device device) {
            var buffer = GenerateByteBuffer(0x04, device, CMD_READ_CAN_PARAMS);
            Send(buffer);
        }

        public void SwitchToCan(F2Device device) {
            var buffer = GenerateByteBuffer(0x04, device, CMD_SWITCH_TO_CAN);
            Send(buffer);
        }
        public void SwitchToRealtimeCam1(F2Device device) {
            var buffer = GenerateByteBuffer(0x04, device, CMD_SWITCH_TO_REALTIME);
            // Both realtime switches go out at High priority; afterwards the chart receives the
            // device's data as single bytes through Serial_DataReceived.
            Send(buffer, MessagePriority.High);
        }
        public void SwitchToRealtimeCam2(F2Device device) {
            var buffer = GenerateByteBuffer(0x04, device, CMD_CAM2_SWITCH_TO_REALTIME);
            Send(buffer, MessagePriority.High);
        }

        public void GetFirmwareVersion(F2Device device) {
            var buffer = GenerateByteBuffer(0x04, device, CMD_READ_FW_VERSION);
            Send(buffer);
        }

        public void ResetFromStartCounters(F2Device device) {
            // The acknowledgement handler zeroes VolumeFromStart and Worktime_fromstart locally,
            // without reading them back from the device.
            var buffer = GenerateByteBuffer(0x04, device, CMD_RESET_FROMSTART);
            Send(buffer, MessagePriority.High);
        }
        public void ResetTotalCounters(F2Device device) {
            var buffer = GenerateByteBuffer(0x04, device, CMD_SAVE_RESET_ALL);
            Send(buffer);
        }

        public void WriteToPersistentMemory(F2Device device) {
            // Its 4-byte acknowledgement is the only place in this class that clears
            // HasUnsavedChanges.
            var buffer = GenerateByteBuffer(0x04, device, CMD_SAVE_CALIBRATION);
            Send(buffer);
        }

        public void SetSerialNumber(F2Device device, string new_serial) {
            // Serials must have 5 to 15 characters. This matches the length field of 6 to 16 that
            // the CMD_READ_SERIAL handler accepts, because that field counts one extra byte.
            if (new_serial.Length < 5 || new_serial.Length > 15)
                throw new ArgumentException($"Serial number - wrong len, must be between 5 and 15 chars\n(current - {new_serial.Length})", nameof(new_serial));

            var buffer = GenerateByteBuffer(0x14, device, CMD_WRITE_SERIAL);
            var values = Encoding.ASCII.GetBytes(new_serial);
            // The length byte counts the characters plus one. For example, "AB123" sends 6 in byte
            // 3 and the characters in bytes 4 to 8. Encoding.ASCII writes one byte per character,
            // turning non-ASCII characters into '?', so the count stays right.
            buffer[3] = (byte)(values.Length + 1);
            Array.Copy(values, 0, buffer, 4, values.Length);

            Send(buffer);
        }


        /// <summary>
        /// Writing mirrors GetFlowMap: part 0 sends all three parts in order, parts 1 to 3 send one
        /// part, and anything else throws. Each acknowledgement triggers a read-back of the same
        /// part.
        /// </summary>
        public void SetFlowMap(F2Device device, int part = 0) {
            if (part == 0) {
                _sendFlowmapPart1(device);
                _sendFlowmapPart2(device);
                _sendFlowmapPart3(device);
            }
            else if (part == 1)
                _sendFlowmapPart1(device);
            else if (part == 2)
                _sendFlowmapPart2(device);
            else if (part == 3)
                _sendFlowmapPart3(device);
            else
                throw new ArgumentOutOfRangeException(nameof(part), $"Incorrect part {part}, needs to be 0 (for sending all parts), or 1..3 (for single part)");
        }
        void _sendFlowmapPart1(F2Device device) {
            // Every part is written as a 28-byte frame with the part's values from index 3. This
            // matches the read reply length for parts 1 and 2. The flag byte that the part 3 read
            // reply carries is not written here; it is set through SetAddressDirectionFlowmap or
            // SetFlagsV2.
            var buffer = GenerateByteBuffer(0x1C, device, CMD_WRITE_FLOWMAP1);
            device.flowmap.WriteToBytesArray(buffer, 3, 1);
            Send(buffer, MessagePriority.High);
        }
        void _sendFlowmapPart2(F2Device device) {
            var buffer = GenerateByteBuffer(0x1C, device, CMD_WRITE_FLOWMAP2);
            device.flowmap.WriteToBytesArray(buffer, 3, 2);
            Send(buffer, MessagePriority.High);
        }
        void _sendFlowmapPart3(F2Device device) {
            var buffer = GenerateByteBuffer(0x1C, device, CMD_WRITE_FLOWMAP3);
            device.flowmap.WriteToBytesArray(buffer, 3, 3);
            Send(buffer, MessagePriority.High);
        }

        public void SetLimitSettings(F2Device device) {
            // Writes three settings at offsets 3, 7 and 11 in BitConverter's byte order.
            // minute_ms, which the CMD_READ_LIMIT_SETTINGS reply carries at offset 15, is not sent
            // here; it changes through the CMD_MINUTEMARK_END reply instead.
            var buffer = GenerateByteBuffer(0x10, device, CMD_WRITE_LIMIT_SETTINGS);
            BitConverter.GetBytes(device.max_time_inactive_ms).CopyTo(buffer, 3);
            BitConverter.GetBytes(device.thresholdFlow).CopyTo(buffer, 7);
            BitConverter.GetBytes(device.pulseVolume_ul).CopyTo(buffer, 11);
            Send(buffer, MessagePriority.High);
        }

        public void SetAddressDirectionFlowmap(F2Device device, int new_address, sbyte direction, byte useFlowmap) {
            // The address is range-checked to 1..40 before the frame is built, and an out-of-range
            // value throws.
            if (new_address < 1 || new_address > 40) throw new ArgumentOutOfRangeException(nameof(new_address),
                    $"Address must be between 1 and 40 (inclusive)\n(current={new_address})");
            var buffer = GenerateByteBuffer(0x06, device, CMD_WRITE_ADDRESS_FLAGS);
            // Byte 3 packs the address into its low four bits and the flowmap flag into bit 4. For
            // example, address 5 with useFlowmap 1 gives 0x05 + 0x10 = 0x15. Byte 4 holds the
            // direction cast to a byte, so -1 is sent as 0xFF.
            buffer[3] = (byte)(new_address & 15);
            buffer[3] += (byte)(useFlowmap << 4);
            buffer[4] = (byte)direction;
            Send(buffer, MessagePriority.High);
        }
        /// <summary>
        /// Re-sends the device's current address, cam1 direction and flowmap flag. The
        /// acknowledgement then reads part 3 of the flowmap again to refresh the flags.
        /// </summary>
        public void SetAddressDirectionFlowmap(F2Device device) {
            SetAddressDirectionFlowmap(device, device.Address, device.cam1_direction, device.FlowmapUsed);
        }

        /// <summary>
        /// Sends the whole address in one byte, unlike the packed nibble in
        /// SetAddressDirectionFlowmap. Its acknowledgement only marks unsaved changes and does not
        /// read anything back.
        /// </summary>
        public void SetAddressV2(F2Device device, int new_address) {
            if (new_address < 1 || new_address > 40) throw new ArgumentOutOfRangeException(nameof(new_address),
                    $"Address must be between 1 and 40 (inclusive)\n(current={new_address})");
            var buffer = GenerateByteBuffer(0x05, device, CMD_WRITE_ADDRESS_V2);
            buffer[3] = (byte)new_address;
            Send(buffer, MessagePriority.High);
        }
        /// <summary>
        /// A direction of 0 and a flowmap of byte.MaxValue are sentinels that mean "take the value
        /// stored on the device", so 0 cannot be sent as an explicit direction.
        /// </summary>
        public void SetFlagsV2(F2Device device, sbyte direction = 0, byte flowmapToUse = byte.MaxValue) {
            var buffer = GenerateByteBuffer(0x06, device, CMD_WRITE_FLAGS_V2);
            if (direction == default)
                direction = device.cam1_direction;
            if (flowmapToUse == byte.MaxValue)
                flowmapToUse = device.FlowmapUsed;
            // Only the flowmap flag is placed in byte 3, at bit 4. For example, flowmapToUse 1
            // gives 0x10, and direction -1 goes into byte 4 as 0xFF.
            buffer[3] = (byte)(flowmapToUse << 4);
            buffer[4] = (byte)direction;
            Send(buffer, MessagePriority.High);
        }
        /// <summary>
        /// Two-direction variant for double-cam devices. Zero arguments again fall back to the
        /// device's stored directions.
        /// </summary>
        public void SetFlagsV2(F2Device device, sbyte direction1 = 0, sbyte direction2 = 0) {
            var buffer = GenerateByteBuffer(0x06, device, CMD_WRITE_FLAGS_V2);
            if (direction1 == default)
                direction1 = device.cam1_direction;
            if (direction2 == default)
                direction2 = device.cam2_direction;
            // The unchecked casts keep the two's-complement bits, so -1 becomes 0xFF. Cam2's
            // direction goes into byte 3 and cam1's into byte 4.
            buffer[3] = unchecked((byte)direction2);
            buffer[4] = unchecked((byte)direction1);
            Send(buffer, MessagePriority.High);
        }

        /// <summary>
        /// Logs only when a partial message is actually dropped, then empties the fragment buffer.
        /// </summary>
        public void ClearMultiMessageBytes() {
            if (multiMessageBytes.Count > 0)
                Logging.Logger.Log("^ cleared");
            multiMessageBytes.Clear();
        }

        /// <summary>
        /// Every port tick discards any unfinished multi-part message, so stale fragments cannot
        /// prefix the next reply.
        /// </summary>
        void Serial_Tick(object o, EventArgs e) => ClearMultiMessageBytes();

        /// <summary>
        /// Each packet from the port goes through three checks in turn. A single byte goes to the
        /// realtime chart when it is open; a packet that is already a valid frame is parsed
        /// directly; and other packets are collected as fragments. A packet that passes none of
        /// these raises ReceivedFail.
        /// </summary>
        void Serial_DataReceived(object sender, BytesEventArgs e) {
            // realtimechart bytes handling
            if (e.Buffer.Length == 1 && realtimeChartForm != null && realtimeChartForm.IsHandleCreated) {
                // Control.Invoke runs the chart update on the form's UI thread and blocks the
                // receive path until it returns.
                realtimeChartForm.Invoke(
                    new MethodInvoker(() => realtimeChartForm.AddFromByte(e.Buffer[0]
                                                                        , new[] { HPIN0, HPIN1, HPIN2, 2, 3, 5 })));
                return;
            }

            // A valid frame that arrives whole is parsed at once. Its successful parse also clears
            // any fragments left over from earlier.
            if (CheckArrayValidMessage(e.Buffer, " <")) {
                var device = FindDevice(e.Buffer);

                // For an unknown address under the alternate header, neither event is raised and
                // the fragment buffer is left unchanged.
                if (device == null) {
                    Logging.Logger.Log($"F2Handler: unexpected device address ({e.Buffer[1]})");
                    return;
                }

                // Parsing also updates the device's fields and may queue follow-up requests, such
                // as read-backs after writes.
                if (TryParseBuffer(e.Buffer, device)) {
                    ClearMultiMessageBytes();
                    ReceivedSuccess(this, e);
                }
                else {
                    Logging.Logger.Log("F2Handler: message not recognised");
                    ReceivedFail(this, e);
                }
                return;
            }

            // multimessages
            if (e.Buffer[0] == RESPONCE_HEADER || multiMessageBytes.Count > 0) {
                // Collection starts only with a fragment that begins with the normal response
                // header, or continues one already started. Fragments under the alternate header
                // never start it.
                multiMessageBytes.AddRange(e.Buffer);
                // The event args are rewritten to the concatenated bytes, so handlers of both
                // events see the whole message collected so far.
                e.Buffer = multiMessageBytes.ToArray();

                // If the collected bytes still fail the length, CRC or header check, they are kept
                // and retried with the next fragment until the next tick clears them.
                if (CheckArrayValidMessage(e.Buffer, "<<")) {
                    var device = FindDevice(e.Buffer);

                    if (device == null) {
                        Logging.Logger.Log($"F2Handler: unexpected device address ({e.Buffer[1]})");
                        return;
                    }

                    if (TryParseBuffer(e.Buffer, device)) {
                        ClearMultiMessageBytes();
                        ReceivedSuccess(this, e);
                    }
                    else {
                        Logging.Logger.Log("F2Handler: not recognised");
                        ReceivedFail(this, e);
                    }
                    return;
                }
            }

            // Reached by any packet that is neither a chart byte nor a valid frame, including
            // fragments still waiting for more bytes.
            ReceivedFail(this, e);
        }

        /// <summary>
        /// Accepts a frame only if it has at least 4 bytes, a correct CRC and an allowed header.
        /// Each outcome is logged with the prefix and a hex dump, for example "&lt; 23 05 02 ...".
        /// </summary>
        static bool CheckArrayValidMessage(byte[] buffer, string log_prefix) {
            var received_bytes_str = string.Join(" ", buffer.Select(x => x.ToString("X2")));
            if (buffer.Length < 4) {
                Logging.Logger.Log(log_prefix + " " + received_bytes_str + " <- too short message");
                return false;
            }

            if (!LlsCrcCalc.Check_LLS_CRC(buffer, out _)) {
                Logging.Logger.Log(log_prefix + " " + received_bytes_str + " <- wrong CRC");
                return false;
            }

            // The normal response header passes for any command. The alternate response header
            // passes only when byte 2 is CMD_SINGLEPARAM.
            if (buffer[0] != RESPONCE_HEADER && (buffer[0] != ALT_RESPONCE_HEADER || buffer[2] != CMD_SINGLEPARAM)) {
                Logging.Logger.Log(log_prefix + " " + received_bytes_str + " <- unexpected header");
                return false;
            }

            Logging.Logger.Log(log_prefix + " " + received_bytes_str);
            return true;
        }

        /// <summary>
        /// Maps a validated frame to its device. Under the normal response header, an unknown
        /// address is registered as a new device. Under the alternate header, the address may match
        /// a device's primary or second DRP address, but no device is created.
        /// </summary>
        F2Device FindDevice(byte[] buffer) {
            var header = buffer[0];
            var address = buffer[1];
            var cmd = buffer[2];
            F2Device device = null;

            if (header == RESPONCE_HEADER) {
                device = _f2DevicesManager.FindByAddress(address);
                if (device == null) {
                    Logging.Logger.Log($"F2Handler: No device for address {address} - creating new");
                    device = _f2DevicesManager.Create(address);
                }
            }
            else if (header == ALT_RESPONCE_HEADER && cmd == CMD_SINGLEPARAM) {
                device = _f2DevicesManager.FindByAddress(address) ?? _f2DevicesManager.FindBySecondAddress(address);
            }

            if (device == null)
                return null;

            // A device that has been quiet for a long time and is not disabled by firmware gets a
            // low-priority serial number request. This lets the serial handler detect whether a
            // different unit now sits on that address.
            if (!device.IsDisabledByFirmware && device.IsLongTimeSinceLastUpdate) {
                Logging.Logger.Log($"Rediscovered device on address {device.Address}");
                GetSerialNumber(device, MessagePriority.Low);
            }
            // The timer restarts before parsing, so even a frame that TryParseBuffer later rejects
            // counts as a sign of life.
            device.timeSinceLastUpdate.Restart();

            return device;
        }

        /// <summary>
        /// Static entry point that forwards to the last constructed handler; it returns false when
        /// none exists.
        /// </summary>
        public static bool TryParseBufferStatic(byte[] buffer, F2Device device) {
            if (Instance == null)
                return false;
            return Instance.TryParseBuffer(buffer, device);
        }

        /// <summary>
        /// Decodes one frame by the command in byte 2. Each case accepts only its expected lengths.
        /// A handled frame returns true; an unknown command or a wrong length falls through to
        /// false. The lengths include the byte after the payload; for example, 3 header bytes plus
        /// a 4-byte value give 8. Some cases queue further requests as a side effect.
        /// </summary>
        public bool TryParseBuffer(byte[] buffer, F2Device device) {
            switch (buffer[2]) {
                case CMD_GET_MIN_REQUIRED:  // DRP:  [HEADER][ADDR][0x01][u32 volume_total][u32 volume_fromstart][u24 worktime_total][u24 worktime_fromstart][s32 rpm][u8 hall_states]
                    // 22 bytes is the layout without the hall byte and 23 adds it at offset 21;
                    // any other length is rejected.
                    if (buffer.Length == 23 || buffer.Length == 22) {
                        device.GeneralDataPresent = true;
                        
                        // The previous flowrate is kept so that a transition to zero can be
                        // detected after the new value is stored.
                        var prevFlowrate = device.Flowrate;

                        // Volumes arrive in hundredths, so a raw 12345 becomes 123.45. Flowrate
                        // arrives in thousandths, so a raw 2500 becomes 2.5.
                        device.VolumeTotal = ByteReader.GetUInt32(buffer, 3) / 100.0;
                        device.VolumeFromStart = ByteReader.GetUInt32(buffer, 7) / 100.0;
                        device.Worktime_total = ByteReader.GetUInt24(buffer, 11);
                        device.Worktime_fromstart = ByteReader.GetUInt24(buffer, 14);
                        device.hall_states = buffer.Length != 23 ? 0 : ByteReader.GetUInt8(buffer, 21);
                        device.Flowrate = ByteReader.GetSInt32(buffer, 17) / 1000.0;

                        // if flowrate dropped to 0 - request some data to process
                        if (Math.Abs(prevFlowrate) > 0.001 && Math.Abs(device.Flowrate) < 0.001) {
                            // Triggered only on the step from a nonzero to a zero flowrate, for
                            // example 2.5 then 0. Staying at zero does not repeat the request.
                            GetDebugFuelUl(device);
                        }
                        return true;
                    }
                    break;
                case CMD_GET_TOTAL: // DRP:  [HEADER][ADDR][0x02][u32 highLoad][u32 lowLoad][u24 highLoad][u24 lowLoad][u24 underError]
                    // The totals frame has 20 data bytes (3 + 4 + 4 + 3 + 3 + 3) plus one, giving
                    // 21. Its fuel values use the same division by 100 as the volumes above.
                    if (buffer.Length == 21) {
                        device.total_fuel_highLoad = ByteReader.GetUInt32(buffer, 3) / 100.0;
                        device.total_fuel_lowLoad = ByteReader.GetUInt32(buffer, 7) / 100.0;
                        device.worktime_minutes_highLoad = ByteReader.GetUInt24(buffer, 11);
                        device.worktime_minutes_lowLoad = ByteReader.GetUInt24(buffer, 14);
                        device.worktime_minutes_underError = ByteReader.GetUInt24(buffer, 17);
                        return true;
                    }
                    break;
                case CMD_GET_FROMSTART: // [HEADER][ADDR][0x03][u32 highLoad][u32 lowLoad][u24 highLoad][u24 lowLoad][u24 underError]
                    if (buffer.Length == 21) {
                        device.fromStart_fuel_highLoad = ByteReader.GetUInt32(buffer, 3) / 100.0;
                        device.fromStart_fuel_lowLoad = ByteReader.GetUInt32(buffer, 7) / 100.0;
                        device.worktime_minutes_fromstart_highLoad = ByteReader.GetUInt24(buffer, 11);
                        device.worktime_minutes_fromstart_lowLoad = ByteReader.GetUInt24(buffer, 14);
                        device.worktime_minutes_fromstart_underError = ByteReader.GetUInt24(buffer, 17);
                        return true;
                    }
                    break;
                case CMD_TEST_FLOWMAP:  // [HEADER][ADDR][0x04][u32 val1][u32 val2]
                    // Both test values are copied in one block into the shared test_uint_values
                    // array.
                    if (buffer.Length == 12) {
                        Buffer.BlockCopy(buffer, 3, test_uint_values, 0, 8);
                        return true;
                    }
                    break;
                case CMD_GET_UNSAVED:// DRP:  [HEADER][ADDR][0x05][u32 volume_lowLoad][u32 volume_highLoad][u32 volume_limit]
                    if (buffer.Length == 16) {
                        // Unlike the volume fields elsewhere, these three are stored raw, without
                        // any scaling.
                        device.unsaved_fuel_lowLoad = ByteReader.GetUInt32(buffer, 3);
                        device.unsaved_fuel_highLoad = ByteReader.GetUInt32(buffer, 7);
                        device.unsaved_fuel_limit = ByteReader.GetUInt32(buffer, 11);
                        return true;
                    }
                    break;
                case CMD_SINGLEPARAM:   // RFID response:  [HEADER][ADDR][0x06][u32 value]  OR  DRP response: [HEADER][ADDR][0x06][u16 value]
                    // The same 9-byte frame means two things. Under the normal header it is one
                    // 32-bit value. Under the alternate header it is a 24-bit value built from
                    // bytes 4 (low), 5 (middle) and 3 (high).
                    if (buffer.Length == 9) {
                        if (buffer[0] == RESPONCE_HEADER)
                            device.singleParamRfid = ByteReader.GetUInt32(buffer, 3);
                        else if (buffer[0] == ALT_RESPONCE_HEADER) {
                            // Example: bytes 3, 4 and 5 of 0x01, 0x34 and 0x12 give 0x34 | 0x1200
                            // | 0x010000 = 0x011234 = 70196. If the address matches neither DRP
                            // address, nothing is stored but the frame still counts as handled.
                            if (buffer[1] == device.Address)
                                device.singleParamDrp = buffer[4] | (uint)buffer[5] << 8 | (uint)buffer[3] << 16;
                            else if (buffer[1] == device.second_drp_addr)
                                device.singleParamDrp2 = buffer[4] | (uint)buffer[5] << 8 | (uint)buffer[3] << 16;
                        }
                        return true;
                    }
                    break;
                case CMD_GETWORKTIME_MS:    // [HEADER][ADDR][0x07][u32 worktime_ms][u32 rotation_time][u32 high_load_time][u32 low_load_time]
                    if (buffer.Length == 20) {
                        // The four values are taken in offset order 3, 7, 11 and 15 into the
                        // fields assigned here.
                        device.cam1_rotation3_ms = ByteReader.GetUInt32(buffer, 3);
                        device.cam1_worktime_ms_underError = ByteReader.GetUInt32(buffer, 7);
                        device.cam1_worktime_ms_highLoad = ByteReader.GetUInt32(buffer, 11);
                        device.cam1_worktime_ms_lowLoad = ByteReader.GetUInt32(buffer, 15);
                        return true;
                    }
                    break;
                case CMD_GET_CAM2_WORKTIME_MS:  // [HEADER][ADDR][0x47][u32 worktime_ms][u32 rotation_time][u32 high_load_time][u32 low_load_time]
                    if (buffer.Length == 20) {
                        device.cam2_rotation3_ms = ByteReader.GetUInt32(buffer, 3);
                        device.cam2_worktime_ms_underError = ByteReader.GetUInt32(buffer, 7);
                        device.cam2_worktime_ms_highLoad = ByteReader.GetUInt32(buffer, 11);
                        device.cam2_worktime_ms_lowLoad = ByteReader.GetUInt32(buffer, 15);
                        return true;
                    }
                    break;
                case CMD_GET_UL:    // [HEADER][ADDR][0x08][u32 fwd][u32 back]
                    // The 16-byte form carries three values, and cam2_delta_ul is then set to 0.
                    // The 20-byte form adds cam2's delta at offset 15.
                    if (buffer.Length == 16 || buffer.Length == 20) {
                        device.fwd_fuel_uL = ByteReader.GetUInt32(buffer, 3);
                        device.back_fuel_uL = ByteReader.GetUInt32(buffer, 7);
                        device.cam1_delta_ul = ByteReader.GetUInt32(buffer, 11);
                        device.cam2_delta_ul = buffer.Length == 20 ? ByteReader.GetUInt32(buffer, 15) : 0;
                        return true;
                    }
                    break;
                case CMD_GET_IMP_TIME:  // [HEADER][ADDR][0x09][u32 cam1][u32 cam2][u32 cam3]
                    // When the 20-byte form is received, the device supplies the combined impulse
                    // time at offset 15. Otherwise it is averaged from the sensor times. Example
                    // with three sensors at 200, 220 and 240: (200 + 220 + 240) / 3 = 220. With
                    // any other sensorCount, only the first two are averaged.
                    if (buffer.Length == 16 || buffer.Length == 20) {
                        var imp_time_0 = ByteReader.GetUInt32(buffer, 3);
                        var imp_time_1 = ByteReader.GetUInt32(buffer, 7);
                        var imp_time_2 = ByteReader.GetUInt32(buffer, 11);
                        int imp_time;
                        if (buffer.Length == 20)
                            imp_time = ByteReader.GetSInt32(buffer, 15);
                        else if (device.sensorCount == 3)
                            imp_time = (int)((imp_time_0 + imp_time_1 + imp_time_2) / 3);
                        else
                            imp_time = (int)((imp_time_0 + imp_time_1) / 2);


                        // A zero average or a zero sensor time gives flow 0, which also avoids
                        // dividing by zero. The third time counts only when three sensors are
                        // configured. Example: 36.0 / 3 / 220 ≈ 0.0545.
                        var flow = (imp_time == 0 || imp_time_0 == 0 || imp_time_1 == 0 || (imp_time_2 == 0 && device.sensorCount == 3))
                            ? 0 
                            : 36.0 / device.sensorCount / imp_time;

                        device.cam1_imp_time_0 = imp_time_0;
                        device.cam1_imp_time_1 = imp_time_1;
                        device.cam1_imp_time_2 = imp_time_2;
                        device.cam1_imp_time = imp_time;
                        // Continuing the example with minute_ms 60000 and pulseVolume_ul 1000:
                        // 0.0545 × 60000 / 1000 / 60 ≈ 0.0545, then × 1000 / 10 ≈ 5.45.
                        device.cam1_AssumedFlowrate = flow * device.minute_ms / 1000.0 / 60.0 * device.pulseVolume_ul / 10.0;
                        return true;
                    }
                    break;
                case CMD_GET_CAM2_IMP_TIME: // [HEADER][ADDR][0x49][u32 cam1][u32 cam2][u32 cam3]
                    if (buffer.Length == 16 || buffer.Length == 20) {
                        // Same decoding as CMD_GET_IMP_TIME, but stored in the cam2 fields.
                        var imp_time_0 = ByteReader.GetUInt32(buffer, 3);
                        var imp_time_1 = ByteReader.GetUInt32(buffer, 7);
                        var imp_time_2 = ByteReader.GetUInt32(buffer, 11);
                        int imp_time;
                        if (buffer.Length == 20)
                            imp_time = ByteReader.GetSInt32(buffer, 15);
                        else if (device.sensorCount == 3)
                            imp_time = (int)((imp_time_0 + imp_time_1 + imp_time_2) / 3);
                        else
                            imp_time = (int)((imp_time_0 + imp_time_1) / 2);

                        var flow = (imp_time == 0 || imp_time_0 == 0 || imp_time_1 == 0 || (imp_time_2 == 0 && device.sensorCount == 3))
                            ? 0
                            : 36.0 / device.sensorCount / imp_time;

                        device.cam2_imp_time_0 = imp_time_0;
                        device.cam2_imp_time_1 = imp_time_1;
                        device.cam2_imp_time_2 = imp_time_2;
                        device.cam2_imp_time = imp_time;
                        device.cam2_AssumedFlowrate = flow * device.minute_ms / 1000.0 / 60.0 * device.pulseVolume_ul / 10.0;
                        return true;
                    }
                    break;
                case CMD_MINUTEMARK_START:  // [HEADER][ADDR][0x0C]
                    if (buffer.Length == 4) {   // We don't care how much was transmitted, but there should be packet
                        // This flag is what MinuteCalibration waits for; until it is set, the
                        // calibration stops after one second.
                        calibration_start_confirmed = true;
                        return true;
                    }
                    break;
                case CMD_MINUTEMARK_END:    // [HEADER][ADDR][0x0D][u32 ticks]
                    if (buffer.Length == 8) {
                        var minute_ms = ByteReader.GetUInt32(buffer, 3);
                        // The measured tick count is stored, and unsaved changes are flagged only
                        // when it differs from the current value.
                        if (device.minute_ms != minute_ms) {
                            device.minute_ms = minute_ms;
                            device.HasUnsavedChanges = true;
                        }
                        return true;
                    }
                    break;
                case CMD_READ_ROTATIONS:    // [HEADER][ADDR][0x0E][s32 rotations]
                    if (buffer.Length == 8) {
                        // Rotations are signed, so reverse turning can arrive as a negative count.
                        device.cam1_rotations = ByteReader.GetSInt32(buffer, 3);
                        return true;
                    }
                    break;
                case CMD_CAM2_READ_ROTATIONS:   // [HEADER][ADDR][0x4E][s32 rotations]
                    if (buffer.Length == 8) {
                        device.cam2_rotations = ByteReader.GetSInt32(buffer, 3);
                        return true;
                    }
                    break;
                case CMD_DOUBLE_GET_VOLUMECORRECTION:    // [HEADER][ADDR][0x43][[u16 PlusСam1][u16 MinusCam1][u16 PlusCam2][u16 MinusCam2]]
                    if (buffer.Length == 16) {
                        // The data flag is set before the values are read, and the write
                        // acknowledgement below clears it again.
                        device.HasDcamVolumeCorrectionData = true;
                        device.volumeCorrection.ReadFromBytesArray(buffer, 3);
                        return true;
                    }
                    break;
                case CMD_DOUBLE_SET_VOLUMECORRECTION:
                    // The acknowledgement marks unsaved changes, drops the cached correction and
                    // requests it again. The read-back goes through the same device-type check as
                    // the write and throws for devices outside it.
                    if (buffer.Length == 4) {
                        device.HasUnsavedChanges = true;
                        device.HasDcamVolumeCorrectionData = false;
                        GetDoubleVolumeCorrection(device);
                        return true;
                    }
                    break;
                case CMD_READ_SERIAL:   // [HEADER][ADDR][0x10][L u8 length][S char*14 string][\0]
                    // Accepted lengths are 10 to 20 bytes. Byte 3 is a length field that counts
                    // the serial's characters plus one.
                    if (buffer.Length >= 10 && buffer.Length <= 20) {
                        // fixes for old firmware
                        if (buffer[3] < 6 || buffer[3] > 16) {
                            // A length field outside 6..16 is replaced with the frame length minus
                            // 4. Example: a 14-byte frame with field 0 becomes 10, so 9 characters
                            // are read from index 4.
                            var newLen = (byte)(buffer.Length - 4);
                            Logging.Logger.Log($"F2Handler: Error in Serial length field (was {buffer[3]}, set to {newLen})");
                            buffer[3] = newLen;
                        }
                        // Characters from index 4 up to the byte before last that are control
                        // characters, spaces or non-ASCII are replaced with '.'. This way the
                        // decoded serial contains only printable ASCII.
                        for (int i = 4; i < buffer.Length - 1; i++) {
                            if (buffer[i] <= 32 || buffer[i] >= 127)
                                buffer[i] = (byte)'.';
                        }

                        // for everyone
                        var receivedSerial = Encoding.ASCII.GetString(buffer, 4, buffer[3] - 1);
                        // A stored serial that equals the received one plus a 4-character "_NNN"
                        // suffix was already de-duplicated here. For example, "AB1234_512" against
                        // "AB1234" is kept unchanged.
                        if (device.SerialNumber.Length == receivedSerial.Length + 4 && device.SerialNumber.StartsWith(receivedSerial) && device.SerialNumber[receivedSerial.Length] == '_') {
                            return true;
                        }

                        // A different serial on an already identified device is treated as a
                        // replacement unit, and all of its cached data is dropped before the new
                        // serial is stored.
                        if (device.HasSerialNumber && device.SerialNumber != receivedSerial) {
                            Logging.Logger.Log($"F2Handler: Device {device} serial changed to \"{receivedSerial}\". Assuming new device");
                            device.ForgetAll();
                        }
                        else
                            Logging.Logger.Log($"F2Handler: Set serial \"{receivedSerial}\" for {device.Address}");

                        device.SerialNumber = receivedSerial;

                        // if dublicate serial - JUST in case, BUT without dublicates this message is never triggered
                        if (_f2DevicesManager.IsDevicesWithSameSerialFound) {
                            // Random.Next(100, 999) yields 100 to 998, so the suffix always has
                            // three digits and the stored serial grows by exactly four characters,
                            // which the suffix check above relies on.
                            var addSerial = $"_{Program.randomGenerator.Next(100, 999)}";
                            Logging.Logger.Log($"F2Handler: Dublicate serial '{receivedSerial}', adding '{addSerial}'");
                            device.SerialNumber += addSerial;

                            // The port handler is paused while the warning is shown and resumed
                            // after it is dismissed.
                            _serialPortHandler.Pause();
                            MessageBoxPresets.ShowWarning(
                                "Виявлено лічильники з однаковим серійним номером (" + receivedSerial + ")."
                                + "\nЗа необхідності перескануйте мережу, інакше змініть серійний номер у налаштуваннях одного із них"
                                + "\n\nДля запобігання плутанині серійний номер останнього пристрою тимчасово відображається із випадковим закінченням (" + addSerial + ")"
                                , "Увага", MessageBoxButtons.OK);
                            _serialPortHandler.Resume();
                        }
                        return true;
                    }
                    break;
                case CMD_READ_FLOWMAP1: // [HEADER][ADDR][0x11][u32[6] flow_frequency]
                    // Parts 1 and 2 are 28 bytes: 3 header bytes, six 32-bit values and one more
                    // byte.
                    if (buffer.Length == 28) {
                        device.flowmap.ReadFromBytesArray(buffer, 3, 1);
                        device.HasFlowmapPart1 = true;
                        return true;
                    }
                    break;
                case CMD_READ_FLOWMAP2: // [HEADER][ADDR][0x12][u32[6] flow_frequency]
                    if (buffer.Length == 28) {
                        device.flowmap.ReadFromBytesArray(buffer, 3, 2);
                        device.HasFlowmapPart2 = true;
                        return true;
                    }
                    break;
                case CMD_READ_FLOWMAP3: // [HEADER][ADDR][0x13][u32[6] flow_frequency][uint8 flags]
                    if (buffer.Length == 29) {
                        device.flowmap.ReadFromBytesArray(buffer, 3, 3);
                        device.HasFlowmapPart3 = true;

                        // The flag byte at offset 27 packs several settings. Bit 0 is the
                        // flowmap-used flag; bits 1 and 2 select the reversed direction (-1) for
                        // cam1 and cam2; bits 5 to 7 give the sensor count. Example: 0x63 means
                        // flowmap used, cam1 -1, cam2 +1 and 3 sensors.
                        device.FlowmapUsed = (byte)(buffer[27] & 1);
                        device.cam1_direction = (sbyte)((buffer[27] & 2) > 0 ? -1 : 1);
                        device.cam2_direction = (sbyte)((buffer[27] & 4) > 0 ? -1 : 1);
                        device.sensorCount = (byte)(buffer[27] >> 5);
                        return true;
                    }
                    break;
                case CMD_READ_LIMIT_SETTINGS:   // [HEADER][ADDR][0x14][u32 max_time_passes][u32 worktime_threshold][u32 pulseVolume_ul][u32 minute_ms]
                    // Four 32-bit settings at offsets 3, 7, 11 and 15. This includes minute_ms,
                    // which SetLimitSettings does not write.
                    if (buffer.Length == 20) {
                        device.HasLimitSettingsData = true;
                        device.max_time_inactive_ms = ByteReader.GetUInt32(buffer, 3);
                        device.thresholdFlow = ByteReader.GetUInt32(buffer, 7);
                        device.pulseVolume_ul = ByteReader.GetUInt32(buffer, 11);
                        device.minute_ms = ByteReader.GetUInt32(buffer, 15);
                        return true;
                    }
                    break;
                case CMD_READ_FW_VERSION:   // [HEADER][ADDR][0x15][CHAR[] string description]
                    // The firmware text is 8 to 13 bytes between the command byte and the last
                    // byte. Unprintable bytes are replaced with '.', and trailing whitespace is
                    // trimmed.
                    if (buffer.Length >= 12 && buffer.Length <= 17) {
                        try {
                            for (int i = 3; i < buffer.Length - 1; i++) {
                                if (buffer[i] <= 32 || buffer[i] >= 127)
                                    buffer[i] = (byte)'.';
                            }

                            var fw = Encoding.ASCII.GetString(buffer, 3, buffer.Length - 4).TrimEnd();
                            Logging.Logger.Log($"F2Handler: Got firmware \"{fw}\" for {device}");
                            device.FirmwareString = fw;
                        }
                        catch (Exception e) {
                            // A decoding failure is logged and leaves an empty firmware string,
                            // but the frame still counts as handled.
                            Logging.Logger.LogException(e, "parsing FirmwareVersion");
                            device.FirmwareString = string.Empty;
                        }
                        return true;
                    }
                    break;
                case CMD_READ_CAN_PARAMS:
                    // The timeout is read from offset 3 in both accepted lengths.
                    if (buffer.Length == 8 || buffer.Length == 9) {
                        device.HasCanParamsData = true;
                        device.can_timeout_ms = ByteReader.GetUInt32(buffer, 3);
                        return true;
                    }
                    break;
                case CMD_GET_UNIQUE_ID: // [HEADER][ADDR][0x1E][u8 unique_id[12]][u8 pcb_type]
                    // The 12-byte ID occupies offsets 3 to 14. Only the 17-byte form adds the PCB
                    // type at offset 15.
                    if (buffer.Length == 16 || buffer.Length == 17) {
                        device.HasUniqueID = true;
                        device.unique_id = new byte[12];
                        Buffer.BlockCopy(buffer, 3, device.unique_id, 0, 12);
                        if (buffer.Length == 17)
                            device.pcbType = (DevicePcbType)buffer[15];
                        return true;
                    }
                    break;
                case CMD_GET_DRP_OPTIONS:   // [HEADER][ADDR][0x1D][u8 drp_address]
                    if (buffer.Length == 6) {
                        device.HasAlternateDrpOptions = true;
                        // The low four bits give the second DRP address; 0 makes
                        // GetSingleParamDrp2 refuse to send.
                        device.second_drp_addr = (byte)(buffer[3] & 15);
                        return true;
                    }
                    break;
                case CMD_SET_DRP_OPTIONS: // [HEADER][ADDR][0x2D]
                    if (buffer.Length == 4) {
                        device.HasUnsavedChanges = true;
                        // The acknowledgement of the DRP write reads the options back to confirm
                        // the stored address.
                        GetAltDrpOptions(device);
                        return true;
                    }
                    break;
                case CMD_WRITE_SERIAL:        // [HEADER][ADDR][0x20]
                    if (buffer.Length == 4) {
                        device.HasUnsavedChanges = true;
                        // The stored serial is cleared before re-reading, so the device has no
                        // serial until the read reply arrives.
                        device.SerialNumber = "";
                        GetSerialNumber(device);
                        return true;
                    }
                    break;
                case CMD_WRITE_ADDRESS_FLAGS: // [HEADER][ADDR][0x25]
                    if (buffer.Length == 4) {
                        device.HasUnsavedChanges = true;
                        device.HasFlowmapPart3 = false;
                        // Address and flags live in the flag byte of flowmap part 3, so that part
                        // is marked stale and requested again.
                        GetFlowMap(device, 3);
                        return true;
                    }
                    break;
                case CMD_WRITE_LIMIT_SETTINGS:      // [HEADER][ADDR][0x24]
                    // Each write acknowledgement below follows the same pattern: it marks unsaved
                    // changes, clears the matching data flag and re-reads the written data.
                    if (buffer.Length == 4) {
                        device.HasUnsavedChanges = true;
                        device.HasLimitSettingsData = false;
                        GetLimitSettings(device);
                        return true;
                    }
                    break;
                case CMD_WRITE_FLOWMAP1:        // [HEADER][ADDR][0x21]
                    if (buffer.Length == 4) {
                        device.HasUnsavedChanges = true;
                        device.HasFlowmapPart1 = false;
                        GetFlowMap(device, 1);
                        return true;
                    }
                    break;
                case CMD_WRITE_FLOWMAP2:        // [HEADER][ADDR][0x22]
                    if (buffer.Length == 4) {
                        device.HasUnsavedChanges = true;
                        device.HasFlowmapPart2 = false;
                        GetFlowMap(device, 2);
                        return true;
                    }
                    break;
                case CMD_WRITE_FLOWMAP3:        // [HEADER][ADDR][0x23]
                    if (buffer.Length == 4) {
                        device.HasUnsavedChanges = true;
                        device.HasFlowmapPart3 = false;
                        GetFlowMap(device, 3);
                        return true;
                    }
                    break;
                case CMD_WRITE_CAN_PARAMS:  // [HEADER][ADDR][0x2A]
                    if (buffer.Length == 4) {
                        device.HasUnsavedChanges = true;
                        device.HasCanParamsData = false;
                        GetCanParams(device);
                        return true;
                    }
                    break;
                case CMD_WRITE_ADDRESS_V2:
                    // The V2 address acknowledgement only marks unsaved changes and issues no
                    // read-back.
                    if (buffer.Length == 4) {
                        device.HasUnsavedChanges = true;
                        return true;
                    }
                    break;
                case CMD_WRITE_FLAGS_V2:
                    // Like CMD_WRITE_ADDRESS_FLAGS, the V2 flags acknowledgement refreshes part 3
                    // of the flowmap to pick up the new flag byte.
                    if (buffer.Length == 4) {
                        device.HasUnsavedChanges = true;
                        device.HasFlowmapPart3 = false;
                        GetFlowMap(device, 3);
                        return true;
                    }
                    break;
                case CMD_SAVE_CALIBRATION:  // [HEADER][ADDR][0x26]
                    if (buffer.Length == 4) {
                        device.HasUnsavedChanges = false;
                        return true;
                    }
                    break;
                case CMD_RESET_FROMSTART:   // [HEADER][ADDR][0x28]
                    if (buffer.Length == 4) {
                        device.VolumeFromStart = 0.0;
                        device.Worktime_fromstart = 0;
                        return true;
                    }
                    break;
                case CMD_DCAM_WORK_MODE:    // [HEADER][ADDR][0x40][u8 mode]
                    if (buffer.Length == 5) {
                        // Only the low four bits carry the mode. A value above the largest defined
                        // DCAM_MODE is logged and replaced with NONE, so the device never holds an
                        // undefined mode.
                        device.dcam_mode = (DCAM_MODE)(buffer[3] & 15);
                        device.HasDcamModeData = true;

                        var max = Enum.GetValues(typeof(DCAM_MODE)).Cast<DCAM_MODE>().Max();
                        if (device.dcam_mode > max) {
                            Logging.Logger.Log($"Mode of {device} is unknown ({device.dcam_mode})");
                            device.dcam_mode = DCAM_MODE.NONE;
                        }
                        return true;
                    }
                    break;
                case CMD_DOUBLE_FROMSTART:  // [HEADER][ADDR][0x41][s32 cam1_forward][s32 cam2_forward]
                    // Both from-start forward counters are read as signed 32-bit values at offsets
                    // 3 and 7, without scaling.
                    if (buffer.Length == 12) {
                        device.cam1_fromstart_forward = ByteReader.GetSInt32(buffer, 3);
                        device.cam2_fromstart_forward = ByteReader.GetSInt32(buffer, 7);
                        return true;
                    }
                    break;
                case CMD_DOUBLE_FLOWRATES:  // [HEADER][ADDR][0x42][s32 flowrate1][s32 flowrate2]
                    if (buffer.Length == 12) {
                        // Calibrated flowrates arrive in thousandths, like the flowrate in
                        // CMD_GET_MIN_REQUIRED.
                        device.cam1_calibratedFlowrate = ByteReader.GetSInt32(buffer, 3) / 1000.0;
                        device.cam2_calibratedFlowrate = ByteReader.GetSInt32(buffer, 7) / 1000.0;
                        return true;
                    }
                    break;
            }

            // Reached for commands without a case and for any handled command whose length did not
            // match.
            return false;
        }

        /// <summary>
        /// Runs a timed start/end exchange of about 30 seconds and shows its progress in a window.
        /// While it runs, the port handler's minimum priority is raised to Realtime and the frames
        /// are sent with that priority. If the start is not confirmed within one second, the end
        /// frame is sent at once and the run stops. Closing the window cancels the run.
        /// </summary>
        public async Task MinuteCalibration(F2Device device) {
            Logging.Logger.Log($"F2Handler: time calibration for {device} starting...");
            var calibrateFormCountdown = new ProgressWindow("Таймер", "0,00 / 30 s - Підготовка...");

            _serialPortHandler.MinMessagePriority = MessagePriority.Realtime;
            // The flag is reset first, so a confirmation from an earlier run cannot count for this
            // one.
            if (calibration_start_confirmed)
                calibration_start_confirmed = false;

            // Both frames are built and checksummed up front and sent straight to the port
            // handler, bypassing Send. This keeps the work between the timer and the transmission
            // small.
            var bStart = GenerateByteBuffer(4, device, CMD_MINUTEMARK_START);
            var bEnd = GenerateByteBuffer(4, device, CMD_MINUTEMARK_END);
            LlsCrcCalc.Add_LLS_CRC(bStart);
            LlsCrcCalc.Add_LLS_CRC(bEnd);

            var time = new Stopwatch();
            // The timer starts only after the queues have emptied, right before the start frame,
            // so the measured interval begins as close to the transmission as possible.
            await _serialPortHandler.WaitForEmptyQueues();
            time.Start();
            _serialPortHandler.Send(bStart, MessagePriority.Realtime);

            while (true) {
                await Task.Delay(10);
                var elapsed_time = time.ElapsedMilliseconds;

                calibrateFormCountdown.SetLabel($"{elapsed_time / 1000f:F2} / 30 c");
                calibrateFormCountdown.Value = elapsed_time / 30000f;

                // Without confirmation after one second, the end frame is sent immediately and the
                // loop ends. This path later reports that calibration is unsupported or that the
                // command was not received.
                if (!calibration_start_confirmed && elapsed_time > 1000) {
                    _serialPortHandler.Send(bEnd, MessagePriority.Realtime);
                    break;
                }

                // The loop also ends when the window is closed or at 29800 ms, which leaves the
                // remaining time to the final wait below.
                if (calibrateFormCountdown.IsDisposed || elapsed_time >= 29800)
                    break;
            }

            // ready to stop?
            if (calibration_start_confirmed && time.ElapsedMilliseconds >= 29000) {
                // A busy loop that spins until 29998 ms on the stopwatch. The end frame therefore
                // goes out at that moment instead of being limited to the 10 ms steps of the
                // polling loop.
                while (true) {
                    var elapsed_time = time.ElapsedMilliseconds;
                    if (elapsed_time >= 29998) {
                        break;
                    }
                }

                // The end frame makes the device reply with its tick count, which the
                // CMD_MINUTEMARK_END handler stores as minute_ms.
                _serialPortHandler.Send(bEnd, MessagePriority.Realtime);
                calibrateFormCountdown.SetLabel("Калібровку завершено");
                time.Stop();
                Logging.Logger.Log("F2Handler: Time calibration done");
            }
            else if (calibrateFormCountdown.IsDisposed)
                Logging.Logger.Log("F2Handler: Time calibration cancelled");
            else {
                // The not-started path fills the progress bar and leaves a message; no second end
                // frame is sent because it was already sent inside the loop.
                calibrateFormCountdown.Value = 1.0f;
                calibrateFormCountdown.SetLabel($"Калібровка не підтримується\n  або команда не отримана");
                Logging.Logger.Log("F2Handler: Time calibration not started/not supported");
            }

            // The window stays open for about one second in total so the final message can be
            // read, unless the user has already closed it.
            await Task.Delay(100);
            if (!calibrateFormCountdown.IsDisposed) {
                await Task.Delay(900);
                calibrateFormCountdown.Close();
            }

            // The minimum priority is always set back to Low at the end, whatever its value was
            // before the call.
            _serialPortHandler.MinMessagePriority = MessagePriority.Low;
        }

        /// <summary>
        /// A second call does nothing. The first removes the two port subscriptions, so this
        /// handler no longer receives data or clears fragments on ticks.
        /// </summary>
        public void Dispose() {
            if (IsDisposed)
                return;
            IsDisposed = true;
            if (_serialPortHandler != null) {
                _serialPortHandler.OnDataReceived -= Serial_DataReceived;
                _serialPortHandler.OnTick -= Serial_Tick;
            }
        }

        /// <summary>
        /// Writes a new total volume and worktime in one 12-byte frame, the fuel value at offset 3
        /// and the minutes at offset 7.
        /// </summary>
        internal void SetNewTotalValues(F2Device device, int totalFuel_ml, int totalTime_min) {
            var buffer = GenerateByteBuffer(12, device, CMD_SET_TOTAL);

            // The millilitres are converted to tens of millilitres and rounded away from zero. For
            // example, 12345 becomes 1234.5 and is sent as 1235; 12344 becomes 1234.4 and is sent
            // as 1234.
            BitConverter.GetBytes(Fenvato.MathUtils.MathUtils.Round(totalFuel_ml / 10.0f, MidpointRounding.AwayFromZero)).CopyTo(buffer, 3);
            BitConverter.GetBytes(totalTime_min).CopyTo(buffer, 7);

            Send(buffer, MessagePriority.High);
        }
    }
}
