using SelreTia.Common.Models;

namespace SelreTia.Common.Interfaces
{
    /// <summary>
    /// Abstrakter Zugriff auf den persistierten <see cref="IgnoreProfileManager"/>.
    /// Kapselt das Lesen/Schreiben des ignoreprofile.json, sodass die Manager-Klasse
    /// selbst keine Datei-I/O und keine Plattformpfade kennen muss.
    /// </summary>
    public interface IIgnoreProfileStore
    {
        /// <summary>
        /// Load and Save are synchronous; implementations own the file, so the manager never
        /// handles paths.
        /// </summary>
        IgnoreProfileManager Load();
        void Save(IgnoreProfileManager manager);
    }
}
