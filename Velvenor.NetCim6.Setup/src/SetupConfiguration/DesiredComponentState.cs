/*
 * Target state for a component, with Unknown as the default zero value.
 */
namespace Velvenor.NetCim6.Setup.SetupConfiguration
{
    public enum DesiredComponentState
    {
        Unknown,
        Present,
        Absent
    }
}
