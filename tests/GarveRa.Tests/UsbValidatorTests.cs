/*
 * Runs UsbValidator.ValidateAsync against a fresh temporary folder posing as a 10.5 MB drive,
 * recording each progress value and log line it reports. The tests check the resulting figures,
 * the log, and that the test file is gone, for full, speed-only, missing-folder, unreadable-space
 * and cancelled runs, plus FormatSize's unit choice. Dispose deletes the folder recursively.
 */
using Xunit;

// The forms share one X display and the static theme, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GarveRa.Tests;

public class UsbValidatorTests : IDisposable
{
    /// <summary>
    /// Name of the test file the validator is expected to leave removed from the drive.
    /// </summary>
    private const string TestFile = "~garvera_test.tmp";
    /// <summary>
    /// xUnit creates a new instance per test, so each test gets its own random folder.
    /// </summary>
    private readonly string _usb = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;
    private readonly List<int> _progress = [];
    private readonly List<string> _log = [];

    public void Dispose() => Directory.Delete(_usb, true);

    // 10.5 MB: two whole 4 MB blocks and a short last one.
    private Task<ValidationResult> Validate(string device, TestMode mode) =>
        UsbValidator.ValidateAsync(new DriveInfo2 { Device = device, SizeGb = 10.5 / 1024 }, mode,
            _progress.Add, _log.Add, _ => { }, CancellationToken.None);

    [Fact]
    public async Task Full_VerifiesEveryBlockAndRemovesTheTestFile()
    {
        var r = await Validate(_usb, TestMode.Full);

        Assert.Equal(0, r.BadSectors);
        // With no bad blocks, real capacity equals the reported 10.5 / 1024 GB.
        Assert.Equal(10.5 / 1024, r.RealGb);
        // 10.5 × 1,048,576 = 11,010,048 bytes, the whole reported size.
        Assert.Equal((long)(10.5 * 1024 * 1024), r.TestedBytes);
        Assert.True(r.ReadMbps > 0);
        // Three blocks: two of 4 MB and a last one of 2.5 MB.
        Assert.Contains("[VERIFY] OK blocks: 3  |  Bad blocks: 0", _log);
        Assert.Equal(100, _progress.Last());
        Assert.False(File.Exists(Path.Combine(_usb, TestFile)));
    }

    [Fact]
    public async Task SpeedOnly_WritesWithoutReadingBack()
    {
        var r = await Validate(_usb, TestMode.SpeedOnly);

        Assert.Equal((long)(10.5 * 1024 * 1024), r.TestedBytes);
        Assert.True(r.WriteMbps > 0);
        // Read speed stays 0 because nothing is read back.
        Assert.Equal(0, r.ReadMbps);
        Assert.DoesNotContain(_log, l => l.StartsWith("[READ]"));
        Assert.False(File.Exists(Path.Combine(_usb, TestFile)));
    }

    [Fact]
    public async Task MissingDriveFolder_EndsInAnErrorLine()
    {
        await Validate(Path.Combine(_usb, "gone"), TestMode.Quick);

        Assert.StartsWith("[ERR] ", _log.Last());
    }

    // Free space can't be read for a relative folder name, so nothing is written or verified.
    [Theory]
    [InlineData(TestMode.Quick)]
    [InlineData(TestMode.SpeedOnly)]
    public async Task UnreadableFreeSpace_ReportsNoCapacity(TestMode mode)
    {
        // A bare folder name resolves against the current directory, where it is created for this
        // test.
        string relative = Path.GetFileName(_usb);
        Directory.CreateDirectory(relative);
        try { Assert.Equal(0, (await Validate(relative, mode)).RealGb); }
        finally { Directory.Delete(relative, true); }
    }

    // Cancelling between two writes, or at the start of the read-back, stops the loop without
    // an exception.
    [Theory]
    [InlineData(TestMode.SpeedOnly, 1)]
    [InlineData(TestMode.Full, 50)]
    public async Task CancelBetweenBlocks_EndsCancelledWithNoCapacity(TestMode mode, int cancelAtPercent)
    {
        using var cts = new CancellationTokenSource();

        // SpeedOnly cancels at the first report of 1% or more, Full at 50%, where the read-back
        // begins.
        var r = await UsbValidator.ValidateAsync(new DriveInfo2 { Device = _usb, SizeGb = 10.5 / 1024 }, mode,
            p => { if (p >= cancelAtPercent) cts.Cancel(); }, _log.Add, _ => { }, cts.Token);

        Assert.Equal(0, r.RealGb);
        Assert.Equal("[TEST] Cancelled.", _log.Last());
        Assert.Empty(Directory.GetFiles(_usb));
    }

    [Fact]
    public void FormatSize_PicksTheUnitByMagnitude()
    {
        Assert.Equal("512 B", FlashEngine.FormatSize(512));
        Assert.Equal($"{1.5:F2} KB", FlashEngine.FormatSize(1536));
        // 105,079,030 / 1,048,576 ≈ 100.2104, shown as 100.21 MB.
        Assert.Equal($"{100.21:F2} MB", FlashEngine.FormatSize(105_079_030));
        // 5% of 32 GiB is 1,717,986,918.4, cast to 1,717,986,918; divided by 1,073,741,824 that is
        // 1.60 GB.
        Assert.Equal($"{1.60:F2} GB", FlashEngine.FormatSize((long)(32L * 1024 * 1024 * 1024 * 0.05)));
    }
}
