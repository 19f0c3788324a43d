/*
 * Builds an in-memory model of the running bundle from two sources: the WiX engine's string
 * variables, and the BootstrapperApplicationData.xml manifest beside this assembly.
 * BootstrapperApplicationData does all of this in its constructor. A missing variable, element or
 * required attribute therefore throws during construction. LoadData reads the bundle-wide
 * properties first, then turns each package element into an ExePackage or MsiPackage through
 * CreatePackage, passing the bundle's per-machine flag to every package. Bundle and RelatedBundle
 * are mostly fixed records; only related bundles can be appended later.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Velvenor.NetCim6.Setup.Util
{
    /// <summary>
    /// Describes another bundle related to this one; unlike its other properties, Operation and
    /// RelationType stay settable after construction.
    /// </summary>
    public class RelatedBundle
    {
        public RelatedBundle(string tag, Version version, Guid productCode, bool perMachine, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.RelatedOperation operation, Microsoft.Tools.WindowsInstallerXml.Bootstrapper.RelationType relationType)
        {
            this.Tag = tag;
            this.Version = version;
            this.ProductCode = productCode;
            this.PerMachine = perMachine;
            this.Operation = operation;
            this.RelationType = relationType;
        }

        public string Tag { get; private set; }
        public Version Version { get; private set; }
        public Guid ProductCode { get; private set; }
        public Microsoft.Tools.WindowsInstallerXml.Bootstrapper.RelatedOperation Operation { get; set; }
        public Microsoft.Tools.WindowsInstallerXml.Bootstrapper.RelationType RelationType { get; set; }
        public bool PerMachine { get; private set; }
    }

    /// <summary>
    /// Description of the running bundle as LoadData builds it; the package list is fixed at
    /// construction, while related bundles can still be added.
    /// </summary>
    public class Bundle
    {
        public Bundle(string tag, Version version, string displayName, Guid productCode, Guid upgradeCode, bool compressed, bool perMachine, string logFilePath, IEnumerable<Package> packages)
        {
            this.Tag = tag;
            this.Version = version;
            this.DisplayName = displayName;
            this.ProductCode = productCode;
            this.UpgradeCode = upgradeCode;
            this.Compressed = compressed;
            this.PerMachine = perMachine;
            this.LogFilePath = logFilePath;
            this.Packages = packages;
            this.RelatedBundles = new List<RelatedBundle>();
        }

        public string Tag { get; private set; }
        public Version Version { get; private set; }
        public string DisplayName { get; private set; }
        public Guid ProductCode { get; private set; }
        public Guid UpgradeCode { get; private set; }
        public bool Compressed { get; private set; }
        public bool PerMachine { get; private set; }
        public string LogFilePath { get; private set; }
        public IEnumerable<Package> Packages { get; private set; }
        public IEnumerable<RelatedBundle> RelatedBundles { get; private set; }

        /// <summary>
        /// Appends through Enumerable.Union, which evaluates lazily and drops duplicates by default
        /// equality. RelatedBundle overrides no Equals, so only the same instance added twice
        /// collapses, while two instances with equal fields both remain.
        /// </summary>
        public void AddRelatedBundle(RelatedBundle relatedBundle)
        {
            this.RelatedBundles = this.RelatedBundles.Union(new[] { relatedBundle });
        }
    }

    /// <summary>
    /// Loads the bundle model once, in the constructor, and exposes it through Bundle.
    /// </summary>
    public class BootstrapperApplicationData
    {
        #region Constants

        /// <summary>
        /// Every manifest element lookup is qualified with this namespace, so an element in any
        /// other namespace is not found.
        /// </summary>
        const string ManifestNamespace = "http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData";
        const string ManifestFileName = "BootstrapperApplicationData.xml";

        public const string WixBundleTagVariableName = "WixBundleTag";
        public const string WixBundleVersionVariableName = "WixBundleVersion";

        const string WixBundlePropertiesElementName = "WixBundleProperties";
        const string WixPackagePropertiesElementName = "WixPackageProperties";
        
        const string DisplayNameAttributeName = "DisplayName";
        const string BundleProductCodeAttributeName = "Id";
        const string MsiProductCodeAttributeName = "ProductCode";
        const string UpgradeCodeAttributeName = "UpgradeCode";
        const string CompressedAttributeName = "Compressed";
        const string PerMachineAttributeName = "PerMachine";
        const string LogPathVariableAttributeName = "LogPathVariable";
        const string RollbackLogPathVariableAttributeName = "RollbackLogPathVariable";
        const string PackageAttributeName = "Package";
        const string VitalAttributeName = "Vital";
        const string DescriptionAttributeName = "Description";
        const string PackageTypeAttributeName = "PackageType";
        const string PermanentAttributeName = "Permanent";
        const string VersionAttributeName = "Version";
        const string CacheAttributeName = "Cache";
        const string DisplayInternalUIAttributeName = "DisplayInternalUI";
        const string DownloadSizeAttributeName = "DownloadSize";
        const string PackageSizeAttributeName = "PackageSize";
        const string InstalledSizeAttributeName = "InstalledSize";
        const string InstallConditionAttributeName = "InstallCondition";

        /// <summary>
        /// Message templates for the NullReferenceException thrown by LoadData and
        /// GetAttributeValue; {0} is the missing name and, for attributes, {1} is the element name.
        /// </summary>
        const string EngineStringVariableNotFoundErrorMessageTemplate = "StringVariable \"{0}\" not found in engine.";
        const string ElementNotFoundErrorMessageTemplate = "Element \"{0}\" not found.";
        const string AttributeNotFoundErrorMessageTemplate = "Attribute \"{0}\" not found on element \"{1}\".";

        #endregion

        /// <summary>
        /// Parsing happens here, so malformed or missing manifest data surfaces as an exception
        /// from the constructor.
        /// </summary>
        public BootstrapperApplicationData(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Engine engine)
        {
            LoadData(engine);
        }

        public Bundle Bundle { get; private set; }

        /// <summary>
        /// Requires the engine's tag and version variables before touching the manifest, then
        /// builds the bundle properties and the package list, and assigns Bundle only at the end.
        /// </summary>
        void LoadData(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Engine engine)
        {
            if (!engine.StringVariables.Contains(WixBundleTagVariableName))
                throw new NullReferenceException(string.Format(EngineStringVariableNotFoundErrorMessageTemplate, WixBundleTagVariableName));

            string tag = engine.StringVariables[WixBundleTagVariableName];

            if (!engine.StringVariables.Contains(WixBundleVersionVariableName))
                throw new NullReferenceException(string.Format(EngineStringVariableNotFoundErrorMessageTemplate, WixBundleVersionVariableName));

            Version version = Version.Parse(engine.StringVariables[WixBundleVersionVariableName]);


            System.Xml.Linq.XNamespace ns = ManifestNamespace;

            var ba = GetBootstrapperApplicationData();
            // SingleOrDefault yields null when no WixBundleProperties element exists, which is
            // handled below, and throws InvalidOperationException when there are two or more.
            var wixBundleProperties = ba.Descendants(ns + WixBundlePropertiesElementName).SingleOrDefault();
            if (wixBundleProperties == null)
                throw new NullReferenceException(string.Format(ElementNotFoundErrorMessageTemplate, WixBundlePropertiesElementName));


            // A missing attribute throws from GetAttributeValue, and a value that is not a GUID
            // makes Guid.Parse throw.
            Guid productCode = Guid.Parse(GetAttributeValue(wixBundleProperties, BundleProductCodeAttributeName));
            Guid upgradeCode = Guid.Parse(GetAttributeValue(wixBundleProperties, UpgradeCodeAttributeName));
            string displayName = GetAttributeValue(wixBundleProperties, DisplayNameAttributeName);
            // Flags are true only for the exact, case-sensitive text "yes"; "Yes", "no" or any
            // other value gives false.
            bool perMachine = GetAttributeValue(wixBundleProperties, PerMachineAttributeName).Equals("yes");
            bool compressed = GetAttributeValue(wixBundleProperties, CompressedAttributeName).Equals("yes");
            // The attribute names an engine variable rather than holding a path; the path is that
            // variable's value, or empty when the engine has no such variable.
            var logPathVariable = GetAttributeValue(wixBundleProperties, LogPathVariableAttributeName);
            string logFilePath = engine.StringVariables.Contains(logPathVariable) ? engine.StringVariables[logPathVariable] : string.Empty;

            var wixPackageProperties = ba.Descendants(ns + WixPackagePropertiesElementName);
            // CreatePackage returns null for types it does not build, and the Where drops those.
            // ToList runs all package parsing now, so attribute errors throw here.
            var packages = wixPackageProperties.Select(x => CreatePackage(engine, x, perMachine)).Where(x => x != null).ToList();


            Bundle bundle = new Bundle(tag, version, displayName, productCode, upgradeCode, compressed, perMachine, logFilePath, packages);

            this.Bundle = bundle;
        }

        /// <summary>
        /// Reads all shared attributes before looking at PackageType, so even a package that is
        /// later skipped must carry every required attribute or this throws.
        /// </summary>
        private Package CreatePackage(Microsoft.Tools.WindowsInstallerXml.Bootstrapper.Engine engine, System.Xml.Linq.XElement packageElement, bool perMachine)
        {
            Package package = null;

            string id = GetAttributeValue(packageElement, PackageAttributeName);
            string displayName = GetAttributeValue(packageElement, DisplayNameAttributeName);
            // Description and InstallCondition are the only optional attributes, and they become
            // empty strings when absent.
            string description = GetAttributeValue(packageElement, DescriptionAttributeName, false);
            bool vital = GetAttributeValue(packageElement, VitalAttributeName).Equals("yes");
            // Sizes are parsed as int, so a value above Int32.MaxValue makes int.Parse throw
            // OverflowException.
            int downloadSize = int.Parse(GetAttributeValue(packageElement, DownloadSizeAttributeName));
            int packageSize = int.Parse(GetAttributeValue(packageElement, PackageSizeAttributeName));
            int installedSize = int.Parse(GetAttributeValue(packageElement, InstalledSizeAttributeName));
            bool permanent = GetAttributeValue(packageElement, PermanentAttributeName).Equals("yes");
            var logPathVariable = GetAttributeValue(packageElement, LogPathVariableAttributeName);
            string logFilePath = engine.StringVariables.Contains(logPathVariable) ? engine.StringVariables[logPathVariable] : string.Empty;
            var rollbackLogPathVariable = GetAttributeValue(packageElement, RollbackLogPathVariableAttributeName);
            string rollBackLogFilePath = engine.StringVariables.Contains(rollbackLogPathVariable) ? engine.StringVariables[rollbackLogPathVariable] : string.Empty;
            bool compressed = GetAttributeValue(packageElement, CompressedAttributeName).Equals("yes");
            bool displayInternalUI = GetAttributeValue(packageElement, DisplayInternalUIAttributeName).Equals("yes");
            bool cache = GetAttributeValue(packageElement, CacheAttributeName).Equals("yes");
            Version version = Version.Parse(GetAttributeValue(packageElement, VersionAttributeName));
            string packageType = GetAttributeValue(packageElement, PackageTypeAttributeName);
            string installCondition = GetAttributeValue(packageElement, InstallConditionAttributeName, false);
            // An empty condition counts as installable; otherwise the engine evaluates the
            // condition now, using the variable values it holds at load time.
            bool installable = string.IsNullOrEmpty(installCondition) || engine.EvaluateCondition(installCondition);

            // Matching is case-sensitive: only "Exe" and "Msi" produce a package, and every other
            // value leaves package null.
            switch (packageType)
            {
                case "Exe":
                    package = new ExePackage(id, version, displayName, description, vital, compressed, permanent, downloadSize, packageSize,
                        installedSize, logFilePath, rollBackLogFilePath, cache, displayInternalUI, perMachine, installCondition, installable);
                    break;

                case "Msi":
                    // Only Msi packages read ProductCode and UpgradeCode, so these attributes are
                    // required just for that type.
                    Guid productCode = Guid.Parse(GetAttributeValue(packageElement, MsiProductCodeAttributeName));
                    Guid upgradeCode = Guid.Parse(GetAttributeValue(packageElement, UpgradeCodeAttributeName));
                    package = new MsiPackage(id, version, displayName, description, vital, compressed, permanent, downloadSize, packageSize,
                        installedSize, logFilePath, rollBackLogFilePath, cache, displayInternalUI, perMachine, installCondition, installable, productCode, upgradeCode);
                    break;

                case "Msu":
                    break;

                case "Msp":
                    break;
            }

            return package;
        }

        /// <summary>
        /// Returns the attribute's text. A missing attribute throws NullReferenceException when
        /// required is true, the default, and gives an empty string otherwise.
        /// </summary>
        string GetAttributeValue(System.Xml.Linq.XElement element, string name, bool @required = true)
        {
            var attribute = element.Attributes(name).SingleOrDefault();
            if (attribute == null)
            {
                if (@required)
                    throw new NullReferenceException(string.Format(AttributeNotFoundErrorMessageTemplate, name, element.Name));
                else
                    return string.Empty;
            }

            return attribute.Value;
        }

        /// <summary>
        /// Reads the manifest from the directory holding this assembly and returns its root
        /// element. XContainer.Element returns null when the root has another name or namespace.
        /// </summary>
        System.Xml.Linq.XElement GetBootstrapperApplicationData()
        {
            System.Xml.Linq.XNamespace ns = ManifestNamespace;
            using (var reader = new System.IO.StreamReader(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(GetType().Assembly.Location), ManifestFileName)))
            {
                return System.Xml.Linq.XDocument.Parse(reader.ReadToEnd()).Element(ns.GetName("BootstrapperApplicationData"));
            }
        }
    }
}
