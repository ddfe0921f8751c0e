/*
 * Pairs the app with Captain's Crew in three steps: it starts a pairing, opens the verification
 * page in the default browser, then polls until the request is approved. On approval it copies the
 * connection details into SettingsService and saves them, and ClipService and LiveStatusService
 * rely on those details. The status callback receives progress text.
 */
using System.Diagnostics;
using System.Net.Http;
using System.Net.Http.Json;
using CaptainsDeckhand.Models;

namespace CaptainsDeckhand.Services;
public sealed class PairingService
{
    private readonly HttpClient _http=new(){Timeout=TimeSpan.FromSeconds(20)};
    private readonly SettingsService _settings;
    public PairingService(SettingsService settings){_settings=settings;}

    public async Task<PairStatus> PairAsync(Action<string> status,CancellationToken ct)
    {
        status("Requesting safe passage from Captain's Crew…");

        var response=await _http.PostAsJsonAsync(_settings.HarborApi+"pair/start",new{},ct);

        var pair=await response.Content.ReadFromJsonAsync<PairStart>(ct) ?? throw new InvalidOperationException("Captain's Crew did not return a pairing code.");
        if(!pair.Success) throw new InvalidOperationException("Captain's Crew could not begin pairing.");

        Process.Start(new ProcessStartInfo(pair.VerificationUrl){UseShellExecute=true});
        status("Browser opened. Approve code "+pair.UserCode+".");

        // Ninety polls two seconds apart give about three minutes, plus request time, before the
        // TimeoutException below.
        for(int attempt=0;attempt<90;attempt++)
        {
            ct.ThrowIfCancellationRequested();
            await Task.Delay(TimeSpan.FromSeconds(2),ct);
            var poll=_settings.HarborApi+"pair/status/"+Uri.EscapeDataString(pair.DeviceId)+"?device_secret="+Uri.EscapeDataString(pair.DeviceSecret);
            var check=await _http.GetFromJsonAsync<PairStatus>(poll,ct);
            // Any status other than "approved", including a null response, just keeps polling.
            if(check?.Status=="approved")
            {
                _settings.Current.Connected=true;
                _settings.Current.HarborName=check.HarborName;
                _settings.Current.ResidentName=check.ResidentName;
                _settings.Current.ClipEndpoint=check.ClipEndpoint;
                // If the server sends a blank status endpoint, one is derived from the clip
                // endpoint, the same fallback LiveStatusService uses.
                _settings.Current.StatusEndpoint=!string.IsNullOrWhiteSpace(check.StatusEndpoint)?check.StatusEndpoint:check.ClipEndpoint.Replace("/clip","/status",StringComparison.OrdinalIgnoreCase);
                _settings.Current.PairingSecret=check.PairingSecret;
                await _settings.SaveAsync();
                return check;
            }
        }
        throw new TimeoutException("Pairing expired before approval. Please try Connect again.");
    }
}
