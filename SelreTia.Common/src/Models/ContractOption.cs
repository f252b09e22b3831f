namespace SelreTia.Common.Models;

// Enumeration of contract options; purpose is mark addtional contract details which are clickable in bonus dashboard.
public enum ContractOption
{
    /// <summary>
    /// Each value equals its ContractType value, so casting between the two enums keeps the same
    /// contract kind.
    /// </summary>
    Onlineschutz = ContractType.Onlineschutz,
    O2TV = ContractType.O2TV
}
