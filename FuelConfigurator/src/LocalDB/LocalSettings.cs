/*
 * Application settings kept as JSON in UserData/settings.json and read and written with
 * CompactJson. Load falls back to fresh defaults when the file is missing. It also falls back when
 * the file fails to parse or parses to null, and in those cases it deletes the file first. Save
 * writes only when the private _needsSaving flag is set, then clears it. Only a changed
 * StoredVersion and freshly generated defaults set that flag. Setting WebPort or RemoteDbAddress
 * does not set it.
 */
using CompactJson;
using FuelConfigurator.Logging;
using FuelConfigurator.Utils;
using System;
using System.IO;

namespace FuelConfigurator.LocalDB
{
  public class LocalSettings
  {
    private const string DEFAULT_FILE_NAME = "settings.json";

    bool _needsSaving;
    string _storedVersion = string.Empty;

    public string StoredVersion
    {
      get => _storedVersion;
      set
      {
        if (_storedVersion != value)
        {
          _storedVersion = value;
          _needsSaving = true;
        }
      }
    }
    /// <summary>
    /// True when the stored version differs from the running assembly's version string.
    /// </summary>
    public bool IsVersionDiffers => StoredVersion != Program.AssemblyVersionString;
    public int WebPort { get; set; } = 15040;
    // address of the remote database server, e.g. "http://127.0.0.1:8085"; empty = not set
    public string RemoteDbAddress { get; set; } = string.Empty;

    private static string GetDefaultSettingsFile() => Path.Combine("UserData", DEFAULT_FILE_NAME);
    /// <summary>
    /// Defaults are marked dirty so that the first Save creates the file.
    /// </summary>
    private static LocalSettings GenerateEmpty() => new LocalSettings()
    {
      _needsSaving = true
    };

    public static LocalSettings Load() => Load(GetDefaultSettingsFile());
    public static LocalSettings Load(string path)
    {
      if (!File.Exists(path))
      {
        Logger.Log("LocalSettings: file not found. Using defaults");
        return GenerateEmpty();
      }

      string json = File.ReadAllText(path);
      LocalSettings settings;
      try
      {
        settings = Serializer.Parse<LocalSettings>(json);

      }
      catch (Exception ex)
      {
        Logger.LogException(aex: ex, whatWasYouDoing: $"LocalSettings: parcing '{path}'. Using defaults");
        // The unreadable file is removed, so the next start uses defaults without failing on the
        // same content.
        FileUtils.SafeDelete(file: path);
        return GenerateEmpty();
      }

      if (settings == null)
      {
        Logger.Log($"LocalSettings: parced as (null) from '{path}'. Using defaults");
        FileUtils.SafeDelete(file: path);
        return GenerateEmpty();
      }

      Logger.Log($"LocalSettings: loaded version {settings.StoredVersion} ({(settings.IsVersionDiffers ? "differs" : "same")})");
      return settings;
    }
    public static void Save(LocalSettings settings) => Save(settings, GetDefaultSettingsFile());
    public static void Save(LocalSettings settings, string path)
    {
      if (!settings._needsSaving)
      {
        Logger.Log($"LocalSettings: not saving because !NeedsSaving flag");
        return;
      }

      Logger.Log($"LocalSettings: saving to '{path}'");
      string json = Serializer.ToString(settings, true);
      File.WriteAllText(path, json);
      // The flag is cleared only after the write succeeds. If WriteAllText throws, the settings
      // stay dirty.
      settings._needsSaving = false;
    }
  }
}
