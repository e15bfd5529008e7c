using Fenvato.PopUpWindows;
using FuelConfigurator.Logging;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace FuelConfigurator.Database
{
    // local text log of the actions done on devices: one line per action, "<date> <time>\t<serial>\t<text>"
    public class LocalFileDbManager
    {
        private const string DEFAULT_FILE_NAME = "actions_db.txt";

        private readonly string filePath = Path.Combine("UserData", DEFAULT_FILE_NAME);
        private StreamWriter writer;

        public void SaveAction(string serial, string text)
        {
            if (writer == null)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                FileStream stream = new FileStream(filePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
                writer = new StreamWriter(stream, new UTF8Encoding(false)) { AutoFlush = true };
            }

            DateTime now = DateTime.Now;
            writer.WriteLine($"{now.ToString("d")} {now.ToString("T")}\t{serial}\t{text}");
            Logger.Log($"DatabaseManager: saved [{serial}] {text}");
        }

        // the lines containing the text (or matching the regular expression), one per line
        public string SearchForString(string text, bool useRegex)
        {
            if (!File.Exists(filePath))
            {
                return string.Empty;
            }

            string[] lines;
            using (FileStream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
            {
                lines = reader.ReadToEnd().Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
            }

            Func<string, bool> isMatch;
            if (useRegex)
            {
                Regex regex;
                try
                {
                    regex = new Regex(text, RegexOptions.IgnoreCase);
                }
                catch (ArgumentException ex)
                {
                    Logger.LogException(ex, "DatabaseManager: parsing regex");
                    return "Помилка у регулярному виразі: " + ex.Message;
                }
                isMatch = regex.IsMatch;
            }
            else
            {
                isMatch = line => line.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
            }

            string[] found = lines.Where(isMatch).ToArray();
            Logger.Log($"DatabaseManager: found {found.Length} lines");
            return string.Join(Environment.NewLine, found);
        }

        public void OpenAsFile()
        {
            try
            {
                if (!File.Exists(filePath))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(filePath));
                    File.WriteAllText(filePath, string.Empty);
                }
                Process.Start(Path.GetFullPath(filePath));
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "DatabaseManager: opening the file");
                MessageBoxPresets.ShowError($"Не вдалося відкрити файл бази {Path.GetFullPath(filePath)}:\n{ex.Message}", MessageBoxButtons.OK);
            }
        }

        public void EndWork()
        {
            writer?.Dispose();
            writer = null;
        }
    }
}
