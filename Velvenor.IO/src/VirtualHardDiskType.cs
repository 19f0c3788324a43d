/*
 * Only Fixed preallocates space; Dynamic and Differencing create growable files.
 */
namespace Velvenor.IO
{
    public enum VirtualHardDiskType : int
    {
        Fixed = 1,
        Dynamic = 2,
        Differencing = 3
    }
}
