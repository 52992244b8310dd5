namespace GarveRa;

/// <summary>
/// Quick checks 5% of the reported size, Full all of it, SpeedOnly writes up to 512 MB and skips
/// the read-back.
/// </summary>
public enum TestMode
{
    Quick,
    Full,
    SpeedOnly
}
