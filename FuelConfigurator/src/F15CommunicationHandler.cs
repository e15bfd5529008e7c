/*
 * Builds request frames for devices on a serial bus, passes them through the LLS CRC step and a
 * shared SerialPortHandler, and decodes reply frames into public fields. Each request method fills
 * a header, address and command byte plus an optional raw payload, then Send adds the CRC and
 * queues the frame with a priority. Replies arrive through Serial_DataReceived, which checks
 * length, header and CRC. It then hands the frame to SelectResponceType, which updates fields by
 * command byte, and calls the constructor's callback with the address and command so the caller
 * can read those fields. Scan485 and OneMinuteCalibration raise the handler's minimum message
 * priority while they run and set it back to Low afterwards.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Fenvato.LLS_CRC;
using Fenvato.PopUpWindows;
using Fenvato.MathUtils;

namespace FuelConfigurator
{
	public class F15CommunicationHandler
	{
		/// <summary>
		/// Replies must carry RESPONCE_HEADER in byte 0. FindConstantName also uses both headers to
		/// pick a REQ_ or RESP_ prefix for logs.
		/// </summary>
		public const int REQUEST_HEADER = 0x33; // 51
		public const int RESPONCE_HEADER = 0x23; // 35

		/// <summary>
		/// Command codes travel in byte 2 of each frame, and replies are dispatched on that same
		/// byte against these constants.
		/// </summary>
		public const int CMD_NOT_ASKED_LONG = 0x00;
		public const int CMD_GET_MIN_REQUIRED = 0x01;
		public const int CMD_GET_TOTAL = 0x02;
		public const int CMD_GET_FROMSTART = 0x03;
		public const int CMD_TEST_FLOWMAP = 0x04;
		public const int CMD_GET_UNSAVED = 0x05;
		public const int CMD_SINGLEPARAM = 0x06;
		public const int CMD_GETWORKTIME_MS = 0x07;
		public const int CMD_GET_UL = 0x08;
		public const int CMD_GET_IMP_TIME = 0x09;
		public const int CMD_TEST_PULSE = 0x0A;
		public const int CMD_REBOOT = 0x0B;
		/// <summary>
		/// MINUTEMARK_START and MINUTEMARK_END lack the CMD prefix, and CMD_GET_ROTATIONS below is
		/// private, so FindConstantName never names any of the three.
		/// </summary>
		public const int MINUTEMARK_START = 0x0C; //12
		public const int MINUTEMARK_END = 0x0D;
		private const int CMD_GET_ROTATIONS = 0x0E;
		public const int CMD_READ_SERIAL = 0x10;
		public const int CMD_READ_FLOWMAP1 = 0x11;
		public const int CMD_READ_FLOWMAP2 = 0x12;
		public const int CMD_READ_FLOWMAP3 = 0x13;
		public const int CMD_READ_LIMIT_SETTINGS = 0x14; //20
		public const int CMD_READ_FW_VERSION = 0x15; //21
		public const int CMD_WRITE_SERIAL = 0x20;
		public const int CMD_WRITE_FLOWMAP1 = 0x21;
		public const int CMD_WRITE_FLOWMAP2 = 0x22;
		public const int CMD_WRITE_FLOWMAP3 = 0x23;
		public const int CMD_WRITE_LIMIT_SETTINGS = 0x24;
		public const int CMD_WRITE_ADDRESS_FLAGS = 0x25;
		public const int CMD_SAVE_WRITE_CALIBRATION = 0x26;
		public const int CMD_SAVE_RESET_ALL = 0x27;
		public const int CMD_RESET_FROMSTART = 0x28;
		public const int CMD_RESET_CALIBRATIONS = 0x29;

		/// <summary>
		/// Addresses are four bits wide: SetAddressDirectionFlowmap masks with this value, and
		/// Scan485 polls 0 through 15.
		/// </summary>
		public const int MAX_ADDRESS = 15;

		/// <summary>
		/// Invoked with the reply's address and command byte for every frame that passes the checks
		/// in Serial_DataReceived.
		/// </summary>
		private readonly Action<int, int> successDataReceived;
		/// <summary>
		/// Set when a MINUTEMARK_START reply arrives. OneMinuteCalibration clears it before sending
		/// and polls it to decide whether the device accepted the start.
		/// </summary>
		private bool calibration_start_confirmed;

		#region Fields
		public int worktime_minutes_total;
		public int worktime_minutes_underError;
		public int worktime_minutes_highLoad;
		public int worktime_minutes_lowLoad;

		public int worktime_minutes_fromstart;
		public int worktime_minutes_fromstart_underError;
		public int worktime_minutes_fromstart_highLoad;
		public int worktime_minutes_fromstart_lowLoad;

		/// <summary>
		/// The fuel doubles hold raw device counts divided by 100, so a raw 12345 becomes 123.45.
		/// </summary>
		public double total_fuels;//_mlE2;
		public double total_fuel_highLoad;// _mlE2;
		public double total_fuel_lowLoad;// _mlE2;

		public uint unsaved_fuel_highLoad;// _mlE2;
		public uint unsaved_fuel_lowLoad;// _mlE2;
		public int unsaved_fuel_limit;

		public double fromStart_fuels;//_mlE2;
		public double fromStart_fuel_highLoad;// _mlE2;
		public double fromStart_fuel_lowLoad;// _mlE2;

		public double rate_LperH;

		public uint imp_time_0;
		public uint imp_time_1;
		public uint imp_time_2;
		public uint imp_time;

		public uint worktime_ms_total;
		public uint worktime_ms_underError;
		public uint worktime_ms_highLoad;
		public uint worktime_ms_lowLoad;

		public uint rotation3_ms;

		public uint fwd_fuel_uL;
		public uint back_fuel_uL;
		public uint _delta_ul;
		#endregion


		#region Unique Variables

		public string[] serial_numbers;
		public string firmware_version;
		/// <summary>
		/// Filled from bit 1 of the flags byte in the third flow-map reply: a set bit gives -1 and
		/// a clear bit gives +1.
		/// </summary>
		public sbyte direction = 1;

		internal uint pulse_volume;
		internal uint[] flowmap;
		internal double singleparam;
		internal uint[] test_uint_values;
		internal int rec_address;

		public uint max_time_inactive_ms = 30000; // время неограниченного выдува топлива (при неактивном датчике)
		public uint minute_ms = 58000;
		public uint thresholdFlow = 4000;
		internal double assumed_flow;
		public int hall_states = 0;

		internal byte flowmapUsed = 0;
		/// <summary>
		/// Read from the top three bits of the flow-map flags byte. It divides the pulse-time flow
		/// estimate and decides how many pulse times are averaged.
		/// </summary>
		internal byte sensCount = 3;
		internal int rotations = 0;
		#endregion

		readonly SerialPortHandler serialHandler;

		public bool Ready => serialHandler.Ready;


		public F15CommunicationHandler(SerialPortHandler serialPortHandler, Action<int, int> DataReceived)
		{
			if (serialPortHandler == null)
				throw new ArgumentNullException(nameof(serialPortHandler));
			if (DataReceived == null)
				throw new ArgumentNullException(nameof(DataReceived));

			this.serialHandler = serialPortHandler;
			// Once subscribed, every frame the port receives is parsed by this instance.
			this.serialHandler.SerialDataReceived += this.Serial_DataReceived;

			this.successDataReceived = DataReceived;

			// CMD_READ_FLOWMAP2 is 0x12, so flowmap gets 18 entries, with each of the three
			// flow-map frames carrying 6. CMD_READ_SERIAL is 0x10, which gives one serial slot for
			// each address from 0 through 15.
			flowmap = new uint[CMD_READ_FLOWMAP2];
			serial_numbers = new string[CMD_READ_SERIAL];
		}


		/// <summary>
		/// Every request passes through here except the calibration marks, which get their CRC up
		/// front.
		/// </summary>
		private void Send(byte[] buffer, SerialPortHandler.MessagePriority priority = SerialPortHandler.MessagePriority.Low)
		{
			LlsCrcCalc.Add_LLS_CRC(buffer);
			serialHandler.Send(buffer, priority);
		}


		/// <summary>
		/// Only bytes 0-2 are filled, and payload bytes stay zero until the caller writes them.
		/// Callers size frames as three header bytes plus the payload plus one trailing byte.
		/// Lengths outside 4..64 throw.
		/// </summary>
		private byte[] GenerateByteBuffer(int length, int address, int command, int header = REQUEST_HEADER)
		{
			if (length < 4 || length > 64)
				throw new ArgumentOutOfRangeException(nameof(length),
					$"Array length must be between 4 and 80 (inclusive)\n(current={length})");

			var buffer = new byte[length];
			buffer[0] = (byte)header;
			buffer[1] = (byte)address;
			buffer[2] = (byte)command;

			return buffer;
		}


		#region Tools

		/// <summary>
		/// 0x0A
		/// </summary>
		public void TestPulse(int addr)
		{
			byte[] buffer = GenerateByteBuffer(4, addr, CMD_TEST_PULSE, REQUEST_HEADER);
			this.Send(buffer, priority: SerialPortHandler.MessagePriority.Low);
		}


		/// <summary>
		/// 0x0B
		/// </summary>
		internal void Reboot(int addr)
		{
			byte[] buffer = GenerateByteBuffer(4, addr, CMD_REBOOT, REQUEST_HEADER);
			this.Send(buffer, priority: SerialPortHandler.MessagePriority.Low);
		}

		internal void GetRotations(int addr)
		{
			var buffer = GenerateByteBuffer(4, addr, CMD_GET_ROTATIONS, REQUEST_HEADER);

			this.Send(buffer, priority: SerialPortHandler.MessagePriority.Low);
		}
		#endregion


		#region Diagnostic operations

		/// <summary>
		/// 0x01
		/// </summary>
		public void GetMinRequired(int addr)
		{
			var buffer = GenerateByteBuffer(4, addr, CMD_GET_MIN_REQUIRED, REQUEST_HEADER);
			this.Send(buffer, priority: SerialPortHandler.MessagePriority.Low);
		}


		/// <summary>
		/// 0x02
		/// </summary>
		public void GetTotal(int addr)
		{
			var buffer = GenerateByteBuffer(4, addr, CMD_GET_TOTAL, REQUEST_HEADER);
			this.Send(buffer, priority: SerialPortHandler.MessagePriority.Low);
		}


		/// <summary>
		/// 0x03
		/// </summary>
		public void GetFromStart(int addr)
		{
			var buffer = GenerateByteBuffer(4, addr, CMD_GET_FROMSTART, REQUEST_HEADER);
			this.Send(buffer, priority: SerialPortHandler.MessagePriority.Low);
		}


		/// <summary>
		/// 0x04
		/// </summary>
		public void TestFlowMap(int addr, uint testValue)
		{
			// Wrapping the value in an array lets Buffer.BlockCopy copy its four bytes, in machine
			// byte order, into bytes 3-6 of the 8-byte frame.
			uint[] uintValue = new uint[] { testValue };

			var buffer = GenerateByteBuffer(8, addr, CMD_TEST_FLOWMAP, REQUEST_HEADER);
			Buffer.BlockCopy(uintValue, 0, buffer, 3, 4);

			this.Send(buffer, priority: SerialPortHandler.MessagePriority.Low);
		}


		/// <summary>
		/// 0x06
		/// </summary>
		public void GetSingleParam(int addr)
		{
			var buffer = GenerateByteBuffer(4, addr, CMD_SINGLEPARAM, REQUEST_HEADER);
			this.Send(buffer, priority: SerialPortHandler.MessagePriority.Low);
		}
		#endregion


		#region Debug operations

		/// <summary>
		/// 0x07
		/// </summary>
		public void GetDebugWorktimeMs(int addr)
		{
			var buffer = GenerateByteBuffer(4, addr, CMD_GETWORKTIME_MS, REQUEST_HEADER);
			this.Send(buffer, priority: SerialPortHandler.MessagePriority.Low);
		}


		/// <summary>
		/// 0x08
		/// </summary>
		public void GetDebugFuelUl(int addr)
		{
			var buffer = GenerateByteBuffer(4, addr, CMD_GET_UL, REQUEST_HEADER);
			this.Send(buffer, priority: SerialPortHandler.MessagePriority.Low);
		}


		/// <summary>
		/// 0x05
		/// </summary>
		public void GetDebugFuelUnsaved(int addr)
		{
			var buffer = GenerateByteBuffer(4, addr, CMD_GET_UNSAVED, REQUEST_HEADER);
			this.Send(buffer, priority: SerialPortHandler.MessagePriority.Low);
		}


		/// <summary>
		/// 0x09
		/// </summary>
		public void GetDebugImpTimes(int addr)
		{
			var buffer = GenerateByteBuffer(4, addr, CMD_GET_IMP_TIME, REQUEST_HEADER);
			this.Send(buffer, priority: SerialPortHandler.MessagePriority.Low);
		}
		#endregion


		#region Read data

		/// <summary>
		/// 0x10
		/// </summary>
		public void GetSerialNumber(int addr)
		{
			var buffer = GenerateByteBuffer(4, addr, CMD_READ_SERIAL, REQUEST_HEADER);
			// Sent at High priority, the level Scan485 sets as the handler's minimum while it
			// polls.
			this.Send(buffer, priority: SerialPortHandler.MessagePriority.High);
		}


		/// <summary>
		/// 0x11 - 0x13
		/// </summary>
		public void GetFlowMap(int addr)
		{
			// Three separate requests are sent. Each reply fills a fixed third of flowmap, so the
			// replies may arrive in any order.
			var buffer = GenerateByteBuffer(4, addr, CMD_READ_FLOWMAP1, REQUEST_HEADER);
			this.Send(buffer, priority: SerialPortHandler.MessagePriority.Low);

			buffer = GenerateByteBuffer(4, addr, CMD_READ_FLOWMAP2, REQUEST_HEADER);
			this.Send(buffer, priority: SerialPortHandler.MessagePriority.Low);

			buffer = GenerateByteBuffer(4, addr, CMD_READ_FLOWMAP3, REQUEST_HEADER);
			this.Send(buffer, priority: SerialPortHandler.MessagePriority.Low);
		}


		/// <summary>
		/// 0x14
		/// </summary>
		public void GetLimitSettings(int addr)
		{
			var buffer = GenerateByteBuffer(4, addr, CMD_READ_LIMIT_SETTINGS, REQUEST_HEADER);
			this.Send(buffer, priority: SerialPortHandler.MessagePriority.Low);
		}


		/// <summary>
		/// 0x15
		/// </summary>
		public void GetFirmwareVersion(int addr)
		{
			var buffer = GenerateByteBuffer(4, addr, CMD_READ_FW_VERSION, REQUEST_HEADER);
			this.Send(buffer, priority: SerialPortHandler.MessagePriority.High);
		}
		#endregion


		#region Write commands

		/// <summary>
		/// 0x28
		/// </summary>
		public void ResetFromStartCounters(int addr)
		{
			var buffer = GenerateByteBuffer(4, addr, CMD_RESET_FROMSTART, REQUEST_HEADER);
			this.Send(buffer, priority: SerialPortHandler.MessagePriority.Low);
		}


		/// <summary>
		/// 0x27
		/// </summary>
		public void ResetTotalCounters(int addr)
		{
			var buffer = GenerateByteBuffer(4, addr, CMD_SAVE_RESET_ALL, REQUEST_HEADER);
			this.Send(buffer, priority: SerialPortHandler.MessagePriority.Low);
		}


		/// <summary>
		/// 0x26 - command for writing of the counters to persistent memory
		/// </summary>
		public void WriteToPersistentMemory(int addr)
		{
			var buffer = GenerateByteBuffer(4, addr, CMD_SAVE_WRITE_CALIBRATION, REQUEST_HEADER);
			this.Send(buffer, priority: SerialPortHandler.MessagePriority.Low);
		}


		#region Write data commands
		/// <summary>
		/// 0x20
		/// </summary>
		public void SetSerialNumber(int addr, string new_serial)
		{
			// After this check, at most 15 ASCII bytes go into bytes 4-18 of the 20-byte frame.
			if (new_serial.Length < 5 || new_serial.Length > 15)
				throw new ArgumentException(
					$"Serial number - wrong len, must be between 5 and 15 chars\n(current - {new_serial.Length})",
					nameof(new_serial));

			var buffer = GenerateByteBuffer(20, addr, CMD_WRITE_SERIAL, REQUEST_HEADER);

			byte[] bytes = Encoding.ASCII.GetBytes(new_serial);

			// Byte 3 holds the text length plus one, so "ABC12" gives 6. The CMD_READ_SERIAL
			// branch of SelectResponceType reads buffer[3] - 1 characters back from byte 4.
			buffer[3] = (byte)(bytes.Length + 1);
			Array.Copy(bytes, 0, buffer, 4, bytes.Length);
			this.Send(buffer, priority: SerialPortHandler.MessagePriority.Low);
		}


		/// <summary>
		/// 0x21 - 0x23
		/// </summary>
		public void SetFlowMap(int addr, uint[] flowMap)
		{
			// Exactly 18 values are required. 18 * 4 / 3 gives 24 bytes per frame, so each frame
			// is 28 bytes and the parts start at source byte offsets 0, 24 and 48.
			if (flowMap.Length != CMD_READ_FLOWMAP2)
				throw new ArgumentException($"FlowMap array - wrong len\n(current={flowMap.Length})");

			int singlePartSize = flowMap.Length * sizeof(uint) / 3;
			var buffer = GenerateByteBuffer(4 + singlePartSize, addr, CMD_WRITE_FLOWMAP1, REQUEST_HEADER);
			Buffer.BlockCopy(flowMap, 0, buffer, 3, singlePartSize);
			this.Send(buffer, priority: SerialPortHandler.MessagePriority.Low);

			buffer = GenerateByteBuffer(4 + singlePartSize, addr, CMD_WRITE_FLOWMAP2, REQUEST_HEADER);
			Buffer.BlockCopy(flowMap, singlePartSize, buffer, 3, singlePartSize);
			this.Send(buffer, priority: SerialPortHandler.MessagePriority.Low);

			buffer = GenerateByteBuffer(4 + singlePartSize, addr, CMD_WRITE_FLOWMAP3, REQUEST_HEADER);
			Buffer.BlockCopy(flowMap, singlePartSize * 2, buffer, 3, singlePartSize);
			this.Send(buffer, priority: SerialPortHandler.MessagePriority.Low);
		}


		/// <summary>
		/// 0x24
		/// </summary>
		public void SetLimitSettings(int addr, uint[] settings)
		{
			if (settings.Length != 3)
				throw new ArgumentException($"Settings array - wrong len\n(current={settings.Length}, required - 3))");

			// Three uints make 12 payload bytes, giving a 16-byte frame.
			var buffer = GenerateByteBuffer(4 + settings.Length * 4, addr, CMD_WRITE_LIMIT_SETTINGS, REQUEST_HEADER);
			Buffer.BlockCopy(settings, 0, buffer, 3, settings.Length * 4);
			this.Send(buffer, priority: SerialPortHandler.MessagePriority.Low);
		}


		/// <summary>
		/// 0x25
		/// </summary>
		public void SetAddressDirectionFlowmap(int address, int new_address, sbyte direction, byte useFlowmap)
		{
			if (address < 1 || address > MAX_ADDRESS)
				throw new ArgumentOutOfRangeException(nameof(address),
					$"Address must be between 1 and {MAX_ADDRESS} (decimal) (inclusive)\n(current={address})");
			if (new_address < 1 || new_address > MAX_ADDRESS)
				throw new ArgumentOutOfRangeException(nameof(new_address),
					$"Address must be between 1 and {MAX_ADDRESS} (decimal) (inclusive)\n(current={new_address})");

			var buffer = GenerateByteBuffer(6, address, CMD_WRITE_ADDRESS_FLAGS, REQUEST_HEADER);
			// Byte 3 packs the new address into the low nibble and useFlowmap into the high
			// nibble, so new_address 5 with useFlowmap 1 gives 0x15. Byte 4 holds direction as a
			// raw byte, so -1 is sent as 0xFF.
			buffer[3] = (byte)(new_address & MAX_ADDRESS);
			buffer[3] += (byte)(useFlowmap << 4);
			buffer[4] = (byte)direction;
			// Cached before sending, without waiting for a reply.
			this.flowmapUsed = useFlowmap;

			this.Send(buffer, priority: SerialPortHandler.MessagePriority.Low);
		}
		#endregion
		#endregion


		/// <summary>
		/// Event for data receiving
		/// </summary>
		private void Serial_DataReceived(object sender, BytesEventArgs e)
		{
			// The hex dump is built before any check so that rejected frames also appear in the
			// log.
			string str = BitConverter.ToString(e.Buffer).Replace('-', ' ');

			if (e.Buffer.Length < 4)
			{
				Logger.LogString($" < {str} <- too short");
				return;
			}

			if (e.Buffer[0] != RESPONCE_HEADER)
			{
				Logger.LogString($" < {str} <- unexpected header");
				return;
			}

			// When this call returns false, the log line notes a wrong CRC and shows the byte
			// reported in crc.
			bool crcError = LlsCrcCalc.Check_LLS_CRC(e.Buffer, out byte crc);

			Logger.LogString(
				$" < {str}   [{ConstantDebugger.FindConstantName(typeof(F15CommunicationHandler), e.Buffer[0], e.Buffer[2])}]" +
				(crcError ? "" : $" (wrong CRC, must be {crc:X2})")
			);

			// CRC is okay or only CRC error
			if (!crcError && e.Buffer[e.Buffer.Length - 1] != 0x00)
				return;

			// Frames reach this point when the CRC call returned true or their last byte is zero.
			// All other frames are dropped after logging.
			this.SelectResponceType(e.Buffer);

			// Runs even when SelectResponceType returned early on a short frame, so the callback
			// can see a command whose fields were not updated.
			successDataReceived(e.Buffer[1], e.Buffer[2]);
		}


		#region Get data from array
		private byte GetUInt8(byte[] array, int startPos)
		{
			return array[startPos];
		}


		private ushort GetUInt16(byte[] array, int startPos)
		{
			return BitConverter.ToUInt16(array, startPos);
		}


		private uint GetUInt24(byte[] array, int startPos)
		{
			// The three bytes are read least significant first, so 0x10 0x27 0x00 gives 10000.
			return (uint)(array[startPos] + (array[startPos + 1] << 8) + (array[startPos + 2] << 16));
		}


		private uint GetUInt32(byte[] array, int startPos)
		{
			// BitConverter reads in the machine's byte order.
			return BitConverter.ToUInt32(array, startPos);
		}


		private int GetSInt32(byte[] array, int startPos)
		{
			return BitConverter.ToInt32(array, startPos);
		}
		#endregion


		private void SelectResponceType(byte[] buffer)
		{
			// Stored before the switch, so it changes for every accepted frame, including frames
			// with unknown commands.
			rec_address = buffer[1];
			switch (buffer[2])
			{
				case CMD_GET_ROTATIONS:
					// Each case checks a minimum length that covers the bytes it reads, and
					// returns without touching fields when the frame is shorter.
					if (buffer.Length < 7)
						return;
					rotations = GetSInt32(buffer, 3);
					break;


				case CMD_NOT_ASKED_LONG:
					MessageBox.Show($"Address {rec_address} => not asked long");
					break;

				case CMD_GET_MIN_REQUIRED:

					// This reply must be exactly 23 bytes: two 4-byte fuel counts at offsets 3 and
					// 7, two 3-byte minute counts at 11 and 14, a signed rate at 17 and a one-byte
					// state at 21.
					if (buffer.Length != 23)
						return;

					total_fuels = GetUInt32(buffer, 3) / 100.0;
					fromStart_fuels = GetUInt32(buffer, 7) / 100.0;

					worktime_minutes_total = (int)GetUInt24(buffer, 11);
					worktime_minutes_fromstart = (int)GetUInt24(buffer, 14);

					// The signed rate is divided by 1000, so a raw 12500 gives 12.5, and the
					// result is then passed to MathUtils.Clamp with 999999.0.
					rate_LperH = MathUtils.Clamp(GetSInt32(buffer, 17) / (Double)(1000), 999999.0);
					Debug.WriteLine($"Rate: {rate_LperH}   ({GetSInt32(buffer, 17)})");

					hall_states = GetUInt8(buffer, 21);

					break;


				case CMD_GET_TOTAL:

					if (buffer.Length < 20)
						return;

					total_fuel_highLoad = GetUInt32(buffer, 3) / 100.0;
					total_fuel_lowLoad = GetUInt32(buffer, 7) / 100.0;

					worktime_minutes_highLoad = (int)GetUInt24(buffer, 11);
					worktime_minutes_lowLoad = (int)GetUInt24(buffer, 14);
					worktime_minutes_underError = (int)GetUInt24(buffer, 17);

					break;

				case CMD_GET_FROMSTART:

					if (buffer.Length < 20)
						return;

					fromStart_fuel_highLoad = GetUInt32(buffer, 3) / 100.0;
					fromStart_fuel_lowLoad = GetUInt32(buffer, 7) / 100.0;

					worktime_minutes_fromstart_highLoad = (int)GetUInt24(buffer, 11);
					worktime_minutes_fromstart_lowLoad = (int)GetUInt24(buffer, 14);
					worktime_minutes_fromstart_underError = (int)GetUInt24(buffer, 17);

					break;

				case CMD_TEST_FLOWMAP:

					if (buffer.Length < 11)
						return;

					test_uint_values = new uint[2];
					// Two uints are copied from bytes 3-10 in machine byte order.
					Buffer.BlockCopy(buffer, 3, this.test_uint_values, 0, 8);

					break;

				case CMD_GET_UNSAVED:

					if (buffer.Length < 15)
						return;

					unsaved_fuel_lowLoad = GetUInt32(buffer, 3);
					unsaved_fuel_highLoad = GetUInt32(buffer, 7);
					unsaved_fuel_limit = GetSInt32(buffer, 11);

					break;

				case CMD_SINGLEPARAM:
					if (buffer.Length < 7)
						return;
					singleparam = GetUInt32(buffer, 3) / 100.0;
					break;


				case CMD_GETWORKTIME_MS:

					if (buffer.Length < 17)
						return;

					rotation3_ms = GetUInt32(buffer, 3);

					worktime_ms_underError = GetUInt16(buffer, 7);
					worktime_ms_highLoad = GetUInt16(buffer, 11);
					worktime_ms_lowLoad = GetUInt16(buffer, 15);

					break;


				case CMD_GET_UL:

					if (buffer.Length < 15)
						return;

					fwd_fuel_uL = GetUInt32(buffer, 3);
					back_fuel_uL = GetUInt32(buffer, 7);
					_delta_ul = GetUInt32(buffer, 11);

					break;


				case CMD_GET_IMP_TIME:

					// A 16-byte reply carries three pulse times and the average is computed here.
					// A 20-byte reply also carries the average itself at offset 15. Any other
					// length leaves the fields unchanged.
					if (buffer.Length == 16)
					{
						imp_time_0 = GetUInt32(buffer, 3);
						imp_time_1 = GetUInt32(buffer, 7);
						imp_time_2 = GetUInt32(buffer, 11);
						// With three sensors all three times are averaged; otherwise only the
						// first two are used. The sum and quotient are uint arithmetic, so the
						// average is truncated.
						if (sensCount == 3)
							imp_time = (imp_time_0 + imp_time_1 + imp_time_2) / 3;
						else
							imp_time = (imp_time_0 + imp_time_1) / 2;

						// For example, imp_time 1200 with sensCount 3 gives 36000 / 3 / 1200 = 10.
						// Because the division is done in double, a zero divisor yields infinity
						// instead of throwing.
						assumed_flow = 36000.0 / sensCount / imp_time;
					}
					else if (buffer.Length == 20)
					{
						imp_time_0 = GetUInt32(buffer, 3);
						imp_time_1 = GetUInt32(buffer, 7);
						imp_time_2 = GetUInt32(buffer, 11);
						imp_time = GetUInt32(buffer, 15);
						assumed_flow = 36000.0 / sensCount / imp_time;
					}
					break;

				case CMD_TEST_PULSE:
					break;

				case CMD_REBOOT:
					break;

				case MINUTEMARK_START: // calibration start
					// Polled by OneMinuteCalibration; this reply carries no payload that is read.
					calibration_start_confirmed = true;
					break;

				case MINUTEMARK_END:
					if (buffer.Length < 7)
						return;
					minute_ms = GetUInt32(buffer, 3);
					break;


				case CMD_READ_SERIAL:

					// Rejects a frame whose address has no slot among the 16, or whose length byte
					// is 0 or points past the end of the frame.
					if (buffer.Length < 5 || rec_address >= serial_numbers.Length
						|| buffer[3] < 1 || 4 + buffer[3] - 1 > buffer.Length)
						return;

					serial_numbers[rec_address] = Encoding.ASCII.GetString(buffer, 4, buffer[3] - 1).TrimEnd();
					break;


				case CMD_READ_FLOWMAP1:

					// Each part is 24 bytes (6 uints), copied to byte offsets 0, 24 and 48 of
					// flowmap in turn.
					if (buffer.Length < 3 + this.flowmap.Length * 4 / 3)
						return;

					Buffer.BlockCopy(buffer, 3, this.flowmap, 0, this.flowmap.Length * 4 / 3);
					break;


				case CMD_READ_FLOWMAP2:

					if (buffer.Length < 3 + this.flowmap.Length * 4 / 3)
						return;

					Buffer.BlockCopy(buffer, 3, this.flowmap, this.flowmap.Length * 4 / 3, this.flowmap.Length * 4 / 3);
					break;


				case CMD_READ_FLOWMAP3:

					// The third part needs one more byte, the flags byte at 27. Bit 0 gives
					// flowmapUsed, bit 1 set gives direction -1, and bits 5-7 give sensCount, so
					// 0x63 yields 1, -1 and 3.
					if (buffer.Length < 4 + this.flowmap.Length * 4 / 3)
						return;

					Buffer.BlockCopy(buffer, 3, this.flowmap, 2 * this.flowmap.Length * 4 / 3, this.flowmap.Length * 4 / 3);
					this.flowmapUsed = (byte)((buffer[3 + this.flowmap.Length * 4 / 3]) & 1);
					this.direction = (sbyte)(((buffer[3 + this.flowmap.Length * 4 / 3] & 2) > 0) ? -1 : +1);
					this.sensCount = (byte)(buffer[3 + flowmap.Length * 4 / 3] >> 5);

					break;

				case CMD_READ_LIMIT_SETTINGS:
					if (buffer.Length < 19)
						return;
					// Four uints are read at offsets 3, 7, 11 and 15.
					this.max_time_inactive_ms = GetUInt32(buffer, 3);
					this.thresholdFlow = GetUInt32(buffer, 7);
					this.pulse_volume = GetUInt32(buffer, 11);
					this.minute_ms = GetUInt32(buffer, 15);
					break;

				case CMD_READ_FW_VERSION:
					// Takes every byte from offset 3 up to, but not including, the last one, so a
					// 4-byte frame gives an empty string.
					this.firmware_version = Encoding.ASCII.GetString(buffer, 3, buffer.Length - 4).TrimEnd();
					break;
			}
		}


		/// <summary>
		/// 0x10
		/// </summary>
		internal async Task Scan485()
		{
			// Raises the handler's minimum to High, the priority GetSerialNumber uses, for the
			// duration of the scan.
			this.serialHandler.SetMinMessagePriority(SerialPortHandler.MessagePriority.High);

			// i runs from 0 through 15, matching the 16 serial_numbers slots, which replies fill
			// by address.
			for (byte i = 0x0; i <= MAX_ADDRESS; i++)
			{
				GetSerialNumber(i);
			}

			// After this one-second wait the minimum priority drops back to Low. Replies that
			// arrive later still fill serial_numbers through the event.
			await Task.Delay(1000);

			this.serialHandler.SetMinMessagePriority(SerialPortHandler.MessagePriority.Low);
		}


		/// <summary>
		/// 0x0c - 0x0d
		/// </summary>
		internal async Task OneMinuteCalibration(int addr)
		{
			var pw = new ProgressWindow("Таймер", "0,00 / 30 s - Підготовка...");
			pw.Show();

			serialHandler.SetMinMessagePriority(SerialPortHandler.MessagePriority.Realtime);
			// Clearing the flag ensures that only a confirmation arriving after this start counts.
			if (calibration_start_confirmed)
				calibration_start_confirmed = false;
			await Task.Delay(160);

			Logger.LogString($"- - Device {addr:D2}: calibration starting...");
			{
				// Both marks get their CRC before timing begins and are sent directly through
				// serialHandler at Realtime priority.
				var bStart = GenerateByteBuffer(4, addr, MINUTEMARK_START);
				var bEnd = GenerateByteBuffer(4, addr, MINUTEMARK_END);
				LlsCrcCalc.Add_LLS_CRC(bStart);
				LlsCrcCalc.Add_LLS_CRC(bEnd);

				Stopwatch sw = new Stopwatch();
				await Task.Delay(50);
				sw.Start();
				this.serialHandler.Send(bStart, SerialPortHandler.MessagePriority.Realtime);

				// Polls every 10 ms and shows progress as ms / 300 percent of the 30 s window, so
				// 15000 ms shows 50.
				float ms;
				do
				{
					await Task.Delay(10);
					ms = sw.ElapsedMilliseconds;

					pw.SetLabel($"{ms / 1000f:F2} / 30 s");
					pw.SetProgressPercent(ms / 300f);

					// Without a start confirmation within the first second, the wait ends early.
					if (!calibration_start_confirmed && ms > 1000f)
					{
						break;
					}
					if (pw.IsDisposed)
					{
						break;
					}
				} while (ms < 29800);

				// Success needs the confirmation and at least 29 s on the clock. The loop normally
				// exits at or just after 29800 ms.
				if (calibration_start_confirmed && ms >= 29000f)
				{
					// The final stretch spins on the stopwatch instead of awaiting, so the end
					// mark goes out at 29999 ms rather than on the next 10 ms tick.
					do
					{
						ms = sw.ElapsedMilliseconds;
					} while (ms < 29999);
					this.serialHandler.Send(bEnd, SerialPortHandler.MessagePriority.Realtime);

					pw.SetLabel($"Калібровку завершено");
					sw.Stop();
					Logger.LogString("- Calibration done");
				}
				else if (pw.IsDisposed)
				{
					Logger.LogString("- Calibration cancelled");
				}
				else
				{
					// Reached when the window is still open but either no confirmation came within
					// 1 s or the loop ended before 29 s.
					pw.SetProgressPercent(100);
					pw.SetLabel($"Калібровка не підтримується");
					Logger.LogString("- Calibration not supported");
				}
			}
			await Task.Delay(100);

			// An open window stays up briefly so the final label can be seen, then it is closed.
			if (!pw.IsDisposed)
			{
				await Task.Delay(800);
				pw.Close();
			}

			serialHandler.SetMinMessagePriority(SerialPortHandler.MessagePriority.Low);
		}
	}
}
