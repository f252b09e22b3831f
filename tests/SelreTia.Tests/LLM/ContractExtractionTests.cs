/*
 * Checks local contract extraction without running a model. Plan reads a layout text, recognises
 * the form, settles the fields it can read directly and leaves only the form's open fields for the
 * model. It also logs one row per call. The post-processor normalises a model answer, and values
 * read from the document win over the model's. Both tests share the extension-form text.
 */
using System.Text.Json.Nodes;
using SelreTia.Common.LLM;
using SelreTia.Common.LLM.Local;

namespace SelreTia.Tests.LLM;

public class ContractExtractionTests
{
    // Layout text as LayoutTextSerializer lays out an extension form: columns stand at their positions.
    private const string ExtensionForm = """
        Vertragsverlängerung                                        Datum: 12.03.2024

        Herrn Max Mustermann                       Kundennummer      4711
        Hauptstraße 12a
        10115 Berlin

        Mobilfunkrufnummer    0176 1234 5678
        Tarif                 O2 Mobile 5
        Vertragslaufzeit      24 Monate
        Aktivierungsdatum     15.03.2024
        Provisionsklasse      VWL 3
        Durchgeführt von      12 345 67
        """;

    [Fact]
    public void Plan_SettlesFieldsFromTheTextAndAsksTheModelOnlyForTheFormsOpenFields()
    {
        var plan = LocalContractExtractor.Plan(ExtensionForm);

        Assert.Equal("Vertragsverlängerung", plan.Form?.Name);
        // The date 12.03.2024 is settled in ISO form.
        Assert.Equal("2024-03-12", plan.Settled["Dokumentdatum"]);
        Assert.Equal("Mustermann", plan.Settled["Nachname"]);
        // "VWL 3" in the text is settled as "VVL3".
        Assert.Equal("VVL3", plan.Settled["Provisionsklasse"]);
        // Only these two extension fields are left for the model; everything else is settled or
        // not part of this form.
        Assert.Equal(["Vertragsverlaengerungsdatum", "SubscriptionID"], plan.OpenFields.Select(f => f.Name));

        // Each call leaves one log row, also on a machine without a registry.
        LocalExtractionLog.Append("Vertrag.pdf", "/models/NuExtract-1.5-tiny", plan, null, TimeSpan.FromSeconds(2), "Abbruch");
        Assert.StartsWith(";Vertrag.pdf;NuExtract-1.5-tiny;Vertragsverlängerung;",
            File.ReadLines(LocalExtractionLog.FilePath).Last()[19..]);

        // Without a recognised form the fields of extension forms are never asked.
        var noForm = LocalContractExtractor.Plan("Auftrag\nSubscription ID: 98765432");
        Assert.Null(noForm.Form);
        Assert.DoesNotContain(noForm.OpenFields, f => ContractForms.ExtensionOnlyFields.Contains(f.Name));
        Assert.Contains(noForm.OpenFields, f => f.Name == "Tarif");
    }

    [Fact]
    public void Process_NormalisesTheModelAnswerAndLetsTheDocumentWin()
    {
        var json = JsonNode.Parse(ContractExtractionPostProcessor.Process("""
            {"SubscriptionID": "", "Vertragsverlaengerungsdatum": "01.04.24", "Vorname": "Moritz",
             "Tarif": "O2 Mobile 5", "Vertragsbeginn": "31.02.2024", "Endgerät": "Endgerät"}
            """, ExtensionForm))!;

        // An empty value is dropped, as is a value that only repeats its field's name.
        Assert.Null(json["SubscriptionID"]);
        Assert.Null(json["Endgerät"]);
        Assert.Equal("2024-04-01", (string?)json["Vertragsverlaengerungsdatum"]);
        // 31.02.2024 is no valid date, and the result equals the document's activation date
        // 15.03.2024.
        Assert.Equal("2024-03-15", (string?)json["Vertragsbeginn"]);
        // The model's "Moritz" gives way to "Max" from the document.
        Assert.Equal("Max", (string?)json["Vorname"]);
        Assert.Equal("Hauptstraße", (string?)json["Strasse"]);
        // "Hauptstraße 12a" is split into street and house number.
        Assert.Equal("12a", (string?)json["Hausnummer"]);
        // Spaces are removed from the mobile number.
        Assert.Equal("017612345678", (string?)json["Mobil"]);
        // The tariff's trailing 5 comes out as the letter S.
        Assert.Equal("O2 Mobile S", (string?)json["Tarif"]);
        Assert.Equal("24", (string?)json["Vertragslaufzeit"]);
        // Spaces are removed from DurchgefuehrtVon.
        Assert.Equal("1234567", (string?)json["DurchgefuehrtVon"]);

        // A date written "6 / 5 / 18" is kept as 6 May 2018.
        var spaced = JsonNode.Parse(ContractExtractionPostProcessor.Process(
            """{"Vertragsverlaengerungsdatum": "6 / 5 / 18"}"""))!;
        Assert.Equal("2018-05-06", (string?)spaced["Vertragsverlaengerungsdatum"]);
    }
}
