/*
 * Shows the subscription state and lets the user buy or restore a subscription. ShowState reads
 * only Settings, so both buttons first update Settings and then redraw. Subscribe stores the
 * token, order ID and expiry of a successful purchase and marks the subscription as bought, while
 * Restore lets SyncSubsStatusService refresh the stored state. OnAppearing redraws as well, so
 * changes made elsewhere show when the page returns.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using BarcodeScanner.Helpers;
using BarcodeScanner.Interfaces;
using BarcodeScanner.Models;
using BarcodeScanner.Resources;
using BarcodeScanner.Services;

namespace BarcodeScanner.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentPage : ContentPage
    {
        public PaymentPage()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            ShowState();
        }

        private void ShowState()
        {
            StateLabel.Text = Settings.IsSubValid
                ? string.Format(AppResources.SubscribedUntil, Settings.SubExpirationDate.ToLocalTime().ToShortDateString())
                : AppResources.NotSubscribed;
            PriceLabel.Text = Settings.SubPrice;
            // An empty or missing SubPrice hides the whole price row instead of leaving a blank
            // label.
            PriceLayout.IsVisible = !string.IsNullOrEmpty(Settings.SubPrice);
        }

        private async void Subscribe_Clicked(object sender, EventArgs e)
        {
            SubscriptionPurchaseModel purchase = await DependencyService.Get<IStorePurchaseService>().PurchaseSubscription();
            // A null result is treated as failure and leaves Settings unchanged.
            if (purchase == null)
            {
                await DisplayAlert(AppResources.Payment, AppResources.PurchaseFailed, "OK");
                return;
            }

            Settings.SubReceipt = purchase.PurchaseToken;
            Settings.OrderId = purchase.OrderId;
            Settings.SubExpirationDate = purchase.ExpiryUtc;
            Settings.HasPurchasedSub = true;
            ShowState();
        }

        private async void Restore_Clicked(object sender, EventArgs e)
        {
            await SyncSubsStatusService.GetInstance().SyncStatus();
            ShowState();
        }
    }
}
