using System.Diagnostics;
using SelreTia.Common.Helper;

namespace SelreTia.Common.LLM.Local;

/// <summary>
/// Vertragsextraktion mit dem konfigurierten lokalen Modell.
///
/// NuExtract-Modelle erhalten ihr eigenes Eingabeformat mit dem Schema als Vorlage,
/// alle anderen Modelle einen System- und einen Benutzerprompt.
/// </summary>
public static class LocalContractExtractor
{
    /// <summary>
    /// Upper bound on generated tokens; a run that reaches it is treated as failed by
    /// ExtractWithConfiguredModelAsync, so lowering it makes long contracts fail rather than return
    /// truncated JSON.
    /// </summary>
    private const int MaxNewTokens = 1024;
    /// <summary>
    /// Guards only the choice and replacement of _sharedEngine, not the generation calls
    /// themselves.
    /// </summary>
    private static readonly object SharedEngineLock = new();
    private static OnnxGenAiEngine? _sharedEngine;

    public static GenerationOptions CreateOptions(bool fastForwardTokens, bool reusePromptCache)
    {
        return new GenerationOptions
        {
            MaxNewTokens = MaxNewTokens,
            JsonSchema = ContractExtractionPrompt.JsonSchema,
            FastForwardTokens = fastForwardTokens,
            ReusePromptCache = reusePromptCache,
            Temperature = 0.0
        };
    }

    /// <summary>
    /// Default used when ExtractAsync gets no options: schema-constrained, fast-forward and prompt
    /// cache on, temperature 0.
    /// </summary>
    public static GenerationOptions Options { get; } = CreateOptions(true, true);

    /// <summary>
    /// Ganzer Vertrag mit einem bereits geladenen Modell. Felder, die der Dokumenttext
    /// schon belegt oder die die Vertragsform nicht kennt, werden im Prompt gar nicht
    /// erst gefragt, und die Antwort geht durch dieselbe Nachbearbeitung wie bei den
    /// Cloud-Modellen. Ist kein Feld mehr offen, kehrt die Extraktion ohne Modellaufruf zurück.
    /// </summary>
    public static async Task<GenerationResult> ExtractAsync(OnnxGenAiEngine engine, string layoutText,
        CancellationToken ct = default, GenerationOptions? options = null)
    {
        options ??= Options;
        var plan = Plan(layoutText);
        // With no open field the model is never called, and the post-processor still fills the
        // settled fields from the text starting from an empty JSON object.
        if (plan.OpenFields.Count == 0)
        {
            // Nichts mehr zu extrahieren — alle Felder sind bereits aus dem Text geholt.
            return new GenerationResult { Text = ContractExtractionPostProcessor.Process("{}", layoutText), JsonSchemaEnforced = options.JsonSchema is not null };
        }

        var openFields = plan.OpenFields;
        var useSchema = options.JsonSchema is not null;
        GenerationResult result;
        // The schema passed here is narrowed to the open fields, so settled or form-foreign fields
        // cannot appear in the model output; a null JsonSchema in options switches constraining
        // off for both branches.
        if (engine.UsesNuExtractFormat)
        {
            // NuExtract bekommt keine Anweisung, sondern das Schema als Vorlage im Eingabetext.
            result = await engine.GenerateAsync(string.Empty, ContractExtractionPrompt.BuildNuExtractInput(layoutText, openFields), options with
            {
                JsonSchema = useSchema ? ContractExtractionPrompt.BuildJsonSchema(openFields, true) : null
            }, ct);
        }
        else
        {
            // The user message gets only the layout text, not the open fields; the field
            // restriction comes solely through the narrowed schema, so with JsonSchema null this
            // branch asks for all fields the system prompt names.
            result = await engine.GenerateAsync(ContractExtractionPrompt.SystemPrompt, ContractExtractionPrompt.BuildUserMessage(layoutText),
                options with { JsonSchema = useSchema ? ContractExtractionPrompt.BuildJsonSchema(openFields, false) : null }, ct);
        }

        // Post-processing runs on the model text, so the returned Text differs from what the model
        // produced while token counts and timings are kept.
        return result.WithText(ContractExtractionPostProcessor.Process(result.Text, layoutText));
    }

