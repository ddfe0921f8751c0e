/*
 * Switches the app's colors by writing SolidColorBrush resources into
 * Application.Current.Resources. A theme name maps to a fixed palette of five colors, and three
 * more brushes are blended from that palette. "Custom" uses the palette stored in settings. Apply
 * and ApplyCustom both record the choice on SettingsService.Current but do not save it.
 */
using System.Windows;
using System.Windows.Media;
using CaptainsDeckhand.Models;

namespace CaptainsDeckhand.Services;

public sealed class ThemeService
{
    public static IReadOnlyList<string> Presets{get;}=new[]{"Dark","Light","Ocean","Crimson","Emerald","Parchment","Torrivan","Captain's Bridge","Into the Fog","Winter Tide","Yuletide","Valentine Voyage","Haunted Harbor","Harvest Moon","Custom"};
    private readonly SettingsService _settings;

    public ThemeService(SettingsService settings){_settings=settings;}

    public void Apply(string name)
    {
        _settings.Current.Theme=name;
        // Any name not matched here gets a default-constructed ThemeColors.
        var colors=name switch
        {
            "Light"=>new ThemeColors{Background="#EEF3F5",Panel="#FFFFFF",Accent="#147E9A",Text="#14212A",Muted="#556873"},
            "Crimson"=>new ThemeColors{Background="#241018",Panel="#371721",Accent="#D24A62",Text="#FFF5F3",Muted="#D1AAB1"},
            "Emerald"=>new ThemeColors{Background="#09221B",Panel="#10352A",Accent="#3BC889",Text="#F1FFF8",Muted="#9BC8B5"},
            "Parchment"=>new ThemeColors{Background="#DCCBAA",Panel="#F3E7CD",Accent="#8A5526",Text="#2C2117",Muted="#675745"},
            "Dark"=>new ThemeColors{Background="#080A0D",Panel="#12161B",Accent="#D0A24C",Text="#F6F7F9",Muted="#A7B0BB"},
            "Torrivan"=>new ThemeColors{Background="#08070B",Panel="#171019",Accent="#FF4FA3",Text="#FFF5FB",Muted="#D8A9C2"},
            "Captain's Bridge"=>new ThemeColors{Background="#030912",Panel="#0A1B2B",Accent="#D8A93E",Text="#FFF7E8",Muted="#A9BAC8"},
            "Captain Branerio"=>new ThemeColors{Background="#030912",Panel="#0A1B2B",Accent="#D8A93E",Text="#FFF7E8",Muted="#A9BAC8"},
            "Into the Fog"=>new ThemeColors{Background="#090A0B",Panel="#17191B",Accent="#B83232",Text="#EEE9DF",Muted="#AAA39A"},
            "Winter Tide"=>new ThemeColors{Background="#071521",Panel="#102A3A",Accent="#8FD8FF",Text="#F5FBFF",Muted="#B6CEDA"},
            "Yuletide"=>new ThemeColors{Background="#102019",Panel="#193328",Accent="#D94A57",Text="#FFF8E8",Muted="#D5C5A8"},
            "Valentine Voyage"=>new ThemeColors{Background="#2A101C",Panel="#43192A",Accent="#FF7FA9",Text="#FFF4F8",Muted="#E3B6C6"},
            "Haunted Harbor"=>new ThemeColors{Background="#111018",Panel="#211C2B",Accent="#A978E8",Text="#F7F2FF",Muted="#BDB0CC"},
            "Harvest Moon"=>new ThemeColors{Background="#24180E",Panel="#3B2817",Accent="#E79A3B",Text="#FFF5E5",Muted="#D7B991"},
            "Custom"=>_settings.Current.CustomTheme,
            _=>new ThemeColors()
        };
        ApplyColors(colors);
    }

    public void ApplyCustom(ThemeColors colors)
    {
        _settings.Current.CustomTheme=colors;
        _settings.Current.Theme="Custom";
        ApplyColors(colors);
    }

    private static void ApplyColors(ThemeColors colors)
    {
        Set("WindowBrush",colors.Background);
        Set("PanelBrush",colors.Panel);
        Set("AccentBrush",colors.Accent);
        Set("TextBrush",colors.Text);
        Set("MutedBrush",colors.Muted);
        // Derived brushes are linear mixes: PanelAlt sits 28% of the way from Panel toward
        // Background, AccentSoft 72% from Accent toward Panel, and Hairline 68% from Muted toward
        // Panel.
        Set("PanelAltBrush",Blend(colors.Panel,colors.Background,0.28));
        Set("AccentSoftBrush",Blend(colors.Accent,colors.Panel,0.72));
        Set("HairlineBrush",Blend(colors.Muted,colors.Panel,0.68));
        // The success and warning colors stay fixed in every theme.
        Set("SuccessBrush","#5FD19A");
        Set("WarningBrush","#E9B85D");
    }

    private static string Blend(string first,string second,double amount)
    {
        // Each channel moves from a toward b by the given amount, and the byte cast truncates. For
        // Dark's PanelAlt red channel, 0x12 + (0x08 - 0x12) × 0.28 = 18 - 2.8 = 15.2, which is
        // stored as 15 (0F).
        byte Mix(byte a,byte b)=>(byte)(a+(b-a)*amount);
        var a=(Color)ColorConverter.ConvertFromString(first)!;
        var b=(Color)ColorConverter.ConvertFromString(second)!;
        // Output is #RRGGBB only, so any alpha in the inputs is dropped.
        return $"#{Mix(a.R,b.R):X2}{Mix(a.G,b.G):X2}{Mix(a.B,b.B):X2}";
    }

    private static void Set(string key,string value)
    {
        // Each call replaces the resource with a new brush rather than changing the existing one.
        Application.Current.Resources[key]=new SolidColorBrush((Color)ColorConverter.ConvertFromString(value)!);
    }
}
