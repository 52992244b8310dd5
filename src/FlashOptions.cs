/*
 * Settings for one run. They default to NTFS, volume label WINUSB and an Unknown ISO type, and
 * Drive starts as an empty DriveInfo2 instead of null.
 */
namespace GarveRa;

public class FlashOptions
{
    public string IsoPath { get; set; } = "";
    public DriveInfo2 Drive { get; set; } = new();
    public PartitionScheme Scheme { get; set; }
    public string FileSystem { get; set; } = "NTFS";
    public string VolumeLabel { get; set; } = "WINUSB";
    public FlashEngine.IsoType DetectedType { get; set; } = FlashEngine.IsoType.Unknown;
    public bool Win11Bypass { get; set; }
    public bool RemoveSecureBoot { get; set; }
    public bool RemoveRam { get; set; }
    public bool FormatOnly { get; set; }
    public bool BadBlockCheck { get; set; }
}
