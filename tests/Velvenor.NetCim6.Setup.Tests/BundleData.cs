/*
 * Builds a bundle manifest with LINQ to XML: one bundle-properties element and one
 * package-properties element for each given package name. Every call draws fresh GUIDs for the
 * bundle Id and for every product and upgrade code, while all other attribute values are fixed.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace Velvenor.NetCim6.Setup.Tests
{
    /// <summary>Writes the BootstrapperApplicationData.xml Burn puts beside the application.</summary>
    static class BundleData
    {
        /// <summary>
        /// Element names are qualified with this namespace; attribute names stay unqualified.
        /// </summary>
        static readonly XNamespace Ns = "http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData";

        /// <summary>
        /// Each name becomes the package's Package and DisplayName and the suffix of its log
        /// variables; for example, NetCimPxe gives WixBundleLog_NetCimPxe. Sizes are all 1, and
        /// Save replaces any file already at path.
        /// </summary>
        public static void Write(string path, string[] packages)
        {
            new XDocument(new XElement(Ns + "BootstrapperApplicationData",
                new XElement(Ns + "WixBundleProperties", new XAttribute("DisplayName", "netCIM"), new XAttribute("LogPathVariable", "WixBundleLog"),
                    new XAttribute("Compressed", "yes"), new XAttribute("Id", Guid.NewGuid().ToString("B")), new XAttribute("UpgradeCode", Guid.NewGuid().ToString("B")), new XAttribute("PerMachine", "yes")),
                packages.Select(x => new XElement(Ns + "WixPackageProperties", new XAttribute("Package", x), new XAttribute("DisplayName", x),
                    new XAttribute("Vital", "yes"), new XAttribute("DownloadSize", "1"), new XAttribute("PackageSize", "1"), new XAttribute("InstalledSize", "1"),
                    new XAttribute("Permanent", "no"), new XAttribute("LogPathVariable", "WixBundleLog_" + x), new XAttribute("RollbackLogPathVariable", "WixBundleRollbackLog_" + x),
                    new XAttribute("Compressed", "yes"), new XAttribute("DisplayInternalUI", "no"), new XAttribute("Cache", "yes"), new XAttribute("Version", "6.0.0.0"),
                    new XAttribute("PackageType", "Msi"), new XAttribute("ProductCode", Guid.NewGuid().ToString("B")), new XAttribute("UpgradeCode", Guid.NewGuid().ToString("B"))))))
                .Save(path);
        }
    }
}
