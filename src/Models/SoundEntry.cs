/*
 * Clip sound; when FilePath is empty, no sound plays after a clip.
 */
namespace CaptainsDeckhand.Models;
public sealed class SoundEntry
{
    public string FilePath{get;set;}="";
    public double Volume{get;set;}=1;
}
