// Stand-in for Android starting the app: it makes this thread the main thread, creates MainActivity,
// runs its create lifecycle and then the main loop until the process is stopped.
using Android.OS;
using MidaDex.Decoder.Droid;

Looper.PrepareMainLooper();
new MainActivity().PerformCreate(null);
Looper.Loop();
