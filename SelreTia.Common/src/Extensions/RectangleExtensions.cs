/*
 * Converts a rectangle placed on a canvas to its corner coordinates, and resizes or moves it,
 * reading and writing the position through Canvas attached properties.
 */
using SelreTia.Common.Models;
using System.Windows.Controls;

namespace SelreTia.Common.Extensions;

public static class RectangleExtensions
{
    public static RectangleDimension GetRectangleDimension(this System.Windows.Shapes.Rectangle rectangle)
    {
        var x1 = Canvas.GetLeft(rectangle);
        var y1 = Canvas.GetTop(rectangle);
        var x2 = x1 + rectangle.Width;
        var y2 = y1 + rectangle.Height;
        return new RectangleDimension { X1 = x1, Y1 = y1, X2 = x2, Y2 = y2 };
    }

    public static void UpdateSize(this System.Windows.Shapes.Rectangle rectangle, double x, double y, double width, double height)
    {
        // If either dimension is below 10, the call changes nothing at all, position included;
        // e.g. width 9 and height 50 leave the old size and location in place.
        if (width < 10 || height < 10)
            return;

        rectangle.Width = width;
        rectangle.Height = height;
        Canvas.SetLeft(rectangle, x);
        Canvas.SetTop(rectangle, y);
    }
}
