using System;

namespace Fenvato.MathUtils
{
    /// <summary>
    /// Contains static methods to read various types from a given byte array representation of a single object/struct
    /// </summary>
    public static class ByteReader
    {
        /// <summary>
        /// Method to read an 8-bit unsigned integer
        /// </summary>
        /// <param name="array"></param>
        /// <param name="startPos"></param>
        /// <returns></returns>
        public static byte GetUInt8(byte[] array, int startPos)
        {
            // Indexing throws IndexOutOfRangeException when startPos is outside the array.
            return array[startPos];
        }

        /// <summary>
        /// Method to read an 8-bit signed integer
        /// </summary>
        /// <param name="array"></param>
        /// <param name="startPos"></param>
        /// <returns></returns>
        public static sbyte GetSInt8(byte[] array, int startPos)
        {
            // The cast keeps the bit pattern in an unchecked context, so 200 reads as -56.
            return (sbyte)array[startPos];
        }

        /// <summary>
        /// Method to read a 16-bit unsigned integer
        /// </summary>
        /// <param name="array"></param>
        /// <param name="startPos"></param>
        /// <returns></returns>
        public static ushort GetUInt16(byte[] array, int startPos)
        {
            // BitConverter reads in the machine's byte order (see BitConverter.IsLittleEndian),
            // while the 24-bit readers always read little-endian.
            return BitConverter.ToUInt16(array, startPos);
        }

        /// <summary>
        /// Method to read a 16-bit signed interger
        /// </summary>
        /// <param name="array"></param>
        /// <param name="startPos"></param>
        /// <returns></returns>
        public static short GetSInt16(byte[] array, int startPos)
        {
            return BitConverter.ToInt16(array, startPos);
        }

        /// <summary>
        /// Method to read a 24-bit unsigned integer
        /// </summary>
        /// <param name="array"></param>
        /// <param name="startPos"></param>
        /// <returns></returns>
        public static uint GetUInt24(byte[] array, int startPos)
        {
            // Little-endian whatever the platform: bytes 0x01, 0x02, 0x03 give 0x030201 = 197121.
            // Needs startPos + 2 to be inside the array.
            return (uint)(array[startPos] + (array[startPos + 1] << 8) + (array[startPos + 2] << 16));
        }

        /// <summary>
        /// Method to read a 24-bit signed integer
        /// </summary>
        /// <param name="array"></param>
        /// <param name="startPos"></param>
        /// <returns></returns>
        public static int GetSInt24(byte[] array, int startPos)
        {
            int value = (int)GetUInt24(array, startPos);
            // Two's-complement sign extension of the 24-bit value. 0x7FFFFF stays 8388607,
            // 0x800000 becomes -8388608 and 0xFFFFFF becomes 16777215 - 16777216 = -1.
            if (value < 0x800000)
            {
                return value;
            }
            return value - 0x1000000;
        }

        /// <summary>
        /// Method to read a 32-bit unsigned integer
        /// </summary>
        /// <param name="array"></param>
        /// <param name="startPos"></param>
        /// <returns></returns>
        public static uint GetUInt32(byte[] array, int startPos)
        {
            return BitConverter.ToUInt32(array, startPos);
        }

        /// <summary>
        /// Method to read a 32-bit signed integer
        /// </summary>
        /// <param name="array"></param>
        /// <param name="startPos"></param>
        /// <returns></returns>
        public static int GetSInt32(byte[] array, int startPos)
        {
            return BitConverter.ToInt32(array, startPos);
        }

        /// <summary>
        /// Method to read a 32-bit float
        /// </summary>
        /// <param name="array"></param>
        /// <param name="startPos"></param>
        /// <returns></returns>
        public static float GetFloat(byte[] array, int startPos)
        {
            return BitConverter.ToSingle(array, startPos);
        }

        /// <summary>
        /// Method to read a 64-bit double
        /// </summary>
        /// <param name="array"></param>
        /// <param name="startPos"></param>
        /// <returns></returns>
        public static double GetDouble(byte[] array, int startPos)
        {
            return BitConverter.ToDouble(array, startPos);
        }
    }
}
