/*
 * Builds a lookup from five-digit postal code to the sets of city names and street names seen with
 * it, read from streets.csv in a SelreTia folder under the user's local application data. Instance
 * creates the lookup lazily under a lock. When an earlier build found no file but the file exists
 * now, it builds again, so a file placed later is picked up on the next access. Once a build has
 * read the file, the instance is kept and later edits to the file are not read.
 */
using System.IO;

namespace SelreTia.Common.Singletons;

public class ZipCityStreets
{
    private static readonly object LockObj = new();
    private static ZipCityStreets _instance;
    private static string _streetCsvPath;
    private static bool _isInitialized = false;

    public static ZipCityStreets Instance
    {
        get
        {
            lock (LockObj)
            {
                // On the first access _streetCsvPath is still null, but the _instance == null test
                // short-circuits before File.Exists sees it.
                if (_instance == null ||
                    (!_isInitialized && File.Exists(_streetCsvPath)))
                {
                    _instance = Initialize();
                }

                return _instance;
            }
        }
    }

    private static ZipCityStreets Initialize()
    {
        _streetCsvPath = Path.Combine(
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "SelreTia"),
            "streets.csv");
        var result = new ZipCityStreets();
        if (!File.Exists(_streetCsvPath))
        {
            // Leaving the flag false is what lets Instance try again once the file appears.
            _isInitialized = false;
            return result;
        }

        // Skips the header line. Columns are street, zip and city, split on plain commas, so
        // quoted fields are not supported. A line with fewer fields, such as a blank one, is skipped.
        var cityStreets = File.ReadAllLines(_streetCsvPath).Skip(1).Select(x => x.Split(','))
            .Where(x => x.Length >= 3).ToList();

        foreach (var cityStreet in cityStreets)
        {
            // The CSV order street, zip, city is reordered into zip, city, street for
            // AddCityStreet; fields past the third are ignored.
            result.AddCityStreet(cityStreet[1], cityStreet[2], cityStreet[0]);
        }

        _isInitialized = true;
        return result;
    }

    /// <summary>
    /// Keys are the zip strings as read, compared case-sensitively; each entry collects every city
    /// and every street seen with that zip.
    /// </summary>
    public Dictionary<string, CityStreets> ZipCode { get; set; } = [];

    public void AddCityStreet(string zipCode, string city, string street)
    {
        // Only a value of exactly five characters that parses as an int is kept. For example 01067
        // is kept as the string key with its zero, while 1067 or 1067a is dropped. int.TryParse
        // also accepts a sign, so -1234 passes as well.
        if (zipCode.Length != 5 ||
            !int.TryParse(zipCode, out var integerValue))
            return;

        if (!ZipCode.ContainsKey(zipCode))
        {
            ZipCode.Add(zipCode, new CityStreets());
        }

        // Cities and streets are separate sets, so within one zip the lookup cannot tell which
        // street belongs to which city.
        if (!ZipCode[zipCode].Cities.Contains(city))
        {
            ZipCode[zipCode].Cities.Add(city);
        }

        if (!ZipCode[zipCode].Streets.Contains(street))
        {
            ZipCode[zipCode].Streets.Add(street);
        }
    }
}

public class CityStreets
{
    /// <summary>
    /// The default string comparer is case-sensitive, so Berlin and berlin are stored as two
    /// entries.
    /// </summary>
    public HashSet<string> Cities = [];
    public HashSet<string> Streets = [];
}
