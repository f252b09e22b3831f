namespace SelreTia.Common.Models;

/// <summary>
/// Axis-aligned rectangle in canvas coordinates: (X1, Y1) is the top-left, (X2, Y2) the
/// bottom-right corner. Stored as JSON inside IgnoreProfile.IgnoreSections.
/// </summary>
public class RectangleDimension
{
    public double X1 { get; set; }
    public double Y1 { get; set; }
    public double X2 { get; set; }
    public double Y2 { get; set; }
}
