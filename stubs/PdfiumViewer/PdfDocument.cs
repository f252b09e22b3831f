// Stand-in for PdfiumViewer (PdfDocument.Load/PageCount/PageSizes/Render): PDFtoImage renders the pages with PDFium.
using System.Drawing;
using System.IO;
using PDFtoImage;
using SkiaSharp;

namespace PdfiumViewer;

[Flags]
public enum PdfRenderFlags
{
    None = 0,
    Transparent = 1
}

public sealed class PdfDocument : IDisposable
{
    private readonly byte[] _pdf;

    private PdfDocument(byte[] pdf)
    {
        _pdf = pdf;
        PageSizes = Conversion.GetPageSizes(pdf).ToList();
    }

    public static PdfDocument Load(string path) => new(File.ReadAllBytes(path));

    public int PageCount => PageSizes.Count;

    /// <summary>Page sizes in points (1/72 inch).</summary>
    public IList<SizeF> PageSizes { get; }

    public Image Render(int page, float dpiX, float dpiY, PdfRenderFlags flags)
    {
        var background = flags.HasFlag(PdfRenderFlags.Transparent) ? SKColors.Transparent : SKColors.White;
        using var bitmap = Conversion.ToImage(_pdf, page, options: new RenderOptions(Dpi: (int)dpiX, BackgroundColor: background));
        using var png = bitmap.Encode(SKEncodedImageFormat.Png, 100);
        // GDI+ reads the image lazily from the stream, so the stream stays open for the image's lifetime.
        return Image.FromStream(new MemoryStream(png.ToArray()));
    }

    public void Dispose()
    {
    }
}
