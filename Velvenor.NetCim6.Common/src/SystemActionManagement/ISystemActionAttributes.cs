/*
 * A read-only view of a system action: its name, description, reboot flag and PowerShell code.
 */
namespace Velvenor.NetCim6.Common.SystemActionManagement
{
	public interface ISystemActionAttributes
	{
		string Name { get; }
		string Description { get; }
		bool RebootAfterExecution { get; }
		string PowerShellCodeBlock { get; }
	}
}
