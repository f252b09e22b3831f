/*
 * Holds a chart title together with the x and y axis arrays for a bar chart, on top of the shared
 * series handling in ChartData.
 */
using LiveChartsCore;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.VisualElements;

namespace SelreTia.Models
{
    public class BarChartData : ChartData
    {
        public ICartesianAxis[] XAxes { get; }
        public ICartesianAxis[] YAxes { get; }

        public BarChartData(string title, ICartesianAxis[] xAxes, ICartesianAxis[] yAxes) : base(title)
        {
            XAxes = xAxes;
            YAxes = yAxes;
        }
    }
}
