/*
 * Keeps the app settings in memory and persists them under the user's roaming AppData folder,
 * split across two files. Ordinary settings go to settings.json with the connection fields
 * blanked. The clip endpoint, status endpoint and pairing secret go to a DPAPI-protected file tied
 * to the current Windows user. LoadAsync replaces Current, so it needs to run before other
 * services read it.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using CaptainsDeckhand.Models;

namespace CaptainsDeckhand.Services;

public sealed class SettingsService
{
    private static readonly JsonSerializerOptions Json=new(){WriteIndented=true};
    public string DataFolder=>Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),"IxlaVio","Deckhand");
    /// <summary>
    /// Trailing slashes are trimmed first, so a Harbor URL with or without a final "/" gives the
    /// same API base.
    /// </summary>
    public string HarborApi=>Current.HarborUrl.TrimEnd('/')+"/wp-json/harbor/v4/deckhand/";
    private string SettingsPath=>Path.Combine(DataFolder,"settings.json");
    private string SecretsPath=>Path.Combine(DataFolder,"connection.dat");
    public AppSettings Current{get;private set;}=new();

    public async Task LoadAsync()
    {
        Directory.CreateDirectory(DataFolder);
        if(File.Exists(SettingsPath))
        {
            // Unreadable or corrupt JSON, or a literal null, resets to defaults instead of failing
            // startup.
            try{var raw=await File.ReadAllTextAsync(SettingsPath);Current=JsonSerializer.Deserialize<AppSettings>(raw,Json)??new();}
            catch{Current=new();}
        }
        // Secrets load after the JSON so they fill the fields that SaveAsync blanks in
        // settings.json.
        await LoadSecretsAsync();
    }

    public async Task SaveAsync()
    {
        Directory.CreateDirectory(DataFolder);
        // Secrets belong in the Windows-protected store only. Never leave a plaintext
        // copy in settings.json.
        var safe=JsonSerializer.Deserialize<AppSettings>(JsonSerializer.Serialize(Current,Json),Json)!;
        safe.PairingSecret=""; safe.ClipEndpoint=""; safe.StatusEndpoint="";
        await File.WriteAllTextAsync(SettingsPath,JsonSerializer.Serialize(safe,Json));
        await SaveSecretsAsync();
    }

    private async Task SaveSecretsAsync()
    {
        // LoadSecretsAsync unpacks the values in this order (clip, status, secret), so changing
        // one means changing the other.
        var json=JsonSerializer.Serialize(new[]{Current.ClipEndpoint,Current.StatusEndpoint,Current.PairingSecret});
        var protectedBytes=ProtectedData.Protect(Encoding.UTF8.GetBytes(json),null,DataProtectionScope.CurrentUser);
        await File.WriteAllBytesAsync(SecretsPath,protectedBytes);
    }

    private async Task LoadSecretsAsync()
    {
        if(!File.Exists(SecretsPath)) return;
        // If decrypting or parsing fails, for example on a file written by another Windows user,
        // the fields stay as loaded from settings.json.
        try
        {
            var unprotected=ProtectedData.Unprotect(await File.ReadAllBytesAsync(SecretsPath),null,DataProtectionScope.CurrentUser);
            var values=JsonSerializer.Deserialize<string[]>(unprotected);
            if(values is [var clip,var status,var pairingSecret])
            {
                Current.ClipEndpoint=clip;
                Current.StatusEndpoint=status;
                Current.PairingSecret=pairingSecret;
            }
            // Two-value payloads: backfill the status URL from the clip endpoint.
            else if(values is [var oldClip,var oldSecret])
            {
                Current.ClipEndpoint=oldClip;
                Current.StatusEndpoint=oldClip.Replace("/clip","/status",StringComparison.OrdinalIgnoreCase);
                Current.PairingSecret=oldSecret;
            }
        }catch{}
    }

    public async Task DisconnectAsync(){Current.Connected=false;Current.HarborName="";Current.ClipEndpoint="";Current.StatusEndpoint="";Current.PairingSecret="";await SaveAsync();}
}
