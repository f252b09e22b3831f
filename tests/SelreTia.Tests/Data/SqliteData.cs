/*
 * Builds a throwaway data layer for tests on a single in-memory SQLite connection. Every context
 * that the singleton factory creates shares that one connection. The schema is created once from
 * the model, and repositories and services are resolved from a private service provider. Each test
 * class owns its own instance, so data never passes between instances. Disposing it drops the
 * provider and then the connection, which ends the database.
 */
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using SelreTia.Common.Interfaces;
using SelreTia.Data;
using SelreTia.Data.Interfaces;
using SelreTia.Data.Repositories;
using SelreTia.Data.Services;

namespace SelreTia.Tests.Data;

/// <summary>
/// AppDbContext on an open in-memory SQLite database (schema from EnsureCreated), with the
/// repositories and services registered as App.ConfigureServices registers them.
/// </summary>
public sealed class SqliteData : IDisposable
{
    /// <summary>
    /// An in-memory SQLite database lives only as long as its connection stays open, so one
    /// connection is kept for the instance's whole life and handed to every context.
    /// </summary>
    private readonly SqliteConnection _connection = new("DataSource=:memory:");
    private readonly ServiceProvider _provider;

    public SqliteData()
    {
        // Opened before any context uses it: EF Core would otherwise open and close a closed
        // connection around each operation, and each close would discard the in-memory database.
        _connection.Open();
        var services = new ServiceCollection();
        services.AddDbContextFactory<AppDbContext>(options => options.UseSqlite(_connection), ServiceLifetime.Singleton);

        services.AddScoped<ICustomerRepository, CustomerRepository>();
        services.AddScoped<IContractRepository, ContractRepository>();
        services.AddScoped<IPdfImportRepository, PdfImportRepository>();
        services.AddScoped<IConversationHistoryRepository, ConversationHistoryRepository>();
        services.AddScoped<IUserRepository, UserRepository>();
        services.AddScoped<IBonusTargetRepository, BonusTargetRepository>();
        services.AddScoped<IProvisionRepository, ProvisionRepository>();

        services.AddScoped<ICustomerService, CustomerService>();
        services.AddScoped<IContractService, ContractService>();
        services.AddScoped<IPdfImportService, PdfImportService>();
        services.AddScoped<IConversationHistoryService, ConversationHistoryService>();
        services.AddScoped<IUserService, UserService>();
        services.AddScoped<IBonusTargetService, BonusTargetService>();
        services.AddScoped<IProvisionService, ProvisionService>();

        _provider = services.BuildServiceProvider();
        Factory = _provider.GetRequiredService<IDbContextFactory<AppDbContext>>();
        // Schema creation runs once here, through a short-lived context; later contexts from the
        // factory see the same tables because they share the connection.
        using var context = Factory.CreateDbContext();
        context.Database.EnsureCreated();
    }

    public IDbContextFactory<AppDbContext> Factory { get; }

    public T Get<T>() where T : notnull => _provider.GetRequiredService<T>();

    public void Dispose()
    {
        _provider.Dispose();
        _connection.Dispose();
    }
}
