/*
 * Drives the main window. Each command runs its service work through Show, which puts either the
 * result text or the exception message into a bound property, so errors surface as text.
 * Properties that read straight from settings or the speech service raise no change events of
 * their own, so Show raises them after every action. InitializeAsync starts the once-a-minute live
 * timer and runs the first live check and the first update check.
 */
using System.Windows;
using System.Windows.Threading;
using Microsoft.Win32;
using CaptainsDeckhand.Models;
using CaptainsDeckhand.Services;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace CaptainsDeckhand.ViewModels;
public sealed partial class MainViewModel:ObservableObject
{
    private readonly SettingsService _settings;
    private readonly ThemeService _theme;
    private readonly PairingService _pairing;
    private readonly ClipService _clips;
    private readonly SpeechRecognitionService _speech;
    private readonly DiagnosticsService _diagnostics;
    private readonly UpdateService _updates;
    private readonly SoundService _sounds;
    private readonly LiveStatusService _liveStatus;
    /// <summary>
    /// Runs only after InitializeAsync starts it, and a tick does nothing while the app is not
    /// connected.
    /// </summary>
    private readonly DispatcherTimer _liveTimer=new(){Interval=TimeSpan.FromMinutes(1)};

    public MainViewModel(SettingsService settings,ThemeService theme,PairingService pairing,ClipService clips,SpeechRecognitionService speech,DiagnosticsService diagnostics,UpdateService updates,SoundService sounds,LiveStatusService liveStatus)
    {
        _settings=settings;_theme=theme;_pairing=pairing;_clips=clips;_speech=speech;_diagnostics=diagnostics;_updates=updates;_sounds=sounds;_liveStatus=liveStatus;
        _liveTimer.Tick+=async(_,_)=>{if(_settings.Current.Connected) await CheckLive();};
        // Voice matches are marshalled onto the UI dispatcher, so the clip and its property
        // changes run there, and the recognised phrase becomes the clip trigger.
        _speech.PhraseRecognized+=(_,phrase)=>Application.Current.Dispatcher.InvokeAsync(()=>Clip(phrase));
        // Shows the saved triggers one per line; StartListening splits this text back into the
        // list.
        _voiceTriggers=string.Join(Environment.NewLine,settings.Current.VoiceTriggers);
    }

    public IReadOnlyList<NavigationItem> Navigation{get;}=[new("\uE714","Deck"),new("\uE720","Voice"),new("\uE790","Theme"),new("\uE9D9","Diagnostics")];
    public string ConnectionText=>_settings.Current.Connected?$"Connected to {_settings.Current.HarborName} as {_settings.Current.ResidentName}.":"Not connected.";
    [ObservableProperty] private string _status="";
    [ObservableProperty] private string _liveText="";
    [ObservableProperty] private bool _isLive;
    [ObservableProperty] private string _clipUrl="";
    [ObservableProperty] private string _voiceTriggers;
    [ObservableProperty] private IReadOnlyList<string> _diagnosticLines=[];
    [ObservableProperty] private string _updateText="";
    public string ListeningText=>_speech.IsListening?"Listening for your voice triggers.":"Not listening.";
    public SoundEntry ClipSound=>_settings.Current.ClipSound;
    public IReadOnlyList<string> Themes=>ThemeService.Presets;
    public ThemeColors CustomTheme=>_settings.Current.CustomTheme;
    public string SelectedTheme
    {
        get=>_settings.Current.Theme;
        // The setter returns at once and does not wait for Run; Show later writes the theme name
        // into Status and raises SelectedTheme.
        set=>_=Run(async()=>{_theme.Apply(value);await _settings.SaveAsync();return "Theme: "+value+".";});
    }

    public async Task InitializeAsync()
    {
        _liveTimer.Start();
        await CheckLive();
        await CheckUpdates();
    }

