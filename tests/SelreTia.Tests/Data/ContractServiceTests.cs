/*
 * Exercises the contract service against a SqliteData database; xUnit builds a new class instance
 * for each test, so each test gets its own SqliteData, disposed afterwards. The tests cover add,
 * update and delete, derived extension dates, per-day grouping, per-salesperson counts, date-range
 * queries and the join of contracts with imported PDFs. AddAsync seeds a contract and fails at
 * once with the service's message if the add is refused.
 */
using SelreTia.Common.Interfaces;
using SelreTia.Common.Models;

namespace SelreTia.Tests.Data;

public sealed class ContractServiceTests : IDisposable
{
    /// <summary>
    /// A fixed date keeps the day arithmetic below repeatable.
    /// </summary>
    private static readonly DateOnly Day = new(2025, 3, 10);
    private readonly SqliteData _db = new();
    private IContractService Contracts => _db.Get<IContractService>();

    public void Dispose() => _db.Dispose();

    private async Task<Contract> AddAsync(int id, ContractType type, DateOnly start, string tariff = "", string performedBy = "", string options = "", int customerId = 1)
    {
        var result = await Contracts.AddContractAsync(new Contract { Id = id, CustomerId = customerId, ContractType = type, StartDate = start, Tariff = tariff, PerformedBy = performedBy, ContractOptions = options });
        Assert.True(result.Success, result.Message);
        return result.Data;
    }

    private Task AddCustomerAsync() =>
        _db.Get<ICustomerService>().AddCustomerAsync(new Customer { Id = 1, FirstName = "Anna", LastName = "Berg" });

    [Fact]
    public async Task AddUpdateDelete_RefuseDuplicateIdAndTakeNamesFromTheCustomer()
    {
        await AddCustomerAsync();
        var added = await Contracts.AddContractAsync(new Contract { Id = 7, CustomerId = 1, ContractType = ContractType.Mobilfunk, ContractName = null! });
        Assert.True(added.Success);
        Assert.Equal("", added.Data.ContractName);

        // The second add reuses Id 7 with another customer and is refused, so the Id alone must be
        // unique.
        var duplicate = await Contracts.AddContractAsync(new Contract { Id = 7, CustomerId = 2 });
        Assert.False(duplicate.Success);

        // Clone leaves added.Data unchanged; on update the wrong FirstName is expected to be
        // replaced by the customer's name, while the new Tariff is kept.
        var edit = added.Data.Clone();
        edit.Tariff = "Unlimited";
        edit.FirstName = "Falsch";
        var updated = await Contracts.UpdateContractAsync(edit);
        Assert.Equal(("Unlimited", "Anna", "Berg"), (updated!.Tariff, updated.FirstName, updated.LastName));
        // An Id with no stored row gives null rather than a failed result.
        Assert.Null(await Contracts.UpdateContractAsync(new Contract { Id = 99 }));

        Assert.True(await Contracts.DeleteContractAsync(added.Data.UniqueIdentifier));
        Assert.False(await Contracts.DeleteContractAsync(added.Data.UniqueIdentifier));
        Assert.Empty(await Contracts.GetAllContractsAsync(3));
    }

