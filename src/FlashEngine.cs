namespace GarveRa;

public static class FlashEngine
{
    public enum IsoType
    {
        Unknown
    }

    /// <summary>Formats a byte count in B, KB, MB or GB with two decimals, e.g. "1.60 GB".</summary>
    public static string FormatSize(long bytes) => bytes switch
    {
        >= 1L << 30 => $"{bytes / (double)(1L << 30):F2} GB",
        >= 1L << 20 => $"{bytes / (double)(1L << 20):F2} MB",
        >= 1L << 10 => $"{bytes / 1024.0:F2} KB",
        _           => $"{bytes} B"
    };
}
