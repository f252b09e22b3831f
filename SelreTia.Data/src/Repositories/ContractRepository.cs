/*
 * Reads and writes contracts through Entity Framework Core, creating a fresh database context for
 * every call and disposing it before returning, so entities handed back are detached and no change
 * tracking carries over between calls. Read paths use no-tracking queries and fill customer names
 * and extension dates in memory. The reporting methods load contracts whose start date falls in an
 * inclusive range and aggregate them in memory, by day and type or by type and employee, with
 * employees resolved through users' sales numbers. Write paths load the tracked row, copy values
 * onto it and report success from the number of rows saved.
 */
using Microsoft.EntityFrameworkCore;
using SelreTia.Common.Models;
using SelreTia.Data.Interfaces;

namespace SelreTia.Data.Repositories
{
    public class ContractRepository : IContractRepository
    {
        /// <summary>
        /// Each method draws its own context from this factory, so overlapping calls never share a
        /// DbContext instance.
        /// </summary>
        private readonly IDbContextFactory<AppDbContext> _factory;

        public ContractRepository(IDbContextFactory<AppDbContext> factory)
        {
            _factory = factory;
        }

        public async Task<Contract> AddAsync(Contract contract, CancellationToken ct = default)
        {
            // If the key is generated by the store, SaveChanges writes it back onto the entity, so
            // the returned contract carries its new Id.
            await using var context = await _factory.CreateDbContextAsync(ct);
            var result = await context.Contract.AddAsync(contract, ct);
            await context.SaveChangesAsync(ct);
            return result.Entity;
        }

        public async Task<bool> ExistsAsync(int id, CancellationToken ct = default)
        {
            await using var context = await _factory.CreateDbContextAsync(ct);
            // Translated into a single EXISTS-style query, so no contract row is materialised.
            return await context.Contract.AsNoTracking().AnyAsync(c => c.Id == id, ct);
        }

        /// <summary>
        /// contractExtensionMonthTime is the number of months before EndDate at which the extension
        /// date is set.
        /// </summary>
        public async Task<IEnumerable<Contract>> GetAllAsync(int contractExtensionMonthTime, CancellationToken ct = default)
        {
            await using var context = await _factory.CreateDbContextAsync(ct);

            // Lade alle Kunden einmalig, um die Namen im Speicher zuzuordnen.
            var customers = await context.Customer.AsNoTracking().ToListAsync(ct);
            // No-tracking means the names and extension dates set below only change the returned
            // objects and are never written back.
            var contracts = await context.Contract.AsNoTracking()
                .OrderByDescending(c => c.CreateDate)
                .ToListAsync(ct);

            foreach (var contract in contracts)
            {
                // Linear search of the full customer list for every contract; a contract with no
                // matching customer keeps the names stored on its own row.
                var customer = customers.FirstOrDefault(c => c.Id == contract.CustomerId);
                // Only Mobilfunk and VVL contracts get an extension date, and every other type is
                // reset to null. With 3 months and an end date on day 15 of month 12, the
                // extension date is day 15 of month 9. AddMonths clamps the day, so day 31 becomes
                // day 30 in a 30-day month. A null EndDate yields null.
                if (contract.ContractType == ContractType.Mobilfunk || contract.ContractType == ContractType.VVL)
                {
                    contract.ExtensionDate = contract.EndDate?.AddMonths(contractExtensionMonthTime * -1);
                }
                else
                {
                    contract.ExtensionDate = null;
                }

                if (customer != null)
                {
                    // Null and empty names are both turned into an empty string.
                    contract.FirstName = string.IsNullOrEmpty(customer.FirstName) ? string.Empty : customer.FirstName;
                    contract.LastName = string.IsNullOrEmpty(customer.LastName) ? string.Empty : customer.LastName;
                }
            }
            return contracts;
        }

        public async Task<Contract?> GetByIdAsync(int id, CancellationToken ct = default)
        {
            await using var context = await _factory.CreateDbContextAsync(ct);
            // The context is new and tracks nothing, so FindAsync always queries the database. The
            // result is detached once the context is disposed.
            return await context.Contract.FindAsync([id], ct);
        }