    [Fact]
    public async Task GetAllContracts_SetsExtensionDateOnlyForMobileAndRenewalContracts()
    {
        await AddCustomerAsync();
        await Contracts.AddContractAsync(new Contract { Id = 1, CustomerId = 1, ContractType = ContractType.Mobilfunk, EndDate = new DateOnly(2025, 12, 31) });
        await Contracts.AddContractAsync(new Contract { Id = 2, CustomerId = 1, ContractType = ContractType.VVL, EndDate = new DateOnly(2026, 5, 15) });
        await Contracts.AddContractAsync(new Contract { Id = 3, CustomerId = 1, ContractType = ContractType.DSL, EndDate = new DateOnly(2026, 1, 1), ExtensionDate = new DateOnly(2025, 1, 1) });
        await Contracts.AddContractAsync(new Contract { Id = 4, CustomerId = 1, ContractType = ContractType.VVL });

        var all = (await Contracts.GetAllContractsAsync(3)).ToDictionary(c => c.Id);

        // The expected dates are the end dates moved back three months, matching the 3 passed in:
        // 2025-12-31 becomes 2025-09-30 (month end clamped) and 2026-05-15 becomes 2026-02-15. The
        // DSL contract loses its preset date, and the VVL without an end date gets none.
        Assert.Equal(new DateOnly(2025, 9, 30), all[1].ExtensionDate);
        Assert.Equal(new DateOnly(2026, 2, 15), all[2].ExtensionDate);
        Assert.Null(all[3].ExtensionDate);
        Assert.Null(all[4].ExtensionDate);
        Assert.Equal("Anna Berg", all[1].CustomerName);
    }

    [Fact]
    public async Task GroupedContracts_CountPerDaySplittingNotCountableTariffs()
    {
        await AddAsync(1, ContractType.Mobilfunk, Day, "Basic");
        await AddAsync(2, ContractType.Mobilfunk, Day, "IoT Flat");
        await AddAsync(3, ContractType.VVL, Day);
        await AddAsync(4, ContractType.DSL, Day.AddDays(1));
        await AddAsync(5, ContractType.MyHandy, Day.AddDays(1));
        await AddAsync(6, ContractType.Mobilfunk, Day.AddDays(5));

        // The range Day to Day+1 includes both ends, so only contract 6 on Day+5 falls out. "IoT
        // Flat" contains the not-countable word "IoT" and goes to the not-countable Mobilfunk
        // count, while "Basic" counts normally.
        var grouped = await Contracts.GetGroupedContractsAsync(Day, Day.AddDays(1), ["IoT"]);

        Assert.Equal([Day, Day.AddDays(1)], grouped.Select(g => g.StartDate));
        Assert.Equal((1, 1, 1, 0, 0), (grouped[0].CountContractTypeMobilfunk, grouped[0].CountContractTypeMobilfunkNotCountable,
            grouped[0].CountContractTypeVVL, grouped[0].CountContractTypeDSL, grouped[0].CountContractTypeMyHandy));
        Assert.Equal((0, 1, 1), (grouped[1].CountContractTypeMobilfunk, grouped[1].CountContractTypeDSL, grouped[1].CountContractTypeMyHandy));
    }

    [Fact]
    public async Task ContractCountsForPeriod_PutEachTypeInItsOwnSlotPerSalesperson()
    {
        var users = _db.Get<IUserService>();
        await users.UpsertAsync(new User { UserName = "mmuster", SalesNumber = "V1", FirstName = "Max", LastName = "Muster" });
        // Only V1 has a user; the two users with empty sales numbers must not claim the contracts
        // whose PerformedBy is empty.
        await users.UpsertAsync(new User { UserName = "ohne1", SalesNumber = "" });
        await users.UpsertAsync(new User { UserName = "ohne2", SalesNumber = "" });
        ContractType[] plain = [ContractType.Mobilfunk, ContractType.VVL, ContractType.DSL, ContractType.DSLVVL, ContractType.MyHandy, ContractType.Handykauf, ContractType.Versicherung, ContractType.Prepaid];
        for (var i = 0; i < plain.Length; i++)
            await AddAsync(i + 1, plain[i], Day, performedBy: i == 0 ? "V1" : i == 1 ? "V9" : "", options: i == 0 ? "40;30" : i == 1 ? " 41;" : "");
        await AddAsync(20, ContractType.Mobilfunk, Day.AddMonths(1));

        var counts = await Contracts.GetContractCountsForPeriodAsync(Day, Day);

        ContractTypeCount[] slots = [counts.Mobilfunk, counts.VVL, counts.DSL, counts.DSLVVL, counts.MyHandy, counts.Handykauf, counts.Versicherung, counts.Prepaid];
        for (var i = 0; i < plain.Length; i++)
        {
            Assert.Equal(1, slots[i].Total);
            Assert.Equal(plain[i], slots[i].ContractsByPerformedBy.Single().Value.Single().ContractType);
        }
        // Salesperson keys: a known sales number becomes the user's full name, an unknown one
        // stays as it is, and an empty one is filed under "undefined".
        Assert.Equal(1, counts.Mobilfunk.ByPerformedBy["Max Muster"]);
        Assert.Equal(1, counts.VVL.ByPerformedBy["V9"]);
        Assert.Equal(1, counts.DSL.ByPerformedBy["undefined"]);
        // The two option strings give two Onlineschutz and one O2TV, so the leading space and
        // trailing ';' in " 41;" are tolerated.
        Assert.Equal((2, 1, 0), (counts.Onlineschutz.Total, counts.O2TV.Total, counts.OnlineschutzPlus.Total));
    }

