/*
 * Stores settings as rows of a key-value table reached through an injected context factory, with a
 * static in-memory cache in front of reads. Each key is the scope prefix joined to an enum member
 * name. Plain values sit under the shared scope; encrypted values sit under a scope that adds the
 * Windows user name and are protected with the current user's Windows data-protection key.
 * Synchronous wrappers block on the async methods, and each call opens and disposes its own
 * context. The factory must be set before the first read or write, and typed helpers convert to
 * and from the string column, returning fallback values when parsing fails.
 */
using System.Collections.Concurrent;
using System.Globalization;
using System.Text;
using Microsoft.EntityFrameworkCore;
using SelreTia.Common.Models;
using System.Runtime.Versioning;
using System.Security.Cryptography;

namespace SelreTia.Data.Helper
{
    /// <summary>
    /// ProtectedData, used below, works only on Windows; this attribute tells the platform analyzer
    /// so.
    /// </summary>
    [SupportedOSPlatform("windows")]
    public abstract class DbKeyValueHelperBase
    {
        /// <summary>
        /// Enum names form the stored key strings, for example "SelreTia.ImportPath", so renaming
        /// a member orphans its existing row.
        /// </summary>
        public enum Keys
        {
            /// <summary>
            /// Only member names enter the stored key, so reordering or inserting members leaves
            /// existing rows reachable.
            /// </summary>
            ImportPath,
            BackupPath,
            GoogleMailAddress,
            GoogleMailNewerThanDays,
            GoogleMailMaxMessageNumber,
            ContractExtensionMonthTime,
            InactivityCounterIsActive,
            FritzBoxMonitoringIsActive,
            InactivityCountSeconds,
            InactivityCountdownDisplayThreshold,
            NotCountableTarifs,
            ZipCityStreetsUrl,
            ZipCityStreetsETag,
            IgnoreProfileManager,
            SelectedLargeLanguageModel,
            FenrotecServerAddress,
            FenrotecEmail,
            FenrotecPassword,
            FenrotecTenant,
            SenderId,
            VatRate,
            MobileJwtSecret,
            MobileWebServerIsActive,
            LocalLlmModelPath,
            EvaluationIgnoreProfileManager,
            ScanRelayUrl,
        }

        // Cache to store frequently accessed key-value pairs
        private static readonly ConcurrentDictionary<string, string> _cache = new();
        /// <summary>
        /// Static, so all derived instances share one factory; it stays null until
        /// SetDbContextFactory runs, and CreateDbContext throws before then.
        /// </summary>
        private static IDbContextFactory<AppDbContext> _factory;

        /// <summary>
        /// Serves both as the key prefix and as the Scope column of plain rows.
        /// </summary>
        protected const string SettingsScope = "SelreTia";

        /// <summary>
        /// Sets the factory that produces a live <see cref="AppDbContext"/>.
        /// Must be called once during startup, before any settings are read
        /// or written.
        /// </summary>
        public static void SetDbContextFactory(IDbContextFactory<AppDbContext> factory)
        {
            // A later call replaces the factory but keeps every cached value.
            _factory = factory;
        }

        /// <summary>
        /// Each call returns a new context, which the calling method disposes.
        /// </summary>
        protected virtual AppDbContext CreateDbContext() => _factory.CreateDbContext();

        /// <summary>
        /// GetAwaiter().GetResult() blocks the caller and rethrows the original exception rather
        /// than an AggregateException; ConfigureAwait(false) inside keeps continuations off the
        /// caller's context.
        /// </summary>
        protected void SetStringValue(Keys key, string value) =>
            SetStringValueAsync(key, value).GetAwaiter().GetResult();

