/*
 * Signs in to the remote database and keeps the resulting key and user name across runs. The
 * constructor restores both from a string made earlier by ProduceDataString; a missing or
 * unreadable string leaves them empty. TryLoginAsync posts the credentials through one HttpClient
 * shared by all instances. On success it replaces the key and sets the user name to the email. On
 * any failure it returns false and leaves code and message pairs in ErrorsList.
 */
using CompactJson;
using FuelConfigurator.LocalDB;
using FuelConfigurator.Logging;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace FuelConfigurator.RemoteDB
{
    // Client of the remote database server (address: LocalSettings.RemoteDbAddress).
    // Sign-in: POST <address>/login  {"email": "...", "password": "..."}
    //   200 => {"apiKey": "..."}
    //   else => {"errors": [{"code": "...", "message": "..."}, ...]}
    public class RemoteDBHandler
    {
        /// <summary>
        /// Static, so all instances share one client. A request that takes longer than 15 seconds
        /// throws and is reported as connection_failed.
        /// </summary>
        private static readonly HttpClient httpClient = new HttpClient() { Timeout = TimeSpan.FromSeconds(15) };

        private readonly LocalSettings localSettings;
        /// <summary>
        /// An empty key means not signed in, as HasApiKey reports.
        /// </summary>
        private string apiKey = string.Empty;

        public bool HasApiKey => !string.IsNullOrEmpty(apiKey);
        public string Username { get; private set; } = string.Empty;
        // code, message, code, message...
        public List<string> ErrorsList { get; } = new List<string>();

        // storedData: what ProduceDataString() gave earlier (empty = nothing to restore)
        public RemoteDBHandler(LocalSettings localSettings, string storedData)
        {
            this.localSettings = localSettings;

            if (string.IsNullOrEmpty(storedData))
            {
                return;
            }

            try
            {
                // A null result leaves both values empty. A parse error is logged and also leaves
                // them empty.
                StoredDataDto dto = Serializer.Parse<StoredDataDto>(storedData);
                apiKey = dto?.ApiKey ?? string.Empty;
                Username = dto?.Username ?? string.Empty;
                Logger.Log($"RemoteDB: restored user '{Username}'");
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "RemoteDB: restoring stored data");
            }
        }

        public string ProduceDataString() => Serializer.ToString(new StoredDataDto() { ApiKey = apiKey, Username = Username }, false);

        public async Task<bool> TryLoginAsync(string email, string password)
        {
            // Cleared first, so ErrorsList only holds errors from this attempt.
            ErrorsList.Clear();

            // A null or blank address fails at once, without sending a request.
            string address = localSettings.RemoteDbAddress?.Trim() ?? string.Empty;
            if (address.Length == 0)
            {
                AddError("address_not_set", "Адресу сервера віддаленої бази не задано (RemoteDbAddress у UserData/settings.json)");
                return false;
            }

            Logger.Log($"RemoteDB: login '{email}' at {address}");
            string request = Serializer.ToString(new { email, password }, false);
            string responseText;
            try
            {
                using (StringContent content = new StringContent(request, Encoding.UTF8, "application/json"))
                using (HttpResponseMessage response = await httpClient.PostAsync(address.TrimEnd('/') + "/login", content).ConfigureAwait(false))
                {
                    // The status code is not checked; only the body decides the outcome, through
                    // the checks below.
                    responseText = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "RemoteDB: login request");
                AddError("connection_failed", $"Немає зв'язку з сервером {address}: {ex.Message}");
                return false;
            }

            LoginResponseDto result;
            try
            {
                result = Serializer.Parse<LoginResponseDto>(responseText);
            }
            catch (Exception ex)
            {
                Logger.LogException(ex, "RemoteDB: parsing login response");
                result = null;
            }

            if (result == null)
            {
                AddError("bad_response", "Сервер дав незрозумілу відповідь");
                return false;
            }

            // Each server error is kept as a code and message pair, and the key stays unchanged.
            if (result.Errors != null && result.Errors.Count > 0)
            {
                foreach (ErrorDto error in result.Errors)
                {
                    AddError(error.Code, error.Message);
                }
                return false;
            }

            // A reply with neither errors nor a key counts as bad_response.
            if (string.IsNullOrEmpty(result.ApiKey))
            {
                AddError("bad_response", "Сервер не видав ключ доступу");
                return false;
            }

            apiKey = result.ApiKey;
            Username = email;
            Logger.Log($"RemoteDB: logged in as '{Username}'");
            return true;
        }

        /// <summary>
        /// Appends two entries per error, so the list length is always even: code at index 2k,
        /// message at 2k+1.
        /// </summary>
        private void AddError(string code, string message)
        {
            Logger.Log($"RemoteDB: error {code} - {message}");
            ErrorsList.Add(code);
            ErrorsList.Add(message);
        }

        class StoredDataDto
        {
            public string Username { get; set; }
            public string ApiKey { get; set; }
        }

        class LoginResponseDto
        {
            public string ApiKey { get; set; }
            public List<ErrorDto> Errors { get; set; }
        }

        class ErrorDto
        {
            public string Code { get; set; }
            public string Message { get; set; }
        }
    }
}
