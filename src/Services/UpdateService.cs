/*
 * Fetches the latest version from Harbor's version endpoint and compares it with this assembly's
 * version. HTTP, parse and missing-field errors all reach the caller.
 */
using System.Net.Http;
using System.Text.Json;

namespace CaptainsDeckhand.Services;
public sealed class UpdateService
{
    private readonly HttpClient _http=new(){Timeout=TimeSpan.FromSeconds(15)};
    private readonly SettingsService _settings;
    public UpdateService(SettingsService settings){_settings=settings;}

    public async Task<string> CheckAsync(CancellationToken ct=default)
    {
        using var document=JsonDocument.Parse(await _http.GetStringAsync(_settings.HarborApi+"version",ct));
        var latest=Version.Parse(document.RootElement.GetProperty("version").GetString()!);
        var current=typeof(UpdateService).Assembly.GetName().Version!;
        return latest>current?$"Deckhand {latest} is available: {document.RootElement.GetProperty("download_url").GetString()}":$"Deckhand {current.ToString(3)} is up to date.";
    }
}
