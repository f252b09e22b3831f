/*
 * JSON request body for sending one SMS through the provider's REST API, with snake_case wire
 * names set by JsonPropertyName. With default System.Text.Json options every property is written,
 * so an unset DeliveryAt or Source goes out as 0, unset flags go out as false and unset strings go
 * out as null.
 */
using System.Text.Json.Serialization;

namespace SelreTia.Common.Models.Lox;

/// <summary>
/// https://docs.lox24.eu/de/rest-api/#operation/Sms::SendSms
/// </summary>
public class SmsSendRequest
{
    [JsonPropertyName("text")]
    public string Text { get; set; }

    [JsonPropertyName("sender_id")]
    public string SenderId { get; set; }

    [JsonPropertyName("phone")]
    public string Phone { get; set; }
            
    [JsonPropertyName("delivery_at")]
    public long DeliveryAt { get; set; }
            
    [JsonPropertyName("source")]
    public int Source { get; set; }

    [JsonPropertyName("is_unicode")]
    public bool IsUnicode { get; set; }
            
    [JsonPropertyName("voice_lang")]
    public string VoiceLang { get; set; }
            
    [JsonPropertyName("callback_data")]
    public string CallbackData { get; set; }
            
    [JsonPropertyName("service_code")]
    public string ServiceCode { get; set; }
            
    [JsonPropertyName("is_text_deleted")]
    public bool IsTextDeleted { get; set; }
}
