/*
 * Lets the user send a complaint or suggestion: the send button passes the typed text to the
 * device mail composer, addressed to one fixed recipient, and the back button swaps the app's root
 * page for a new main page.
 */
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BELNETIA {
    public partial class Complaints : ContentPage {

        public Complaints() {
            InitializeComponent();
            BtnBack.Clicked += BtnBack_Clicked;
            BtnSend.Clicked += BtnSend_Clicked;
        }
        protected override async void OnAppearing() {
            base.OnAppearing();
        }


        private async void BtnSend_Clicked(object sender, EventArgs e)
        {
            List<string> recipients = new List<string>();
            recipients.Add("ideas@contact.example");

            try
            {
                // Any exception from the composer, not only a missing mail app, lands in the catch
                // and shows the same alert.
                await Email.ComposeAsync(new EmailMessage
                {
                    Subject = "Complaints and Suggestions From SHARIK App",
                    Body = MessageBox.Text + "\n",
                    To = recipients
                });
            }
            catch (Exception)
            {
                await DisplayAlert("SHARIK", "No mail app is available to send the message.", "OK");
            }
        }

        private void BtnBack_Clicked(object sender, EventArgs e)
        {
            // Replacing the root page discards this page rather than popping a navigation stack.
            Application.Current.MainPage = new MainPage();
        }
    }
}
