/*
 * Maps an OpenAiModel member to the text of its Description attribute, and falls back to the
 * member name when none is set.
 */
namespace SelreTia.Common.Extensions;

using SelreTia.Common.LLM;
using System.ComponentModel;
using System.Reflection;

public static class EnumExtensions
{
    public static string GetModelName(this OpenAiModel model)
    {
        return model.GetType()
            .GetField(model.ToString())!
            .GetCustomAttribute<DescriptionAttribute>()?.Description ?? model.ToString();
    }
}
