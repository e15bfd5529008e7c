/*
 * Gives the About menu its fixed online links and support email, and finds the local documents.
 * Each local document is looked up by file name in the Docs folder under the program's own folder,
 * with no regard to the working directory.
 */
using System;
using System.IO;

namespace FuelConfigurator.Utils
{
    // documents shown by the About menu: local files in the Docs folder beside the program, and the maker's online links
    public static class DocsHelper
    {
        private const string DOCS_FOLDER = "Docs";
        private const string MAIN_SITE_LINK = "https://fabrikam.example/";
        private const string ONLINE_MANUAL_LINK = "https://fabrikam.example/docs/fuel-configurator";
        private const string SUPPORT_EMAIL = "support@fabrikam.example";

        public static string GetMainSiteLink() => MAIN_SITE_LINK;
        public static string GetOnlineManualLink() => ONLINE_MANUAL_LINK;
        public static string GetSupportEmail() => SUPPORT_EMAIL;
        public static string GetSupportEmailLink() => "mailto:" + SUPPORT_EMAIL;

        public static bool TryGetLocalManualPath(out string path) => TryGetLocalFile("Manual.pdf", out path);
        public static bool TryGetLocalProtocolPath(out string path) => TryGetLocalFile("Protocols.pdf", out path);
        public static bool TryGetLocalChangelogPath(out string path) => TryGetLocalFile("Changelog.txt", out path);

        private static bool TryGetLocalFile(string fileName, out string path)
        {
            // The full path is returned even when the file is missing, together with false.
            path = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DOCS_FOLDER, fileName));
            return File.Exists(path);
        }
    }
}
