/*
 * Asks the paired Harbor whether the stream is live, using the same timestamp and HMAC headers as
 * clip creation. Unlike ClipService, missing setup and HTTP error statuses come back as a
 * LiveStatus with Success false and a message rather than as exceptions. Network failures,
 * timeouts, cancellation and malformed JSON still throw.
 */
using System.Globalization;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using CaptainsDeckhand.Models;

namespace CaptainsDeckhand.Services;
public sealed class LiveStatusService
{
    private readonly HttpClient _http=new(){Timeout=TimeSpan.FromSeconds(15)};
    private readonly SettingsService _settings;
    public LiveStatusService(SettingsService settings){_settings=settings;}
    public async Task<LiveStatus> CheckAsync(CancellationToken ct=default)
    {
        var settings=_settings.Current;
        if(!settings.Connected || string.IsNullOrWhiteSpace(settings.PairingSecret))
            return new LiveStatus{Success=false,Live=false,Message="Connect to Captain's Crew first."};
        var endpoint=settings.StatusEndpoint;
        if(string.IsNullOrWhiteSpace(endpoint) && !string.IsNullOrWhiteSpace(settings.ClipEndpoint))
            endpoint=settings.ClipEndpoint.Replace("/clip","/status",StringComparison.OrdinalIgnoreCase);
        if(string.IsNullOrWhiteSpace(endpoint))
            return new LiveStatus{Success=false,Live=false,Message="Live awareness is not available for this Harbor yet."};
        var timestamp=DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture);
        using var hmac=new HMACSHA256(Encoding.UTF8.GetBytes(settings.PairingSecret));
        // A GET has no body, so the signed text is just the timestamp and a trailing dot, for
        // example "100.".
        var signature=Convert.ToHexString(hmac.ComputeHash(Encoding.UTF8.GetBytes(timestamp+"."))).ToLowerInvariant();
        using var request=new HttpRequestMessage(HttpMethod.Get,endpoint);
        request.Headers.Add("X-Deckhand-Timestamp",timestamp);request.Headers.Add("X-Deckhand-Signature",signature);
        using var response=await _http.SendAsync(request,ct);
        var raw=await response.Content.ReadAsStringAsync(ct);
        if(!response.IsSuccessStatusCode) return new LiveStatus{Success=false,Live=false,Message=$"Live status could not be checked ({(int)response.StatusCode})."};
        // Property names match case-insensitively, and a JSON null body gives an unsuccessful
        // status.
        return JsonSerializer.Deserialize<LiveStatus>(raw,new JsonSerializerOptions{PropertyNameCaseInsensitive=true}) ?? new LiveStatus{Success=false,Message="No live status was returned."};
    }
}
