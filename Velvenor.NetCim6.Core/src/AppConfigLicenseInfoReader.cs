/*
 * Reads the NetCim license key from the application config through the licensing client's shared
 * reader and maps it to a LicenseInfo, with start and end cut to whole days. Validity is worked
 * out once, at read time, by checking today's UTC date against the start and end days, both
 * inclusive. Any failure other than NetCimLicensingException is logged and wrapped in one, so
 * callers handle a single exception type.
 */
using System;
using System.Reflection;

using log4net;

using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.Licensing;
using Velvenor.NetEcm.Licensing.Client;
using Velvenor.NetEcm.Licensing.Common;

using EditionType = Velvenor.NetCim6.Common.Licensing.EditionType;

namespace Velvenor.NetCim6.Core
{
  class AppConfigLicenseInfoReader : ILicenseInfoReader
  {
    private readonly AppConfig appConfig;

    private static readonly ILog Log =
      LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    public AppConfigLicenseInfoReader(AppConfig appConfig)
    {
      this.appConfig = appConfig;
    }

    public LicenseInfo ReadLicense()
    {
      var currentDateTime = DateTime.UtcNow;
      // Time of day is dropped so the comparison below is by whole days and a license stays valid
      // through its entire end day.
      var currentDate = new DateTime(currentDateTime.Year, currentDateTime.Month, currentDateTime.Day);

      try
      {
        var licenseKeyInstance = LicenseReader.Instance.ReadKey(ComponentType.NetCim, appConfig.LicenseKey);
        // A missing or non-numeric NumNodes property throws here and is reported as a licensing
        // failure by the catch below.
        var numHosts = Int32.Parse(licenseKeyInstance.PropertyCollection[PropertyName.NumNodes].StringValue);
        var editionType = this.ConvertEditionType(licenseKeyInstance.EditionType);
        var licenseStart = new DateTime(licenseKeyInstance.LicenseStart.Year, licenseKeyInstance.LicenseStart.Month, licenseKeyInstance.LicenseStart.Day);
        var licenseEnd = new DateTime(licenseKeyInstance.LicenseEnd.Year, licenseKeyInstance.LicenseEnd.Month, licenseKeyInstance.LicenseEnd.Day);

        // Enterprise gets unlimited content servers (Int32.MaxValue) and every other edition
        // exactly 2. IsValid is true from the start day through the end day, so a license whose
        // end day is today still counts as valid.
        return new LicenseInfo 
        { 
          Customer = licenseKeyInstance.Customer, 
          EditionType = editionType,
          LicenseStart = licenseStart, 
          LicenseEnd = licenseEnd, 
          NumHosts = numHosts, 
          NumContentServers = (editionType == EditionType.Enterprise) ? Int32.MaxValue : 2, 
          MajorVersionNumber = licenseKeyInstance.SoftwareVersion.Major, 
          MinorVersionNumber = licenseKeyInstance.SoftwareVersion.Minor, 
          IsValid = (currentDate >= licenseStart) && (currentDate <= licenseEnd)
        };
      }
      catch (NetCimLicensingException)
      {
        throw;
      }
      catch (Exception ex)
      {
        Log.Error("ReadLicenseKey failed", ex);
        throw new NetCimLicensingException("ReadLicenseKey failed", ex);
      }
    }

    /// <summary>
    /// Only Enterprise, Standard and Server map; any other edition is logged and throws
    /// NetCimLicensingException, which ReadLicense rethrows unwrapped.
    /// </summary>
    private EditionType ConvertEditionType(NetEcm.Licensing.Common.EditionType editionType)
    {
      switch (editionType)
      {
        case NetEcm.Licensing.Common.EditionType.Enterprise:
          return EditionType.Enterprise;
        case NetEcm.Licensing.Common.EditionType.Standard:
          return EditionType.Standard;
        case NetEcm.Licensing.Common.EditionType.Server:
          return EditionType.Server;
        default:
          Log.Error("Invalid license key: Invalid edition type.");
          throw new NetCimLicensingException();
      }
    }
  }
}
