/*
 * Runs sign-in, info, events, interruptions and sign-out against the server in stubs/Server, which
 * Umgebung.ServerPort starts once per run in this process. AnmeldungVorbereiten sets the port
 * through a ConfigViewModel and puts a login page on screen; Anmelden does that for mmuster and
 * checks the menu appears. Names such as Max Muster or Pause come from the server's configuration.
 * Results are read back through InfoViewModel, whose entries include the server's info reply, with
 * its last recorded event under Zuletzt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using App.Models;
using App.ViewModels;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Xunit;
using static Tests.Umgebung;

namespace Tests;

/// <summary>The jobs that talk to the server, against the stand-in from stubs/Server.</summary>
public class ServerTests
{
    /// <summary>
    /// A fresh Data loaded from the file, so assertions see what was saved rather than what
    /// Main.Data holds in memory.
    /// </summary>
    private static async Task<Data> Gespeichert()
    {
        var data = new Data();
        await data.LoadAsync();
        return data;
    }

    /// <summary>
    /// The view model fills Items on its own after construction; the poll waits until it has
    /// entries.
    /// </summary>
    private static async Task<List<Tuple<string, string>>> InfoEinträge()
    {
        var info = new InfoViewModel();
        await Warten(() => info.Items.Count > 0);
        return info.Items;
    }

    /// <summary>
    /// Single fails the test if the name is missing or appears twice.
    /// </summary>
    private static async Task<string> Info(string name) => (await InfoEinträge()).Single(i => i.Item1 == name).Item2;

    [AvaloniaFact]
    public async Task Anmeldung_mit_Passwort_speichert_Sitzungsschlüssel()
    {
        await Anmelden();

        Assert.Equal(("Max Muster", "MM"), (Main.Anzeigename, Main.Anzeigekürzel));
        // A password sign-in gets a new key from the server, 48 hex characters from 24 random
        // bytes. It is stored because AnmeldungVorbereiten sets AngemeldetBleiben.
        Assert.NotEmpty(Main.Data.SessionKey);
        Assert.Equal(Main.Data.SessionKey, (await Gespeichert()).SessionKey);

        // Umlauts in user name and password reach the server as typed, and the key header after them too.
        await Zurücksetzen();
        // The server decodes the Basic header as UTF-8 and compares exactly, so any other encoding
        // would fail the password check with 401.
        await AnmeldungVorbereiten("jmüller", "schlüssel").OkAction();
        Assert.Equal("Jana Müller", Main.Anzeigename);
        Assert.Equal("jmüller", await Info("Benutzer"));
    }

    [AvaloniaFact]
    public async Task Anmeldefehler_inline_oder_im_Dialog()
    {
        await Zurücksetzen();
        var login = AnmeldungVorbereiten("mmuster", "falsch");
        await login.OkAction();
        Assert.Same(login, Main.PrimaryViewModel);
        // The server answers a wrong password with 401 and this text; the test expects it inline
        // while the login page stays.
        Assert.Equal("Benutzer oder Passwort falsch", login.ErrorMessage);
        Assert.False(Main.Connection.IsConnected);

        login = AnmeldungVorbereiten("mmuster", "geheim", host: "");
        await login.OkAction();
        // No server sends this text, so the empty host is expected to be caught before any
        // request.
        Assert.Equal("Host nicht angegeben", login.ErrorMessage);

        // The port was free a moment ago and nothing listens there. The test expects a failed
        // connection to show in a dialog, not inline.
        login = AnmeldungVorbereiten("mmuster", "geheim", port: FreierPort());
        await login.OkAction();
        Assert.Null(login.ErrorMessage);
        Assert.IsType<MessageViewModel>(Main.DialogViewModel);
        Assert.Same(login, Main.PrimaryViewModel);
    }

    [AvaloniaFact]
    public async Task Automatische_Anmeldung_mit_gespeichertem_Schlüssel()
    {
        await Anmelden();
        // As after a restart: signed out in memory only, then the stored data loaded again.
        await Main.Connection.DisconnectAsync(false);
        await Main.Data.LoadAsync();

        var login = new LoginViewModel();
        Main.Navigate(login);
        // The server accepts a key issued to the same user and echoes it back instead of issuing a
        // new one, so sign-in with the stored key reaches the menu.
        await login.InitFirstTimeAsync();
        Assert.IsType<MenuViewModel>(Main.PrimaryViewModel);
        Assert.Equal("Max Muster", Main.Anzeigename);
    }

    [AvaloniaFact]
    public async Task Kommen_und_Gehen_erreichen_den_Server()
    {
        await Anmelden();
        var zeta = new ZetaViewModel();

        await zeta.KommenAction();
        Assert.Equal("Kommen-Event erfolgreich registriert", ((MessageViewModel)Main.DialogViewModel).Message);
        // Zuletzt reads as the event name, a space, then the time in parentheses, so the space
        // after "Kommen" rules out other names that start with it.
        Assert.StartsWith("Kommen ", await Info("Zuletzt"));

        await zeta.GehenAction();
        Assert.Equal("Schichtende erfolgreich registriert", ((MessageViewModel)Main.DialogViewModel).Message);
        Assert.StartsWith("Gehen ", await Info("Zuletzt"));
    }

    [AvaloniaFact]
    public async Task Unterbrechung_sortiert_gesendet_und_zurück_zum_Terminal()
    {
        await Anmelden();
        var unterbrechung = new ZetaUnterbrechungViewModel();
        await Warten(() => unterbrechung.Items != null);
        // The server sends each interruption as a string array of GUID, name and sort number, in
        // its configured order. The test expects this order in the app's tuples.
        var liste = unterbrechung.Items.Cast<Tuple<Guid, string, short>>().ToList();
        Assert.Equal(new[] { "Pause", "Dienstgang", "Arztbesuch" }, liste.Select(i => i.Item2));

        // Selecting an item is expected to send the event and return to the terminal page by
        // itself, hence the poll.
        unterbrechung.SelectedItem = liste[1];
        await Warten(() => Main.PrimaryViewModel is ZetaViewModel);
        Assert.Equal("Dienstgang erfolgreich registriert", ((MessageViewModel)Main.DialogViewModel).Message);
        Assert.StartsWith("Dienstgang ", await Info("Zuletzt"));
    }

    [AvaloniaFact]
    public async Task Info_zeigt_Servereinträge_und_Diensthost_sortiert()
    {
        await Anmelden();
        var info = await InfoEinträge();
        // The server sends Benutzer, Ereignisse, Serverzeit and Zuletzt. Diensthost is expected to
        // be added by the app and the list sorted by name, so it sits second.
        Assert.Equal(new[] { "Benutzer", "Diensthost", "Ereignisse", "Serverzeit", "Zuletzt" }, info.Select(i => i.Item1));
        Assert.Equal($"http://127.0.0.1:{ServerPort}/", info[1].Item2);

        await Zurücksetzen();
        info = await InfoEinträge();
        // Without a connection the list is expected to hold only a status entry.
        Assert.Equal(("Status", "Nicht verbunden"), (info.Single().Item1, info.Single().Item2));
    }

    [AvaloniaFact]
    public async Task Abmelden_leert_Schlüssel_und_Seitenmenü_zeigt_neuen_Host()
    {
        await Zurücksetzen();
        var window = await MainViewZeigen();
        await new LoginViewModel { Host = "localhost", Benutzer = "TestUser", Passwort = "TestUser!" }.OkAction();
        await Main.SidebarAction(true);
        // The sidebar shows "Test-URI" for the test account.
        await Warten(() => Finden<Label>(window, l => Equals(l.Content, "Test-URI")) != null);

        await Main.LogoutAction();
        Assert.IsType<LoginViewModel>(Main.PrimaryViewModel);
        Assert.Equal("", (await Gespeichert()).SessionKey);

        await AnmeldungVorbereiten("mmuster", "geheim").OkAction();
        await Main.SidebarAction(true);
        // After signing in to the server, the sidebar is expected to show that server's address
        // instead, with a trailing slash.
        await Warten(() => Finden<Label>(window, l => Equals(l.Content, $"http://127.0.0.1:{ServerPort}/")) != null);
        await Main.LogoutAction();
        Assert.Equal("", (await Gespeichert()).SessionKey);
        // Sign-out is expected to clear the stored key and the display name.
        Assert.Null(Main.Anzeigename);
    }
}
