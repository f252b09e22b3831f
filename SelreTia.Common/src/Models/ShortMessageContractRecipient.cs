namespace SelreTia.Common.Models;

/// <summary>
/// One SMS recipient per mobile number, taken from the latest contract with that number and its
/// customer.
/// </summary>
public class ShortMessageContractRecipient
{
    public int ContractId { get; set; }
    public int CustomerId { get; set; }
    public string Title { get; set; } = string.Empty;
    public string FirstName { get; set; } = string.Empty;
    public string LastName { get; set; } = string.Empty;
    public string Street { get; set; } = string.Empty;
    public string StreetNo { get; set; } = string.Empty;
    public string Zip { get; set; } = string.Empty;
    public string City { get; set; } = string.Empty;
    public string MobilNumber { get; set; } = string.Empty;

    public string FullName => $"{FirstName} {LastName}".Trim();

    /// <summary>
    /// The text the search box shows for the chosen recipient: name, number and address.
    /// </summary>
    public string DisplayText => $"{FullName} ({MobilNumber}) - {Street} {StreetNo}, {Zip} {City}";
}
