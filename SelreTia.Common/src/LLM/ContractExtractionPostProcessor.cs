using System.Globalization;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using SelreTia.Common.Helper;

namespace SelreTia.Common.LLM;

/// <summary>
/// Normalizes raw extraction output into the canonical form expected by
/// importing services: dates as yyyy-MM-dd, street and housenumber as separate
/// fields, zip and city as separate fields, VVL class without blanks.
///
/// Operates on the extraction object's JSON string and on the document text:
/// the extraction object is plain JSON, so normalization does not require any
/// dependency on a specific agent framework type.
///
/// Address, name and labeled table values are taken from the document where it
/// states them unambiguously, because the model confuses fields such as last
/// name and first name.
/// </summary>
public static class ContractExtractionPostProcessor
{
    private static readonly string[] DateFormats =
    [
        "yyyy-MM-dd",
        "dd.MM.yyyy", "d.M.yyyy", "dd.MM.yy", "d.M.yy",
        "dd-MMM-yy", "d-MMM-yy", "dd-MMM-yyyy", "d-MMM-yyyy",
        "dd/MM/yyyy", "d/M/yyyy", "dd/MM/yy",
        "dd MMM yyyy", "d. MMMM yyyy", "dd. MMMM yyyy", "d. MMM yyyy"
    ];

    // First match wins, so the invariant culture (English month names) comes first.
    private static readonly CultureInfo[] DateCultures =
    [
        CultureInfo.InvariantCulture,
        CultureInfo.GetCultureInfo("de-DE")
    ];

    private static readonly Regex NumericDate =
        new(@"^(?<day>\d{1,2})[.\-/ ]{1,3}(?<month>\d{1,2})[.\-/ ]{1,3}(?<year>\d{2}|\d{4})$",
            RegexOptions.Compiled);

    /// <summary>
    /// The street must end in a non-digit, and the house number may carry a letter and a range, as
    /// in "12a", "12-14" or "3 / 5".
    /// </summary>
    private static readonly Regex StreetWithNumber = new(
        @"^(?<street>.*\D)\s+(?<number>\d{1,4}\s?[A-Za-z]?(?:\s?[-/]\s?\d{1,4}\s?[A-Za-z]?)?)$",
        RegexOptions.Compiled);

    private static readonly Regex ZipWithCity =
        new(@"^(?<zip>\d{5})\s+(?<city>\D.*)$", RegexOptions.Compiled);

    /// <summary>
    /// The lookbehind and lookahead keep the class from being part of a longer word or number, as
    /// in "XVL3" or "VVL12".
    /// </summary>
    private static readonly Regex ProvisionClass = new(
        @"(?<![A-Za-z])(?:VVL|VWL|WVL|WWL|VL|WL)\s?(?<class>[1-7])(?!\d)",
        RegexOptions.Compiled);

    // Document dates as they stand in a form: day first, the month as figures, a four- or
    // two-digit year. A stamp date runs day-month-year: "06.05.18" is 6 May.
    private static readonly Regex HeaderDate = new(
        @"(?<![\d.,])(?:0?[1-9]|[12]\d|3[01])[.,](?:0?[1-9]|1[0-2])[.,](?:(?:19|20)\d{2}|\d{2})(?!\d)(?![.,]\d)",
        RegexOptions.Compiled);

    /// <summary>
    /// The "5" is replaced only after "Mobile", "UL" or "Unlimited" and a blank, and only before a
    /// blank, "(" or the end of the value.
    /// </summary>
    private static readonly Regex TariffSizeFive =
        new(@"(?<=\b(?:Mobile|UL|Unlimited)\s)5(?=\s|\(|$)", RegexOptions.Compiled);

    // Columns of a table line: within a value words are separated by one or two blanks
    // (such as "Free  unlimited"); a gap of at least three blanks separates the columns.
    private static readonly Regex LineSegment = new(@"\S+(?:\s{1,2}\S+)*", RegexOptions.Compiled);

