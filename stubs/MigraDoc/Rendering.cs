// Stands in for MigraDoc: renders the document model into a PDFsharp PdfDocument.
using MigraDoc.DocumentObjectModel;
using MigraDoc.DocumentObjectModel.Tables;
using PdfSharp.Drawing;
using PdfSharp.Pdf;

namespace MigraDoc.Rendering;

public class PdfDocumentRenderer
{
    public Document? Document { get; set; }

    /// <summary>The rendered PDF; null until RenderDocument has run.</summary>
    public PdfDocument PdfDocument { get; private set; } = null!;

    /// <summary>Each section starts a new page; content that does not fit goes on to the next one.</summary>
    public void RenderDocument()
    {
        PdfDocument = new PdfDocument();
        foreach (Section section in Document?.Sections ?? [])
        {
            using var layout = new SectionLayout(PdfDocument, section.PageSetup);
            foreach (object element in section.Elements)
            {
                if (element is Paragraph paragraph)
                    layout.Paragraph(paragraph, ParagraphFormat.Default);
                else
                    layout.Table((Table)element);
            }
        }
    }

    public void Save(string path) => PdfDocument.Save(path);
}

/// <summary>Lays a section out top to bottom between its margins, page after page.</summary>
internal sealed class SectionLayout : IDisposable
{
    // Space between a cell's border and its text.
    private static readonly double CellPadding = Unit.FromMillimeter(1.2).Point;

    private readonly PdfDocument _document;
    private readonly PageSetup _setup;
    private XGraphics _gfx = null!;
    private double _y;

    public SectionLayout(PdfDocument document, PageSetup setup)
    {
        _document = document;
        _setup = setup;
        NewPage();
    }

    private double Top => _setup.TopMargin.Point;
    private double Bottom => _setup.PageHeight.Point - _setup.BottomMargin.Point;
    private double Left => _setup.LeftMargin.Point;

    private void NewPage()
    {
        _gfx?.Dispose();
        PdfPage page = _document.AddPage();
        page.Width = XUnit.FromPoint(_setup.PageWidth.Point);
        page.Height = XUnit.FromPoint(_setup.PageHeight.Point);
        _gfx = XGraphics.FromPdfPage(page);
        _y = Top;
    }

    /// <summary>Breaks to a new page when the height does not fit, unless the page is still empty.</summary>
    private void Fit(double height)
    {
        if (_y + height > Bottom + 0.01 && _y > Top + 0.01)
            NewPage();
    }

    public void Paragraph(Paragraph paragraph, ParagraphFormat parent)
    {
        double width = _setup.PageWidth.Point - Left - _setup.RightMargin.Point;
        _y = Place(paragraph, paragraph.Format.Over(parent), Left, width, _y, draw: true, paginate: true);
    }

    public void Table(Table table)
    {
        double left = Left + table.Rows.LeftIndent.Point;
        var pen = new XPen(ToXColor(table.Borders.Color), table.Borders.Width.Point);
        foreach (Row row in table.Rows.Items)
        {
            var formats = table.Columns.Select(c => c.Format.Over(ParagraphFormat.Default)).ToList();
            double height = row.Cells.Items.Select((cell, i) => CellHeight(cell, formats[i], table.Columns[i].Width.Point)).DefaultIfEmpty(0).Max();
            Fit(height);

            double x = left;
            for (int i = 0; i < table.Columns.Count; i++)
            {
                double width = table.Columns[i].Width.Point;
                if (row.Shading.Fill is Color fill)
                    _gfx.DrawRectangle(new XSolidBrush(ToXColor(fill)), x, _y, width, height);
                double y = _y;
                foreach (Paragraph paragraph in row.Cells[i].Paragraphs)
                    y = Place(paragraph, paragraph.Format.Over(formats[i]), x + CellPadding, width - 2 * CellPadding, y, draw: true, paginate: false);
                if (table.Borders.Visible)
                    _gfx.DrawRectangle(pen, x, _y, width, height);
                x += width;
            }
            _y += height;
        }
    }

    private double CellHeight(Cell cell, ParagraphFormat format, double width) =>
        cell.Paragraphs.Aggregate(0.0, (y, p) => Place(p, p.Format.Over(format), 0, width - 2 * CellPadding, y, draw: false, paginate: false));

    /// <summary>Lays out (and with draw, draws) the paragraph from y on; returns the y below it.</summary>
    private double Place(Paragraph paragraph, ParagraphFormat format, double x, double width, double y, bool draw, bool paginate)
    {
        y += format.SpaceBefore.Point;
        Font f = format.Font;
        var style = (f.Bold ? XFontStyleEx.Bold : XFontStyleEx.Regular) | (f.Underline == Underline.Single ? XFontStyleEx.Underline : 0);
        var font = new XFont(f.Name, f.Size.Point, style);
        double lineHeight = font.GetHeight();

        string text = paragraph.Text.ToString();
        // A paragraph that holds only images gets no empty text line above them.
        IEnumerable<string> lines = text.Length == 0 && paragraph.Images.Count > 0 ? [] : Lines(text, font, width);
        foreach (string line in lines)
        {
            if (paginate)
            {
                _y = y;
                Fit(lineHeight);
                y = _y;
            }
            if (draw)
                _gfx.DrawString(line, font, XBrushes.Black, new XPoint(Align(x, width, _gfx.MeasureString(line, font).Width, format.Alignment), y), XStringFormats.TopLeft);
            y += lineHeight;
        }

        // Images go below the paragraph's text, each on its own line, whereas the library sets an
        // image added to a paragraph inline with the text around it.
        foreach (var image in paragraph.Images)
        {
            XImage picture = XImage.FromFile(image.FileName);
            var (w, h) = image.Size(picture.PointWidth, picture.PointHeight);
            if (paginate)
            {
                _y = y;
                Fit(h);
                y = _y;
            }
            if (draw)
                _gfx.DrawImage(picture, Align(x, width, w, format.Alignment), y, w, h);
            y += h;
        }
        return y + format.SpaceAfter.Point;
    }

    private static double Align(double x, double width, double used, ParagraphAlignment alignment) => alignment switch
    {
        ParagraphAlignment.Center => x + (width - used) / 2,
        ParagraphAlignment.Right => x + width - used,
        _ => x
    };

    /// <summary>Splits at "\n", then wraps at spaces; a word wider than the line is split between characters.</summary>
    private IEnumerable<string> Lines(string text, XFont font, double width)
    {
        bool Fits(string s) => _gfx.MeasureString(s, font).Width <= width;

        foreach (string hardLine in text.Replace("\r\n", "\n").Split('\n'))
        {
            string line = "";
            foreach (string word in hardLine.Split(' '))
            {
                string candidate = line.Length == 0 ? word : line + " " + word;
                if (line.Length > 0 && !Fits(candidate))
                {
                    yield return line;
                    candidate = word;
                }
                while (candidate.Length > 1 && !Fits(candidate))
                {
                    int n = candidate.Length - 1;
                    while (n > 1 && !Fits(candidate[..n]))
                        n--;
                    yield return candidate[..n];
                    candidate = candidate[n..];
                }
                line = candidate;
            }
            yield return line;
        }
    }

    private static XColor ToXColor(Color color) => XColor.FromArgb(color.R, color.G, color.B);

    public void Dispose() => _gfx.Dispose();
}
