using System.Collections.Generic;

namespace SelreTia.Common.Models
{
    /// <summary>
    /// Represents the total number of contracts of one contract type and a breakdown by the person who performed them.
    /// </summary>
    /// <remarks>This record is typically used to encapsulate statistics about contracts, such as the
    /// total count and the distribution of contracts per employee. It is suitable for reporting or analytics
    /// where both aggregate and detailed metrics are required.</remarks>
    /// <param name="Total">The total number of contracts.</param>
    /// <param name="ByPerformedBy">A dictionary with the performing employee as key and the corresponding contract count as value.</param>
    public record ContractTypeCount(int Total, Dictionary<string, int> ByPerformedBy)
    {
        /// <summary>
        /// Re-declared with init so the record can be copied with a "with" expression that changes
        /// only the total.
        /// </summary>
        public int Total { get; init; } = Total;
        public Dictionary<string, int> ByPerformedBy { get; init; } = ByPerformedBy;
        /// <summary>
        /// Always starts as an empty dictionary; it is not filled from the constructor arguments,
        /// so callers must populate it and keep it consistent with ByPerformedBy.
        /// </summary>
        public Dictionary<string, List<Contract>> ContractsByPerformedBy { get; init; } = new();
    }
}
