/*
 * Validates a user before it is saved and passes all other calls straight to the user repository.
 * UpsertAsync checks, in order, that the user name is not blank and that the name, sales number
 * and access token are each unused by another user. The first failure throws an ArgumentException
 * with a German message.
 */
using SelreTia.Common.Interfaces;
using SelreTia.Common.Models;
using SelreTia.Data.Interfaces;

namespace SelreTia.Data.Services;

public class UserService : IUserService
{
    private readonly IUserRepository _repo;

    public UserService(IUserRepository repo) => _repo = repo;

    public Task<IReadOnlyList<User>> GetAllAsync()
        => _repo.GetAllAsync();

    public Task<User?> GetByIdAsync(Guid id)
        => _repo.GetByIdAsync(id);

    public Task<User?> GetByAccessTokenAsync(string accessToken)
        => _repo.GetByAccessTokenAsync(accessToken);

    public async Task<User> UpsertAsync(User user)
    {
        // Runs before the uniqueness queries, so none of them is made with a blank name.
        if (string.IsNullOrWhiteSpace(user.UserName))
            throw new ArgumentException("UserName darf nicht leer sein.", nameof(user));

        // Passing the user's own identifier leaves its stored record out of the check, so saving
        // an existing user with unchanged values still passes.
        if (!await _repo.IsUserNameUniqueAsync(user.UserName, user.UniqueIdentifier))
            throw new ArgumentException($"Der Benutzername '{user.UserName}' ist bereits vergeben.", nameof(user));

        if (!await _repo.IsSalesNumberUniqueAsync(user.SalesNumber, user.UniqueIdentifier))
            throw new ArgumentException($"Die VerkaufsID '{user.SalesNumber}' ist bereits vergeben.", nameof(user));

        if (!await _repo.IsAccessTokenUniqueAsync(user.AccessToken, user.UniqueIdentifier))
            throw new ArgumentException($"Der Zugangsschlüssel für die mobile Anmeldung von '{user.UserName}' gehört bereits einem anderen Benutzer.", nameof(user));

        // The repository decides whether this inserts or updates.
        return await _repo.UpsertAsync(user);
    }

    public Task<bool> IsUserNameUniqueAsync(string userName, Guid? excludeUserId = null)
        => _repo.IsUserNameUniqueAsync(userName, excludeUserId);

    public Task<bool> IsSalesNumberUniqueAsync(string salesNumber, Guid? excludeUserId = null)
        => _repo.IsSalesNumberUniqueAsync(salesNumber, excludeUserId);

    public Task<IReadOnlyList<KeyValuePair<string, string>>> GetUserSalesNumbersAsync()
        => _repo.GetUserSalesNumbersAsync();
}
