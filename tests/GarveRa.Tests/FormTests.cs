/*
 * UI tests that build real windows, read MainForm's private controls by reflection, press buttons
 * with PerformClick and pump messages until asynchronous work shows a result. They cover
 * validation and cancelling from the main window, the theme toggle, the About dialog layout and
 * the shared icon.
 */
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace GarveRa.Tests;

public class FormTests
{
    /// <summary>
    /// Looks fields up by name, so renaming a field in MainForm breaks these tests; a missing field
    /// throws at the null-forgiving dereference.
    /// </summary>
    private static T Field<T>(object form, string name) =>
        (T)form.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(form);

    /// <summary>
    /// Single throws unless exactly one button carries the text, so button captions must stay
    /// unique.
    /// </summary>
    private static Button ButtonOf(Form form, string text) => form.Controls.OfType<Button>().Single(b => b.Text == text);

    // Runs the window's message loop until the result line is written.
    private static string WaitForResult(Label result)
    {
        // Polls every 5 ms for up to 30 s; DoEvents runs the awaited continuations posted to the
        // Windows Forms context, and an empty string comes back on timeout.
        for (var end = DateTime.Now.AddSeconds(30); result.Text == "" && DateTime.Now < end; Thread.Sleep(5))
            Application.DoEvents();
        return result.Text;
    }

    [Fact]
    public void MainWindow_ValidatesTheChosenDriveAndShowsCancelled()
    {
        // With this context installed, the await in OnValidate resumes on this thread through the
        // message loop that WaitForResult pumps.
        SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
        var usb = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
        using var main = new MainForm();
        main.Show();
        var drives = Field<ComboBox>(main, "_driveBox");
        var result = Field<Label>(main, "_resultLbl");
        var log = Field<TextBox>(main, "_log");
        // The drop-down starts with one entry per ready drive.
        Assert.Equal(DriveInfo.GetDrives().Count(d => d.IsReady), drives.Items.Count);

        ButtonOf(main, "Validate").PerformClick();
        Assert.Equal("Choose a drive first.", result.Text);

        // A temporary folder stands in for the drive, with a reported size of 0.1 GB.
        drives.Items.Add(new DriveInfo2 { Device = usb, SizeGb = 0.1, Label = "test" });
        drives.SelectedIndex = drives.Items.Count - 1;
        ButtonOf(main, "Validate").PerformClick();
        // The expected text is formatted with the current culture, just as the form formats it.
        Assert.StartsWith($"Real {0.1:F2} GB of {0.1:F2} GB  |  Bad blocks: 0", WaitForResult(result));
        Assert.Contains("[TEST] Test file removed.", log.Text);

        // The validation can run to its end inside the click, so Cancel is pressed once writing starts.
        log.TextChanged += (_, _) => { if (log.Text.Contains("[WRITE]")) ButtonOf(main, "Cancel").PerformClick(); };
        // The expected outcome is "Cancelled" and, on the next assertion, no leftover file in the
        // folder.
        ButtonOf(main, "Validate").PerformClick();
        Assert.Equal("Cancelled", WaitForResult(result));
        Assert.Empty(Directory.GetFiles(usb));
        Directory.Delete(usb);
    }

    [Fact]
    public void ThemeButton_RecoloursOpenWindowsAndDropsClosedOnes()
    {
        using var main = new MainForm();
        var open = new AboutForm();
        var closed = new AboutForm();
        main.Show();
        open.Show();
        // The disposed window is still in ThemeManager's list until Toggle removes it, so its
        // colour must not change.
        closed.Dispose();
        Color before = open.BackColor, closedBefore = closed.BackColor;

        ButtonOf(main, "Dark / Light").PerformClick();

        Assert.NotEqual(before, open.BackColor);
        Assert.Equal(ThemeManager.BG, open.BackColor);
        Assert.Equal(ThemeManager.BG, main.BackColor);
        Assert.Equal(closedBefore, closed.BackColor);
        // Closing a window shown without a dialog disposes it, so the second toggle drops it and
        // recolours only the main window.
        open.Close();
        ButtonOf(main, "Dark / Light").PerformClick();
        // Two toggles return the palette to where it started.
        Assert.Equal(before, main.BackColor);
    }

    [Fact]
    public void About_ShowsWholeCloseButtonAndAmpersands_AndCloses()
    {
        var about = new AboutForm();
        about.Show();
        var close = ButtonOf(about, "Close");

        // The Close button must lie fully inside the client area, not clipped by the border.
        Assert.True(about.ClientRectangle.Contains(close.Bounds));
        // Labels containing '&' need UseMnemonic off, or the ampersand is drawn as an underline on
        // the next character.
        Assert.All(about.Controls.OfType<Label>().Where(l => l.Text.Contains('&')), l => Assert.False(l.UseMnemonic));
        close.PerformClick();
        Assert.True(about.IsDisposed);
    }

    [Fact]
    public void Icon_IsLoadedFromTheFilesBesideTheProgram()
    {
        using var form = new Form();
        IconHelper.Apply(form);

        // Same asserts the form received the very instance Get returns, not a copy.
        Assert.Same(IconHelper.Get(), form.Icon);
        Assert.Equal(new Size(54, 54), IconHelper.GetBitmap(54)!.Size);
    }
}
