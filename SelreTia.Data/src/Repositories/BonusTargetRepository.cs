/*
 * Stores, reads, updates and deletes bonus target records. Each method creates its own database
 * context from the factory and disposes it on return, so no tracked entities are shared between
 * calls. Read queries turn tracking off because their results leave the context unchanged. An
 * update loads the stored row by its identifier and copies selected fields onto it.
 */
using Microsoft.EntityFrameworkCore;
using SelreTia.Common.Models;
using SelreTia.Data.Interfaces;

namespace SelreTia.Data.Repositories;

public class BonusTargetRepository : IBonusTargetRepository
{
    private readonly IDbContextFactory<AppDbContext> _factory;

    public BonusTargetRepository(IDbContextFactory<AppDbContext> factory)
    {
        _factory = factory;
    }

    public async Task<BonusTarget> AddAsync(BonusTarget bonusTarget, CancellationToken ct = default)
    {
        await using var context = await _factory.CreateDbContextAsync(ct);
        // The tracked entity is returned after saving, so any values the save fills in are visible
        // to the caller.
        var entry = await context.BonusTarget.AddAsync(bonusTarget, ct);
        await context.SaveChangesAsync(ct);
        return entry.Entity;
    }

    public async Task<List<BonusTarget>> GetAllAsync(CancellationToken ct = default)
    {
        await using var context = await _factory.CreateDbContextAsync(ct);
        // Orders newest periods first, then by contract type within each period.
        return await context.BonusTarget
            .AsNoTracking()
            .OrderByDescending(b => b.PeriodStart)
            .ThenBy(b => b.ContractType)
            .ToListAsync(ct);
    }

    public async Task<BonusTarget?> GetByIdAsync(Guid id, CancellationToken ct = default)
    {
        await using var context = await _factory.CreateDbContextAsync(ct);
        // FindAsync looks up by primary key and yields null when no row has this id.
        return await context.BonusTarget.FindAsync(new object[] { id }, ct);
    }

    public async Task<List<BonusTarget>> GetByPeriodAsync(DateOnly periodStart, BonusPeriodType periodType, CancellationToken ct = default)
    {
        await using var context = await _factory.CreateDbContextAsync(ct);
        // Both period start and period type must match exactly; no match gives an empty list.
        return await context.BonusTarget
            .AsNoTracking()
            .Where(b => b.PeriodStart == periodStart && b.PeriodType == periodType)
            .OrderBy(b => b.ContractType)
            .ToListAsync(ct);
    }

    public async Task<BonusTarget?> UpdateAsync(BonusTarget bonusTarget, CancellationToken ct = default)
    {
        await using var context = await _factory.CreateDbContextAsync(ct);
        // This loads the tracked stored row. Only the fields copied below are taken from the
        // passed object; its other values are ignored.
        var existing = await context.BonusTarget
            .FirstOrDefaultAsync(b => b.UniqueIdentifier == bonusTarget.UniqueIdentifier, ct);

        if (existing is null) return null;

        existing.PeriodStart = bonusTarget.PeriodStart;
        existing.PeriodType = bonusTarget.PeriodType;
        existing.ContractType = bonusTarget.ContractType;
        existing.TargetValue = bonusTarget.TargetValue;
        existing.BonusAmount = bonusTarget.BonusAmount;
        // This is local time, not UTC.
        existing.UpdateDate = DateTime.Now;

        // Update marks every column as modified, so all of them are written, not only changed
        // ones.
        context.BonusTarget.Update(existing);
        var result = await context.SaveChangesAsync(ct);
        return result > 0 ? existing : null;
    }

    public async Task<bool> DeleteAsync(Guid id, CancellationToken ct = default)
    {
        await using var context = await _factory.CreateDbContextAsync(ct);
        var existing = await context.BonusTarget.FindAsync(new object[] { id }, ct);
        if (existing is not null)
        {
            context.BonusTarget.Remove(existing);
            var result = await context.SaveChangesAsync(ct);
            // Returns true when at least one row was affected.
            return result > 0;
        }
        return false;
    }

    public async Task<bool> DeleteAllDataAsync(CancellationToken ct = default)
    {
        await using var context = await _factory.CreateDbContextAsync(ct);
        // Enumerating the set loads every row before marking it for removal. An empty table saves
        // zero rows and yields false.
        context.BonusTarget.RemoveRange(context.BonusTarget);
        var result = await context.SaveChangesAsync(ct);
        return result > 0;
    }
}
