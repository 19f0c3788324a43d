/*
 * Holds the single string Value of a configuration entry.
 */
using System.ServiceModel;

namespace Velvenor.NetCim6.Common.ConfigManagement
{
    public interface IConfigAttributes
    {
        string Value { get; }
    }
}
