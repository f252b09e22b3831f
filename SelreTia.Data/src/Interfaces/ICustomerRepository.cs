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
    public interface ICustomerRepository
    {
        /// <summary>
        /// Checks whether a customer with the specified id exists.
        /// </summary>
        Task<bool> ExistsAsync(int id, CancellationToken ct = default);

        /// <summary>
        /// Gets the customer by identifier as a tracking entity.
        /// </summary>
        Task<Customer?> GetByIdAsync(int id, CancellationToken ct = default);

        /// <summary>
        /// Adds the specified customer.
        /// </summary>
        Task<Customer> AddAsync(Customer customer, CancellationToken ct = default);

        /// <summary>
        /// Gets all customers.
        /// </summary>
        Task<List<Customer>> GetAllAsync(CancellationToken ct = default);

        /// <summary>
        /// Updates the specified customer.
        /// </summary>
        Task<bool> UpdateAsync(Customer customer, CancellationToken ct = default);

        /// <summary>
        /// Deletes the customer with the specified id.
        /// </summary>
        Task<bool> DeleteAsync(Guid id, CancellationToken ct = default);

        /// <summary>
        /// Deletes all customer data.
        /// </summary>
        Task<bool> DeleteAllDataAsync(CancellationToken ct = default);

        /// <summary>
        /// Gets a customer by phone number, trying various lengths from the end (3-10 characters).
        /// </summary>
        /// <returns>The first matching customer or null if not found.</returns>
        Task<Customer?> GetCustomerByPhoneNumberAsync(string phoneNumber, CancellationToken ct = default);

        /// <summary>
        /// Gets all customers as message contract recipients.
        /// </summary>
        Task<List<ShortMessageContractRecipient>> GetAllMessageContractRecipientsAsync(CancellationToken ct = default);
    }
}
