namespace SelreTia.Common.Helper;

using Fastenshtein;
using System;

/// <summary>
/// Helper for Levenshtein-based (Fastenshtein) similarity, substring and sliding-window matching.
/// Used for robust recognition of typical OCR / AI transposition errors and variations (e.g. "VVL" vs "WWL" vs "VL", "WWL" suffixes).
/// </summary>
public static class StringSimilarityHelper
{
    /// <summary>
    /// Determines whether two words are similar based on a specified threshold.
    /// </summary>
    /// <param name="word1">The first word to compare.</param>
    /// <param name="word2">The second word to compare.</param>
    /// <param name="threshold">The similarity threshold (default is 0.8).</param>
    /// <returns>True if the words are similar, otherwise false.</returns>
    public static bool WordsAreSimilar(string word1, string word2, double threshold = 0.8)
    {
        if (string.IsNullOrEmpty(word1) || string.IsNullOrEmpty(word2))
        {
            return false;
        }

        // Dividing by the longer length keeps similarity between 0 and 1. Example: "VWL" against
        // "VVL" has distance 1 over length 3, giving about 0.67.
        var maxLength = Math.Max(word1.Length, word2.Length);
        var distance = Levenshtein.Distance(word1, word2);
        var similarity = 1.0 - ((double)distance / maxLength);

        return similarity >= threshold;
    }

    /// <summary>
    /// Gets the similarity score between two words.
    /// </summary>
    /// <param name="word1">The first word to compare.</param>
    /// <param name="word2">The second word to compare.</param>
    /// <returns>The similarity score.</returns>
    public static double GetSimilarity(string word1, string word2)
    {
        if (string.IsNullOrEmpty(word1) || string.IsNullOrEmpty(word2))
        {
            return 0.0;
        }

        var maxLength = Math.Max(word1.Length, word2.Length);
        var distance = Levenshtein.Distance(word1, word2);
        return 1.0 - ((double)distance / maxLength);
    }

    /// <summary>
    /// Checks whether the input text contains the keyword candidate (or a very similar substring).
    /// Uses Levenshtein (Fastenshtein) on sliding equal-length windows + partial (window sizes close to keyword length).
    /// </summary>
    public static bool ContainsSimilar(string text, string keyword, double threshold = 0.75)
    {
        if (string.IsNullOrEmpty(text) || string.IsNullOrEmpty(keyword))
            return false;

        // A direct case-insensitive substring hit skips the window search.
        if (text.Contains(keyword, StringComparison.OrdinalIgnoreCase))
            return true;

        var normalized = text.ToLowerInvariant();
        var target = keyword.ToLowerInvariant();
        int tLen = target.Length;

        // 1. Exact-length windows (typical for "VVL" -> "VWL" / "WWL" / partial "VL")
        for (int start = 0; start <= normalized.Length - tLen; start++)
        {
            // Lowercasing both sides makes the comparison case-insensitive, since Levenshtein is
            // case-sensitive.
            var window = normalized.Substring(start, tLen);
            if (WordsAreSimilar(window, target, threshold))
                return true;
        }

        // 2. Approximate lengths around keyword (catch insertions/substitutions / short matches like "VL", "WL")
        int minLen = Math.Max(1, tLen - 2);
        // Capped at the text length so windows never exceed the string. Lengths below 1 are
        // avoided because a zero-length window would be rejected anyway.
        int maxLen = Math.Min(tLen + 2, normalized.Length);
        for (int len = minLen; len <= maxLen; len++)
        {
            // Runs in O(n) per length with a Levenshtein call each, which is acceptable for the
            // short texts used here.
            for (int start = 0; start <= normalized.Length - len; start++)
            {
                var window = normalized.Substring(start, len);
                if (WordsAreSimilar(window, target, threshold))
                    return true;
            }
        }

        return false;
    }
}
