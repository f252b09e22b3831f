// Stands in for MigraDoc: the document model (document, sections, paragraphs, units, colours) that SelreTia builds its PDFs from.
using System.Globalization;
using System.Text;
using MigraDoc.DocumentObjectModel.Shapes;
using MigraDoc.DocumentObjectModel.Tables;

namespace MigraDoc.DocumentObjectModel;

/// <summary>A length, kept in points (1/72 inch).</summary>
public readonly struct Unit
{
    internal double Point { get; }

    private Unit(double point) => Point = point;

    public static Unit FromCentimeter(double value) => new(value * 72 / 2.54);

    public static Unit FromMillimeter(double value) => new(value * 72 / 25.4);

    /// <summary>A bare number counts as points.</summary>
    public static implicit operator Unit(double point) => new(point);

    /// <summary>Reads "2.0cm", "5mm", "1in" or "12pt"; a bare number counts as points.</summary>
    public static implicit operator Unit(string value)
    {
        string text = value.Trim().ToLowerInvariant();
        string suffix = new(text.SkipWhile(c => char.IsDigit(c) || c is '.' or '-' or '+').ToArray());
        double number = double.Parse(text[..^suffix.Length], CultureInfo.InvariantCulture);
        return suffix.Trim() switch
        {
            "cm" => FromCentimeter(number),
            "mm" => FromMillimeter(number),
            "in" => new(number * 72),
            "pt" or "" => new(number),
            _ => throw new FormatException($"Unbekannte Einheit in '{value}'.")
        };
    }
}

public readonly struct Color
{
    internal byte R { get; }
    internal byte G { get; }
    internal byte B { get; }

    internal Color(byte r, byte g, byte b) => (R, G, B) = (r, g, b);
}

public static class Colors
{
    public static readonly Color Black = new(0, 0, 0);
    public static readonly Color LightGray = new(211, 211, 211);
}

public enum ParagraphAlignment { Left, Center, Right }

public enum Underline { None, Single }

public class Document
{
    internal List<Section> Sections { get; } = [];

    public Section AddSection()
    {
        var section = new Section();
        Sections.Add(section);
        return section;
    }
}

/// <summary>Starts on a new page; holds paragraphs and tables in the order they were added.</summary>
public class Section
{
    public PageSetup PageSetup { get; } = new();

    internal List<object> Elements { get; } = [];

    public Paragraph AddParagraph()
    {
        var paragraph = new Paragraph();
        Elements.Add(paragraph);
        return paragraph;
    }

    public Paragraph AddParagraph(string text)
    {
        Paragraph paragraph = AddParagraph();
        paragraph.AddText(text);
        return paragraph;
    }

    public Table AddTable()
    {
        var table = new Table();
        Elements.Add(table);
        return table;
    }
}

/// <summary>A4 portrait with 2.5 cm margins unless set otherwise.</summary>
public class PageSetup
{
    public Unit PageWidth { get; set; } = Unit.FromMillimeter(210);
    public Unit PageHeight { get; set; } = Unit.FromMillimeter(297);
    public Unit TopMargin { get; set; } = Unit.FromCentimeter(2.5);
    public Unit BottomMargin { get; set; } = Unit.FromCentimeter(2.5);
    public Unit LeftMargin { get; set; } = Unit.FromCentimeter(2.5);
    public Unit RightMargin { get; set; } = Unit.FromCentimeter(2.5);
}

/// <summary>Text with "\n" as line breaks, followed by its images.</summary>
public class Paragraph
{
    public ParagraphFormat Format { get; } = new();

    internal StringBuilder Text { get; } = new();
    internal List<Image> Images { get; } = [];

    public void AddText(string text) => Text.Append(text);

    public Image AddImage(string fileName)
    {
        var image = new Image(fileName);
        Images.Add(image);
        return image;
    }
}

/// <summary>
/// Values that are not set come from the enclosing format (a table column's, then the defaults:
/// Arial 10 pt, left aligned, no spacing).
/// </summary>
public class ParagraphFormat
{
    internal static readonly ParagraphFormat Default = new()
    {
        Alignment = ParagraphAlignment.Left, SpaceBefore = 0, SpaceAfter = 0,
        Font = { Name = "Arial", Size = 10, Bold = false, Underline = Underline.None }
    };

    private ParagraphAlignment? _alignment;
    private Unit? _spaceBefore, _spaceAfter;

    public Font Font { get; } = new();

    public ParagraphAlignment Alignment { get => _alignment ?? Default.Alignment; set => _alignment = value; }
    public Unit SpaceBefore { get => _spaceBefore ?? Default.SpaceBefore; set => _spaceBefore = value; }
    public Unit SpaceAfter { get => _spaceAfter ?? Default.SpaceAfter; set => _spaceAfter = value; }

    /// <summary>This format with its unset values taken from the given one.</summary>
    internal ParagraphFormat Over(ParagraphFormat parent)
    {
        var result = new ParagraphFormat
        {
            _alignment = _alignment ?? parent._alignment,
            _spaceBefore = _spaceBefore ?? parent._spaceBefore,
            _spaceAfter = _spaceAfter ?? parent._spaceAfter,
        };
        result.Font.Take(Font, parent.Font);
        return result;
    }
}

public class Font
{
    private string? _name;
    private Unit? _size;
    private bool? _bold;
    private Underline? _underline;

    public string Name { get => _name ?? ParagraphFormat.Default.Font.Name; set => _name = value; }
    public Unit Size { get => _size ?? ParagraphFormat.Default.Font.Size; set => _size = value; }
    public bool Bold { get => _bold ?? ParagraphFormat.Default.Font.Bold; set => _bold = value; }
    public Underline Underline { get => _underline ?? ParagraphFormat.Default.Font.Underline; set => _underline = value; }

    internal void Take(Font own, Font parent)
    {
        _name = own._name ?? parent._name;
        _size = own._size ?? parent._size;
        _bold = own._bold ?? parent._bold;
        _underline = own._underline ?? parent._underline;
    }
}

/// <summary>Lines around every cell of a table, drawn once a colour or width is set.</summary>
public class Borders
{
    private Color? _color;
    private Unit? _width;

    public Color Color { get => _color ?? Colors.Black; set => _color = value; }
    public Unit Width { get => _width ?? 0.5; set => _width = value; }

    internal bool Visible => _color != null || _width != null;
}

public class Shading
{
    internal Color? Fill { get; private set; }

    public Color Color { get => Fill ?? Colors.Black; set => Fill = value; }
}
