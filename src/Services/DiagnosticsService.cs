/*
 * Builds human-readable diagnostic lines, in a fixed order, from the current settings and the
 * speech service. Nothing is cached, so each call rereads settings and reruns the microphone test.
 */
using System.Net.NetworkInformation;
using CaptainsDeckhand.Models;

namespace CaptainsDeckhand.Services;
public sealed class DiagnosticsService
{
    private readonly SettingsService _settings;
    private readonly SpeechRecognitionService _speech;
    public DiagnosticsService(SettingsService settings,SpeechRecognitionService speech){_settings=settings;_speech=speech;}

    public async Task<IReadOnlyList<string>> RunAsync()
    {
        var lines=new List<string>();
        lines.Add($"Deckhand version: {typeof(DiagnosticsService).Assembly.GetName().Version}");
        lines.Add($"Windows: {Environment.OSVersion}");
        lines.Add("Data folder: "+_settings.DataFolder);
        lines.Add("Connection: "+(_settings.Current.Connected?"Connected":"Not connected"));
        lines.Add("Harbor: "+_settings.Current.HarborName);
        lines.Add("Resident: "+_settings.Current.ResidentName);
        lines.Add($"Network available: {NetworkInterface.GetIsNetworkAvailable()}");
        lines.Add("Microphone: "+_speech.MicrophoneName);
        // This opens the default input device, and any exception from that test is not caught
        // here, so it ends the whole report.
        lines.Add(await _speech.TestAsync());
        lines.Add("Secrets: protected for this Windows user");
        return lines;
    }
}
