// Stand-in for the app's web servers (feeds.example and api.example), reached as the app's http proxy:
// it serves the video address, the latest build and the flags from a data folder and takes subscriptions.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

public class Server
{
    readonly HttpListener listener = new HttpListener();
    readonly string data;
    bool waitingForApproval;

    public Server(int port, string data)
    {
        this.data = data;
        listener.Prefixes.Add($"http://+:{port}/");
        listener.Start();
        new Thread(Listen) { IsBackground = true }.Start();
    }

    // Server.exe PORT DATA-FOLDER
    public static void Main(string[] args)
    {
        new Server(int.Parse(args[0]), args[1]);
        Console.WriteLine($"Serving {args[1]} as http://127.0.0.1:{args[0]}");
        Thread.Sleep(Timeout.Infinite);
    }

    public void Stop() => listener.Close();

    void Listen()
    {
        try
        {
            while (true)
                Answer(listener.GetContext());
        }
        catch (Exception) when (!listener.IsListening)
        {
        }
    }

    void Answer(HttpListenerContext context)
    {
        var request = context.Request;
        var status = 200;
        string body = null;
        var keyed = request.Headers["key"] != null;
        switch (request.Url.Host + request.Url.AbsolutePath)
        {
            case "feeds.example/xmlfiles/qtvlive.xml":
                body = File.ReadAllText(Path.Combine(data, "qtvlive.xml"));
                break;
            case "api.example/json/androidlatestversion.xml":
                body = File.ReadAllText(Path.Combine(data, "androidlatestversion.xml"));
                break;
            case "api.example/api/GetControleValues/Post/" when keyed:
                var flags = JArray.Parse(File.ReadAllText(Path.Combine(data, "flags.json")));
                foreach (var flag in flags)
                    if (waitingForApproval && (string)flag["Flag"] == "IS_VAITING_FOR_APPROVAL")
                        flag["FlagValue"] = "TRUE";
                body = flags.ToString();
                break;
            case "api.example/api/Subscribe/Post/" when keyed:
                using (var reader = new StreamReader(request.InputStream))
                    Console.WriteLine("Subscription saved: " + reader.ReadToEnd());
                waitingForApproval = true;
                break;
            case "api.example/api/GetControleValues/Post/":
            case "api.example/api/Subscribe/Post/":
                status = 401;
                break;
            default:
                status = 404;
                break;
        }
        context.Response.StatusCode = status;
        if (body != null)
        {
            var bytes = Encoding.UTF8.GetBytes(body);
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        }
        context.Response.Close();
    }
}
