/*
 * Helpers for reading log lines in Logger's format, where each line starts with a TIME_FORMAT
 * timestamp prefix followed by the message. They search a line array forwards or backwards for a
 * substring and parse the timestamp prefix. They also turn a direction-marked byte dump into a
 * byte array with an optional trailing comment, and find decimal or hex numbers from a given
 * index.
 */
using Fenvato.MathUtils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace FuelConfigurator.Logging
{
  internal class LogAnalyserUtils
  {
    static readonly Regex numberRegex = new Regex("\\d+", RegexOptions.Compiled);
    static readonly Regex hexNumberRegex = new Regex("[0-9a-fA-F]+", RegexOptions.Compiled);

    internal static int FindFirstLineWith(string part, string[] array, int startFrom = 0)
    {
      for (int i = startFrom; i < array.Length; i++)
      {
        if (array[i].Contains(part))
          return i;
      }
      // Returns -1 when no line matches, including when startFrom is at or past the end.
      return -1;
    }
    internal static int FindLastLineWith(string part, string[] array)
    {
      for (int i = array.Length - 1; i >= 0; i--)
      {
        if (array[i].Contains(part))
          return i;
      }
      return -1;
    }
    /// <summary>
    /// Parses only the leading timestamp text. A line shorter than TIME_FORMAT makes Substring
    /// throw.
    /// </summary>
    internal static bool TryGetTimeOf(string line, out DateTime time) =>
      DateTime.TryParseExact(
        line.Substring(0, Logger.TIME_FORMAT.Length),
        Logger.TIME_FORMAT,
        CultureInfo.InvariantCulture,
        DateTimeStyles.None,
        out time);

    /// <summary>
    /// Bytes are read as hex numbers every 3 characters starting at index 3, until one fails to
    /// parse at its exact position. For "&lt;&lt; 01 A2 FF &lt;- reply" this gives 0x01, 0xA2 and
    /// 0xFF, stops at the "&lt;" at index 12, and sets the comment to "reply".
    /// </summary>
    internal static bool TryGetBytes(string line, out byte[] bytes, out string comment)
    {
      bytes = Array.Empty<byte>();
      comment = string.Empty;

      line = line.Substring(Logger.TIME_FORMAT.Length);
      if (!line.StartsWith("> ") && !line.StartsWith(" < ") && !line.StartsWith("<< "))
        return false;

      List<byte> byteList = new List<byte>();
      const int step = 3;
      for (int j = step; j < line.Length; j += step)
      {
        if (!TryFindHexNumber(line, j, out int number))
          break;
        byteList.Add((byte)number);
      }

      if (byteList.Count == 0)
        return false;
      bytes = byteList.ToArray();

      const string commentMark = " <- ";
      int startComment = line.IndexOf(commentMark);
      if (startComment > -1)
      {
        comment = line.Substring(startComment + commentMark.Length);
      }
      return true;
    }
    /// <summary>
    /// Finds the first run of digits at or after startIndex, wherever it is. A run too long for int
    /// makes TryParse return false.
    /// </summary>
    internal static bool TryFindNumber(string line, int startIndex, out int number)
    {
      number = 0;
      var match = numberRegex.Match(line, startIndex);
      if (!match.Success)
        return false;

      return int.TryParse(match.Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out number);
    }
    internal static bool TryFindHexNumber(string line, int startIndex, out int number)
    {
      number = 0;
      var match = hexNumberRegex.Match(line, startIndex);
      // Unlike TryFindNumber, the hex run must start exactly at startIndex, so a space or marker
      // there ends byte parsing.
      if (!match.Success || match.Index != startIndex)
        return false;

      return int.TryParse(match.Value, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out number);
    }
  }
}
