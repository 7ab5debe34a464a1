// Stand-in for the phone that hosts the app: it does what the Android project's activity does
// (Forms.Init, new App(), start, resume), renders nothing, and lets a test or the example play
// the user's part in the platform's dialogs.
using System;
using System.Collections.Generic;
using BarcodeScanner.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace BarcodeScanner.Platform
{
    public static class PhonePlatform
    {
        static bool _initialized;

        /// <summary>Every alert, action sheet and prompt shown, as "title: message".</summary>
        public static List<string> Alerts { get; } = new List<string>();

        /// <summary>Answers to the next alerts; an alert with none queued is accepted.</summary>
        public static Queue<bool> AlertAnswers { get; } = new Queue<bool>();

        /// <summary>Buttons to press on the next action sheets; with none queued, cancel.</summary>
        public static Queue<string> ActionSheetAnswers { get; } = new Queue<string>();

        /// <summary>Texts to type into the next prompts; with none queued, cancel.</summary>
        public static Queue<string> PromptAnswers { get; } = new Queue<string>();

        public static List<Uri> OpenedUris { get; } = new List<Uri>();

        /// <summary>Forms.Init: the platform services and the DependencyService implementations.</summary>
        public static void Init()
        {
            if (_initialized)
                return;
            _initialized = true;

            // The phone's runtime carries the legacy code pages (1252 ...) that ExcelDataReader reads with.
            System.Text.Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
            Device.PlatformServices = new PlatformServices();
            Device.Info = new PhoneDeviceInfo();
            DependencyService.Register<ISystemResourcesProvider, SystemResourcesProvider>();
            DependencyService.Register<IDeserializer, Deserializer>();
            DependencyService.Register<IPermissionSettingsService, PermissionSettingsService>();
            DependencyService.Register<IShareFilePermission, ShareFilePermission>();
            DependencyService.Register<ICautionBeep, CautionBeep>();
            DependencyService.Register<ISoftwareKeyboardService, SoftwareKeyboardService>();
            DependencyService.Register<IVerifyReceiptService, Store>();
            DependencyService.Register<IStorePurchaseService, StorePurchase>();

            MessagingCenter.Subscribe<Page, AlertArguments>(typeof(PhonePlatform), Page.AlertSignalName, (page, args) =>
            {
                Alerts.Add(args.Title + ": " + args.Message);
                args.SetResult(AlertAnswers.Count > 0 ? AlertAnswers.Dequeue() : true);
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(typeof(PhonePlatform), Page.ActionSheetSignalName, (page, args) =>
            {
                Alerts.Add(args.Title + ": " + string.Join(", ", args.Buttons));
                args.SetResult(ActionSheetAnswers.Count > 0 ? ActionSheetAnswers.Dequeue() : args.Cancel);
            });
            MessagingCenter.Subscribe<Page, PromptArguments>(typeof(PhonePlatform), Page.PromptSignalName, (page, args) =>
            {
                Alerts.Add(args.Title + ": " + args.Message);
                args.SetResult(PromptAnswers.Count > 0 ? PromptAnswers.Dequeue() : null);
            });
        }

        /// <summary>
        /// Creates the app as the phone's launcher does and starts it. Every element that joins
        /// its tree is made platform-enabled, as a renderer would make it.
        /// </summary>
        public static App Start()
        {
            Init();
            var app = new App();
            EnableTree(app);
            app.DescendantAdded += (sender, e) => EnableTree(e.Element);
            if (app.MainPage is Shell shell)
            {
                ShowCurrentContent(shell);
                shell.Navigated += (sender, e) => ShowCurrentContent(shell);
                shell.PropertyChanged += (sender, e) =>
                {
                    if (e.PropertyName == nameof(Shell.CurrentItem))
                        ShowCurrentContent(shell);
                };
            }
            app.SendStart();
            return app;
        }

        /// <summary>The app comes back to the foreground.</summary>
        public static void Resume(Application app) => app.SendResume();

        /// <summary>A shell renderer creates the page of the item shown, on start and on each navigation.</summary>
        static void ShowCurrentContent(Shell shell)
        {
            if (shell.CurrentItem?.CurrentItem?.CurrentItem is IShellContentController content)
                content.GetOrCreateContent();
        }

        static void EnableTree(Element element)
        {
            if (element is VisualElement visual)
                visual.IsPlatformEnabled = true;
            foreach (var child in ((IElementController)element).LogicalChildren)
                EnableTree(child);
        }
    }
}
