using System.Text.Json;
using Fenrotec.Hub.Blazor.Infrastructure.Api;

namespace SelreTia.Common.Extensions;

public static class ApiExceptionExtensions
{
    /// <summary>
    /// Extrahiert die Fehlermeldung aus der ProblemDetail-Response.
    /// </summary>
    public static string GetDetail(this ApiException apiException)
    {
        // Falls back to the exception message when the body is empty, is not a JSON object, or has
        // no "detail" string.
        if (string.IsNullOrEmpty(apiException.Response))
        {
            return apiException.Message;
        }

        try
        {
            using var doc = JsonDocument.Parse(apiException.Response);
            if (doc.RootElement.TryGetProperty("detail", out var detailElement))
            {
                // A "detail" that is not a JSON string makes GetString throw
                // InvalidOperationException, as does a body that is not an object.
                return detailElement.GetString() ?? apiException.Message;
            }
        }
        catch (Exception ex) when (ex is JsonException or InvalidOperationException)
        {
            // Falls Parsing fehlschlägt, gib die ursprüngliche Message zurück
        }

        return apiException.Message;
    }

    /// <summary>
    /// Prüft, ob die Exception eine spezifische Business-Logik-Fehlermeldung enthält.
    /// </summary>
    public static bool IsBusinessLogicError(this ApiException apiException, string errorPattern)
    {
        var detail = apiException.GetDetail();
        // Compared as a case-insensitive substring of the detail, or of the message when there is
        // no detail.
        return detail.Contains(errorPattern, StringComparison.OrdinalIgnoreCase);
    }
}
