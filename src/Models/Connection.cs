/*
 * Holds one authenticated HTTP session to the server configured in a Data instance and exposes its
 * state to the UI. ConnectAsync checks the inputs, builds an HttpClient whose Basic credentials
 * use either the stored session key or the password, and calls "login". If the server hands out a
 * new session key, the header is switched to it and the settings are saved. SendRequestAsync posts
 * a JSON string dictionary to a relative path and returns the reply as a flat string dictionary.
 * DisconnectAsync tears the session down, and every state change raises PropertyChanged; a fixed
 * test login skips the network entirely.
 */
using Avalonia;
using Avalonia.Platform;
using Microsoft.Maui.Networking;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace App.Models
{
    public class Connection
    {
        private HttpClient client;

        public Data Data { get; }
        /// <summary>
        /// Test mode counts as connected even though no client exists.
        /// </summary>
        public bool IsConnected => client != null || TestUser;
        public string Uri => TestUser ? "Test-URI" : client?.BaseAddress?.AbsoluteUri;
        public string? Anzeigename { get; private set; }
        public string? Anzeigekürzel { get; private set; }
        public bool IsRequesting { get; private set; }
        public bool TestUser { get; private set; }

        /// <summary>
        /// Public delegate field raised with empty arguments, so subscribers must re-read every
        /// property they show.
        /// </summary>
        public EventHandler? PropertyChanged;

        public Connection(Data Data)
        {
            this.Data = Data;
        }

        public async Task ConnectAsync(string Passwort)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(Data.Host))
                    throw new EingabeException("Host nicht angegeben");
                if (string.IsNullOrWhiteSpace(Data.Benutzer))
                    throw new EingabeException("Benutzer nicht angegeben");
                // A password is only required when no session key is stored from an earlier login.
                if (string.IsNullOrEmpty(Data.SessionKey) && string.IsNullOrEmpty(Passwort))
                    throw new EingabeException("Passwort nicht angegeben");

                // Recomputed on every connect, so a later real login clears test mode.
                TestUser = Data.Benutzer == "TestUser" && Passwort == "TestUser!";
                if (TestUser)
                {
                    Anzeigename = "Test User";
                    Anzeigekürzel = "TU";
                    return;
                }

                // If Connectivity throws on a platform without support, the value stays null and
                // the check is skipped; only a known state other than Internet blocks the connect.
                NetworkAccess? networkAccess = null;
                try { networkAccess = Connectivity.NetworkAccess; }
                catch { }
                if (networkAccess.HasValue && networkAccess.Value != NetworkAccess.Internet)
                    throw new InvalidOperationException("Keine Internetverbindung");
                client = new HttpClient { BaseAddress = new Uri($"{(Data.UseHttps ? "https" : "http")}://{Data.Host}:{Data.Port}") };
                client.Timeout = TimeSpan.FromSeconds(20);
                client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(
                    "Basic",
                    Convert.ToBase64String(Encoding.UTF8.GetBytes(Data.Benutzer + ":" + (string.IsNullOrEmpty(Data.SessionKey) ? Passwort : Data.SessionKey))));
                // The reply must contain Anzeigename and Anzeigekürzel (and SessionKey on a
                // password login); a missing key makes the indexer throw, which lands in the catch
                // below and disconnects.
                var result = await SendRequestAsync("login", new Dictionary<string, string>());
                Anzeigename = result["Anzeigename"];
                Anzeigekürzel = result["Anzeigekürzel"];
                // After a password login the header is replaced, so later requests send the
                // session key instead of the password.
                if (string.IsNullOrEmpty(Data.SessionKey))
                {
                    Data.SessionKey = result["SessionKey"];
                    client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(
                        "Basic",
                        Convert.ToBase64String(Encoding.UTF8.GetBytes(Data.Benutzer + ":" + Data.SessionKey)));
                }
                await Data.SaveAsync(true);
            }
            catch
            {
                // Clears the in-memory session key without saving, then rethrows the original
                // exception unchanged.
                await DisconnectAsync(false);
                throw;
            }
            finally
            {
                // Runs on success and failure, so the UI sees the final state either way.
                PropertyChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public async Task DisconnectAsync(bool Save = true)
        {
            try
            {
                client?.Dispose();
                client = null;
                Anzeigename = null;
                Anzeigekürzel = null;
                TestUser = false;
                // With the key emptied, the next ConnectAsync needs the password again.
                Data.SessionKey = string.Empty;
                if (Save)
                    await Data.SaveAsync(true);
            }
            finally
            {
                PropertyChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The parameter Data hides the Data property; here it is the request payload.
        /// </summary>
        public async Task<Dictionary<string, string>> SendRequestAsync(string Path, Dictionary<string, string> Data)
        {
            if (!IsConnected)
                throw new InvalidOperationException("Nicht verbunden");

            // IsRequesting is set and reset with an event around every call, test mode included.
            IsRequesting = true;
            PropertyChanged?.Invoke(this, EventArgs.Empty);
            try
            {
                // In test mode every path returns an empty dictionary.
                if (TestUser)
                    return new Dictionary<string, string>();

                HttpResponseMessage response;
                // Transport failures such as timeouts become InvalidOperationException; the inner
                // message is appended on a new line unless the outer one already contains it.
                try { response = await client.PostAsync(Path, new StringContent(JsonSerializer.Serialize(Data), Encoding.UTF8, "application/json")); }
                catch (Exception e) { throw new InvalidOperationException(e.Message + (e.InnerException == null || e.Message.Contains(e.InnerException.Message) ? null : "\n" + e.InnerException.Message), e); }
                // On an error status, a JSON body with an "error" entry becomes an
                // EingabeException with the server's text; otherwise the HttpRequestException from
                // EnsureSuccessStatusCode is rethrown.
                try { response.EnsureSuccessStatusCode(); }
                catch
                {
                    Dictionary<string, string>? dict = null;
                    try { dict = JsonSerializer.Deserialize<Dictionary<string, string>>(await response.Content.ReadAsStreamAsync()); }
                    catch { }
                    if (dict?.TryGetValue("error", out string? error) == true)
                        throw new EingabeException(error);
                    throw;
                }

                // A success body must be a JSON object whose values are all strings.
                try { return JsonSerializer.Deserialize<Dictionary<string, string>>(await response.Content.ReadAsStreamAsync()); }
                catch (Exception e) { throw new Exception("Deserlialisierung der Antwort fehlgeschlagen", e); }
            }
            finally
            {
                IsRequesting = false;
                PropertyChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Separates missing input and server-reported errors from transport and other failures.
        /// </summary>
        public class EingabeException(string Message) : Exception(Message)
        { }
    }
}
