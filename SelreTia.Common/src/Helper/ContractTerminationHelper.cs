/*
 * Builds a German termination letter for one or more mobile numbers as a MigraDoc document,
 * renders it to PDF, saves it in the user's Documents folder and opens it with the default
 * program. Paragraphs are added to a single section in reading order: sender block, small
 * return-address line, recipient, fax note, date, subject, body and signature. The subject and
 * body wording switches between singular and plural based on how many numbers are passed.
 */
using System;
using System.Diagnostics;
using System.IO;
using MigraDoc.DocumentObjectModel;
using MigraDoc.Rendering;

namespace SelreTia.Common.Helper
{
    public class ContractTerminationHelper
    {
        /// <summary>
        /// mobilfunknummern must not be null, because string.Join throws on a null array. An empty
        /// array gives neither the one-number nor the several-numbers case. The plural texts are
        /// then used with an empty number list.
        /// </summary>
        public static void GenerateKündigungPdf(string fileName, string absenderName, string absenderAdresse, string absenderPLZOrt,
                                        string[] mobilfunknummern, string empfängerFirma, string empfängerAdresse, string empfängerPLZOrt, string faxNummer, DateTime datum)
        {
            try
            {
                // Create a new MigraDoc document
                Document document = new Document();
                Section section = document.AddSection();

                // Page setup
                section.PageSetup.TopMargin = Unit.FromCentimeter(1);
                section.PageSetup.LeftMargin = Unit.FromCentimeter(2);
                section.PageSetup.RightMargin = Unit.FromCentimeter(1);

                // Define fonts
                string fontName = "Arial";

                // Sender
                Paragraph senderPara = section.AddParagraph($"{absenderName}\n{absenderAdresse}\n{absenderPLZOrt}");
                senderPara.Format.Font.Size = 12;
                senderPara.Format.Alignment = ParagraphAlignment.Right;
                senderPara.Format.SpaceAfter = "2.0cm";

                // The one-line return address joins sender name, street and place with dashes at 7
                // pt. It is underlined, and it is the only paragraph that sets a font name.
                double fontSizeAbsender = 7;
                // Sender's small address
                string senderAddressLine = $"{absenderName} – {absenderAdresse} - {absenderPLZOrt}";
                Paragraph senderAddressPara = section.AddParagraph(senderAddressLine);
                senderAddressPara.Format.Font.Size = fontSizeAbsender;
                senderAddressPara.Format.Font.Name = fontName;
                senderAddressPara.Format.Font.Underline = Underline.Single;
                senderAddressPara.Format.SpaceAfter = Unit.FromCentimeter(0.5);


                // Recipient
                Paragraph recipientPara = section.AddParagraph($"{empfängerFirma}\n{empfängerAdresse}\n{empfängerPLZOrt}");
                recipientPara.Format.Font.Size = 12;

                // Fax number
                Paragraph faxPara = section.AddParagraph("vorab per FAX an: " + faxNummer);
                faxPara.Format.Font.Size = 12;
                faxPara.Format.SpaceBefore = "0.3cm";
                faxPara.Format.SpaceAfter = "1cm";

                // Date
                Paragraph datePara = section.AddParagraph(datum.ToString("dd.MM.yyyy"));
                datePara.Format.Font.Size = 12;
                datePara.Format.Alignment = ParagraphAlignment.Right;
                datePara.Format.SpaceAfter = Unit.FromCentimeter(1);

                // Subject line
                string mobileNumbersText = string.Join(", ", mobilfunknummern);
                // Replaces only the last ", " with " und ". Example: {"A", "B", "C"} joins to "A,
                // B, C" and becomes "A, B und C". Two numbers give "A und B". A single number is
                // left as it is.
                if (mobilfunknummern.Length > 1)
                {
                    mobileNumbersText = mobileNumbersText.Substring(0, mobileNumbersText.LastIndexOf(", ")) + " und " + mobileNumbersText.Substring(mobileNumbersText.LastIndexOf(", ") + 2);
                }

                // Exactly one number selects the singular "Vertrags"/"Vertrag" wording. Zero or
                // several numbers select the plural "Verträge" wording, and the body follows the
                // same rule.
                Paragraph subjectPara = mobilfunknummern.Length == 1 ?
                        section.AddParagraph("Kündigung des Vertrags " + mobileNumbersText) :
                        section.AddParagraph("Kündigung der Verträge " + mobileNumbersText);
                subjectPara.Format.Font.Size = 14;
                subjectPara.Format.Font.Bold = true;
                subjectPara.Format.SpaceAfter = Unit.FromCentimeter(1);

                // Letter body
                Paragraph bodyPara = mobilfunknummern.Length == 1 ?
                    section.AddParagraph(
                        $"Sehr geehrte Damen und Herren,\n\n" +
                        $"hiermit kündige ich den zwischen Ihnen und mir bestehenden Vertrag für die Nummer {mobileNumbersText} fristgerecht zum nächstmöglichen Termin.\n\n" +
                        $"Bitte senden Sie mir eine schriftliche Bestätigung dieser Kündigung unter Angabe des Beendigungszeitpunktes zu.\n\n\n" +
                        $"Mit freundlichen Grüßen") :
                    section.AddParagraph(
                        $"Sehr geehrte Damen und Herren,\n\n" +
                        $"hiermit kündige ich die zwischen Ihnen und mir bestehenden Verträge für die Nummern {mobileNumbersText} fristgerecht zum nächstmöglichen Termin.\n\n" +
                        $"Bitte senden Sie mir eine schriftliche Bestätigung dieser Kündigungen unter Angabe des jeweiligen Beendigungszeitpunktes zu.\n\n\n" +
                        $"Mit freundlichen Grüßen");

                bodyPara.Format.Font.Size = 12;
                bodyPara.Format.SpaceAfter = "1.5cm";

                // Signature
                Paragraph signaturePara = section.AddParagraph(absenderName);
                signaturePara.Format.Font.Size = 12;

                // Render the document to PDF
                PdfDocumentRenderer renderer = new PdfDocumentRenderer();
                renderer.Document = document;
                // Rendering runs before any file is touched, so a layout failure leaves an
                // existing PDF of the same name in place.
                renderer.RenderDocument();

                // Save the PDF file
                string filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), fileName);
                // Prüfen, ob die Datei bereits existiert
                if (File.Exists(filePath))
                {
                    // An existing file is deleted before saving. An IOException, such as the file
                    // being open in a viewer, becomes an exception with a German message asking
                    // the user to close it. Other delete errors propagate unchanged.
                    try
                    {
                        File.Delete(filePath); // Versuchen, die Datei zu löschen
                    }
                    catch (IOException)
                    {
                        // Datei ist gesperrt oder wird verwendet
                        throw new Exception($"Die PDF-Datei '{filePath}'ist bereits geöffnet oder wird blockiert. Bitte versuchen Sie diese manuell zu schließen bzw. löschen.");                        
                    }
                }
                renderer.Save(filePath);

                // UseShellExecute must be true so the operating system opens the PDF path with its
                // associated application. Without it, the path would be treated as an executable
                // to launch.
                Process.Start(new ProcessStartInfo(filePath)
                {
                    UseShellExecute = true // Öffnet die Datei mit dem Standardprogramm
                });

            }
            catch (Exception)
            {
                throw;
            }
        }
    }
}
