/*
 * Passes Provision operations to IProvisionRepository. AddProvisionAsync stamps both timestamps
 * and wraps its outcome in a ServiceResult, catching all exceptions. The other methods forward
 * arguments and return repository results or exceptions unchanged. ExistsDuplicateProvisionAsync
 * is separate from adding and is not called inside AddProvisionAsync.
 */
using SelreTia.Common.Interfaces;
using SelreTia.Common.Models;
using SelreTia.Common.Services;
using SelreTia.Data.Interfaces;
using SelreTia.Data.Repositories;

namespace SelreTia.Data.Services
{
    /// <summary>
    /// Business logic service implementation for <see cref="Provision"/> operations.
    /// </summary>
    public class ProvisionService : IProvisionService
    {
        /// <summary>
        /// This is the only dependency. No state is shared between calls.
        /// </summary>
        private readonly IProvisionRepository _repository;

        public ProvisionService(IProvisionRepository repository)
        {
            _repository = repository;
        }

        public async Task<ServiceResult<Provision>> AddProvisionAsync(Provision provision)
        {
            try
            {
                // Two separate DateTime.Now reads can leave CreateDate and UpdateDate a few ticks
                // apart. Both are local time and overwrite whatever the caller set.
                provision.CreateDate = DateTime.Now;
                provision.UpdateDate = DateTime.Now;

                var created = await _repository.AddAsync(provision);
                return ServiceResult<Provision>.CreateSuccess(created, "Provision erfolgreich angelegt.");
            }
            catch (Exception ex)
            {
                // Only ex.Message is kept in the error result.
                return ServiceResult<Provision>.CreateError("Fehler beim Anlegen der Provision: " + ex.Message);
            }
        }

        public async Task<List<Provision>> GetAllProvisionsAsync()
        {
            return await _repository.GetAllAsync();
        }

        public async Task<Provision?> GetProvisionByIdAsync(Guid id)
        {
            return await _repository.GetByIdAsync(id);
        }

        /// <summary>
        /// excludeId lets an update look for a clash with other rows while ignoring the record
        /// being edited. Null compares against every row with the same start, contract type and
        /// provision type.
        /// </summary>
        public async Task<bool> ExistsDuplicateProvisionAsync(DateOnly provisionStart, ContractType contractType, ProvisionType provisionType, Guid? excludeId = null)
        {
            return await _repository.ExistsDuplicateAsync(provisionStart, contractType, provisionType, excludeId);
        }

        /// <summary>
        /// The repository decides which provisions count as effective on referenceDate, and this
        /// method only returns its list.
        /// </summary>
        public async Task<List<Provision>> GetEffectiveProvisionsByDateAsync(DateOnly referenceDate)
        {
            return await _repository.GetEffectiveByDateAsync(referenceDate);
        }

        public async Task<Provision?> UpdateProvisionAsync(Provision provision)
        {
            // Returns null when the repository does, and it does not set UpdateDate here.
            return await _repository.UpdateAsync(provision);
        }

        public async Task<bool> DeleteProvisionAsync(Guid id)
        {
            return await _repository.DeleteAsync(id);
        }
        /// <summary>
        /// Forwards the bulk delete without catching exceptions.
        /// </summary>
        public async Task<bool> DeleteAllDataAsync()
        {
            return await _repository.DeleteAllDataAsync();
        }
    }
}