    /// <summary>
    /// Bestimmt, welche Felder das Modell bekommt: Felder, die der Dokumenttext schon
    /// belegt, entfallen; eine erkannte Vertragsform begrenzt die Felder, sonst entfallen
    /// die reinen Erweiterungsfelder. Wird beim Extrahieren und im Protokoll verwendet,
    /// damit es keine zweite davon abweichende Regel gibt.
    /// </summary>
    public static ExtractionPlan Plan(string layoutText)
    {
        var settled = ContractExtractionPostProcessor.ExtractFromDocument(layoutText);
        var form = ContractForms.Detect(layoutText);
        // A detected form wins over the extension rule: its field list alone decides, even for
        // extension-only fields; without a form those fields are always dropped.
        var open = ContractExtractionPrompt.Fields.Where(f => !settled.ContainsKey(f.Name)
            && (form is not null ? form.Fields.Contains(f.Name) : !ContractForms.ExtensionOnlyFields.Contains(f.Name))).ToList();
        return new ExtractionPlan(settled, open, form);
    }

    /// <summary>
    /// Extrahiert mit dem in den Einstellungen hinterlegten lokalen Modell.
    ///
    /// Das Modell bleibt über Aufrufe hinweg im Speicher. Jeder Aufruf wird mit Dauer,
    /// Ergebnis und etwaigem Fehler protokolliert.
    /// </summary>
    public static async Task<string> ExtractWithConfiguredModelAsync(string layoutText, CancellationToken ct = default, string? documentName = null)
    {
        var modelPath = KeyValueHelper.Instance.LocalLlmModelPath;
        // Checked before the stopwatch and try, so a missing model directory throws without
        // writing a log row.
        if (!OnnxGenAiEngine.IsModelDirectory(modelPath))
        {
            throw new InvalidOperationException($"Im Ordner '{modelPath}' liegt kein lokales KI-Modell (genai_config.json fehlt). Bitte unter Einstellungen → KI das Verzeichnis des lokalen Modells prüfen.");
        }

        // Die Zeit umfasst auch ein etwaiges Laden des Modells.
        var stopwatch = Stopwatch.StartNew();
        GenerationResult? result = null;
        string? error = null;
        try
        {
            // The engine is obtained inside the try so model loading time and load errors are both
            // timed and logged.
            result = await ExtractAsync(GetSharedEngine(), layoutText, ct);
            if (result.HitTokenLimit)
            {
                // Thrown after result is set, so the log row still carries the token counts of the
                // truncated run together with this message.
                throw new InvalidOperationException("Das lokale Modell hat das Token-Limit erreicht, ohne die Antwort abzuschließen.");
            }

            return result.Text;
        }
        catch (Exception exc) when (exc is not OperationCanceledException)
        {
            error = exc.Message;
            throw;
        }
        finally
        {
            // Plan is recomputed here instead of reusing the one from ExtractAsync; since it
            // depends only on layoutText, the logged fields match those asked.
            LocalExtractionLog.Append(documentName, modelPath, Plan(layoutText), result, stopwatch.Elapsed, error);
        }
    }

    /// <summary>
    /// Lädt das in den Einstellungen hinterlegte Modell vorab, damit Folgeaufrufe von
    /// <see cref="ExtractWithConfiguredModelAsync"/> es bereits im Speicher finden.
    /// </summary>
    public static Task PreloadConfiguredModelAsync(CancellationToken ct = default)
    {
        return GetSharedEngine().LoadAsync(ct);
    }

    /// <summary>
    /// Gemeinsame Engine für alle Aufrufe, unter der Sperre belegt. Ändert sich das
    /// Modellverzeichnis, wird die bisherige Engine freigegeben und eine neue erzeugt.
    /// </summary>
    private static OnnxGenAiEngine GetSharedEngine()
    {
        var modelPath = KeyValueHelper.Instance.LocalLlmModelPath;
        lock (SharedEngineLock)
        {
            // Path comparison ignores case, so a setting that differs only in letter case keeps
            // the loaded model.
            if (_sharedEngine is not null && string.Equals(_sharedEngine.ModelDirectory, modelPath, StringComparison.OrdinalIgnoreCase))
            {
                return _sharedEngine;
            }

            // Disposed while still under the lock; a caller that fetched the old engine just
            // before a path change may still be using it.
            _sharedEngine?.Dispose();
            _sharedEngine = new OnnxGenAiEngine(modelPath, null);
            return _sharedEngine;
        }
    }
}
