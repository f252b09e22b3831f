using Microsoft.ML.OnnxRuntimeGenAI;

namespace SelreTia.Common.LLM.Local;

/// <summary>
/// Optionen für eine Generierung mit dem lokalen Modell.
/// </summary>
public sealed record GenerationOptions
{
    /// <summary>Maximale Anzahl neuer Token.</summary>
    public int MaxNewTokens { get; init; } = 1024;

    /// <summary>
    /// JSON-Schema, das die Ausgabe per Grammatik einschränkt; ohne Schema ist die
    /// Ausgabe frei und ohne Garantie.
    /// </summary>
    public string? JsonSchema { get; init; }

    /// <summary>
    /// Token, die die Grammatik eindeutig vorgibt, direkt übernehmen, statt sie einzeln
    /// zu generieren.
    /// </summary>
    public bool FastForwardTokens { get; init; } = true;

    /// <summary>
    /// Den Prompt-Cache für Folgeabfragen wiederverwenden, statt den gemeinsamen Prompt
    /// jedes Mal neu zu verarbeiten.
    /// </summary>
    public bool ReusePromptCache { get; init; } = true;

    /// <summary>
    /// Temperatur; 0 für deterministische, reproduzierbare Ausgabe.
    /// </summary>
    public double Temperature { get; init; } = 0.0;
}

/// <summary>Ergebnis einer Generierung inklusive Leistungsdaten.</summary>
public sealed class GenerationResult
{
    /// <summary>
    /// Empty rather than null, so callers can pass Text on without a null check.
    /// </summary>
    public string Text { get; init; } = string.Empty;

    /// <summary>Anzahl Eingabetoken.</summary>
    public int PromptTokens { get; init; }

    /// <summary>Davon aus dem Prompt-Cache wiederverwendet.</summary>
    public int CachedPromptTokens { get; init; }

    /// <summary>Anzahl generierter Token.</summary>
    public int GeneratedTokens { get; init; }

    /// <summary>Ladezeit des Modells.</summary>
    public TimeSpan LoadDuration { get; init; }

    /// <summary>Zeit für Eingabetoken-Verarbeitung.</summary>
    public TimeSpan PromptDuration { get; init; }

    /// <summary>Zeit für die Generierung der Ausgabetoken.</summary>
    public TimeSpan GenerationDuration { get; init; }

    /// <summary>Ob ein JSON-Schema die Dekodierung eingeschränkt hat.</summary>
    public bool JsonSchemaEnforced { get; init; }

    /// <summary>Ob die Generierung am Token-Limit endete.</summary>
    public bool HitTokenLimit { get; init; }

    /// <summary>Kopie mit ersetztem Text; alle übrigen Werte bleiben unverändert.</summary>
    public GenerationResult WithText(string text) => new()
    {
        Text = text,
        PromptTokens = PromptTokens,
        CachedPromptTokens = CachedPromptTokens,
        GeneratedTokens = GeneratedTokens,
        LoadDuration = LoadDuration,
        PromptDuration = PromptDuration,
        GenerationDuration = GenerationDuration,
        JsonSchemaEnforced = JsonSchemaEnforced,
        HitTokenLimit = HitTokenLimit,
    };
}

/// <summary>
/// Wird ausgelöst, wenn das lokale Modell nicht verfügbar ist.
/// </summary>
public sealed class LocalLlmUnavailableException(string message, Exception? inner = null)
    : Exception(message, inner);
