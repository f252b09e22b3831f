// Stand-in for the Fenrotec hub server: the REST endpoints SelreTia's Connection calls, for one tenant and one user.
using System.Collections.Concurrent;
using System.Security.Cryptography;

if (args.Length != 4 || !int.TryParse(args[0], out var port))
{
    Console.Error.WriteLine("Aufruf: FenrotecHub <port> <mandant> <e-mail> <passwort>");
    return 2;
}
var (tenant, email, password) = (args[1], args[2], args[3]);
var user = new { id = Guid.NewGuid(), email };
var tokens = new ConcurrentDictionary<string, bool>();
var account = new SmsAccount();

var builder = WebApplication.CreateBuilder();
builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
builder.Logging.SetMinimumLevel(LogLevel.Warning);
var app = builder.Build();

// Alles außer der Anmeldung verlangt ein Token, das dieser Server ausgegeben hat.
app.Use(async (context, next) =>
{
    var header = context.Request.Headers.Authorization.ToString();
    if (context.Request.Path != "/api/token" && !(header.StartsWith("Bearer ") && tokens.ContainsKey(header[7..])))
    {
        await Results.Problem("Kein gültiges Token.", statusCode: 401).ExecuteAsync(context);
        return;
    }
    await next(context);
});

app.MapPost("/api/token", (HttpRequest request, LoginRequest body) =>
{
    if (request.Headers["tenant"] != tenant || body.Email != email || body.Password != password)
        return Results.Problem("Mandant, E-Mail oder Passwort ist falsch.", statusCode: 401);
    var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
    tokens[token] = true;
    return Results.Ok(new { token, refreshToken = Convert.ToHexString(RandomNumberGenerator.GetBytes(32)), refreshTokenExpiryTime = DateTime.UtcNow.AddDays(7) });
});

app.MapGet("/api/users", () => new[] { user });
app.MapGet("/api/users/profile", () => user);

app.MapPost("/api/v{version}/messages", (MessageRequest body) =>
{
    if (string.IsNullOrWhiteSpace(body.Receiver) || string.IsNullOrEmpty(body.Message))
        return new MessageResult(0, null, null, true, "Empfänger und Text werden benötigt.", 400);
    int? parts;
    lock (account) parts = account.Take(body.Message);
    if (parts == null)
        return new MessageResult(0, null, null, true, "Das SMS-Guthaben reicht nicht.", 402);
    Console.WriteLine($"SMS an {body.Receiver} von '{body.SenderId}' ({parts} Teile): {body.Message}");
    return new MessageResult(parts.Value, Guid.NewGuid().ToString(), Guid.NewGuid().ToString(), false, null, 201);
});

app.MapGet("/api/v{version}/packages/overview/{userId}", (string userId) =>
{
    if (!Guid.TryParse(userId, out var id) || id != user.id)
        return Results.Problem("Benutzer nicht gefunden.", statusCode: 404);
    lock (account) return Results.Ok(account.Overview());
});

app.MapPost("/api/v{version}/packages/order", (OrderRequest body) =>
{
    (Guid Id, string Code)? order;
    lock (account) order = account.Order(body.PackageSize);
    if (order == null)
        return new { id = Guid.Empty, isError = true, error = (string?)$"Kein Paket mit {body.PackageSize} SMS im Angebot." };
    // Der Hub schickt den Code per E-Mail; hier steht er auf der Konsole.
    Console.WriteLine($"Bestätigungscode für Paket {order.Value.Id}: {order.Value.Code}");
    return new { id = order.Value.Id, isError = false, error = (string?)null };
});

app.MapPost("/api/v{version}/packages/activate", (ActivateRequest body) =>
{
    (string? Error, bool MaxAttemptsReached) result;
    lock (account) result = account.Activate(body.PackageId, body.ConfirmationCode ?? "");
    return new { id = result.Error == null ? body.PackageId : Guid.Empty, isError = result.Error != null, error = result.Error, maxAttemptsReached = result.MaxAttemptsReached };
});

app.MapGet("/api/v{version}/package-options", (bool? isActive, bool? isPopular) => new
{
    items = SmsAccount.Options.Where(o => (isActive == null || o.IsActive == isActive) && (isPopular == null || o.IsPopular == isPopular)),
});

await app.StartAsync();
Console.WriteLine($"Fenrotec-Hub-Platzhalter läuft auf http://127.0.0.1:{port} (Mandant '{tenant}', Benutzer '{email}').");
await app.WaitForShutdownAsync();
return 0;

record LoginRequest(string? Email, string? Password);
record MessageRequest(string? Receiver, string? Message, string? SenderId);
record MessageResult(int parts_count, string? uuid, string? bulk_id, bool is_error, string? error_message, int status_code);
record OrderRequest(int PackageSize);
record ActivateRequest(Guid PackageId, string? ConfirmationCode);
