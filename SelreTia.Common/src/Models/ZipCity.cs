/*
 * Pairs a zip code and a city and round-trips them through one string joined by a five-colon
 * separator.
 */
using System;

namespace SelreTia.Common.Models;

public class ZipCity
{
    public string Zip { get; set; }
    public string City { get; set; }
    
    public ZipCity(string zip, string city)
    {
        Zip = zip;
        City = city;
    }

    private static string _split = ":::::";
    
    public override string ToString()
    {
        return $"{Zip}{_split}{City}";
    }

    /// <summary>
    /// "12345:::::Town" splits into Zip "12345" and City "Town". Input without the separator, or
    /// with it more than once, becomes the Zip with an empty City. zipCity must not be null,
    /// because Split is called on it directly.
    /// </summary>
    public static ZipCity GetZipCity(string zipCity)
    {
        var parts = zipCity.Split(new string[] {_split}, StringSplitOptions.None);
        if (parts.Length != 2)
        {
            return new ZipCity(zipCity, "");
        }
        
        return new ZipCity(parts[0], parts[1]);
 }
}
