/*
 * Declares asynchronous create, read, update and delete operations for bonus targets keyed by
 * Guid, each taking an optional cancellation token.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using SelreTia.Common.Models;

namespace SelreTia.Data.Interfaces
{
    public interface IBonusTargetRepository
    {
        Task<BonusTarget> AddAsync(BonusTarget bonusTarget, CancellationToken ct = default);
        Task<List<BonusTarget>> GetAllAsync(CancellationToken ct = default);
        Task<BonusTarget?> GetByIdAsync(Guid id, CancellationToken ct = default);
        /// <summary>
        /// Filters by period start date together with period type and returns a list, so several
        /// targets can match.
        /// </summary>
        Task<List<BonusTarget>> GetByPeriodAsync(DateOnly periodStart, BonusPeriodType periodType, CancellationToken ct = default);
        Task<BonusTarget> UpdateAsync(BonusTarget bonusTarget, CancellationToken ct = default);
        Task<bool> DeleteAsync(Guid id, CancellationToken ct = default);
        Task<bool> DeleteAllDataAsync(CancellationToken ct = default);
    }
}
