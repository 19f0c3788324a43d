/*
 * Returns a fixed, valid Enterprise license with unlimited hosts and content servers, without
 * reading any key. It runs from January 1 of the current UTC year and ends at the local time of
 * the call.
 */
using System;

using log4net;

using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.Licensing;

namespace Velvenor.NetCim6.Core
{
  class SimpleLicenseInfoReader : ILicenseInfoReader
  {
    public LicenseInfo ReadLicense()
    {
      var currentYear = DateTime.UtcNow.Year;

      return new LicenseInfo 
      { 
        Customer = "Sample Company", 
        EditionType = EditionType.Enterprise,
        LicenseStart = new DateTime(currentYear, 1, 1), 
        LicenseEnd = DateTime.Now, 
        NumHosts = Int32.MaxValue, 
        NumContentServers = Int32.MaxValue, 
        MajorVersionNumber = 1, 
        MinorVersionNumber = 0, 
        IsValid = true
      };
    }
  }
}
