/*
 * Runs the app end to end. Each test writes video, build and flag files into its own temp folder
 * and starts the Server on a free local port, which it sets as the default web proxy. It then
 * builds a Phone, which starts App and settles its start-up work. The tests drive the phone with
 * the same text commands the phone program reads and check its text screen, alerts, the
 * ControlCodes statics and console output such as printed mails. The app, popup stack, proxy and
 * console are all process-wide statics, so the assembly turns off test parallelism and Dispose
 * resets what a test changed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using BELNETIA;
using BELNETIA.Model;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts the server stand-in on data of its own and the app on the phone stand-in.
public class JobTests : IDisposable
{
    /// <summary>
    /// Each flag is written as NAME=VALUE and split on '=' by Flags; none of these values contains
    /// another '='.
    /// </summary>
    const string Open = "IS_VAITING_FOR_APPROVAL=FALSE", Header = "LOGIN_HEADER_TEXT=Join us",
        Button = "SUBSCRIPTION_BUTTON_AVAILABLE=TRUE", Message = "SUBSCRIBED_SUCCESS_MESSAGE=Saved",
        Logo = "LOGO_URL=http://feeds.example/logo.png";
    /// <summary>
    /// A fresh random folder for each test-class instance; Dispose deletes it with everything in
    /// it.
    /// </summary>
    readonly string data = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
    readonly StringWriter output = new StringWriter();
    Server server;
    Phone phone;
    int port;

    Phone StartOnBuild(string build, params string[] flags)
    {
        // Clears any context an earlier Phone set on this thread, so this setup runs without one
        // until the new Phone installs its own.
        SynchronizationContext.SetSynchronizationContext(null);
        // Binding to port 0 lets the system pick a free port; the probe is then released so the
        // Server can listen on that port.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", port);
        Video("1");
        // Start writes the running program's own build here; AnotherBuildOffersTheUpdate writes
        // 9999 and expects the update alert.
        File.WriteAllText(Path.Combine(data, "androidlatestversion.xml"), $"<ArrayOfT><T>{build}</T></ArrayOfT>");
        Flags(flags);
        server = new Server(port, data);
        // Redirected before the phone starts, so lines the app prints during start-up, such as an
        // opened link or a composed mail, land in output.
        Console.SetOut(output);
        // The Phone constructor builds App and settles, so start-up requests have finished when
        // this returns.
        return phone = new Phone();
    }

    Phone Start(params string[] flags) => StartOnBuild(VersionTracking.CurrentBuild, flags);

    void Video(string name) =>
        File.WriteAllText(Path.Combine(data, "qtvlive.xml"), $"<ArrayOfT><T>http://feeds.example/live/{name}.m3u8</T></ArrayOfT>");

    /// <summary>
    /// For example, "IS_VAITING_FOR_APPROVAL=FALSE" becomes
    /// {"Id":1,"Flag":"IS_VAITING_FOR_APPROVAL","FlagValue":"FALSE"}. Every entry gets Id 1,
    /// "NAME=" gives an empty value, and no flags give "[]".
    /// </summary>
    void Flags(params string[] flags) => File.WriteAllText(Path.Combine(data, "flags.json"),
        "[" + string.Join(",", flags.Select(f => f.Split('=')).Select(f => $"{{\"Id\":1,\"Flag\":\"{f[0]}\",\"FlagValue\":\"{f[1]}\"}}")) + "]");

    public void Dispose()
    {
        // The server is null when a test has already stopped it. HasComposer is static, so it is
        // reset here for the next test.
        server?.Stop();
        Email.HasComposer = true;
        // A new auto-flushing writer on standard output replaces the capture, so later writes
        // reach the console again.
        Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
        Directory.Delete(data, true);
    }

    [Fact]
    public void StartShowsGreetingVideoAndFlags()
    {
        // All five flags are present here, so the screen shows the header and button and
        // ControlCodes takes every served value.
        var screen = Start(Open, Header, Button, Message, Logo).Screen();
        Assert.StartsWith("MainPage\nLblUserDetail: مرحبا بكم\n", screen);
        Assert.Contains("WvVIdeo: http://feeds.example/live/1.m3u8\n", screen);
        Assert.Contains("LblSubscribeText: Join us\nBtnSubscribe: شارك\n", screen);
        Assert.Null(phone.Alert);
        Assert.Equal("Join us", ControlCodes.loginHeaderText);
        Assert.True(ControlCodes.IsSubscirbeAvail);
        Assert.Equal("Saved", ControlCodes.SubscribeSuccessMesage);
        Assert.Equal("http://feeds.example/logo.png", ControlCodes.LogoUrl);
    }

    [Fact]
    public void HeaderDashesAndButtonOffHideThem()
    {
        // A header of "--" and a button flag of FALSE are expected to remove both from the screen.
        var screen = Start(Open, "LOGIN_HEADER_TEXT=--", "SUBSCRIPTION_BUTTON_AVAILABLE=FALSE").Screen();
        Assert.DoesNotContain("LblSubscribeText", screen);
        Assert.DoesNotContain("BtnSubscribe", screen);
        Assert.False(ControlCodes.IsSubscirbeAvail);
    }

    [Fact]
    public void WaitingForApprovalHidesHeaderAndButton()
    {
        var screen = Start("IS_VAITING_FOR_APPROVAL=TRUE", Header, Button).Screen();
        Assert.DoesNotContain("StackSubscribe", screen);
        Assert.True(ControlCodes.waitingForApproval);
    }

    [Fact]
    public void EmptyMessageAndMissingLogoTakeDefaults()
    {
        // An empty message and no LOGO_URL flag are expected to leave the app's built-in message
        // and logo in ControlCodes.
        Start(Open, Header, Button, "SUBSCRIBED_SUCCESS_MESSAGE=");
        Assert.Equal("تم حفظ التفاصيل الخاصة بك بنجاح", ControlCodes.SubscribeSuccessMesage);
        Assert.Equal("https://www.media.example/Assets2022/images/logo.png", ControlCodes.LogoUrl);
    }

    [Fact]
    public void ServerOutOfReachStillOpensMainPage()
    {
        Start(Open, Header, Button);
        // With the server stopped, the proxy still points at the closed port, so every start-up
        // request fails. The new Phone must still reach MainPage, with an empty video address and
        // no subscribe stack.
        server.Stop();
        server = null;
        var screen = new Phone().Screen();
        Assert.StartsWith("MainPage\nLblUserDetail: مرحبا بكم\n", screen);
        Assert.Contains("WvVIdeo: \n", screen);
        Assert.DoesNotContain("StackSubscribe", screen);
    }

    [Fact]
    public void SlowNetworkDoesNotHoldUpTheMainPage()
    {
        Start(Open);
        // This listener accepts connections but never answers them, so requests through it hang
        // until the listener stops after 3 seconds. MainPage must be built within 2 seconds
        // anyway.
        var slow = new TcpListener(IPAddress.Loopback, 0);
        slow.Start();
        WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", ((IPEndPoint)slow.LocalEndpoint).Port);
        System.Threading.Tasks.Task.Delay(3000).ContinueWith(_ => slow.Stop());
        var watch = Stopwatch.StartNew();
        new MainPage();
        Assert.InRange(watch.ElapsedMilliseconds, 0, 2000);
    }

    [Fact]
    public void AnotherBuildOffersTheUpdate()
    {
        // The served build 9999 differs from the running one, so start-up shows the update alert;
        // "yes" accepts it, and the phone prints the store link it opens.
        StartOnBuild("9999", Open);
        Assert.Equal("New Update available..", phone.Alert.Message);
        phone.Run("yes");
        Assert.Contains("Opens https://play.google.com/store/apps/details?id=com.example.belnetia", output.ToString());
    }

    [Fact]
    public void NetworkBackOnlineLoadsVideoAndFlagsAgain()
    {
        Start(Open, Header, Button);
        // Keeps the first MainPage; after the trip to Aboutus and back, a different MainPage is on
        // screen.
        var left = Application.Current.MainPage;
        phone.Run("tap BtnAbout");
        phone.Run("tap BtnBack");
        Video("2");
        Flags("IS_VAITING_FOR_APPROVAL=TRUE");
        // Going offline and online fires ConnectivityChanged. The current page must reload video 2
        // and the waiting flag, while the page left earlier keeps video 1.
        phone.Run("offline");
        phone.Run("online");
        Assert.Contains("WvVIdeo: http://feeds.example/live/2.m3u8\n", phone.Screen());
        Assert.DoesNotContain("StackSubscribe", phone.Screen());
        Assert.Equal("http://feeds.example/live/1.m3u8", ((UrlWebViewSource)left.FindByName<WebView>("WvVIdeo").Source).Url);
    }

    [Fact]
    public void AboutShowsItsPageAndKeepsTheBackButton()
    {
        var main = Start(Open).Run("tap BtnAbout");
        Assert.Contains("Aboutus\nBtnBack: back\nWvAboutUs: http://aboutpage.example/info/aboutus.aspx\n", phone.Screen());
        // Run returns false only when an unhandled back comes from the root page. Because Aboutus
        // is the root here, true means the page handled back itself and stays on screen.
        Assert.True(phone.Run("back"));
        Assert.IsType<Aboutus>(Application.Current.MainPage);
        phone.Run("tap BtnBack");
        Assert.IsType<MainPage>(Application.Current.MainPage);
    }

    [Fact]
    public void ContactUsComposesToInfoAndClears()
    {
        Start(Open).Run("tap BtnContact");
        // Type sets the text of the named InputView; tapping BtnSend should then mail it and clear
        // the box.
        phone.Run("type MessageBox hello");
        phone.Run("tap BtnSend");
        Assert.Contains("To: info@contact.example\nSubject: Message From Sharik Mobile App\nBody: hello\n", output.ToString());
        Assert.Contains("MessageBox: \n", phone.Screen());
        Assert.True(phone.Run("back"));
        Assert.IsType<contactus>(Application.Current.MainPage);
        phone.Run("tap BtnBack");
        Assert.IsType<MainPage>(Application.Current.MainPage);
    }

    [Fact]
    public void ComplaintsComposeTheTextAndANewline()
    {
        Start(Open).Run("tap BtnComplaints");
        // An empty box still sends: the body is just a newline, printed as "Body: " plus "\n" plus
        // WriteLine's own "\n". Typing "idea" then gives "Body: idea\n\n".
        phone.Run("tap BtnSend");
        phone.Run("type MessageBox idea");
        phone.Run("tap BtnSend");
        Assert.Contains("To: ideas@contact.example\nSubject: Complaints and Suggestions From SHARIK App\nBody: \n\n", output.ToString());
        Assert.Contains("Body: idea\n\n", output.ToString());
        // Without a composer, ComposeAsync throws, and the app is expected to show an alert, which
        // "yes" dismisses.
        Email.HasComposer = false;
        phone.Run("tap BtnSend");
        Assert.Equal("No mail app is available to send the message.", phone.Alert.Message);
        phone.Run("yes");
        phone.Run("tap BtnBack");
        Assert.IsType<MainPage>(Application.Current.MainPage);
    }

    [Fact]
    public void SubscribeSavesAndHidesTheButton()
    {
        Start(Open, Header, Button, Message, Logo).Run("tap BtnSubscribe");
        // Opening and closing the popup with BtnBack must leave MainPage as it was.
        phone.Run("tap BtnBack");
        Assert.StartsWith("MainPage\n", phone.Screen());
        phone.Run("tap BtnSubscribe");
        Assert.Contains("Subscribe\nBtnBack: back\nImgLogo: http://feeds.example/logo.png\nLblHeader: Join us\n", phone.Screen());
        phone.Run("type TxtName Ali");
        phone.Run("type TxtMobile 0555");
        // The server prints the posted JSON and marks approval as pending. The success alert's
        // text comes from the SUBSCRIBED_SUCCESS_MESSAGE flag.
        phone.Run("tap BtnSend");
        Assert.Contains("Subscription saved: {\"Name\":\"Ali\",\"Mobile\":\"0555\"}", output.ToString());
        Assert.Equal("Saved", phone.Alert.Message);
        phone.Run("yes");
        // Once the alert is answered, the rebuilt MainPage no longer offers BtnSubscribe.
        Assert.StartsWith("MainPage\n", phone.Screen());
        Assert.DoesNotContain("BtnSubscribe", phone.Screen());
    }

    [Fact]
    public void SubscribeFailingGoesToContactUsForErrors()
    {
        Start(Open, Header, Button).Run("tap BtnSubscribe");
        // Stopping the server makes the subscription post fail, which sends the app to contactus
        // in error mode. The second BtnSend tap is contactus's send button, which mails the errors
        // address.
        server.Stop();
        server = null;
        phone.Run("tap BtnSend");
        Assert.Equal("Error", OpenedFrom.openedfrompage);
        phone.Run("tap BtnSend");
        Assert.Contains("To: errors@contact.example\n", output.ToString());
        Assert.IsType<contactus>(Application.Current.MainPage);
    }

    [Fact]
    public void ExitAsksAndNoStays()
    {
        Start(Open).Run("tap BtnExit");
        Assert.Equal("Do you want to quit SHARIK?", phone.Alert.Message);
        // "no" answers the alert with false; Run returns true, and the app stays on MainPage.
        Assert.True(phone.Run("no"));
        Assert.StartsWith("MainPage\n", phone.Screen());
    }

    [Fact]
    public void ExitYesEndsThePhoneProgram()
    {
        Start(Open);
        // Runs the phone program as a separate process under mono. Its requests go through the
        // test server by way of the http_proxy variable.
        var info = new ProcessStartInfo("mono", Path.Combine(AppContext.BaseDirectory, "Phone.exe"))
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false
        };
        info.EnvironmentVariables["http_proxy"] = "http://127.0.0.1:" + port;
        var program = Process.Start(info);
        // The program must end after "yes", so the following "tap BtnAbout" never shows Aboutus.
        // Closing standard input also ends the read loop if the app keeps running.
        program.StandardInput.Write("tap BtnExit\nyes\ntap BtnAbout\n");
        program.StandardInput.Close();
        var shown = program.StandardOutput.ReadToEnd();
        Assert.True(program.WaitForExit(30000));
        Assert.Contains("Do you want to quit SHARIK?", shown);
        Assert.DoesNotContain("Aboutus", shown);
    }
}
