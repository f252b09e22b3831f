/*
 * Passes BonusTarget operations from callers to IBonusTargetRepository. Only the add path does
 * work of its own: it stamps both timestamps and catches every exception into a ServiceResult. The
 * read, update and delete methods return the repository result unchanged and let exceptions reach
 * the caller.
 */
using SelreTia.Common.Interfaces;
using SelreTia.Common.Models;
using SelreTia.Common.Services;
using SelreTia.Data.Interfaces;
using SelreTia.Data.Repositories;

namespace SelreTia.Data.Services
{
    /// <summary>
    /// Business logic service implementation for <see cref="BonusTarget"/> operations.
    /// </summary>
    public class BonusTargetService : IBonusTargetService
    {
        /// <summary>
        /// This is the only dependency. The service keeps no state of its own between calls.
        /// </summary>
        private readonly IBonusTargetRepository _repository;

        public BonusTargetService(IBonusTargetRepository repository)
        {
            _repository = repository;
        }

        public async Task<ServiceResult<BonusTarget>> AddBonusTargetAsync(BonusTarget bonusTarget)
        {
            try
            {
                // DateTime.Now is read twice, so CreateDate and UpdateDate can differ by a few
                // ticks. Both are local time, and any values the caller set beforehand are
                // overwritten.
                bonusTarget.CreateDate = DateTime.Now;
                bonusTarget.UpdateDate = DateTime.Now;

                var created = await _repository.AddAsync(bonusTarget);
                return ServiceResult<BonusTarget>.CreateSuccess(created, "Bonusziel erfolgreich angelegt.");
            }
            catch (Exception ex)
            {
                // Only ex.Message is kept in the error text, so details held in inner exceptions
                // do not reach the caller.
                return ServiceResult<BonusTarget>.CreateError("Fehler beim Anlegen des Bonusziels: " + ex.Message);
            }
        }

        public async Task<List<BonusTarget>> GetAllBonusTargetsAsync()
        {
            return await _repository.GetAllAsync();
        }

        public async Task<BonusTarget?> GetBonusTargetByIdAsync(Guid id)
        {
            return await _repository.GetByIdAsync(id);
        }

        /// <summary>
        /// Filters by the pair of start date and period type. The repository decides whether
        /// ContractType narrows the result further, so more than one target may come back.
        /// </summary>
        public async Task<List<BonusTarget>> GetBonusTargetsByPeriodAsync(DateOnly periodStart, BonusPeriodType periodType)
        {
            return await _repository.GetByPeriodAsync(periodStart, periodType);
        }

        /// <summary>
        /// Returns null when the repository does, and unlike the add path it does not touch
        /// UpdateDate here.
        /// </summary>
        public async Task<BonusTarget?> UpdateBonusTargetAsync(BonusTarget bonusTarget)
        {
            return await _repository.UpdateAsync(bonusTarget);
        }

        public async Task<bool> DeleteBonusTargetAsync(Guid id)
        {
            return await _repository.DeleteAsync(id);
        }
        /// <summary>
        /// Forwards the bulk delete with no confirmation step and no try/catch.
        /// </summary>
        public async Task<bool> DeleteAllDataAsync()
        {
            return await _repository.DeleteAllDataAsync();
        }
    }
}