        public async Task<List<GroupedContractResult>> GetGroupedContractsAsync(
            DateOnly from,
            DateOnly to,
            string[] notCountableTarifs,
            CancellationToken ct = default)
        {
            await using var context = await _factory.CreateDbContextAsync(ct);

            // Both ends of the range are inclusive, and contracts without a StartDate are
            // excluded, which keeps g.Key!.Value below from ever seeing null.
            var contractsInRange = await context.Contract
                .AsNoTracking()
                .Where(c => c.StartDate.HasValue && c.StartDate >= from && c.StartDate <= to)
                .ToListAsync(ct);

            // Grouping runs in memory after loading, and days with no contracts produce no entry.
            // Mobilfunk contracts are split by tariff: one whose Tariff contains any of
            // notCountableTarifs is counted as not countable, otherwise as countable, so the two
            // counts add up to all Mobilfunk contracts of the day. An empty notCountableTarifs
            // array puts every Mobilfunk contract in the countable count. Types other than the
            // five shown are not counted here.
            return contractsInRange
                .GroupBy(c => c.StartDate)
                .OrderBy(g => g.Key)
                .Select(g => new GroupedContractResult
                {
                    StartDate = g.Key!.Value,
                    CountContractTypeMobilfunk = g.Count(c =>
                        c.ContractType == ContractType.Mobilfunk &&
                        !notCountableTarifs.Any(notCountableTarif => c.Tariff.Contains(notCountableTarif, StringComparison.CurrentCulture))),
                    CountContractTypeMobilfunkNotCountable = g.Count(c =>
                        c.ContractType == ContractType.Mobilfunk &&
                        notCountableTarifs.Any(notCountableTarif => c.Tariff.Contains(notCountableTarif, StringComparison.CurrentCulture))),
                    CountContractTypeDSL = g.Count(c => c.ContractType == ContractType.DSL),
                    CountContractTypeVVL = g.Count(c => c.ContractType == ContractType.VVL),
                    CountContractTypeMyHandy = g.Count(c => c.ContractType == ContractType.MyHandy)
                })
                .ToList();
        }

        /// <summary>
        /// Returns null when no contract has the given Id or when nothing was saved; otherwise it
        /// returns the updated entity, detached once the context is disposed.
        /// </summary>
        public async Task<Contract?> UpdateAsync(Contract contract, CancellationToken ct = default)
        {
            await using var context = await _factory.CreateDbContextAsync(ct);
            // Loaded with tracking so the assignments below are detected and saved on this
            // context.
            var existingContract = await context.Contract
                .FirstOrDefaultAsync(c => c.Id == contract.Id, ct);
            
            if (existingContract == null)
            {
                return null;
            }

            // Übertrage Eigenschaften
            existingContract.CustomerId = contract.CustomerId;
            existingContract.ContractType = contract.ContractType;
            existingContract.FirstName = contract.FirstName;
            existingContract.LastName = contract.LastName;
            existingContract.ContractDate = contract.ContractDate;
            existingContract.StartDate = contract.StartDate;
            existingContract.EndDate = contract.EndDate;
            // Stored as passed in; GetAllAsync recomputes the extension date on every read anyway.
            existingContract.ExtensionDate = contract.ExtensionDate;
            existingContract.MobilNumberOrImei = contract.MobilNumberOrImei;
            existingContract.ContractName = contract.ContractName;
            existingContract.Tariff = contract.Tariff;
            existingContract.Note = contract.Note;
            existingContract.UpdateDate = contract.UpdateDate;
            existingContract.ImportPdfFileName = contract.ImportPdfFileName;
            existingContract.DeviceDescription = contract.DeviceDescription;
            existingContract.DeviceNumber = contract.DeviceNumber;
            existingContract.PerformedBy = contract.PerformedBy;
            existingContract.ContractOptions = contract.ContractOptions;
            existingContract.ProvisionClass = contract.ProvisionClass;
            existingContract.NetRevenuePerMonth = contract.NetRevenuePerMonth;

            // The names copied above are overridden by the customer record for the new CustomerId.
            // Without a matching customer, both names become empty strings.
            var customer = await context.Customer.AsNoTracking().FirstOrDefaultAsync(c => c.Id == contract.CustomerId, ct);
            if (customer != null)
            {
                existingContract.FirstName = customer.FirstName;
                existingContract.LastName = customer.LastName;
            }
            else
            {
                existingContract.FirstName = "";
                existingContract.LastName = "";
            }

            // Update marks the entity Modified, so all columns are written and SaveChanges reports
            // a row even when no value differs.
            context.Contract.Update(existingContract);
            var entitiesUpdated = await context.SaveChangesAsync(ct);
            return entitiesUpdated > 0 ? existingContract : null;
        }

