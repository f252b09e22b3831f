/*
 * Passes contract operations through to IContractRepository. AddContractAsync first asks the
 * repository whether the business Id is already taken and normalises a null ContractName before
 * adding. Its outcome is wrapped in a ServiceResult, while every other method forwards its
 * arguments unchanged and returns the repository's value or exception. Lookups use the int Id,
 * while delete and the consolidation update take a Guid.
 */
using SelreTia.Common.Interfaces;
using SelreTia.Common.Models;
using SelreTia.Common.Services;
using SelreTia.Data.Interfaces;
using SelreTia.Data.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace SelreTia.Data.Services
{
    /// <summary>
    /// Business logic service implementation for contract operations
    /// </summary>
    public class ContractService : IContractService
    {
        /// <summary>
        /// This is the only dependency, and the service holds no further state.
        /// </summary>
        private readonly IContractRepository _repository;

        public ContractService(IContractRepository contractRepository)
        {
            _repository = contractRepository;
        }

        /// <summary>
        /// The duplicate check runs before AddAsync. A taken Id, for example 4711, returns an error
        /// naming 4711 without calling AddAsync.
        /// </summary>
        public async Task<ServiceResult<Contract>> AddContractAsync(Contract contract)
        {
            try
            {
                // Prüfen ob bereits ein Contract mit dieser ContractId existiert
                if (await _repository.ExistsAsync(contract.Id))
                {
                    // Wenn ja, dann mit ausführlicher Fehlermeldung zurückgeben
                    return ServiceResult<Contract>.CreateError(
                        $"Contract with ID {contract.Id} already exists.");
                }

                // null-Usercase abfangen
                if (contract.ContractName == null)
                {
                    // A null ContractName is replaced by an empty string before saving, so the
                    // stored contract carries "" rather than null.
                    contract.ContractName = "";
                }

                // Contract anlegen
                var addedContract = await _repository.AddAsync(contract);
                // The returned entity is the one AddAsync hands back, which may carry the
                // generated UniqueIdentifier.
                return ServiceResult<Contract>.CreateSuccess(addedContract, "Contract added successfully.");
            }
            catch (Exception ex)
            {
                // Allgemeiner Fehler (z.B. DB nicht erreichbar)
                return ServiceResult<Contract>.CreateError("Error adding contract: " + ex.Message);
            }
        }

        /// <summary>
        /// contractExtensionMonthTime is passed through unchanged, and the repository decides how
        /// it affects the result.
        /// </summary>
        public async Task<IEnumerable<Contract>> GetAllContractsAsync(int contractExtensionMonthTime)
        {
            return await _repository.GetAllAsync(contractExtensionMonthTime);
        }

        /// <summary>
        /// Looks the contract up by its int business Id, whereas DeleteContractAsync takes a Guid.
        /// </summary>
        public async Task<Contract?> GetContractByIdAsync(int id)
        {
            return await _repository.GetByIdAsync(id);
        }

        /// <summary>
        /// from, to and the array of tariffs to leave out are passed through unchanged, and the
        /// repository does the grouping.
        /// </summary>
        public async Task<List<GroupedContractResult>> GetGroupedContractsAsync(DateOnly from, DateOnly to, string[] notCountableTarifs)
        {
            return await _repository.GetGroupedContractsAsync(from, to, notCountableTarifs);
        }

        public async Task<Contract?> UpdateContractAsync(Contract contract)
        {
            return await _repository.UpdateAsync(contract);
        }

        /// <summary>
        /// Takes a Guid, not the int Id used by GetContractByIdAsync.
        /// </summary>
        public async Task<bool> DeleteContractAsync(Guid id)
        {
            return await _repository.DeleteAsync(id);
        }
        public async Task<bool> DeleteAllDataAsync()
        {
            return await _repository.DeleteAllDataAsync();
        }

        public async Task<List<ContractPdfConsolidationResult>> GetContractPdfConsolidationAsync()
        {
            return await _repository.GetContractPdfConsolidationAsync();
        }

        /// <summary>
        /// contractOptions is non-nullable while the device fields and note may be null. All six
        /// values go to the repository in the same order.
        /// </summary>
        public async Task<bool> UpdateContractConsolidationDataAsync(Guid uniqueIdentifier, string? deviceDescription, string? deviceNumber, string? note, string contractOptions, int provisionClass)
        {
            return await _repository.UpdateContractConsolidationDataAsync(
                uniqueIdentifier, deviceDescription, deviceNumber, note, contractOptions, provisionClass);
        }

        /// <summary>
        /// Counting per contract type happens entirely in the repository, and this method only
        /// awaits it.
        /// </summary>
        public async Task<ContractTypeCounts> GetContractCountsForPeriodAsync(DateOnly from, DateOnly to)
        {
            return await _repository.GetContractCountsForPeriodAsync(from, to);
        }

        /// <summary>
        /// Returns the repository's list for the date range without further filtering.
        /// </summary>
        public async Task<List<Contract>> GetContractsByDateRangeAsync(DateOnly from, DateOnly to)
        {
            return await _repository.GetContractsByDateRangeAsync(from, to);
        }
    }
}
