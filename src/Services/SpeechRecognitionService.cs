/*
 * Listens on the default microphone for a fixed list of trigger phrases and raises
 * PhraseRecognized with the matched text. Only one engine exists at a time: StartAsync stops any
 * previous one, and Stop or Dispose releases it. TestAsync builds a separate throwaway engine to
 * check that a recognizer and input device can be opened.
 */
using System.Globalization;
using System.Speech.Recognition;
using System.Threading.Tasks;

namespace CaptainsDeckhand.Services;

public sealed class SpeechRecognitionService:IDisposable
{
    private SpeechRecognitionEngine? _engine;
    public bool IsListening{get;private set;}
    public event EventHandler<string>? PhraseRecognized;

    public string MicrophoneName=>"Windows default microphone";

    public Task StartAsync(IEnumerable<string> phrases)
    {
        Stop();
        // Phrases are trimmed, blanks are dropped and duplicates that differ only in case are
        // removed, so " Clip it", "clip it" and "" become a single phrase.
        var list=phrases.Select(x=>x.Trim()).Where(x=>x.Length>0).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
        if(list.Length==0) throw new InvalidOperationException("Add at least one voice trigger.");

        // Grammar is generated only from the user's explicit trigger list.
        _engine=new SpeechRecognitionEngine(CultureInfo.CurrentCulture);
        var choices=new Choices(list);
        var builder=new GrammarBuilder(choices);
        _engine.LoadGrammar(new Grammar(builder));
        _engine.SetInputToDefaultAudioDevice();
        _engine.SpeechRecognized+=OnSpeechRecognized;
        _engine.RecognizeAsync(RecognizeMode.Multiple);
        IsListening=true;
        return Task.CompletedTask;
    }

    private void OnSpeechRecognized(object? sender,SpeechRecognizedEventArgs e)
    {
        // Matches below 0.60 confidence are ignored.
        if(e.Result.Confidence>=0.60) PhraseRecognized?.Invoke(this,e.Result.Text);
    }

    public void Stop()
    {
        if(_engine==null) return;
        // Errors from cancelling or stopping are ignored, so the engine is still detached and
        // disposed.
        try{_engine.RecognizeAsyncCancel();_engine.RecognizeAsyncStop();}catch{}
        _engine.SpeechRecognized-=OnSpeechRecognized;
        _engine.Dispose();
        _engine=null;IsListening=false;
    }

    public async Task<string> TestAsync()
    {
        await Task.Yield();
        var installed=SpeechRecognitionEngine.InstalledRecognizers();
        if(installed.Count==0) return "No Windows speech recognizer is installed.";
        using var test=new SpeechRecognitionEngine(CultureInfo.CurrentCulture);
        test.SetInputToDefaultAudioDevice();
        return "Microphone ready. Deckhand opened the Windows default input using "+installed[0].Description+".";
    }

    public void Dispose(){Stop();}
}
