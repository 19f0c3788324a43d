namespace Velvenor.NetCim6.OsdHandler.Core
{
    public interface IGetFirmwareType
	{
        /// <param name="execContext">Valid types are WinPE and WindowsSetup.</param>
        FirmwareType GetFirmwareType(ExecContext execContext);
    }
}
