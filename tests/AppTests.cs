/*
 * Headless UI tests of the parts that need no server: start-up and its load-error dialog, the test
 * account, saving of settings, the settings dialog, view lookup, message dialogs, password masking
 * and menu navigation. Most of them act on the one shared MainViewModel.Instanz through
 * Umgebung.Main, so state carries from test to test. Zurücksetzen signs out and clears page and
 * dialog first, and MainViewZeigen gives a real window whose visual tree Finden searches.
 * Asynchronous results are awaited by polling with Warten, which fails the test after ten seconds.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using App.Models;
using App.ViewModels;
using App.Views;
using Avalonia.Controls;
using Avalonia.Input.Platform;
using Avalonia.Headless.XUnit;
using Xunit;
using static Tests.Umgebung;

namespace Tests;

public class AppTests
{
    [AvaloniaFact]
    public async Task Start_zeigt_Anmeldeseite_und_Ladefehler_im_Dialog()
    {
        await Zurücksetzen();
        await MainViewZeigen();
        // Loading the settings as earlier tests left them is expected to raise no dialog.
        Assert.Null(Main.DialogViewModel);

        // The storage stub's file then holds text that JsonSerializer cannot parse, so reading any
        // setting throws. The test expects InitAsync to catch that, show the message dialog and
        // still reach the login page.
        File.WriteAllText(EinstellungsDatei, "kein JSON");
        // The file is deleted in finally so later tests, which read settings through the same
        // path, don't meet the broken text even when an assertion fails.
        try
        {
            await Main.InitAsync();
            Assert.IsType<LoginViewModel>(Main.PrimaryViewModel);
            var meldung = Assert.IsType<MessageViewModel>(Main.DialogViewModel);
            Assert.Equal("Laden der Benutzerdaten fehlgeschlagen", meldung.Message);
        }
        finally { File.Delete(EinstellungsDatei); }
    }

    [AvaloniaFact]
    public async Task Testkonto_öffnet_Menü_ohne_Server()
    {
        await Zurücksetzen();
        var login = new LoginViewModel { Host = "localhost", Benutzer = "TestUser", Passwort = "TestUser!" };
        await login.OkAction();

        Assert.IsType<MenuViewModel>(Main.PrimaryViewModel);
        Assert.Equal("Test User", Main.Anzeigename);
        // The empty reply to info differs from the server in stubs/Server, whose info always
        // answers with four entries, so the test account answers without a server.
        Assert.Empty(await Main.Connection.SendRequestAsync("info", new()));
    }

    [AvaloniaFact]
    public async Task Einstellungen_werden_gespeichert_und_geladen()
    {
        var data = new Data { Host = "server", Port = 8443, UseHttps = false, Benutzer = "b", SessionKey = "key", AngemeldetBleiben = true, Sprachindex = 0 };
        await data.SaveAsync(true);
        var geladen = new Data();
        await geladen.LoadAsync();
        Assert.Equal(("server", 8443, false, "b", "key", true), (geladen.Host, geladen.Port, geladen.UseHttps, geladen.Benutzer, geladen.SessionKey, geladen.AngemeldetBleiben));

        // With AngemeldetBleiben false, a save that includes the sign-in data is expected to store
        // the session key as empty.
        data.AngemeldetBleiben = false;
        await data.SaveAsync(true);
        await geladen.LoadAsync();
        Assert.Equal("", geladen.SessionKey);

        data.Host = "anderer";
        data.Sprachindex = 3;
        // SaveAsync(false) is expected to write the language index but not the host: loading gives
        // ("server", 3), not "anderer".
        await data.SaveAsync(false);
        await geladen.LoadAsync();
        Assert.Equal(("server", 3), (geladen.Host, geladen.Sprachindex));
    }

    [AvaloniaFact]
    public async Task Einstellungsdialog_speichert_Sprache_beim_Verlassen()
    {
        await Zurücksetzen();
        Main.Data.Sprachindex = 3;
        await Main.Data.SaveAsync(false);

        var window = await MainViewZeigen();
        await Main.NavigateDialog(typeof(ConfigViewModel));
        // The ComboBox appearing shows the settings dialog's view has been built.
        await Warten(() => Finden<ComboBox>(window) != null);
        ((ConfigViewModel)Main.DialogViewModel).Sprachindex = 0;
        // The file still holds index 3 from the save above, so 0 can only reach it through leaving
        // the dialog.
        await Main.NavigateDialog(null);

        var geladen = new Data();
        // The poll reloads the file each round, because the save on leaving may complete later.
        await Warten(() => { geladen.LoadAsync().Wait(); return geladen.Sprachindex == 0; });
    }

    [AvaloniaFact]
    public void Jedes_ViewModel_hat_seine_View()
    {
        // Activator.CreateInstance needs a parameterless constructor on each of these models and
        // throws without one. The ViewLocator must then give a view whose DataContext is that very
        // model.
        var typen = typeof(ViewModelBase).Assembly.GetTypes()
            .Where(t => t.IsSubclassOf(typeof(ViewModelBase)) && t != typeof(MainViewModel));
        foreach (var typ in typen)
        {
            var viewModel = Activator.CreateInstance(typ);
            var view = new ViewLocator().Build(viewModel);
            // The type name in the message tells which model had no view.
            Assert.True(view != null, typ.Name);
            Assert.Same(viewModel, view.DataContext);
        }
        // Resets navigation with the first of the two calls Zurücksetzen makes, so the next test
        // doesn't start on what was navigated here.
        Main.Navigate(null, true);
    }

    [AvaloniaFact]
    public async Task Meldung_zeigt_Details_kopiert_und_schließt()
    {
        await Zurücksetzen();
        var window = await MainViewZeigen();
        Main.ShowMessage(new InvalidOperationException("außen", new Exception("innen")));

        var meldung = Assert.IsType<MessageViewModel>(Main.DialogViewModel);
        // The exception is first shown with a "Mehr" button; the first RightAction expands the
        // text to include the outer and inner messages and turns the button into "Kopieren".
        Assert.Equal("Mehr", meldung.RightText);
        meldung.RightAction();
        Assert.Contains("außen", meldung.Message);
        Assert.Contains("innen", meldung.Message);
        Assert.Equal("Kopieren", meldung.RightText);
        meldung.RightAction();
        // The clipboard is read asynchronously, so the poll blocks on each read. Trim allows
        // whitespace around the copied text.
        await Warten(() => window.Clipboard.TryGetTextAsync().Result?.Trim() == meldung.Message);

        meldung.LeftAction();
        Assert.Null(Main.DialogViewModel);
    }

    [AvaloniaFact]
    public async Task Passwort_zeigen_schaltet_Maskierung()
    {
        await Zurücksetzen();
        var login = new LoginViewModel();
        var view = new LoginView { DataContext = login };
        new Window { Content = view }.Show();
        var passwort = view.FindControl<TextBox>("tbPasswort");

        // '*' masks the password and '\0' turns masking off. The test expects the binding to
        // switch it at once, with no wait between setting and checking.
        Assert.Equal('*', passwort.PasswordChar);
        login.ShowPasswort = true;
        Assert.Equal('\0', passwort.PasswordChar);
        login.ShowPasswort = false;
        Assert.Equal('*', passwort.PasswordChar);
    }

    [AvaloniaFact]
    public async Task Menü_zeigt_Version_und_öffnet_Terminal_das_zurückführt()
    {
        await Zurücksetzen();
        var window = await MainViewZeigen();
        Main.Navigate(new MenuViewModel());
        // The menu's version button appearing shows the menu view is in the visual tree before it
        // is searched.
        await Warten(() => Finden<Button>(window, b => Equals(b.Content, Main.AppVersion)) != null);
        var menü = Finden<MenuView>(window);

        var terminal = Finden<Button>(menü, b => Equals(b.Content, "Zeta-Terminal"));
        // Executing the bound command with its parameter acts as a click would.
        terminal.Command.Execute(terminal.CommandParameter);
        var zeta = Assert.IsType<ZetaViewModel>(Main.PrimaryViewModel);
        var zeit = zeta.CurrentTime;
        // CurrentTime must change within ten seconds, so the terminal page's time is expected to
        // update on its own.
        await Warten(() => zeta.CurrentTime != zeit);

        await Warten(() => Finden<ZetaView>(window) != null);
        var zurück = Finden<Button>(Finden<ZetaView>(window), b => Equals(b.Content, "Zurück"));
        zurück.Command.Execute(zurück.CommandParameter);
        Assert.IsType<MenuViewModel>(Main.PrimaryViewModel);
    }
}
