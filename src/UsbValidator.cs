/*
 * Tests a drive by writing a temporary file of patterned blocks under its Device path, then
 * reading the file back and comparing each block, to measure write and read speed and estimate how
 * much of the reported size really holds data. ValidateAsync runs the whole test and reports
 * through callbacks: progress 0–45 while writing, 50, 50–95 while verifying, then 95 and 100.
 * BuildBlock produces both the written data and the expected data, so the two agree by block
 * number. The test file is deleted at the end, on cancellation and on other errors.
 */
using System.Diagnostics;

namespace GarveRa;

public static class UsbValidator
{
    /// <summary>
    /// Used as the write and read unit, the FileStream buffer size and the step of the speed-report
    /// interval.
    /// </summary>
    private const int    BLOCK_SIZE = 4 * 1024 * 1024; // 4 MB blocks
    private static readonly byte[] PATTERN_HEADER = System.Text.Encoding.ASCII.GetBytes("GARVERA_USBTEST_");
    private const string TEST_FILE = "~garvera_test.tmp";

    public static async Task<ValidationResult> ValidateAsync(
        DriveInfo2 drive, TestMode mode,
        Action<int>    onProgress,
        Action<string> onLog,
        Action<string> onSpeed,
        CancellationToken ct)
    {
        var result = new ValidationResult { ReportedGb = drive.SizeGb };
        string testPath = Path.Combine(drive.Device, TEST_FILE);

        try
        {
            // SizeGb is taken as binary gigabytes: 32.0 gives 34,359,738,368 bytes.
            long reportedBytes = (long)(drive.SizeGb * 1024.0 * 1024.0 * 1024.0);

            // Quick writes 5% of that (32 GB gives about 1.6 GiB), SpeedOnly at most 512 MiB, and
            // Full or any other mode the whole reported size.
            long testBytes = mode switch
            {
                TestMode.Quick     => (long)(reportedBytes * 0.05),
                TestMode.Full      => reportedBytes,
                TestMode.SpeedOnly => Math.Min(512L * 1024 * 1024, reportedBytes),
                _                  => reportedBytes
            };

            long freeBytes = GetFreeBytes(drive.Device);
            // Leaves 5% of free space unused; if free space can't be read, GetFreeBytes returns 0,
            // the test size becomes 0 and both loops are skipped.
            testBytes = Math.Min(testBytes, (long)(freeBytes * 0.95));

            onLog($"[TEST] Drive    : {drive.Device}  ({drive.SizeGb:F1} GB reported)");
            onLog($"[TEST] Mode     : {mode}");
            onLog($"[TEST] Test size: {FlashEngine.FormatSize(testBytes)}");
            onLog($"[TEST] Free     : {FlashEngine.FormatSize(freeBytes)}");
            onLog($"[WRITE] Writing test data...");

            var writeSw = Stopwatch.StartNew();
            long written = 0;
            long blockNum = 0;

            using (var fs = new FileStream(testPath, FileMode.Create, FileAccess.Write,
                                           FileShare.None, BLOCK_SIZE, useAsync: true))
            {
                while (written < testBytes && !ct.IsCancellationRequested)
                {
                    int thisBlock = (int)Math.Min(BLOCK_SIZE, testBytes - written);
                    // Built for exactly thisBlock bytes, so a shorter last block keeps the same
                    // prefix as a full one.
                    byte[] block  = BuildBlock(blockNum, thisBlock);

                    try
                    {
                        await fs.WriteAsync(block.AsMemory(0, thisBlock), ct);
                        written += thisBlock;
                        blockNum++;

                        // Example: 256 MiB written of 512 MiB gives 22 within the 0–45 write
                        // range.
                        int pct = (int)(written * 45 / testBytes);
                        onProgress(pct);

                        // True when written is within one block past a multiple of 32 MiB, so
                        // about every eighth full block: after 8 blocks written is 32 MiB and the
                        // remainder is 0.
                        if (written % (BLOCK_SIZE * 8) < BLOCK_SIZE)
                        {
                            double mbps = (written / writeSw.Elapsed.TotalSeconds) / (1024.0 * 1024.0);
                            // Time left is the remaining bytes at the average speed so far.
                            double eta  = (testBytes - written) / (mbps * 1024 * 1024);
                            onSpeed($"Write: {mbps:F1} MB/s  —  ETA {TimeSpan.FromSeconds(eta):mm\\:ss}");
                            onLog($"[WRITE] {FlashEngine.FormatSize(written)} / {FlashEngine.FormatSize(testBytes)}  @ {mbps:F1} MB/s");
                        }
                    }
                    catch (IOException ex)
                    {
                        // An IOException is treated as the drive running out of real space: bytes
                        // written so far become RealGb and writing stops, while verification still
                        // reads back what was written.
                        onLog($"[WRITE] Write failed at {FlashEngine.FormatSize(written)}: {ex.Message}");
                        onLog($"[FAKE?] Expected {FlashEngine.FormatSize(testBytes)} but failed at {FlashEngine.FormatSize(written)}");
                        result.RealGb = written / (1024.0 * 1024 * 1024);
                        result.BadSectors++;
                        break;
                    }
                }
            }

            writeSw.Stop();
            // Raised only after the stream is closed, so the handler below can delete the file; it
            // then reports RealGb as 0.
            ct.ThrowIfCancellationRequested();
            result.WriteMbps = written / writeSw.Elapsed.TotalSeconds / (1024.0 * 1024.0);
            onLog($"[WRITE] Done. {FlashEngine.FormatSize(written)} in {writeSw.Elapsed:mm\\:ss}  →  {result.WriteMbps:F1} MB/s");
            onProgress(50);

            if (mode == TestMode.SpeedOnly)
            {
                // SpeedOnly skips verification, so after a whole write the reported size is taken
                // as the real size; a failed or empty write keeps only the bytes written.
                result.RealGb      = result.BadSectors == 0 && written > 0 ? drive.SizeGb
                                                                            : written / (1024.0 * 1024 * 1024);
                result.TestedBytes = written;
                onProgress(75);
            }
            else
            {
                onLog("[READ] Reading back and verifying...");
                var readSw  = Stopwatch.StartNew();
                long readOk = 0, readBad = 0;
                blockNum    = 0;

                using (var fs = new FileStream(testPath, FileMode.Open, FileAccess.Read,
                                               FileShare.Read, BLOCK_SIZE, useAsync: true))
                {
                    // Only what was actually written is read back, which is less than testBytes
                    // after a write failure.
                    long toRead    = written;
                    long readTotal = 0;

                    while (readTotal < toRead && !ct.IsCancellationRequested)
                    {
                        int thisBlock = (int)Math.Min(BLOCK_SIZE, toRead - readTotal);
                        var  buf      = new byte[thisBlock];
                        int  n        = await fs.ReadAsync(buf.AsMemory(0, thisBlock), ct);
                        // A read returning 0 means end of file and stops verification early.
                        if (n == 0) break;

                        // Rebuilt from the block number, so data that belongs to another block's
                        // position fails the comparison because the number stored after the
                        // 16-byte header differs.
                        var expected = BuildBlock(blockNum, n);
                        if (buf.AsSpan(0, n).SequenceEqual(expected.AsSpan(0, n)))
                            readOk += n;
                        else
                        {
                            // A mismatch counts one bad block however many bytes differ, and its
                            // bytes are not added to readOk.
                            readBad++;
                            result.BadSectors++;
                            onLog($"[VERIFY] ❌ Block {blockNum} MISMATCH at offset {FlashEngine.FormatSize(readTotal)}");
                        }

                        readTotal += n;
                        blockNum++;
                        // Maps verification onto 50–95 of the progress range.
                        int pct = 50 + (int)(readTotal * 45 / toRead);
                        onProgress(pct);

                        if (readTotal % (BLOCK_SIZE * 8) < BLOCK_SIZE)
                        {
                            double mbps = (readTotal / readSw.Elapsed.TotalSeconds) / (1024.0 * 1024.0);
                            double eta  = (toRead - readTotal) / (mbps * 1024 * 1024);
                            onSpeed($"Read: {mbps:F1} MB/s  —  ETA {TimeSpan.FromSeconds(eta):mm\\:ss}");
                        }
                    }

                    ct.ThrowIfCancellationRequested();
                    readSw.Stop();
                    result.ReadMbps    = readTotal / readSw.Elapsed.TotalSeconds / (1024.0 * 1024.0);
                    result.TestedBytes = readTotal;
                    // A failed write, any mismatch or nothing verified reduces RealGb to the verified
                    // bytes only; otherwise the reported size is kept.
                    result.RealGb      = result.BadSectors == 0 && readOk > 0 ? drive.SizeGb
                                                                               : readOk / (1024.0 * 1024 * 1024);

                    onLog($"[READ] Done. {FlashEngine.FormatSize(readTotal)} in {readSw.Elapsed:mm\\:ss}  →  {result.ReadMbps:F1} MB/s");
                    // OK blocks is the number of blocks read minus the mismatched ones.
                    onLog($"[VERIFY] OK blocks: {blockNum - readBad}  |  Bad blocks: {readBad}");
                }
            }

            onProgress(95);
            // A failed delete is ignored so a finished test still reaches 100.
            try { File.Delete(testPath); onLog("[TEST] Test file removed."); } catch { }
            onProgress(100);
            onSpeed("");
        }
        catch (OperationCanceledException)
        {
            onLog("[TEST] Cancelled.");
            try { File.Delete(testPath); } catch { }
            // A cancelled run reports no verified capacity, even if some blocks already passed.
            result.RealGb = 0;
        }
        catch (Exception ex)
        {
            // Other errors keep whatever result fields were set before the failure.
            onLog("[ERR] " + ex.Message);
            try { File.Delete(testPath); } catch { }
        }

        return result;
    }

    /// <summary>
    /// Layout: the 16-byte header, the block number as 8 bytes in machine byte order, then each
    /// byte i set to i mod 251; in a 4 MiB block byte 24 holds 24 and byte 251 holds 0.
    /// </summary>
    private static byte[] BuildBlock(long blockNum, int size)
    {
        var b = new byte[size];
        int hdr = Math.Min(PATTERN_HEADER.Length, size);
        Array.Copy(PATTERN_HEADER, b, hdr);
        // A block shorter than 24 bytes gets only as much header as fits, with no block number or
        // filler.
        if (size >= hdr + 8)
            Array.Copy(BitConverter.GetBytes(blockNum), 0, b, hdr, 8);
        for (int i = hdr + 8; i < size; i++)
            b[i] = (byte)(i % 251);
        return b;
    }

    private static long GetFreeBytes(string drive)
    {
        // Any failure to query the drive gives 0.
        try { return new DriveInfo(drive).AvailableFreeSpace; }
        catch { return 0; }
    }
}
