using LiveChartsCore.Drawing;
using LiveChartsCore.SkiaSharpView.Drawing;
using SkiaSharp;

namespace SelreTia.Drawing;

/// <summary>
/// Eine Säule mit dem Firmenlogo in der Mitte und der Anzahl darüber.
/// Passt das Logo nicht in die Säule, steht es über der Säule und die Anzahl darüber.
/// </summary>
public class CompanyBarGeometry : BoundedDrawnGeometry, IDrawnElement<SkiaSharpDrawingContext>
{
    private const float CornerRadius = 2;
    private const float Inset = 5;
    /// <summary>Erwünschte Logohöhe.</summary>
    private const float LogoHeight = 18;
    /// <summary>Abstand nach oben, bevor Logo oder Anzahl gesetzt wird.</summary>
    private const float Gap = 4;
    /// <summary>Ab diesem Seitenverhältnis gilt ein Logo als Schriftzug und wird quer gesetzt.</summary>
    private const float WordmarkRatio = 2.5f;
    /// <summary>Kleinste Logogröße innerhalb der Säule.</summary>
    private const float MinLogoExtent = 8;

    #region Parameter

    /// <summary>Die Anzahl, die über der Säule steht.</summary>
    public int Count { get; set; }

    /// <summary>Die Firma, deren Logo die Spalte trägt.</summary>
    public string Company { get; set; } = string.Empty;

    /// <summary>Farbe der Anzahl.</summary>
    public SKColor CountColor { get; set; } = SKColors.Gray;

    #endregion

    private readonly SKPaint _countPaint = new() { IsAntialias = true, Color = SKColors.Gray };

    private static readonly SKFont _countFont = new(SKTypeface.Default, 14, 1, 0);

    #region IDrawnElement

    public override LvcSize Measure() => new(Width, Height);

    public void Draw(SkiaSharpDrawingContext context)
    {
        var canvas = context.Canvas;
        var paint = context.ActiveSkiaPaint;
        var barColor = paint.Color;
        // The bar's alpha is also applied to the logo and the count, so they fade in and out
        // together with the bar.
        var alpha = barColor.Alpha;

        canvas.DrawRoundRect(new SKRect(X, Y, X + Width, Y + Height), CornerRadius, CornerRadius, paint);

        var top = Y;
        if (CompanyLogos.Get(Company) is { } picture)
        {
            top = DrawLogo(canvas, picture, barColor, alpha);
        }

        // The count's own alpha is scaled by the bar's alpha. For example, 200 * 128 / 255 gives
        // 100.
        canvas.DrawText(Count.ToString(), X + Width / 2, top - Gap, SKTextAlign.Center,
            _countFont, PaintFor(CountColor.WithAlpha((byte)(CountColor.Alpha * alpha / 255))));
    }

    /// <summary>
    /// Setzt das Logo mittig in die Säule, Schriftzug-Logos quer. Passt es nicht hinein,
    /// steht es über der Säule. Gibt die Oberkante zurück, über der die Anzahl steht.
    /// </summary>
    private float DrawLogo(SKCanvas canvas, SKPicture picture, SKColor barColor, byte alpha)
    {
        // A logo counts as a wordmark when it is at least 2.5 times wider than it is high. A cull
        // rect with zero height never counts as one.
        var wordmark = picture.CullRect is var bounds
            && bounds is { Height: > 0 } && bounds.Width / bounds.Height >= WordmarkRatio;

        var maxWidth = Width - 2 * Inset;
        var maxHeight = Height - 2 * Inset;

        // Wordmarks are drawn rotated by -90 degrees, so their length runs along the bar's height
        // and their height is limited by the bar's width. For example, a 30 × 100 bar gives 20 ×
        // 90 of room after the 5 inset on each side.
        SKSize size = maxWidth > 0 && maxHeight > 0
            ? wordmark
                ? CompanyLogos.Fit(picture, Math.Min(LogoHeight, maxWidth), maxHeight)   // quer
                : CompanyLogos.Fit(picture, Math.Min(LogoHeight, maxHeight), maxWidth)   // längs
            : SKSize.Empty;

        // If the logo would be smaller than 8 in either direction inside the bar, it is drawn
        // above the bar instead, unrotated and in the bar's color. The count then moves above the
        // logo.
        if (Math.Min(size.Width, size.Height) is var fit && fit < MinLogoExtent)
        {
            size = CompanyLogos.Fit(picture, LogoHeight, Width);
            var top = Y - Gap - size.Height;
            CompanyLogos.Draw(canvas, picture, size, X + (Width - size.Width) / 2, top, barColor);
            return top;
        }

        // Saving and restoring keeps the translation and rotation from affecting anything drawn
        // later on the canvas.
        var save = canvas.Save();
        canvas.Translate(X + Width / 2, Y + Height / 2);
        if (wordmark)
        {
            canvas.RotateDegrees(-90);
        }
        // Inside the bar the logo is white, keeping the bar's alpha.
        CompanyLogos.Draw(canvas, picture, size, -size.Width / 2, -size.Height / 2,
            SKColors.White.WithAlpha(alpha));
        canvas.RestoreToCount(save);

        return Y;
    }

    /// <summary>
    /// The single paint is changed on each call, so the returned paint is only valid until the next
    /// call.
    /// </summary>
    private SKPaint PaintFor(SKColor color)
    {
        _countPaint.Color = color;
        return _countPaint;
    }

    #endregion
}
