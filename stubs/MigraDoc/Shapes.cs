// Stands in for MigraDoc: an image placed in a paragraph from a file.
namespace MigraDoc.DocumentObjectModel.Shapes;

/// <summary>Without Width and Height the image keeps its own size; with one of them it keeps its proportions.</summary>
public class Image
{
    private Unit? _width, _height;

    internal Image(string fileName) => FileName = fileName;

    internal string FileName { get; }

    public Unit Width { get => _width ?? 0; set => _width = value; }
    public Unit Height { get => _height ?? 0; set => _height = value; }

    internal (double Width, double Height) Size(double naturalWidth, double naturalHeight) => (_width, _height) switch
    {
        (Unit w, Unit h) => (w.Point, h.Point),
        (Unit w, null) => (w.Point, naturalHeight * w.Point / naturalWidth),
        (null, Unit h) => (naturalWidth * h.Point / naturalHeight, h.Point),
        _ => (naturalWidth, naturalHeight)
    };
}
