/*
 * Declares async customer storage, with lookup by an int id or by phone number; deletion takes a
 * Guid instead.
 */
using SelreTia.Common.Models;
using SelreTia.Common.Services;

namespace SelreTia.Common.Interfaces
{
    public interface ICustomerService
    {
        Task<ServiceResult<Customer>> AddCustomerAsync(Customer customer);
        Task<List<Customer>> GetAllCustomersAsync();
        Task<Customer> GetCustomerByIdAsync(int id);
        Task<bool> UpdateCustomerAsync(Customer customer);
        Task<bool> DeleteCustomerAsync(Guid id);
        Task<bool> DeleteAllDataAsync();
        Task<Customer> GetCustomerByPhoneNumberAsync(string phoneNumber);
        /// <summary>
        /// Returns ShortMessageContractRecipient entries rather than Customer objects.
        /// </summary>
        Task<List<ShortMessageContractRecipient>> GetAllMessageContractRecipientsAsync();
    }
}
