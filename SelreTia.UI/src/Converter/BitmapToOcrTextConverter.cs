/*
 * Reads text from bitmaps with a Tesseract engine set up for German, using the trained data in a
 * tessdata folder beside the executable. PerformOcr encodes each bitmap as PNG through
 * ConvertBitmapToPix, runs it through one shared engine and joins the hOCR markup of each page
 * line by line. PostProcess then rewrites three HTML character references.
 * PerformOcrWithDiagnostics uses its own engine with default settings and returns a readable
 * report for each image instead of hOCR.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using Tesseract;
using ImageFormat = System.Drawing.Imaging.ImageFormat;

namespace SelreTia.UI.Converter;

public class BitmapToOcrTextConverter
{
    public static string PerformOcr(
        List<System.Drawing.Bitmap>? images,
        int maxPages = 1)
    {
        // A null list returns an empty string without creating the engine; an empty list still
        // creates the engine and returns an empty string.
        if (images == null) return "";

        var sb = new StringBuilder();

        var tessDataPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tessdata");

        var pageNumber = 1;
        using var engine = new TesseractEngine(tessDataPath, "deu", EngineMode.Default);
        // The variables are set once before the loop, so they hold for every page; only characters
        // in the whitelist can appear in the recognized text.
        engine.SetVariable("tessedit_pageseg_mode", "11");
        engine.SetVariable("tessedit_char_whitelist",
            "ABCDEFGHIJKLMNOPQRSTUVWXYZÄÖÜabcdefghijklmnopqrstuvwxyzäöüß0123456789()*+&-_,.'\t :/¹²³⁴⁵⁶⁷⁸⁹");
        foreach (var image in images)
        {
            // Only the first maxPages images are read; with zero or less, nothing is
            // processed and only PostProcess of an empty string is returned.
            if (pageNumber > maxPages) break;
            // pageNumber counts the images taken: with maxPages 2, images one and two are
            // processed and the loop breaks before the third.
            pageNumber++;
            using var img = ConvertBitmapToPix(image);
            // The segmentation mode for this page is passed directly to Process.
            using var page = engine.Process(img, PageSegMode.SingleBlock);
            // GetHOCRText is given page number 1 for every image, so each appended chunk is an
            // hOCR fragment numbered as page one.
            sb.AppendLine(page.GetHOCRText(1));
        }

        return PostProcess(sb.ToString());
    }


    private static Pix? ConvertBitmapToPix(System.Drawing.Bitmap bitmap)
    {
        using var ms = new MemoryStream();
        bitmap.Save(ms, ImageFormat.Png);
        ms.Position = 0;
        // Leptonica decodes the PNG bytes into a Pix, which the caller disposes.
        return Pix.LoadFromMemory(ms.ToArray());
    }

    private static string PostProcess(string ocrOutput)
    {
        // hOCR escapes some characters as HTML numeric references; these three become the
        // superscript digits ¹, ² and ³, which the whitelist also allows, and any other reference
        // stays as it is.
        return ocrOutput
            .Replace("&#39;", "¹")
            .Replace("&#34;", "²")
            .Replace("&#35;", "³");
    }


    public static string PerformOcrWithDiagnostics(List<System.Drawing.Bitmap> images)
    {
        var sb = new StringBuilder();
        var tessDataPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tessdata");

        using var engine = new TesseractEngine(tessDataPath, "deu", EngineMode.Default);
        foreach (var bitmap in images)
        {
            using var img = ConvertBitmapToPix(bitmap);

            using var page = engine.Process(img);

            var text = page.GetText();
            // Each image adds its mean confidence, the plain text and then the same page again
            // word by word from the layout iterator.
            sb.AppendFormat("Mean confidence: {0}", page.GetMeanConfidence());
            sb.AppendFormat("Text (GetText): \r\n{0}", text);
            sb.AppendFormat("Text (iterator):");

            using var iter = page.GetIterator();
            iter.Begin();

            do
            {
                // Marks the first word of each layout block.
                if (iter.IsAtBeginningOf(PageIteratorLevel.Block)) sb.AppendFormat("<BLOCK>");
                sb.Append(iter.GetText(PageIteratorLevel.Word));
                sb.AppendFormat(" ");

                if (iter.IsAtFinalOf(PageIteratorLevel.TextLine, PageIteratorLevel.Word)) sb.AppendLine();
                // Moves to the next word in the line; when the line is done, it tries the next
                // line, then the next paragraph, then the next block, and stops when no block
                // remains. A line break follows each line's last word, and another follows a
                // paragraph's last line.
                if (!iter.Next(PageIteratorLevel.TextLine, PageIteratorLevel.Word))
                {
                    if (iter.IsAtFinalOf(PageIteratorLevel.Para, PageIteratorLevel.TextLine)) sb.AppendLine();
                    if (!iter.Next(PageIteratorLevel.Para, PageIteratorLevel.TextLine))
                        if (!iter.Next(PageIteratorLevel.Block, PageIteratorLevel.Para))
                            if (!iter.Next(PageIteratorLevel.Block))
                                break;
                }
            } while (true);
        }

        return sb.ToString();
    }
}
