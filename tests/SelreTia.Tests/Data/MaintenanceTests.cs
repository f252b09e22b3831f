/*
 * Mixed checks on the data layer: that the EF Core migrations cover the SQL Server model, the
 * listing and updating of conversation history, the key-value settings helper and the
 * ignore-profile store built on it, and that each DeleteAllData call empties its table while users
 * stay. The key-value tests point the helper's static factory at this test's database before they
 * use DbKeyValueHelper.Instance.
 */
using System.Globalization;
using Microsoft.EntityFrameworkCore;
using SelreTia.Common.Helper;
using SelreTia.Common.Interfaces;
using SelreTia.Common.Models;
using SelreTia.Data;
using SelreTia.Data.Helper;

namespace SelreTia.Tests.Data;

// DbKeyValueHelper keeps its factory static: classes that set it must not run in parallel.
[Collection("KeyValueHelper")]
public sealed class MaintenanceTests : IDisposable
{
    private readonly SqliteData _db = new();

    public void Dispose() => _db.Dispose();

    [Fact]
    public void Migrations_MatchTheSqlServerModel()
    {
        // UseSqlServer without a connection string is enough here, because only the model is built
        // and compared with the latest migration snapshot.
        using var context = new AppDbContext(new DbContextOptionsBuilder<AppDbContext>().UseSqlServer().Options);

        Assert.False(context.Database.HasPendingModelChanges());
    }

    [Fact]
    public async Task ConversationHistory_IsListedNewestFirstAndMarkedDone()
    {
        var history = _db.Get<IConversationHistoryService>();
        await history.AddConversationHistoryAsync(new ConversationHistory { PhoneNumber = "0170111", CreateDateTime = new DateTime(2025, 3, 1, 9, 0, 0) });
        var call = (await history.AddConversationHistoryAsync(new ConversationHistory { PhoneNumber = "0170222", ConversationHistoryType = ConversationHistoryType.CallOutgoing, CreateDateTime = new DateTime(2025, 3, 2, 9, 0, 0) })).Data;

        call.Done = true;
        call.CallDurationTime = 42;
        Assert.True(await history.UpdateConversationHistoryAsync(call));
        // A new entry that was never stored cannot be updated and returns false.
        Assert.False(await history.UpdateConversationHistoryAsync(new ConversationHistory()));

        var all = await history.GetAllConversationHistoryAsync();
        // The newest CreateDateTime comes first: the 2 March call before the 1 March entry, with
        // Done and the duration of 42 kept.
        Assert.Equal([("0170222", true, 42), ("0170111", false, 0)], all.Select(h => (h.PhoneNumber, h.Done, h.CallDurationTime)));
    }

    [Fact]
    public async Task DbKeyValueHelper_StoresPlainSettingsInTheKeyValueTable()
    {
        DbKeyValueHelperBase.SetDbContextFactory(_db.Factory);
        var settings = DbKeyValueHelper.Instance;

        settings.ImportPath = "/daten/pdfs";
        settings.NotCountableTarifs = ["IoT", "Daten S"];
        settings.FritzBoxMonitoringIsActive = true;
        settings.ContractExtensionMonthTime = 4;

        Assert.Equal(["IoT", "Daten S"], settings.NotCountableTarifs);
        Assert.True(settings.FritzBoxMonitoringIsActive);
        Assert.Equal(4, settings.ContractExtensionMonthTime);
        await using var context = await _db.Factory.CreateDbContextAsync();
        // Each setting is one row keyed "SelreTia." plus the property name, with scope "SelreTia";
        // a list is stored joined by ";;;" and a number as plain text.
        var rows = await context.KeyValue.ToDictionaryAsync(k => k.Key, k => (k.Value, k.Scope));
        Assert.Equal(("/daten/pdfs", "SelreTia"), rows["SelreTia.ImportPath"]);
        Assert.Equal(("IoT;;;Daten S", "SelreTia"), rows["SelreTia.NotCountableTarifs"]);
        Assert.Equal(("4", "SelreTia"), rows["SelreTia.ContractExtensionMonthTime"]);

        // A rate written under a dot-decimal culture is reset when read under a comma-decimal one.
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("en-US");
        settings.VatRate = 7.5m;
        CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo("de-DE");
        Assert.Equal(19m, settings.VatRate);
        // Restoring the culture keeps later tests on this thread from running under de-DE.
        CultureInfo.CurrentCulture = culture;
    }

