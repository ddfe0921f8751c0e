/*
 * Creates a Twitch clip by posting a signed JSON request to the paired clip endpoint, then returns
 * the parsed clip details. The endpoint and pairing secret come from SettingsService, so pairing
 * must have stored them first. Failures reach the caller as InvalidOperationException, with a
 * message taken from a not-live check, from the server's own error text, or from the status code.
 */
using System.Globalization;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using CaptainsDeckhand.Models;

namespace CaptainsDeckhand.Services;
public sealed class ClipService
{
    private readonly HttpClient _http=new(){Timeout=TimeSpan.FromSeconds(35)};
    private readonly SettingsService _settings;
    public ClipService(SettingsService settings){_settings=settings;}

    public async Task<ClipResult> CreateClipAsync(string trigger,CancellationToken ct=default)
    {
        var settings=_settings.Current;
        if(!settings.Connected || string.IsNullOrWhiteSpace(settings.ClipEndpoint) || string.IsNullOrWhiteSpace(settings.PairingSecret))
            throw new InvalidOperationException("Connect Deckhand to Captain's Crew first.");

        var body=JsonSerializer.Serialize(new{trigger,title="Captain's Deckhand clip",duration=30});
        var timestamp=DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString(CultureInfo.InvariantCulture);
        using var hmac=new HMACSHA256(Encoding.UTF8.GetBytes(settings.PairingSecret));
        // The signature is lowercase-hex HMAC-SHA256, keyed with the UTF-8 pairing secret, over
        // the timestamp, a dot and the body text. For timestamp 100 the signed text is "100."
        // followed by the JSON, which is why the body is serialized once and sent unchanged.
        var signature=Convert.ToHexString(hmac.ComputeHash(Encoding.UTF8.GetBytes(timestamp+"."+body))).ToLowerInvariant();
        using var request=new HttpRequestMessage(HttpMethod.Post,settings.ClipEndpoint){Content=new StringContent(body,Encoding.UTF8,"application/json")};
        request.Headers.Add("X-Deckhand-Timestamp",timestamp);
        request.Headers.Add("X-Deckhand-Signature",signature);

        using var response=await _http.SendAsync(request,ct);
        var raw=await response.Content.ReadAsStringAsync(ct);
        if(!response.IsSuccessStatusCode)
        {
            var lower=raw.ToLowerInvariant();
            // A 409 Conflict, or an error body that mentions not live, offline or not
            // broadcasting, is reported as not live before any server message is read.
            if(lower.Contains("not live") || lower.Contains("offline") || lower.Contains("not broadcasting") || response.StatusCode==System.Net.HttpStatusCode.Conflict)
                throw new InvalidOperationException("Twitch is not live right now, so there is nothing to clip.");
            // Only JsonException is swallowed, so the InvalidOperationException carrying the
            // server's message passes straight out. A non-JSON body falls through to the generic
            // status-code message.
            try
            {
                using var parsed=JsonDocument.Parse(raw);
                string? serverMessage=null;
                if(parsed.RootElement.TryGetProperty("error",out var errorValue)) serverMessage=errorValue.GetString();
                if(string.IsNullOrWhiteSpace(serverMessage) && parsed.RootElement.TryGetProperty("message",out var messageValue)) serverMessage=messageValue.GetString();
                if(!string.IsNullOrWhiteSpace(serverMessage)) throw new InvalidOperationException(serverMessage);
            }
            catch(JsonException){}
            throw new InvalidOperationException($"The clip could not be created. Twitch returned {(int)response.StatusCode}.");
        }

        using var document=JsonDocument.Parse(raw);
        var element=document.RootElement;
        if(document.RootElement.TryGetProperty("clip",out var clipElement)) element=clipElement;
        var result=JsonSerializer.Deserialize<ClipResult>(element.GetRawText()) ?? new ClipResult();
        if(string.IsNullOrWhiteSpace(result.Url) && !string.IsNullOrWhiteSpace(result.Id))
            result.Url="https://clips.twitch.tv/"+result.Id;
        return result;
    }
}
