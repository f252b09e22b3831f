using SkiaSharp;
using Svg.Skia;

namespace SelreTia.Drawing;

/// <summary>
/// Die Firmenlogos: lädt sie als SVG aus <c>Assets/Logos</c>, hält sie im Cache und zeichnet sie einfarbig.
/// </summary>
internal static class CompanyLogos
{
    /// <summary>
    /// A null entry records a missing or unloadable logo, so the file is not looked up again.
    /// </summary>
    private static readonly Dictionary<string, SKSvg?> _cache = new();

    private static readonly Dictionary<uint, SKPaint> _paints = new();
    private static readonly object _lock = new();

    /// <summary>
    /// Größte Breite eines Logos.
    /// </summary>
    public const float MaxWidth = 64;

    /// <summary>
    /// Das Logo der Firma oder <c>null</c>, wenn es keines gibt oder es nicht geladen werden kann.
    /// </summary>
    public static SKPicture? Get(string company)
    {
        // A single lock guards both dictionaries and the shared paints.
        lock (_lock)
        {
            if (_cache.TryGetValue(company, out var cached))
            {
                return cached?.Picture;
            }

            // File names are the company name in lowercase invariant form plus ".svg".
            var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets", "Logos", $"{company.ToLowerInvariant()}.svg");
            SKSvg? svg = null;

            if (File.Exists(file))
            {
                var loaded = new SKSvg();
                try
                {
                    // If Load returns null or throws, the result is null and the SKSvg is
                    // disposed.
                    svg = loaded.Load(file) == null ? null : loaded;
                }
                catch (Exception)
                {
                    svg = null;
                }

                if (svg is null)
                {
                    loaded.Dispose();
                }
            }

            _cache[company] = svg;
            return svg?.Picture;
        }
    }

    /// <summary>
    /// Lädt die Logos der Firmen vorab.
    /// </summary>
    public static void Warmup(IEnumerable<string> companies)
    {
        foreach (var company in companies)
        {
            Get(company);
        }
    }

    /// <summary>Größe des Logos, eingepasst in Höhe und größte Breite.</summary>
    public static SKSize Fit(SKPicture picture, float height, float maxWidth)
    {
        var bounds = picture.CullRect;

        if (bounds.Width <= 0 || bounds.Height <= 0)
        {
            return SKSize.Empty;
        }

        // Scaling keeps the aspect ratio. For example, a 100 × 50 logo with height 18 and maxWidth
        // 64 gets scale min(0.64, 0.36) = 0.36, giving 36 × 18.
        var scale = Math.Min(maxWidth / bounds.Width, height / bounds.Height);
        return new SKSize(bounds.Width * scale, bounds.Height * scale);
    }

    /// <summary>
    /// Zeichnet das Logo in der angegebenen Größe und Farbe.
    /// </summary>
    public static void Draw(SKCanvas canvas, SKPicture picture, SKSize size,
        float left, float top, SKColor color)
    {
        var bounds = picture.CullRect;
        // One scale serves both axes because Fit keeps the aspect ratio.
        var scale = size.Width / bounds.Width;

        var save = canvas.Save();
        canvas.Translate(left, top);
        canvas.Scale(scale);
        canvas.Translate(-bounds.Left, -bounds.Top);

        lock (_lock)
        {
            var paint = PaintFor(color);
            // The SrcIn filter replaces the logo's colors with the opaque tint, and the paint's
            // alpha supplies the opacity. This lets one paint serve every alpha of a color.
            paint.Color = SKColors.White.WithAlpha(color.Alpha);
            canvas.DrawPicture(picture, paint);
        }

        canvas.RestoreToCount(save);
    }

    /// <summary>Pinsel, der das Logo in der Farbe ohne deren Deckkraft einfärbt.</summary>
    private static SKPaint PaintFor(SKColor color)
    {
        // The key ignores alpha, so there is one cached paint per opaque color.
        var key = (uint)color.WithAlpha(255);
        if (_paints.TryGetValue(key, out var paint))
        {
            return paint;
        }

        paint = new SKPaint
        {
            ColorFilter = SKColorFilter.CreateBlendMode(color.WithAlpha(255), SKBlendMode.SrcIn),
            IsAntialias = true,
        };

        _paints[key] = paint;
        return paint;
    }
}
