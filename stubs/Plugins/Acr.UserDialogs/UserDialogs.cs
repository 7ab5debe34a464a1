// Stands in for Acr.UserDialogs (UserDialogs.Instance, toasts and progress dialogs). There is no screen:
// toasts are recorded in UserDialogs.Toasts and progress dialogs in UserDialogs.ProgressDialogs.
// Test hook: UserDialogs.ProgressDialogs[i].Cancel() plays the user pressing the dialog's cancel button.
using System;
using System.Collections.Generic;

namespace Acr.UserDialogs
{
    public static class UserDialogs
    {
        public static readonly List<ToastConfig> Toasts = new List<ToastConfig>();

        public static readonly List<ProgressDialog> ProgressDialogs = new List<ProgressDialog>();

        public static IUserDialogs Instance { get; set; } = new RecordingUserDialogs();

        private sealed class RecordingUserDialogs : IUserDialogs
        {
            public IProgressDialog Progress(ProgressDialogConfig config)
            {
                var dialog = new ProgressDialog(config);
                lock (ProgressDialogs)
                {
                    ProgressDialogs.Add(dialog);
                }
                return dialog;
            }

            public IDisposable Toast(ToastConfig config)
            {
                lock (Toasts)
                {
                    Toasts.Add(config);
                }
                Console.WriteLine("Toast: " + config.Message);
                return new ShownToast();
            }
        }

        private sealed class ShownToast : IDisposable
        {
            public void Dispose()
            {
                // The toast was only recorded, so there is nothing to hide.
            }
        }
    }

    public interface IUserDialogs
    {
        IProgressDialog Progress(ProgressDialogConfig config);

        IDisposable Toast(ToastConfig config);
    }

    public interface IProgressDialog : IDisposable
    {
        void Show();
    }

    public sealed class ProgressDialog : IProgressDialog
    {
        public ProgressDialog(ProgressDialogConfig config)
        {
            Config = config;
        }

        public ProgressDialogConfig Config { get; }

        public bool IsShowing { get; private set; }

        public void Show()
        {
            IsShowing = true;
        }

        /// <summary>Test hook: the user presses the cancel button of the shown dialog.</summary>
        public void Cancel()
        {
            if (IsShowing)
            {
                IsShowing = false;
                Config.OnCancel?.Invoke();
            }
        }

        public void Dispose()
        {
            IsShowing = false;
        }
    }

    public class ProgressDialogConfig
    {
        public string Title { get; set; }

        public string CancelText { get; set; }

        public bool IsDeterministic { get; set; }

        public Action OnCancel { get; set; }
    }

    public class ToastConfig
    {
        public ToastConfig(string message)
        {
            Message = message;
        }

        public string Message { get; set; }

        public System.Drawing.Color? BackgroundColor { get; set; }

        public TimeSpan Duration { get; set; }
    }
}
