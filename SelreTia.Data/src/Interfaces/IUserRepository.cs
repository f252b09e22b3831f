/*
 * Declares asynchronous user storage: listing, lookup by Guid or access token, one upsert call for
 * saving, and uniqueness checks on user name, sales number and access token.
 */
using SelreTia.Common.Models;

namespace SelreTia.Data.Interfaces;

public interface IUserRepository
{
  Task<IReadOnlyList<User>> GetAllAsync(CancellationToken ct = default);
  /// <summary>
  /// Both single-user lookups return a nullable User, so callers must handle the case where nothing
  /// matches.
  /// </summary>
  Task<User?> GetByIdAsync(Guid id, CancellationToken ct = default);
  Task<User?> GetByAccessTokenAsync(string accessToken, CancellationToken ct = default);
  Task<User> UpsertAsync(User user, CancellationToken ct = default);
  /// <summary>
  /// Each uniqueness check takes an optional user Guid to leave out of the comparison.
  /// </summary>
  Task<bool> IsUserNameUniqueAsync(string userName, Guid? excludeUserId = null, CancellationToken ct = default);
  Task<bool> IsSalesNumberUniqueAsync(string salesNumber, Guid? excludeUserId = null, CancellationToken ct = default);
  Task<bool> IsAccessTokenUniqueAsync(string accessToken, Guid? excludeUserId = null, CancellationToken ct = default);

  Task<IReadOnlyList<KeyValuePair<string, string>>> GetUserSalesNumbersAsync(CancellationToken ct = default);
}
