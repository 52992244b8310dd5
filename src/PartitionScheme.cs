/*
 * Three partition layouts: GPT with UEFI, MBR legacy and MBR CSM.
 */
namespace GarveRa;

public enum PartitionScheme
{
    GptUefi,
    MbrLegacy,
    MbrCsm
}
