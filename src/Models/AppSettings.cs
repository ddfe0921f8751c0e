/*
 * Carries the settings that MainViewModel edits and saves through SettingsService: the theme
 * choice and custom colours, Harbor connection details that mirror the PairStatus fields, the
 * voice triggers and the clip sound.
 */
namespace CaptainsDeckhand.Models;
public sealed class AppSettings
{
    public string Theme{get;set;}="Dark";
    public ThemeColors CustomTheme{get;set;}=new();
    public bool Connected{get;set;}
    public string HarborName{get;set;}="";
    public string ResidentName{get;set;}="";
    public string ClipEndpoint{get;set;}="";
    public string StatusEndpoint{get;set;}="";
    public string PairingSecret{get;set;}="";
    public string HarborUrl{get;set;}="https://harbor.example";
    public List<string> VoiceTriggers{get;set;}=[];
    public SoundEntry ClipSound{get;set;}=new();
}
