/*
 * Keeps the application log in memory as a static list of lines, each stamped with a TIME_FORMAT
 * time. The lines stay until ClearLog is called. The log can be shown as its last 450 lines,
 * handed out read-only to LogAnalyzer, or written into zip archives in the Logs folder. Saving an
 * error report archive stops normal log archives from being saved for the rest of the process.
 * CheckLocalFiles deletes files in Logs that were created more than about 15 days ago.
 */
using FuelConfigurator.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace FuelConfigurator.Logging
{
  public static class Logger
  {
    /// <summary>
    /// Set by SaveReportArchive and never reset, so SaveLogArchive returns early from then on.
    /// </summary>
    private static bool ErrorSaved = false;
    /// <summary>
    /// Name, without extension, of the text entry inside each zip archive.
    /// </summary>
    private static string fileNamePrefix = "content";
    private static readonly List<string> LogStrings = new List<string>();
    private const string ERROR_FILE_HEADER = "F2Conf_ErrorLog_";
    private const string NORMAL_FILE_HEADER = "F2Conf_Log_";

    public const string FULL_DATE_FORMAT = @"yyyy.MM.dd_HH.mm.ss";
    /// <summary>
    /// The trailing space separates the time from the message, and LogAnalyserUtils cuts lines
    /// using the length of this prefix.
    /// </summary>
    public const string TIME_FORMAT = @"HH:mm:ss.fff ";
    public const string LOG_FOLDER_NAME = "Logs";

    public static void SetTextFilePrefix(string str)
    {
      if (string.IsNullOrWhiteSpace(str))
        return;
      fileNamePrefix = str;
    }
    public static void ClearLog()
    {
      LogStrings.Clear();
    }

    public static void Log(string str)
    {
      Log(DateTime.Now, str);
    }
    public static void LogMethod(string methodName, bool shiftModifier = false)
    {
      Log(DateTime.Now, $"== [{methodName}] {(shiftModifier ? "+shift" : "")}");
    }
    public static void LogMethod(string methodName, MouseButtons buttons, bool shiftModifier = false)
    {
      Log(DateTime.Now, $"== [{methodName}] key:{buttons} {(shiftModifier ? "+shift" : "")}");
    }
    public static void LogMethod(string methodName, string additionalData, bool shiftModifier = false)
    {
      Log(DateTime.Now, $"== [{methodName}] {(shiftModifier ? "+shift" : "")} - {additionalData}");
    }
    public static void Log(DateTime time, string str)
    {
      string fullStr = $"{time.ToString(TIME_FORMAT)}{str}";
      LogStrings.Add(fullStr);
    }

    private static string LogAsString(int limitToLastX = 0)
    {
      if (limitToLastX == 0)
        return string.Join(Environment.NewLine, LogStrings);
      return string.Join(Environment.NewLine, LogStrings.Reverse<string>().Take(limitToLastX).Reverse());
    }
    private static void _save_archive(string filename)
    {
      string filename_with_ext = filename + ".zip";
      // Picks the first free name: name.zip, then name_2.zip, name_3.zip and so on.
      for (int i = 2; i < int.MaxValue; i++) // fail-safe for 2147483647-1 iteration loop
      {
        if (!File.Exists(filename_with_ext))
          break;
        filename_with_ext = $"{filename}_{i}.zip";
      }

      // The full log is written to Logs/latest.log, which is overwritten each time, and that file
      // is then stored in the zip.
      string log_file = Path.Combine(LOG_FOLDER_NAME, "latest.log");
      string log_content = LogAsString();
      File.WriteAllText(log_file, log_content, Encoding.UTF8);

      using (Stream zipFileStream = new FileStream(filename_with_ext, FileMode.Create))
      using (ZipArchive zipFile = new ZipArchive(zipFileStream, ZipArchiveMode.Create))
      {
        zipFile.CreateEntryFromFile(log_file, fileNamePrefix + ".txt");
      }
    }
    public static void SaveReportArchive()
    {
      ErrorSaved = true;
      string filename = Path.Combine(LOG_FOLDER_NAME, ERROR_FILE_HEADER + DateTime.Now.ToString(FULL_DATE_FORMAT));
      _save_archive(filename);
    }
    public static void SaveLogArchive()
    {
      if (ErrorSaved)
        return;

      string filename = Path.Combine(LOG_FOLDER_NAME, NORMAL_FILE_HEADER + DateTime.Now.ToString(FULL_DATE_FORMAT));
      _save_archive(filename);
    }
    public static void ShowLog()
    {
      string data = LogAsString(450);
      Fenvato.PopUpWindows.TextDisplayForm.TextDisplayForm.ShowMonospaceDialog(data, $"Log state at {DateTime.Now}");
    }
    /// <summary>
    /// The wrapper is a view over the live list, so lines logged later also appear through it.
    /// </summary>
    public static IReadOnlyList<string> GetLogStrings()
    {
      return LogStrings.AsReadOnly();
    }    
    public static void CheckLocalFiles()
    {
      void DeleteFile(string file)
      {
        FileUtils.SafeDelete(file);
      }

      DateTime now = DateTime.Now;
      // Age is measured from each file's creation time.
      IEnumerable<(string fileName, DateTime lastTime)> logFilesInfo = Directory
        .EnumerateFiles(LOG_FOLDER_NAME)
        .Select(fileName => (fileName, File.GetCreationTime(fileName)));

      foreach ((string fileName, DateTime lastTime) in logFilesInfo)
      {
        TimeSpan elapsedTime = now - lastTime;
        // Age is rounded to whole days, so 15.4 days becomes 15 and the file is kept, while 15.6
        // days becomes 16 and the file is deleted.
        double ago_days = Math.Round(elapsedTime.TotalDays);
        if (ago_days > 15)
        {
          Logger.Log($"Logger: '{fileName}' too old ({ago_days} days)");
          DeleteFile(file: fileName);
        }
      }
    }
    /// <summary>
    /// Extends the last entry with no new timestamp. On an empty log the index is -1 and the
    /// indexer throws.
    /// </summary>
    public static void Append(string append)
    {
      int lastIndex = LogStrings.Count;
      LogStrings[lastIndex - 1] = LogStrings[lastIndex - 1] + append;
    }
    /// <summary>
    /// Produces an entry of the form "ExceptionType when doing X - message".
    /// </summary>
    internal static void LogException(Exception aex, string whatWasYouDoing)
    {
      Log(string.Format(
        "{0} when {1} - {2}",
        aex.GetType(),
        whatWasYouDoing,
        aex.Message));
    }
    /// <summary>
    /// Same as the overload above, with loggerPrefix and a colon placed before the exception type.
    /// </summary>
    internal static void LogException(string loggerPrefix, Exception aex, string whatWasYouDoing)
    {
      Log(string.Format(
        "{0}: {1} when {2} - {3}",
        loggerPrefix,
        aex.GetType(),
        whatWasYouDoing,
        aex.Message));
    }
  }
}
