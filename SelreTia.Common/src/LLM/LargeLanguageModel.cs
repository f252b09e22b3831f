/*
 * Two model-selection enums; the first stores each model's identifier string in a Description
 * attribute, the second has none.
 */
using System.ComponentModel;

namespace SelreTia.Common.LLM;

public enum OpenAiModel
{
    [Description("gpt-3.5-turbo")]
    Gpt3_5Turbo,
    [Description("gpt-4-turbo")]
    Gpt4Turbo,
    [Description("gpt-4o")]
    Gpt4o,
    [Description("o3-mini")]
    Gpto3Mini,
    [Description("o4-mini")]
    Gpto4Mini
}

public enum LargeLanguageModel
{
    MistralSmall,
    OpenAiGpt35_Turbo,
    OpenAiGpt4o,
    Local,
    Gpto3Mini,
    Gpto4Mini
}
