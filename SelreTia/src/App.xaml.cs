using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using SelreTia.Common.Helper;
using SelreTia.Common.Interfaces;
using SelreTia.Common.Models;
using SelreTia.Common.ViewModels;
using SelreTia.Common.ViewModels.ShortMessage;
using SelreTia.Data;
using SelreTia.Data.Helper;
using SelreTia.Data.Interfaces;
using SelreTia.Data.Repositories;
using SelreTia.Data.Services;
using SelreTia.Helper;
using SelreTia.Mobile;
using SelreTia.Models;
using SelreTia.UI.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace SelreTia
{
    /// <summary>
    /// Provides application-level logic for the SelreTia desktop application, including service configuration and
    /// access to core view models and services.
    /// </summary>
    /// <remarks>The App class is responsible for initializing the application, configuring dependency
    /// injection, and exposing singleton instances of key services and view models for use throughout the
    /// application's lifetime. It also manages the lifecycle of the embedded mobile web server and ensures that the
    /// database is up to date on startup. This class is part of the application's composition root and is not intended
    /// to be instantiated or modified outside of the framework.</remarks>
    public partial class App : Application
    {

        #region Properties for viewmodels
        private static ContractViewModel? _contractViewModel;
        private static CustomerViewModel? _customerViewModel;
        private static ConversationHistoryViewModel? _conversationHistoryViewModel;
        private static ChartAnalyzeViewModel? _chartAnalyzeViewModel;
        private static ChartTargetsViewModel? _chartTargetsViewModel;

        private static List<PostalCode> PostalCodeList { get; set; } = [];

        private static readonly BlazorHost _blazorHost = new();

        #endregion

        public static ServiceProvider ServiceProvider { get; private set; } = null!;

        public App()
        {
            // 1. サービスコンテナを作成
            ServiceCollection services = [];

            // 2. DI 登録を実行
            ConfigureServices(services);

            // 3. ServiceProvider を確定させる
            ServiceProvider = services.BuildServiceProvider();

            // 4. Database Update on Startup
            try
            {
                // The scope disposes the scoped AppDbContext right after the upgrade, so the
                // singleton view models never hold this startup context.
                using var scope = ServiceProvider.CreateScope();
                scope.ServiceProvider.GetRequiredService<AppDbContext>().EnsureDatabaseUpdated();
            }
            catch (Exception ex)
            {
                // A failed upgrade is only reported; startup continues, so later database access
                // may fail against the old schema.
                MessageBox.Show("Fehler beim Datenbank-Upgrade: " + ex.Message);
            }

            // 4b. Registry → Datenbank-Migration
            var factory = ServiceProvider.GetRequiredService<IDbContextFactory<AppDbContext>>();
            RegistryMigrationHelper.SetFactory(factory);
            // Runs synchronously on the UI thread before KeyValueHelper switches to the database,
            // so migrated registry values are already present when settings are first read.
            RegistryMigrationHelper.MigrateRegistryToDatabase().GetAwaiter().GetResult();

            // DB-KeyValueHelper und KeyValueHelper.Instance mit der Factory initialisieren
            DbKeyValueHelperBase.SetDbContextFactory(factory);
            // From here on KeyValueHelper.Instance reads the database; the MobileWebServerIsActive
            // check below depends on this happening first.
            KeyValueHelper.SetImplementation(Data.Helper.DbKeyValueHelper.Instance);


            // 5. Postal
            try
            {
                // Resolved against the executable's directory, not the working directory, so the
                // file must be copied next to the binaries.
                string csvPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZipCodes/zipcodes.de.csv");
                // Each line must have at least four comma-separated fields; a shorter line throws,
                // the catch below leaves the list empty, and no postal codes load.
                PostalCodeList = [.. File.ReadAllLines(csvPath)
                    .Select(line => line.Split(','))
                    .Select(parts => new PostalCode(parts[0], parts[1], parts[2], parts[3]))];
            }
            catch (Exception ex)
            {
                // Missing or malformed postal data is not fatal; the list stays empty.
                Console.WriteLine(ex);
            }

            // 6. Start mobile web server if configured
            if (KeyValueHelper.Instance.MobileWebServerIsActive)
                _ = StartMobileWebServerAtStartupAsync();
        }

        /// <summary>
        /// Startet den mobilen Webserver beim App-Start (Konfiguration: MobileWebServerIsActive).
        /// Bei Fehler wird der persistierte Status zurückgesetzt.
        /// </summary>
        private static async System.Threading.Tasks.Task StartMobileWebServerAtStartupAsync()
        {
            // Resetting the persisted flag stops a port conflict from producing an error dialog at
            // every launch.
            if (!await _blazorHost.StartServerAsync())
                KeyValueHelper.Instance.MobileWebServerIsActive = false;
        }

        /// <summary>
        /// Stoppt den mobilen Webserver beim Herunterfahren der App.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            // Blocks until the host has stopped (at most five seconds inside StopServerAsync) so
            // Kestrel releases the port before the process exits.
            _blazorHost?.StopServerAsync().GetAwaiter().GetResult();
            base.OnExit(e);
        }

        /// <summary>
        /// Startet oder stoppt den mobilen Webserver im laufenden Betrieb.
        /// </summary>
        /// <param name="active">True = Server starten, False = Server stoppen.</param>
        /// <returns>True bei Erfolg, False bei Startfehler.</returns>
        public static async System.Threading.Tasks.Task<bool> SetMobileWebServerActiveAsync(bool active)
        {
            // Starting when already running returns true without a restart, because BlazorHost
            // ignores a second start.
            if (active)
                return await _blazorHost.StartServerAsync();
            await _blazorHost.StopServerAsync();
            return true;
        }

        #region ViewModels
        /// <summary>
        /// Cached on first access; because the registrations are singletons, the cache holds the
        /// same instance the container returns.
        /// </summary>
        public static ContractViewModel ContractViewModel => _contractViewModel ??= ServiceProvider.GetRequiredService<ContractViewModel>();
        public static CustomerViewModel CustomerViewModel => _customerViewModel ??= ServiceProvider.GetRequiredService<CustomerViewModel>();
        public static ConversationHistoryViewModel ConversationHistoryViewModel => _conversationHistoryViewModel ??= ServiceProvider.GetRequiredService<ConversationHistoryViewModel>();
        public static ChartAnalyzeViewModel ChartAnalyzeViewModel => _chartAnalyzeViewModel ??= ServiceProvider.GetRequiredService<ChartAnalyzeViewModel>();
        public static ChartTargetsViewModel ChartTargetsViewModel => _chartTargetsViewModel ??= ServiceProvider.GetRequiredService<ChartTargetsViewModel>();
        #endregion

        /// <summary>
        /// Scoped services resolved from the root provider are never released for the life of the
        /// application.
        /// </summary>
        public static IPdfImportService PdfImportService => ServiceProvider.GetRequiredService<IPdfImportService>();

        public static IConversationHistoryService ConversationHistoryService => ServiceProvider.GetRequiredService<IConversationHistoryService>();

        public static IBonusTargetService BonusTargetService => ServiceProvider.GetRequiredService<IBonusTargetService>();

        public static IProvisionService ProvisionService => ServiceProvider.GetRequiredService<IProvisionService>();

        public static IUserService UserService => ServiceProvider.GetRequiredService<IUserService>();

        private static void ConfigureServices(ServiceCollection services)
        {
            // Datenbank
            services.AddDbContext<AppDbContext>(options =>
                options.UseSqlServer("Server=.\\SQLEXPRESS;Database=SelreTia;Trusted_Connection=True;TrustServerCertificate=True"), ServiceLifetime.Scoped, ServiceLifetime.Scoped);
            // Passing null reuses the options configured by AddDbContext above; the singleton
            // factory lets long-lived code create short-lived contexts.
            services.AddDbContextFactory<AppDbContext>((Action<DbContextOptionsBuilder>?)null, ServiceLifetime.Singleton);

            // Repository
            services.AddScoped<ICustomerRepository, CustomerRepository>();
            services.AddScoped<IContractRepository, Data.Repositories.ContractRepository>();
            services.AddScoped<IPdfImportRepository, Data.Repositories.PdfImportRepository>();
            services.AddScoped<IConversationHistoryRepository, Data.Repositories.ConversationHistoryRepository>();
            services.AddScoped<IUserRepository, Data.Repositories.UserRepository>();
            services.AddScoped<IBonusTargetRepository, Data.Repositories.BonusTargetRepository>();
            services.AddScoped<IProvisionRepository, Data.Repositories.ProvisionRepository>();

            // Service
            services.AddScoped<ICustomerService, CustomerService>();
            services.AddScoped<IContractService, Data.Services.ContractService>();
            services.AddScoped<IPdfImportService, PdfImportService>();
            services.AddScoped<IConversationHistoryService, ConversationHistoryService>();
            services.AddScoped<IUserService, UserService>();
            services.AddScoped<IBonusTargetService, Data.Services.BonusTargetService>();
            services.AddScoped<IProvisionService, Data.Services.ProvisionService>();

            // Shared FilterText: einheitliche Filter-/Suchleiste für Desktop und Web (DI Singleton)
            services.AddSingleton<ISharedFilterText, SharedFilterText>();

            // ViewModel
            services.AddSingleton(provider => new ContractViewModel(
                provider,
                provider.GetRequiredService<IDialogService>(),
                provider.GetRequiredService<ISharedFilterText>()
            ));

            // Desktop and web share one ISharedFilterText singleton, so a filter typed in one view
            // model shows in the other.
            services.AddSingleton(provider => new CustomerViewModel(
                provider,
                provider.GetRequiredService<IDialogService>(),
                provider.GetRequiredService<ISharedFilterText>()
            ));
            services.AddSingleton<ChartAnalyzeViewModel>();
            services.AddSingleton<ChartTargetsViewModel>();
            services.AddSingleton<ConversationHistoryViewModel>();
            services.AddSingleton<ContractTerminationViewModel>();
            services.AddSingleton<SelreTia.Common.ViewModels.UserViewModel>();

            // ShortMessage ViewModels
            services.AddTransient<SendShortMessageViewModel>();
            // Unlike SendShortMessageViewModel, which is transient and new per request, this one
            // stays shared for the whole application lifetime.
            services.AddSingleton<PackageOverviewViewModel>();
           
            // Service
            services.AddSingleton<IDialogService>(provider => new DialogService(provider));
        }
    }
}