    [Fact]
    public async Task IgnoreZones_SavedThroughTheStore_AreReadBackEqual()
    {
        DbKeyValueHelperBase.SetDbContextFactory(_db.Factory);
        // The store reads and writes through KeyValueHelper, which is pointed at the database
        // helper here.
        KeyValueHelper.SetImplementation(DbKeyValueHelper.Instance);
        var manager = IgnoreProfileStores.SelreTia.Load();
        // Load is expected to provide at least one profile even on an empty store, since index 0
        // is used at once.
        manager.IgnoreProfileList[0].IgnoreSections = [new RectangleDimension { X1 = 12.5, Y1 = 20, X2 = 580, Y2 = 96.25 }];

        IgnoreProfileStores.SelreTia.Save(manager);

        var profile = Assert.Single(IgnoreProfileStores.SelreTia.Load().IgnoreProfileList);
        Assert.Equal(manager.IgnoreProfileList[0].Guid, profile.Guid);
        // The fractional corners 12.5 and 96.25 must come back exactly after the save and load.
        Assert.Equal([(12.5, 20.0, 580.0, 96.25)], profile.IgnoreSections.Select(s => (s.X1, s.Y1, s.X2, s.Y2)));
        await using var context = await _db.Factory.CreateDbContextAsync();
        Assert.True(await context.KeyValue.AnyAsync(k => k.Key == "SelreTia.IgnoreProfileManager"));
    }

    [Fact]
    public async Task DeleteAllData_EmptiesEveryBusinessTableButKeepsUsers()
    {
        var customers = _db.Get<ICustomerService>();
        var contracts = _db.Get<IContractService>();
        var imports = _db.Get<IPdfImportService>();
        var history = _db.Get<IConversationHistoryService>();
        var targets = _db.Get<IBonusTargetService>();
        var provisions = _db.Get<IProvisionService>();
        await customers.AddCustomerAsync(new Customer { Id = 1 });
        await contracts.AddContractAsync(new Contract { Id = 1, CustomerId = 1 });
        await imports.AddPdfImportAsync(new PdfImport { PdfName = "a.pdf" });
        await history.AddConversationHistoryAsync(new ConversationHistory());
        await targets.AddBonusTargetAsync(new BonusTarget());
        await provisions.AddProvisionAsync(new Provision());
        await _db.Get<IUserService>().UpsertAsync(new User { UserName = "bleibt" });

        // Each call must return true when it removed rows and false when repeated on the now empty
        // table.
        Func<Task<bool>>[] deleteAll = [contracts.DeleteAllDataAsync, customers.DeleteAllDataAsync, imports.DeleteAllDataAsync,
            history.DeleteAllDataAsync, targets.DeleteAllDataAsync, provisions.DeleteAllDataAsync];
        foreach (var delete in deleteAll)
        {
            Assert.True(await delete());
            Assert.False(await delete());
        }

        Assert.Empty(await customers.GetAllCustomersAsync());
        Assert.Empty(await contracts.GetAllContractsAsync(3));
        Assert.Empty(await imports.GetAllPdfImportsAsync());
        Assert.Empty(await history.GetAllConversationHistoryAsync());
        Assert.Empty(await targets.GetAllBonusTargetsAsync());
        Assert.Empty(await provisions.GetAllProvisionsAsync());
        // The single user added above must survive all six deletes.
        Assert.Single(await _db.Get<IUserService>().GetAllAsync());
    }
}
