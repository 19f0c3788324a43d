/*
 * Forwards the license information request through the inherited ExecuteFunction helper to the
 * ILicenseManager given at construction, and returns its result unchanged.
 */
using System;
using Velvenor.NetCim6.Common.Licensing;

namespace Velvenor.NetCim6.Client
{
  internal class LicenseManager : AbstractManager, ILicenseManager
  {
    private readonly ILicenseManager manager;

    public LicenseManager(ILicenseManager manager)
    {
      if (manager == null)
        throw new ArgumentNullException("manager");

      this.manager = manager;
    }

    public LicenseInfo GetLicenseInfo()
    {
      return ExecuteFunction(() => manager.GetLicenseInfo());
    }
  }
}
