/*
 * Pie chart model; only the title and inherited series handling.
 */
using LiveChartsCore;
using LiveChartsCore.VisualElements;

namespace SelreTia.Models
{
    public class PieChartData : ChartData
    {
        public PieChartData(string title) : base(title)
        {
        }
    }
}
