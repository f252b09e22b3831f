// Stands in for MigraDoc: tables with fixed column widths, rows, cells, borders and row shading.
namespace MigraDoc.DocumentObjectModel.Tables;

public class Table
{
    public string Style { get; set; } = "";
    public Borders Borders { get; } = new();
    public Rows Rows { get; } = new();

    internal List<Column> Columns { get; } = [];

    public Column AddColumn(Unit width)
    {
        var column = new Column(width);
        Columns.Add(column);
        return column;
    }

    /// <summary>The new row gets one cell for each column added so far.</summary>
    public Row AddRow()
    {
        var row = new Row(Columns.Count);
        Rows.Items.Add(row);
        return row;
    }
}

public class Column
{
    internal Column(Unit width) => Width = width;

    internal Unit Width { get; }

    /// <summary>The format the paragraphs of this column's cells fall back on.</summary>
    public ParagraphFormat Format { get; } = new();
}

public class Rows
{
    internal List<Row> Items { get; } = [];

    /// <summary>How far the table stands in from the left margin.</summary>
    public Unit LeftIndent { get; set; }
}

public class Row
{
    internal Row(int columns) => Cells = new Cells(columns);

    public Shading Shading { get; } = new();
    public Cells Cells { get; }
}

public class Cells
{
    private readonly Cell[] _cells;

    internal Cells(int count) => _cells = Enumerable.Range(0, count).Select(_ => new Cell()).ToArray();

    public Cell this[int index] => _cells[index];

    internal IReadOnlyList<Cell> Items => _cells;
}

public class Cell
{
    internal List<Paragraph> Paragraphs { get; } = [];

    public Paragraph AddParagraph(string text)
    {
        var paragraph = new Paragraph();
        paragraph.AddText(text);
        Paragraphs.Add(paragraph);
        return paragraph;
    }

    public void Add(Paragraph paragraph) => Paragraphs.Add(paragraph);
}
