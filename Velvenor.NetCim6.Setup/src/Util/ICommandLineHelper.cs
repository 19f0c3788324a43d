/*
 * Returns configuration variables as a dictionary of string values with string keys.
 */
using System.Collections.Generic;

namespace Velvenor.NetCim6.Setup.Util
{
    internal interface ICommandLineHelper
    {
        IDictionary<string, string> GetConfigurationVariables();
    }
}
