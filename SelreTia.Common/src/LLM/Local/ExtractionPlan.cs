namespace SelreTia.Common.LLM.Local;

/// <summary>
/// Ergebnis der Vorabprüfung: welche Felder der Dokumenttext bereits belegt, welche das
/// lokale Modell noch erfragen soll und welche Vertragsform erkannt wurde.
/// </summary>
public sealed record ExtractionPlan(
    IReadOnlyDictionary<string, string> Settled,
    IReadOnlyList<ExtractionField> OpenFields,
    ContractForm? Form);
