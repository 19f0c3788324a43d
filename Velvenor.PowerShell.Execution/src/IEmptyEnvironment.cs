namespace Velvenor.PowerShell.Execution
{
    /// <summary>
    /// Marks the environment object a script sees under its environment variable name.
    /// </summary>
    public interface IEmptyEnvironment
    {
    }
}
