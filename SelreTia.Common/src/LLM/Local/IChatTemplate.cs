/*
 * Turns a system prompt and user text into one prompt string.
 */
namespace SelreTia.Common.LLM.Local;

public interface IChatTemplate
{
    string Id { get; }
    string EndOfTurnToken { get; }
    string BuildPrompt(string systemPrompt, string userText);
}
