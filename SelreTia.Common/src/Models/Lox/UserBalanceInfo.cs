/*
 * Account balance response from the SMS provider, read from snake_case JSON, plus a computed local
 * time for the last balance change.
 */
using System.Text.Json.Serialization;

namespace SelreTia.Common.Models.Lox;

public class UserBalanceInfo
{
    [JsonPropertyName("id")]
    public int Id { get; set; }
    
    [JsonPropertyName("currency")]
    public string Currency { get; set; }
    
    [JsonPropertyName("balance_changed_at")]
    public long BalanceChangedAtUnix { get; set; }
        
    /// <summary>
    /// Treats BalanceChangedAtUnix as seconds since the Unix epoch, converts it to the machine's
    /// local zone and returns a DateTime of Kind Unspecified. A value of 0 reads as epoch midnight
    /// UTC and shows one hour later on a machine at UTC+1. [JsonIgnore] keeps this property out of
    /// the JSON.
    /// </summary>
    [JsonIgnore]
    public DateTime BalanceChangedAt
    {
        get
        {
            var dto = DateTimeOffset.FromUnixTimeSeconds(BalanceChangedAtUnix);
            dto = dto.ToLocalTime();
            return dto.DateTime;
        }
    }
    
    [JsonPropertyName("is_text_deleted")]
    public bool IsTextDeleted { get; set; }
    
    [JsonPropertyName("balance_amount")]
    public double BalanceAmount { get; set; }
    
    [JsonPropertyName("services")]
    public List<string> Services { get; set; }
    
    [JsonPropertyName("groups")]
    public List<string> Groups { get; set; }
}
