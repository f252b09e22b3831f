using System.Runtime.Versioning;
using Microsoft.EntityFrameworkCore;
using SelreTia.Common.Helper;

namespace SelreTia.Data.Helper
{
    /// <summary>
    /// Übernimmt die Einstellungen, die frühere Versionen in der Registry (RegistryHelper) hielten,
    /// in die Tabelle KeyValue, in der Form, in der DbKeyValueHelper sie liest. Eine Einstellung,
    /// die dort schon eine Zeile hat, bleibt unberührt; so wird jede nur einmal übernommen.
    /// Registry und DPAPI gibt es nur unter Windows; anderswo gibt es nichts zu übernehmen.
    /// </summary>
    public static class RegistryMigrationHelper
    {
        private static IDbContextFactory<AppDbContext>? _factory;

        public static void SetFactory(IDbContextFactory<AppDbContext> factory)
        {
            _factory = factory;
        }

        /// <summary>
        /// App waits for this on the UI thread, so no await returns to the caller's context.
        /// </summary>
        public static async Task MigrateRegistryToDatabase()
        {
            if (!OperatingSystem.IsWindows() || _factory == null)
                return;

            var target = new DatabaseTarget(_factory);
            foreach (var (key, value) in new RegistrySource().ReadAll())
                await target.CopyAsync(key, value).ConfigureAwait(false);
        }

        /// <summary>
        /// Reads the raw registry values; RegistryHelper's getters would first write their defaults.
        /// </summary>
        [SupportedOSPlatform("windows")]
        private sealed class RegistrySource : RegistryHelperBase
        {
            public List<(string Key, string Value)> ReadAll() =>
                [.. Enum.GetValues<Keys>()
                    .Select(key => (Key: key.ToString(), Value: GetStringValue(key)))
                    .Where(entry => entry.Value != null)
                    .Select(entry => (entry.Key, entry.Value!))];
        }

        /// <summary>
        /// Writes through DbKeyValueHelperBase, so key names, scopes and encryption are the ones
        /// DbKeyValueHelper reads.
        /// </summary>
        [SupportedOSPlatform("windows")]
        private sealed class DatabaseTarget(IDbContextFactory<AppDbContext> factory) : DbKeyValueHelperBase
        {
            protected override AppDbContext CreateDbContext() => factory.CreateDbContext();

            public async Task CopyAsync(string name, string value)
            {
                var key = Enum.Parse<Keys>(name);
                // The registry kept the password in plain text; DbKeyValueHelper keeps it
                // DPAPI-encrypted per Windows user.
                if (key == Keys.FenrotecPassword)
                {
                    if (await GetEncryptedValueAsync(key).ConfigureAwait(false) == null)
                        await SetEncryptedValueAsync(key, value).ConfigureAwait(false);
                }
                else if (await GetStringValueAsync(key).ConfigureAwait(false) == null)
                {
                    await SetStringValueAsync(key, value).ConfigureAwait(false);
                }
            }
        }
    }
}
