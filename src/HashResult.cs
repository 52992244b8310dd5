/*
 * Holds three digest strings, each of which stays empty until it is assigned.
 */
using System.Security.Cryptography;

namespace GarveRa;

public class HashResult
{
    public string MD5 { get; set; } = "";
    public string SHA1 { get; set; } = "";
    public string SHA256 { get; set; } = "";
}
