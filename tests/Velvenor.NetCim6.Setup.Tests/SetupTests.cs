/*
 * Tests the setup bootstrapper application by running it under a BurnEngine host from a folder of
 * copied binaries, and tests the setup UI view models through the MvvmLight container. Each test
 * instance owns a temp folder, created in the constructor and deleted with its contents in
 * Dispose. Every Bundle call copies the binaries into a new subfolder but shares one registrations
 * file, so packages installed by a first run are seen by a second run in the same test. AnswerFile
 * writes a configuration through the manager the application also loads with, and Planned reduces
 * an engine's plan to one comparable string.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security;
using Burn;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using Velvenor.NetCim6.Setup.SetupConfiguration;
using Velvenor.NetCim6.Setup.UI.Model;
using Velvenor.NetCim6.Setup.UI.Service;
using Velvenor.NetCim6.Setup.UI.ViewModel;
using Xunit;

namespace Velvenor.NetCim6.Setup.Tests
{
    /// <summary>
    /// NetCimBA run by the Burn stand-in, as Burn runs it: from a folder holding the application,
    /// BootstrapperCore and the bundle's BootstrapperApplicationData.xml.
    /// </summary>
    public class SetupTests : IDisposable
    {
        /// <summary>
        /// The tests expect plans in this order and build expected strings from it; for example,
        /// Take(7) drops only the last entry, NetCimVirtualOSTool.
        /// </summary>
        static readonly string[] AllPackages = { "NetCimServer", "NetCimWebConsole", "NetCimAgentBinaries", "NetCimContentServer", "NetCimPxe", "NetCimBootImageTool", "NetCimOsdHandlerBinaries", "NetCimVirtualOSTool" };

        /// <summary>
        /// A separate folder per instance, since xUnit creates a new instance for every test.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "setup tests " + Guid.NewGuid().ToString("N"));

        public SetupTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Shared by every engine in a test. The assertions treat each line as one registered
        /// package: they count lines and look for a line starting with a package name.
        /// </summary>
        string Registrations => Path.Combine(folder, "registrations.txt");

        /// <summary>One run of the bundle holding the given packages.</summary>
        BurnEngine Bundle(params string[] packages)
        {
            // A new subfolder for each run, because File.Copy without overwrite throws if a second
            // run in the same test copied into the same place.
            var application = Path.Combine(folder, "ba" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(application);
            var binaries = Path.GetDirectoryName(typeof(NetCimBA).Assembly.Location);
            foreach (var file in Directory.GetFiles(binaries, "*.dll").Concat(new[] { Path.Combine(binaries, "BootstrapperCore.config") }))
            {
                File.Copy(file, Path.Combine(application, Path.GetFileName(file)));
            }
            BundleData.Write(Path.Combine(application, "BootstrapperApplicationData.xml"), packages);
            var engine = new BurnEngine(application, Registrations, new Version(6, 0, 0, 0));
            // WixBundleLog is the bundle's LogPathVariable in the data BundleData writes; here it
            // is pointed into the test folder.
            engine.Variables["WixBundleLog"] = Path.Combine(folder, "bundle.log");
            return engine;
        }

        static SecureString Secure(string text)
        {
            var secure = new SecureString();
            // SecureString cannot be built from a string, so each character is appended in turn.
            text.ToList().ForEach(secure.AppendChar);
            return secure;
        }

        static User ServiceUser(string name, string password)
        {
            var user = new User { UserName = name };
            // The password goes in as a SecureString through SetPassword, unlike the admin user
            // below, whose Password is set directly to empty.
            user.SetPassword(Secure(password));
            return user;
        }

        /// <summary>An answer file as the plan page saves it, for the wanted states of the four groups.</summary>
        string AnswerFile(DesiredComponentState server, DesiredComponentState contentServer, DesiredComponentState bootImage, DesiredComponentState virtualOS, bool withContentServer = true)
        {
            // The server password holds a space and a semicolon, and the install test checks that
            // it arrives intact. Passing false for withContentServer leaves
            // ContentServerConfiguration null, which the unusable-answer-file test expects to fail
            // when applied.
            var configuration = new NetCimSetupConfiguration
            {
                GeneralConfiguration = new GeneralConfiguration { NetCimServerHostName = "netcim01", EnableDebugInstallation = true },
                ComponentConfiguration = new ComponentConfiguration
                {
                    NetCimServerComponent = new NetCimServerComponentConfiguration
                    {
                        DesiredComponentState = server,
                        NetCimServerConfiguration = new NetCimServerConfiguration
                        {
                            InstallFolder = @"D:\netCIM\Server",
                            LicenseKey = "AAAA-BBBB-CCCC",
                            ContentSourceRootDrive = "D:",
                            Database = new Database { DataSource = "db01", DbName = "NetCim" },
                            ServiceUser = ServiceUser(@"LAB\svc-netcim", "Pa ss;word1")
                        },
                        WebConsoleConfiguration = new WebConsoleConfiguration { InstallFolder = @"D:\netCIM\WebConsole" },
                        AgentBinariesConfiguration = new AgentBinariesConfiguration { InstallFolder = @"D:\netCIM\Agent" }
                    },
                    ContentServerComponentConfiguration = new ContentServerComponentConfiguration
                    {
                        DesiredComponentState = contentServer,
                        ContentServerConfiguration = withContentServer ? new ContentServerConfiguration
                        {
                            InstallFolder = @"D:\netCIM\ContentServer",
                            HostName = "cs01",
                            ContentRootDrive = "D:",
                            ServiceUser = ServiceUser(@"LAB\svc-cs", "secret2"),
                            NetCimAdminUser = new User { UserName = string.Empty, Password = string.Empty },
                            Multicast = new Multicast { MulticastInterfaceIPAddress = "10.0.0.5", MulticastCommandPort = 5555, MulticastSenderIPAddress = "239.192.2.3", MulticastSenderPort = 5556, MulticastSendRate = 102400 }
                        } : null,
                        PxeServerConfiguration = new PxeServerConfiguration { InstallFolder = @"D:\netCIM\PXE", UseDhcpPort = true, ServiceUser = ServiceUser(@"LAB\svc-pxe", "secret3") }
                    },
                    BootImageManagementComponentConfiguration = new BootImageManagementComponentConfiguration
                    {
                        DesiredComponentState = bootImage,
                        BootImageToolConfiguration = new BootImageToolConfiguration { InstallFolder = @"D:\netCIM\BootImageTool" },
                        OsdHandlerBinariesConfiguration = new OsdHandlerBinariesConfiguration { InstallFolder = @"D:\netCIM\OsdHandler" }
                    },
                    VirtualOSManagementComponentConfiguration = new VirtualOSManagementComponentConfiguration
                    {
                        DesiredComponentState = virtualOS,
                        VirtualOSToolConfiguration = new VirtualOSToolConfiguration { InstallFolder = @"D:\netCIM\vOSTool", DataFolder = @"D:\vOS" }
                    }
                }
            };
            // A fixed name, so a second call in the same test targets the same path.
            var path = Path.Combine(folder, "answer file.xml");
            NetCimSetupConfigurationManager.SaveConfiguration(path, configuration);
            return path;
        }

        static string Planned(BurnEngine engine)
        {
            // Actions of None are dropped and the rest are joined as Package:Action with commas,
            // for example NetCimVirtualOSTool:Uninstall; an empty plan gives an empty string.
            return string.Join(",", engine.PlannedActions.Where(x => x.Value != ActionState.None).Select(x => x.Key + ":" + x.Value));
        }

        [Fact]
        public void SilentInstallWithAnswerFilePlansTheRequestedPackagesWithItsVariables()
        {
            var engine = Bundle(AllPackages);
            var answerFile = AnswerFile(DesiredComponentState.Present, DesiredComponentState.Absent, DesiredComponentState.Present, DesiredComponentState.Absent);

            // An exit code of 0 means success; the answer file path travels inside the same
            // argument as -configfile=.
            Assert.Equal(0, engine.Run("-q", "-configfile=" + answerFile));

            // Server Present brings in three packages and boot image Present brings in two, while
            // the Absent content server and vOS groups plan nothing; five installs mean five
            // registrations.
            Assert.Equal("NetCimServer:Install,NetCimWebConsole:Install,NetCimAgentBinaries:Install,NetCimBootImageTool:Install,NetCimOsdHandlerBinaries:Install", Planned(engine));
            Assert.Equal(5, File.ReadAllLines(Registrations).Length);
            Assert.Equal("AAAA-BBBB-CCCC", engine.Variables["ServerLicenseKey"]);
            Assert.Equal(@"D:\netCIM\Server", engine.Variables["ServerInstallFolder"]);
            Assert.Equal("netcim01", engine.Variables["WebConsoleNetCimServerHostname"]);
            // EnableDebugInstallation set to true in the answer file is expected to appear as the
            // string 1.
            Assert.Equal("1", engine.Variables["BootImageToolDebugInstall"]);
            // The password -encryptstring gave reaches the package as the text it was made from.
            Assert.Equal("Pa ss;word1", engine.Variables["ServerSvcUserPw"]);
        }

        [Fact]
        public void SilentModifyOfAnInstalledBundlePlansOnlyTheChangedComponents()
        {
            // A first quiet run with no answer file installs every package, leaving registrations
            // that the second engine detects.
            Assert.Equal(0, Bundle(AllPackages).Run("-q"));
            var engine = Bundle(AllPackages);
            var answerFile = AnswerFile(DesiredComponentState.Present, DesiredComponentState.Present, DesiredComponentState.Present, DesiredComponentState.Absent);

            Assert.Equal(0, engine.Run("-quiet", "-configfile=" + answerFile));

            // Only the vOS group moves from installed to Absent, so a single uninstall is planned;
            // groups already installed and wanted Present plan no action.
            Assert.Equal("NetCimVirtualOSTool:Uninstall", Planned(engine));
            Assert.DoesNotContain(File.ReadAllLines(Registrations), x => x.StartsWith("NetCimVirtualOSTool"));
        }

        [Theory]
        [InlineData("-repair", "Repair", 8)]
        [InlineData("-uninstall", "Uninstall", 0)]
        public void SilentRepairOrUninstallActsOnEveryInstalledPackage(string launch, string action, int left)
        {
            Assert.Equal(0, Bundle(AllPackages).Run("-q"));
            var engine = Bundle(AllPackages);

            Assert.Equal(0, engine.Run("-q", launch));

            Assert.Equal(string.Join(",", AllPackages.Select(x => x + ":" + action)), Planned(engine));
            // Repair keeps all eight registrations, while uninstall removes every one.
            Assert.Equal(left, File.ReadAllLines(Registrations).Length);
        }

        [Fact]
        public void ABundleLackingAnOptionalPackageStillInstallsTheOthers()
        {
            // The bundle lacks the vOS package, yet the other seven are still planned with -s as
            // the silent switch.
            var engine = Bundle(AllPackages.Where(x => x != "NetCimVirtualOSTool").ToArray());

            Assert.Equal(0, engine.Run("-s"));

            Assert.Equal(string.Join(",", AllPackages.Take(7).Select(x => x + ":Install")), Planned(engine));
        }

        [Theory]
        [InlineData("missing", "Configuration file not found.")]
        [InlineData("not one", "Failed to read configuration file.")]
        [InlineData("lacking a section", "Failed to apply configuration from configuration file.")]
        public void AnAnswerFileThatCanNotBeUsedQuitsWithMinusOneWithoutPlanning(string answerFile, string logged)
        {
            var engine = Bundle(AllPackages);
            var path = Path.Combine(folder, "answers.xml");
            // For "missing", path points at a file that is never written; "not one" writes an
            // empty root element; "lacking a section" writes a real answer file with no content
            // server configuration.
            if (answerFile == "not one")
                File.WriteAllText(path, "<NetCimSetupConfiguration />");
            else if (answerFile == "lacking a section")
                path = AnswerFile(DesiredComponentState.Present, DesiredComponentState.Present, DesiredComponentState.Absent, DesiredComponentState.Absent, false);

            Assert.Equal(-1, engine.Run("-q", "-configfile=" + path));

            // Each failure stops the run before planning, so the plan is empty and the reason is
            // found at the start of a log line.
            Assert.Empty(engine.PlannedActions);
            Assert.Contains(engine.LogLines, x => x.StartsWith(logged));
        }

        [Fact]
        public void ASettingTheBundleDefinesIsFormattedAndKept()
        {
            var engine = Bundle(AllPackages);
            // The bracketed reference is expected to be formatted against InstallRoot and written
            // back, so [InstallRoot]\netCIM Server becomes E:\Apps\netCIM Server.
            engine.Variables["InstallRoot"] = @"E:\Apps";
            engine.Variables["ServerInstallFolder"] = @"[InstallRoot]\netCIM Server";

            Assert.Equal(0, engine.Run("-q"));

            Assert.Equal(@"E:\Apps\netCIM Server", engine.Variables["ServerInstallFolder"]);
        }

        [Fact]
        public void HelpQuitsWithoutDetecting()
        {
            var engine = Bundle(AllPackages);

            // -help takes effect even alongside -q, and the run ends before detection, shown by
            // the absence of any log line starting with Detect begin.
            Assert.Equal(0, engine.Run("-help", "-q"));

            Assert.DoesNotContain(engine.LogLines, x => x.StartsWith("Detect begin"));
        }

        [Fact]
        public void PlanPageSavesAnAnswerFileThatLoadsBackEqual()
        {
            // SimpleIoc.Default is shared by the whole process, so it is reset first;
            // ViewModelLocator is constructed so that the instances below can be resolved through
            // ServiceLocator.
            SimpleIoc.Default.Reset();
            new ViewModelLocator();
            var actions = new[] { SetupComponentAction.Present, SetupComponentAction.Absent };
            // Server and content server are chosen Present, and boot image and vOS Absent; the
            // null vOS tool configuration checked after loading is expected to follow from that
            // Absent choice.
            ServiceLocator.Current.GetInstance<ComponentSelectionViewModel>().InitializeComponents(new[]
            {
                new SetupComponent("Server", "Server", actions, SetupComponentAction.Present, SetupComponentState.NotInstalled, true),
                new SetupComponent("ContentServer", "Content Server", actions, SetupComponentAction.Present, SetupComponentState.NotInstalled, true),
                new SetupComponent("BootImageManagement", "Boot Image", actions, SetupComponentAction.Absent, SetupComponentState.NotInstalled, true),
                new SetupComponent("VirtualOSManagement", "vOS", actions, SetupComponentAction.Absent, SetupComponentState.NotInstalled, true)
            });
            var server = ServiceLocator.Current.GetInstance<ServerViewModel>();
            server.LicenseKey = "AAAA-BBBB-CCCC";
            server.InstallationDirectoryPath = @"D:\netCIM\Server";
            // Only the content server password is read back after the save and load.
            server.ServiceLoginPassword = Secure("server secret");
            var contentServer = ServiceLocator.Current.GetInstance<ContentServerViewModel>();
            contentServer.MulticastSenderPort = 5556;
            contentServer.ServiceLoginPassword = Secure("content secret");
            ServiceLocator.Current.GetInstance<SharedSettingsViewModel>().NetCimServerHostName = "netcim01";
            var path = Path.Combine(folder, "saved.xml");

            ServiceLocator.Current.GetInstance<ISetupConfigurationService>().Save(path);

            // Loading and saving again must give identical text, so the saved file holds nothing
            // the configuration model drops or rewrites.
            var loaded = NetCimSetupConfigurationManager.LoadConfiguration(path);
            var again = Path.Combine(folder, "again.xml");
            NetCimSetupConfigurationManager.SaveConfiguration(again, loaded);
            Assert.Equal(File.ReadAllText(path), File.ReadAllText(again));
            Assert.Equal("AAAA-BBBB-CCCC", loaded.ComponentConfiguration.NetCimServerComponent.NetCimServerConfiguration.LicenseKey);
            Assert.Equal(5556, loaded.ComponentConfiguration.ContentServerComponentConfiguration.ContentServerConfiguration.Multicast.MulticastSenderPort);
            // The loaded password comes back as a SecureString, and CryptoHelper turns it into
            // plain text only for the comparison.
            Assert.Equal("content secret", CryptoHelper.ConvertSecureStringToString(loaded.ComponentConfiguration.ContentServerComponentConfiguration.ContentServerConfiguration.ServiceUser.SecurePassword));
            Assert.Null(loaded.ComponentConfiguration.VirtualOSManagementComponentConfiguration.VirtualOSToolConfiguration);
            // The PXE page was never left with Next: its password is left out.
            Assert.Null(loaded.ComponentConfiguration.ContentServerComponentConfiguration.PxeServerConfiguration.ServiceUser.SecurePassword);
        }

        [Fact]
        public void PageValidationFollowsItsAttributes()
        {
            // The page is built directly rather than from the container; the handler records the
            // property name of every ErrorsChanged event.
            var page = new AgentBinariesViewModel();
            var changes = new List<string>();
            page.ErrorsChanged += (sender, e) => changes.Add(e.PropertyName);

            // A value that is not a path fails with the message the property's validation gives.
            page.InstallationDirectoryPath = "not a path";
            Assert.False(page.IsValid);
            Assert.Equal("Enter a valid path", page.GetErrors("InstallationDirectoryPath").Cast<string>().Single());

            page.InstallationDirectoryPath = @"C:\netCIM\Agent";
            Assert.True(page.IsValid);
            // A valid property yields null from GetErrors, not an empty sequence.
            Assert.Null(page.GetErrors("InstallationDirectoryPath"));

            page.InstallationDirectoryPath = null;
            // Across the three assignments and this Validate call, the page is expected to raise
            // ErrorsChanged exactly four times, each time for InstallationDirectoryPath.
            page.Validate();
            Assert.False(page.IsValid);
            Assert.Equal(new[] { "InstallationDirectoryPath", "InstallationDirectoryPath", "InstallationDirectoryPath", "InstallationDirectoryPath" }, changes);
        }
    }
}
