/*
 * Table-driven checks of the static helpers that turn free contract text into provision classes,
 * option codes, keyword matches and salutations, plus a timed run that records the inactivity
 * timer's sequence of events.
 */
using System.Collections.Concurrent;
using SelreTia.Common.Helper;
using SelreTia.Common.Models;

namespace SelreTia.Tests.Common;

public class HelperRuleTests
{
    /// <summary>
    /// In "83VVL" the out-of-range 8 is passed over and the 3 is read; "8VVL" has only the 8 and
    /// gives 0; a bare "3" with nothing after it gives 0, as does empty input.
    /// </summary>
    [Theory]
    [InlineData("3 vwl", 3)]
    [InlineData("W3L", 3)]
    [InlineData("3XL", 3)]
    [InlineData("83VVL", 3)]
    [InlineData("8VVL", 0)]
    [InlineData("3", 0)]
    [InlineData("", 0)]
    public void ParseProvisionClass_ReadsFirstDigitOneToSevenWithVvlLikeSuffix(string input, int expected)
    {
        Assert.Equal(expected, ProvisionClassHelper.ParseProvisionClass(input));
    }

    [Fact]
    public void ProvisionTypes_MapToTheirContractTypeAndBack()
    {
        Assert.Equal([ProvisionType.OS5, ProvisionType.OS10],
            ProvisionClassHelper.GetProvisionTypesForContractType(ContractType.Onlineschutz));
        Assert.Equal(ContractType.DSLVVL, ProvisionClassHelper.GetContractTypeForProvisionType(ProvisionType.DSLVVL3));
        Assert.Equal("VVL3", ProvisionClassHelper.GetDisplayString(3));
        Assert.Equal(string.Empty, ProvisionClassHelper.GetDisplayString(8));
    }

    /// <summary>
    /// The misspelt "Onlineshutz" still yields a code, and the codes are joined with ';'; text with
    /// no option, or only blanks, gives an empty string.
    /// </summary>
    [Theory]
    [InlineData("Tarif mit Onlineshutz und o2-TV", "40;30")]
    [InlineData("Mobilfunk ohne Optionen", "")]
    [InlineData("   ", "")]
    public void ExtractContractOptions_TurnsOptionTextIntoProvisionCodes(string details, string expected)
    {
        Assert.Equal(expected, ContractOptionsHelper.ExtractContractOptions(details));
    }

    [Theory]
    [InlineData("Kunde mit VWL-Tarif", "VVL", 0.6, true)]
    [InlineData("ONLINESCHUTZ", "Onlineschutz", 0.75, true)]
    [InlineData("Mobilfunk", "Onlineschutz", 0.75, false)]
    [InlineData("", "VVL", 0.6, false)]
    public void ContainsSimilar_FindsKeywordsDespiteTypos(string text, string keyword, double threshold, bool expected)
    {
        Assert.Equal(expected, StringSimilarityHelper.ContainsSimilar(text, keyword, threshold));
    }

    /// <summary>
    /// Matching is case-sensitive: "frau" is dropped, while "Fa." and the misspelt "Firmaa" both
    /// become "Firma".
    /// </summary>
    [Theory]
    [InlineData("Frau", "Frau")]
    [InlineData("Herr", "Herr")]
    [InlineData("Fa.", "Firma")]
    [InlineData("Firmaa", "Firma")]
    [InlineData("frau", "")]
    public void Salutation_IsNormalisedOrDropped(string input, string expected)
    {
        Assert.Equal(expected, SalutationHelper.Normalize(input));
    }

    [Fact]
    public void InactivityTimer_CountsDownElapsesAndRestartsOnInput()
    {
        using var timer = new InactivityTimer();
        var events = new BlockingCollection<string>();
        var ticks = 0;
        timer.SecondsCounterTimerElapsedInt += (_, seconds) =>
        {
            // Input after the first tick starts the countdown again from the full time.
            if (ticks++ == 0)
                timer.OnUserInteraction(this, EventArgs.Empty);
            events.Add(seconds.ToString());
        };
        timer.InactivityTimerElapsed += (_, _) =>
        {
            events.Add("abgelaufen");
            timer.OnUserInteraction(this, EventArgs.Empty);
        };

        timer.Start(3, 1);

        var seen = new List<string>();
        // Each take waits up to five seconds, so a timer that stops raising events ends the loop
        // early and fails the comparison instead of hanging the test.
        while (seen.Count < 6 && events.TryTake(out var item, TimeSpan.FromSeconds(5)))
            seen.Add(item);
        // The first two ticks report -1, the countdown then reports 1 and 0, the elapsed event
        // follows, and after its OnUserInteraction the next tick reports -1 again.
        Assert.Equal(["-1", "-1", "1", "0", "abgelaufen", "-1"], seen);
    }
}
