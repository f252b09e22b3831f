namespace SelreTia.Common.Models;

/// <summary>
/// A single setting in table KeyValue; unique per (Key, Scope).
/// </summary>
public class KeyValue : BaseEntity
{
    public string Key { get; set; } = string.Empty;
    public string? Value { get; set; }
    public string Scope { get; set; } = "Default";
    public DateTime LastUpdated { get; set; }
}
