namespace GarveRa;

/// <summary>
/// Outcome of one USB validation; RealGb equals ReportedGb unless a block failed to verify.
/// </summary>
public class ValidationResult
{
    public double ReportedGb { get; set; }
    public double RealGb { get; set; }
    public double WriteMbps { get; set; }
    public double ReadMbps { get; set; }
    public long TestedBytes { get; set; }
    public int BadSectors { get; set; }
}
