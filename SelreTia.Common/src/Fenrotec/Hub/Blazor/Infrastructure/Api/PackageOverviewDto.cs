using System.Text.Json.Serialization;

namespace Fenrotec.Hub.Blazor.Infrastructure.Api;

[System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.4.0.0 (NJsonSchema v11.3.2.0 (Newtonsoft.Json v13.0.0.0))")]
public class PackageOverviewDto
{
    [JsonPropertyName("monthlyPackage")]
    public PackageDto MonthlyPackage { get; set; }

    [JsonPropertyName("manualPackage")]
    public PackageDto ManualPackage { get; set; }

    [JsonPropertyName("hasManualPackage")]
    public bool HasManualPackage { get; set; }

    [JsonPropertyName("monthlyTotalShortMessages")]
    public int MonthlyTotalShortMessages { get; set; }

    [JsonPropertyName("monthlyRemainingShortMessages")]
    public int MonthlyRemainingShortMessages { get; set; }

    [JsonPropertyName("manualTotalShortMessages")]
    public int ManualTotalShortMessages { get; set; }

    [JsonPropertyName("manualRemainingShortMessages")]
    public int ManualRemainingShortMessages { get; set; }

    [JsonPropertyName("totalRemainingShortMessages")]
    public int TotalRemainingShortMessages { get; set; }

    [JsonPropertyName("totalAvailableShortMessages")]
    public int TotalAvailableShortMessages { get; set; }

    [JsonPropertyName("isMonthlyExhausted")]
    public bool IsMonthlyExhausted { get; set; }

    [JsonPropertyName("isManualExhausted")]
    public bool IsManualExhausted { get; set; }

    [JsonPropertyName("isOutOfShortMessages")]
    public bool IsOutOfShortMessages { get; set; }

    [JsonPropertyName("lastUsedDate")]
    public System.DateTime? LastUsedDate { get; set; }

    [JsonPropertyName("nextMonthlyRenewalDate")]
    public System.DateTime? NextMonthlyRenewalDate { get; set; }
}
