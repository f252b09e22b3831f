/*
 * Chart label that can show a company logo. Text of the form "Company|Text" is split at the first
 * bar, and the base LabelGeometry measures and draws only the text part. The logo sits above the
 * text when its width is at least 2.5 times its height, otherwise to its left. Draw and Measure
 * swap Text to the bare text and then restore it, so the stored Text keeps its prefix. Without a
 * bar, or without a loadable logo, the label acts as a plain label.
 */
using LiveChartsCore.Drawing;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Drawing;
using LiveChartsCore.SkiaSharpView.Drawing.Geometries;
using SkiaSharp;

namespace SelreTia.Drawing;

/// <summary>
/// Beschriftung mit Firmenlogo: ein Text der Form "Firma|Text" zeigt den Text und das Logo der Firma,
/// bei Schriftzug-Logos darüber, sonst links daneben.
/// </summary>
public class CompanyLabelGeometry : LabelGeometry
{
    private const float LogoHeight = 12;

    private const float WordmarkRatio = 2.5f;

    private const float SpacingAbove = 3;
    private const float SpacingBeside = 2;
    private const float LineBoxSlack = 3;

    private static (string? Company, string Text) SplitText(string text)
    {
        // A split count of 2 keeps later bars in the text: "A|b|c" gives company "A" and text
        // "b|c", and "A|" gives an empty text.
        var parts = text.Split('|', 2);
        return parts.Length == 2 ? (parts[0], parts[1]) : (null, text);
    }

    private static bool PlaceLogoAbove(SKSize logo) =>
        logo.Height > 0 && logo.Width / logo.Height >= WordmarkRatio;

    public override void Draw(SkiaSharpDrawingContext context)
    {
        var (company, text) = SplitText(Text);

        if (company is null)
        {
            base.Draw(context);
            return;
        }

        // The full text is saved so it can be put back once base.Draw has rendered only the bare
        // text.
        var full = Text;

        Text = text;

        if (CompanyLogos.Get(company) is { } picture)
        {
            var size = CompanyLogos.Fit(picture, LogoHeight, CompanyLogos.MaxWidth);

            if (size.Height > 0)
            {
                // The base measure includes padding. Removing it leaves the text width and line
                // height that place the logo around X, Y, which the code treats as the text
                // centre.
                var extent = base.Measure();
                var space = extent.Width - Padding.Left - Padding.Right;
                var nominal = extent.Height - Padding.Top - Padding.Bottom;
                var color = context.ActiveSkiaPaint.Color;

                if (PlaceLogoAbove(size))
                {
                    // Example: with a nominal height of 20, the logo bottom lands at Y - 10 + 3 -
                    // 3 = Y - 10, the top of the line box.
                    CompanyLogos.Draw(context.Canvas, picture, size,
                        left: X - size.Width / 2,
                        top: Y - nominal / 2 + LineBoxSlack - SpacingAbove - size.Height,
                        color);
                }
                else
                {
                    // The logo's right edge ends SpacingBeside left of the text, and the logo is
                    // centred vertically on Y.
                    CompanyLogos.Draw(context.Canvas, picture, size,
                        left: X - space / 2 - SpacingBeside - size.Width,
                        top: Y - size.Height / 2,
                        color);
                }
            }
        }

        base.Draw(context);
        Text = full;
    }

    public override LvcSize Measure()
    {
        var (company, text) = SplitText(Text);

        if (company is null)
        {
            return base.Measure();
        }

        var full = Text;
        Text = text;
        var label = base.Measure();
        Text = full;

        if (CompanyLogos.Get(company) is not { } picture)
        {
            return label;
        }

        var logo = CompanyLogos.Fit(picture, LogoHeight, CompanyLogos.MaxWidth);

        if (logo.Height <= 0)
        {
            return label;
        }

        // Example: a 40×16 label with a 24×12 logo (ratio 2, beside) gives 40+2+24 = 66 by
        // max(16,12) = 16. A 36×12 logo (ratio 3, above) gives max(40,36) = 40 by 16+3+12 = 31.
        return PlaceLogoAbove(logo)
            ? new LvcSize(Math.Max(label.Width, logo.Width),
                label.Height + SpacingAbove + logo.Height)
            : new LvcSize(label.Width + SpacingBeside + logo.Width,
                Math.Max(label.Height, logo.Height));
    }
}
