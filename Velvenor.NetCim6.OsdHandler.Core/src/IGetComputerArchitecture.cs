/*
 * Contract returning the computer's architecture as a ComputerArchitecture value, x64 or x86.
 */
namespace Velvenor.NetCim6.OsdHandler.Core
{
    public interface IGetComputerArchitecture
	{        
        ComputerArchitecture GetComputerArchitecture();
    }
}
