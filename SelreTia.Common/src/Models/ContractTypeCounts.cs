namespace SelreTia.Common.Models
{
    /// <summary>
    /// Represents a collection of contract type counts for various telecommunications services.
    /// </summary>
    /// <remarks>Each property provides information for a distinct contract type, allowing applications to
    /// retrieve total counts and breakdowns by performed by individual user for each service category. All counts are
    /// read-only and reflect the state of the contracts at the time the object was created. This type is typically used
    /// for reporting, analytics, or operational monitoring across multiple service lines.</remarks>
    /// <param name="Mobilfunk">The number of existing Mobilfunk contracts and the employee specific breakdown of Mobilfunk contracts.</param>
    /// <param name="VVL">The number of existing VVL contracts and the employee specific breakdown of VVL contracts.</param>
    /// <param name="DSL">The number of existing DSL contracts and the employee specific breakdown of DSL contracts.</param>
    /// <param name="DSLVVL">The number of existing DSLVVL contracts and the employee specific breakdown of DSLVVL contracts.</param>
    /// <param name="MyHandy">The number of existing MyHandy contracts and the employee specific breakdown of MyHandy contracts.</param>
    /// <param name="Handykauf">The number of existing Handykauf contracts and the employee specific breakdown of Handykauf contracts.</param>
    /// <param name="Versicherung">The number of existing Versicherung contracts and the employee specific breakdown of Versicherung contracts.</param>
    /// <param name="Onlineschutz">The number of existing Onlineschutz contracts and the employee specific breakdown of Onlineschutz contracts.</param>
    /// <param name="OnlineschutzPlus">The number of existing OnlineschutzPlus contracts and the employee specific breakdown of OnlineschutzPlus contracts.</param>
    /// <param name="O2TV">The number of existing O2TV contracts and the employee specific breakdown of O2TV contracts.</param>
    /// <param name="Prepaid">The number of existing Prepaid contracts and the employee specific breakdown of Prepaid contracts.</param>
    public record ContractTypeCounts(ContractTypeCount Mobilfunk,
    ContractTypeCount VVL,
    ContractTypeCount DSL,
    ContractTypeCount DSLVVL,
    ContractTypeCount MyHandy,
    ContractTypeCount Handykauf,
    ContractTypeCount Versicherung,
    ContractTypeCount Onlineschutz,
    ContractTypeCount OnlineschutzPlus,
    ContractTypeCount O2TV,
    ContractTypeCount Prepaid);
}
