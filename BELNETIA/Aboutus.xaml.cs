/*
 * Shows an about page in a web view; the only way back to the main page is the on-screen button.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Pages;
using Xamarin.Essentials;

namespace BELNETIA
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Aboutus : ContentPage
    {
        public Aboutus()
        {
            InitializeComponent();
            WvAboutUs.Source = "http://aboutpage.example/info/aboutus.aspx";
            WvAboutUs.BackgroundColor = Color.Red;
            BtnBack.Clicked += BtnBack_Clicked;
        }
        private void BtnBack_Clicked(object sender, EventArgs e)
        {
            // Replacing MainPage builds a fresh main page rather than returning to the earlier
            // one.
            App.Current.MainPage = new MainPage();
        }
        protected override bool OnBackButtonPressed()
        {
            // Returning true marks the press as handled, so the hardware back button does nothing.
            return true;
        }

    }
}