        protected async Task SetStringValueAsync(Keys key, string value)
        {
            // Example: Keys.ImportPath becomes "SelreTia.ImportPath".
            var keyString = $"{SettingsScope}.{key}";
            using var context = CreateDbContext();
            // Matching on scope as well as key keeps this row separate from the encrypted row with
            // the same key under the user scope.
            var item = await context.KeyValue
                .FirstOrDefaultAsync(kv => kv.Key == keyString && kv.Scope == SettingsScope)
                .ConfigureAwait(false);

            if (item != null)
            {
                item.Value = value;
                item.LastUpdated = DateTime.UtcNow;
                item.UpdateDate = DateTime.UtcNow;
            }
            else
            {
                item = new KeyValue
                {
                    Key = keyString,
                    Value = value,
                    Scope = SettingsScope,
                    LastUpdated = DateTime.UtcNow,
                    CreateDate = DateTime.UtcNow,
                    UpdateDate = DateTime.UtcNow
                };
                context.KeyValue.Add(item);
            }

            await context.SaveChangesAsync().ConfigureAwait(false);
            // The cache changes only after the save succeeds, so an exception leaves the old
            // cached value in place.
            _cache.AddOrUpdate(keyString, value, (_, _) => value);
        }

        protected string GetStringValue(Keys key) =>
            GetStringValueAsync(key).GetAwaiter().GetResult();

        protected async Task<string> GetStringValueAsync(Keys key)
        {
            var keyString = $"{SettingsScope}.{key}";

            // Only non-null values are ever cached, so a missing key queries the database on every
            // call.
            if (_cache.TryGetValue(keyString, out var cachedValue))
                return cachedValue;

            using var context = CreateDbContext();
            var keyValue = await context.KeyValue
                .FirstOrDefaultAsync(kv => kv.Key == keyString && kv.Scope == SettingsScope)
                .ConfigureAwait(false);

            // TryAdd keeps any entry a concurrent write has already placed in the cache.
            if (keyValue?.Value != null)
                _cache.TryAdd(keyString, keyValue.Value);

            return keyValue?.Value;
        }

        protected void SetIntValue(Keys key, int value)
        {
            SetStringValue(key, value.ToString());
        }

        protected int GetIntValue(Keys key)
        {
            var stringValue = GetStringValue(key);
            // -1 doubles as the marker for a missing or non-numeric row, e.g. "abc" reads as -1.
            return int.TryParse(stringValue, out var value) ? value : -1;
        }

        protected void SetBoolValue(Keys key, bool value) => SetStringValue(key, value.ToString());
        /// <summary>
        /// False unless the text parses as true; bool.TryParse ignores case, so "True" written by
        /// ToString reads back as true.
        /// </summary>
        protected bool GetBoolValue(Keys key) => bool.TryParse(GetStringValue(key), out var v) && v;

        protected void SetDoubleValue(Keys key, double value)
        {
            // Invariant culture keeps the text portable across cultures, e.g. 0.5 is always stored
            // as "0.5".
            SetStringValue(key, value.ToString(CultureInfo.InvariantCulture));
        }

