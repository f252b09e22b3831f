/*
 * Declares three immutable row records, each pairing text fields (the date kept as a string) with
 * the Contract they describe, and all implementing IContractRow.
 */
using SelreTia.Common.Models;

namespace SelreTia.Models
{
    /// <summary>
    /// BonusAmount stays decimal, the only field in these rows that is not text.
    /// </summary>
    public record ProvisionDetailRow(
        string ContractName,
        string MobileNumber,
        string ProvisionType,
        decimal BonusAmount,
        string ContractDate,
        Contract Contract
    ) : IContractRow;

    public record ContractDetailRow(
        string ContractName,
        string MobileNumber,
        string ContractType,
        string ContractDate,
        Contract Contract
    ) : IContractRow;

    public record DeviceDetailRow(
        string ContractName,
        string DeviceDescription,
        string ContractType,
        string ContractDate,
        Contract Contract
    ) : IContractRow;
}
