/*
 * Selects the create parameters: Vhd uses version 1, Vhdx version 2.
 */
namespace Velvenor.IO
{
    public enum VirtualHardDiskFormat : int
    {
        Vhd = 1,
        Vhdx = 2,
    }
}
