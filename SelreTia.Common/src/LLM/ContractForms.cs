namespace SelreTia.Common.LLM;

/// <summary>
/// Die Vertragsformen, die der Import kennt, mit ihren Feldern.
/// </summary>
public static class ContractForms
{
    private static readonly string[] CommonFields =
    [
        "Dokumentdatum", "Anrede", "Vorname", "Nachname", "Strasse", "Hausnummer", "PLZ", "Ort",
        "Vertragsbeginn", "Bestaetigungsdatum", "Vertragslaufzeit", "DurchgefuehrtVon", "SubscriptionID"
    ];

    /// <summary>
    /// Dieselben Überschriften in derselben Reihenfolge wie ImportContractData.UpdateContractType,
    /// damit Form und Vertragsart übereinstimmen.
    /// </summary>
    private static readonly ContractForm[] Forms =
    [
        new("Mobilfunkauftrag", [.. CommonFields, "Mobil", "Tarif", "Vertragsdetails"]),
        new("My Handy", [.. CommonFields, "Endgerät", "Artikelnummer"]),
        new("DSL-Auftrag", [.. CommonFields, "Festnetznummer", "Tarif", "Vertragsdetails"]),
        new("Vertragsverlängerung",
            [.. CommonFields, "Mobil", "Tarif", "Vertragsdetails", "Provisionsklasse", "Vertragsverlaengerungsdatum"])
    ];

    /// <summary>Felder, die nur auf dem Formular einer Vertragsverlängerung stehen.</summary>
    public static IReadOnlySet<string> ExtensionOnlyFields { get; } =
        new HashSet<string> { "Provisionsklasse", "Vertragsverlaengerungsdatum" };

    /// <summary>Die erste Form, deren Überschrift im Text steht; null, wenn keine passt.</summary>
    public static ContractForm? Detect(string layoutText) =>
        Forms.FirstOrDefault(form => layoutText.Contains(form.Name, StringComparison.InvariantCultureIgnoreCase));
}