    [Fact]
    public async Task ContractsByDateRange_AreOrderedByStartWithCustomerNames()
    {
        await AddCustomerAsync();
        await AddAsync(1, ContractType.VVL, Day.AddDays(2));
        await AddAsync(2, ContractType.DSL, Day);
        await AddAsync(3, ContractType.DSL, Day.AddDays(1), customerId: 5);
        await AddAsync(4, ContractType.DSL, Day.AddDays(3));

        var contracts = await Contracts.GetContractsByDateRangeAsync(Day, Day.AddDays(2));

        // Both range ends are inclusive and the result is sorted by start date: 2 (Day), 3
        // (Day+1), 1 (Day+2), while contract 4 on Day+3 is left out. Contract 3 points at customer
        // 5, which does not exist, and gets an empty name.
        Assert.Equal([2, 3, 1], contracts.Select(c => c.Id));
        Assert.Equal(("Anna Berg", ""), (contracts[0].CustomerName, contracts[1].CustomerName));
    }

    [Fact]
    public async Task PdfImports_AreStoredRenamedAndJoinedForConsolidation()
    {
        var imports = _db.Get<IPdfImportService>();
        var import = (await imports.AddPdfImportAsync(new PdfImport { PdfName = "scan.pdf", OcrText = "Vertrag" })).Data;
        await Contracts.AddContractAsync(new Contract { Id = 1, ImportPdfFileName = "scan.pdf", Note = "iPhone 15" });
        await Contracts.AddContractAsync(new Contract { Id = 2, ImportPdfFileName = "fehlt.pdf" });

        // Only contract 1 has an import with a matching file name; contract 2 refers to
        // "fehlt.pdf", which has no import, and is not joined.
        var row = Assert.Single(await Contracts.GetContractPdfConsolidationAsync());
        Assert.Equal(("Vertrag", "scan.pdf", "iPhone 15"), (row.OcrText, row.PdfFileName, row.Note));

        // The update overwrites Note with "" and turns the null options value into "", as the
        // assertions below show; an unknown identifier returns false.
        Assert.True(await Contracts.UpdateContractConsolidationDataAsync(row.UniqueIdentifier, "iPhone 15", "3567", "", null!, 3));
        Assert.False(await Contracts.UpdateContractConsolidationDataAsync(Guid.NewGuid(), "", "", "", "", 0));
        var contract = (await Contracts.GetAllContractsAsync(3)).Single(c => c.Id == 1);
        Assert.Equal(("iPhone 15", "3567", "", "", 3), (contract.DeviceDescription, contract.DeviceNumber, contract.Note, contract.ContractOptions, contract.ProvisionClass));

        import.PdfName = "2025-03-10_1200.pdf";
        Assert.True(await imports.UpdatePdfImportAsync(import));
        Assert.Equal("2025-03-10_1200.pdf", (await imports.GetPdfImportByIdAsync(import.UniqueIdentifier))!.PdfName);
        Assert.Single(await imports.GetAllPdfImportsAsync());
    }
}
