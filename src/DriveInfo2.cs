/*
 * Data holder for one drive. The strings default to empty, and DiskNum stays -1 until it is set.
 */
namespace GarveRa;

public class DriveInfo2
{
    public string Label { get; set; } = "";
    public string Device { get; set; } = "";
    public string Letter { get; set; } = "";
    public string VolumeName { get; set; } = "";
    public double SizeGb { get; set; }
    public int DiskNum { get; set; } = -1;
}
