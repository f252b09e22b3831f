namespace SelreTia.Common.LLM;

/// <summary>
/// Ein Feld, das die Vertragsextraktion erfragt. Der Name ist zugleich der JSON-Name, unter dem
/// der Import (ImportContractData) den Wert liest.
/// </summary>
public sealed record ExtractionField(string Name, string Description, bool IsDate = false);
