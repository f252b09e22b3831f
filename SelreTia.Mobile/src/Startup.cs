/*
 * Registers what the mobile Blazor Server pages need and then builds the request pipeline;
 * ConfigureServices runs before Configure. Pages reach data through scoped services that wrap the
 * repositories, with one instance per circuit.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor.Services;
using SelreTia.Common.Helper;
using SelreTia.Common.Interfaces;
using SelreTia.Data;
using SelreTia.Data.Interfaces;
using SelreTia.Data.Repositories;
using SelreTia.Data.Services;
using SelreTia.Mobile.Services;

namespace SelreTia.Mobile;

/// <summary>
/// Startklasse des mobilen Webservers (BlazorHost: UseStartup, Web-Root "wwwroot" neben der Exe).
/// </summary>
public class Startup
{
    public void ConfigureServices(IServiceCollection services)
    {
        services.AddRazorComponents().AddInteractiveServerComponents();
        services.AddMudServices();

        // Datenbank wie in der Desktop-Anwendung
        services.AddDbContextFactory<AppDbContext>(options => options.UseSqlServer(AppDbContext.DefaultConnectionString));
        services.AddScoped<IContractRepository, ContractRepository>();
        services.AddScoped<IUserRepository, UserRepository>();
        services.AddScoped<IContractService, ContractService>();
        services.AddScoped<IUserService, UserService>();

        // Registered through a factory because the string secret in the constructor cannot be
        // resolved from the container; the secret is read when a scope first asks for the service.
        services.AddScoped(provider => new MobileAuthService(provider.GetRequiredService<IUserService>(), KeyValueHelper.Instance.MobileJwtSecret));
    }

    public void Configure(IApplicationBuilder app)
    {
        app.UseStaticFiles();
        app.UseRouting();
        // Antiforgery must sit between UseRouting and the endpoints, because Razor component
        // endpoints require its validation.
        app.UseAntiforgery();
        app.UseEndpoints(endpoints => endpoints.MapRazorComponents<App>().AddInteractiveServerRenderMode());
    }
}
