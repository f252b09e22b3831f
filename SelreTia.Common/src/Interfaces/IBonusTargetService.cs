/*
 * Declares the async operations that a bonus-target store offers: add, read, filter by period,
 * update and delete.
 */
using SelreTia.Common.Models;
using SelreTia.Common.Services;

namespace SelreTia.Common.Interfaces
{
    public interface IBonusTargetService
    {
        Task<ServiceResult<BonusTarget>> AddBonusTargetAsync(BonusTarget bonusTarget);
        Task<List<BonusTarget>> GetAllBonusTargetsAsync();
        Task<BonusTarget> GetBonusTargetByIdAsync(Guid id);
        /// <summary>
        /// Targets are looked up by a period start date together with a BonusPeriodType, not by a
        /// from/to range.
        /// </summary>
        Task<List<BonusTarget>> GetBonusTargetsByPeriodAsync(DateOnly periodStart, BonusPeriodType periodType);
        Task<BonusTarget> UpdateBonusTargetAsync(BonusTarget bonusTarget);
        Task<bool> DeleteBonusTargetAsync(Guid id);
        Task<bool> DeleteAllDataAsync();
    }
}
