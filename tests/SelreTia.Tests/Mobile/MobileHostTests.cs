/*
 * Starts the mobile site in a real web host configured the way a Blazor host would be, then
 * requests the login page over HTTP and checks that its text and each script and stylesheet it
 * references are served. The settings come from MobileSettings, and the factory of a SqliteData
 * instance is registered as the database.
 */
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using SelreTia.Mobile;
using SelreTia.Tests.Data;

namespace SelreTia.Tests.Mobile;

[Collection("KeyValueHelper")]
public class MobileHostTests
{
    [Fact]
    public async Task Host_BuiltLikeBlazorHost_ServesTheLoginPageAndWhatItLoads()
    {
        // Called before the host is built, so that any read through KeyValueHelper during startup
        // or a request gets the test secret and renewal window.
        MobileSettings.Use();
        using var db = new SqliteData();
        // Port 0 lets the operating system pick a free port. The address actually bound is read
        // back after start.
        using var host = Host.CreateDefaultBuilder()
            .ConfigureWebHostDefaults(webBuilder => webBuilder
                .UseUrls("http://127.0.0.1:0")
                .UseStartup<Startup>()
                .UseWebRoot(Path.Combine(AppContext.BaseDirectory, "wwwroot"))
                .UseContentRoot(AppContext.BaseDirectory)
                .UseEnvironment(Environments.Production)
                .ConfigureServices(services => services.AddSingleton(db.Factory)))
            .Build();
        await host.StartAsync();
        // Single() also checks that exactly one address was bound, matching the one URL configured
        // above.
        var address = host.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()!.Addresses.Single();
        using var client = new HttpClient { BaseAddress = new Uri(address) };

        // The q parameter carries an access token the way a login link would. The test only checks
        // that the page renders with its heading text.
        var page = await client.GetStringAsync("/?q=qr-token");
        Assert.Contains("Anmeldung", page);
        foreach (var asset in new[] { "_framework/blazor.web.js", "_content/MudBlazor/MudBlazor.min.js", "_content/MudBlazor/MudBlazor.min.css" })
        {
            Assert.Contains(asset, page);
            // The relative asset path resolves against BaseAddress, and the asset name doubles as
            // the assertion message on failure.
            Assert.True((await client.GetAsync(asset)).IsSuccessStatusCode, asset);
        }
        await host.StopAsync();
    }
}
