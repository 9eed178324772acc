/*
 * Shows a popup form that posts the typed name and mobile number as JSON to the subscription API.
 * The constructor reads the logo and header from ControlCodes, so both must be set before the
 * popup is created. If the post succeeds, it sets ControlCodes.waitingForApproval, waits for the
 * user to dismiss the success alert, closes the popup and rebuilds MainPage. If anything in the
 * request fails, it closes the popup and replaces the root with contactus, after first setting
 * OpenedFrom.openedfrompage to "Error".
 */
using System;
using System.IO;
using System.Net;
using BELNETIA.Model;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace BELNETIA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Subscribe : PopupPage
    {
        public Subscribe()
        {
            InitializeComponent();
            ImgLogo.Source = ControlCodes.LogoUrl;
            LblHeader.Text = ControlCodes.loginHeaderText;
            BtnBack.Clicked += BtnBack_Clicked;
            BtnSend.Clicked += BtnSend_Clicked;
        }

        private async void BtnBack_Clicked(object sender, EventArgs e)
        {
            await Navigation.PopPopupAsync();
        }

        private async void BtnSend_Clicked(object sender, EventArgs e)
        {
            // Any failure ends in the catch, including an error status, which GetResponseAsync
            // throws as a WebException; the response body is never read.
            try
            {
                //save the details on the api server
                var request = (HttpWebRequest)WebRequest.Create("http://api.example/api/Subscribe/Post/");
                request.Method = "POST";
                request.ContentType = "application/json; charset=utf-8";
                request.Headers.Add("key", "YOUR_API_KEY");
                using (var stream = new StreamWriter(await request.GetRequestStreamAsync()))
                {
                    stream.Write(JsonConvert.SerializeObject(new { Name = TxtName.Text, Mobile = TxtMobile.Text }));
                }
                (await request.GetResponseAsync()).Dispose();
            }
            catch (Exception)
            {
                //not saved: let the user write to the errors address
                await Navigation.PopPopupAsync();
                OpenedFrom.openedfrompage = "Error";
                Application.Current.MainPage = new contactus();
                return;
            }
            ControlCodes.waitingForApproval = true;
            await DisplayAlert("SHARIK", ControlCodes.SubscribeSuccessMesage, "OK");
            await Navigation.PopPopupAsync();
            // A new MainPage replaces the root, so the page is built afresh after the
            // subscription.
            Application.Current.MainPage = new MainPage();
        }
    }
}
