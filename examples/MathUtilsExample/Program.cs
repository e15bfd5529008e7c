/*
 * Builds a 23-byte packet with BitConverter, then reads each field back at its offset with
 * ByteReader and prints it, followed by three MathUtils results. The layout is: header at 0,
 * signed byte at 1, ushort at 2–3, 24-bit value at 4–6, int at 7–10, float at 11–14 and double at
 * 15–22, which gives 23 bytes.
 */
using System;
using Fenvato.MathUtils;

// Reads the fields of a little-endian packet with ByteReader, then a few MathUtils helpers.
namespace MathUtilsExample
{
    internal static class Program
    {
        private static void Main()
        {
            byte[] packet = new byte[23];
            packet[0] = 0x3E;                                       // header
            packet[1] = 0xF6;                                       // signed 8-bit: -10
            // BitConverter writes in the machine's byte order, which is little-endian on common
            // PCs, and the little-endian reads rely on that.
            BitConverter.GetBytes((ushort)1234).CopyTo(packet, 2);
            packet[4] = 0x00; packet[5] = 0x00; packet[6] = 0x80;   // signed 24-bit: -8388608
            BitConverter.GetBytes(-123456789).CopyTo(packet, 7);
            BitConverter.GetBytes(12.5f).CopyTo(packet, 11);
            BitConverter.GetBytes(0.001).CopyTo(packet, 15);

            Console.WriteLine("Packet: " + BitConverter.ToString(packet));
            Console.WriteLine($"UInt8  @0  = 0x{ByteReader.GetUInt8(packet, 0):X2}");
            Console.WriteLine($"SInt8  @1  = {ByteReader.GetSInt8(packet, 1)}");
            Console.WriteLine($"UInt16 @2  = {ByteReader.GetUInt16(packet, 2)}");
            // The same three bytes are read both ways: unsigned 0x800000 is 8388608, and signed it
            // is -8388608.
            Console.WriteLine($"UInt24 @4  = {ByteReader.GetUInt24(packet, 4)}");
            Console.WriteLine($"SInt24 @4  = {ByteReader.GetSInt24(packet, 4)}");
            Console.WriteLine($"SInt32 @7  = {ByteReader.GetSInt32(packet, 7)}");
            // The same four bytes read as unsigned give 2^32 − 123456789 = 4171510507.
            Console.WriteLine($"UInt32 @7  = {ByteReader.GetUInt32(packet, 7)}");
            Console.WriteLine($"Float  @11 = {ByteReader.GetFloat(packet, 11)}");
            Console.WriteLine($"Double @15 = {ByteReader.GetDouble(packet, 15)}");

            Console.WriteLine($"RoundToDivisible(734.9, 10) = {MathUtils.RoundToDivisible(734.9, 10)}");
            Console.WriteLine($"Clamp(1.7, 0.5, 1.5)        = {MathUtils.Clamp(1.7f, 0.5f, 1.5f)}");
            Console.WriteLine($"Map(7.5, 5..10 -> 50..100)  = {MathUtils.Map(7.5, 5, 10, 50, 100)}");
        }
    }
}
