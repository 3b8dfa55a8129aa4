using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Runtime.App;
using Stubs;
using Xunit;

// The state file, the temp registry and the environment settings are shared by the whole
// process, so the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Runtime.Tests;

/// <summary>Where the tests keep the state file, and the loopback stand-in they talk to.</summary>
static class TestSetup
{
    public static readonly string ConfigHome = Path.Combine(Path.GetTempPath(), "runtime-tests-" + Guid.NewGuid().ToString("N"));
    public static string StateFile => Path.Combine(ConfigHome, "Audio Total Runtime", "state.json");

    /// <summary>
    /// Runs before StateStore is first touched, since it fixes its path once: the state file
    /// lands in a temporary folder, never in the user's.
    /// </summary>
    [ModuleInitializer]
    internal static void PointStateAtTemp()
    {
        Directory.CreateDirectory(Path.GetDirectoryName(StateFile)!);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", ConfigHome);
        // A failed clean-up at exit must not turn a green run into a crashed test host.
        AppDomain.CurrentDomain.ProcessExit += (_, _) =>
        {
            try { Directory.Delete(ConfigHome, recursive: true); } catch (IOException) { }
        };
    }

    static readonly Lazy<(string Prefix, string Folder)> server = new(() =>
    {
        string folder = Directory.CreateDirectory(Path.Combine(ConfigHome, "served")).FullName;
        string prefix = $"http://127.0.0.1:{FreePort()}/";
        StandIn.Start(prefix, folder);
        return (prefix, folder);
    });

    /// <summary>The stand-in's base URL, started on first use.</summary>
    public static string Prefix => server.Value.Prefix;

    /// <summary>The folder the stand-in serves GETs from.</summary>
    public static string Served => server.Value.Folder;

    /// <summary>A loopback port nothing listens on.</summary>
    public static int FreePort()
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        int port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        return port;
    }

    /// <summary>A store on an empty state file.</summary>
    public static StateStore FreshStore()
    {
        File.Delete(StateFile);
        return new StateStore();
    }
}
