/*
 * Declares the audio-playback contract, returning a bool from PlayAudio.
 */
namespace MidaDex.Decoder
{
    public interface IAudio
    {
        bool PlayAudio();
    }
}
