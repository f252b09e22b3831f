using System.Text;
using Microsoft.Win32;

namespace SelreTia.Common.LLM.Local;

/// <summary>
/// Protokoll der lokalen Vertragsextraktion für Tuning und Leistungsvergleiche.
/// Für jeden Aufruf wird eine Zeile in eine CSV-Datei angehängt, mit Dokument, Modell,
/// Feldern, Tokenzahlen, Dauern, Prozessor und Fehler.
/// Die CSV-Datei lässt sich direkt in Excel öffnen (Semikolon als Trennzeichen).
/// </summary>
public static class LocalExtractionLog
{
    private static readonly object WriteLock = new();
    /// <summary>
    /// Registry read happens once, on the first log row, not per call.
    /// </summary>
    private static readonly Lazy<string> ProcessorName = new(ReadProcessorName);

    /// <summary>Dezimaltrenner deutsch, damit Zahlen in Excel als Zahlen ankommen.</summary>
    private static readonly System.Globalization.CultureInfo German = System.Globalization.CultureInfo.GetCultureInfo("de-DE");

    /// <summary>
    /// One file per user profile; every extraction appends to it, it is never rotated here.
    /// </summary>
    public static string FilePath { get; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        "SelreTia", "Logs", "lokale-extraktion.csv");

    /// <summary>
    /// Hängt eine Zeile für einen Aufruf an; eine neue Datei beginnt mit der Kopfzeile. Ein
    /// Schreibfehler wird nur gemeldet, damit die Extraktion selbst nicht daran scheitert.
    /// </summary>
    public static void Append(string? documentName, string modelPath, ExtractionPlan plan, GenerationResult? result,
        TimeSpan duration, string? error)
    {
        var sb = new StringBuilder();
        lock (WriteLock)
        {
            try
            {
                if (!File.Exists(FilePath))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
                    AppendRow(sb, "Zeitpunkt", "Dokument", "Modell", "Vertragsform", "Felder aus dem Text",
                        "Offene Felder", "Prompt-Token", "davon aus dem Cache", "Generierte Token", "Laden (s)",
                        "Prompt (s)", "Generierung (s)", "Gesamt (s)", "JSON-Schema", "Token-Limit", "Prozessor", "Fehler");
                }

                AppendRow(sb,
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss", German),
                    documentName ?? "",
                    Path.GetFileName(modelPath.TrimEnd('\\', '/')),
                    plan.Form?.Name ?? "",
                    string.Join(", ", plan.Settled.Keys),
                    string.Join(", ", plan.OpenFields.Select(f => f.Name)),
                    result?.PromptTokens.ToString(German) ?? "",
                    result?.CachedPromptTokens.ToString(German) ?? "",
                    result?.GeneratedTokens.ToString(German) ?? "",
                    Seconds(result?.LoadDuration),
                    Seconds(result?.PromptDuration),
                    Seconds(result?.GenerationDuration),
                    Seconds(duration),
                    result is null ? "" : result.JsonSchemaEnforced ? "ja" : "nein",
                    result is null ? "" : result.HitTokenLimit ? "ja" : "nein",
                    ProcessorName.Value,
                    error ?? "");
                File.AppendAllText(FilePath, sb.ToString(), Encoding.UTF8);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                System.Diagnostics.Trace.TraceWarning($"LocalExtractionLog: Zeile nicht geschrieben — {ex.Message}");
            }
        }
    }

    /// <summary>Laufzeit in Sekunden, sofern gemessen wurde; sonst leer.</summary>
    private static string Seconds(TimeSpan? duration) => duration?.TotalSeconds.ToString("F2", German) ?? "";

    /// <summary>
    /// Every value goes through Escape, so a semicolon inside a value cannot shift the columns of
    /// the row.
    /// </summary>
    private static void AppendRow(StringBuilder sb, params string[] values)
        => sb.AppendLine(string.Join(';', values.Select(Escape)));

    /// <summary>
    /// Bereitet einen Wert als CSV-Zelle auf: Zeilenumbrüche werden zu Leerzeichen, Werte
    /// mit führendem =, +, -, @ oder Tabulator bekommen einen Apostroph vorangestellt,
    /// damit Excel sie nicht als Formel auswertet, und Werte mit Semikolon oder
    /// Anführungszeichen werden in Anführungszeichen gesetzt.
    /// </summary>
    private static string Escape(string value)
    {
        // Line breaks are flattened first so one call stays one CSV row, and quoting below needs
        // no multi-line handling.
        value = value.Replace("\r", " ").Replace("\n", " ");
        // The prefix is checked after flattening, so a value starting with a newline followed by =
        // is not prefixed; a leading space stays as it is.
        if (value.Length > 0 && value[0] is '=' or '+' or '-' or '@' or '\t')
        {
            value = "'" + value;
        }

        // Inner quotes are doubled, e.g. a"b;c becomes "a""b;c".
        return value.IndexOfAny(new[] { ';', '"' }) >= 0
            ? "\"" + value.Replace("\"", "\"\"") + "\""
            : value;
    }

    private static string ReadProcessorName()
    {
        // Without a registry (Linux) Registry.LocalMachine is null; the column stays blank there.
        if (!OperatingSystem.IsWindows())
            return "";
        try
        {
            // Only the first processor entry is read; on multi-socket machines the other entries
            // are ignored.
            using var key = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\System\CentralProcessor\0");
            // Missing key or value gives an empty string, so the log column is blank instead of
            // the write failing.
            return (key?.GetValue("ProcessorNameString") as string)?.Trim() ?? "";
        }
        catch (Exception ex) when (ex is System.Security.SecurityException or UnauthorizedAccessException or IOException)
        {
            return "";
        }
    }
}
