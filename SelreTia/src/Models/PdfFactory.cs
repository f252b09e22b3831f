using MigraDoc.DocumentObjectModel;
using MigraDoc.DocumentObjectModel.Shapes;
using MigraDoc.Rendering;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace SelreTia.Models
{
    public class PdfFactory
    {
        public PdfFactory()
        {
        }

        /// <summary>
        /// Builds one A4 page per bitmap and writes the PDF into the user's Documents folder under
        /// the given name, overwriting an existing file.
        /// </summary>
        public PdfFactory(List<Bitmap> images, string fileName)
        {
            // Create a new MigraDoc document
            Document document = new Document();

            // Create a renderer and attach the MigraDoc document to it
            PdfDocumentRenderer renderer = new PdfDocumentRenderer
            {
                Document = document
            };

            var tempFiles = new List<string>();
            // Add one section/page for each image
            foreach (var image in images)
            {
                // Create a new section
                Section section = document.AddSection();

                // A4 at 210 x 297 mm with zero margins, so the image below can be stretched over
                // the whole page.
                section.PageSetup.PageWidth = Unit.FromMillimeter(210);
                section.PageSetup.PageHeight = Unit.FromMillimeter(297);
                section.PageSetup.TopMargin = 0;
                section.PageSetup.BottomMargin = 0;
                section.PageSetup.LeftMargin = 0;
                section.PageSetup.RightMargin = 0;


                Paragraph paragraph = section.AddParagraph();

                // Add the image to the paragraph
                string temp = SaveTempImage(image);
                tempFiles.Add(temp);
                // MigraDoc adds images by file path, hence the bitmap is first written to a temp
                // PNG; these files are deleted once the document is rendered.
                MigraDoc.DocumentObjectModel.Shapes.Image pImage = paragraph.AddImage(temp);

                // Width and height are both forced to the page size, so images that are not
                // A4-proportioned get distorted.
                pImage.Width = section.PageSetup.PageWidth;
                pImage.Height = section.PageSetup.PageHeight;
            }


            // Rendering must happen before PdfDocument is read, otherwise there are no pages to
            // draw on.
            renderer.RenderDocument();
            tempFiles.ForEach(File.Delete);
            // Den MigraDoc-generierten PDF-Dateibasiserten Document für die Bearbeitung an PDFSharp übergeben
            PdfDocument pdf = renderer.PdfDocument;


            // Annotation hinzufügen
            if (pdf.Pages.Count > 0)
            {
                // Only the first page gets the rectangle and text annotation.
                PdfPage page = pdf.Pages[0];


                using XGraphics gfx = XGraphics.FromPdfPage(page);
                // Alpha 128 makes the blue fill half transparent so the scan underneath stays
                // visible.
                XSolidBrush brush = new XSolidBrush(XColor.FromArgb(128, 0, 0, 255));
                gfx.DrawRectangle(brush, new XRect(100, 150, 100, 150));

                // Define the rectangle location and dimensions for the annotation.
                PdfRectangle rect = new PdfRectangle(new XRect(100, 150, 200, 300));


                // Next create an annotation for the first page.
                // To add links to your PDF document, you can use PdfLinkAnnotation instead.
                PdfSharp.Pdf.Annotations.PdfTextAnnotation annotation = new PdfSharp.Pdf.Annotations.PdfTextAnnotation
                {
                    Title = "Info",
                    Contents = "Test 123",
                    Flags = PdfSharp.Pdf.Annotations.PdfAnnotationFlags.ReadOnly,
                    Rectangle = rect,
                };

                // Add annotation to page.
                page.Annotations.Add(annotation);
            }

            // ... and save it
            string path = Path.Combine(
                 Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
                fileName);
            pdf.Save(path);
        }
        private static string SaveTempImage(Bitmap image)
        {
            // A fresh GUID per image keeps parallel or repeated calls from overwriting each
            // other's temp files.
            string tempFilePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".png");
            image.Save(tempFilePath, ImageFormat.Png);
            return tempFilePath;
        }

    }
}
