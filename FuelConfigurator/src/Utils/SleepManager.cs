using System;
using System.Runtime.InteropServices;

namespace FuelConfigurator.Utils
{
    // keeps the PC (and the display) from going to sleep while the devices are polled: each call resets the idle timer.
    // Windows only; elsewhere it does nothing.
    public static class SleepManager
    {
        private const uint ES_SYSTEM_REQUIRED = 0x00000001;
        private const uint ES_DISPLAY_REQUIRED = 0x00000002;

        [DllImport("kernel32.dll")]
        private static extern uint SetThreadExecutionState(uint esFlags);

        /// <summary>
        /// Other platforms skip the kernel32 call, which exists only on Windows.
        /// </summary>
        private static bool IsWindows => Environment.OSVersion.Platform == PlatformID.Win32NT;

        /// <summary>
        /// Without ES_CONTINUOUS the request is not kept. Each call only resets the idle timers
        /// once, so it must be repeated while polling.
        /// </summary>
        public static void RequireSystem()
        {
            if (IsWindows)
                SetThreadExecutionState(ES_SYSTEM_REQUIRED);
        }

        public static void RequireDisplay()
        {
            if (IsWindows)
                SetThreadExecutionState(ES_SYSTEM_REQUIRED | ES_DISPLAY_REQUIRED);
        }
    }
}
