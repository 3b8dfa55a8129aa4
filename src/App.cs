using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Runtime.Engine;

namespace Runtime.App;

/// <summary>
/// The whole app lives in one running instance. First launch creates the
/// listener and owns the UI; every later open hands its files over to the
/// existing window and exits.
/// </summary>
public partial class App
{
    private static Mutex? _single;
    private static CancellationTokenSource? _listener;

    /// <summary>
    /// One listener per login session.
    /// </summary>
    private static string PipeName =>
        "AudioTotalRuntime.Open." + Process.GetCurrentProcess().SessionId;

    /// <summary>
    /// Words starting with "-" are switches, not files. Only paths that exist right now are kept,
    /// and they are made absolute because the receiving instance may have another working
    /// directory.
    /// </summary>
    protected override void OnStartup(StartupEventArgs e)
    {
        var paths = e.Args.Where(a => !a.StartsWith("-", StringComparison.Ordinal))
                          .Where(a => File.Exists(a) || Directory.Exists(a))
                          .Select(Path.GetFullPath).ToList();

        // One window, one set of tracks. First launch keeps the Mutex for its
        // life and owns the UI; every later launch hands its files to the
        // running instance and exits — so ten clicks on ten tracks land in one
        // window.
        _single = new Mutex(true, "Local\\AudioTotalRuntime.SingleInstance", out bool first);
        // A later launch whose handover fails falls through and opens its own window. It still
        // skips the sweep, because first is false.
        if (!first && Handover(paths))
        {
            Shutdown();
            return;
        }

        base.OnStartup(e);

        // A single uncaught UI exception kills the whole program with nothing
        // said. Log it — that log is the first thing to read when "it quit on
        // its own" is the complaint.
        DispatcherUnhandledException += (_, ex) =>
        {
            LogCrash(ex.Exception);
        };
        AppDomain.CurrentDomain.UnhandledException += (_, ex) =>
            LogCrash(ex.ExceptionObject as Exception);

        if (first)
        {
            // Only the first instance sweeps what earlier instances left behind.
            TempRegistry.SweepStale();
        }

        var window = new MainWindow();
        MainWindow = window;
        window.Show();

        // Listening starts only after the window is shown, so paths from a later launch always
        // have a window to land in.
        Listen(window);

        if (paths.Count > 0) window.Start(paths);
    }

    /// <summary>
    /// Passes this launch's files to the running instance. Returns false when
    /// no instance answers within four seconds, so this launch runs on its own.
    /// The running instance is first allowed to bring its window forward.
    /// </summary>
    private static bool Handover(System.Collections.Generic.IReadOnlyList<string> paths)
    {
        try
        {
            Native.LetAnyoneTakeForeground();
            using var client = new NamedPipeClientStream(".", PipeName,
                PipeDirection.Out, PipeOptions.CurrentUserOnly);
            // Throws if no server answers within 4000 ms; the catch turns that into false.
            client.Connect(4000);
            using var writer = new StreamWriter(client);
            // One path per line. An empty list still connects, and the receiver then opens
            // nothing.
            foreach (string path in paths) writer.WriteLine(path);
            writer.Flush();
            return true;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Receives later launches. Runs on the dispatcher via Invoke so the scan
    /// starts from the UI thread, exactly as a command line launch does. A
    /// later launch connects, writes its paths line by line and closes.
    /// </summary>
    private static void Listen(MainWindow window)
    {
        _listener = new CancellationTokenSource();
        var ct = _listener.Token;
        int logged = 0;
        _ = Task.Run(async () =>
        {
            while (!ct.IsCancellationRequested)
            {
                try
                {
                    // Only one server instance exists at a time. Each loop pass disposes its
                    // server and creates a fresh one for the next launch.
                    using var server = new NamedPipeServerStream(PipeName,
                        PipeDirection.In, 1, PipeTransmissionMode.Byte,
                        PipeOptions.CurrentUserOnly | PipeOptions.Asynchronous);
                    await server.WaitForConnectionAsync(ct);
                    using var reader = new StreamReader(server);
                    // The message ends when the client closes its end, so no length prefix is
                    // needed.
                    string text = await reader.ReadToEndAsync(ct);
                    // Trimming '\r' makes CRLF and LF endings read the same. Paths are checked
                    // again because they may be gone by the time they arrive.
                    var sent = text.Split('\n')
                        .Select(l => l.Trim('\r', ' '))
                        .Where(l => l.Length > 0 && (File.Exists(l) || Directory.Exists(l)))
                        .Select(Path.GetFullPath).ToList();
                    // Invoke blocks this loop until the window has taken the paths, so handovers
                    // are handled one at a time, in order of arrival.
                    window.Dispatcher.Invoke(() => window.OpenFromSecondLaunch(sent));
                }
                catch (OperationCanceledException) { break; }
                catch (Exception ex)
                {
                    // Only the first three failures are logged, so a pipe error that keeps
                    // repeating cannot keep growing the crash log.
                    if (logged++ < 3) LogCrash(ex);
                    // A transient server error must not spin; back off and re-create.
                    try { await Task.Delay(1000, ct); } catch { break; }
                }
            }
        }, ct);
    }

    /// <summary>
    /// Receives null when the unhandled object is not an Exception; the entry is then written with
    /// an empty body.
    /// </summary>
    private static void LogCrash(Exception? ex)
    {
        // Best-effort.
        try
        {
            string dir = Path.Combine(Environment.GetFolderPath(
                Environment.SpecialFolder.ApplicationData), "Audio Total Runtime");
            Directory.CreateDirectory(dir);
            string log = Path.Combine(dir, "crash.log");
            string stamp = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            File.AppendAllText(log, $"{stamp} {UpdateChecker.CurrentVersion}\n{ex}\n\n");
        }
        catch { }
    }

    protected override void OnExit(ExitEventArgs e)
    {
        try { _listener?.Cancel(); } catch { }
        TempRegistry.ReleaseAll();
        // ReleaseMutex throws on a thread that does not own the mutex, as in a launch that was not
        // first. That exception is swallowed.
        try { _single?.ReleaseMutex(); } catch { }
        base.OnExit(e);
    }
}
