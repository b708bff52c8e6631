/*
 * Loads and saves the connection settings and login data, with a separate store for each platform.
 * Windows uses one text file per value under local application data, with command-line overrides;
 * the browser uses localStorage through ScriptImport; other platforms use Preferences, with the
 * user name and session key kept in SecureStorage. LoadAsync fills every property, falling back to
 * port 10443, HTTPS on, stay-logged-in on and language index 0. SaveAsync writes the login values
 * only when asked and stores the session key only while AngemeldetBleiben is set. On Windows
 * LoadAsync must run before SaveAsync, because it sets the folder path. Failures are wrapped in an
 * Exception with a German message.
 */
using Microsoft.Maui.Storage;
using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace App.Models
{
    public class Data
    {
        public const int DEFAULT_PORT = 10443;
        /// <summary>
        /// Set only by LoadAsync on Windows; the Windows save and read paths depend on it.
        /// </summary>
        private string? windowsPath;

        public string Host { get; set; } = "";
        /// <summary>
        /// Stays 0 until LoadAsync applies DEFAULT_PORT or a stored value.
        /// </summary>
        public int Port { get; set; }
        public bool UseHttps { get; set; }
        public string Benutzer { get; set; } = "";
        public string SessionKey { get; set; } = "";
        /// <summary>
        /// Decides whether SaveAsync persists the real session key or an empty one.
        /// </summary>
        public bool AngemeldetBleiben { get; set; }
        public int Sprachindex { get; set; }
        /// <summary>
        /// Set only after every value has been read without an exception.
        /// </summary>
        public bool Loaded { get; private set; }

        public Data() { }

        public async Task LoadAsync()
        {
            try
            {
                if (OperatingSystem.IsWindows())
                {
                    if (this.windowsPath == null)
                        this.windowsPath = System.IO.Path.Combine(
                            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                            "ZEPHIR-App");
                    Host = await LoadFromWindows("host");
                    // An empty or unparsable value falls back, e.g. "abc" gives 10443.
                    Port = int.TryParse(await LoadFromWindows("port"), out int port) ? port : DEFAULT_PORT;
                    // bool.TryParse accepts the "True"/"False" text that SaveAsync writes through
                    // ToString.
                    UseHttps = bool.TryParse(await LoadFromWindows("useHttps"), out bool https) ? https : true;
                    AngemeldetBleiben = bool.TryParse(await LoadFromWindows("angemeldetBleiben"), out bool login) ? login : true;
                    Benutzer = await LoadFromWindows("benutzer");
                    SessionKey = await LoadFromWindows("sessionKey");
                    Sprachindex = int.TryParse(await LoadFromWindows("sprachindex"), out int index) ? index : 0;
                }
                else if (OperatingSystem.IsBrowser())
                {
                    // getItem yields null for a missing key, which becomes an empty string.
                    Host = ScriptImport.GetLocalStorage("host") ?? string.Empty;
                    Port = int.TryParse(ScriptImport.GetLocalStorage("port"), out int port) ? port : DEFAULT_PORT;
                    UseHttps = bool.TryParse(ScriptImport.GetLocalStorage("useHttps"), out bool https) ? https : true;
                    AngemeldetBleiben = bool.TryParse(ScriptImport.GetLocalStorage("angemeldetBleiben"), out bool login) ? login : true;
                    Benutzer = ScriptImport.GetLocalStorage("benutzer") ?? string.Empty;
                    SessionKey = ScriptImport.GetLocalStorage("sessionKey") ?? string.Empty;
                    Sprachindex = int.TryParse(ScriptImport.GetLocalStorage("sprachindex"), out int index) ? index : 0;
                }
                else
                {
                    // Defaults here match the Windows and browser fallbacks.
                    Host = Preferences.Get("host", string.Empty);
                    Port = Preferences.Get("port", DEFAULT_PORT);
                    UseHttps = Preferences.Get("useHttps", true);
                    AngemeldetBleiben = Preferences.Get("angemeldetBleiben", true);
                    // A missing SecureStorage entry returns null, which is mapped to empty.
                    Benutzer = await SecureStorage.GetAsync("benutzer") ?? string.Empty;
                    SessionKey = await SecureStorage.GetAsync("sessionKey") ?? string.Empty;
                    Sprachindex = Preferences.Get("sprachindex", 0);
                }
                Loaded = true;
            }
            catch (Exception e) { throw new Exception("Laden der Benutzerdaten fehlgeschlagen", e); }
        }

        /// <summary>
        /// With SaveAnmeldedaten false, only the language index is written on every platform.
        /// </summary>
        public async Task SaveAsync(bool SaveAnmeldedaten)
        {
            try
            {
                if (OperatingSystem.IsWindows())
                {
                    // windowsPath must already be set by LoadAsync; CreateDirectory does nothing
                    // if the folder exists.
                    System.IO.Directory.CreateDirectory(windowsPath!);
                    if (SaveAnmeldedaten)
                    {
                        System.IO.File.WriteAllText(System.IO.Path.Combine(windowsPath!, "host.txt"), Host, Encoding.UTF8);
                        System.IO.File.WriteAllText(System.IO.Path.Combine(windowsPath!, "port.txt"), Port.ToString(), Encoding.UTF8);
                        System.IO.File.WriteAllText(System.IO.Path.Combine(windowsPath!, "useHttps.txt"), UseHttps.ToString(), Encoding.UTF8);
                        System.IO.File.WriteAllText(System.IO.Path.Combine(windowsPath!, "angemeldetBleiben.txt"), AngemeldetBleiben.ToString(), Encoding.UTF8);
                        System.IO.File.WriteAllText(System.IO.Path.Combine(windowsPath!, "benutzer.txt"), Benutzer, Encoding.UTF8);
                        // When not staying logged in, an empty key is stored, so the next
                        // LoadAsync finds none and ConnectAsync asks for the password. The
                        // in-memory SessionKey is left as is.
                        System.IO.File.WriteAllText(System.IO.Path.Combine(windowsPath!, "sessionKey.txt"), AngemeldetBleiben ? SessionKey : "", Encoding.UTF8);
                    }
                    System.IO.File.WriteAllText(System.IO.Path.Combine(windowsPath!, "sprachindex.txt"), Sprachindex.ToString(), Encoding.UTF8);
                }
                else if (OperatingSystem.IsBrowser())
                {
                    if (SaveAnmeldedaten)
                    {
                        ScriptImport.SetLocalStorage("host", Host);
                        ScriptImport.SetLocalStorage("port", Port.ToString());
                        ScriptImport.SetLocalStorage("useHttps", UseHttps.ToString());
                        ScriptImport.SetLocalStorage("angemeldetBleiben", AngemeldetBleiben.ToString());
                        ScriptImport.SetLocalStorage("benutzer", Benutzer);
                        ScriptImport.SetLocalStorage("sessionKey", AngemeldetBleiben ? SessionKey : "");
                    }
                    ScriptImport.SetLocalStorage("sprachindex", Sprachindex.ToString());
                }
                else
                {
                    if (SaveAnmeldedaten)
                    {
                        Preferences.Set("host", Host);
                        Preferences.Set("port", Port);
                        Preferences.Set("useHttps", UseHttps);
                        Preferences.Set("angemeldetBleiben", AngemeldetBleiben);
                        await SecureStorage.SetAsync("benutzer", Benutzer);
                        await SecureStorage.SetAsync("sessionKey", AngemeldetBleiben ? SessionKey : "");
                    }
                    Preferences.Set("sprachindex", Sprachindex);
                }
            }
            catch (Exception e) { throw new Exception("Speichern der Benutzerdaten fehlgeschlagen", e); }
        }

        /// <summary>
        /// Example: Argument "host" searches for the prefix "-host=" (6 characters =
        /// Argument.Length + 2), so "-host=srv" yields "srv". The first match wins, and no match
        /// gives null.
        /// </summary>
        public static string? LoadFromCommandLine(string Argument)
        {
            return Environment.GetCommandLineArgs().FirstOrDefault(arg => arg.StartsWith("-" + Argument + "="))?.Substring(Argument.Length + 2);
        }

        /// <summary>
        /// A command-line value beats the file. A missing file gives an empty string, which the
        /// callers turn into their defaults.
        /// </summary>
        private async Task<string> LoadFromWindows(string Argument)
        {
            var arg = LoadFromCommandLine(Argument);
            if (arg != null) return arg;
            string path = System.IO.Path.Combine(windowsPath!, Argument + ".txt");
            if (System.IO.File.Exists(path))
                return await System.IO.File.ReadAllTextAsync(path, Encoding.UTF8);
            else
                return string.Empty;
        }
    }
}