    private async Task Show(Action<string> target,Func<Task<string>> action)
    {
        try{target(await action());}
        catch(Exception ex){target(ex.Message);}
        OnPropertyChanged(nameof(ConnectionText));
        OnPropertyChanged(nameof(ListeningText));
        OnPropertyChanged(nameof(ClipSound));
        OnPropertyChanged(nameof(SelectedTheme));
    }

    private Task Run(Func<Task<string>> action)=>Show(text=>Status=text,action);

    /// <summary>
    /// Also sets IsLive; when the channel is not live, the service's own message is shown, for
    /// example the not-connected text.
    /// </summary>
    private Task CheckLive()=>Show(text=>LiveText=text,async()=>{var live=await _liveStatus.CheckAsync();IsLive=live.Live;return live.Live?"Live now.":live.Message;});

    /// <summary>
    /// IncludeCancelCommand also generates a cancel command that trips ct during pairing; PairAsync
    /// writes progress into Status, and the final connected message then replaces it.
    /// </summary>
    [RelayCommand(IncludeCancelCommand=true)]
    private Task Connect(CancellationToken ct)=>Run(async()=>{var pair=await _pairing.PairAsync(text=>Status=text,ct);await CheckLive();return $"Connected to {pair.HarborName}.";});

    [RelayCommand]
    private Task Disconnect()=>Run(async()=>{await _settings.DisconnectAsync();await CheckLive();return "Disconnected.";});

    [RelayCommand]
    private Task CreateClip()=>Clip("button");

    /// <summary>
    /// The sound plays only after the clip succeeds, and only when a file has been chosen.
    /// </summary>
    private Task Clip(string trigger)=>Run(async()=>{var clip=await _clips.CreateClipAsync(trigger);ClipUrl=clip.Url;if(ClipSound.FilePath.Length>0) _sounds.Play(ClipSound);return "Clip created: "+clip.Url;});

    [RelayCommand]
    private Task StartListening()=>Run(async()=>
    {
        // Environment.NewLine on Windows leaves a carriage return after each split on a newline,
        // and TrimEntries strips it; for example, "clip that", a blank line, then " save it "
        // gives two triggers.
        _settings.Current.VoiceTriggers=[..VoiceTriggers.Split('\n',StringSplitOptions.TrimEntries|StringSplitOptions.RemoveEmptyEntries)];
        // The triggers are saved before recognition starts, so the edited list is kept even if
        // StartAsync throws.
        await _settings.SaveAsync();
        await _speech.StartAsync(_settings.Current.VoiceTriggers);
        return "Listening.";
    });

    [RelayCommand]
    private Task StopListening()=>Run(async()=>{_speech.Stop();return "Stopped listening.";});

    [RelayCommand]
    private Task ChooseSound()=>Run(async()=>
    {
        var dialog=new OpenFileDialog{Filter="Sound files|*.wav;*.mp3;*.wma;*.m4a;*.aac|All files|*.*"};
        if(dialog.ShowDialog()!=true) return "No sound chosen.";
        // ClipSound is the settings object itself, so the new path is already in the settings when
        // SaveAsync runs.
        ClipSound.FilePath=dialog.FileName;
        await _settings.SaveAsync();
        return "Clip sound saved.";
    });

    [RelayCommand]
    private Task TestSound()=>Run(async()=>{await _settings.SaveAsync();_sounds.Play(ClipSound);return "Playing the clip sound.";});

    [RelayCommand]
    private Task StopSound()=>Run(async()=>{_sounds.Stop();return "Sound stopped.";});

    [RelayCommand]
    private Task ApplyCustomTheme()=>Run(async()=>{_theme.ApplyCustom(CustomTheme);await _settings.SaveAsync();return "Custom theme applied.";});

    [RelayCommand]
    private Task RunDiagnostics()=>Run(async()=>{DiagnosticLines=await _diagnostics.RunAsync();return "Diagnostics finished.";});

    [RelayCommand]
    private Task CheckUpdates()=>Show(text=>UpdateText=text,()=>_updates.CheckAsync());
}
