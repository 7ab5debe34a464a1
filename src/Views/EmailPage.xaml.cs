/*
 * Sends a support message through the device's mail composer. A blank body shows an alert and
 * opens nothing. Otherwise Xamarin.Essentials opens a draft addressed to SupportAddress with the
 * entered subject and body, and the user sends it from the mail app.
 */
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using BarcodeScanner.Resources;

namespace BarcodeScanner.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EmailPage : ContentPage
    {
        private const string SupportAddress = "support@barcodescanner.example";

        public EmailPage()
        {
            InitializeComponent();
        }

        private async void Send_Clicked(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(MessageEditor.Text))
            {
                await DisplayAlert(AppResources.Email, AppResources.EmptyMessage, "OK");
                return;
            }

            await Email.ComposeAsync(new EmailMessage
            {
                Subject = SubjectEntry.Text,
                Body = MessageEditor.Text,
                To = new List<string> { SupportAddress }
            });
        }
    }
}
