// Stand-in, not the real servers: a loopback HTTP listener in place of the licence API and the
// update manifest host, so LicenceManager and UpdateChecker can run and be tested here.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace Stubs;

/// <summary>
/// Answers every licence call under <c>v1/licenses/</c> with a refusal, whatever the key: a
/// stand-in for a licence server never grants one. A GET serves the named file from a folder,
/// as the manifest host would.
/// </summary>
public static class StandIn
{
    const string Refusal =
        "{\"activated\":false,\"valid\":false,\"deactivated\":false,\"error\":\"license_key not found.\"}";

    /// <summary>Listens on <paramref name="prefix"/> (a loopback URL ending in '/') until the listener is stopped.</summary>
    public static HttpListener Start(string prefix, string folder)
    {
        var listener = new HttpListener();
        listener.Prefixes.Add(prefix);
        listener.Start();
        string root = new Uri(prefix).AbsolutePath;
        _ = Task.Run(() => Serve(listener, root, folder));
        return listener;
    }

    static async Task Serve(HttpListener listener, string root, string folder)
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await listener.GetContextAsync(); }
            catch (Exception) { return; }
            try { Answer(context, root, folder); }
            catch (Exception) { context.Response.Abort(); }
        }
    }

    static void Answer(HttpListenerContext context, string root, string folder)
    {
        string path = context.Request.Url!.AbsolutePath;
        string relative = path.StartsWith(root, StringComparison.Ordinal) ? path[root.Length..] : path.TrimStart('/');
        using var response = context.Response;
        if (context.Request.HttpMethod == "POST" && relative.StartsWith("v1/licenses/", StringComparison.Ordinal))
        {
            // The real API answers a refusal with 404 and the reason in the body.
            Send(response, 404, Encoding.UTF8.GetBytes(Refusal));
            return;
        }
        // Only a plain file name is looked up, so a request can't reach outside the folder.
        string file = Path.Combine(folder, Path.GetFileName(relative));
        if (context.Request.HttpMethod == "GET" && relative.Length > 0 && File.Exists(file))
            Send(response, 200, File.ReadAllBytes(file));
        else
            Send(response, 404, Array.Empty<byte>());
    }

    static void Send(HttpListenerResponse response, int status, byte[] body)
    {
        response.StatusCode = status;
        response.ContentType = "application/json";
        response.ContentLength64 = body.Length;
        response.OutputStream.Write(body);
    }
}
