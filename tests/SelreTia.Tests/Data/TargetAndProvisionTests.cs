/*
 * Exercises the bonus-target and provision services against a fresh SQLite database, since xUnit
 * builds a new instance of this class, and so a new SqliteData, for each test and disposes it
 * afterwards. The tests add, update, delete and list entries. They check that a second entry for
 * the same start, period or rate and contract type is refused, and which provision rates are in
 * force on a given date.
 */
using SelreTia.Common.Interfaces;
using SelreTia.Common.Models;

namespace SelreTia.Tests.Data;

public sealed class TargetAndProvisionTests : IDisposable
{
    private static readonly DateOnly March = new(2025, 3, 1);
    private readonly SqliteData _db = new();
    private IBonusTargetService Targets => _db.Get<IBonusTargetService>();
    private IProvisionService Provisions => _db.Get<IProvisionService>();

    public void Dispose() => _db.Dispose();

    /// <summary>
    /// Every target built here starts in March and pays 50, so two targets differ only by period
    /// type, contract type and value, whose default is 10.
    /// </summary>
    private static BonusTarget Target(BonusPeriodType period, ContractType type, int value = 10) =>
        new() { PeriodStart = March, PeriodType = period, ContractType = type, TargetValue = value, BonusAmount = 50m };

    /// <summary>
    /// Adds a Mobilfunk provision and fails the test with the service's message if it is refused,
    /// so callers can use the stored entity directly.
    /// </summary>
    private async Task<Provision> AddProvisionAsync(DateOnly start, ProvisionType type, decimal amount)
    {
        var result = await Provisions.AddProvisionAsync(new Provision { ProvisionStart = start, ContractType = ContractType.Mobilfunk, ProvisionType = type, BonusAmount = amount });
        Assert.True(result.Success, result.Message);
        return result.Data;
    }

    [Fact]
    public async Task BonusTargets_AreMaintainedAndReadPerPeriod()
    {
        await Targets.AddBonusTargetAsync(Target(BonusPeriodType.Month, ContractType.VVL));
        var mobile = (await Targets.AddBonusTargetAsync(Target(BonusPeriodType.Month, ContractType.Mobilfunk))).Data;
        await Targets.AddBonusTargetAsync(Target(BonusPeriodType.Quarter, ContractType.Mobilfunk));
        // A second monthly VVL target for March is refused, while the quarterly Mobilfunk target
        // above was accepted because its period type differs.
        Assert.False((await Targets.AddBonusTargetAsync(Target(BonusPeriodType.Month, ContractType.VVL))).Success);

        mobile.TargetValue = 25;
        Assert.Equal(25, (await Targets.UpdateBonusTargetAsync(mobile))!.TargetValue);

        var month = await Targets.GetBonusTargetsByPeriodAsync(March, BonusPeriodType.Month);
        // Only the two monthly targets come back, in this order, with the updated value 25 read
        // back from the database.
        Assert.Equal([(ContractType.Mobilfunk, 25), (ContractType.VVL, 10)], month.Select(t => (t.ContractType, t.TargetValue)));
        Assert.Empty(await Targets.GetBonusTargetsByPeriodAsync(March.AddMonths(1), BonusPeriodType.Month));

        Assert.True(await Targets.DeleteBonusTargetAsync(mobile.UniqueIdentifier));
        // Three targets were stored and one deleted, leaving the monthly VVL and the quarterly
        // Mobilfunk target.
        Assert.Equal(2, (await Targets.GetAllBonusTargetsAsync()).Count);
    }

    [Fact]
    public async Task Provisions_AreMaintainedWithoutDuplicateRates()
    {
        var p30 = await AddProvisionAsync(March, ProvisionType.P30, 30m);
        var p50 = await AddProvisionAsync(March, ProvisionType.P50, 50m);

        Assert.True(await Provisions.ExistsDuplicateProvisionAsync(March, ContractType.Mobilfunk, ProvisionType.P30));
        // Passing the P30 provision's own identifier leaves it out of the check, as an update of
        // that same row needs.
        Assert.False(await Provisions.ExistsDuplicateProvisionAsync(March, ContractType.Mobilfunk, ProvisionType.P30, p30.UniqueIdentifier));
        // No BonusAmount is set here; the add fails on the duplicate March/Mobilfunk/P30 rate.
        Assert.False((await Provisions.AddProvisionAsync(new Provision { ProvisionStart = March, ContractType = ContractType.Mobilfunk, ProvisionType = ProvisionType.P30 })).Success);

        p50.ProvisionType = ProvisionType.P30;
        // Turning P50 into a second March P30 is refused, and the update reports this by returning
        // null.
        Assert.Null(await Provisions.UpdateProvisionAsync(p50));
        p50.ProvisionType = ProvisionType.P70;
        p50.BonusAmount = 70m;
        Assert.Equal(70m, (await Provisions.UpdateProvisionAsync(p50))!.BonusAmount);

        Assert.True(await Provisions.DeleteProvisionAsync(p30.UniqueIdentifier));
        // P30 was deleted and P50 became P70, so one provision remains.
        Assert.Equal([ProvisionType.P70], (await Provisions.GetAllProvisionsAsync()).Select(p => p.ProvisionType));
    }

    [Fact]
    public async Task EffectiveProvisions_TakeTheLatestStartOnOrBeforeTheDate()
    {
        await AddProvisionAsync(new DateOnly(2025, 1, 1), ProvisionType.P30, 30m);
        await AddProvisionAsync(new DateOnly(2025, 7, 1), ProvisionType.P30, 35m);
        await AddProvisionAsync(new DateOnly(2025, 4, 1), ProvisionType.P50, 50m);

        // On 15 March only the January P30 has started, because P50 starts in April and the second
        // P30 in July, so the single result is 30.
        Assert.Equal([30m], (await Provisions.GetEffectiveProvisionsByDateAsync(new DateOnly(2025, 3, 15))).Select(p => p.BonusAmount));
        // On 1 July the July P30 (35) replaces the January one, since a start on the date itself
        // counts, and the April P50 (50) is also in force.
        Assert.Equal([35m, 50m], (await Provisions.GetEffectiveProvisionsByDateAsync(new DateOnly(2025, 7, 1))).Select(p => p.BonusAmount));
    }
}