        protected double GetDoubleValue(Keys key)
        {
            var stringValue = GetStringValue(key);
            // A missing or unparseable row reads as 0.0.
            return double.TryParse(stringValue, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : 0.0;
        }

        protected void SaveSettings(Keys key, string value) => SetStringValue(key, value);

        /// <summary>
        /// Maps a missing row to "", so callers only need to test for empty.
        /// </summary>
        protected string LoadSettings(Keys key) => GetStringValue(key) ?? string.Empty;

        protected static void ClearCache()
        {
            // Clears plain and decrypted entries alike, so the next reads query the database.
            _cache.Clear();
        }

        /// <summary>
        /// For a Windows user name U this is "SelreTia.U"; it is evaluated on each access.
        /// </summary>
        private static string UserScope => $"{SettingsScope}.{Environment.UserName}";

        protected void SetEncryptedValue(Keys key, string value) =>
            SetEncryptedValueAsync(key, value).GetAwaiter().GetResult();

        protected async Task SetEncryptedValueAsync(Keys key, string value)
        {
            var keyString = $"{SettingsScope}.{key}";
            // Encryption happens before the context opens; an empty value is stored as an empty
            // string without encryption.
            var encryptedBase64 = Encrypt(value);

            using var context = CreateDbContext();
            var item = await context.KeyValue
                .FirstOrDefaultAsync(kv => kv.Key == keyString && kv.Scope == UserScope)
                .ConfigureAwait(false);

            if (item != null)
            {
                item.Value = encryptedBase64;
                item.LastUpdated = DateTime.UtcNow;
                item.UpdateDate = DateTime.UtcNow;
            }
            else
            {
                item = new KeyValue
                {
                    Key = keyString,
                    Value = encryptedBase64,
                    Scope = UserScope,
                    LastUpdated = DateTime.UtcNow,
                    CreateDate = DateTime.UtcNow,
                    UpdateDate = DateTime.UtcNow
                };
                context.KeyValue.Add(item);
            }

            await context.SaveChangesAsync().ConfigureAwait(false);
            // Example: "SelreTia.U:SelreTia.FenrotecPassword", which cannot collide with a plain
            // cache key. The cache holds the plaintext, not the ciphertext.
            var cacheKey = $"{UserScope}:{keyString}";
            _cache.AddOrUpdate(cacheKey, value, (_, _) => value);
        }

        protected string GetEncryptedValue(Keys key) =>
            GetEncryptedValueAsync(key).GetAwaiter().GetResult();

        protected async Task<string> GetEncryptedValueAsync(Keys key)
        {
            var keyString = $"{SettingsScope}.{key}";
            var cacheKey = $"{UserScope}:{keyString}";

            // A cache hit returns plaintext without decrypting.
            if (_cache.TryGetValue(cacheKey, out var cachedValue))
                return cachedValue;

            using var context = CreateDbContext();
            var keyValue = await context.KeyValue
                .FirstOrDefaultAsync(kv => kv.Key == keyString && kv.Scope == UserScope)
                .ConfigureAwait(false);

            if (keyValue != null)
            {
                // Decrypt returns "" for an empty row, which is cached and returned without the
                // legacy lookup, and null when Base64 decoding or unprotecting fails, which leads
                // to the legacy lookup.
                var decrypted = Decrypt(keyValue.Value);
                if (decrypted != null)
                {
                    _cache.TryAdd(cacheKey, decrypted);
                    return decrypted;
                }
            }

            // Fall back to legacy plaintext row written under the global scope, then lazily encrypt it.
            var legacyEntry = await context.KeyValue
                .FirstOrDefaultAsync(kv => kv.Key == keyString && kv.Scope == SettingsScope)
                .ConfigureAwait(false);
            // Only a non-empty legacy value migrates. It is written encrypted through a separate
            // context, replacing any undecryptable user row, and then this context blanks the
            // legacy row, so the next read finds the encrypted row.
            if (legacyEntry?.Value is { Length: > 0 } plainText)
            {
                await SetEncryptedValueAsync(key, plainText).ConfigureAwait(false);
                // Clear the legacy plaintext row after migration
                legacyEntry.Value = "";
                legacyEntry.LastUpdated = DateTime.UtcNow;
                legacyEntry.UpdateDate = DateTime.UtcNow;
                await context.SaveChangesAsync().ConfigureAwait(false);
                return plainText;
            }

            // Null results are not cached, so each such call runs both queries again.
            return null;
        }

        private static string Encrypt(string plainText)
        {
            if (string.IsNullOrEmpty(plainText)) return "";
            var plainBytes = Encoding.UTF8.GetBytes(plainText);
            // CurrentUser scope means only the same Windows account can unprotect the bytes; no
            // extra entropy is supplied.
            var encryptedBytes = ProtectedData.Protect(plainBytes, null, DataProtectionScope.CurrentUser);
            return Convert.ToBase64String(encryptedBytes);
        }

        private static string Decrypt(string encryptedBase64)
        {
            // An empty input maps back to "", mirroring Encrypt.
            if (string.IsNullOrEmpty(encryptedBase64)) return "";
            try
            {
                var encryptedBytes = Convert.FromBase64String(encryptedBase64);
                var plainBytes = ProtectedData.Unprotect(encryptedBytes, null, DataProtectionScope.CurrentUser);
                return Encoding.UTF8.GetString(plainBytes);
            }
            catch (CryptographicException)
            {
                return null; // Row is not decryptable; caller falls back to the legacy row
            }
            catch (FormatException)
            {
                return null; // Row is not decryptable; caller falls back to the legacy row
            }
        }
    }
}
