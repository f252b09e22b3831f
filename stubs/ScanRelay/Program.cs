// Platzhalter für den Scan-Relay-Server unter ScanRelayBaseUrl: SignalR-Hub /hubs/scan für den ScanQrDialog und die Scan-Seite /scan/{sessionId} für das Handy.
using System.Net;
using Microsoft.AspNetCore.SignalR;

// Aufruf: ScanRelay [Port]; ohne Port 5080. Nur 127.0.0.1.
var port = args.Length > 0 ? int.Parse(args[0]) : 5080;

var builder = WebApplication.CreateBuilder();
builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
builder.Services.AddSignalR();

var app = builder.Build();
app.MapHub<ScanHub>("/hubs/scan");
app.MapGet("/scan/{sessionId}", () => ScanPage(null));
app.MapPost("/scan/{sessionId}", async (string sessionId, HttpRequest request, IHubContext<ScanHub> hub) =>
{
    var form = await request.ReadFormAsync();
    var text = form["text"].ToString();
    if (text.Length == 0)
        return ScanPage("Kein Text eingegeben.");

    // Der Text geht an alle Desktops, die dieser Session mit JoinSession beigetreten sind.
    await hub.Clients.Group(sessionId).SendAsync("ScanReceived", text);
    return ScanPage("Gesendet.");
});
app.Run();

// Einfache Seite: der gescannte Text wird eingegeben und an die eigene Adresse gesendet.
static IResult ScanPage(string? message) => Results.Content($$"""
    <!DOCTYPE html>
    <html lang="de">
    <head><meta charset="utf-8"><meta name="viewport" content="width=device-width, initial-scale=1"><title>Scannen</title></head>
    <body>
    <h1>Code scannen</h1>
    <p>{{WebUtility.HtmlEncode(message)}}</p>
    <form method="post">
      <input id="text" name="text" autocomplete="off" style="width:100%">
      <button type="submit">Senden</button>
    </form>
    </body>
    </html>
    """, "text/html; charset=utf-8");

// Die Session-ID des Dialogs ist der Gruppenname.
public class ScanHub : Hub
{
    public Task JoinSession(string sessionId) => Groups.AddToGroupAsync(Context.ConnectionId, sessionId);
}
