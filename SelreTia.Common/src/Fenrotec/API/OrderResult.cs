using Fenrotec.Hub.Blazor.Infrastructure.Api;

namespace SelreTia.Common.Fenrotec.API;

/// <summary>
/// Ergebnis einer Paketbestellung für die Oberfläche: Titel und Text der Meldung, bei Erfolg die Id des
/// bestellten Pakets und die gewählte Option.
/// </summary>
public class OrderResult
{
    public Guid Id { get; set; }
    public bool Success { get; set; }
    public string Message { get; set; } = "";
    public string Title { get; set; } = "";
    public PackageOptionDto? OrderedPackage { get; set; }
}
