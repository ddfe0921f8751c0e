/*
 * Result of a pair status poll: Status reads approved once the code is confirmed, and then carries
 * the Harbor and resident names, the clip and status endpoints and the pairing secret.
 */
using System.Text.Json.Serialization;
namespace CaptainsDeckhand.Models;
public sealed class PairStatus
{
    public string Status{get;set;}="";
    [JsonPropertyName("harbor_name")] public string HarborName{get;set;}="";
    [JsonPropertyName("resident_name")] public string ResidentName{get;set;}="";
    [JsonPropertyName("clip_endpoint")] public string ClipEndpoint{get;set;}="";
    [JsonPropertyName("status_endpoint")] public string StatusEndpoint{get;set;}="";
    [JsonPropertyName("pairing_secret")] public string PairingSecret{get;set;}="";
}
