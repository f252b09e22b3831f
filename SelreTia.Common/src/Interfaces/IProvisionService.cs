using SelreTia.Common.Services;
using SelreTia.Common.Models;

namespace SelreTia.Common.Interfaces;


/// <summary>
/// Contract for commission rates. A rate is keyed by start date, contract type and provision type,
/// so several rates for one type can exist with different start dates.
/// </summary>
public interface IProvisionService
{
    /// <summary>
    /// Adds a new Provision to the database
    /// </summary>
    /// <param name="provision">The Provision object to add</param>
    /// <returns>The added Provision with assigned ID, or the original entry when duplicate was skipped</returns>
    Task<ServiceResult<Models.Provision>> AddProvisionAsync(Models.Provision provision);
    
    /// <summary>
    /// Gets all provisions from the database
    /// </summary>
    /// <returns>All provisions as List</returns>
    Task<List<Models.Provision>> GetAllProvisionsAsync();
    
    /// <summary>
    /// Gets a provision by its ID
    /// </summary>
    /// <param name="id">ID of the provision</param>
    /// <returns>Provision with specified ID or null</returns>
    Task<Models.Provision> GetProvisionByIdAsync(Guid id);

    /// <summary>
    /// Checks whether a provision with the same key already exists.
    /// Key: start date + contract type + provision type.
    /// </summary>
    /// <param name="provisionStart">Start date of provision</param>
    /// <param name="contractType">Contract type</param>
    /// <param name="provisionType">Provision type</param>
    /// <param name="excludeId">Optional ID to exclude from the check (e.g., current item being edited)</param>
    /// <returns>True when duplicate exists, otherwise false</returns>
    Task<bool> ExistsDuplicateProvisionAsync(DateOnly provisionStart, ContractType contractType, ProvisionType provisionType, Guid? excludeId = null);

    /// <summary>
    /// Gets provisions that are effective for a specific reference date.
    /// Effective means start date is equal/before reference date and end date is empty or equal/after reference date.
    /// </summary>
    /// <param name="referenceDate">Date for effectiveness checks, e.g. DateOnly.FromDateTime(DateTime.Now)</param>
    /// <returns>Provisions effective for the given date</returns>
    Task<List<Models.Provision>> GetEffectiveProvisionsByDateAsync(DateOnly referenceDate);
    
    /// <summary>
    /// Updates a provision in the database
    /// </summary>
    /// <param name="provision">The Provision object to update</param>
    /// <returns>The updated provision</returns>
    Task<Models.Provision> UpdateProvisionAsync(Models.Provision provision);
    
    /// <summary>
    /// Deletes a provision from the database
    /// </summary>
    /// <param name="id">ID of the provision to delete</param>
    /// <returns>True if successful, otherwise false</returns>
    Task<bool> DeleteProvisionAsync(Guid id);

    /// <summary>
    /// Deletes all provisions from the database
    /// </summary>
    /// <returns>True if successful, otherwise false</returns>
    Task<bool> DeleteAllDataAsync();
}
