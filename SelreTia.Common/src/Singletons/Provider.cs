/*
 * Keeps a shared list of provider address records loaded from Provider.json in the application's
 * base directory, and writes the whole list back after each add or remove. Instance builds the
 * manager once under a lock, reading the file or starting with an empty list. Only that creation
 * step is locked; AddProvider, RemoveProvider and SaveChanges take no lock.
 */
using System.IO;
using System.Text.Json;

namespace SelreTia.Common.Singletons;

public class Provider
{
    public string CompanyName { get; set; }
    public string StreetOrDepartment { get; set; }
    public string Zip { get; set; }
    public string City { get; set; }
    public string Fax { get; set; }
}

public class ProviderManager
{
    private static readonly object LockObj = new();
    private static ProviderManager _instance;

    public List<Provider> Providers { get; private set; }
    /// <summary>
    /// Set when Instance first creates the manager; SaveChanges writes to this path.
    /// </summary>
    private static string _providerJsonPath;

    public static ProviderManager Instance
    {
        get
        {
            lock (LockObj)
            {
                if (_instance == null)
                {
                    _instance = new ProviderManager();
                    _providerJsonPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
                        "Provider.json");
                    // A missing file or a file holding the JSON literal null both give an empty
                    // list; invalid JSON throws out of the getter.
                    _instance.Providers = !File.Exists(_providerJsonPath)
                        ? []
                        : JsonSerializer.Deserialize<List<Provider>>(File.ReadAllText(_providerJsonPath)) ?? [];
                }

                return _instance;
            }
        }
    }

    public void AddProvider(Provider provider)
    {
        Providers.Add(provider);
        SaveChanges();
    }

    public void RemoveProvider(string companyName)
    {
        // Matches company names ignoring case and removes every match, so entries that differ only
        // in case go together; an entry whose CompanyName is null throws here.
        Providers.RemoveAll(p => p.CompanyName.Equals(companyName, StringComparison.OrdinalIgnoreCase));
        SaveChanges();
    }

    public void SaveChanges()
    {
        // Overwrites the file with the full, indented list on each call.
        var jsonString = JsonSerializer.Serialize(Providers, new JsonSerializerOptions { WriteIndented = true });
        File.WriteAllText(_providerJsonPath, jsonString);
    }
}
