/*
 * Clip id and URL, read from the JSON keys id and url.
 */
using System.Text.Json.Serialization;
namespace CaptainsDeckhand.Models;
public sealed class ClipResult
{
    [JsonPropertyName("id")] public string Id{get;set;}="";
    [JsonPropertyName("url")] public string Url{get;set;}="";
}
