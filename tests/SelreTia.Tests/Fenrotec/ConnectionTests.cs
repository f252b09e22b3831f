/*
 * Runs the SMS connection against a local hub process started for each test. It logs in with the
 * credentials that process was started with. The tests cover the connection check, sending a
 * message and its part count, how a failed login reaches the caller, and the package overview
 * after a send. They also cover ordering a manual package and activating it with the code the hub
 * prints to its output.
 */
using Fenrotec.Hub.Blazor.Infrastructure.Api;

namespace SelreTia.Tests.Fenrotec;

public class ConnectionTests
{
    /// <summary>
    /// 161 characters, which the hub is expected to report as two parts; the package test below
    /// subtracts that same count.
    /// </summary>
    private static readonly string TwoParts = new('x', 161);

    [Fact]
    public async Task CheckConnection_LogsInAndFindsTheOneUser()
    {
        using var hub = new FenrotecHubProcess();

        Assert.True(await hub.Connect().CheckConnectionAsync());
    }

    [Fact]
    public async Task SendShortMessage_ReportsTheParts()
    {
        using var hub = new FenrotecHubProcess();

        var response = await hub.Connect().SendShortMessageAsync("+4915112345678", TwoParts, "SelreTia");

        Assert.Equal(2, response.Parts_count);
        Assert.False(response.Is_error);
        Assert.NotEmpty(response.Uuid);
    }

    [Fact]
    public async Task SendShortMessage_FailedLoginReachesTheCallerWithStatusAndDetail()
    {
        using var hub = new FenrotecHubProcess();

        // A wrong password makes the hub refuse the login.
        var error = await Assert.ThrowsAsync<Exception>(() => hub.Connect("falsch").SendShortMessageAsync("+4915112345678", "Hallo"));

        Assert.StartsWith("Fehler beim Senden der SMS: Authentifizierung fehlgeschlagen", error.Message);
        Assert.Contains("Status: 401", error.Message);
        // The ApiException carrying the hub's response sits two levels down: the thrown exception
        // wraps another one that wraps it.
        var apiException = Assert.IsType<ApiException>(error.InnerException!.InnerException);
        Assert.Contains("Passwort ist falsch", apiException.Response);
        // The user id is never made up when the login fails.
        await Assert.ThrowsAnyAsync<Exception>(() => hub.Connect("falsch").GetCurrentUserId());
    }

    [Fact]
    public async Task PackageOverview_CountsSentPartsAgainstTheMonthlyPackage()
    {
        using var hub = new FenrotecHubProcess();
        var connection = hub.Connect();
        await connection.SendShortMessageAsync("+4915112345678", TwoParts);

        var overview = await connection.GetPackageOverview((await connection.GetCurrentUserId()).ToString());

        // The message above used two parts, so the monthly remainder is the total minus two, and
        // with no manual package the overall remainder equals the monthly one.
        Assert.Equal(overview.MonthlyTotalShortMessages - 2, overview.MonthlyRemainingShortMessages);
        Assert.Equal(overview.MonthlyRemainingShortMessages, overview.TotalRemainingShortMessages);
        Assert.False(overview.HasManualPackage);
        Assert.NotNull(overview.LastUsedDate);
        Assert.Equal(overview.NextMonthlyRenewalDate, overview.MonthlyPackage.Expiration);
    }

    [Fact]
    public async Task OrderThenActivate_NeedsThePrintedCode()
    {
        using var hub = new FenrotecHubProcess();
        var connection = hub.Connect();

        var order = await connection.OrderManualPackage(500);
        Assert.False(order.IsError);
        // The hub prints the activation code on a line naming the order id; the code is the text
        // after the last ": ".
        var code = hub.WaitForLine(order.Id.ToString()).Split(": ")[^1];
        // Chosen so it never equals the printed code.
        var wrongCode = code == "000000" ? "111111" : "000000";

        var wrong = await connection.ActivateManualPackage(order.Id, wrongCode);
        Assert.True(wrong.IsError);
        var right = await connection.ActivateManualPackage(order.Id, code);
        Assert.False(right.IsError);
        Assert.Equal(order.Id, right.Id);
        var overview = await connection.GetPackageOverview((await connection.GetCurrentUserId()).ToString());
        Assert.True(overview.HasManualPackage);
        // All 500 ordered messages are still available, since none has been sent since activation.
        Assert.Equal(500, overview.ManualRemainingShortMessages);
    }
}
