// Stands in for the maker's licence library Velvenor.NetEcm.Licensing: its key reader refuses every key.
using System;
using System.Collections.Generic;

using Velvenor.NetEcm.Licensing.Common;

namespace Velvenor.NetEcm.Licensing.Common
{
  public enum ComponentType { NetCim }

  public enum EditionType { Enterprise, Standard, Server }

  public enum PropertyName { NumNodes }

  public sealed class LicenseProperty
  {
    private LicenseProperty() { }
    public string StringValue { get; }
  }

  public sealed class LicenseKeyInstance
  {
    private LicenseKeyInstance() { }
    public string Customer { get; }
    public EditionType EditionType { get; }
    public DateTime LicenseStart { get; }
    public DateTime LicenseEnd { get; }
    public Version SoftwareVersion { get; }
    public IReadOnlyDictionary<PropertyName, LicenseProperty> PropertyCollection { get; }
  }
}

namespace Velvenor.NetEcm.Licensing.Client
{
  public sealed class LicenseReader
  {
    private LicenseReader() { }
    public static LicenseReader Instance { get; } = new LicenseReader();

    public LicenseKeyInstance ReadKey(ComponentType componentType, string key)
    {
      throw new InvalidOperationException("Licence key refused: the maker's licence library is not part of this build.");
    }
  }
}
