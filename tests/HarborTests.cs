/*
 * Runs ClipService, LiveStatusService and UpdateService against an in-process HarborStandIn,
 * covering a clip while live, refusal while offline, a wrong secret, the unconnected case and
 * update messages. Connect completes the pairing flow over HTTP and copies the approved endpoint
 * and secret into a new SettingsService. Each test disposes the apps it starts.
 */
using System.Net.Http.Json;
using CaptainsDeckhand.Models;
using CaptainsDeckhand.Services;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace CaptainsDeckhand.Tests;
public sealed class HarborTests
{
    // Starts the Harbor stand-in on a free port and pairs through its own flow, as PairingService does.
    private static async Task<(WebApplication harbor,SettingsService settings)> Connect(params string[] args)
    {
        // Extra arguments are appended so that tests can set options such as Live or
        // LatestVersion.
        var harbor=HarborStandIn.Build(["--urls","http://127.0.0.1:0",..args]);
        await harbor.StartAsync();
        var settings=new SettingsService();
        // After StartAsync, Urls holds the address actually bound, so HarborApi points at the real
        // port.
        settings.Current.HarborUrl=harbor.Urls.First();
        using var http=new HttpClient();
        var start=await (await http.PostAsJsonAsync(settings.HarborApi+"pair/start",new{})).Content.ReadFromJsonAsync<PairStart>();
        // Opening the verification URL approves the code, so the status poll that follows should
        // already read approved.
        await http.GetStringAsync(start!.VerificationUrl);
        var pair=await http.GetFromJsonAsync<PairStatus>(settings.HarborApi+"pair/status/"+start.DeviceId+"?device_secret="+start.DeviceSecret);
        Assert.Equal("approved",pair!.Status);
        // Sets up the connected state by hand with Connected, the clip endpoint and the pairing
        // secret; the names and the status endpoint stay unset.
        settings.Current.Connected=true;
        settings.Current.ClipEndpoint=pair.ClipEndpoint;
        settings.Current.PairingSecret=pair.PairingSecret;
        return (harbor,settings);
    }

    [Fact]
    public async Task CreatesClipAndReadsLiveStatusWhileLive()
    {
        var (harbor,settings)=await Connect();
        await using var _=harbor;
        var clip=await new ClipService(settings).CreateClipAsync("button");
        // HarborStandIn answers with an id only, so this checks that ClipService builds the URL
        // from that id.
        Assert.Equal("https://clips.twitch.tv/"+clip.Id,clip.Url);
        Assert.NotEmpty(clip.Id);
        Assert.True((await new LiveStatusService(settings).CheckAsync()).Live);
    }

    [Fact]
    public async Task NotLiveStandInRefusesClipAndReportsOffline()
    {
        // With Live false, HarborStandIn answers a clip request with 409 and reports the channel
        // offline; ClipService must turn that into its own message.
        var (harbor,settings)=await Connect("--Live","false");
        await using var _=harbor;
        var error=await Assert.ThrowsAsync<InvalidOperationException>(()=>new ClipService(settings).CreateClipAsync("button"));
        Assert.Equal("Twitch is not live right now, so there is nothing to clip.",error.Message);
        var status=await new LiveStatusService(settings).CheckAsync();
        Assert.False(status.Live);
        Assert.Equal("The channel is offline.",status.Message);
    }

    [Fact]
    public async Task WrongSecretShowsHarborError()
    {
        var (harbor,settings)=await Connect();
        await using var _=harbor;
        // A secret that was never issued fails the signature check, and Harbor's error text must
        // reach the caller unchanged.
        settings.Current.PairingSecret="wrong";
        var error=await Assert.ThrowsAsync<InvalidOperationException>(()=>new ClipService(settings).CreateClipAsync("button"));
        Assert.Equal("The signature does not match a paired Deckhand.",error.Message);
    }

    [Fact]
    public async Task NotConnectedNeedsConnectFirst()
    {
        // No pairing happens here, so both services must refuse with their own not-connected
        // messages.
        var settings=new SettingsService();
        var error=await Assert.ThrowsAsync<InvalidOperationException>(()=>new ClipService(settings).CreateClipAsync("button"));
        Assert.Equal("Connect Deckhand to Captain's Crew first.",error.Message);
        Assert.Equal("Connect to Captain's Crew first.",(await new LiveStatusService(settings).CheckAsync()).Message);
    }

    [Fact]
    public async Task ChecksForUpdates()
    {
        var (current,settings)=await Connect();
        await using var _=current;
        // The default latest version, 1.0.0, must not count as newer than the test assembly's
        // version.
        Assert.Equal("Deckhand 1.0.0 is up to date.",await new UpdateService(settings).CheckAsync());
        await using var newer=HarborStandIn.Build(["--urls","http://127.0.0.1:0","--LatestVersion","1.2.0"]);
        await newer.StartAsync();
        // Pointing HarborUrl at a second app set to 1.2.0 changes HarborApi, so the same settings
        // now report an update.
        settings.Current.HarborUrl=newer.Urls.First();
        Assert.Equal($"Deckhand 1.2.0 is available: {newer.Urls.First()}/download/1.2.0",await new UpdateService(settings).CheckAsync());
    }
}
