/*
 * Plays one sound file at a time through a single WPF MediaPlayer, stopping and closing the
 * previous sound before opening the next.
 */
using System.IO;
using System.Windows.Media;
using CaptainsDeckhand.Models;

namespace CaptainsDeckhand.Services;

public sealed class SoundService:IDisposable
{
    private readonly MediaPlayer _player=new();

    public void Play(SoundEntry sound)
    {
        if(!File.Exists(sound.FilePath)) throw new FileNotFoundException("That sound file could not be found.",sound.FilePath);
        _player.Stop();
        _player.Close();
        // Volume is clamped to the range 0 to 1, so a volume of 1.5 plays at full volume.
        _player.Volume=Math.Clamp(sound.Volume,0,1);
        _player.Open(new(sound.FilePath,UriKind.Absolute));
        _player.Play();
    }

    public void Stop()
    {
        _player.Stop();
        _player.Close();
    }

    public void Dispose(){_player.Close();}
}
