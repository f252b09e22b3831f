namespace SelreTia.Common.Models;

/// <summary>
/// One row of ZipCodes/zipcodes.de.csv: postcode, city, state and district.
/// </summary>
public class PostalCode
{
    public string Zip { get; }
    public string City { get; }
    public string State { get; }
    public string District { get; }

    public PostalCode(string zip, string city, string state, string district)
    {
        Zip = zip;
        City = city;
        State = state;
        District = district;
    }
}
