using LiveChartsCore.Drawing;
using LiveChartsCore.Kernel;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Drawing.Geometries;
using LiveChartsCore.SkiaSharpView.Painting;
using SkiaSharp;

namespace SelreTia.Drawing;

/// <summary>
/// Säulen-Serie für die Firmen-Statistik: jede Säule trägt Logo und Anzahl der Firma.
/// </summary>
public class CompanyColumnSeries : ColumnSeries<double?, CompanyBarGeometry, LabelGeometry>
{
    /// <summary>Die Firma, deren Logo diese Säulen tragen.</summary>
    public string Company { get; init; }

    /// <summary>Farbe der Anzahl in allen Säulen dieser Serie.</summary>
    public SKColor CountColor { get; init; }

    public CompanyColumnSeries()
    {
        // Each measured bar takes the company, count and count colour it draws.
        PointMeasured += OnPointMeasured;
    }

    /// <summary>
    /// Miniatur der Serie: das Firmenlogo in der Füllfarbe.
    /// </summary>
    public override IDrawnElement GetMiniatureGeometry(ChartPoint point)
    {
        var size = (float)MiniatureShapeSize;
        var picture = CompanyLogos.Get(Company);
        var fill = GetMiniatureFill(point, 0);
        var fit = picture is null
            ? SKSize.Empty
            : CompanyLogos.Fit(picture, size, CompanyLogos.MaxWidth);

        // Without a usable logo, the miniature gets a square of the shape size, and
        // CompanyLogoGeometry then draws its base circle.
        if (fit.Width <= 0 || fit.Height <= 0)
        {
            fit = new SKSize(size, size);
        }

        return new CompanyLogoGeometry
        {
            Company = Company,
            Fill = fill,
            Color = (fill as SolidColorPaint)?.Color ?? SKColors.Gray,
            Width = fit.Width,
            Height = size,
        };
    }

    private void OnPointMeasured(ChartPoint<double?, CompanyBarGeometry, LabelGeometry> point)
    {
        if (point.Context.Visual is not CompanyBarGeometry bar)
        {
            return;
        }

        bar.Company = Company;
        // The value is rounded for display using Math.Round's default to-even rule, so 2.5 becomes
        // 2.
        bar.Count = (int)Math.Round(point.Coordinate.PrimaryValue);
        bar.CountColor = CountColor;
    }
}
