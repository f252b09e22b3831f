/*
 * Declares async contract operations: create, read, update and delete, grouped and counted reports
 * over a date range, and data for PDF consolidation.
 */
using SelreTia.Common.Models;
using SelreTia.Common.Services;

namespace SelreTia.Common.Interfaces
{
    public interface IContractService
    {
        Task<ServiceResult<Contract>> AddContractAsync(Contract contract);
        /// <summary>
        /// contractExtensionMonthTime is an int, the same type as the ContractExtensionMonthTime
        /// setting in IKeyValueHelper.
        /// </summary>
        Task<IEnumerable<Contract>> GetAllContractsAsync(int contractExtensionMonthTime);
        Task<Contract> GetContractByIdAsync(int id);
        /// <summary>
        /// notCountableTarifs has the string array type of IKeyValueHelper.NotCountableTarifs.
        /// </summary>
        Task<List<GroupedContractResult>> GetGroupedContractsAsync(DateOnly from, DateOnly to, string[] notCountableTarifs);
        Task<Contract> UpdateContractAsync(Contract contract);
        Task<bool> DeleteContractAsync(Guid id);
        Task<bool> DeleteAllDataAsync();
        Task<List<ContractPdfConsolidationResult>> GetContractPdfConsolidationAsync();
        /// <summary>
        /// Here a contract is addressed by its Guid uniqueIdentifier, whereas GetContractByIdAsync
        /// takes an int id.
        /// </summary>
        Task<bool> UpdateContractConsolidationDataAsync(Guid uniqueIdentifier, string deviceDescription, string deviceNumber, string note, string contractOptions, int provisionClass);
        Task<ContractTypeCounts> GetContractCountsForPeriodAsync(DateOnly from, DateOnly to);
        Task<List<Contract>> GetContractsByDateRangeAsync(DateOnly from, DateOnly to);
    }


}