        public async Task<bool> DeleteAsync(Guid id, CancellationToken ct = default)
        {
            await using var context = await _factory.CreateDbContextAsync(ct);
            // Looks the contract up by primary key; a missing row returns false without touching
            // the database further.
            var contract = await context.Contract.FindAsync(new object[] { id }, ct);
            if (contract != null)
            {
                context.Contract.Remove(contract);
                var entitiesDeleted = await context.SaveChangesAsync(ct);
                return entitiesDeleted > 0;
            }
            return false;
        }
        
        public async Task<bool> DeleteAllDataAsync(CancellationToken ct = default)
        {
            await using var context = await _factory.CreateDbContextAsync(ct);
            // Enumerating the DbSet loads every contract into the tracker before each one is
            // marked for deletion. An empty table saves nothing and returns false.
            context.Contract.RemoveRange(context.Contract);
            var entitiesDeleted = await context.SaveChangesAsync(ct);
            return entitiesDeleted > 0;
        }

        public async Task<List<ContractPdfConsolidationResult>> GetContractPdfConsolidationAsync(CancellationToken ct = default)
        {
            await using var context = await _factory.CreateDbContextAsync(ct);
            // Inner join executed in the database: contracts without an import whose PdfName
            // equals their ImportPdfFileName are left out. Several imports sharing a name yield
            // one row per import for the same contract.
            return await context.Contract
                .AsNoTracking()
                .Join(
                    context.PdfImport.AsNoTracking(),
                    contract => contract.ImportPdfFileName,
                    pdfImport => pdfImport.PdfName,
                    (contract, pdfImport) => new ContractPdfConsolidationResult
                    {
                        UniqueIdentifier = contract.UniqueIdentifier,
                        ContractType = contract.ContractType,
                        Note = contract.Note,
                        Tariff = contract.Tariff,
                        ContractDetails = contract.ContractDetails,
                        DeviceDescription = contract.DeviceDescription,
                        DeviceNumber = contract.DeviceNumber,
                        ContractOptions = contract.ContractOptions,
                        ProvisionClass = contract.ProvisionClass,
                        OcrText = pdfImport.OcrText,
                        PdfFileName = contract.ImportPdfFileName
                    })
                .ToListAsync(ct);
        }

        public async Task<bool> UpdateContractConsolidationDataAsync(Guid uniqueIdentifier, string deviceDescription, string deviceNumber, string note, string contractOptions, int provisionClass, CancellationToken ct = default)
        {
            await using var context = await _factory.CreateDbContextAsync(ct);

            // Looks the contract up by UniqueIdentifier rather than by Id, with tracking so only
            // changed columns are written.
            var contract = await context.Contract
                .FirstOrDefaultAsync(c => c.UniqueIdentifier == uniqueIdentifier, ct);

            if (contract == null)
                return false;

            contract.DeviceDescription = deviceDescription;
            contract.DeviceNumber = deviceNumber;
            contract.Note = note;
            // A null contractOptions is stored as an empty string, which HasContractOption treats
            // as having no options.
            contract.ContractOptions = contractOptions ?? string.Empty;
            contract.ProvisionClass = provisionClass;
            // UpdateDate takes the local clock time and changes on every call, so SaveChanges
            // normally has a modified column to write.
            contract.UpdateDate = DateTime.Now;
            var entitiesUpdated = await context.SaveChangesAsync(ct);
            return entitiesUpdated > 0;
        }

        public async Task<ContractTypeCounts> GetContractCountsForPeriodAsync(DateOnly from, DateOnly to, CancellationToken ct = default)
        {
            await using var context = await _factory.CreateDbContextAsync(ct);

            var contracts = await context.Contract
                .AsNoTracking()
                .Where(c => c.StartDate.HasValue && c.StartDate >= from && c.StartDate <= to)
                .ToListAsync(ct);

            await FillCustomerNamesAsync(context, contracts, ct);

            // Build lookup: SalesNumber -> Kompletter Name ("FirstName LastName")
            var userLookup = await context.User.AsNoTracking()
                .Where(u => u.SalesNumber != null && u.SalesNumber != "")
                .ToDictionaryAsync(u => u.SalesNumber ?? "", u => (u.FirstName + " " + u.LastName).Trim(), ct);

            // The option counts test ContractOptions regardless of ContractType, so one contract
            // can be counted both under its type and under one or more option buckets.
            return new ContractTypeCounts(
                CountByType(contracts, c => c.ContractType == ContractType.Mobilfunk, userLookup),
                CountByType(contracts, c => c.ContractType == ContractType.VVL, userLookup),
                CountByType(contracts, c => c.ContractType == ContractType.DSL, userLookup),
                CountByType(contracts, c => c.ContractType == ContractType.DSLVVL, userLookup),
                CountByType(contracts, c => c.ContractType == ContractType.MyHandy, userLookup),
                CountByType(contracts, c => c.ContractType == ContractType.Handykauf, userLookup),
                CountByType(contracts, c => c.ContractType == ContractType.Versicherung, userLookup),
                CountByType(contracts, c => HasContractOption(c, ContractType.Onlineschutz), userLookup),
                CountByType(contracts, c => HasContractOption(c, ContractType.OnlineschutzPlus), userLookup),
                CountByType(contracts, c => HasContractOption(c, ContractType.O2TV), userLookup),
                CountByType(contracts, c => c.ContractType == ContractType.Prepaid, userLookup)
            );
        }

