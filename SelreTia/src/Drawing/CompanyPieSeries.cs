using LiveChartsCore.Drawing;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Drawing.Geometries;
using LiveChartsCore.SkiaSharpView.Painting;
using SkiaSharp;

namespace SelreTia.Drawing;

/// <summary>
/// Tortensegment einer Firma, mit dem Firmenlogo als Miniatur.
/// </summary>
public class CompanyPieSeries : PieSeries<double, DoughnutGeometry, CompanyLabelGeometry>
{
    /// <summary>Die Firma, deren Logo die Miniatur zeigt.</summary>
    public string Company { get; init; } = string.Empty;

    /// <summary>
    /// Miniatur der Serie: das Firmenlogo in der Füllfarbe.
    /// </summary>
    public override IDrawnElement GetMiniatureGeometry(LiveChartsCore.Kernel.ChartPoint point)
    {
        var size = (float)MiniatureShapeSize;
        var picture = CompanyLogos.Get(Company);
        var fill = GetMiniatureFill(point, 0);
        var fit = picture is null
            ? SKSize.Empty
            : CompanyLogos.Fit(picture, size, CompanyLogos.MaxWidth);

        // Without a usable logo, the miniature gets a square of the shape size, and the base
        // circle is drawn instead.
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
}
