using LiveChartsCore.SkiaSharpView.Drawing;
using LiveChartsCore.SkiaSharpView.Drawing.Geometries;
using SkiaSharp;

namespace SelreTia.Drawing;

/// <summary>
/// Das Firmenlogo als Geometrie: einfarbig in <c>Color</c>, eingepasst in <c>Width</c> × <c>Height</c>.
/// Ohne Logo wird der Kreis gezeichnet, bei unsichtbarer Farbe nichts.
/// </summary>
public class CompanyLogoGeometry : CircleGeometry
{
    public override void Draw(SkiaSharpDrawingContext context)
    {
        var alpha = context.ActiveSkiaPaint.Color.Alpha;

        // A fully transparent paint draws nothing at all, not even the fallback circle.
        if (alpha == 0)
        {
            return;
        }

        if (CompanyLogos.Get(Company) is not { } picture)
        {
            base.Draw(context);
            return;
        }

        // Height is the target height, and Width only caps the logo's width.
        var size = CompanyLogos.Fit(picture, Height, Width);

        if (size.Width <= 0 || size.Height <= 0)
        {
            base.Draw(context);
            return;
        }

        // The logo is centered in Width × Height. Its color alpha is scaled by the paint's alpha,
        // the same way as the bar count.
        CompanyLogos.Draw(context.Canvas, picture, size, X + (Width - size.Width) / 2,
            Y + (Height - size.Height) / 2 + VerticalNudge,
            Color.WithAlpha((byte)(Color.Alpha * alpha / 255)));
    }

    /// <summary>
    /// Verschiebung des Logos nach oben.
    /// </summary>
    private const float VerticalNudge = -1;

    /// <summary>
    /// Die Firma, deren Logo gezeichnet wird.
    /// </summary>
    public string Company { get; init; } = string.Empty;

    /// <summary>Farbe des Logos.</summary>
    public SKColor Color { get; init; } = SKColors.Gray;

    public CompanyLogoGeometry()
    {
    }
}
