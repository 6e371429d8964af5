// Stand-in for Android.Media's tone generator: the phone's speaker prints the tone it plays and reports
// that it started.
using System;

namespace Android.Media
{
    public enum Stream
    {
        Music
    }

    public enum Tone
    {
        PropBeep
    }

    public class ToneGenerator
    {
        readonly Stream streamType;
        readonly int volume;

        public ToneGenerator(Stream streamType, int volume)
        {
            this.streamType = streamType;
            this.volume = volume;
        }

        public bool StartTone(Tone toneType, int durationMs)
        {
            Console.WriteLine($"Beep: {toneType}, {durationMs} ms, volume {volume} on {streamType}");
            return true;
        }
    }
}
