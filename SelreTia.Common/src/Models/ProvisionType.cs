/*
 * Provision tariffs, each tagged with a ContractTypeMapping attribute naming the ContractType it
 * belongs to. Explicit values start each contract group at its own block of ten, and later members
 * in that group count up by one from there. A group with more than ten members would run into the
 * next block's range.
 */
namespace SelreTia.Common.Models;

public enum ProvisionType
{
    /// <summary>
    /// Starting at 1 leaves 0, the default value, without a named member; VVL1 to VVL7 take 1 to 7.
    /// </summary>
    [ContractTypeMapping(ContractType.VVL)]
    VVL1 = 1,
    [ContractTypeMapping(ContractType.VVL)]
    VVL2,
    [ContractTypeMapping(ContractType.VVL)]
    VVL3,
    [ContractTypeMapping(ContractType.VVL)]
    VVL4,
    [ContractTypeMapping(ContractType.VVL)]
    VVL5,
    [ContractTypeMapping(ContractType.VVL)]
    VVL6,
    [ContractTypeMapping(ContractType.VVL)]
    VVL7,

    [ContractTypeMapping(ContractType.Versicherung)]
    HV20 = 10,
    [ContractTypeMapping(ContractType.Versicherung)]
    HV50,

    [ContractTypeMapping(ContractType.MyHandy)]
    MH15 = 20,
    [ContractTypeMapping(ContractType.MyHandy)]
    MH30,

    [ContractTypeMapping(ContractType.O2TV)]
    O2TV5 = 30,
    [ContractTypeMapping(ContractType.O2TV)]
    O2TV10,

    [ContractTypeMapping(ContractType.Onlineschutz)]
    OS5 = 40,
    [ContractTypeMapping(ContractType.Onlineschutz)]
    OS10,

    /// <summary>
    /// HomeS to HomeXXL take 50 to 54.
    /// </summary>
    [ContractTypeMapping(ContractType.DSL)]
    HomeS = 50,
    [ContractTypeMapping(ContractType.DSL)]
    HomeM,
    [ContractTypeMapping(ContractType.DSL)]
    HomeL,
    [ContractTypeMapping(ContractType.DSL)]
    HomeXL,
    [ContractTypeMapping(ContractType.DSL)]
    HomeXXL,

    /// <summary>
    /// P30 to P160 take the seven values 60 to 66.
    /// </summary>
    [ContractTypeMapping(ContractType.Mobilfunk)]
    P30 = 60,
    [ContractTypeMapping(ContractType.Mobilfunk)]
    P50,
    [ContractTypeMapping(ContractType.Mobilfunk)]
    P70,
    [ContractTypeMapping(ContractType.Mobilfunk)]
    P80,
    [ContractTypeMapping(ContractType.Mobilfunk)]
    P100,
    [ContractTypeMapping(ContractType.Mobilfunk)]
    P140,
    [ContractTypeMapping(ContractType.Mobilfunk)]
    P160,
    /// <summary>
    /// OSP12 is set to 70 explicitly; without it, it would continue from P160 as 67.
    /// </summary>
    [ContractTypeMapping(ContractType.OnlineschutzPlus)]
    OSP12 = 70,
    [ContractTypeMapping(ContractType.OnlineschutzPlus)]
    OSP24,

    /// <summary>
    /// Starting at 81 leaves 80 unused, so DSLVVLn equals 80 plus n, as VVLn equals n.
    /// </summary>
    [ContractTypeMapping(ContractType.DSLVVL)]
    DSLVVL1 = 81,
    [ContractTypeMapping(ContractType.DSLVVL)]
    DSLVVL2,
    [ContractTypeMapping(ContractType.DSLVVL)]
    DSLVVL3,
    [ContractTypeMapping(ContractType.DSLVVL)]
    DSLVVL4,
    [ContractTypeMapping(ContractType.DSLVVL)]
    DSLVVL5,
    [ContractTypeMapping(ContractType.DSLVVL)]
    DSLVVL6,
    [ContractTypeMapping(ContractType.DSLVVL)]
    DSLVVL7,

    /// <summary>
    /// PrepaidS to PrepaidL take 90 to 92.
    /// </summary>
    [ContractTypeMapping(ContractType.Prepaid)]
    PrepaidS = 90,
    [ContractTypeMapping(ContractType.Prepaid)]
    PrepaidM,
    [ContractTypeMapping(ContractType.Prepaid)]
    PrepaidL
}
