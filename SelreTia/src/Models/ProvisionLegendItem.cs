/*
 * Legend entry pairing a provision name with its WPF color brush.
 */
using LiveChartsCore;
using LiveChartsCore.VisualElements;
using System.Windows.Media;

namespace SelreTia.Models
{
    public record ProvisionLegendItem(string Name, SolidColorBrush ColorBrush);
}
