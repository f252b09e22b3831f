using System.ClientModel;
using OpenAI;
using OpenAI.Chat;
using SelreTia.Common.Extensions;

namespace SelreTia.Common.LLM;

/// <summary>
/// Vertragsextraktion über die Chat-Completions-API von OpenAI. Der Schlüssel steht in der
/// Umgebungsvariablen OPENAI_API_KEY; OPENAI_BASE_URL ersetzt die Adresse der API.
/// </summary>
public class OpenAi
{
    /// <summary>Sendet den Systemprompt der Vertragsextraktion und den Prompt; liefert den Antworttext.</summary>
    public Task<string> SendPromptToOpenAI(string prompt, OpenAiModel model = OpenAiModel.Gpto3Mini) =>
        SendAsync("OPENAI_API_KEY", "OPENAI_BASE_URL", null, model.GetModelName(), prompt);

    /// <summary>
    /// Gemeinsamer Weg aller Anbieter mit OpenAI-kompatibler Chat-API. Ohne Adresse gilt die
    /// der OpenAI-Bibliothek.
    /// </summary>
    internal static async Task<string> SendAsync(string keyVariable, string endpointVariable, string? defaultEndpoint,
        string model, string prompt)
    {
        string key = Environment.GetEnvironmentVariable(keyVariable) is { Length: > 0 } value
            ? value
            : throw new InvalidOperationException($"Kein API-Schlüssel: Bitte die Umgebungsvariable {keyVariable} setzen.");
        var options = new OpenAIClientOptions();
        if ((Environment.GetEnvironmentVariable(endpointVariable) ?? defaultEndpoint) is { Length: > 0 } endpoint)
            options.Endpoint = new Uri(endpoint);

        var client = new ChatClient(model, new ApiKeyCredential(key), options);
        ChatCompletion completion = await client.CompleteChatAsync(
            new SystemChatMessage(ContractExtractionPrompt.SystemPrompt), new UserChatMessage(prompt));
        return string.Concat(completion.Content.Select(part => part.Text));
    }
}
