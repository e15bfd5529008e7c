/*
 * Holds the access level of the local session and keeps it across program starts in
 * UserData/auth.json. The constructor restores the level, the session start and the stored data
 * from that file. CheckAccessCode sets the level when the SHA-256 hex of a code is a key of
 * AccessCodeHashes. CreateAuthFile writes the current state back, and Logout returns to Client,
 * clears the stored data and deletes the file. The Allow* properties turn the level into feature
 * gates by the order of the enum values.
 */
using CompactJson;
using FuelConfigurator.LocalDB;
using FuelConfigurator.Logging;
using FuelConfigurator.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace FuelConfigurator.Login
{
    public class LocalLoginManager
    {
        /// <summary>
        /// Values rise with access: the Allow* properties compare with &gt;=, so a new level must
        /// be placed by rank.
        /// </summary>
        public enum AccessLevel
        {
            Client = 0,
            Support,
            Production,
            Development,
        }

        private const string AUTH_FILE_NAME = "auth.json";

        // SHA-256 (hex, lower case) of the maker's access codes => level they open.
        // The maker's codes are not part of these sources: the table stays empty, every code is refused.
        private static readonly Dictionary<string, AccessLevel> AccessCodeHashes = new Dictionary<string, AccessLevel>();

        /// <summary>
        /// Strings kept per id with the session and saved in the auth file; GetStoredData gives an
        /// empty string for an unknown id.
        /// </summary>
        private readonly Dictionary<int, string> storedData = new Dictionary<int, string>();

        public AccessLevel CurrentAccessLevel { get; private set; } = AccessLevel.Client;
        // when the session passed the check: the auth file keeps it, so rewriting the file never extends a session
        private DateTime sessionCreated = DateTime.Now;

        public bool AllowConfigTabs => CurrentAccessLevel >= AccessLevel.Support;
        public bool AllowCalibration => CurrentAccessLevel >= AccessLevel.Production;
        public bool AllowDevelopmentFeatures => CurrentAccessLevel >= AccessLevel.Development;

        /// <summary>
        /// A relative path, so the file is resolved against the current working directory.
        /// </summary>
        private static string GetAuthFile() => Path.Combine("UserData", AUTH_FILE_NAME);

        public LocalLoginManager()
        {
            RestoreAuthFile();
        }

        public bool CheckAccessCode(string code)
        {
            string hash;
            using (SHA256 sha256 = SHA256.Create())
            {
                byte[] bytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(code));
                // BitConverter writes bytes as dash-separated upper-case pairs; dropping the
                // dashes and lowering the case gives the 64-character form used as table keys.
                hash = BitConverter.ToString(bytes).Replace("-", "").ToLowerInvariant();
            }

            if (!AccessCodeHashes.TryGetValue(hash, out AccessLevel level))
            {
                Logger.Log("LoginManager: access code refused");
                return false;
            }

            CurrentAccessLevel = level;
            // A passed check starts a new session, so the expiry check in RestoreAuthFile counts
            // from this moment.
            sessionCreated = DateTime.Now;
            Logger.Log($"LoginManager: access level {level}");
            return true;
        }

        public void SetStoredData(int id, string data) => storedData[id] = data;

        public string GetStoredData(int id) => storedData.TryGetValue(id, out string data) ? data : string.Empty;

        public void CreateAuthFile()
        {
            // The stored data is copied into a new dictionary, so the object being serialized does
            // not share the live one.
            AuthFileDto dto = new AuthFileDto()
            {
                AccessLevel = CurrentAccessLevel,
                Created = sessionCreated,
                StoredData = new Dictionary<int, string>(storedData),
            };

            string path = GetAuthFile();
            // Creates UserData on the first save and does nothing when it already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, Serializer.ToString(dto, true));
            Logger.Log($"LoginManager: auth file created ({CurrentAccessLevel})");
        }

        public void Logout()
        {
            CurrentAccessLevel = AccessLevel.Client;
            storedData.Clear();
            FileUtils.SafeDelete(GetAuthFile());
            Logger.Log("LoginManager: logout");
        }

        private void RestoreAuthFile()
        {
            string path = GetAuthFile();
            if (!File.Exists(path))
            {
                return;
            }

            AuthFileDto dto;
            try
            {
                // Any read or parse failure deletes the file and returns, so start-up goes on with
                // the Client level.
                dto = Serializer.Parse<AuthFileDto>(File.ReadAllText(path));
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "LoginManager: reading auth file");
                FileUtils.SafeDelete(path);
                return;
            }

            // IsDefined rejects a level number outside the enum, for example 7 in an edited file.
            if (dto == null || !Enum.IsDefined(typeof(AccessLevel), dto.AccessLevel))
            {
                Logger.Log("LoginManager: auth file not valid");
                FileUtils.SafeDelete(path);
                return;
            }

            TimeSpan duration = MainForm.DurationByLevel(dto.AccessLevel);
            // A zero duration means no expiry. Otherwise, with a duration of 8 hours and a file
            // created 9 hours ago, the file is deleted and the level stays Client.
            if (duration != TimeSpan.Zero && DateTime.Now - dto.Created > duration)
            {
                Logger.Log($"LoginManager: auth file expired ({dto.AccessLevel}, {dto.Created})");
                FileUtils.SafeDelete(path);
                return;
            }

            CurrentAccessLevel = dto.AccessLevel;
            sessionCreated = dto.Created;
            if (dto.StoredData != null)
            {
                // File entries are merged over storedData; a null dictionary in the file is
                // skipped.
                foreach (KeyValuePair<int, string> pair in dto.StoredData)
                {
                    storedData[pair.Key] = pair.Value;
                }
            }
            Logger.Log($"LoginManager: restored access level {CurrentAccessLevel}");
        }

        // the auth file: the level of LocalLoginManagerDataDto, when the check was passed, and the stored data
        class AuthFileDto : LocalLoginManagerDataDto
        {
            /// <summary>
            /// The session start written by CreateAuthFile and read back as the base for the expiry
            /// check.
            /// </summary>
            public DateTime Created { get; set; }
            public Dictionary<int, string> StoredData { get; set; }
        }
    }

    public static class AccessLevelExtensions
    {
        /// <summary>
        /// Display names for the levels; any value not listed falls back to its enum name.
        /// </summary>
        public static string GetTrueName(this LocalLoginManager.AccessLevel level) => level switch
        {
            LocalLoginManager.AccessLevel.Client        => "Клієнт",
            LocalLoginManager.AccessLevel.Support       => "Підтримка",
            LocalLoginManager.AccessLevel.Production    => "Виробництво",
            LocalLoginManager.AccessLevel.Development   => "Розробка",
            _                                           => level.ToString(),
        };
    }
}
