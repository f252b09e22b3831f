using SelreTia.Common.Models;
using System.Windows.Controls;

namespace SelreTia.Common.Extensions;

public static class RectangleExtensions
{
    public static RectangleDimension GetRectangleDimension(this System.Windows.Shapes.Rectangle _rectangle)
    {
        // The rectangle needs Canvas.Left and Canvas.Top set; otherwise they are NaN and so are
        // all coordinates.
        var x1 = Canvas.GetLeft(_rectangle);
        var y1 = Canvas.GetTop(_rectangle);
        var x2 = x1 + _rectangle.Width;
        var y2 = y1 + _rectangle.Height;
        return new RectangleDimension { X1 = x1, Y1 = y1, X2 = x2, Y2 = y2 };
    }

    public static void UpdateSize(this System.Windows.Shapes.Rectangle _rectangle, double x, double y, double width, double height)
    {
        // Sizes under 10 in either dimension are ignored entirely, so position is not updated
        // either.
        if (width < 10 || height < 10)
            return;

        _rectangle.Width = width;
        _rectangle.Height = height;
        Canvas.SetLeft(_rectangle, x);
        Canvas.SetTop(_rectangle, y);
    }
}
