/*
 * Answer to starting a pairing: the device id and secret used to poll the pair status, and the
 * user code with the URL that approves it.
 */
using System.Text.Json.Serialization;
namespace CaptainsDeckhand.Models;
public sealed class PairStart
{
    public bool Success{get;set;}
    [JsonPropertyName("device_id")] public string DeviceId{get;set;}="";
    [JsonPropertyName("device_secret")] public string DeviceSecret{get;set;}="";
    [JsonPropertyName("user_code")] public string UserCode{get;set;}="";
    [JsonPropertyName("verification_url")] public string VerificationUrl{get;set;}="";
}
