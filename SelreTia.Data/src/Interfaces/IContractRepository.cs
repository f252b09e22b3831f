using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using SelreTia.Common.Models;

namespace SelreTia.Data.Interfaces
{
    /// <summary>
    /// Lookups and updates take int ids while DeleteAsync takes a Guid.
    /// </summary>
    public interface IContractRepository
    {
        /// <summary>
        /// Checks whether a contract with the specified id exists.
        /// </summary>
        Task<bool> ExistsAsync(int id, CancellationToken ct = default);

        /// <summary>
        /// Adds the specified contract.
        /// </summary>
        Task<Contract> AddAsync(Contract contract, CancellationToken ct = default);

        /// <summary>
        /// Gets the contracts with month-based calculations.
        /// </summary>
        /// <param name="contractExtensionMonthTime">The contract extension month time.</param>
        Task<IEnumerable<Contract>> GetAllAsync(int contractExtensionMonthTime, CancellationToken ct = default);

        /// <summary>
        /// Gets the contract by identifier as a tracking entity.
        /// </summary>
        Task<Contract?> GetByIdAsync(int id, CancellationToken ct = default);

        /// <summary>
        /// Gets grouped contracts aggregated by advisor and itemization with contract counts.
        /// </summary>
        Task<List<GroupedContractResult>> GetGroupedContractsAsync(DateOnly from, DateOnly to, string[] notCountableTarifs, CancellationToken ct = default);

        /// <summary>
        /// Updates the specified contract.
        /// </summary>
        Task<Contract?> UpdateAsync(Contract contract, CancellationToken ct = default);

        /// <summary>
        /// Deletes the contract with the specified id.
        /// </summary>
        Task<bool> DeleteAsync(Guid id, CancellationToken ct = default);

        /// <summary>
        /// Deletes all contract data.
        /// </summary>
        Task<bool> DeleteAllDataAsync(CancellationToken ct = default);

        /// <summary>
        /// Gets contract PDF consolidation data for all PDFs that have at least one associated contract.
        /// </summary>
        /// <returns>A list of consolidation results containing PDF information and associated contract data.</returns>
        Task<List<ContractPdfConsolidationResult>> GetContractPdfConsolidationAsync(CancellationToken ct = default);

        /// <summary>
        /// Updates consolidation fields for a contract's data.
        /// </summary>
        /// <param name="uniqueIdentifier">The unique identifier of the ContractData.</param>
        /// <param name="deviceDescription">Gerät description.</param>
        /// <param name="deviceNumber">IMEI number.</param>
        /// <param name="note">Notiz from PDF.</param>
        /// <param name="contractOptions">Other options.</param>
        /// <param name="provisionClass">Provision class.</param>
        /// <param name="ct">Cancellation token.</param>
        /// <returns>True if updated successfully, false otherwise.</returns>
        Task<bool> UpdateContractConsolidationDataAsync(Guid uniqueIdentifier, string deviceDescription, string deviceNumber, string note, string contractOptions, int provisionClass, CancellationToken ct = default);

        /// <summary>
        /// Summarises every non-cancelled contract signed or extended inside
        /// <paramref name="from"/>..<paramref name="to"/>, split into the
        /// per-type counters needed by the home page.
        /// </summary>
        Task<ContractTypeCounts> GetContractCountsForPeriodAsync(System.DateOnly from, System.DateOnly to, CancellationToken ct = default);

        /// <summary>
        /// Returns the non-cancelled contracts signed or extended inside the range with the
        /// fields the message-contract page needs. Customer detail is resolved afterwards by
        /// the caller, because the customer database lives in its own context.
        /// </summary>
        Task<List<Contract>> GetContractsByDateRangeAsync(System.DateOnly from, System.DateOnly to, CancellationToken ct = default);
    }
}
