/*
 * Internal user logon outcome: Pending by default, then Success or Error.
 */
namespace Velvenor.NetCim6.OsdHandler.Core
{
    enum UserLogonState
    {
        Pending = 0, Success, Error
    }
}
