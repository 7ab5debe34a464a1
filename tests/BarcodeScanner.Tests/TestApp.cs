using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using BarcodeScanner.Data;
using BarcodeScanner.Models;
using BarcodeScanner.Platform;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BarcodeScanner.Tests
{
    /// <summary>
    /// Starts the real App on the stand-in phone, from a fresh install's state, and plays the user.
    /// All of a run's data lives in a temporary folder of its own.
    /// </summary>
    public static class TestApp
    {
        public static string DataFolder { get; private set; }

        [ModuleInitializer]
        internal static void PointDataFolder()
        {
            DataFolder = Path.Combine(Path.GetTempPath(), "barcodescanner-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataFolder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataFolder);
        }

        /// <summary>
        /// A fresh install: no rows, no settings, nothing shown or shared; then what the test sets
        /// up before the start, if any; then start.
        /// </summary>
        public static async Task<App> StartAsync(Action beforeStart = null)
        {
            PhonePlatform.Init();
            var database = await BarcodeDatabase.Instance;
            await database.DeleteAllAsync<BarcodeItemsModel>();
            await database.DeleteAllAsync<BarcodeHeaderModel>();
            await database.DeleteAllAsync<BarcodeModel>();
            await database.DeleteAllAsync<BarcodeAddColumnModel>();
            Preferences.Clear();
            File.Delete(Path.Combine(DataFolder, "properties.json"));
            PhonePlatform.Alerts.Clear();
            PhonePlatform.AlertAnswers.Clear();
            PhonePlatform.ActionSheetAnswers.Clear();
            PhonePlatform.PromptAnswers.Clear();
            Store.Reset();
            Share.SharedFiles.Clear();
            while (await FilePicker.PickAsync() != null)
            {
            }
            Connectivity.NetworkAccess = NetworkAccess.Internet;
            foreach (var popup in Popup.ShownPopups.ToList())
                popup.Dismiss(null);
            beforeStart?.Invoke();
            App app = null;
            // Started once its first page has loaded its lists.
            await RunToEnd(() => app = PhonePlatform.Start());
            return app;
        }

        public static Shell Shell => (Shell)Application.Current.MainPage;

        /// <summary>The page the shell shows now (the top of its navigation stack).</summary>
        public static Page CurrentPage => Shell.CurrentPage;

        /// <summary>
        /// Closes the top page as the back button does, and waits until what its closing began has
        /// ended (the scan list recounting the list it closed).
        /// </summary>
        public static Task GoBack() => RunToEnd(() => Shell.Navigation.PopAsync(), "the page closed");

        /// <summary>Opens a flyout item by its position and returns its page.</summary>
        public static Page OpenFlyoutItem(int index)
        {
            Shell.CurrentItem = Shell.Items[index];
            return Shell.CurrentPage;
        }

        /// <summary>Waits until the condition holds; fails the test after the timeout.</summary>
        public static async Task WaitUntil(Func<bool> condition, int timeoutMs = 5000, string what = null)
        {
            var start = DateTime.UtcNow;
            while (!condition())
            {
                if ((DateTime.UtcNow - start).TotalMilliseconds > timeoutMs)
                    throw new TimeoutException("Timed out waiting" + (what == null ? "" : " for " + what));
                await Task.Delay(20);
            }
        }

        /// <summary>
        /// Does the user's action on the phone's main thread, then waits until every async step
        /// the app began there for it has ended (an async lambda given to a Command or to
        /// BeginInvokeOnMainThread, an async void handler), whether or not it leaves a mark.
        /// </summary>
        public static async Task RunToEnd(Action action, string what = null)
        {
            var mainThread = new MainThreadSteps();
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(mainThread);
            try
            {
                action();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
            await WaitUntil(() => mainThread.Steps == 0, what: what);
        }

        /// <summary>
        /// Counts the async void steps begun on it until each ends. Their continuations run on the
        /// thread pool, as they do without it.
        /// </summary>
        sealed class MainThreadSteps : SynchronizationContext
        {
            int steps;

            public int Steps => Volatile.Read(ref steps);

            public override void OperationStarted() => Interlocked.Increment(ref steps);

            public override void OperationCompleted() => Interlocked.Decrement(ref steps);

            public override void Post(SendOrPostCallback callback, object state) => ThreadPool.QueueUserWorkItem(_ => Send(callback, state));

            public override void Send(SendOrPostCallback callback, object state)
            {
                var previous = Current;
                SetSynchronizationContext(this);
                try
                {
                    callback(state);
                }
                finally
                {
                    SetSynchronizationContext(previous);
                }
            }

            public override SynchronizationContext CreateCopy() => this;
        }

        /// <summary>Waits for a popup of type T to be shown and returns it.</summary>
        public static async Task<T> WaitForPopup<T>() where T : Popup
        {
            await WaitUntil(() => Popup.ShownPopups.OfType<T>().Any(), what: typeof(T).Name);
            return Popup.ShownPopups.OfType<T>().Last();
        }

        /// <summary>Waits for an alert whose "title: message" contains the text.</summary>
        public static Task WaitForAlert(string text) => WaitUntil(() => PhonePlatform.Alerts.Any(a => a.Contains(text)), what: "alert " + text);

        /// <summary>Finds an element of a page or popup by its x:Name.</summary>
        public static T Find<T>(Element root, string name) where T : Element => root.FindByName<T>(name);

        /// <summary>Presses a button as the user's tap does.</summary>
        public static void Tap(Button button) => ((IButtonController)button).SendClicked();

        /// <summary>The element and all its logical descendants, depth first.</summary>
        public static IEnumerable<Element> Descendants(Element root)
        {
            yield return root;
            foreach (var child in ((IElementController)root).LogicalChildren.ToList())
                foreach (var element in Descendants(child))
                    yield return element;
        }
    }
}
