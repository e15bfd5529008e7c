using System;
using System.Reflection;
using System.Windows.Forms;

namespace FuelConfigurator
{
    internal static class Program
    {
        /// <summary>Версія програми (major.minor.build), як у заголовку вікна</summary>
        public static readonly string AssemblyVersionString = Assembly.GetExecutingAssembly().GetName().Version.ToString(3);

        public static readonly Random randomGenerator = new Random();

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            // Both calls must come before the first window is created.
            // SetCompatibleTextRenderingDefault throws if a window already exists.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm());
        }
    }
}
