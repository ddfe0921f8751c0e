/*
 * Starts the app as a single instance, then builds services around one shared SettingsService,
 * loads settings, applies the theme, and shows the main window with its view model and tray. The
 * view model's initialization runs after the window is shown, and on exit the tray and mutex are
 * disposed.
 */
using System.Threading;
using System.Windows;
using CaptainsDeckhand.Services;
using CaptainsDeckhand.ViewModels;
using CaptainsDeckhand.Views;
namespace CaptainsDeckhand;

public partial class App : Application
{
    private Mutex? _singleInstance;
    private TrayService? _tray;

    protected override async void OnStartup(StartupEventArgs e)
    {
        // If another process already holds this named mutex, created is false and this instance
        // shuts down; the field keeps the handle for the app's lifetime.
        _singleInstance = new Mutex(true, "IxlaVio.CaptainsDeckhand", out bool created);
        if (!created)
        {
            MessageBox.Show("Captain's Deckhand is already running.", "Captain's Deckhand");
            Shutdown();
            return;
        }

        base.OnStartup(e);
        var settings = new SettingsService();
        var theme = new ThemeService(settings);
        var pairing = new PairingService(settings);
        var clips = new ClipService(settings);
        var speech = new SpeechRecognitionService();
        var sounds = new SoundService();
        var liveStatus = new LiveStatusService(settings);
        var diagnostics = new DiagnosticsService(settings, speech);
        var updates = new UpdateService(settings);
        // Settings are loaded before the theme is applied, so the theme comes from the saved
        // settings.
        await settings.LoadAsync();
        theme.Apply(settings.Current.Theme);
        var vm = new MainViewModel(settings, theme, pairing, clips, speech, diagnostics, updates, sounds, liveStatus);
        var window = new MainWindow { DataContext = vm };
        MainWindow = window;
        _tray = new TrayService(window, vm);
        window.Show();
        await vm.InitializeAsync();
    }

    protected override void OnExit(ExitEventArgs e)
    {
        _tray?.Dispose();
        _singleInstance?.Dispose();
        base.OnExit(e);
    }
}
