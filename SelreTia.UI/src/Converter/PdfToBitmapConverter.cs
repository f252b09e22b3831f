/*
 * Renders each page of a PDF with PdfiumViewer into a GDI+ Bitmap at the given dpi. If a page
 * throws while rendering, a white placeholder the size of the page takes its place in the list; it
 * is drawn with WPF and shows the page number and the exception message. If loading the document,
 * or drawing a placeholder, throws, an empty list is returned and pages already rendered are
 * dropped.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PdfiumViewer;
using Brushes = System.Windows.Media.Brushes;
using FontFamily = System.Windows.Media.FontFamily;
using FormattedText = System.Windows.Media.FormattedText;
using Point = System.Windows.Point;

namespace SelreTia.UI.Converter;

public static class PdfToBitmapConverter
{
    public static List<Bitmap> GetImages(string pdfPath, int dpi = 300)
    {
        var images = new List<Bitmap>();

        // These sizes are used only for placeholders, and only until a page with a nonzero size is
        // read; each such page overwrites them, so a failing page after it reuses the last known
        // size.
        var width = 2479; // A4 breite
        var height = 3545; // A4 höhe

        try
        {
            using var document = PdfDocument.Load(pdfPath);

            for (var i = 0; i < document.PageCount; i++)
                try
                {
                    var size = document.PageSizes[i];
                    if (size.Width != 0f && size.Height != 0f)
                    {
                        // PDF sizes are in points, 72 per inch: an A4 page of 595 × 842 points at
                        // 300 dpi gives 595 × 300 / 72 = 2479 pixels wide and 3508 high, after
                        // truncation.
                        width = (int)(size.Width * dpi / 72.0);
                        height = (int)(size.Height * dpi / 72.0);
                    }

                    using var pageImg = document.Render(i, dpi, dpi, PdfRenderFlags.Transparent);
                    // A render with zero width or height adds nothing, so the list can be shorter
                    // than the page count. The copy outlives pageImg, which is disposed at the end
                    // of the block.
                    if (pageImg.Width > 0 && pageImg.Height > 0) images.Add(new Bitmap(pageImg));
                }
                catch (Exception pageEx)
                {
                    var errorVisual = new DrawingVisual();
                    using (var dc = errorVisual.RenderOpen())
                    {
                        dc.DrawRectangle(Brushes.White, null, new Rect(0, 0, width, height));
                        var ft = new FormattedText(
                            $"Fehlerhafte PDF-Seite {i + 1}\n\n'{pageEx.Message}'",
                            System.Globalization.CultureInfo.CurrentCulture,
                            System.Windows.FlowDirection.LeftToRight,
                            new Typeface(new FontFamily("Arial"), FontStyles.Normal, FontWeights.Bold,
                                FontStretches.Normal),
                            48,
                            Brushes.Red,
                            96)
                        {
                            TextAlignment = TextAlignment.Center
                        };

                        // Centers the text horizontally and puts its top a quarter of the way
                        // down, e.g. 886.25 pixels for a height of 3545.
                        var x = (width - ft.Width) / 2;
                        var y = height * 0.25;

                        dc.DrawText(ft, new Point(x, y));
                    }

                    // The visual is laid out in pixels of the page size, so it is rendered at 96 dpi,
                    // where one unit is one pixel.
                    var errorBitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
                    errorBitmap.Render(errorVisual);
                    errorBitmap.Freeze();

                    using var errMs = new System.IO.MemoryStream();
                    // The WPF bitmap is encoded as BMP in memory so GDI+ can read it back as a
                    // Bitmap like the other list entries.
                    var encoder = new BmpBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(errorBitmap));
                    encoder.Save(errMs);
                    errMs.Position = 0;
                    images.Add(new Bitmap(errMs));
                }
        }
        catch (Exception)
        {
            return new List<Bitmap>();
        }

        return images;
    }
}
