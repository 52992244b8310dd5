/*
 * Builds a fixed-size window whose controls are placed by hand, fills a drop-down with the ready
 * drives, and on Validate hands the chosen drive and mode to UsbValidator.ValidateAsync. Callbacks
 * passed to that call update the progress bar, log box and speed label, and the final result line
 * is written once the call returns. The constructor registers the window with ThemeManager, so
 * later theme toggles re-colour it. The Cancel button and OnValidate share _cts.
 */
using System.Drawing;
using System.Windows.Forms;

namespace GarveRa;

/// <summary>
/// Main window: picks a drive and a test mode and runs the USB validator; it also switches the
/// theme and opens the About dialog.
/// </summary>
public class MainForm : Form, IThemeable
{
    /// <summary>
    /// W is the client width; widths and right-aligned x positions derive from it, e.g. Refresh at
    /// W - 114 = 506 plus its width of 100 leaves a 14 px margin, matching the left margin.
    /// </summary>
    private const int W = 620;

    /// <summary>
    /// These fields are set in BuildUI, which the constructor runs before ApplyTheme and LoadDrives
    /// touch them.
    /// </summary>
    private ComboBox _driveBox = null!, _modeBox = null!;
    private Button[] _buttons = null!;
    private ProgressBar _progress = null!;
    private Label _speedLbl = null!, _resultLbl = null!;
    private TextBox _log = null!;
    /// <summary>
    /// Null until the first validation, so Cancel pressed before any run does nothing; each run
    /// replaces it, and Cancel reaches only the latest run.
    /// </summary>
    private CancellationTokenSource? _cts;

    public MainForm()
    {
        BuildUI();
        ThemeManager.Register(this);
        // ApplyTheme takes its colours from ThemeManager's properties, which already follow
        // IsDark.
        ApplyTheme(ThemeManager.IsDark);
        LoadDrives();
    }

    private void BuildUI()
    {
        // SuspendLayout and ResumeLayout batch layout while the controls are created and added.
        SuspendLayout();

        IconHelper.Apply(this);
        Text = "JC Tech BC — USB Bootable Creator";
        ClientSize = new Size(W, 440);
        Font = new Font("Segoe UI", 9f);
        FormBorderStyle = FormBorderStyle.FixedSingle;
        MaximizeBox = false;
        StartPosition = FormStartPosition.CenterScreen;

        // The box spans x 14 to 506, which is where the Refresh button begins.
        _driveBox = new ComboBox { Location = new Point(14, 14), Size = new Size(W - 128, 24), DropDownStyle = ComboBoxStyle.DropDownList };
        _modeBox  = new ComboBox { Location = new Point(14, 50), Size = new Size(150, 24), DropDownStyle = ComboBoxStyle.DropDownList };
        // The items are TestMode values, and index 0 is selected, so OnValidate's cast of
        // SelectedItem back to TestMode finds a value.
        _modeBox.Items.AddRange([TestMode.Quick, TestMode.Full, TestMode.SpeedOnly]);
        _modeBox.SelectedIndex = 0;

        // Each button is (text, x, y, click); all are 100 by 28 and share the flat theme colours.
        _buttons =
        [
            MakeButton("Refresh",      W - 114, 12, LoadDrives),
            MakeButton("Validate",     174,     48, OnValidate),
            MakeButton("Cancel",       284,     48, () => _cts?.Cancel()),
            MakeButton("Dark / Light", W - 224, 48, ThemeManager.Toggle),
            MakeButton("About",        W - 114, 48, () => { using var about = new AboutForm(); about.ShowDialog(this); }),
        ];

        // Default range is 0 to 100, and the progress callback assigns Value directly, so reported
        // percentages must stay in that range.
        _progress  = new ProgressBar { Location = new Point(14, 88), Size = new Size(W - 28, 20) };
        _speedLbl  = new Label { Location = new Point(14, 114), Size = new Size(W - 28, 18), BackColor = Color.Transparent };
        _resultLbl = new Label { Location = new Point(14, 134), Size = new Size(W - 28, 18), BackColor = Color.Transparent, Font = new Font("Segoe UI", 9f, FontStyle.Bold) };
        _log = new TextBox
        {
            Location = new Point(14, 158),
            Size = new Size(W - 28, 268),
            Multiline = true,
            ReadOnly = true,
            ScrollBars = ScrollBars.Vertical,
            BorderStyle = BorderStyle.None,
            Font = new Font("Consolas", 8.5f),
        };

        // The spread inserts the five buttons in place, between the mode box and the progress bar.
        Controls.AddRange([_driveBox, _modeBox, .. _buttons, _progress, _speedLbl, _resultLbl, _log]);
        ResumeLayout();
    }

