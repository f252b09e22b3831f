using Microsoft.EntityFrameworkCore;
using SelreTia.Data.Interfaces;
using SelreTia.Common.Models;
using System.Threading;
using System.Threading.Tasks;

namespace SelreTia.Data.Repositories
{
    /// <summary>
    /// Each method creates its own context from the factory, so reads return entities that are no
    /// longer tracked.
    /// </summary>
    public class UserRepository : IUserRepository
    {
        private readonly IDbContextFactory<AppDbContext> _factory;

        public UserRepository(IDbContextFactory<AppDbContext> factory)
        {
            _factory = factory;
        }

        /// <summary>
        /// Haalt alle gebruikers op uit database
        /// </summary>
        /// <param name="ct"></param>
        /// <returns>Lijst met alle gebruikers</returns>
        public async Task<IReadOnlyList<User>> GetAllAsync(CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);
            return await db.User
                .AsNoTracking()
                .OrderBy(u => u.LastName)
                .ThenBy(u => u.FirstName)
                .ToListAsync(ct);
        }

        /// <summary>
        /// Haalt gebruiker op basis van ID uit database
        /// </summary>
        /// <param name="id"></param>
        /// <param name="ct"></param>
        /// <returns>Gebruiker</returns>
        public async Task<User?> GetByIdAsync(Guid id, CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);
            return await db.User.FirstOrDefaultAsync(u => u.UniqueIdentifier == id, ct);
        }

        /// <summary>
        /// Voegt gebruiker toe aan database of werkt bestaande gebruiker bij
        /// </summary>
        /// <param name="user"></param>
        /// <param name="ct"></param>
        /// <returns>Gebruiker</returns>
        public async Task<User?> UpsertAsync(User user, CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);
            // An existing row is overwritten with every property of the passed object, including
            // values the caller left at their defaults.
            if (await db.User.AnyAsync(u => u.UniqueIdentifier == user.UniqueIdentifier, ct))
            {
                db.User.Update(user);
            }
            else
            {
                // An empty key counts as new and gets a fresh Guid, so the returned object carries
                // the assigned key.
                if (user.UniqueIdentifier == Guid.Empty)
                {
                    user.UniqueIdentifier = Guid.NewGuid();
                }
                await db.User.AddAsync(user, ct);
            }

            await db.SaveChangesAsync(ct);
            // Returns the passed object, not a fresh read, and never null even though the
            // signature allows it.
            return user;
        }

        /// <summary>
        /// Controleert of gebruikersnaam uniek is
        /// </summary>
        /// <param name="userName"></param>
        /// <param name="excludeUserId"></param>
        /// <param name="ct"></param>
        /// <returns>True als gebruikersnaam uniek is, anders false</returns>
        public async Task<bool> IsUserNameUniqueAsync(string userName, Guid? excludeUserId = null, CancellationToken ct = default)
        {
            // An empty user name counts as not unique, unlike sales number and access token below,
            // where empty counts as unique.
            if (string.IsNullOrEmpty(userName))
            {
                return false;
            }
            await using var db = await _factory.CreateDbContextAsync(ct);
            // Compared in SQL, so case sensitivity depends on the column collation.
            var query = db.User.Where(u => u.UserName == userName);
            if (excludeUserId.HasValue)
            {
                // excludeUserId lets an edited user keep its own value without a clash.
                query = query.Where(u => u.UniqueIdentifier != excludeUserId.Value);
            }
            var exists = await query.AnyAsync(ct);
            return !exists;
        }

        /// <summary>
        /// Controleert of sales nummer uniek is
        /// </summary>
        /// <param name="salesNumber"></param>
        /// <param name="excludeUserId"></param>
        /// <param name="ct"></param>
        /// <returns>True als sales nummer uniek is, anders false</returns>
        public async Task<bool> IsSalesNumberUniqueAsync(string salesNumber, Guid? excludeUserId = null, CancellationToken ct = default)
        {
            if (string.IsNullOrEmpty(salesNumber))
            {
                return true; // Sales number is optioneel
            }
            await using var db = await _factory.CreateDbContextAsync(ct);
            var query = db.User.Where(u => u.SalesNumber == salesNumber);
            if (excludeUserId.HasValue)
            {
                query = query.Where(u => u.UniqueIdentifier != excludeUserId.Value);
            }
            var exists = await query.AnyAsync(ct);
            return !exists;
        }

        /// <summary>
        /// Controleert of access token uniek is
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="excludeUserId"></param>
        /// <param name="ct"></param>
        /// <returns>True als access token uniek is, anders false</returns>
        public async Task<bool> IsAccessTokenUniqueAsync(string accessToken, Guid? excludeUserId = null, CancellationToken ct = default)
        {
            if (string.IsNullOrEmpty(accessToken))
            {
                return true; // Access token is optioneel
            }
            await using var db = await _factory.CreateDbContextAsync(ct);
            var query = db.User.Where(u => u.AccessToken == accessToken);
            if (excludeUserId.HasValue)
            {
                query = query.Where(u => u.UniqueIdentifier != excludeUserId.Value);
            }
            var exists = await query.AnyAsync(ct);
            return !exists;
        }

        /// <summary>
        /// Haalt actieve, niet-geblokkeerde gebruiker op basis van access token uit database
        /// </summary>
        /// <param name="accessToken"></param>
        /// <param name="ct"></param>
        /// <returns>Gebruiker</returns>
        public async Task<User?> GetByAccessTokenAsync(string accessToken, CancellationToken ct = default)
        {
            // Blank or whitespace tokens are refused before any query, so users stored without a
            // token cannot be matched.
            if (string.IsNullOrWhiteSpace(accessToken))
            {
                return null;
            }
            await using var db = await _factory.CreateDbContextAsync(ct);
            // Locked or deleted users give null, the same result as an unknown token.
            return await db.User
                .FirstOrDefaultAsync(u => u.AccessToken == accessToken
                                       && !u.IsLocked
                                       && u.DeleteDate == null, ct);
        }

        /// <summary>
        /// Haalt de verkoopnummers met naam op van alle niet-verwijderde gebruikers met een verkoopnummer
        /// </summary>
        /// <param name="ct"></param>
        /// <returns>Lijst met verkoopnummers</returns>
        public async Task<IReadOnlyList<KeyValuePair<string, string>>> GetUserSalesNumbersAsync(CancellationToken ct = default)
        {
            await using var db = await _factory.CreateDbContextAsync(ct);
            return await db.User
                .AsNoTracking()
                .Where(u => !string.IsNullOrEmpty(u.SalesNumber) && u.DeleteDate == null)
                .OrderBy(u => u.LastName)
                .ThenBy(u => u.FirstName)
                .Select(u => new KeyValuePair<string, string>(u.SalesNumber!, $"{u.FirstName} {u.LastName}"))
                .ToListAsync(ct);
        }
    }
}
