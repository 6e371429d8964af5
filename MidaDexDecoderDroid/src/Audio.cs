using Android.Media;
using MidaDex.Decoder.Droid;

[assembly: Xamarin.Forms.Dependency(typeof(Audio))]
namespace MidaDex.Decoder.Droid
{
    /// <summary>
    /// The scan sound: a short beep on the media stream.
    /// </summary>
    public class Audio : IAudio
    {
        public bool PlayAudio()
        {
            ToneGenerator toneGenerator = new ToneGenerator(Stream.Music, 100);
            return toneGenerator.StartTone(Tone.PropBeep, 150);
        }
    }
}
