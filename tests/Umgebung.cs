using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using App.ViewModels;
using App.Views;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.VisualTree;
using Xunit;

[assembly: Avalonia.Headless.AvaloniaTestApplication(typeof(Tests.Umgebung))]
// Every test works on the one MainViewModel.Instanz, so they run one after the other.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests;

public static class Umgebung
{
    // The storage stand-in writes below the local application data folder; tests keep it apart.
    public static readonly string DatenOrdner = Directory.CreateTempSubdirectory("app-tests").FullName;

    public static string EinstellungsDatei =>
        Path.Combine(DatenOrdner, Assembly.GetEntryAssembly()!.GetName().Name!, "settings.json");

    public static AppBuilder BuildAvaloniaApp()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", DatenOrdner);
        return AppBuilder.Configure<App.App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
    }

    public static MainViewModel Main => MainViewModel.Instanz;

    /// <summary>Signed out, key stored empty, no dialog, no page.</summary>
    public static async Task Zurücksetzen()
    {
        await Main.Connection.DisconnectAsync(true);
        Main.Navigate(null, true);
        Main.Navigate(null, false);
    }

    /// <summary>The program's window: MainView loads the data and shows the login page.</summary>
    public static async Task<Window> MainViewZeigen()
    {
        var window = new Window { Content = new MainView() };
        window.Show();
        await Warten(() => Main.PrimaryViewModel is LoginViewModel);
        return window;
    }

    public static async Task Warten(Func<bool> bedingung)
    {
        for (var ende = DateTime.Now.AddSeconds(10); !bedingung(); await Task.Delay(20))
            Assert.True(DateTime.Now < ende, "Zeitüberschreitung");
    }

    public static int FreierPort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private static readonly Lazy<int> serverPort = new(() =>
    {
        // The server stand-in runs in this process, on a free loopback port, for the whole run.
        var port = FreierPort();
        var server = Assembly.Load("Server");
        var args = new[] { "--urls", $"http://127.0.0.1:{port}", "--contentRoot", Path.GetDirectoryName(server.Location)!, "--Logging:LogLevel:Default=Warning" };
        new Thread(() => server.EntryPoint!.Invoke(null, new object[] { args })) { IsBackground = true }.Start();
        for (var ende = DateTime.Now.AddSeconds(30); ; Thread.Sleep(100))
        {
            try { using var client = new TcpClient("127.0.0.1", port); return port; }
            catch (SocketException) when (DateTime.Now < ende) { }
        }
    });

    public static int ServerPort => serverPort.Value;

    /// <summary>Points the app at the stand-in as a user does: Einstellungen, then the login form.</summary>
    public static LoginViewModel AnmeldungVorbereiten(string benutzer, string passwort, string host = "127.0.0.1", int? port = null)
    {
        _ = new ConfigViewModel { Port = port ?? ServerPort, UseHttps = false };
        var login = new LoginViewModel { Host = host, Benutzer = benutzer, Passwort = passwort, AngemeldetBleiben = true };
        Main.Navigate(login);
        return login;
    }

    public static async Task Anmelden()
    {
        await Zurücksetzen();
        await AnmeldungVorbereiten("mmuster", "geheim").OkAction();
        Assert.IsType<MenuViewModel>(Main.PrimaryViewModel);
    }

    public static T Finden<T>(Visual wurzel, Func<T, bool> bedingung = null) where T : Visual =>
        wurzel.GetVisualDescendants().OfType<T>().FirstOrDefault(bedingung ?? (_ => true));
}
