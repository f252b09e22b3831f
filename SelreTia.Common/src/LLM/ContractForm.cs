namespace SelreTia.Common.LLM;

/// <summary>
/// Eine Vertragsform (Auftragsformular) und die Felder, die auf ihr stehen.
/// </summary>
public sealed class ContractForm(string name, IEnumerable<string> fields)
{
    /// <summary>Die Überschrift, an der die Form im Dokumenttext erkannt wird.</summary>
    public string Name { get; } = name;

    public IReadOnlySet<string> Fields { get; } = fields.ToHashSet();
}
