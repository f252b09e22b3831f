namespace SelreTia.Common.Models;

/// <summary>
/// One entry of the in-app version timeline.
/// </summary>
public class VersionHistory
{
    public string? VersionNumber { get; set; }
    public string Headline { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public DateTime VersionDate { get; set; }
}
