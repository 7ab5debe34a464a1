// Stand-in for Xamarin.Essentials.MainThread: there is no UI thread here, so the action runs at once
// on the calling thread.
using System;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        public static void BeginInvokeOnMainThread(Action action)
        {
            action();
        }
    }
}
