// Stand-in for Xamarin.Essentials.Vibration: there is no vibrator here.
// Test hook: Vibration.Count is the number of times the phone has vibrated.
using System.Threading;

namespace Xamarin.Essentials
{
    public static class Vibration
    {
        public static int Count;

        public static void Vibrate()
        {
            Interlocked.Increment(ref Count);
        }
    }
}
