/*
 * Maps font family and style requests to TTF file names, then reads those files from a Fonts
 * folder under the application's base directory. PDFsharp calls ResolveTypeface first and passes
 * the returned face name to GetFont.
 */
using System.IO;
using PdfSharp.Fonts;

namespace SelreTia.Resolver
{
    public class CustomFontResolver : IFontResolver
    {
        public FontResolverInfo ResolveTypeface(
            string familyName,
            bool isBold,
            bool isItalic)
        {
            // Lower-casing makes the match case-insensitive, so "ARIAL" and "Arial" both reach the
            // arial case.
            switch (familyName.ToLower())
            {
                case "arial":
                    // Bold-and-italic must be tested first; otherwise the single-style checks
                    // below would catch it.
                    if (isBold && isItalic)
                        return new FontResolverInfo("Arial-BoldItalic.ttf");
                    if (isBold)
                        return new FontResolverInfo("Arial-Bold.ttf");
                    if (isItalic)
                        return new FontResolverInfo("Arial-Italic.ttf");
                    return new FontResolverInfo("Arial-Regular.ttf");

                case "arial unicode ms":
                    // The bold and italic flags are ignored here, so every style uses this one
                    // file.
                    return new FontResolverInfo("ArialUni.ttf");

                case "courier new":
                    if (isBold && isItalic)
                        return new FontResolverInfo("CourierNew-BoldItalic.ttf");
                    if (isBold)
                        return new FontResolverInfo("CourierNew-Bold.ttf");
                    if (isItalic)
                        return new FontResolverInfo("CourierNew-Italic.ttf");
                    return new FontResolverInfo("CourierNew-Regular.ttf");

                default:
                    // Any other family is handed to the platform resolver as Arial with the
                    // requested styles.
                    return PlatformFontResolver.ResolveTypeface(
                        "Arial",
                        isBold,
                        isItalic);
            }
        }

        public byte[] GetFont(string faceName)
        {
            string appDir = AppContext.BaseDirectory;
            string fontPath = Path.Combine(appDir, "Fonts", faceName);
            // A face name with no matching file in Fonts makes this throw.
            return File.ReadAllBytes(fontPath);
        }
    }
}
