using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace SelreTia.Common.LLM;

/// <summary>
/// Einzige Quelle des Extraktionsprompts für die Cloud- und die lokalen Modelle: Feldliste,
/// Systemprompt, JSON-Schema und die Eingabe für NuExtract.
/// </summary>
public static class ContractExtractionPrompt
{
    // Static fields start in file order: the options come before the schema that uses them.
    // Umlaute ("Endgerät") bleiben unmaskiert, wie sie das Modell lesen soll.
    private static readonly JsonSerializerOptions Compact = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    private static readonly JsonSerializerOptions Indented = new(Compact) { WriteIndented = true, IndentSize = 4 };

    /// <summary>
    /// Die Felder, die ImportContractData liest und das Vertragsformular füllt.
    /// </summary>
    public static IReadOnlyList<ExtractionField> Fields { get; } =
    [
        new("Dokumentdatum", "Datum des Dokuments", IsDate: true),
        new("Anrede", "Herr, Frau oder Firma"),
        new("Vorname", "Vorname des Kunden, bei einer Firma leer"),
        new("Nachname", "Nachname des Kunden oder Name der Firma"),
        new("Strasse", "Straße ohne Hausnummer"),
        new("Hausnummer", "Hausnummer mit Zusatz"),
        new("PLZ", "fünfstellige Postleitzahl"),
        new("Ort", "Ort ohne Postleitzahl"),
        new("Mobil", "Mobilfunkrufnummer des Vertrags, ohne Leerzeichen"),
        new("Festnetznummer", "Festnetzrufnummer des DSL-Anschlusses"),
        new("Tarif", "Tarif bzw. Zieltarif"),
        new("Vertragsdetails", "Zusatzpakete und Optionen des Vertrags"),
        new("Endgerät", "Endgerätetyp: Hersteller, Modell, Speicher, Farbe"),
        new("Artikelnummer", "Artikelnummer des Endgeräts"),
        new("Vertragsbeginn", "Vertragsbeginn oder Aktivierungsdatum", IsDate: true),
        new("Bestaetigungsdatum", "Bestätigungsdatum", IsDate: true),
        new("Vertragslaufzeit", "Vertragslaufzeit in Monaten, nur die Zahl"),
        new("Vertragsverlaengerungsdatum", "Datum der Vertragsverlängerung", IsDate: true),
        new("DurchgefuehrtVon", "Mitarbeiternummer unter \"Durchgeführt von\", 5 bis 8 Ziffern"),
        new("SubscriptionID", "Subscription-ID"),
        new("Provisionsklasse", "Provisionsklasse der Verlängerung, VVL1 bis VVL7")
    ];

    public static string SystemPrompt { get; } =
        "Du liest Vertragsformulare eines Mobilfunk- und Versicherungsshops aus. Die Eingabe ist der " +
        "per Texterkennung gelesene Text des Formulars: als Layouttext, in dem jede Spalte an ihrer " +
        "Position steht, oder als JSON-Liste der erkannten Wörter mit ihren Koordinaten.\n" +
        "Antworte nur mit einem JSON-Objekt, ohne Erklärung und ohne Markdown, mit genau diesen Feldern:\n" +
        string.Join("\n", Fields.Select(f => $"- {f.Name}: {f.Description}{(f.IsDate ? " (Datum als yyyy-MM-dd)" : "")}")) +
        "\nÜbernimm nur Werte, die im Dokument stehen. Steht ein Wert nicht im Dokument, setze null.";

    /// <summary>Schema aller Felder, jeder Wert ein Text oder null.</summary>
    public static string JsonSchema { get; } = BuildJsonSchema(Fields, false)!;

    public static string BuildUserMessage(string layoutText) => "Vertragsformular:\n" + layoutText;

    /// <summary>
    /// NuExtract bekommt statt einer Anweisung die Felder als Vorlage mit leeren Werten und
    /// danach den Text.
    /// </summary>
    public static string BuildNuExtractInput(string layoutText, IReadOnlyList<ExtractionField> fields)
    {
        var template = new JsonObject(fields.Select(f => KeyValuePair.Create(f.Name, (JsonNode?)"")));
        return $"### Template:\n{template.ToJsonString(Indented)}\n### Text:\n{layoutText}";
    }

    /// <summary>
    /// Schema eines Objekts mit genau den angegebenen Feldern; null, wenn kein Feld bleibt.
    /// NuExtract lässt ein fehlendes Feld leer statt null, daher dort nur Text.
    /// </summary>
    public static string? BuildJsonSchema(IReadOnlyList<ExtractionField> fields, bool nuExtract)
    {
        if (fields.Count == 0)
            return null;

        var properties = new JsonObject(fields.Select(f => KeyValuePair.Create(f.Name, (JsonNode?)new JsonObject
        {
            ["type"] = nuExtract ? "string" : new JsonArray("string", "null")
        })));
        return new JsonObject
        {
            ["type"] = "object",
            ["properties"] = properties,
            ["required"] = new JsonArray([.. fields.Select(f => (JsonNode?)f.Name)]),
            ["additionalProperties"] = false
        }.ToJsonString(Compact);
    }
}
