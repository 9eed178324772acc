// Stand-in for the phone's features that the app calls from Xamarin.Essentials: the served package
// throws NotImplementedInReferenceAssemblyException for these anywhere but on a phone.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
    }

    public static class Connectivity
    {
        static NetworkAccess networkAccess = NetworkAccess.Internet;

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        // The phone stand-in switches the network off and on through the setter.
        public static NetworkAccess NetworkAccess
        {
            get => networkAccess;
            set
            {
                networkAccess = value;
                ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs());
            }
        }
    }

    public class EmailMessage
    {
        public string Subject { get; set; }
        public string Body { get; set; }
        public List<string> To { get; set; }
    }

    public static class Email
    {
        // False on a phone with no mail app, where composing throws.
        public static bool HasComposer = true;

        // The phone's mail composer: prints the message it would open.
        public static Task ComposeAsync(EmailMessage message)
        {
            if (!HasComposer)
                throw new NotSupportedException("No mail app");
            Console.WriteLine("Mail composer: To: " + string.Join(", ", message.To));
            Console.WriteLine("Subject: " + message.Subject);
            Console.WriteLine("Body: " + message.Body);
            return Task.CompletedTask;
        }
    }

    public static class VersionTracking
    {
        public static void Track()
        {
        }

        // The build part of the running program's version.
        public static string CurrentBuild => Assembly.GetEntryAssembly()?.GetName().Version.Build.ToString();
    }
}
