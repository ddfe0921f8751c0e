/*
 * Custom theme colours as hex strings, which ApplyCustomTheme hands to ThemeService.ApplyCustom
 * before saving.
 */
namespace CaptainsDeckhand.Models;
public sealed class ThemeColors
{
    public string Background{get;set;}="#080A0D";
    public string Panel{get;set;}="#12161B";
    public string Accent{get;set;}="#D0A24C";
    public string Text{get;set;}="#F6F7F9";
    public string Muted{get;set;}="#A7B0BB";
}
