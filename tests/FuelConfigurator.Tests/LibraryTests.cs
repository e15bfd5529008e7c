/*
 * Tests two pieces of library code. The first runs DateTimeWriter.exe as a separate process in a
 * fresh temporary folder and checks which files it leaves there. The second feeds fixed inputs to
 * ByteReader and MathUtils and compares the results with expected values. Each process test gets
 * its folder from RunInTempDir and deletes it once its checks pass.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using Fenvato.MathUtils;
using Xunit;

namespace FuelConfigurator.Tests
{
    public class DateTimeWriterTests
    {
        /// <summary>
        /// Places DateTimeWriter.exe beside the test assembly and uses a new GUID-named folder as
        /// its working directory, so any file it writes lands where the test can list it. The test
        /// fails if the program takes more than 30 seconds or exits with a non-zero code. The
        /// caller must delete the returned folder.
        /// </summary>
        private static string RunInTempDir(params string[] args)
        {
            string dir = Path.Combine(Path.GetTempPath(), "fc_dtw_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DateTimeWriter.exe");
            // A Mono.Runtime type exists only under Mono, where the exe is passed as the first
            // argument to the mono launcher instead of being started directly.
            bool mono = Type.GetType("Mono.Runtime") != null;
            var info = new ProcessStartInfo(mono ? "mono" : exe, (mono ? $"\"{exe}\" " : "") + string.Join(" ", args))
            {
                UseShellExecute = false,
                WorkingDirectory = dir
            };
            using (var process = Process.Start(info))
            {
                Assert.True(process.WaitForExit(30000));
                Assert.Equal(0, process.ExitCode);
            }
            return dir;
        }

        [Fact]
        public void W1_Write_puts_date_in_version_txt()
        {
            // The written format keeps only minutes, so the lower bound allows one minute. For
            // example, with before at 10:15:40 the file says 10:15, which parses to 10:15:00 and
            // falls earlier than before.
            DateTime before = DateTime.Now;
            string dir = RunInTempDir("/write");

            string text = File.ReadAllText(Path.Combine(dir, "version.txt"));
            DateTime written = DateTime.ParseExact(text, "dd.MM.yyyy HH.mm", CultureInfo.InvariantCulture);
            Assert.InRange(written, before.AddMinutes(-1), DateTime.Now);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void W1_Without_write_nothing_is_written()
        {
            // With no arguments the folder must stay completely empty.
            string dir = RunInTempDir();

            Assert.Empty(Directory.GetFileSystemEntries(dir));
            Directory.Delete(dir, true);
        }
    }

    public class MathUtilsTests
    {
        [Fact]
        public void M1_ByteReader_reads_little_endian_values()
        {
            byte[] data = { 0xAA, 0x34, 0x12, 0x56, 0xFE, 0xFF, 0xFF, 0xFF };

            // Multi-byte reads take the lowest byte first. Bytes 1 and 2 (0x34, 0x12) give 0x1234,
            // and adding byte 3 (0x56) as the top byte gives 0x561234.
            Assert.Equal(0xAA, ByteReader.GetUInt8(data, 0));
            Assert.Equal(-2, ByteReader.GetSInt8(data, 4));
            Assert.Equal(0x1234, ByteReader.GetUInt16(data, 1));
            Assert.Equal((short)-2, ByteReader.GetSInt16(data, 4));
            Assert.Equal(0x561234u, ByteReader.GetUInt24(data, 1));
            Assert.Equal(0xFE561234u, ByteReader.GetUInt32(data, 1));
            Assert.Equal(-2, ByteReader.GetSInt32(data, 4));
            Assert.Equal(-1.5f, ByteReader.GetFloat(BitConverter.GetBytes(-1.5f), 0));
            Assert.Equal(Math.PI, ByteReader.GetDouble(BitConverter.GetBytes(Math.PI), 0));
        }

        /// <summary>
        /// Each row covers one boundary: the largest positive value, the smallest negative value,
        /// and all bits set.
        /// </summary>
        [Theory]
        [InlineData(new byte[] { 0xFF, 0xFF, 0x7F }, 8388607)]
        [InlineData(new byte[] { 0x00, 0x00, 0x80 }, -8388608)]
        [InlineData(new byte[] { 0xFF, 0xFF, 0xFF }, -1)]
        public void M1_SInt24_takes_the_sign_from_bit_23(byte[] data, int expected)
        {
            Assert.Equal(expected, ByteReader.GetSInt24(data, 0));
        }

        [Fact]
        public void MathUtils_rounds_clamps_and_maps()
        {
            // The expected values round to the nearest multiple and move halves away from zero:
            // 34.9 goes to 30, 35.0 to 40 and -15.0 to -20.
            Assert.Equal(30, MathUtils.RoundToDivisible(34.9, 10));
            Assert.Equal(40, MathUtils.RoundToDivisible(35.0, 10));
            Assert.Equal(-20, MathUtils.RoundToDivisible(-15.0, 10));
            Assert.Equal(3, MathUtils.Round(2.5f, MidpointRounding.AwayFromZero));
            Assert.Equal(1.13f, MathUtils.Round(1.125f, 2, MidpointRounding.AwayFromZero));
            Assert.Equal(1.5f, MathUtils.Clamp(7f, 0.5f, 1.5f));
            Assert.Equal(2, MathUtils.Clamp(-3, 2, 9));
            Assert.Equal(75.0, MathUtils.Map(7.5, 5, 10, 50, 100));
            // 2u is widened to long before the subtraction, so the argument is -3L and the result
            // is 3L.
            Assert.Equal(3L, MathUtils.Abs(2u - 5L));
        }
    }
}
