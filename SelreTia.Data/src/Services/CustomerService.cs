/*
 * Passes customer operations through to ICustomerRepository. AddCustomerAsync first checks whether
 * the repository already knows the int Id and wraps its outcome in a ServiceResult, catching all
 * exceptions. The other methods forward arguments and return repository values or exceptions
 * unchanged. Customers are read by int Id or phone number, while deletion uses a Guid.
 */
using SelreTia.Common.Interfaces;
using SelreTia.Common.Models;
using SelreTia.Common.Services;
using SelreTia.Data.Interfaces;
using System.Threading.Tasks;

namespace SelreTia.Data.Services
{
    /// <summary>
    /// Business logic service implementation for customer operations
    /// </summary>
    public class CustomerService : ICustomerService
    {
        /// <summary>
        /// This is the only dependency, and the service holds no further state.
        /// </summary>
        private readonly ICustomerRepository _repository;

        public CustomerService(ICustomerRepository repository)
        {
            _repository = repository;
        }

        public async Task<ServiceResult<Customer>> AddCustomerAsync(Customer customer)
        {
            try
            {
                // Prüfung ob bereits ein Customer mit dieser CustomerId existiert
                if (await _repository.ExistsAsync(customer.Id))
                {
                    // Wenn ja, dann mit ausführlicher Fehlermeldung zurückgeben
                    return ServiceResult<Customer>.CreateError(
                        $"Customer with ID {customer.Id} already exists.");
                }

                // Runs only after ExistsAsync returned false. Unlike contracts, no field of the
                // customer is normalised before saving.
                var addedCustomer = await _repository.AddAsync(customer);
                return ServiceResult<Customer>.CreateSuccess(addedCustomer, "Customer added successfully.");
            }
            catch (Exception ex)
            {
                // Only ex.Message is kept in the error returned to the caller.
                return ServiceResult<Customer>.CreateError("Error adding customer: " + ex.Message);
            }
        }

        public async Task<List<Customer>> GetAllCustomersAsync()
        {
            return await _repository.GetAllAsync();
        }

        /// <summary>
        /// Uses the int business Id, whereas DeleteCustomerAsync takes a Guid.
        /// </summary>
        public async Task<Customer?> GetCustomerByIdAsync(int id)
        {
            return await _repository.GetByIdAsync(id);
        }
        public async Task<bool> UpdateCustomerAsync(Customer customer)
        {
            return await _repository.UpdateAsync(customer);
        }

        /// <summary>
        /// Takes a Guid, not the int Id used by GetCustomerByIdAsync.
        /// </summary>
        public async Task<bool> DeleteCustomerAsync(Guid id)
        {
            return await _repository.DeleteAsync(id);
        }
        public async Task<bool> DeleteAllDataAsync()
        {
            return await _repository.DeleteAllDataAsync();
        }

        /// <summary>
        /// The phone number is passed unchanged, so any matching rules such as formatting live in
        /// the repository, which returns null when nothing matches.
        /// </summary>
        public async Task<Customer?> GetCustomerByPhoneNumberAsync(string phoneNumber)
        {
            return await _repository.GetCustomerByPhoneNumberAsync(phoneNumber);
        }

        /// <summary>
        /// Builds no list itself and returns the repository's recipient list directly.
        /// </summary>
        public async Task<List<ShortMessageContractRecipient>> GetAllMessageContractRecipientsAsync()
        {
            return await _repository.GetAllMessageContractRecipientsAsync();
        }
    }
}
