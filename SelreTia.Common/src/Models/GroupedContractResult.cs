/*
 * Plain result row that pairs a StartDate with five integer counts, one per contract category,
 * with no logic or change notification of its own.
 */
using System;

namespace SelreTia.Common.Models;

public class GroupedContractResult
{
    public DateOnly StartDate { get; set; }
    public int CountContractTypeMobilfunk { get; set; }
    public int CountContractTypeMobilfunkNotCountable { get; set; }
    public int CountContractTypeDSL { get; set; }
    public int CountContractTypeVVL { get; set; }
    public int CountContractTypeMyHandy { get; set; }
}
