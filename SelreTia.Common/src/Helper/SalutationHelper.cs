/*
 * Maps a free-text salutation to one of three fixed forms by case-sensitive edit-distance
 * similarity of at least 0.8, checked in order. E.g. "Herrn" scores exactly 0.8 against "Herr" and
 * matches, while "herr" scores 0.75 and returns empty.
 */
namespace SelreTia.Common.Helper;

public static class SalutationHelper
{
    public static string Normalize(string salutation)
    {
        if (StringSimilarityHelper.WordsAreSimilar(salutation, "Frau", 0.8))
        {
            return "Frau";
        }
        else if (StringSimilarityHelper.WordsAreSimilar(salutation, "Herr", 0.8))
        {
            return "Herr";
        }
        else if (StringSimilarityHelper.WordsAreSimilar(salutation, "Fa.", 0.8) || StringSimilarityHelper.WordsAreSimilar(salutation, "Firma", 0.8))
        {
            return "Firma";
        }
        else
        {
            return string.Empty;
        }
    }
}
