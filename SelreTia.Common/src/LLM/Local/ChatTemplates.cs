namespace SelreTia.Common.LLM.Local;

/// <summary>
/// Die Promptformate der Modelle aus <see cref="LocalModelCatalog"/>: Phi-3/Phi-4, ChatML (Qwen)
/// und NuExtract.
/// </summary>
public static class ChatTemplates
{
    public static IChatTemplate Phi3 { get; } = new ChatTemplate("phi3", "<|end|>",
        "<|system|>\n{0}<|end|>\n", "<|user|>\n{0}<|end|>\n<|assistant|>\n");

    public static IChatTemplate ChatMl { get; } = new ChatTemplate("chatml", "<|im_end|>",
        "<|im_start|>system\n{0}<|im_end|>\n", "<|im_start|>user\n{0}<|im_end|>\n<|im_start|>assistant\n");

    /// <summary>NuExtract nimmt keine Anweisung: der Benutzertext ist Vorlage und Text zugleich.</summary>
    public static IChatTemplate NuExtract { get; } = new ChatTemplate("nuextract", "<|end-output|>",
        "", "<|input|>\n{0}\n\n<|output|>");

    /// <summary>Vorlage für einen ausdrücklich genannten Namen ("nuextract", "phi3", "chatml") oder Modelltyp.</summary>
    public static IChatTemplate ForFamily(string family) => family.ToLowerInvariant() switch
    {
        "nuextract" => NuExtract,
        "chatml" => ChatMl,
        _ => ForModelType(family)
    };

    /// <summary>Vorlage für den model.type aus genai_config.json, etwa "phi3" oder "qwen2".</summary>
    public static IChatTemplate ForModelType(string modelType) =>
        modelType.StartsWith("phi", StringComparison.OrdinalIgnoreCase) ? Phi3
        : modelType.StartsWith("qwen", StringComparison.OrdinalIgnoreCase) ? ChatMl
        : throw new NotSupportedException($"Für den Modelltyp '{modelType}' ist keine Chat-Vorlage hinterlegt.");

    /// <summary>
    /// Der Systemteil entfällt bei leerem Systemprompt; {0} steht für den jeweiligen Text.
    /// </summary>
    private sealed record ChatTemplate(string Id, string EndOfTurnToken, string SystemTurn, string UserTurn)
        : IChatTemplate
    {
        public string BuildPrompt(string systemPrompt, string userText) =>
            (string.IsNullOrEmpty(systemPrompt) || SystemTurn.Length == 0 ? "" : string.Format(SystemTurn, systemPrompt))
            + string.Format(UserTurn, userText);
    }
}
