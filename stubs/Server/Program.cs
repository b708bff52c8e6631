// Stand-in for the time-recording server: a small minimal API that answers the app's POST
// requests login, info, zef and zef_unterbrechungen with JSON objects of strings. Users and
// interruptions come from appsettings.json; session keys and recorded events live in memory.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();

var konten = app.Configuration.GetSection("Benutzer").Get<List<Konto>>() ?? new();
var unterbrechungen = app.Configuration.GetSection("Unterbrechungen").Get<List<Unterbrechung>>() ?? new();
var ereignisse = new Dictionary<Guid, string>
{
    [Guid.Parse("DA562F89-FE0B-4386-9115-9F4210BB9DBD")] = "Kommen",
    [Guid.Parse("12D2706B-C9E9-4237-B35F-D548B657B15B")] = "Gehen",
};
foreach (var u in unterbrechungen)
    ereignisse[u.Guid] = u.Name;
var sessionKeys = new ConcurrentDictionary<string, string>();
var erfasst = new ConcurrentQueue<(string Benutzer, string Ereignis, DateTime Zeit)>();

// Basic credentials: user name and either the password or a session key issued to that user.
// Gives the account and, for a key sign-in, the key; a password sign-in gets a new key.
(Konto? Konto, string? SessionKey) Anmelden(HttpRequest request)
{
    var header = request.Headers.Authorization.ToString();
    string[] teile;
    try { teile = Encoding.UTF8.GetString(Convert.FromBase64String(header.StartsWith("Basic ") ? header[6..] : "")).Split(':', 2); }
    catch (FormatException) { return (null, null); }
    var konto = konten.FirstOrDefault(k => teile.Length == 2 && k.Benutzer == teile[0]);
    if (konto != null && teile[1] == konto.Passwort)
        return (konto, null);
    if (konto != null && sessionKeys.TryGetValue(teile[1], out var benutzer) && benutzer == konto.Benutzer)
        return (konto, teile[1]);
    return (null, null);
}

IResult Antwort(Dictionary<string, string> werte, int status = 200) => Results.Json(werte, statusCode: status);
IResult Fehler(string text, int status) => Antwort(new() { ["error"] = text }, status);
IResult NichtAngemeldet() => Fehler("Benutzer oder Passwort falsch", 401);

app.MapPost("/login", (HttpRequest request) =>
{
    var (konto, sessionKey) = Anmelden(request);
    if (konto == null)
        return NichtAngemeldet();
    if (sessionKey == null)
    {
        sessionKey = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
        sessionKeys[sessionKey] = konto.Benutzer;
    }
    return Antwort(new() { ["Anzeigename"] = konto.Anzeigename, ["Anzeigekürzel"] = konto.Anzeigekürzel, ["SessionKey"] = sessionKey });
});

app.MapPost("/info", (HttpRequest request) =>
{
    var (konto, _) = Anmelden(request);
    if (konto == null)
        return NichtAngemeldet();
    var eigene = erfasst.Where(e => e.Benutzer == konto.Benutzer).ToList();
    return Antwort(new()
    {
        ["Benutzer"] = konto.Benutzer,
        ["Ereignisse"] = eigene.Count.ToString(),
        ["Zuletzt"] = eigene.Count == 0 ? "-" : $"{eigene[^1].Ereignis} ({eigene[^1].Zeit:HH:mm:ss})",
        ["Serverzeit"] = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss"),
    });
});

app.MapPost("/zef", async (HttpRequest request) =>
{
    var (konto, _) = Anmelden(request);
    if (konto == null)
        return NichtAngemeldet();
    var daten = await JsonSerializer.DeserializeAsync<Dictionary<string, string>>(request.Body);
    if (daten == null || !daten.TryGetValue("EventGuid", out var text) || !Guid.TryParse(text, out var guid) || !ereignisse.TryGetValue(guid, out var ereignis))
        return Fehler("Unbekanntes Ereignis", 400);
    var zeit = DateTime.Now;
    erfasst.Enqueue((konto.Benutzer, ereignis, zeit));
    Console.WriteLine($"{zeit:yyyy-MM-dd HH:mm:ss} {konto.Benutzer}: {ereignis}");
    return Antwort(new());
});

app.MapPost("/zef_unterbrechungen", (HttpRequest request) =>
{
    var (konto, _) = Anmelden(request);
    if (konto == null)
        return NichtAngemeldet();
    var liste = unterbrechungen.Select(u => new[] { u.Guid.ToString(), u.Name, u.Sortiernummer.ToString() });
    return Antwort(new() { ["events"] = JsonSerializer.Serialize(liste) });
});

app.Run();

record Konto(string Benutzer, string Passwort, string Anzeigename, string Anzeigekürzel);

record Unterbrechung(Guid Guid, string Name, short Sortiernummer);