    private static readonly Regex Salutation = new(
        @"^(?<salutation>Herrn?|Frau|Firma)(?:\s+(?<name>\S.*))?$",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    private static readonly string[] NameParticles =
    [
        "von", "vom", "van", "zu", "zum", "zur", "de", "der", "den", "di", "da", "du",
        "la", "le", "ter", "ten"
    ];

    private static readonly HashSet<string> LabelWords =
    [
        .. ContractExtractionPrompt.Fields.Select(f => Simplify(f.Name)),
        "name", "adresse", "anschrift", "datum", "nummer", "rufnummer", "mobilfunkrufnummer",
        "festnetzrufnummer", "zusatzpacks", "laufzeit", "zieltarif", "endgeratetyp",
        "aktivierungsdatum", "subscription"
    ];

    private static readonly LabeledField[] LabeledFields =
    [
        new("Tarif", @"Tarif\s*/\s*Ziel\s?tarif|Tarif", value => value, MultiLine: true),
        new("Vertragsdetails", @"Vertrags\s?details|Zusatz-?\s?Packs", value => value,
            MultiLine: true, OnlyFromLabel: true),
        new("DurchgefuehrtVon", @"(?:\S{1,4}\s+)?durch\s?gef\S*\s+von", NormalizePerformedBy),
        new("Vertragslaufzeit", @"(?:Neue\s+)?(?:Vertrags\s?)?laufzeit", value =>
        {
            // The lookahead rejects a number that goes on as a time, a list or a decimal ("12:30",
            // "24,5", "24.5"). The number only counts when it ends there.
            Match months = Regex.Match(value, @"^(?<months>\d{1,3})(?![\d:,]|\.\d)");
            return months != null && months.Success ? NormalizeContractTerm(months.Groups["months"].Value) : null;
        }, ClearIfEmpty: true),
        new("Mobil", @"Mobilfunk\s?rufnummer", value => CompactNumber(value, 6, 16),
            OnlyFromLabel: true),
        new("Festnetznummer", @"Festnetz\s?rufnummer", value =>
            Regex.Matches(value, @"\d").Count < 6 ? null : Regex.Replace(value, @"\s*/\s*", "/"),
            RestOfLine: true, OnlyFromLabel: true),
        new("Vertragsbeginn", @"(?:Neuer\s+)?Vertrags\s?beginn|Aktivierungsdatum",
            FormatDate),
        new("Bestaetigungsdatum", @"Best[äa]tigungsdatum", FormatDate, OnlyFromLabel: true),
        new("Endgerät", @"Endger[äa]te?typ", value =>
            Regex.Replace(Regex.Replace(value, @"^[A-Z]:\s*", string.Empty), @"\s*,\s*", " "),
            OnlyFromLabel: true),
        new("Artikelnummer", @"Artikelnummer", value => value, OnlyFromLabel: true),
        new("SubscriptionID", @"(?:\S{1,4}\s+)?Subscription\s?ID",
            value => CompactNumber(value, 6, 16)),
        new("Vertragsverlaengerungsdatum", @"Vertrags\s?verl[äa]ngerungsdatum", FormatDate)
    ];

    /// <summary>
    /// Normalizes the raw extraction JSON. The original JSON is returned
    /// unchanged if it cannot be parsed.
    /// The document text is used to find addressing information and further
    /// values the document states unambiguously. When no document text is
    /// given, only the JSON is normalized.
    /// </summary>
    public static string Process(string json, string? documentText = null)
    {
        JsonNode root;
        try
        {
            // Parsing the literal "null" returns null. The type check below then returns the input
            // unchanged.
            root = JsonNode.Parse(json)!;
        }
        catch (JsonException)
        {
            return json;
        }

        if (root is not JsonObject obj)
            return json;

        // Placeholder answers, which models produce if they do not want to leave
        // fields empty despite instructions
        foreach (string name in obj.Select(p => p.Key).ToList())
        {
            string? text = GetString(obj, name);
            if (text is null)
                continue;
            // Also useless is a value that repeats the field name itself, or an empty string.
            if (string.IsNullOrWhiteSpace(text) ||
                LabelWords.Contains(Simplify(text)))
            {
                obj[name] = null;
            }
        }

        // Dates in the prompt's date format (yyyy-MM-dd)
        foreach (ExtractionField field in ContractExtractionPrompt.Fields.Where(f => f.IsDate))
        {
            string? value = GetString(obj, field.Name);
            if (value is null)
                continue;
            string? normalized = FormatDate(value);
            // An unparseable date yields null here, so a date field that does not parse is cleared
            // rather than kept in its raw form.
            obj[field.Name] = normalized!;
        }

        // Contract term as plain months ("24 Monate" does happen)
        string? term = GetString(obj, "Vertragslaufzeit");
        if (term is not null)
            obj["Vertragslaufzeit"] = NormalizeContractTerm(term);

        // Performed by in the canonical 5--8 digit employee number format: the document
        // separates the number with blanks. Anything that is not an employee number after
        // removing the blanks does not belong in this field.
        string? performedBy = GetString(obj, "DurchgefuehrtVon");
        if (performedBy is not null)
            obj["DurchgefuehrtVon"] = NormalizePerformedBy(performedBy);

        // Provision class as the umbrella category (VVL1--VVL7): deviating spellings ("VWL 3")
        // or a tariff code ending in "_VVL3" are brought to that form, anything else is cleared.
        string? provision = GetString(obj, "Provisionsklasse");
        if (provision is not null)
        {
            Match match = ProvisionClass.Match(provision);
            obj["Provisionsklasse"] = match.Success ? $"VVL{match.Groups["class"].Value}" : null;
        }

        // These splits run before the document values are merged. Values from the document are
        // already split and are not passed through here again.
        SplitStreetAndNumber(obj);
        SplitZipAndCity(obj);
        SplitFirstAndLastName(obj);
        CompactPhoneNumber(obj);

        // Values the document states unambiguously replace the model's answers
        if (documentText is not null)
        {
            foreach (KeyValuePair<string, string?> field in ExtractFromDocument(documentText))
            {
                // Document values overwrite the model's answers, including null values. A company
                // block, for example, clears Vorname this way.
                obj[field.Key] = field.Value;
            }

            // This check runs after the merge, so it also drops a start date that came from a
            // labeled document value.
            DropInventedContractStart(obj, documentText);
        }

        // A tariff size read as "5" after the tariff name is the size "S"
        FixTariffSize(obj);

        // UnsafeRelaxedJsonEscaping: the documents hold German characters, and the default
        // encoder escapes every non-ASCII character ("\u00fc"). Unescaped UTF-8 is the proper one.
        return obj.ToJsonString(new JsonSerializerOptions
        {
            Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping
        });
    }

    /// <summary>
    /// Extracts the document date, addressing information, labeled table values
    /// and the provision class from the document text. A value is only given
    /// where the document states it unambiguously.
    /// </summary>
    public static IReadOnlyDictionary<string, string?> ExtractFromDocument(string? documentText)
    {
        JsonObject block = [];
        TakeDateFromHeader(block, documentText);
        TakeAddressFromDocument(block, documentText);
        TakeLabeledFieldsFromDocument(block, documentText);
        TakeProvisionClassFromDocument(block, documentText);

        // Only strings or null are ever stored in the block, so GetValue<string> does not meet
        // another type.
        return block.ToDictionary(p => p.Key, p => p.Value?.GetValue<string>());
    }

    /// <summary>
    /// Parses a date as it appears in the document: region date syntax
    /// ("dd.MM.yyyy", "dd-MMM-yy" etc.) or ISO format. DateOnly receives a
    /// date without time zone, which is correct: the document date is a
    /// calendar date, not a point in time.
    /// </summary>
    public static bool TryParseDate(string value, out DateOnly date)
    {
        // Runs of blanks are collapsed to one, because the formats allow exactly one blank.
        string normalized = Regex.Replace(value.Trim(), @"\s+", " ");

        // A comma between digits is a misread dot ("06,05.18" = 06.05.18)
        normalized = Regex.Replace(normalized, @"(?<=\d),(?=\d)", ".");

        // A zero in front of the month name is no part of the date: "23-0Jun-13" is a 23rd of June
        normalized = Regex.Replace(normalized, @"(?<=\d-)0(?=[A-Za-z]{3}-)", string.Empty);

        // Numeric dates with mixed or doubled separators are brought to one form
        Match numeric = NumericDate.Match(normalized);
        if (numeric.Success)
        {
            // Example: "6 / 5 / 18" becomes "6.5.18", which the format "d.M.yy" accepts.
            normalized = $"{numeric.Groups["day"].Value}.{numeric.Groups["month"].Value}." +
                         $"{numeric.Groups["year"].Value}";
        }

        foreach (CultureInfo culture in DateCultures)
        {
            // Two-digit years follow the culture calendar's two-digit year rule.
            if (DateOnly.TryParseExact(normalized, DateFormats, culture,
                    DateTimeStyles.None, out date))
            {
                return true;
            }
        }

        // TryParseExact already sets date to default on failure. The assignment makes the out
        // value explicit on this path.
        date = default;
        return false;
    }

    private static void SplitStreetAndNumber(JsonObject root)
    {
        string? street = GetString(root, "Strasse");
        if (street is null)
            return;

        Match match = StreetWithNumber.Match(street.Trim());
        if (!match.Success)
            return;

        root["Strasse"] = match.Groups["street"].Value.Trim();
        root["Hausnummer"] = match.Groups["number"].Value.Trim();
    }

    private static void SplitZipAndCity(JsonObject root)
    {
        string? place = GetString(root, "Ort");
        if (place is null)
            return;

        Match match = ZipWithCity.Match(place.Trim());
        if (!match.Success)
            return;

        root["Ort"] = match.Groups["city"].Value.Trim();
        // A PLZ the model gave separately is kept, and only the city is taken from Ort.
        if (string.IsNullOrWhiteSpace(GetString(root, "PLZ")))
            root["PLZ"] = match.Groups["zip"].Value;
    }

    // Mobile number as the importing services expect it: without blanks, slashes, dashes
    // and parentheses (<see cref="CompactNumber"/>). An answer that is no number after
    // compacting stays as it is.
    private static void CompactPhoneNumber(JsonObject root)
    {
        string? mobile = GetString(root, "Mobil");
        if (mobile is null)
            return;

        string? compacted = CompactNumber(mobile, 6, 16);
        if (compacted is not null)
            root["Mobil"] = compacted;
    }

    private static void SplitFirstAndLastName(JsonObject root)
    {
        string? first = GetString(root, "Vorname")?.Trim();
        string? lastName = GetString(root, "Nachname")?.Trim();
        // Both names are needed to detect one inside the other.
        if (string.IsNullOrEmpty(first) || string.IsNullOrEmpty(lastName))
            return;

        // The model puts the full name into Vorname and may still keep the last name
        // separately. Removes the surname from Vorname, if it occurs at the end of the Vorname string.
        Match lastNameAtEnd = Regex.Match(first,
            $@"^(?<first>.+?)\s+{Regex.Escape(lastName)}$", RegexOptions.IgnoreCase);
        if (lastNameAtEnd.Success)
        {
            // Vorname keeps the model's spelling up to the surname. Nachname is left unchanged.
            root["Vorname"] = lastNameAtEnd.Groups["first"].Value;
            return;
        }

        // Removes the first name from Nachname, if it occurs at the beginning of the Nachname string.
        Match firstAtStart = Regex.Match(lastName,
            $@"^{Regex.Escape(first)}\s+(?<last>.+)$", RegexOptions.IgnoreCase);
        if (firstAtStart.Success)
            root["Nachname"] = firstAtStart.Groups["last"].Value;
    }

    /// <summary>
    /// Provision class from the lines of the document that name the provision class
    /// (compared with tolerance for OCR errors): taken only when these lines hold
    /// exactly one class, spelling variants (VV6, WWL1) count as that one.
    /// </summary>
    private static void TakeProvisionClassFromDocument(JsonObject root, string documentText)
    {
        // The 0.85 similarity lets OCR-damaged spellings of "Provisionsklasse" still select the
        // line.
        List<string> classes = documentText.Split('\n')
            .Where(line =>
                StringSimilarityHelper.ContainsSimilar(line, "Provisionsklasse", 0.85d))
            .SelectMany(line => ProvisionClass.Matches(line))
            .Select(match => match.Groups["class"].Value)
            .Distinct()
            .ToList();

        // Classes from several lines that disagree, or no class at all, leave the model's answer
        // in place.
        if (classes.Count == 1)
            root["Provisionsklasse"] = "VVL" + classes[0];
    }

    /// <summary>
    /// The document date stands in the first lines of the document. It is only
    /// taken when exactly one date is found there.
    /// </summary>
    private static void TakeDateFromHeader(JsonObject root, string documentText)
    {
        List<string> dates = documentText.Split('\n')
            .Take(3)
            .SelectMany(line => HeaderDate.Matches(line))
            .Select(match => match.Value)
            .Distinct()
            .ToList();
        // A date that matches the pattern but is not a real calendar date, such as "31.02.18",
        // fails FormatDate and is not taken.
        if (dates.Count == 1 && FormatDate(dates[0]) is { } normalized)
        {
            root["Dokumentdatum"] = normalized;
        }
    }

    /// <summary>
    /// Takes the customer's address from the document address block: salutation
    /// plus name, street and housenumber, zip and city on the lines below in the
    /// same column. A document without such a block is searched for a block
    /// without salutation. The address is only taken when exactly one block is found.
    /// </summary>
    private static void TakeAddressFromDocument(JsonObject root, string documentText)
    {
        string[] lines = documentText.Split('\n');
        // AddressBlock is a record, so the same block found twice counts as one. Only genuinely
        // different blocks make the result ambiguous.
        List<AddressBlock> blocks = [.. FindAddressBlocks(lines).Distinct()];
        if (blocks.Count == 0)
            blocks = [.. FindAddressBlocksWithoutSalutation(lines).Distinct()];
        if (blocks.Count != 1)
            return;
        AddressBlock block = blocks[0];
        // A block without salutation sets Anrede to null.
        root["Anrede"] = block.Salutation;
        root["Strasse"] = block.Street;
        root["Hausnummer"] = block.Number;
        root["PLZ"] = block.Zip;
        root["Ort"] = block.City;
        TakeNameFromAddress(root, block);
    }

    private static IEnumerable<AddressBlock> FindAddressBlocks(string[] lines)
    {
        for (int i = 0; i < lines.Length; i++)
        {
            foreach (Match segment in LineSegment.Matches(lines[i]))
            {
                Match salutation = Salutation.Match(segment.Value);
                if (!salutation.Success)
                    continue;

                // The salutation need not be alone in its cell: several columns may stand
                // side by side. The lines below carry one value per column; only the value
                // aligned with the salutation belongs to the address.
                List<string> values = [];
                if (salutation.Groups["name"].Success)
                    values.Add(salutation.Groups["name"].Value);
                // At most five lines below the salutation are read.
                for (int next = i + 1; next < lines.Length && next <= i + 5; next++)
                {
                    Match aligned = LineSegment.Matches(lines[next])
                        .FirstOrDefault(m => Math.Abs(m.Index - segment.Index) <= 2);
                    if (aligned is null)
                    {
                        // A line without a value in this column is skipped as long as no more
                        // than the name has been found; after that it ends the block.
                        if (values.Count > (salutation.Groups["name"].Success ? 1 : 0))
                            break;
                        continue;
                    }
                    values.Add(aligned.Value);
                    // The zip and city line ends the block
                    if (ZipWithCity.IsMatch(aligned.Value))
                        break;
                }

                int zipIndex = values.FindIndex(ZipWithCity.IsMatch);
                // The zip line must be the third or fourth value: one or two name lines, then the
                // street line, then zip and city. Any other layout is not taken as an address.
                if (zipIndex < 2 || zipIndex > 3)
                    continue;

                Match street = StreetWithNumber.Match(values[zipIndex - 1]);
                if (!street.Success)
                    continue;
                Match place = ZipWithCity.Match(values[zipIndex]);

                // "Herrn" and any other form count as "Herr"
                string normalizedSalutation = salutation.Groups["salutation"].Value.ToLowerInvariant() switch
                {
                    "frau" => "Frau",
                    "firma" => "Firma",
                    _ => "Herr"
                };
                yield return new AddressBlock(normalizedSalutation,
                    Regex.Replace(string.Join(" ", values.Take(zipIndex - 1)), @"\s+", " ").Trim(),
                    street.Groups["street"].Value.Trim(), street.Groups["number"].Value.Trim(),
                    place.Groups["zip"].Value, place.Groups["city"].Value.Trim());
            }
        }
    }

    /// <summary>
    /// Address block without salutation line: the name stands alone on the line
    /// above street and housenumber, which stand above zip and city, all in the
    /// same column. The line above the name holds nothing in that column, and the
    /// name consists of letters only.
    /// </summary>
    private static IEnumerable<AddressBlock> FindAddressBlocksWithoutSalutation(string[] lines)
    {
        // A negative line index yields null, so a name on the first or second line counts as
        // having nothing above it.
        Match? At(int line, int column) =>
            line >= 0 ? LineSegment.Matches(lines[line]).FirstOrDefault(m => Math.Abs(m.Index - column) <= 2) : null;

        // Starting at 2 guarantees that the street and name lines exist above the zip line.
        for (int i = 2; i < lines.Length; i++)
        {
            foreach (Match segment in LineSegment.Matches(lines[i]))
            {
                Match place = ZipWithCity.Match(segment.Value);
                Match street = At(i - 1, segment.Index) is { } streetSegment
                    ? StreetWithNumber.Match(streetSegment.Value) : Match.Empty;
                Match? name = At(i - 2, segment.Index);
                if (!place.Success || !street.Success || name is null ||
                    !Regex.IsMatch(name.Value, @"^\p{L}[\p{L}.'\- ]*$") ||
                    At(i - 3, segment.Index) is not null)
                {
                    continue;
                }

                yield return new AddressBlock(null, Regex.Replace(name.Value, @"\s+", " ").Trim(),
                    street.Groups["street"].Value.Trim(), street.Groups["number"].Value.Trim(),
                    place.Groups["zip"].Value, place.Groups["city"].Value.Trim());
            }
        }
    }

    /// <summary>
    /// Splits the name of an address block: a company name stays whole in
    /// Nachname, otherwise the last word with its name particles is the
    /// surname and the words before it are the first name.
    /// </summary>
    private static void TakeNameFromAddress(JsonObject root, AddressBlock block)
    {
        string name = block.Name;
        if (block.Salutation == "Firma")
        {
            // A company name from the model that is part of the block's name stays;
            // the first name stays empty.
            string? current = GetString(root, "Nachname")?.Trim();
            // The comparison ignores case. "Muster GmbH" from the model stays when the block reads
            // "Muster GmbH & Co KG".
            if (string.IsNullOrEmpty(current) || !name.Contains(current, StringComparison.OrdinalIgnoreCase))
                root["Nachname"] = name;
            root["Vorname"] = null;
            return;
        }

        string[] words = name.Split(' ');
        // A single-word name gives no split, and the model's names stay as they are.
        if (words.Length < 2)
            return;

        // The surname begins at the first of the name particles in front of the last word
        // ("von", "van der")
        int start = words.Length - 1;
        // The condition start > 1 keeps at least one word for the first name. For example, "Anna
        // von der Heide" gives Vorname "Anna" and Nachname "von der Heide".
        while (start > 1 && NameParticles.Contains(words[start - 1], StringComparer.OrdinalIgnoreCase))
            start--;

        root["Vorname"] = string.Join(" ", words[..start]);
        root["Nachname"] = string.Join(" ", words[start..]);
    }

    /// <summary>
    /// Tariff, contract details, mobile and landline numbers, dates and further
    /// values from their labels in the document: take only when every value found
    /// for a label converts and all of them agree — several columns with different
    /// contents may not get mixed up.
    /// </summary>
    private static void TakeLabeledFieldsFromDocument(JsonObject root, string documentText)
    {
        string[] lines = documentText.Split('\n');
        foreach (LabeledField field in LabeledFields)
        {
            List<string> values = [.. FindLabeledValues(lines, field)];
            List<string?> found = [.. values
                .Where(v => v.Length > 0)
                .Select(field.Convert)];

            if (found.Count > 0)
            {
                // A single agreeing, readable reading settles the label; readings that
                // differ or do not convert leave the field to the model.
                if (found.All(v => v is not null) && found.Distinct().Count() == 1)
                {
                    root[field.Field] = found[0]!;
                    continue;
                }
            }

            // No value in the document: a field taken only from its label is cleared,
            // as is a field cleared when empty whose label stands there without a value.
            if (found.Count == 0 &&
                (field.OnlyFromLabel || (field.ClearIfEmpty && values.Count > 0)))
            {
                root[field.Field] = null;
            }
        }
    }

    /// <summary>
    /// Values of a label in every line: the value inline after the label
    /// ("Label: value"), or the next segment of the label's line (the rest of the
    /// line for RestOfLine fields), continued by aligned lines below for
    /// MultiLine fields. A label without a following segment gives an empty value.
    /// </summary>
    private static IEnumerable<string> FindLabeledValues(string[] lines, LabeledField field)
    {
        for (int i = 0; i < lines.Length; i++)
        {
            MatchCollection segments = LineSegment.Matches(lines[i]);
            for (int column = 0; column < segments.Count; column++)
            {
                string value;
                int valueColumn;
                Match inline = field.LabelWithValue.Match(segments[column].Value);
                if (inline.Success)
                {
                    value = inline.Groups["value"].Value;
                    valueColumn = segments[column].Index + inline.Groups["value"].Index;
                }
                else if (field.Label.IsMatch(segments[column].Value))
                {
                    // A label ending its line reports an empty value. That empty value lets
                    // ClearIfEmpty tell "label without value" apart from "no label".
                    if (column + 1 >= segments.Count)
                    {
                        yield return string.Empty;
                        continue;
                    }
                    value = field.RestOfLine
                        ? string.Join(" ", segments.Skip(column + 1).Select(m => m.Value))
                        : segments[column + 1].Value;
                    // A value column is known even for RestOfLine fields, but only MultiLine
                    // fields use it.
                    valueColumn = segments[column + 1].Index;
                }
                else
                {
                    continue;
                }

                if (field.MultiLine)
                {
                    // A continuation line must start within two characters of the value column.
                    // The value spans at most six further lines.
                    for (int next = i + 1; next < lines.Length && next <= i + 6; next++)
                    {
                        MatchCollection continuation = LineSegment.Matches(lines[next]);
                        if (continuation.Count == 0 ||
                            Math.Abs(continuation[0].Index - valueColumn) > 2)
                        {
                            break;
                        }
                        value += " " + continuation[0].Value;
                    }
                }

                // A trailing comma or semicolon from the next column is removed from the value.
                yield return value.Trim().TrimEnd(',', ';').TrimEnd();
            }
        }
    }

    /// <summary>
    /// A start date is invented whenever the document has no word for it
    /// ("beginn", "aktivierung"): the extraction model then supplies another
    /// date of the form. Wherever the document shows no word for a start date,
    /// the value cannot be trusted.
    /// </summary>
    private static void DropInventedContractStart(JsonObject root, string documentText)
    {
        if (GetString(root, "Vertragsbeginn") is not null &&
            !Regex.IsMatch(documentText, "beginn|aktivierung", RegexOptions.IgnoreCase))
        {
            root["Vertragsbeginn"] = null;
        }
    }

    private static string? FormatDate(string value) =>
        TryParseDate(value, out DateOnly date) ? date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : null;

    /// <summary>
    /// Umlauts are folded and everything but ASCII letters is dropped, so "Vertrags-Beginn:"
    /// compares as "vertragsbeginn".
    /// </summary>
    private static string Simplify(string value) =>
        new(
            value.ToLowerInvariant()
                .Replace("ä", "a").Replace("ö", "o").Replace("ü", "u").Replace("ß", "ss")
            .Where(char.IsAsciiLetter)
            .ToArray());

    /// <summary>
    /// The "Durchgeführt von" column holds the employee number of the sales agent, the blanks
    /// inside are only its column-like print. A value that is not 5 to 8 digits is not one.
    /// </summary>
    private static string? NormalizePerformedBy(string value)
    {
        string compacted = Regex.Replace(value, @"\s", string.Empty);
        // Example: "12 345 67" becomes "1234567", which is accepted. Four or nine digits are
        // rejected.
        return Regex.IsMatch(compacted, @"^\d{5,8}$") ? compacted : null;
    }

    /// <summary>
    /// A contract term is a number with an optional unit ("24", "24 Monate"), never the
    /// adjacent title block run in behind the column ("24 A. Erweiterter Datenschutz").
    /// </summary>
    private static string? NormalizeContractTerm(string value)
    {
        Match match = Regex.Match(value, @"^\s*(?<months>\d{1,3})\.?\s*(?:Monate?n?)?\.?\s*$",
            RegexOptions.IgnoreCase);
        // A term of zero is rejected, and leading zeros are dropped: "024 Monate" becomes "24".
        return match.Success && int.Parse(match.Groups["months"].Value, CultureInfo.InvariantCulture) > 0
            ? int.Parse(match.Groups["months"].Value, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture)
            : null;
    }

    private static string? CompactNumber(string value, int minDigits, int maxDigits)
    {
        // Blanks, slashes, hyphens and parentheses are removed. A leading "+" stays.
        string compacted = Regex.Replace(value, @"[\s/\-()]", string.Empty);
        // The doubled braces produce a literal quantifier. With 6 and 16, the pattern reads
        // "^\+?\d{6,16}$".
        return Regex.IsMatch(compacted, $@"^\+?\d{{{minDigits},{maxDigits}}}$") ? compacted : null;
    }

    private static void FixTariffSize(JsonObject root)
    {
        string? tariff = GetString(root, "Tarif");
        if (tariff is not null)
            root["Tarif"] = TariffSizeFive.Replace(tariff, "S");
    }

    private static string? GetString(JsonObject root, string name) =>
        root.TryGetPropertyValue(name, out JsonNode? node) && node is JsonValue value &&
        value.TryGetValue(out string? text)
            ? text
            : null;

    // A label in the document and how its value is converted: Label matches a segment
    // that holds only the label, LabelWithValue a segment "Label: value".
    private sealed record LabeledField(
        string Field,
        string LabelPattern,
        Func<string, string?> Convert,
        bool MultiLine = false,
        bool RestOfLine = false,
        bool ClearIfEmpty = false,
        bool OnlyFromLabel = false)
    {
        public Regex Label { get; } = new(
            $@"^(?:{LabelPattern})[^\p{{L}}\d]*$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        public Regex LabelWithValue { get; } = new(
            $@"^(?:{LabelPattern})\s*[:*]+\s*(?<value>[\p{{L}}\d(+].*)$",
            RegexOptions.IgnoreCase | RegexOptions.Compiled);
    }

    private sealed record AddressBlock(
        string? Salutation,
        string Name,
        string Street,
        string Number,
        string Zip,
        string City);
}
