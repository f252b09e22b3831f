namespace SelreTia.UI.Models.OCR;

using System.Text.RegularExpressions;

/// <summary>
/// Repairs amounts whose Euro sign was read as a trailing digit.
/// </summary>
internal static class PrintedEuroSign
{
    /// <summary>
    /// Width of the digits and of characters without an own width entry.
    /// </summary>
    private const int DefaultWidth = 556;

    /// <summary>
    /// Width of the Euro sign.
    /// </summary>
    private const int EuroSignWidth = 611;

    /// <summary>
    /// Relative glyph widths per character, in units where a digit is 556.
    /// </summary>
    private static readonly Dictionary<char, int> CharWidths = BuildCharWidths();

    private static readonly Regex TariffLabel = new(
        "^(?:Ziel)?tarif:?$",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    /// <summary>
    /// An amount followed by punctuation that may be the trailing remains of a misread Euro sign.
    /// </summary>
    private static readonly Regex AmountWithSign = new(
        @"^(?<amount>\d+(?:\.\d+)?)[,:;&]+$",
        RegexOptions.Compiled);

    /// <summary>
    /// Drops the last digit of the amount in a tariff row when the width of the amount's
    /// box fits the amount with a Euro sign better; a no-op for all other rows.
    /// </summary>
    public static void Repair(List<OcrDataEntity> row)
    {
        // Needs a label, at least one more word and the amount.
        if (row.Count < 3)
            return;

        // the rightmost word is the amount
        var lastIndex = 0;
        for (var i = 1; i < row.Count; i++)
        {
            if (row[i].X1 > row[lastIndex].X1)
                lastIndex = i;
        }

        var last = row[lastIndex];
        var match = AmountWithSign.Match(last.Text.Trim());
        if (!match.Success || !row.Any(w => w.X1 < last.X1 && TariffLabel.IsMatch(w.Text.Trim())))
            return;

        var others = row.Where((_, i) => i != lastIndex).ToList();
        // Comparing the summed nominal widths of the other words with their summed box widths
        // converts the amount's box width into nominal units.
        var otherWidth = others.Sum(w => Width(w.Text.Trim()));
        var otherBoxes = others.Sum(w => w.X2 - w.X1);

        // too little neighbouring text gives no reliable scale estimate
        if (otherWidth < 2000 || otherBoxes <= 0)
            return;

        var scale = (double)(last.X2 - last.X1) * otherWidth / otherBoxes;

        // the last digit may be a misread Euro sign; the amount box tells the candidates apart
        var digits = match.Groups["amount"].Value;
        var resolved = digits;
        // Only when at least two digits precede the punctuation is dropping the last one
        // considered.
        var core = digits[..^1];
        if (core.Length > 0 && char.IsDigit(core[^1]))
        {
            var withSign = Width(core) + EuroSignWidth;
            var complete = Width(digits) + EuroSignWidth;
            // Example: "125," gives 1112+611=1723 without the last digit and 1668+611=2279 with
            // it; a scaled box width of 1800 is closer to 1723, so the text becomes "12".
            if (Math.Abs(scale - withSign) < Math.Abs(scale - complete))
                resolved = core;
        }

        // The trailing punctuation is always removed, even when the digits are kept.
        last.Text = resolved;
        // OcrDataEntity is a struct, so the changed copy must be written back into the list.
        row[lastIndex] = last;
    }

    private static int Width(string text) =>
        text.Sum(c => CharWidths.GetValueOrDefault(c, DefaultWidth));

    /// <summary>
    /// Character widths per group of characters.
    /// </summary>
    private static Dictionary<char, int> BuildCharWidths()
    {
        var widths = new Dictionary<char, int>();
        (string Chars, int Width)[] groups =
        [
            ("0123456789abdeghnopquäöüL", DefaultWidth),
            ("ckvsxyzJ", 500),
            (".,:;/!ftI", 278),
            ("ijl", 222),
            ("r-()", 333),
            ("mM", 833),
            ("wCDHNRUÜ", 722),
            ("ABEKPSVXYÄ&", 667),
            ("FTZß", EuroSignWidth),
            ("GOQÖ", 778),
            ("W", 944)
        ];

        foreach (var (chars, width) in groups)
        {
            foreach (var c in chars)
                widths[c] = width;
        }

        return widths;
    }
}
