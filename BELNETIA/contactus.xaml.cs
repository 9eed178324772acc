/*
 * Lets the user type a message and hands it to the device's mail composer, addressed by which page
 * opened the contact screen. The Send handler picks the recipient, then SendEmail opens the
 * composer and reports whether that worked. The hardware back button is ignored, and the Back
 * button swaps in a new root page.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BELNETIA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class contactus : ContentPage
    {

        public contactus()
        {
            InitializeComponent();

            BtnBack.Clicked += BtnBack_Clicked;
            BtnSend.Clicked += BtnSend_Clicked;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
        }

        private async void BtnSend_Clicked(object sender, EventArgs e)
        {
            List<string> recipients = new List<string>();
            // Any value other than "Error" selects the general mailbox.
            if(OpenedFrom.openedfrompage=="Error")
                 recipients.Add("errors@contact.example");
            else
                recipients.Add("info@contact.example");
            // The typed text is cleared only once the mail composer has it.
            if (await SendEmail("Message From Sharik Mobile App",MessageBox.Text,recipients))
                MessageBox.Text = string.Empty;
        }
        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press as handled, so the platform does not navigate back.
            return true;
        }

        private void BtnBack_Clicked(object sender, EventArgs e)
        {
            // This replaces the whole root page with a fresh MainPage rather than popping a
            // navigation stack.
            Application.Current.MainPage = new MainPage();
        }

        public async Task<bool> SendEmail(string subject, string body, List<string> recipients)
        {
            try
            {
                var message = new Xamarin.Essentials.EmailMessage
                {
                    Subject = subject,
                    Body = body,
                    To = recipients
                };
                await Xamarin.Essentials.Email.ComposeAsync(message);
                // True means the composer opened, not that the mail was sent.
                return true;
            }
            catch (Exception)
            {
                await DisplayAlert("SHARIK", "No mail app is available to send the message.", "OK");
                return false;
            }
        }
    }
}
