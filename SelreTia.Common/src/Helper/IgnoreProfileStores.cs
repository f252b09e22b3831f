namespace SelreTia.Common.Helper;

using SelreTia.Common.Interfaces;
using SelreTia.Common.Models;

/// <summary>
/// Provides configured <see cref="IIgnoreProfileStore"/> instances.
/// </summary>
public static class IgnoreProfileStores
{
    /// <summary>
    /// Gets a store that persists the AiOfferImporter ignore profiles through the key/value backend.
    /// </summary>
    public static IIgnoreProfileStore SelreTia { get; } = new KeyValueIgnoreProfileStore(
        load: () => KeyValueHelper.Instance.IgnoreProfileManager,
        save: manager => KeyValueHelper.Instance.IgnoreProfileManager = manager);

    /// <summary>
    /// Gets a store that persists the Evaluation ignore profiles through the key/value backend.
    /// </summary>
    public static IIgnoreProfileStore Evaluation { get; } = new KeyValueIgnoreProfileStore(
        load: () => KeyValueHelper.Instance.EvaluationIgnoreProfileManager,
        save: manager => KeyValueHelper.Instance.EvaluationIgnoreProfileManager = manager);

    /// <summary>
    /// Adapts a pair of delegates to the store interface; the delegates read
    /// KeyValueHelper.Instance on every call, so the backend must be set before the first Load or
    /// Save, not when this class is initialised.
    /// </summary>
    private sealed class KeyValueIgnoreProfileStore : IIgnoreProfileStore
    {
        private readonly Func<IgnoreProfileManager> load;
        private readonly Action<IgnoreProfileManager> save;

        public KeyValueIgnoreProfileStore(Func<IgnoreProfileManager> load, Action<IgnoreProfileManager> save)
        {
            this.load = load;
            this.save = save;
        }

        /// <summary>
        /// Each call deserializes afresh, so callers get a new manager instance rather than a
        /// shared cached one.
        /// </summary>
        public IgnoreProfileManager Load() => this.load();

        public void Save(IgnoreProfileManager manager) => this.save(manager);
    }
}
