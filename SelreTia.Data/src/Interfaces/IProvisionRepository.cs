/*
 * Declares asynchronous storage operations for provisions, adding a duplicate check and a
 * date-based lookup to the usual add, list, fetch, update and delete calls.
 */
using SelreTia.Common.Models;

namespace SelreTia.Data.Interfaces;

public interface IProvisionRepository
{
  Task<Provision> AddAsync(Provision provision, CancellationToken ct = default);
  Task<List<Provision>> GetAllAsync(CancellationToken ct = default);
  Task<Provision> GetByIdAsync(Guid id, CancellationToken ct = default);
  /// <summary>
  /// The duplicate check keys on start date, contract type and provision type, and takes an
  /// optional Guid to leave out of the comparison.
  /// </summary>
  Task<bool> ExistsDuplicateAsync(DateOnly provisionStart, ContractType contractType, ProvisionType provisionType,
    Guid? excludeId = null, CancellationToken ct = default);
  Task<List<Provision>> GetEffectiveByDateAsync(DateOnly referenceDate, CancellationToken ct = default);
  Task<Provision> UpdateAsync(Provision provision, CancellationToken ct = default);
  Task<bool> DeleteAsync(Guid id, CancellationToken ct = default);
  Task<bool> DeleteAllDataAsync(CancellationToken ct = default);
}
