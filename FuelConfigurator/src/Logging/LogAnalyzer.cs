/*
 * Runs an interactive diagnosis of the in-memory log. Analyse asks the user to pick a problem type
 * from the LogAnalyzeType names, maps that type to an analysis routine and runs it on an array
 * copy of the log with the selected device address. It then shows whatever text the routine
 * collected. Every routine runs a chain of LogAnalyserChecks and stops at the first check that
 * fails. Each check writes its findings into the shared static StringBuilder. Indexes found by
 * earlier checks (scan start, scan end, end of data receiving) set the range that later checks
 * search.
 */
using FuelConfigurator.Device;
using Fenvato.PopUpWindows;
using Fenvato.PopUpWindows.InputBox;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace FuelConfigurator.Logging
{
  public class LogAnalyzer
  {
    /// <summary>
    /// All routines append here. It is cleared at the start of each Analyse, so the dialog shows
    /// only the current run's text.
    /// </summary>
    private static readonly StringBuilder stringBuilder = new StringBuilder();

    public void Analyse(IReadOnlyList<string> logStrings, F2DevicesManager devicesManager)
    {
      if (logStrings == null || logStrings.Count == 0)
      {
        Logger.Log("LogAnalyzer: null/empty log");
        return;
      }

      stringBuilder.Clear();

      // The list shows the types in the order Enum.GetValues returns them.
      var allAvailableTypes = Enum.GetValues(typeof(LogAnalyzeType)).Cast<LogAnalyzeType>().Select(GetName);

      InputBoxData[] allInitialData = new InputBoxData[]
      {
        new ListInputBoxData("Оберіть проблему".PadRight(80), allAvailableTypes, ""),
      };

      if (DialogResult.OK != InputBox.Show(allInitialData, "Аналіз логу"))
      {
        Logger.Log("LogAnalyzer: user cancelled operation");
        return;
      }

      // The chosen list index is cast straight to LogAnalyzeType, so this relies on the enum
      // values being 0, 1, 2 and so on, in the order the list shows them.
      var action = GetAction((LogAnalyzeType)((ListInputBoxData)allInitialData[0]).IntValue);
      action?.Invoke(logStrings.ToArray(), devicesManager.SelectedAddress);
      // The result dialog appears even when a check chain stopped early, and it shows whatever had
      // been written up to that point.
      Fenvato.PopUpWindows.TextDisplayForm.TextDisplayForm.ShowDialog(stringBuilder.ToString(), "Результат аналізу");
    }
    /// <summary>
    /// Maps each type to the Ukrainian label shown in the selection list. Unmapped types show their
    /// enum name.
    /// </summary>
    internal static string GetName(LogAnalyzeType type) => type switch
    {
      LogAnalyzeType.F2DeviceNotFound => "Сканування знаходить не всі пристрої",
      LogAnalyzeType.F2DeviceDataMissing => "Для пристрою відображаються пусті поля",
      LogAnalyzeType.F2DeviceHasSerialMark => "Пристрій має відмітку ! перед серійним номером",
      LogAnalyzeType.F2DeviceSettingsMissing => "В налаштуваннях нулі заміcть даних",
      LogAnalyzeType.F2DeviceBecomeUnavailable => "Пристрій не підключений (прочерки у списку)",
      LogAnalyzeType.F2DeviceWrongVolume => "Пристрій неправильно рахує об'єм",
      _ => type.ToString(),
    };
    /// <summary>
    /// Three problem types share the data-retrieval routine. Any unmapped type gets a routine that
    /// only appends a note that this analysis type is not implemented yet.
    /// </summary>
    internal static Action<string[], int> GetAction(LogAnalyzeType type) => type switch
    {
      LogAnalyzeType.F2DeviceNotFound => AnalyseLastDeviceScan,
      LogAnalyzeType.F2DeviceDataMissing => AnalyseLastDeviceDataRetrieval,
      LogAnalyzeType.F2DeviceHasSerialMark => AnalyseLastDeviceDataRetrieval,
      LogAnalyzeType.F2DeviceSettingsMissing => AnalyseLastDeviceDataRetrieval,
      LogAnalyzeType.F2DeviceBecomeUnavailable => AnalyseDevicesConnectionStability,
      LogAnalyzeType.F2DeviceWrongVolume => AnalyseIfDeviceWorkProperly,
      _ => (s, i) => { stringBuilder.AppendLine($"Цей тип аналізу (LogAnalyzeType.{type}) поки що не реалізований"); },
    };

    /// <summary>
    /// Walks the log through port discovery, COM connection, and the start and end of the RS-485
    /// scan, then checks the device responses between those two indexes.
    /// </summary>
    private static void AnalyseLastDeviceScan(string[] log, int address)
    {
      Logger.Log("LogAnalyzer: AnalyseLastDeviceScan()");
      if (!LogAnalyserChecks.CheckIfSerialPortsFound(log, stringBuilder))
        return;
      if (!LogAnalyserChecks.CheckIfConnectedToCOM(log, stringBuilder))
        return;
      if (!LogAnalyserChecks.CheckIfScan485Happened(log, stringBuilder, out int firstIndexOfScan))
        return;
      if (!LogAnalyserChecks.CheckIfScan485Ended(log, stringBuilder, firstIndexOfScan, out int lastIndexOfScan))
        return;

      LogAnalyserChecks.CheckDeviceScanResponses(log, stringBuilder, firstIndexOfScan, lastIndexOfScan);
    }
    /// <summary>
    /// Adds a check that data receiving ended after the scan, then checks the get-data responses
    /// between the scan end and that point.
    /// </summary>
    private static void AnalyseLastDeviceDataRetrieval(string[] log, int address)
    {
      Logger.Log("LogAnalyzer: AnalyseLastDeviceDataRetrieval()");
      if (!LogAnalyserChecks.CheckIfSerialPortsFound(log, stringBuilder))
        return;
      if (!LogAnalyserChecks.CheckIfConnectedToCOM(log, stringBuilder))
        return;
      if (!LogAnalyserChecks.CheckIfScan485Happened(log, stringBuilder, out int firstIndexOfScan))
        return;
      if (!LogAnalyserChecks.CheckIfScan485Ended(log, stringBuilder, firstIndexOfScan, out int lastIndexOfScan))
        return;
      if (!LogAnalyserChecks.CheckIfDataReceivingEnded(log, stringBuilder, lastIndexOfScan, out int lastIndexOfReceiving))
        return;

      LogAnalyserChecks.CheckDevicesGetDataResponse(log, stringBuilder, lastIndexOfScan, lastIndexOfReceiving);
    }
    /// <summary>
    /// Checks the connection log of the last minute, counted from the end of data receiving.
    /// </summary>
    private static void AnalyseDevicesConnectionStability(string[] log, int address)
    {
      Logger.Log("LogAnalyzer: AnalyseDevicesConnectionStability()");
      if (!LogAnalyserChecks.CheckIfSerialPortsFound(log, stringBuilder))
        return;
      if (!LogAnalyserChecks.CheckIfConnectedToCOM(log, stringBuilder))
        return;
      if (!LogAnalyserChecks.CheckIfScan485Happened(log, stringBuilder, out int firstIndexOfScan))
        return;
      if (!LogAnalyserChecks.CheckIfScan485Ended(log, stringBuilder, firstIndexOfScan, out int lastIndexOfScan))
        return;
      if (!LogAnalyserChecks.CheckIfDataReceivingEnded(log, stringBuilder, lastIndexOfScan, out int lastIndexOfReceiving))
        return;

      LogAnalyserChecks.CheckConnectionLogLastMinute(log, stringBuilder, lastIndexOfReceiving);
    }
    /// <summary>
    /// The only routine that passes the selected device address on to its final check.
    /// </summary>
    private static void AnalyseIfDeviceWorkProperly(string[] log, int address)
    {
      Logger.Log("LogAnalyzer: AnalyseIfDeviceWorkProperly()");
      if (!LogAnalyserChecks.CheckIfSerialPortsFound(log, stringBuilder))
        return;
      if (!LogAnalyserChecks.CheckIfConnectedToCOM(log, stringBuilder))
        return;
      if (!LogAnalyserChecks.CheckIfScan485Happened(log, stringBuilder, out int firstIndexOfScan))
        return;
      if (!LogAnalyserChecks.CheckIfScan485Ended(log, stringBuilder, firstIndexOfScan, out int lastIndexOfScan))
        return;
      if (!LogAnalyserChecks.CheckIfDataReceivingEnded(log, stringBuilder, lastIndexOfScan, out int lastIndexOfReceiving))
        return;

      LogAnalyserChecks.CheckDeviceWorkProperly(log, stringBuilder, lastIndexOfReceiving, address);
    }
  }
}
