/*
 * Shows a fixed-size information dialog with a header (icon, title, version), a developer card, a
 * feature list and a scrollable read-only credits box, closed by a single button. The constructor
 * builds every control before it registers the form with ThemeManager and applies the current
 * theme, because ApplyTheme reads the control fields. Each block below the header sits at a
 * running y offset, which then moves past the block's height plus a small gap. A theme change
 * recolours only the controls held in fields and anything drawn inside Paint handlers. Other
 * labels keep the colours they were given at build time.
 */
using System.Drawing;
using System.Windows.Forms;

namespace GarveRa;

public class AboutForm : Form, IThemeable
{
    /// <summary>
    /// Client width in pixels. The minimum and maximum sizes add 16 to it for the window frame, and
    /// inner blocks use W - 28, which leaves a 14 px margin on each side.
    /// </summary>
    private const int W = 480;

    /// <summary>
    /// These are kept as fields, marked null! until BuildUI assigns them, so that ApplyTheme can
    /// reach them and recolour them later.
    /// </summary>
    private Label _titleLbl = null!, _verLbl = null!;
    private Panel _header = null!;
    private RichTextBox _rtb = null!;
    private Button _closeBtn = null!;

    public AboutForm()
    {
        // BuildUI must run before ApplyTheme, or ApplyTheme would dereference unassigned control
        // fields.
        BuildUI();
        ThemeManager.Register(this);
        ApplyTheme(ThemeManager.IsDark);
    }

    private void BuildUI()
    {
        // User painting with optimized double buffering cuts flicker from the custom Paint
        // handlers attached below.
        SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint |
                 ControlStyles.OptimizedDoubleBuffer, true);
        DoubleBuffered = true;
        // Layout is suspended while controls are created and added, and is resumed once at the end
        // of BuildUI.
        SuspendLayout();

        IconHelper.Apply(this);
        Text = "About JC Tech BC";
        ClientSize = new Size(W, 500);
        // The minimum and maximum sizes are equal, which together with the fixed single border and
        // the disabled maximize box keeps the window at one size.
        MinimumSize = new Size(W + 16, 539);
        MaximumSize = new Size(W + 16, 539);
        BackColor = ThemeManager.BG;
        ForeColor = ThemeManager.TEXT;
        Font = new Font("Segoe UI", 9f);
        FormBorderStyle = FormBorderStyle.FixedSingle;
        MaximizeBox = false;
        StartPosition = FormStartPosition.CenterParent;

        // ── Header ────────────────────────────────────────────────────
        _header = new Panel { Location = new Point(0, 0), Size = new Size(W, 90), BackColor = ThemeManager.BG2 };

        var iconPanel = new Panel
        {
            Location = new Point(14, 18),
            Size = new Size(54, 54),
            BackColor = Color.Transparent,
        };
        // Each paint fetches a new 54 px bitmap, the same size as the panel, and disposes it
        // afterwards. High-quality scaling settings apply, and nothing is drawn when GetBitmap
        // returns null.
        iconPanel.Paint += (s, e) =>
        {
            e.Graphics.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.HighQuality;
            e.Graphics.PixelOffsetMode = System.Drawing.Drawing2D.PixelOffsetMode.HighQuality;
            e.Graphics.CompositingQuality = System.Drawing.Drawing2D.CompositingQuality.HighQuality;
            using var bmp = IconHelper.GetBitmap(54);
            if (bmp != null)
                e.Graphics.DrawImage(bmp, 0, 0, 54, 54);
        };

        _titleLbl = new Label
        {
            Text = "JC Tech BC",
            Location = new Point(76, 12),
            Size = new Size(380, 34),
            ForeColor = ThemeManager.GREEN,
            Font = new Font("Segoe UI", 18f, FontStyle.Bold),
            BackColor = Color.Transparent,
            AutoSize = false,
        };

        _verLbl = new Label
        {
            Text = "USB Bootable Creator  —  Version 1.0",
            Location = new Point(78, 50),
            Size = new Size(380, 18),
            ForeColor = ThemeManager.MUTED,
            Font = new Font("Segoe UI", 9f),
            BackColor = Color.Transparent,
            AutoSize = false,
        };

        _header.Controls.AddRange([iconPanel, _titleLbl, _verLbl]);
        Controls.Add(_header);

        // Running vertical position, starting 10 px below the 90 px header.
        int y = 100;

        var devCard = new Panel { Location = new Point(14, y), Size = new Size(W - 28, 54), BackColor = ThemeManager.BG2 };
        // Draws a one-pixel border. Width - 1 and Height - 1 keep the right and bottom edges
        // inside the panel. The colour is read at paint time, so the border follows theme changes.
        devCard.Paint += (_, e) => { using var pen = new Pen(ThemeManager.BG3); e.Graphics.DrawRectangle(pen, 0, 0, devCard.Width - 1, devCard.Height - 1); };
        var devCaptionLbl = new Label { Text = "Developed by", Location = new Point(12, 8), Size = new Size(120, 14), ForeColor = ThemeManager.MUTED, Font = new Font("Segoe UI", 8f), BackColor = Color.Transparent };
        var devNameLbl = new Label { Text = "Sam Rivera", Location = new Point(12, 24), Size = new Size(300, 20), ForeColor = ThemeManager.TEXT, Font = new Font("Segoe UI", 11f, FontStyle.Bold), BackColor = Color.Transparent };
        devCard.Controls.Add(devCaptionLbl);
        devCard.Controls.Add(devNameLbl);
        Controls.Add(devCard);
        // The 54 px card plus an 8 px gap.
        y += 62;

