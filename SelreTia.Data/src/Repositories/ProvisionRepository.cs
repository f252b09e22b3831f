/*
 * Stores and queries provision records through EF Core, opening a fresh context from the injected
 * factory for every call, so no tracked state is shared between methods. Reads use no-tracking
 * queries, while updates load the tracked row, copy the incoming fields onto it and save. A
 * provision is unique by its start date, contract type and provision type; ExistsDuplicateAsync
 * checks that triple for callers, and UpdateAsync repeats the check itself before writing.
 * GetEffectiveByDateAsync returns, for each contract and provision type pair, the latest rate
 * starting on or before a given date.
 */
using Microsoft.EntityFrameworkCore;
using SelreTia.Data.Interfaces;
using SelreTia.Common.Models;

namespace SelreTia.Data.Repositories
{
    public class ProvisionRepository : IProvisionRepository
    {
        /// <summary>
        /// Each method creates and disposes its own context from this factory, so no context
        /// outlives a single call.
        /// </summary>
        private readonly IDbContextFactory<AppDbContext> _factory;

        public ProvisionRepository(IDbContextFactory<AppDbContext> factory)
        {
            _factory = factory;
        }

        /// <summary>
        /// Voegt provisie toe aan database
        /// </summary>
        /// <param name="provision"></param>
        /// <param name="ct"></param>
        /// <returns>Provisie</returns>
        public async Task<Provision> AddAsync(Provision provision, CancellationToken ct = default)
        {
            await using var context = await _factory.CreateDbContextAsync(ct);
            // The returned entity is the same instance that was passed in, and any store-generated
            // values are set on it once SaveChangesAsync completes.
            var entry = await context.Provision.AddAsync(provision, ct);
            await context.SaveChangesAsync(ct);
            return entry.Entity;
        }

        /// <summary>
        /// Haalt alle provisies op uit database
        /// </summary>
        /// <param name="ct"></param>
        /// <returns>Lijst met alle provisies</returns>
        public async Task<List<Provision>> GetAllAsync(CancellationToken ct = default)
        {
            await using var context = await _factory.CreateDbContextAsync(ct);
            // Newest start date comes first, and rows sharing a start date are ordered by contract
            // type.
            return await context.Provision
                .AsNoTracking()
                .OrderByDescending(p => p.ProvisionStart)
                .ThenBy(p => p.ContractType)
                .ToListAsync(ct);
        }

        /// <summary>
        /// Haalt provisie op basis van ID uit database
        /// </summary>
        /// <param name="id"></param>
        /// <param name="ct"></param>
        /// <returns>Provisie</returns>
        public async Task<Provision?> GetByIdAsync(Guid id, CancellationToken ct = default)
        {
            await using var context = await _factory.CreateDbContextAsync(ct);
            // FindAsync matches on the primary key and returns null when no row has that key.
            return await context.Provision.FindAsync(new object[] { id }, ct);
        }

        public async Task<bool> ExistsDuplicateAsync(DateOnly provisionStart, ContractType contractType, ProvisionType provisionType, Guid? excludeId = null, CancellationToken ct = default)
        {
            await using var context = await _factory.CreateDbContextAsync(ct);
            // With excludeId set, the row being edited is ignored, so a provision never counts as
            // a duplicate of itself; with null, every row counts.
            return await context.Provision
                .AnyAsync(p => p.ProvisionStart == provisionStart
                            && p.ContractType == contractType
                            && p.ProvisionType == provisionType
                            && (excludeId == null || p.UniqueIdentifier != excludeId), ct);
        }

        /// <summary>
        /// Haalt het meest recente provisie-tarief op dat op de given referentiedatum van kracht is, per contracttype en provisietype.
        /// </summary>
        /// <param name="referenceDate"></param>
        /// <returns>Lijst van provisies</returns>
        public async Task<List<Provision>> GetEffectiveByDateAsync(DateOnly referenceDate, CancellationToken ct = default)
        {
            await using var context = await _factory.CreateDbContextAsync(ct);

            // Filtering and sorting run in the database, while grouping runs in memory on the
            // loaded list.
            var provisions = await context.Provision
                .AsNoTracking()
                .Where(p => p.ProvisionStart <= referenceDate)
                .OrderByDescending(p => p.ProvisionStart)
                .ToListAsync(ct);

            // Because the list is sorted newest first, the first row of each group is the most
            // recent rate for that pair. For example, with rates starting 1 Jan and 1 Jul, a
            // reference date of 1 Aug yields the 1 Jul row, 1 Mar yields 1 Jan, and a date before
            // 1 Jan leaves the pair out.
            return provisions
                .GroupBy(p => new { p.ContractType, p.ProvisionType })
                .Select(g => g.First())
                .OrderBy(p => p.ContractType)
                .ThenBy(p => p.ProvisionType)
                .ToList();
        }

        /// <summary>
        /// Werkt provisie in database bij
        /// </summary>
        /// <param name="provision"></param>
        /// <param name="ct"></param>
        /// <returns>Provisie</returns>
        public async Task<Provision?> UpdateAsync(Provision provision, CancellationToken ct = default)
        {
            await using var context = await _factory.CreateDbContextAsync(ct);

            var existing = await context.Provision.FirstOrDefaultAsync(p => p.UniqueIdentifier == provision.UniqueIdentifier, ct);
            // Null is returned both for a missing row and for a duplicate conflict, so callers
            // cannot tell the two apart.
            if (existing == null) return null;

            // This check runs before any field is copied, so a change that would collide with
            // another row's triple is never saved.
            var duplicate = await context.Provision
                .AnyAsync(p => p.ProvisionStart == provision.ProvisionStart
                            && p.ContractType == provision.ContractType
                            && p.ProvisionType == provision.ProvisionType
                            && p.UniqueIdentifier != provision.UniqueIdentifier, ct);
            if (duplicate) return null;

            existing.ProvisionStart = provision.ProvisionStart;
            existing.ContractType = provision.ContractType;
            existing.ProvisionType = provision.ProvisionType;
            existing.BonusAmount = provision.BonusAmount;
            // UpdateDate is set to local time on every successful update.
            existing.UpdateDate = DateTime.Now;

            var changedRows = await context.SaveChangesAsync(ct);
            // On success the tracked entity is returned with its new values.
            return changedRows > 0 ? existing : null;
        }

        /// <summary>
        /// Verwijdert provisie uit database
        /// </summary>
        /// <param name="id"></param>
        /// <param name="ct"></param>
        /// <returns>True als verwijdering gelukt, anders false</returns>
        public async Task<bool> DeleteAsync(Guid id, CancellationToken ct = default)
        {
            await using var context = await _factory.CreateDbContextAsync(ct);
            var existing = await context.Provision.FindAsync(new object[] { id }, ct);
            if (existing != null)
            {
                context.Provision.Remove(existing);
                var changedRows = await context.SaveChangesAsync(ct);
                return changedRows > 0;
            }
            // False means no row with this id was found.
            return false;
        }

        /// <summary>
        /// Verwijdert alle data uit de database
        /// </summary>
        /// <param name="ct"></param>
        /// <returns>True als verwijdering gelukt, anders false</returns>
        public async Task<bool> DeleteAllDataAsync(CancellationToken ct = default)
        {
            await using var context = await _factory.CreateDbContextAsync(ct);
            // RemoveRange over the whole set loads every provision into the context and marks each
            // one deleted, so an empty table returns false.
            context.Provision.RemoveRange(context.Provision);
            var changedRows = await context.SaveChangesAsync(ct);
            return changedRows > 0;
        }
    }
}
