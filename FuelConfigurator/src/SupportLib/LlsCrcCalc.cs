namespace Fenvato.LLS_CRC
{
	/// <summary>
	/// CRC of the LLS protocol packets: Dallas/Maxim CRC-8 (polynomial 0x31, reflected 0x8C, init 0)
	/// over every byte of the packet but the last one, which holds the CRC
	/// </summary>
	public static class LlsCrcCalc
	{
		/// <summary>
		/// Bit-by-bit reflected CRC with no final XOR. The nine bytes of "123456789" give 0xA1.
		/// </summary>
		private static byte Calc(byte[] buffer, int length)
		{
			byte crc = 0;
			for (int i = 0; i < length; i++)
			{
				crc ^= buffer[i];
				for (int bit = 0; bit < 8; bit++)
				{
					crc = (crc & 1) != 0
						? (byte)((crc >> 1) ^ 0x8C)
						: (byte)(crc >> 1);
				}
			}
			return crc;
		}

		/// <summary>
		/// Writes the CRC into the last byte of the buffer
		/// </summary>
		public static void Add_LLS_CRC(byte[] buffer)
		{
			// Needs at least one byte; a one-byte buffer gets CRC 0.
			buffer[buffer.Length - 1] = Calc(buffer, buffer.Length - 1);
		}

		/// <summary>
		/// Checks the CRC in the last byte of the buffer
		/// </summary>
		public static bool Check_LLS_CRC(byte[] buffer)
		{
			return Check_LLS_CRC(buffer, out _);
		}

		/// <summary>
		/// Checks the CRC in the last byte of the buffer
		/// </summary>
		/// <param name="crc">CRC calculated for the buffer</param>
		public static bool Check_LLS_CRC(byte[] buffer, out byte crc)
		{
			// Running Check after Add on the same bytes is always true.
			crc = Calc(buffer, buffer.Length - 1);
			return crc == buffer[buffer.Length - 1];
		}
	}
}
