using FuelConfigurator.Logging;
using System;
using System.IO;

namespace FuelConfigurator.Utils
{
    public static class FileUtils
    {
        // deletes the file if it exists; a failure is logged, not thrown
        public static void SafeDelete(string file)
        {
            try
            {
                if (File.Exists(file))
                {
                    File.Delete(file);
                }
            }
            catch (Exception ex)
            {
                // A locked, read-only or badly named file is only logged, and the caller goes on.
                Logger.LogException(ex, $"deleting '{file}'");
            }
        }
    }
}
