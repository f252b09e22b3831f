/*
 * Tests the user service on a fresh SQLite database. Upsert creates or edits users and refuses
 * blank or already used user names, sales numbers and access tokens. Lookups by access token skip
 * locked or deleted users. One test also drives UserViewModel with a service whose list requests
 * stay pending until the test answers them, to check that two overlapping refreshes list nobody
 * twice.
 */
using SelreTia.Common.Interfaces;
using SelreTia.Common.Models;
using SelreTia.Common.ViewModels;

namespace SelreTia.Tests.Data;

public sealed class UserServiceTests : IDisposable
{
    private readonly SqliteData _db = new();
    private IUserService Users => _db.Get<IUserService>();

    public void Dispose() => _db.Dispose();

    [Fact]
    public async Task Upsert_CreatesAndEditsUsersListedByName()
    {
        var zander = await Users.UpsertAsync(new User { UserName = "zander", LastName = "Zander", FirstName = "Ida", SalesNumber = "V2" });
        // Adler carries a delete date, which keeps him out of the sales-number list but not out of
        // GetAllAsync.
        await Users.UpsertAsync(new User { UserName = "adler", LastName = "Adler", FirstName = "Tom", SalesNumber = "V1", DeleteDate = DateTime.Now });
        await Users.UpsertAsync(new User { UserName = "berger", LastName = "Berger", SalesNumber = "" });

        zander.Note = "Filiale Mitte";
        // Upserting the same instance again edits the stored user instead of adding a fourth.
        await Users.UpsertAsync(zander);

        var all = await Users.GetAllAsync();
        // Users come back ordered by last name, the deleted Adler included.
        Assert.Equal(["Adler", "Berger", "Zander"], all.Select(u => u.LastName));
        Assert.Equal("Filiale Mitte", all[2].Note);
        // Only Zander is offered, because Adler is deleted and Berger has an empty sales number;
        // the value joins first and last name, giving "Ida Zander".
        Assert.Equal([new KeyValuePair<string, string>("V2", "Ida Zander")], await Users.GetUserSalesNumbersAsync());

        // Two refreshes of the user list that overlap leave each user listed once. Off the test's
        // scheduler, each answer finishes its refresh on this thread, one after the other, as on
        // the UI thread.
        var held = new HeldUserList();
        var list = new UserViewModel(held);
        await Task.Run(async () =>
        {
            // Both LoadAsync calls start before any answer exists, so each has added its pending
            // request to held.Requests before the ForEach below answers them.
            var refreshes = Task.WhenAll(list.LoadAsync(), list.LoadAsync());
            // Each request is answered with the same three users, so two full answers arrive for
            // one list.
            held.Requests.ForEach(request => request.SetResult(all));
            await refreshes;
        });
        // Three entries despite two answers of three users each.
        Assert.Equal(3, list.Users.Count);
    }

    [Fact]
    public async Task Upsert_RefusesBlankOrTakenUserNameSalesNumberAndAccessToken()
    {
        await Users.UpsertAsync(new User { UserName = "mmuster", SalesNumber = "V1", AccessToken = "token-1" });

        // Each case breaks one rule: a blank user name, the taken name "mmuster", the taken sales
        // number V1 and the taken access token.
        User[] refused =
        [
            new() { UserName = " " },
            new() { UserName = "mmuster" },
            new() { UserName = "other1", SalesNumber = "V1" },
            new() { UserName = "other2", AccessToken = "token-1" },
        ];
        foreach (var user in refused)
            await Assert.ThrowsAsync<ArgumentException>(() => Users.UpsertAsync(user));
        // None of the refused users was stored.
        Assert.Single(await Users.GetAllAsync());
    }

    [Fact]
    public async Task GetByAccessToken_FindsOnlyActiveUsers()
    {
        await Users.UpsertAsync(new User { UserName = "aktiv", AccessToken = "a" });
        await Users.UpsertAsync(new User { UserName = "gesperrt", AccessToken = "b", IsLocked = true });
        await Users.UpsertAsync(new User { UserName = "geloescht", AccessToken = "c", DeleteDate = DateTime.Now });
        // A user with an empty token can be stored, yet looking up the empty token still finds
        // nobody.
        await Users.UpsertAsync(new User { UserName = "ohne", AccessToken = "" });

        Assert.Equal("aktiv", (await Users.GetByAccessTokenAsync("a"))!.UserName);
        Assert.Null(await Users.GetByAccessTokenAsync("b"));
        Assert.Null(await Users.GetByAccessTokenAsync("c"));
        Assert.Null(await Users.GetByAccessTokenAsync(""));
    }

    /// <summary>Answers list requests only when the test does, as a slow server does.</summary>
    private sealed class HeldUserList : IUserService
    {
        /// <summary>
        /// One pending source per GetAllAsync call, in call order; completing a source releases the
        /// caller waiting on it.
        /// </summary>
        public readonly List<TaskCompletionSource<IReadOnlyList<User>>> Requests = [];
        public Task<IReadOnlyList<User>> GetAllAsync()
        {
            Requests.Add(new TaskCompletionSource<IReadOnlyList<User>>());
            return Requests[^1].Task;
        }
        public Task<User?> GetByIdAsync(Guid id) => throw new NotSupportedException();
        public Task<User?> GetByAccessTokenAsync(string accessToken) => throw new NotSupportedException();
        public Task<User> UpsertAsync(User user) => throw new NotSupportedException();
        public Task<bool> IsUserNameUniqueAsync(string userName, Guid? excludeUserId = null) => throw new NotSupportedException();
        public Task<bool> IsSalesNumberUniqueAsync(string salesNumber, Guid? excludeUserId = null) => throw new NotSupportedException();
        public Task<IReadOnlyList<KeyValuePair<string, string>>> GetUserSalesNumbersAsync() => throw new NotSupportedException();
    }
}
