/*
 * Async contract for user records: fetch all, by id or by access token, upsert, uniqueness checks
 * on user name and sales number, plus a sales-number key/value listing.
 */
namespace SelreTia.Common.Interfaces;

public interface IUserService
{
    Task<IReadOnlyList<Models.User>> GetAllAsync();
    Task<Models.User?> GetByIdAsync(Guid id);
    Task<Models.User?> GetByAccessTokenAsync(string accessToken);
    Task<Models.User> UpsertAsync(Models.User user);
    Task<bool> IsUserNameUniqueAsync(string userName, Guid? excludeUserId = null);
    Task<bool> IsSalesNumberUniqueAsync(string salesNumber, Guid? excludeUserId = null);
    Task<IReadOnlyList<KeyValuePair<string, string>>> GetUserSalesNumbersAsync();
}
