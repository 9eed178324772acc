// Stand-in for the phone and its Xamarin.Forms platform: it starts the app without a platform, shows
// the screen as text and takes taps, typing, the back button and the network state from standard input.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BELNETIA;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

public class Phone : IPlatformServices, ISystemResourcesProvider, IIsolatedStorageFile
{
    // The alert on screen, answered by the next line.
    public AlertArguments Alert;
    int alerts;
    Page shown;
    readonly MainThread main = new MainThread();

    public Phone()
    {
        SynchronizationContext.SetSynchronizationContext(main);
        Device.PlatformServices = this;
        Device.SetIdiom(TargetIdiom.Phone);
        DependencyService.RegisterSingleton<ISystemResourcesProvider>(this);
        MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, OnAlert);
        Application.Current?.MainPage.SendDisappearing(); // the app started before this one is gone
        NavigationExtension.PopupStack.Clear();
        new App();
        Settle();
    }

    public static void Main()
    {
        var phone = new Phone();
        Console.Write(phone.Screen());
        string line;
        while ((line = Console.ReadLine()) != null && phone.Run(line))
            Console.Write(phone.Screen());
    }

    static Page Top => NavigationExtension.PopupStack.Count > 0
        ? NavigationExtension.PopupStack[NavigationExtension.PopupStack.Count - 1]
        : Application.Current.MainPage;

    // Carries out one line of input; false when the app closes.
    public bool Run(string line)
    {
        var words = line.Trim().Split(new[] { ' ' }, 3);
        var page = Top;
        if (Alert != null)
        {
            var alert = Alert;
            Alert = null;
            alerts--;
            alert.SetResult(words[0] == "yes");
        }
        else if (words[0] == "tap")
            page.FindByName<IButtonController>(words[1])?.SendClicked();
        else if (words[0] == "type")
            page.FindByName<InputView>(words[1]).Text = words.Length > 2 ? words[2] : "";
        else if (words[0] == "back" && !page.SendBackButtonPressed())
        {
            if (page != Application.Current.MainPage)
                Application.Current.MainPage.Navigation.PopPopupAsync();
            else
                return false;
        }
        else if (words[0] == "offline")
            Connectivity.NetworkAccess = NetworkAccess.None;
        else if (words[0] == "online")
            Connectivity.NetworkAccess = NetworkAccess.Internet;
        Settle();
        return true;
    }

    // Runs what the app's awaits hand back to the main thread until all it started has ended or waits for an alert.
    void Settle()
    {
        for (Action next = null; ; next?.Invoke())
        {
            Enable();
            if (main.Queue.Count == 0 && main.Running == alerts)
                return;
            main.Queue.TryTake(out next, 100);
        }
    }

    // The page on screen is drawn by the platform, which lets it show its alerts, and tells it when it appears and goes.
    void Enable()
    {
        Top.IsPlatformEnabled = true;
        if (shown == Application.Current.MainPage)
            return;
        shown?.SendDisappearing();
        shown = Application.Current.MainPage;
        shown.SendAppearing();
    }

    void OnAlert(Page page, AlertArguments alert)
    {
        Alert = alert;
        alerts++;
    }

    // The phone's main thread: its queue and the count of the app's async handlers still running.
    class MainThread : SynchronizationContext
    {
        public readonly BlockingCollection<Action> Queue = new BlockingCollection<Action>();
        public int Running;

        public override void Post(SendOrPostCallback callback, object state) => Queue.Add(() => callback(state));
        public override void OperationStarted() => Interlocked.Increment(ref Running);
        public override void OperationCompleted() => Interlocked.Decrement(ref Running);
    }

    public string Screen()
    {
        var text = new StringBuilder(Top.GetType().Name + "\n");
        Show(Top, text);
        if (Alert != null)
            text.AppendLine($"Alert {Alert.Title}: {Alert.Message} [yes: {Alert.Accept ?? Alert.Cancel}] [no: {Alert.Cancel}]");
        return text.ToString();
    }

    static void Show(Element element, StringBuilder text)
    {
        foreach (var child in ((IElementController)element).LogicalChildren)
        {
            if (child is VisualElement visual && !visual.IsVisible)
                continue;
            if (child.StyleId != null)
                text.AppendLine(child.StyleId + ": " + Value(child));
            else if (child is Label label)
                text.AppendLine(label.Text);
            Show(child, text);
        }
    }

    static string Value(Element element)
    {
        switch (element)
        {
            case Label label: return label.Text;
            case Button button: return button.Text;
            case InputView input: return input.Text;
            case WebView web: return (web.Source as UrlWebViewSource)?.Url;
            case Image image: return Source(image.Source);
            case ImageButton button: return Source(button.Source);
        }
        return "";
    }

    static string Source(ImageSource source) => source is UriImageSource uri ? uri.Uri.ToString() : (source as FileImageSource)?.File;

    public void OpenUriAction(Uri uri) => Console.WriteLine("Opens " + uri);

    public IResourceDictionary GetSystemResources() => new ResourceDictionary();

    public bool IsInvokeRequired => false;
    /// <summary>
    /// Runs the action at once on the calling thread, whereas a real platform queues it on the UI
    /// thread.
    /// </summary>
    public void BeginInvokeOnMainThread(Action action) => action();
    public Ticker CreateTicker() => null;
    public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
    /// <summary>
    /// This and GetMD5Hash return the input unchanged, whereas the platforms return a hash of it.
    /// </summary>
    public string GetHash(string input) => input;
    public string GetMD5Hash(string input) => input;
    /// <summary>
    /// Gives 14 for every named size and element type, whereas the platforms pick a size for each
    /// NamedSize.
    /// </summary>
    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => 14;
    public Color GetNamedColor(string name) => Color.Default;
    public OSAppTheme RequestedTheme => OSAppTheme.Unspecified;
    /// <summary>
    /// Returns null instead of a task, so nothing is downloaded.
    /// </summary>
    public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => null;
    public IIsolatedStorageFile GetUserStoreForApplication() => this;
    public Task CreateDirectoryAsync(string path) => Task.CompletedTask;
    public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(true);
    /// <summary>
    /// Reports every file as missing.
    /// </summary>
    public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(false);
    public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(DateTimeOffset.MinValue);
    public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => null;
    public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => null;
    /// <summary>
    /// Ignores the callback, so Device.StartTimer callbacks never run here, unlike on a phone,
    /// where they repeat each interval until they return false.
    /// </summary>
    public void StartTimer(TimeSpan interval, Func<bool> callback) { }
    public string RuntimePlatform => Device.Android;
    public void QuitApplication() { }
    public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest();
}
