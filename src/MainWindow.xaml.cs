/*
 * Drives a drop-first scanning card. Paths arrive by drag and drop, by the folder or file pickers,
 * or from a second launch, and they all go through Start, which checks the licence gate before
 * handing them to ScanModel. Every PropertyChanged from the model or the licence manager calls
 * Refresh, which recomputes all panels, pills, buttons and status text from the current state
 * rather than patching them. Three local flags sit on top of that state: _showLicence swaps the
 * phase panels for the licence panel, _targeted highlights a file drag, and _flash briefly
 * relabels a copy button. A scan reaching Done records a trial run.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using Microsoft.Win32;
using Runtime.App.Controls;
using Runtime.Engine;

namespace Runtime.App;

/// <summary>
/// The Audio Total Runtime window — a drop-first card that grows into the runtime
/// and a file inventory as a scan progresses.
/// </summary>
public partial class MainWindow : Window
{
    private readonly ScanModel _model;
    private readonly LicenceManager _licence;
    private readonly StateStore _store = new StateStore();

    /// <summary>
    /// True while a file drag hovers over the window; SetTargeted compares against it so repeated
    /// drag events don't restart the icon animation.
    /// </summary>
    private bool _targeted;
    /// <summary>
    /// When true, the licence panel replaces every phase panel and Intensity is pinned to 0.36,
    /// whatever the scan phase.
    /// </summary>
    private bool _showLicence;
    /// <summary>
    /// Tag of the copy button currently showing COPIED ("total" or "list"), or null when neither
    /// is.
    /// </summary>
    private string? _flash;
    private DispatcherTimer? _flashTimer;
    /// <summary>
    /// Replaced on each CloseLicenceSoon call after the previous timer is stopped, so only the
    /// latest one closes the panel.
    /// </summary>
    private DispatcherTimer? _closeLicenceTimer;

    public MainWindow()
    {
        InitializeComponent();
        _model = new ScanModel(Dispatcher);
        _licence = new LicenceManager(_store);

        _model.PropertyChanged += (_, e) =>
        {
            // The handler fires for every model property, so the name check keeps other updates
            // from counting as runs; only a Phase change landing on Done records one.
            if (e.PropertyName == nameof(ScanModel.Phase) && _model.Phase == Phase.Done)
                _licence.RecordRun();
            Refresh();
        };
        _licence.PropertyChanged += (_, e) =>
        {
            // Only a change of IsLicensed to true while the licence panel is open schedules the
            // delayed close, so activating from the panel dismisses it.
            if (e.PropertyName == nameof(LicenceManager.IsLicensed)
                && _licence.IsLicensed && _showLicence)
                CloseLicenceSoon();
            Refresh();
        };

        // SourceInitialized is the first point at which the window has a native handle for the
        // title-bar call.
        SourceInitialized += (_, _) => Native.UseDarkTitleBar(this);
        Loaded += OnLoaded;
        Closing += (_, _) => _model.Reset();
        // The progress fill is sized from the track's width, so a resize has to recompute it.
        SizeChanged += (_, _) => UpdateProgressBar();

        // Both calls need _model and _licence, which is why they come last.
        SetupLogos();
        Refresh();
    }

    // ── Startup chores ────────────────────────────────────────────────────────

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        try
        {
            // Both awaits share one try, so if revalidation throws, the update check is skipped as
            // well, and nothing is shown.
            await _licence.RevalidateIfDueAsync();
            var outcome = await UpdateChecker.CheckQuietlyAsync(_store);
            if (outcome is not null) ShowUpdate(outcome);
        }
        catch { /* never report the network */ }
    }

    /// <summary>The logo: the white mark filled with the neon gradient and haloed by indigo.</summary>
    private void SetupLogos()
    {
        try
        {
            var source = new BitmapImage(new Uri("pack://application:,,,/Assets/st-logo-white.png"));
            // Math.Max guards against a zero-height image; for a 300×100 image aspect is 3, giving
            // the 54-high header logo a width of 162.
            double aspect = (double)source.PixelWidth / Math.Max(1, source.PixelHeight);

            foreach (var (rectangle, height) in new[] { (HeaderLogo, 54d), (LicenceLogo, 92d) })
            {
                rectangle.Height = height;
                rectangle.Width = height * aspect;
                rectangle.Fill = Neon.Gradient();
                // The image works only as a mask, so the gradient shows only where the mark is
                // opaque.
                rectangle.OpacityMask = new ImageBrush(source) { Stretch = Stretch.Uniform };
                rectangle.Effect = new DropShadowEffect
                {
                    ShadowDepth = 0, Color = Neon.Indigo, Opacity = 0.35, BlurRadius = height * 0.36,
                };
            }
        }
        catch { }
    }

    /// <summary>How bright the spectrum stack reads; the scanning phase is the focus.</summary>
    private double Intensity
    {
        get
        {
            // The licence panel overrides every phase, so the visuals stay dim behind it.
            if (_showLicence) return 0.36;
            return _model.Phase switch
            {
                Phase.Idle => 0.44,
                Phase.Scanning => 1.0,
                Phase.Done => 0.74,
                Phase.Empty => 0.30,
                _ => 0.44,
            };
        }
    }

    // ── Rendering ─────────────────────────────────────────────────────────────

    private void Refresh()
    {
        // The two wave layers and the spectrum always share one intensity.
        WaveWide.Intensity = WaveSharp.Intensity = Spectrum.Intensity = Intensity;

        // The chosen folder rides the top bar.
        bool hasSource = !string.IsNullOrEmpty(_model.Source) && _model.Phase != Phase.Idle;
        SourceLabel.Text = _model.Source;
        SourceLabel.Visibility = hasSource ? Visibility.Visible : Visibility.Collapsed;

        // Priority is licensed, then trial runs remaining, then exhausted; with 3 runs left the
        // pill reads "TRIAL · 3 LEFT", and at 0 it reads "TRIAL OVER".
        LicencePill.Text = _licence.IsLicensed ? "LICENSED" :
            _licence.TrialRunsLeft > 0 ? $"TRIAL · {_licence.TrialRunsLeft} LEFT" : "TRIAL OVER";
        LicencePill.Tint = _licence.IsLicensed ? Neon.Violet
            : _licence.TrialRunsLeft > 0 ? Neon.Indigo : Neon.Alert;

        // The default arm covers Empty and any other phase, showing it as EMPTY in the alert tint.
        StatusPill.Text = _model.Phase switch
        {
            Phase.Idle => "STANDBY",
            Phase.Scanning => "SCANNING",
            Phase.Done => "READY",
            _ => "EMPTY",
        };
        StatusPill.Tint = _model.Phase switch
        {
            Phase.Idle => Neon.InkDim,
            Phase.Scanning => Neon.Indigo,
            Phase.Done => Neon.Violet,
            _ => Neon.Alert,
        };

        // Each of these conditions requires the licence panel to be closed, so at most one phase
        // panel is visible, and none while the licence panel shows.
        IdlePanel.Visibility = !_showLicence && _model.Phase == Phase.Idle ? Visibility.Visible : Visibility.Collapsed;
        ScanningPanel.Visibility = !_showLicence && _model.Phase == Phase.Scanning ? Visibility.Visible : Visibility.Collapsed;
        ResultPanel.Visibility = !_showLicence && _model.Phase == Phase.Done ? Visibility.Visible : Visibility.Collapsed;
        EmptyPanel.Visibility = !_showLicence && _model.Phase == Phase.Empty ? Visibility.Visible : Visibility.Collapsed;
        LicencePanel.Visibility = _showLicence ? Visibility.Visible : Visibility.Collapsed;

        ScanStatus.Text = _model.Status;
        // Before any files are found, a dotted placeholder replaces a meaningless "0 / 0".
        ScanCount.Text = _model.Found > 0 ? $"{_model.Processed} / {_model.Found}" : "· · ·";
        ScanSource.Text = _model.Source;
        UpdateProgressBar();

        ResultTime.Text = Format.Hms(_model.Seconds);
        ResultLong.Text = Format.LongForm(_model.Seconds);
        // One file reads "1 FILE"; any other count, including 0, takes the plural "FILES".
        ResultFiles.Text = $"{_model.FileCount} FILE{(_model.FileCount == 1 ? "" : "S")} · {Format.PrettyBytes(_model.Bytes).ToUpperInvariant()}";
        ResultUnreadable.Text = $"{_model.Unreadable} file{(_model.Unreadable == 1 ? "" : "s")} could not be read";
        ResultUnreadable.Visibility = _model.Unreadable > 0 ? Visibility.Visible : Visibility.Collapsed;
        EmptySource.Text = _model.Source;

        RefreshLicencePanel();

        bool done = _model.Phase == Phase.Done;
        CopyRuntimeButton.Visibility = done ? Visibility.Visible : Visibility.Collapsed;
        CopyListButton.Visibility = done ? Visibility.Visible : Visibility.Collapsed;
        ZipButton.Visibility = done ? Visibility.Visible : Visibility.Collapsed;
        // Disabled during a zip so a second archive can't be started over the first.
        ZipButton.IsEnabled = !_model.Zipping;
        ResetButton.Visibility = _model.Phase == Phase.Idle ? Visibility.Collapsed : Visibility.Visible;
        CopyRuntimeButton.Text = _flash == "total" ? "COPIED" : "COPY RUNTIME";
        CopyListButton.Text = _flash == "list" ? "COPIED" : "COPY FILE LIST";

        switch (_model.ZipKind)
        {
            case ZipKind.Working:
                ZipStatus.Text = $"ZIPPING {_model.ZipDone}/{_model.ZipTotal}";
                ZipStatus.Foreground = Neon.Solid(Neon.Indigo);
                ZipStatus.Cursor = Cursors.Arrow;
                ZipStatus.Visibility = Visibility.Visible;
                break;
            case ZipKind.Done:
                // Only the Done state gets the hand cursor, matching ZipStatus_Click, which acts
                // only when ZipKind is Done.
                ZipStatus.Text = "ZIP SAVED · " + System.IO.Path.GetFileName(_model.ZipPath) + " ↗";
                ZipStatus.Foreground = Neon.Solid(Neon.Violet);
                ZipStatus.Cursor = Cursors.Hand;
                ZipStatus.Visibility = Visibility.Visible;
                break;
            case ZipKind.Failed:
                ZipStatus.Text = "ZIP FAILED · " + _model.ZipError;
                ZipStatus.Foreground = Neon.Solid(Neon.Alert);
                ZipStatus.Cursor = Cursors.Arrow;
                ZipStatus.Visibility = Visibility.Visible;
                break;
            default:
                ZipStatus.Visibility = Visibility.Collapsed;
                break;
        }
    }

    private void RefreshLicencePanel()
    {
        var m = _licence;
        // Licensed wins; otherwise whether a trial run remains picks between the two trial titles.
        LicenceTitle.Text = m.IsLicensed ? "LICENSED" : m.CanRun ? "FREE TRIAL" : "TRIAL FINISHED";

        LicensedBlock.Visibility = m.IsLicensed ? Visibility.Visible : Visibility.Collapsed;
        // Exactly one of the licensed and trial blocks is visible.
        TrialBlock.Visibility = m.IsLicensed ? Visibility.Collapsed : Visibility.Visible;

        LicenceCustomer.Text = m.Customer;
        LicenceCustomer.Visibility = string.IsNullOrEmpty(m.Customer) ? Visibility.Collapsed : Visibility.Visible;
        LicenceMasked.Text = m.MaskedKey;
        // Both licence buttons show progress text and are disabled while an activation or
        // deactivation is in flight.
        DeactivateButton.Text = m.Activating ? "WORKING…" : "DEACTIVATE THIS PC";
        DeactivateButton.IsEnabled = !m.Activating;

        TrialLine.Text = m.CanRun
            ? $"{m.TrialRunsLeft} of {LicenceManager.TrialRunLimit} free measurements left"
            : $"Your {LicenceManager.TrialRunLimit} free measurements are used up.";
        TrialLine.Foreground = Neon.Solid(m.CanRun ? Neon.InkDim : Neon.Alert);
        ActivateButton.Text = m.Activating ? "ACTIVATING…" : "ACTIVATE";
        ActivateButton.IsEnabled = !m.Activating;
        // Hidden once the trial is used up, mirroring the guard in CloseLicencePanel that keeps
        // the panel open.
        TrialCloseButton.Visibility = m.CanRun ? Visibility.Visible : Visibility.Collapsed;

        LicenceMessage.Text = m.Message;
        LicenceMessage.Foreground = Neon.Solid(m.MessageIsError ? Neon.Alert : Neon.Violet);
        LicenceMessage.Visibility = string.IsNullOrEmpty(m.Message) ? Visibility.Collapsed : Visibility.Visible;
    }

    private void UpdateProgressBar()
    {
        // ActualWidth is 0 before the first layout pass, so the declared Width stands in until
        // then.
        double trackWidth = ProgressTrack.ActualWidth > 0 ? ProgressTrack.ActualWidth : ProgressTrack.Width;
        // A 6-pixel floor keeps a sliver visible at zero progress; a 400-wide track at 0.25
        // progress gives 100, and at 0 progress gives 6.
        ProgressFill.Width = Math.Max(6, trackWidth * _model.Progress);
    }

    private void SetTargeted(bool on)
    {
        if (_targeted == on) return;
        _targeted = on;
        PanelBack.BorderThickness = new Thickness(on ? 2 : 1);
        PanelBorderStop1.Color = Neon.WithAlpha(Neon.Violet, on ? 0.95 : 0.35);
        PanelBorderStop2.Color = Neon.WithAlpha(Neon.Indigo, on ? 0.95 : 0.35);
        PanelShadow.Opacity = on ? 0.35 : 0.12;
        PanelShadow.BlurRadius = on ? 52 : 28;
        // Eases to 108% with a BackEase overshoot when targeted and back to 100% when not; one
        // animation drives both axes so the scale stays uniform.
        var grow = new DoubleAnimation(on ? 1.08 : 1, TimeSpan.FromMilliseconds(180))
        {
            EasingFunction = new BackEase { Amplitude = on ? 0.6 : 0.2, EasingMode = EasingMode.EaseOut },
        };
        DropIconScale.BeginAnimation(ScaleTransform.ScaleXProperty, grow);
        DropIconScale.BeginAnimation(ScaleTransform.ScaleYProperty, grow);
    }

    // ── Actions ───────────────────────────────────────────────────────────────

    public void Start(IReadOnlyList<string> paths)
    {
        // An empty selection or drop does nothing at all.
        if (paths.Count == 0) return;
        // With no runs left, nothing is scanned: an error message is set and the licence panel is
        // forced open instead.
        if (!_licence.CanRun)
        {
            _licence.Fail("Enter a licence key, or buy one, to keep measuring.");
            _showLicence = true;
            Refresh();
            return;
        }
        // Starting a scan closes the licence panel so the scanning panel can show.
        _showLicence = false;
        _model.Ingest(paths);
        Refresh();
    }

    private void Copy(string text, string tag)
    {
        // If the clipboard call throws, the method returns before any COPIED flash appears.
        try { Clipboard.SetText(text); } catch { return; }
        _flash = tag;
        Refresh();
        // Stops the pending timer so an older tick cannot clear a newer flash early.
        _flashTimer?.Stop();
        _flashTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(1400) };
        _flashTimer.Tick += (_, _) =>
        {
            _flashTimer.Stop();
            // The tag check leaves a newer flash alone if the label has changed since this timer
            // started.
            if (_flash == tag) { _flash = null; Refresh(); }
        };
        _flashTimer.Start();
    }

    private void ZipIt()
    {
        var dialog = new SaveFileDialog
        {
            Title = $"Save a zip of the {_model.FileCount} audio files",
            Filter = "Zip archive (*.zip)|*.zip",
            DefaultExt = ".zip",
            AddExtension = true,
            OverwritePrompt = true,
            FileName = _model.SuggestedZipName,
        };
        var dir = _model.SuggestedZipDirectory;
        // A suggested folder that no longer exists is ignored, and the dialog opens at its default
        // location.
        if (!string.IsNullOrEmpty(dir) && Directory.Exists(dir)) dialog.InitialDirectory = dir;

        // ShowDialog returns a nullable bool, and only an explicit true (Save) starts the zip.
        if (dialog.ShowDialog(this) == true) _model.MakeZip(dialog.FileName);
    }

    private void PickFolders()
    {
        var dialog = new OpenFolderDialog
        {
            Title = "Choose a folder to measure",
            Multiselect = true,
        };
        if (dialog.ShowDialog(this) == true) Start(dialog.FolderNames);
    }

    private void PickFiles()
    {
        var dialog = new OpenFileDialog
        {
            Title = "Choose audio files or archives to measure",
            Multiselect = true,
            CheckFileExists = true,
            Filter = FileFilter,
        };
        if (dialog.ShowDialog(this) == true) Start(dialog.FileNames);
    }

    private static string FileFilter
    {
        get
        {
            // Extensions are sorted ordinally and turned into patterns, so a set holding "wav" and
            // "aiff" becomes "*.aiff;*.wav".
            string audio = string.Join(";", Collector.AudioExts.OrderBy(e => e, StringComparer.Ordinal).Select(e => "*." + e));
            string archives = string.Join(";", Collector.ArchiveExts.OrderBy(e => e, StringComparer.Ordinal).Select(e => "*." + e));
            // Filter entries alternate label and pattern, giving four choices, the first combining
            // audio files and archives.
            return $"Audio files and archives|{audio};{archives}|Audio files|{audio}|Archives|{archives}|All files|*.*";
        }
    }

    /// <summary>A second launch funnels here: focus the card, take the paths.</summary>
    public void OpenFromSecondLaunch(IReadOnlyList<string> paths)
    {
        // A minimized window is restored first, since Show and Activate alone leave it minimized.
        if (WindowState == WindowState.Minimized) WindowState = WindowState.Normal;
        Show();
        Activate();
        Native.BringToFront(this);
        // A launch with no paths only brings the window forward.
        if (paths.Count > 0) Start(paths);
    }

    // ── Event handlers ────────────────────────────────────────────────────────

    private void ToggleLicence()
    {
        // Both popups close so neither floats over the licence panel.
        ChooseMenu.IsOpen = false;
        HelpMenu.IsOpen = false;
        _showLicence = !_showLicence;
        Refresh();
        // The key box gets focus only when opening the panel while unlicensed, since that is the
        // only state where the key box is needed.
        if (_showLicence && !_licence.IsLicensed) KeyBox.Focus();
    }

    private void ShowLicence()
    {
        if (!_showLicence) ToggleLicence();
    }

    private void CloseLicencePanel()
    {
        // Called from both the close button and Escape, so neither can dismiss the panel once the
        // trial is spent.
        if (!_licence.CanRun) return;   // the licence is the only way forward once trialled
        _showLicence = false;
        Refresh();
    }

    /// <summary>After activation, let the success line land before closing the panel.</summary>
    private void CloseLicenceSoon()
    {
        _closeLicenceTimer?.Stop();
        // The 1.3-second delay leaves the activation message on screen before the panel closes.
        _closeLicenceTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(1300) };
        _closeLicenceTimer.Tick += (_, _) =>
        {
            _closeLicenceTimer.Stop();
            _showLicence = false;
            Refresh();
        };
        _closeLicenceTimer.Start();
    }

    private async void CheckForUpdates()
    {
        try { ShowUpdate(await UpdateChecker.CheckInteractivelyAsync()); }
        catch { /* never report the network */ }
    }

    private void ShowUpdate(UpdateChecker.UpdateOutcome? outcome)
    {
        if (outcome is null) return;
        // With a download link, the dialog offers DOWNLOAD and LATER; without one, it has a single
        // OK button, with null as the second label.
        bool download = outcome.Download is not null;
        bool take = NeonDialog.Show(this, outcome.Title, outcome.Body,
            download ? "DOWNLOAD" : "OK", download ? "LATER" : null);
        // The property pattern both checks for null and binds the link, and the browser opens only
        // when the user accepts.
        if (take && outcome.Download is { } url) OpenUrl(url);
    }

    private static void OpenUrl(Uri url)
    {
        // UseShellExecute must be true for a URL to open in the default handler, because .NET Core
        // process starts default it to false.
        try { Process.Start(new ProcessStartInfo(url.ToString()) { UseShellExecute = true }); }
        catch { /* no browser to open */ }
    }

    // ── Drag and drop ─────────────────────────────────────────────────────────

    private void Window_DragEnter(object sender, DragEventArgs e)
    {
        bool fileDrop = e.Data.GetDataPresent(DataFormats.FileDrop);
        // Only file drops are accepted; anything else shows the no-drop cursor and does not
        // highlight the card.
        e.Effects = fileDrop ? DragDropEffects.Copy : DragDropEffects.None;
        e.Handled = true;
        SetTargeted(fileDrop);
    }

    private void Window_DragLeave(object sender, DragEventArgs e) => SetTargeted(false);

    private void Window_Drop(object sender, DragEventArgs e)
    {
        SetTargeted(false);
        // Paths are made absolute before scanning; a drop with no file list is ignored.
        if (e.Data.GetData(DataFormats.FileDrop) is string[] paths && paths.Length > 0)
            Start(paths.Select(System.IO.Path.GetFullPath).ToList());
        e.Handled = true;
    }

    private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        // The mask test means Ctrl with other modifiers held, such as Ctrl+Shift+L, also triggers
        // the shortcuts.
        bool ctrl = (Keyboard.Modifiers & ModifierKeys.Control) != 0;
        if (ctrl && e.Key == Key.L) { ShowLicence(); e.Handled = true; return; }
        if (ctrl && e.Key == Key.U) { CheckForUpdates(); e.Handled = true; return; }
        // Escape is handled only while the licence panel is open; otherwise it passes through.
        if (e.Key == Key.Escape && _showLicence) { CloseLicencePanel(); e.Handled = true; }
    }

    private void LicencePill_Click(object sender, RoutedEventArgs e) => ToggleLicence();

    private void HelpPill_Click(object sender, RoutedEventArgs e) => HelpMenu.IsOpen = !HelpMenu.IsOpen;

    private void MenuLicence_Click(object sender, RoutedEventArgs e) { HelpMenu.IsOpen = false; ShowLicence(); }

    private void MenuUpdates_Click(object sender, RoutedEventArgs e) { HelpMenu.IsOpen = false; CheckForUpdates(); }

    private void Choose_Click(object sender, RoutedEventArgs e) => ChooseMenu.IsOpen = !ChooseMenu.IsOpen;

    private void ChooseFolder_Click(object sender, RoutedEventArgs e) { ChooseMenu.IsOpen = false; PickFolders(); }

    private void ChooseFiles_Click(object sender, RoutedEventArgs e) { ChooseMenu.IsOpen = false; PickFiles(); }

    private void CopyRuntime_Click(object sender, RoutedEventArgs e) => Copy(_model.TotalText(), "total");

    private void CopyList_Click(object sender, RoutedEventArgs e) => Copy(_model.FileListText(), "list");

    private void Zip_Click(object sender, RoutedEventArgs e) => ZipIt();

    /// <summary>
    /// The explicit Refresh redraws the card straight after the reset.
    /// </summary>
    private void Reset_Click(object sender, RoutedEventArgs e) { _model.Reset(); Refresh(); }

    private void ZipStatus_Click(object sender, MouseButtonEventArgs e)
    {
        // A zip that was moved or deleted since saving is silently ignored.
        if (_model.ZipKind != ZipKind.Done || !File.Exists(_model.ZipPath)) return;
        // The path is quoted so that spaces survive in Explorer's /select argument, which opens
        // the folder with the zip selected.
        try { Process.Start(new ProcessStartInfo("explorer.exe", $"/select,\"{_model.ZipPath}\"") { UseShellExecute = true }); }
        catch { /* no shell */ }
    }

    private async void Activate_Click(object sender, RoutedEventArgs e)
    {
        // Exceptions are swallowed; the outcome reaches the user through the licence manager's
        // Message and IsLicensed, which trigger Refresh.
        try { await _licence.ActivateAsync(KeyBox.Text); }
        catch { }
    }

    private async void Deactivate_Click(object sender, RoutedEventArgs e)
    {
        try { await _licence.DeactivateAsync(); }
        catch { }
    }

    private void Buy_Click(object sender, RoutedEventArgs e) => OpenUrl(LicenceManager.BuyUrl);

    private void CloseLicence_Click(object sender, RoutedEventArgs e) => CloseLicencePanel();

    /// <summary>
    /// The placeholder shows only while the key box is empty.
    /// </summary>
    private void KeyBox_TextChanged(object sender, TextChangedEventArgs e)
        => KeyPlaceholder.Visibility = string.IsNullOrEmpty(KeyBox.Text) ? Visibility.Visible : Visibility.Collapsed;

    private async void KeyBox_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Enter) return;
        // Enter is marked handled so it goes no further, then starts the same activation as the
        // button.
        e.Handled = true;
        try { await _licence.ActivateAsync(KeyBox.Text); }
        catch { }
    }
}
