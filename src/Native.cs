using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Runtime.App;

/// <summary>
/// The few Win32 calls WPF has no wrapper for. Each is cosmetic or a courtesy, so each swallows
/// its failure: an old Windows without the call must still run the program.
/// </summary>
internal static class Native
{
    const int AsfwAny = -1;
    /// <summary>DWMWA_USE_IMMERSIVE_DARK_MODE, honoured from Windows 10 20H1 on.</summary>
    const int DwmUseImmersiveDarkMode = 20;

    [DllImport("user32.dll")]
    static extern bool AllowSetForegroundWindow(int processId);

    [DllImport("user32.dll")]
    static extern bool SetForegroundWindow(IntPtr hwnd);

    [DllImport("dwmapi.dll")]
    static extern int DwmSetWindowAttribute(IntPtr hwnd, int attribute, ref int value, int size);

    /// <summary>
    /// Lets the running instance bring its window forward when this launch hands over; Windows
    /// only lets the process that has the foreground give it away.
    /// </summary>
    public static void LetAnyoneTakeForeground()
    {
        try { AllowSetForegroundWindow(AsfwAny); } catch { }
    }

    /// <summary>A dark title bar to match the window; needs the handle, so call it from SourceInitialized.</summary>
    public static void UseDarkTitleBar(Window window)
    {
        try
        {
            int on = 1;
            DwmSetWindowAttribute(new WindowInteropHelper(window).Handle, DwmUseImmersiveDarkMode, ref on, sizeof(int));
        }
        catch { }
    }

    public static void BringToFront(Window window)
    {
        try { SetForegroundWindow(new WindowInteropHelper(window).Handle); } catch { }
    }
}
