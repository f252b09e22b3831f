using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using QRCoder;
using SelreTia.Common.Constants;
using SelreTia.Common.Helper;

namespace SelreTia.UI.Helper;

public static class QrCodeGenerator
{
    /// <summary>
    /// Phones must reach this host on MobileHostSettings.Port in the same network; the address is resolved anew
    /// on each call.
    /// </summary>
    public static string GetBaseUrl() =>
        $"http://{LocalNetworkHelper.GetLocalIpAddress()}:{MobileHostSettings.Port}/";

    /// <summary>
    /// Gibt die vollständige Login-URL zurück.
    /// </summary>
    public static string GetLoginUrl(string accessToken) =>
        GetBaseUrl() + "?q=" + Uri.EscapeDataString(accessToken);


    public static BitmapSource GenerateQrCode(string accessToken)
    {
        return GenerateQrCodeForUrl(GetLoginUrl(accessToken));
    }


    public static BitmapSource GenerateQrCodeForUrl(string url)
    {
        // QRCoder 1.x: Hash-Parameter optional; ECCLevel.Q passt gut für sichtbare Codes.
         using var qrGenerator = new QRCodeGenerator();
        using var qrCodeData = qrGenerator.CreateQrCode(url, QRCodeGenerator.ECCLevel.Q);
        using var qrCode = new QRCode(qrCodeData);
        // 20 pixels per QR module, so the image grows with the URL length and the number of
        // modules it needs.
        using var qrCodeImage = qrCode.GetGraphic(20);

        return ConvertBitmapToBitmapSource(qrCodeImage);
    }
 

    private static BitmapSource ConvertBitmapToBitmapSource(Bitmap bitmap)
    {
        // GetHbitmap creates a GDI handle the garbage collector does not track; it must be
        // released here or each generated code leaks one handle.
        var hBitmap = bitmap.GetHbitmap();
        try
        {
            return Imaging.CreateBitmapSourceFromHBitmap(
                hBitmap,
                IntPtr.Zero,
                Int32Rect.Empty,
                BitmapSizeOptions.FromEmptyOptions());
        }
        finally
        {
            // Safe only after CreateBitmapSourceFromHBitmap has returned, since the BitmapSource
            // then holds its own copy of the pixels.
            DeleteObject(hBitmap);
        }
    }

    [DllImport("gdi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
    private static extern bool DeleteObject(IntPtr hObject);
}
