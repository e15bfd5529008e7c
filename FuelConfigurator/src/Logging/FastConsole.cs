/*
 * Mirrors the program log into a separate console window, opened and closed by the same call.
 * Toggle treats a null followTimer as "closed": it then allocates a console, sends Console output
 * to it and starts a 200 ms form timer. When the timer is set, Toggle disposes it and frees the
 * console instead. On each tick, WriteNewLines prints only the log lines past shownLines, which
 * counts the lines already written.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace FuelConfigurator.Logging
{
    // a console window that follows the log live (Shift + "show log").
    // Only where a console window can be shown next to the program = Windows.
    public static class FastConsole
    {
        private const uint SC_CLOSE = 0xF060;
        private const uint MF_BYCOMMAND = 0x00000000;

        [DllImport("kernel32.dll")]
        private static extern bool AllocConsole();
        [DllImport("kernel32.dll")]
        private static extern bool FreeConsole();
        [DllImport("kernel32.dll")]
        private static extern IntPtr GetConsoleWindow();
        [DllImport("user32.dll")]
        private static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);
        [DllImport("user32.dll")]
        private static extern bool DeleteMenu(IntPtr hMenu, uint uPosition, uint uFlags);

        private static Timer followTimer;
        private static int shownLines;

        public static bool IsAvailable => Environment.OSVersion.Platform == PlatformID.Win32NT;

        public static void Toggle()
        {
            if (!IsAvailable)
                return;

            if (followTimer != null)
            {
                followTimer.Dispose();
                followTimer = null;
                FreeConsole();
                return;
            }

            AllocConsole();
            // closing the console window would end the whole program: no close button
            DeleteMenu(GetSystemMenu(GetConsoleWindow(), false), SC_CLOSE, MF_BYCOMMAND);
            // AutoFlush makes each WriteLine reach the new console at once instead of waiting in
            // the writer's buffer.
            Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });

            // Reset so that a reopened console shows the whole current log again, not only the
            // lines added since it was closed.
            shownLines = 0;
            followTimer = new Timer() { Interval = 200 };
            followTimer.Tick += (_, _) => WriteNewLines();
            followTimer.Start();
            // Prints the existing log right away rather than waiting for the first tick.
            WriteNewLines();
        }

        private static void WriteNewLines()
        {
            IReadOnlyList<string> lines = Logger.GetLogStrings();
            if (lines.Count < shownLines) // the log was cleared
                shownLines = 0;

            int count = lines.Count;
            for (; shownLines < count; shownLines++)
            {
                Console.WriteLine(lines[shownLines]);
            }
        }
    }
}