        // UseMnemonic is turned off so that the ampersand in the text is shown as written instead
        // of being taken as an access-key marker.
        var featLbl = new Label
        {
            Text = "✓  Create bootable USB: Windows, Linux, Clonezilla & more\r\n" +
                   "✓  Auto-detect ISO type with smart settings\r\n" +
                   "✓  GPT + UEFI  /  MBR + Legacy  /  MBR + CSM\r\n" +
                   "✓  Windows 11 Bypass (TPM / Secure Boot / RAM)\r\n" +
                   "✓  ISO Hash Checker (MD5, SHA-1, SHA-256)\r\n" +
                   "✓  USB Validator — detect fake drives & bad sectors\r\n" +
                   "✓  USB Health Report (S.M.A.R.T. data)\r\n" +
                   "✓  Dark / Light mode",
            Location = new Point(14, y),
            Size = new Size(W - 28, 130),
            ForeColor = ThemeManager.MUTED,
            Font = new Font("Segoe UI", 8.5f),
            BackColor = Color.Transparent,
            AutoSize = false,
            UseMnemonic = false,
        };
        Controls.Add(featLbl);
        // The 130 px feature list plus an 8 px gap.
        y += 138;

        var ackLbl = new Label
        {
            Text = "Third-party components & acknowledgements",
            Location = new Point(14, y),
            Size = new Size(W - 28, 16),
            ForeColor = ThemeManager.GREEN,
            Font = new Font("Segoe UI", 8.5f, FontStyle.Bold),
            BackColor = Color.Transparent,
            UseMnemonic = false,
        };
        Controls.Add(ackLbl);
        // The 16 px heading plus a 6 px gap.
        y += 22;

        _rtb = new RichTextBox
        {
            Location = new Point(14, y),
            Size = new Size(W - 28, 132),
            BackColor = ThemeManager.BG2,
            ForeColor = ThemeManager.MUTED,
            Font = new Font("Segoe UI", 8f),
            ReadOnly = true,
            BorderStyle = BorderStyle.None,
            ScrollBars = RichTextBoxScrollBars.Vertical,
        };

        // The credits text is set once. A theme change later recolours the box but never rebuilds
        // its text.
        _rtb.Text = BuildCredits();

        Controls.Add(_rtb);
        // After the 132 px credits box y advances by 138, so the Close button lands at y = 100 +
        // 62 + 138 + 22 + 138 = 460 and ends at 490, inside the 500 px client area.
        y += 138;

        // At x = 380 and 86 px wide, the button's right edge lands at 466, which leaves the same
        // 14 px margin from the 480 px client edge as on the left.
        _closeBtn = new Button
        {
            Text = "Close",
            Location = new Point(380, y),
            Size = new Size(86, 30),
            BackColor = ThemeManager.BG2,
            ForeColor = ThemeManager.TEXT,
            FlatStyle = FlatStyle.Flat,
            Font = new Font("Segoe UI", 9f),
            Cursor = Cursors.Hand
        };
        _closeBtn.FlatAppearance.BorderColor = ThemeManager.BG3;
        // The button only closes the form and sets no DialogResult.
        _closeBtn.Click += (_, __) => Close();
        Controls.Add(_closeBtn);

        ResumeLayout();
    }

    /// <summary>
    /// Plain CRLF-separated text with a blank line after each entry except the last, shown as-is in
    /// the read-only box.
    /// </summary>
    private static string BuildCredits() =>
        "GRUB 2 bootloader — GNU GRUB by the Free Software Foundation\r\n" +
        "https://www.gnu.org/software/grub  •  GPL v3\r\n\r\n" +
        "Syslinux bootloader — Syslinux by H. Peter Anvin et al.\r\n" +
        "https://syslinux.org  •  GPL v2\r\n\r\n" +
        "WMI drive enumeration — System.Management (.NET)\r\n" +
        "Microsoft Corporation  •  MIT License\r\n\r\n" +
        "MD5, SHA-1, SHA-256 hash functions\r\n" +
        "System.Security.Cryptography (.NET)  •  MIT License\r\n\r\n" +
        "ISO 9660 filesystem parsing\r\n" +
        "Implemented from ECMA-119 standard  •  Public Domain\r\n\r\n" +
        "S.M.A.R.T. data via WMI Win32_DiskDrive\r\n" +
        "Windows Management Instrumentation  •  Public Domain\r\n\r\n" +
        "GRUB4DOS — by chenall, based on GRUB Legacy\r\n" +
        "https://github.com/chenall/grub4dos  •  GPL v2\r\n\r\n" +
        "FreeDOS — FreeDOS Project\r\n" +
        "https://www.freedos.org  •  GPL v2\r\n\r\n" +
        "UI Framework — Windows Forms (.NET 10)\r\n" +
        "Microsoft Corporation  •  MIT License";

    /// <summary>
    /// The isDark argument is not read here. Every colour comes from ThemeManager's current
    /// properties.
    /// </summary>
    public void ApplyTheme(bool isDark)
    {
        // When the call arrives on a thread other than the form's own, it is re-run synchronously
        // on the UI thread through Invoke, because WinForms controls may only be changed on the
        // thread that created them.
        if (InvokeRequired)
        {
            Invoke(() => ApplyTheme(isDark));
            return;
        }
        BackColor = ThemeManager.BG;
        _header.BackColor = ThemeManager.BG2;
        _titleLbl.ForeColor = ThemeManager.GREEN;
        _verLbl.ForeColor = ThemeManager.MUTED;
        _rtb.BackColor = ThemeManager.BG2;
        _rtb.ForeColor = ThemeManager.MUTED;
        _closeBtn.BackColor = ThemeManager.BG2;
        _closeBtn.ForeColor = ThemeManager.TEXT;
        _closeBtn.FlatAppearance.BorderColor = ThemeManager.BG3;
        // Invalidate(true) also repaints the child controls, so Paint handlers such as the card
        // border redraw using the new colours.
        Invalidate(true);
    }
}
