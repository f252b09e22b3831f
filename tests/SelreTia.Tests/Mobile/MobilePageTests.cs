/*
 * Renders the mobile Blazor pages with bUnit against a SQLite test database, with MudBlazor, the
 * contract service and one MobileAuthService registered as services. JS interop runs loose, so
 * localStorage calls that are not set up return defaults and no token is found. LoginAsync seeds a
 * user whose access token is "qr-token" and returns the JWT the auth service issues for it. Tests
 * that need a logged-in page feed that JWT to localStorage.getItem. Login tests inspect the
 * localStorage.setItem call and the resulting navigation.
 */
using System.Security.Cryptography;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor.Services;
using SelreTia.Common.Interfaces;
using SelreTia.Common.Models;
using SelreTia.Mobile.Pages;
using SelreTia.Mobile.Services;
using SelreTia.Tests.Data;

namespace SelreTia.Tests.Mobile;

// KeyValueHelper is static: classes that set it must not run in parallel.
[Collection("KeyValueHelper")]
public sealed class MobilePageTests : BunitContext, IAsyncLifetime
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test starts with its own database.
    /// </summary>
    private readonly SqliteData _db = new();
    private readonly MobileAuthService _auth;

    public MobilePageTests()
    {
        MobileSettings.Use();
        // The pages resolve this same instance from the services, so tokens it issues here are
        // checked by the pages with the same secret.
        _auth = new MobileAuthService(Users, MobileSettings.JwtSecret);
        Services.AddMudServices();
        Services.AddSingleton(_db.Get<IContractService>());
        Services.AddSingleton(_auth);
        // Loose mode returns default values for JS calls that were not set up instead of throwing,
        // which is how a page sees "no stored token".
        JSInterop.Mode = JSRuntimeMode.Loose;
    }

    private IUserService Users => _db.Get<IUserService>();
    private NavigationManager Navigation => Services.GetRequiredService<NavigationManager>();

    Task IAsyncLifetime.InitializeAsync() => Task.CompletedTask;

    // MudBlazor's services can only be disposed asynchronously.
    async Task IAsyncLifetime.DisposeAsync()
    {
        // The bUnit context, and with it the rendered components and registered services, is
        // disposed before the database they use.
        await DisposeAsync();
        _db.Dispose();
    }

    private async Task<string> LoginAsync()
    {
        await Users.UpsertAsync(new User { UserName = "mmuster", SalesNumber = "V1", AccessToken = "qr-token" });
        // The user was stored with this token just above, so the login is expected to return a JWT
        // and not null.
        return (await _auth.LoginAsync("qr-token"))!;
    }

    [Fact]
    public async Task Contracts_WithValidToken_ListsRenewalsEarliestFirstAndSearchesNameNumberAndTariff()
    {
        // The page reads its JWT from localStorage under the key "jwtToken"; this setup answers
        // that read with a freshly issued token.
        JSInterop.Setup<string>("localStorage.getItem", "jwtToken").SetResult(await LoginAsync());
        var customers = _db.Get<ICustomerService>();
        await customers.AddCustomerAsync(new Customer { Id = 1, FirstName = "Anna", LastName = "Berg" });
        await customers.AddCustomerAsync(new Customer { Id = 2, FirstName = "Ben", LastName = "Kurz" });
        var contracts = _db.Get<IContractService>();
        await contracts.AddContractAsync(new Contract { Id = 1, CustomerId = 1, ContractType = ContractType.Mobilfunk, EndDate = new(2026, 6, 30), Tariff = "Basic 10", MobilNumberOrImei = "0170111" });
        await contracts.AddContractAsync(new Contract { Id = 2, CustomerId = 2, ContractType = ContractType.VVL, EndDate = new(2025, 12, 31), Tariff = "Unlimited", MobilNumberOrImei = "0160222" });
        await contracts.AddContractAsync(new Contract { Id = 3, CustomerId = 1, ContractType = ContractType.DSL, EndDate = new(2025, 10, 1), Tariff = "DSL 100" });
        await contracts.AddContractAsync(new Contract { Id = 4, CustomerId = 2, ContractType = ContractType.Mobilfunk, Tariff = "Basic 5" });

        var page = Render<Contracts>();
        string[] Shown() => page.FindAll("td[data-label=VVL]").Select(td => td.TextContent).ToArray();
        // Expected dates are the end dates moved back by the three-month window: 31.12.2025
        // becomes 30.09.2025 and 30.06.2026 becomes 30.03.2026, earliest first. The DSL contract
        // and the contract without an end date are expected not to appear.
        page.WaitForAssertion(() => Assert.Equal(["30.09.2025", "30.03.2026"], Shown()));

        // "kurz" matches customer Kurz (contract 2) despite its case, "0170" matches the number of
        // contract 1, and "basic" matches "Basic 10" of contract 1. "Basic 5" has no end date, so
        // it is not listed.
        foreach (var (search, shown) in new[] { ("kurz", "30.09.2025"), ("0170", "30.03.2026"), ("basic", "30.03.2026") })
        {
            // The assertion runs right after Change without waiting, so the filter is expected to
            // apply within that event.
            page.Find("input").Change(search);
            Assert.Equal([shown], Shown());
        }
    }

    [Fact]
    public void Contracts_WithoutValidToken_GoesToUnauthorized()
    {
        // No getItem result is set up, so the page finds no token.
        Render<Contracts>();
        Assert.EndsWith("/unauthorized", Navigation.Uri);
        // Navigation does not render the target page here, so Unauthorized is rendered on its own
        // to check its text.
        Assert.Contains("Keine Berechtigung", Render<Unauthorized>().Markup);
    }

    [Fact]
    public async Task Login_WithUsersAccessToken_StoresAValidJwtAndGoesToContracts()
    {
        await LoginAsync();
        // Login takes the access token from the q query parameter of the current URI when it
        // renders.
        Navigation.NavigateTo("/?q=qr-token");
        Render<Login>();

        var stored = JSInterop.VerifyInvoke("localStorage.setItem").Arguments;
        Assert.Equal("jwtToken", stored[0]);
        Assert.True(_auth.ValidateJwtToken((string)stored[1]!));
        // The token is rejected by a service with a different random secret, showing it is signed
        // with the configured secret and not merely well formed.
        Assert.False(new MobileAuthService(Users, Convert.ToBase64String(RandomNumberGenerator.GetBytes(32))).ValidateJwtToken((string)stored[1]!));
        Assert.False(_auth.ValidateJwtToken("kein.gueltiges.token"));
        Assert.EndsWith("/contracts", Navigation.Uri);
        // A successful login is expected to record the access date on the user.
        Assert.NotNull((await Users.GetByAccessTokenAsync("qr-token"))!.LastMobileAccessDate);
    }

    [Fact]
    public void Login_WithUnknownAccessToken_StoresNothingAndGoesToUnauthorized()
    {
        // No user has this access token.
        Navigation.NavigateTo("/?q=unbekannt");
        Render<Login>();

        JSInterop.VerifyNotInvoke("localStorage.setItem");
        Assert.EndsWith("/unauthorized", Navigation.Uri);
    }
}
