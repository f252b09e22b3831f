/*
 * Contract categories with implicit values 0 to 14; reordering shifts ContractOption's copied
 * values.
 */
namespace SelreTia.Common.Models;

public enum ContractType
{
    Mobilfunk,
    VVL,
    MyHandy,
    DSL,
    Handykauf,
    Versicherung,
    Onlineschutz,
    O2TV,
    Hardware,
    DSLVVL,
    OnlineschutzPlus,
    Prepaid,
    Sonderzubuchung,
    None,
    All
}