        /// <summary>
        /// The total is the number of matching contracts, and it equals the sum of the per-employee
        /// counts because every contract falls into exactly one employee group.
        /// </summary>
        private static ContractTypeCount CountByType(List<Contract> contracts, Func<Contract, bool> predicate, Dictionary<string, string> userLookup)
        {
            var matching = contracts.Where(predicate).ToList();
            var byEmployeeRaw = matching
                .GroupBy(c => ResolvePerformedByName(c.PerformedBy, userLookup))
                .ToDictionary(g => g.Key, g => g.ToList());

            var employeeCounts = byEmployeeRaw.ToDictionary(kv => kv.Key, kv => kv.Value.Count);

            return new ContractTypeCount(matching.Count, employeeCounts)
            {
                ContractsByPerformedBy = byEmployeeRaw
            };
        }

        /// <summary>
        /// ContractOptions holds provision type ids as integers separated by semicolons. For
        /// example, "3; 7;" splits into "3" and " 7", which are trimmed and matched against the
        /// integer values of the provision types for the given contract type. The set is rebuilt on
        /// every call.
        /// </summary>
        private static bool HasContractOption(Contract contract, ContractType contractType)
        {
            if (string.IsNullOrWhiteSpace(contract.ContractOptions))
                return false;
            
            var provisionTypeIds = SelreTia.Common.Helper.ProvisionClassHelper
                .GetProvisionTypesForContractType(contractType)
                .Select(pt => ((int)pt).ToString())
                .ToHashSet();
            
            return contract.ContractOptions
                .Split(';', StringSplitOptions.RemoveEmptyEntries)
                .Any(id => provisionTypeIds.Contains(id.Trim()));
        }

        /// <summary>
        /// A blank PerformedBy is grouped as "undefined". A sales number found in the lookup with a
        /// non-blank name gives that name; otherwise the raw PerformedBy text is used. The
        /// dictionary uses the default comparer, so matching is case-sensitive and whitespace must
        /// match exactly.
        /// </summary>
        private static string ResolvePerformedByName(string? performedBy, Dictionary<string, string> userLookup)
        {
            if (string.IsNullOrWhiteSpace(performedBy))
                return "undefined";

            return userLookup.TryGetValue(performedBy, out var name) && !string.IsNullOrWhiteSpace(name)
                ? name
                : performedBy;
        }

        public async Task<List<Contract>> GetContractsByDateRangeAsync(DateOnly from, DateOnly to, CancellationToken ct = default)
        {
            await using var context = await _factory.CreateDbContextAsync(ct);
            // Same inclusive start-date filter as the reports, ordered by ascending start date.
            var contracts = await context.Contract
                .AsNoTracking()
                .Where(c => c.StartDate.HasValue && c.StartDate >= from && c.StartDate <= to)
                .OrderBy(c => c.StartDate)
                .ToListAsync(ct);

            await FillCustomerNamesAsync(context, contracts, ct);

            return contracts;
        }

        // Lädt die Kundennamen in einer Abfrage nach, statt für jeden Vertrag einzeln
        private static async Task FillCustomerNamesAsync(AppDbContext context, List<Contract> contracts, CancellationToken ct)
        {
            // Distinct ids keep the IN list short, and one query loads all needed customers.
            // Contracts whose customer no longer exists keep their stored names, and null customer
            // names become empty strings.
            var customerIds = contracts.Select(c => c.CustomerId).Distinct().ToList();
            var customers = await context.Customer.AsNoTracking()
                .Where(c => customerIds.Contains(c.Id))
                .ToDictionaryAsync(c => c.Id, ct);

            foreach (var contract in contracts)
            {
                if (customers.TryGetValue(contract.CustomerId, out var customer))
                {
                    contract.FirstName = customer.FirstName ?? "";
                    contract.LastName = customer.LastName ?? "";
                }
            }
        }
    }
}
