/*
 * Drives the start page: on construction and on each connectivity change it checks for internet
 * and, if present, loads a live video URL from an XML feed, compares the installed build with a
 * published build, and fetches flag rows from a web API. The flag rows decide whether the
 * subscribe label and button show, and they fill static ControlCodes values: waiting state, header
 * text, subscribe availability, success message and logo URL. Buttons either replace the
 * application's MainPage outright or push a popup. Blocking network loads run through Task.Run,
 * and the UI updates after each await.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using System.Xml;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using BELNETIA.Model;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace BELNETIA
{
    public partial class MainPage : ContentPage
    {
        //create list of all configration parameters get from vps
        List<SettingsFlags> settings = new List<SettingsFlags>();
        /// <summary>
        /// Wires the button handlers and runs the first network check here, because the
        /// connectivity event is only hooked later in OnAppearing; without this call nothing from
        /// the server would load until connectivity changed.
        /// </summary>
        public MainPage()
        {
            InitializeComponent();
            //add Events
            BtnSubscribe.Clicked += BtnSubscribe_Clicked;
            BtnExit.Clicked += BtnExit_Clicked;
            BtnAbout.Clicked += BtnAbout_Clicked;
            BtnContact.Clicked += BtnContact_Clicked;
            BtnComplaints.Clicked += BtnComplaints_Clicked;

            LblUserDetail.Text = "مرحبا بكم";

            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                NetworkAvilable();
            }
            else
            {
                NetworkNotAvailable();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Hooked on each appearance and removed on disappearance, so the handler is attached
            // only while the page is visible; the pair must stay balanced or repeated appearances
            // would stack duplicate handlers.
            Connectivity.ConnectivityChanged += Connectivity_ConnectivityChanged;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            Connectivity.ConnectivityChanged -= Connectivity_ConnectivityChanged;
        }

        private void BtnComplaints_Clicked(object sender, EventArgs e)
        {
            // Replacing MainPage instead of pushing discards this page and leaves no back stack;
            // the Contact and About buttons do the same.
            Application.Current.MainPage = new Complaints();
        }

        private void BtnContact_Clicked(object sender, EventArgs e)
        {
            // The static value is set before contactus is constructed, so it is already in place
            // when that page's code runs.
            OpenedFrom.openedfrompage = "UserHome";
            Application.Current.MainPage = new contactus();
        }

        private void BtnAbout_Clicked(object sender, EventArgs e)
        {
            Application.Current.MainPage = new Aboutus();
        }

        private async void BtnExit_Clicked(object sender, EventArgs e)
        {
            var result = await DisplayAlert("SHARIK", "Do you want to quit SHARIK?", "YES", "NO");
            if (result)
            {
                Process.GetCurrentProcess().CloseMainWindow();
            }
        }

        private async void BtnSubscribe_Clicked(object sender, EventArgs e)
        {
            // Shown as a popup over this page, unlike the other buttons, so this page and its
            // state stay in place.
            await Navigation.PushPopupAsync(new Subscribe(), true);
        }

        private void Connectivity_ConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            //network access change then check network to upadte
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                // Each change into an internet state reruns the full load, so the video, the flags
                // and the version check are all fetched again, and the update prompt can appear
                // again.
                NetworkAvilable();
            }
            else
            {
                NetworkNotAvailable();
            }
        }

        /// <summary>
        /// LoadVideo and CheckVersion are started without awaiting, so they run alongside the flag
        /// fetch and can finish in any order; being async void, their errors are only handled
        /// inside them.
        /// </summary>
        protected async void NetworkAvilable()
        {
            LoadVideo();
            CheckVersion();

            //Check control values from vps and fill in list object
            settings = await Task.Run(() => CheckFlags()) ?? new List<SettingsFlags>();

            //get flage for IS_VAITING_FOR_APPROVAL
            //if user have subscribe before and wait for approve
            SettingsFlags rowWaitingApprove = settings.Find(p => p.flag == "IS_VAITING_FOR_APPROVAL");
            // Flag values are compared as exact uppercase text, so "true" or "True" counts as not
            // waiting.
            if (rowWaitingApprove != null && rowWaitingApprove.falgvalue == "TRUE")
            {
                //if subscr before and wait for approve hide subscribe button
                LblSubscribeText.IsVisible = false;
                StackSubscribe.IsVisible = false;
                ControlCodes.waitingForApproval = true;
            }
            else
            {
                //if not subscride before check
                //get flage for LOGIN_HEADER_TEXT
                SettingsFlags rowGetText = settings.Find(p => p.flag == "LOGIN_HEADER_TEXT");

                // "--" is treated as no header text, the same as a missing row.
                if (rowGetText != null && rowGetText.falgvalue != "--")
                {
                    LblSubscribeText.IsVisible = true;
                    LblSubscribeText.Text = rowGetText.falgvalue;
                    ControlCodes.loginHeaderText = rowGetText.falgvalue;
                }
                else
                {
                    LblSubscribeText.IsVisible = false;
                }

                //flage to show subscribe button control
                SettingsFlags rowSubscribeControl =
                    settings.Find(p => p.flag == "SUBSCRIPTION_BUTTON_AVAILABLE");
                if (rowSubscribeControl != null && rowSubscribeControl.falgvalue == "TRUE")
                {
                    StackSubscribe.IsVisible = true;
                    ControlCodes.IsSubscirbeAvail = true;
                }
                else
                {
                    StackSubscribe.IsVisible = false;
                    ControlCodes.IsSubscirbeAvail = false;
                }

                //flage for message shown after subscribe
                SettingsFlags rowSuccessMessage = settings.Find(p => p.flag == "SUBSCRIBED_SUCCESS_MESSAGE");
                try
                {
                    // A missing row leaves rowSuccessMessage null, so this line throws and the
                    // catch applies the same fixed Arabic message as the empty-string case.
                    if (rowSuccessMessage.falgvalue != "")
                    {
                        ControlCodes.SubscribeSuccessMesage = rowSuccessMessage.falgvalue;
                    }
                    else
                    {
                        ControlCodes.SubscribeSuccessMesage = "تم حفظ التفاصيل الخاصة بك بنجاح";
                    }
                }
                catch (Exception)
                {
                    ControlCodes.SubscribeSuccessMesage = "تم حفظ التفاصيل الخاصة بك بنجاح";
                }

                //flage for logo address
                SettingsFlags rowLogoUrl = settings.Find(p => p.flag == "LOGO_URL");
                try
                {
                    // Same pattern: a null row and an empty value both fall back to the fixed logo
                    // address.
                    if (rowLogoUrl.falgvalue != "")
                    {
                        ControlCodes.LogoUrl = rowLogoUrl.falgvalue;
                    }
                    else
                    {
                        ControlCodes.LogoUrl = "https://www.media.example/Assets2022/images/logo.png";
                    }
                }
                catch (Exception)
                {
                    ControlCodes.LogoUrl = "https://www.media.example/Assets2022/images/logo.png";
                }
            }
        }

        protected async void CheckVersion()
        {
            // Records this launch's version data before CurrentBuild is read below.
            VersionTracking.Track();
            try
            {
                // The build string must parse as a decimal: "12" gives 12, while text such as
                // "1.2.3" throws, and the empty catch silently skips the update check.
                decimal currentBuild = Convert.ToDecimal(VersionTracking.CurrentBuild);
                var doc = new XmlDocument();
                await Task.Run(() => doc.Load("http://api.example/json/androidlatestversion.xml"));

                List<AndroidVersion> versions = new List<AndroidVersion>();
                // "/ArrayOfT" matches only the root element, so the loop adds at most one entry,
                // taken from the root's first T child; an empty list makes versions[0] throw into
                // the catch.
                XmlNodeList nodes = doc.SelectNodes("/ArrayOfT");

                foreach (XmlNode node in nodes)
                {
                    AndroidVersion version = new AndroidVersion();
                    version.version = node.SelectSingleNode("T").InnerText;
                    versions.Add(version);
                }

                // Any difference triggers the prompt, whether the published build is higher or
                // lower: published 13 against installed 12 prompts, and so does 11 against 12.
                if (Convert.ToDecimal(versions[0].version.Trim()) != currentBuild)
                {
                    var result = await DisplayAlert("SOLMETOR SHARIK", "New Update available..", "UPDATE", "CANCEL");
                    if (result)
                    {
                        // Opens the app's store listing; CANCEL does nothing.
                        Device.OpenUri(new System.Uri("https://play.google.com/store/apps/details?id=com.example.belnetia"));
                    }

                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs synchronously; NetworkAvilable calls it through Task.Run. It returns null instead
        /// of throwing on any failure, including network errors, bad JSON or a missing key.
        /// </summary>
        protected List<SettingsFlags> CheckFlags()
        {
            try
            {
                List<SettingsFlags> flags = new List<SettingsFlags>();
                //webrequest from url
                var request = (HttpWebRequest)WebRequest.Create("http://api.example/api/GetControleValues/Post/");

                request.Method = "GET";
                request.Accept = "application/json; charset=utf-8";
                request.Headers.Add("key", "YOUR_API_KEY");
                string content;
                // Disposing the response and the reader closes the connection before the content
                // is parsed.
                using (var response = request.GetResponse())
                using (var stream = new StreamReader(response.GetResponseStream()))
                {
                    //do stream
                    content = stream.ReadToEnd();
                }

                // stream to object
                var jsonObject = JsonConvert.DeserializeObject<dynamic>(content);

                //for each row in json add to list
                foreach (var jsonRow in jsonObject)
                {
                    // Each JSON element must have Id, Flag and FlagValue; the dynamic values
                    // convert to the field types on assignment. A conversion failure sends the
                    // whole call to the catch, which drops the rows already read.
                    SettingsFlags row = new SettingsFlags();
                    row.id = jsonRow["Id"];
                    row.flag = jsonRow["Flag"];
                    row.falgvalue = jsonRow["FlagValue"];

                    flags.Add(row);
                }

                return flags;
            }
            catch (Exception)
            {
                return null;
            }
        }

        protected void NetworkNotAvailable()
        {

        }

        protected async void LoadVideo()
        {
            //read xml file for update video channell
            try
            {
                var doc = new XmlDocument();
                // The load runs on a worker thread, and the await then returns to the calling
                // context before WvVIdeo.Source is set.
                await Task.Run(() => doc.Load("http://feeds.example/xmlfiles/qtvlive.xml"));

                List<SolmetorStreamingLive> channels = new List<SolmetorStreamingLive>();
                XmlNodeList nodes = doc.SelectNodes("/ArrayOfT");

                foreach (XmlNode node in nodes)
                {
                    SolmetorStreamingLive channel = new SolmetorStreamingLive();
                    channel.url = node.SelectSingleNode("T").InnerText;
                    channels.Add(channel);
                }
                // Uses only the first entry, and the "/ArrayOfT" selection yields at most one. An
                // empty list throws into the catch, which leaves the current video source
                // unchanged.
                WvVIdeo.Source = channels[0].url;
            }
            catch (Exception)
            {
            }
        }
    }
}