    private static Button MakeButton(string text, int x, int y, Action click)
    {
        var btn = new Button { Text = text, Location = new Point(x, y), Size = new Size(100, 28), FlatStyle = FlatStyle.Flat, Cursor = Cursors.Hand };
        btn.Click += (_, __) => click();
        return btn;
    }

    /// <summary>Lists every ready drive; no physical disk number is assigned, so DiskNum stays -1.</summary>
    private void LoadDrives()
    {
        _driveBox.Items.Clear();
        // Only ready drives are read, because TotalSize and VolumeLabel throw for drives that are
        // not ready.
        foreach (var d in DriveInfo.GetDrives().Where(d => d.IsReady))
        {
            // Example: a drive of 34,359,738,368 bytes gives 32.0 here.
            double gb = d.TotalSize / (1024.0 * 1024 * 1024);
            _driveBox.Items.Add(new DriveInfo2
            {
                Device = d.RootDirectory.FullName,
                Letter = d.Name.TrimEnd('\\'),
                VolumeName = d.VolumeLabel,
                SizeGb = gb,
                Label = $"{d.Name}  {d.VolumeLabel}  ({gb:F1} GB)",
            });
        }
        // The combo box shows each item's Label property rather than its ToString.
        _driveBox.DisplayMember = nameof(DriveInfo2.Label);
    }

    /// <summary>
    /// Async void because the handler is invoked as an Action from the button's click.
    /// </summary>
    private async void OnValidate()
    {
        // Also covers the case where nothing is selected and SelectedItem is null.
        if (_driveBox.SelectedItem is not DriveInfo2 drive)
        {
            _resultLbl.Text = "Choose a drive first.";
            return;
        }
        _cts = new CancellationTokenSource();
        _resultLbl.Text = "";
        _log.Clear();
        // The validator awaits on this thread's context, so its callbacks already run on the UI
        // thread.
        var r = await UsbValidator.ValidateAsync(drive, (TestMode)_modeBox.SelectedItem,
            pct => _progress.Value = pct,
            line => _log.AppendText(line + Environment.NewLine),
            speed => _speedLbl.Text = speed,
            _cts.Token);
        // The validator can return normally after a cancel, so the token decides.
        _resultLbl.Text = _cts.IsCancellationRequested
            ? "Cancelled"
            : $"Real {r.RealGb:F2} GB of {r.ReportedGb:F2} GB  |  Bad blocks: {r.BadSectors}  |  Write {r.WriteMbps:F1} MB/s  |  Read {r.ReadMbps:F1} MB/s";
    }

    public void ApplyTheme(bool isDark)
    {
        BackColor = ThemeManager.BG;
        ForeColor = ThemeManager.TEXT;
        foreach (var btn in _buttons)
        {
            btn.BackColor = ThemeManager.BG2;
            btn.ForeColor = ThemeManager.TEXT;
            btn.FlatAppearance.BorderColor = ThemeManager.BG3;
        }
        // Chained assignment gives all three controls the same secondary background.
        _driveBox.BackColor = _modeBox.BackColor = _log.BackColor = ThemeManager.BG2;
        _driveBox.ForeColor = _modeBox.ForeColor = _log.ForeColor = _speedLbl.ForeColor = ThemeManager.MUTED;
        _resultLbl.ForeColor = ThemeManager.GREEN;
        // Passing true repaints child controls as well as the form.
        Invalidate(true);
    }
}
