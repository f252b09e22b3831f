namespace SelreTia.UI.Models.OCR;

using System.Text;

/// <summary>
/// Options for <see cref="LayoutTextSerializer.Serialize"/>.
/// </summary>
public sealed class LayoutTextOptions
{
    /// <summary>
    /// Insert a blank line wherever the vertical gap between two rows is noticeably
    /// larger than a normal line spacing (e.g. the gap into a table).
    /// </summary>
    public bool SeparateBlocks { get; init; } = true;

    /// <summary>
    /// Mark every rendered row with its 1-based line number ("Lnnn" markers).
    /// </summary>
    public bool IncludeLineNumbers { get; init; }
}

/// <summary>
/// Reconstructs page layout from OCR word bounding boxes.
/// </summary>
/// <remarks>
/// Tesseract word confidence is tuned for plain text; for highlighted/colored/barcode
/// fields (amounts, reference numbers, barcodes) it is unreliable, so words are never
/// dropped based on confidence.
/// </remarks>
public static class LayoutTextSerializer
{
    private const double FallbackCharWidth = 18;

    /// <summary>
    /// Serializes OCR words back into position-preserving text: words are grouped into
    /// rows by vertical overlap and each row is left-padded to its column x position.
    /// </summary>
    public static string Serialize(IEnumerable<OcrDataEntity> words, LayoutTextOptions? options = null)
    {
        // Empty text and boxes of zero or negative width or height are dropped before any
        // statistics are taken.
        options ??= new LayoutTextOptions();

        var all = words
            .Where(w => !string.IsNullOrWhiteSpace(w.Text) && w.X2 > w.X1 && w.Y2 > w.Y1)
            .ToList();
        if (all.Count == 0)
            return string.Empty;

        // Column positions are in character units, measured from the leftmost word on the page
        // rather than from the image edge.
        var charWidth = EstimateCharWidth(all);
        var medianHeight = Median(all.Select(w => (double)(w.Y2 - w.Y1)));
        var minX = all.Min(w => w.X1);

        var rows = GroupIntoRows(all);

        // repair misread Euro signs before the word text is serialized
        foreach (var row in rows)
            PrintedEuroSign.Repair(row.Words);

        // Capacity allows for one blank separator line per row at most.
        var rendered = new List<string>(rows.Count * 2);
        Row? previous = null;
        foreach (var row in rows)
        {
            // A gap larger than the median word height starts a new block; for example, with
            // median height 30 a 45-unit gap inserts an empty line.
            if (options.SeparateBlocks && previous != null
                && row.Top - previous.Bottom > medianHeight)
                rendered.Add(string.Empty);

            rendered.Add(RenderRow(row, minX, charWidth));
            previous = row;
        }

        if (!options.IncludeLineNumbers)
            return string.Join(Environment.NewLine, rendered);

        // Zero-padding to the digit count of the row total keeps markers aligned, e.g. 120 rows
        // give L001 to L120.
        var lineNoWidth = rows.Count.ToString().Length;
        var sb = new StringBuilder();
        var lineNo = 0;
        foreach (var line in rendered)
        {
            // Blank block separators get no number, so line numbers count only rendered rows.
            if (line.Length == 0)
            {
                sb.AppendLine();
                continue;
            }

            lineNo++;
            sb.Append('L').Append(lineNo.ToString().PadLeft(lineNoWidth, '0')).Append(' ').AppendLine(line);
        }

        return sb.ToString().TrimEnd();
    }

    private static string RenderRow(Row row, int minX, double charWidth)
    {
        var sb = new StringBuilder();
        int? prevEnd = null;

        foreach (var word in row.Words.OrderBy(w => w.X1))
        {
            var column = (int)Math.Round((word.X1 - minX) / charWidth);

            // a word close to the previous one is joined by a single space instead of
            // being padded to its column
            if (prevEnd.HasValue && word.X1 - prevEnd.Value < 2 * charWidth)
                sb.Append(' ');
            else if (column > sb.Length)
                sb.Append(' ', column - sb.Length);
            else if (sb.Length > 0)
                sb.Append(' ');

            sb.Append(word.Text.Trim());
            prevEnd = word.X2;
        }

        return sb.ToString().TrimEnd();
    }

    /// <summary>
    /// Groups words into rows: sorted by vertical center, a new row starts once the
    /// center of a word moved beyond half of the row height.
    /// </summary>
    private static List<Row> GroupIntoRows(List<OcrDataEntity> words)
    {
        var rows = new List<Row>();

        foreach (var word in words.OrderBy(w => (w.Y1 + w.Y2) / 2.0).ThenBy(w => w.X1))
        {
            var center = (word.Y1 + word.Y2) / 2.0;
            var height = word.Y2 - word.Y1;
            var currentRow = rows.Count > 0 ? rows[^1] : null;

            // A word joins the previous row when its center lies within half of the smaller of its
            // own height and the row's average height; only the last row is ever checked.
            if (currentRow != null
                && Math.Abs(center - currentRow.Center) <= 0.5 * Math.Min(height, currentRow.AverageHeight))
            {
                currentRow.Add(word);
            }
            else
            {
                var newRow = new Row();
                newRow.Add(word);
                rows.Add(newRow);
            }
        }

        return rows;
    }

    /// <summary>
    /// Character width estimate: per letter box of a word of at least three characters,
    /// independent of the typeface. Falls back to a fixed width if no such word exists.
    /// </summary>
    private static double EstimateCharWidth(List<OcrDataEntity> words)
    {
        var sample = words
            .Where(w => w.Text.Trim().Length >= 3)
            .Select(w => (double)(w.X2 - w.X1) / w.Text.Trim().Length)
            .ToList();

        if (sample.Count == 0)
            return FallbackCharWidth;

        // Never below 1, so the column division cannot blow up on degenerate boxes.
        return Math.Max(1, Median(sample));
    }

    private static double Median(IEnumerable<double> values)
    {
        var sorted = values.OrderBy(v => v).ToList();
        // An empty input yields 0.
        if (sorted.Count == 0)
            return 0;

        var mid = sorted.Count / 2;
        return sorted.Count % 2 == 1
            ? sorted[mid]
            : (sorted[mid - 1] + sorted[mid]) / 2;
    }

    private sealed class Row
    {
        private double _centerSum;
        private double _heightSum;

        public double Center => _centerSum / Words.Count;
        public double AverageHeight => _heightSum / Words.Count;

        public void Add(OcrDataEntity word)
        {
            Words.Add(word);
            _centerSum += (word.Y1 + word.Y2) / 2.0;
            _heightSum += word.Y2 - word.Y1;
            Top = Math.Min(Top, word.Y1);
            Bottom = Math.Max(Bottom, word.Y2);
        }

        public List<OcrDataEntity> Words { get; } = [];
        /// <summary>
        /// Start values are extremes so the first added word sets both bounds.
        /// </summary>
        public int Top { get; private set; } = int.MaxValue;
        public int Bottom { get; private set; } = int.MinValue;
    }
}
