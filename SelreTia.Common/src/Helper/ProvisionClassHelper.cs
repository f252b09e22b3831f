namespace SelreTia.Common.Helper;

using SelreTia.Common.Extensions;
using SelreTia.Common.Models;
using System.Reflection;

/// <summary>
/// Provides helper methods for parsing, validating, and retrieving information about provision classes.
/// </summary>
public static class ProvisionClassHelper
{
    /// <summary>
    /// Parses a provision class from the input string, handling special cases.
    /// </summary>
    /// <param name="input">The input string to parse.</param>
    /// <returns>The parsed provision class as an integer.</returns>
    /// <remarks>
    /// Uses Levenshtein distance (Fastenshtein) for robust recognition of misspelled special suffixes (e.g. "VVL" vs "VWL" vs "VL", or "WWL").
    /// </remarks>
    public static int ParseProvisionClass(string input)
    {
        if (string.IsNullOrWhiteSpace(input))
            return 0;

        // Spaces are removed first, so "3 VV L" is treated like "3VVL".
        var normalized = input.Replace(" ", "").ToUpperInvariant();

        int? baseNumber = null;

        foreach (char c in normalized)
        {
            if (char.IsDigit(c))
            {
                // Only the first digit in the range 1 to 7 counts; 0, 8 and 9 are skipped, so
                // "83VVL" yields 3 and "8VVL" yields 0.
                int value = c - '0';

                if (value >= 1 && value <= 7)
                {
                    baseNumber = value;
                    break;
                }
            }
        }

        // Without a digit 1 to 7 the result is 0 no matter what suffix is present.
        if (baseNumber is null)
            return 0;

        // Exact match on typical special suffixes
        foreach (var pattern in VvlPatterns)
        {
            // Because "VL" and "WL" are in the list, any input containing them matches here,
            // including longer words.
            if (normalized.Contains(pattern))
            {
                return baseNumber.Value;
            }
        }

        // Similarity-based match (Levenshtein via Fastenshtein) for robust handling of typos / misspelled particles (e.g. "WWL")
        if (ContainsVvlLike(normalized))
        {
            return baseNumber.Value;
        }

        // Fallback: Check for 'L' immediately next to/around the digit (catches current "3vwl", "W3L", "VWL3", etc. patterns)
        if (baseNumber.HasValue)
        {
            char digitChar = (char)('0' + baseNumber.Value);
            // IndexOf finds the first occurrence of the digit, which is the one chosen above since
            // earlier characters were out of range.
            int digitIndex = normalized.IndexOf(digitChar);

            if (digitIndex >= 0)
            {
                // Looks two characters either side of the digit, clamped to the string. Example:
                // "W3VL" has the digit at index 1, so it checks indexes 0 through 3 and finds 'L'.
                int start = Math.Max(0, digitIndex - 2);
                int end = Math.Min(normalized.Length - 1, digitIndex + 2);

                for (int i = start; i <= end; i++)
                {
                    if (normalized[i] == 'L')
                    {
                        return baseNumber.Value;
                    }
                }
            }
        }

        // 0 means "no recognisable class" and also covers a valid digit that has no L-like suffix.
        return 0;
    }

    /// <summary>
    /// Checks whether the input contains a word-like sequence (letters) that is similar to one of the known VVL patterns 
    /// (within a Levenshtein-like threshold).
    /// </summary>
    private static bool ContainsVvlLike(string input)
    {
        foreach (var pattern in VvlPatterns)
        {
            // A threshold of 0.6 on two- and three-letter patterns is loose: "VXL" against "VVL"
            // gives 1 - 1/3 ≈ 0.67 and matches.
            if (StringSimilarityHelper.ContainsSimilar(input, pattern, threshold: 0.6))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Retrieves the <see cref="ProvisionType"/> corresponding to the specified provision class.
    /// </summary>
    /// <param name="provisionClass">The provision class to retrieve.</param>
    /// <returns>The corresponding <see cref="ProvisionType"/>, or null if not found.</returns>
    public static ProvisionType? GetProvisionType(int provisionClass) =>
        Enum.IsDefined(typeof(ProvisionType), provisionClass) ? (ProvisionType)provisionClass : null;

    /// <summary>
    /// Gets the provision types that are compatible with the specified contract type.
    /// </summary>
    /// <param name="contractType">The contract type to match.</param>
    /// <returns>An array of compatible <see cref="ProvisionType"/> values.</returns>
    public static ProvisionType[] GetProvisionTypesForContractType(ContractType contractType)
    {
        // Includes only enum members whose ContractTypeMappingAttribute lists the contract type;
        // members without the attribute never appear.
        return Enum.GetValues<ProvisionType>()
            .Where(pt => typeof(ProvisionType).GetField(pt.ToString())
                ?.GetCustomAttribute<ContractTypeMappingAttribute>()?.ContractTypes.Contains(contractType) == true)
            .ToArray();
    }

    /// <summary>
    /// Retrieves the contract type associated with the specified provision type.
    /// </summary>
    /// <param name="provisionType">The provision type to query.</param>
    /// <returns>The associated contract type, or null if not found.</returns>
    public static ContractType? GetContractTypeForProvisionType(ProvisionType provisionType)
    {
        var attr = typeof(ProvisionType).GetField(provisionType.ToString())
            ?.GetCustomAttribute<ContractTypeMappingAttribute>();
        // When the attribute lists several contract types, only the first is returned.
        return attr?.ContractTypes.FirstOrDefault();
    }

    /// <summary>
    /// Gets the display string for the specified provision class.
    /// </summary>
    /// <param name="provisionClass">The provision class to get the display string for.</param>
    /// <returns>The display string representing the provision class.</returns>
    public static string GetDisplayString(int provisionClass)
    {
        // Classes with no ProvisionType member display as an empty string.
        return GetProvisionType(provisionClass)?.ToString() ?? string.Empty;
    }

    /// <summary>
    /// Typical transposition/misspelled forms for the VVL suffix.
    /// </summary>
    private static readonly string[] VvlPatterns = ["VVL", "VWL", "WVL", "WWL", "VL", "WL"];
}
