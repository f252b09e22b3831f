namespace SelreTia.Common.LLM;

/// <summary>
/// Vertragsextraktion mit Mistral Small über Mistrals OpenAI-kompatible Chat-API. Der Schlüssel
/// steht in MISTRAL_API_KEY; MISTRAL_BASE_URL ersetzt die Adresse der API.
/// </summary>
public class Mistral
{
    private const string Endpoint = "https://api.mistral.ai/v1";
    private const string Model = "mistral-small-latest";

    public Task<string> SendPromptToOpenAI(string prompt) =>
        OpenAi.SendAsync("MISTRAL_API_KEY", "MISTRAL_BASE_URL", Endpoint, Model, prompt);
}
