/*
 * Builds the inputs of the boot image tool's create job under a fixed /tmp root, then drives the
 * job through the create page's view model. The ADK layout, tools, background and drivers are
 * mostly empty files. The OsdHandler build output is copied in, and a WinPE image is captured with
 * wimlib-imagex. SimpleIoc is reset and given the configuration service, a single
 * BootImageService, and this test class as the message service. The class also answers the view
 * model's prompts: it supplies the password through ICreateActions and records every
 * IMessageService call. The first test applies the boot.wim it produces and checks its contents;
 * the second checks the paths where creation is refused.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using Microsoft.Win32;
using Velvenor.NetCim6.BootImage.BootImageTool.Model;
using Velvenor.NetCim6.BootImage.BootImageTool.Service;
using Velvenor.NetCim6.BootImage.BootImageTool.ViewModel;
using Velvenor.NetCim6.OsdHandler.Configuration;
using Xunit;

namespace Velvenor.NetCim6.BootImageTool.Tests
{
    /// <summary>
    /// The create job: the create page's view model over the tool's configuration and BootImageService, with an ADK
    /// layout, a small WinPE image (wimtools) and 032's build output as the OsdHandler folder, at the paths of
    /// App.config's bootImageTool section. The image's DEFAULT hive is Mono's emulated HKLM\winpe-default.
    /// </summary>
    public sealed class CreateTests : IDisposable, ICreateActions, IMessageService
    {
        /// <summary>
        /// A fixed path, so the constructor first removes anything a previous run left behind.
        /// </summary>
        private const string Root = "/tmp/NetCimBootImageToolTests";
        /// <summary>
        /// Under Mono, the image's DEFAULT hive is this key in the emulated HKLM.
        /// </summary>
        private const string Hive = @"winpe-default\Keyboard Layout\Preload";
        // The OsdHandler folder as 032's build leaves it.
        private static readonly string OsdHandlerBuild = AppDomain.CurrentDomain.BaseDirectory.Replace(Path.Combine("tests", "Velvenor.NetCim6.BootImageTool.Tests"), "Velvenor.NetCim6.OsdHandler");
        /// <summary>
        /// These files are written into the current folder, each holding its own name, and the
        /// first test expects msvcr120.dll inside the image's System32.
        /// </summary>
        private static readonly string[] RuntimeFiles = { "msvcp120.dll", "msvcr120.dll" };
        /// <summary>
        /// Each prompt is recorded as the method name, a space and the path, and the second test
        /// compares against that format.
        /// </summary>
        private readonly List<string> messages = new List<string>();
        private readonly string output = Path.Combine(Root, "output");
        /// <summary>
        /// The same instance is registered in SimpleIoc, so Create can subscribe to the events of
        /// the service the view model uses.
        /// </summary>
        private readonly BootImageService service = new BootImageService();

        public CreateTests()
        {
            if (Directory.Exists(Root)) Directory.Delete(Root, true);
            string pe = Path.Combine(Root, "adk", "Windows Preinstallation Environment", "amd64");
            Write(Path.Combine(pe, "Media", "EFI", "Boot", "bootx64.efi"));
            Write(Path.Combine(pe, "Media", "bootmgr"));
            // The optional component cabs the create job expects in WinPE_OCs; only WinPE-WMI gets
            // an en-us language cab.
            foreach (var cab in new[] { "WinPE-WMI", "WinPE-NetFX", "WinPE-Scripting", "WinPE-PowerShell", "WinPE-DismCmdlets", "WinPE-StorageWMI", "WinPE-HTA" })
                Write(Path.Combine(pe, "WinPE_OCs", cab + ".cab"));
            Write(Path.Combine(pe, "WinPE_OCs", "en-us", "WinPE-WMI_en-us.cab"));
            Write(Path.Combine(Root, "adk", "Deployment Tools", "amd64", "Oscdimg", "efisys.bin"));
            Write(Path.Combine(Root, "adk", "Deployment Tools", "amd64", "Oscdimg", "etfsboot.com"));
            Write(Path.Combine(Root, "pxefiles", "Boot", "pxeboot.n12"));
            Write(Path.Combine(Root, "tools", "cmtrace.exe"));
            // Its text differs from the image's "shipped background", so the test can tell that
            // the tool replaced winpe.jpg.
            Write(Path.Combine(Root, "background.jpg"), "netCIM background");
            Write(Path.Combine(Root, "drivers", "nic", "nic.inf"));
            Write(Path.Combine(Root, "drivers", "nic", "nic.sys"));
            foreach (var file in Directory.GetFiles(OsdHandlerBuild, "*", SearchOption.AllDirectories))
            {
                // Keeps each file's path relative to the build folder by cutting off the build
                // folder's prefix and any leading separator.
                string copy = Path.Combine(Root, "osdhandler", file.Substring(OsdHandlerBuild.Length).TrimStart(Path.DirectorySeparatorChar));
                Directory.CreateDirectory(Path.GetDirectoryName(copy));
                File.Copy(file, copy);
            }

            // The WinPE image: its shipped background, its DEFAULT hive file and one edition, WindowsPE.
            string content = Path.Combine(Root, "image");
            Write(Path.Combine(content, "Windows", "System32", "winpe.jpg"), "shipped background");
            Write(Path.Combine(content, "Windows", "System32", "config", "DEFAULT"));
            Directory.CreateDirectory(Path.Combine(pe, "en-us"));
            // Captures the content folder as a single image named Microsoft Windows PE, with an
            // EDITIONID of WindowsPE.
            WimLib("capture", content, Path.Combine(pe, "en-us", "winpe.wim"), "Microsoft Windows PE", "--image-property", "WINDOWS/EDITIONID=WindowsPE");

            using (var key = Registry.LocalMachine.CreateSubKey(Hive))
            {
                // Two preloaded layouts, 0409 and 0407. The first test expects only "1=0000040C"
                // afterwards, which is the page's KeyboardLayoutID 0x40C written as eight hex
                // digits.
                key.SetValue("1", "00000409");
                key.SetValue("2", "00000407");
            }
            // The Windows variable the tool expands for the DISM log, as a start sets it.
            Environment.SetEnvironmentVariable("TEMP", Path.GetTempPath());
            // Under Mono the host's System folder is "", so the Visual C++ runtime is taken from the current folder.
            foreach (var file in RuntimeFiles) File.WriteAllText(file, file);

            // Clears any registrations left by an earlier test before this test's instances are
            // registered.
            SimpleIoc.Default.Reset();
            // Makes the common service locator resolve from SimpleIoc.
            CommonServiceLocator.ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);
            SimpleIoc.Default.Register<IConfigurationService, ConfigurationService>();
            SimpleIoc.Default.Register<IBootImageService>(() => service);
            // Prompts reach this test's IMessageService methods, so no dialog is shown.
            SimpleIoc.Default.Register<IMessageService>(() => this);
        }

        public void Dispose()
        {
            // With false, nothing is thrown if the key is already gone.
            Registry.LocalMachine.DeleteSubKeyTree("winpe-default", false);
            foreach (var file in RuntimeFiles) File.Delete(file);
            SimpleIoc.Default.Reset();
            Directory.Delete(Root, true);
        }

        private static void Write(string path, string text = "")
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
        }

        private static void WimLib(params string[] arguments)
        {
            // Quotes every argument, so paths and names containing spaces reach wimlib-imagex
            // whole.
            using (var process = Process.Start(new ProcessStartInfo("wimlib-imagex", string.Join(" ", arguments.Select(a => "\"" + a + "\""))) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                // Output is read to the end before WaitForExit, so a full output pipe cannot stall
                // the process.
                process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
        }

        private async Task<TaskCompletedEventArgs> Create(CreateViewModel viewModel)
        {
            var completed = new TaskCompletionSource<TaskCompletedEventArgs>();
            // Subscribed before Execute so that a completion raised during the call is not missed.
            service.BootImageTaskCompleted += (sender, e) => completed.TrySetResult(e);
            // Passes this test as the command parameter; it is the object that implements
            // ICreateActions.
            viewModel.CreateCommand.Execute(this);
            // Returns null if the completed event has not come within two minutes, so the caller's
            // first assert then fails.
            return await Task.WhenAny(completed.Task, Task.Delay(TimeSpan.FromMinutes(2))) == completed.Task ? completed.Task.Result : null;
        }

        private static CreateViewModel Page() => new CreateViewModel { OutputPath = Path.Combine(Root, "output"), DriversSourcePath = Path.Combine(Root, "drivers"), UserName = "NETCIM\\Deploy", KeyboardLayoutID = 0x40C };

        [Fact]
        public async Task TheCreatedImage_StartsOsdHandlerPointedAtTheServer()
        {
            var completed = await Create(Page());

            Assert.True(completed.Success, completed.ErrorMessage);
            // The paths are written with Windows separators and turned into '/' before they are
            // checked.
            foreach (var file in new[] { @"media\sources\boot.wim", @"media\EFI\Boot\bootx64.efi", @"fwfiles\efisys.bin", @"fwfiles\etfsboot.com", @"pxefiles\Boot\pxeboot.n12" })
                Assert.True(File.Exists(Path.Combine(output, file.Replace('\\', '/'))), file);
            // The mount folder must be left empty, which shows the image was unmounted.
            Assert.Empty(Directory.GetFileSystemEntries(Path.Combine(output, "mount")));

            string image = Path.Combine(Root, "applied");
            // Applies image 1 of the produced boot.wim, so its files can be read directly.
            WimLib("apply", Path.Combine(output, "media", "sources", "boot.wim"), "1", image);
            string windows = Path.Combine(image, "Windows");
            Assert.Equal(new[] { "[LaunchApps]", @"%SystemRoot%\netCIM\Bin\OsdHandler\OsdHandlerLauncher.exe" }, File.ReadAllLines(Path.Combine(windows, "System32", "Winpeshl.ini")));
            Assert.Equal("netCIM background", File.ReadAllText(Path.Combine(windows, "System32", "winpe.jpg")));
            // The database is expected in netCIM\Log, byte for byte, and the next line checks that
            // it is not also in the Bin folder.
            Assert.Equal(File.ReadAllBytes(Path.Combine(OsdHandlerBuild, "OsdHandler.sdf")), File.ReadAllBytes(Path.Combine(windows, "netCIM", "Log", "OsdHandler.sdf")));
            Assert.False(File.Exists(Path.Combine(windows, "netCIM", "Bin", "OsdHandler", "OsdHandler.sdf")));
            Assert.True(File.Exists(Path.Combine(windows, "netCIM", "Bin", "Tools", "cmtrace.exe")));
            Assert.True(File.Exists(Path.Combine(windows, "System32", "msvcr120.dll")));
            Assert.True(File.Exists(Path.Combine(windows, "System32", "DriverStore", "FileRepository", "nic.inf", "nic.sys")));

            // The server of the tool's client endpoint and the credential, as OsdHandler's section reads them.
            var config = ConfigurationManager.OpenMappedExeConfiguration(new ExeConfigurationFileMap { ExeConfigFilename = Path.Combine(windows, "netCIM", "Bin", "OsdHandler", "OsdHandler.exe.config") }, ConfigurationUserLevel.None);
            var section = (OsdHandlerSection)config.GetSection("osdHandler");
            Assert.Equal("127.0.0.1", section.NetCimServer.Address.HostName);
            Assert.Equal("Scripts", section.Scripts.Path);
            Assert.Equal("NETCIM\\Deploy", section.NetCimServer.Credential.UserName);
            // The password is the one GetSecurePassword returns, read back from the config written
            // into the image.
            Assert.Equal("Secret 1!", CryptoHelper.ConvertSecureStringToString(section.NetCimServer.Credential.SecurePassword));

            using (var key = Registry.LocalMachine.OpenSubKey(Hive))
                Assert.Equal(new[] { "1=0000040C" }, key.GetValueNames().Select(n => n + "=" + key.GetValue(n)));
        }

        [Fact]
        public async Task ANonEmptyOutputFolder_IsKeptWhenTheUserSaysNo_AndMissingDriversStopTheCreation()
        {
            Write(Path.Combine(output, "keep.txt"));
            var started = 0;
            service.BootImageTaskStarted += (sender, e) => started++;

            var page = Page();
            page.CreateCommand.Execute(this);
            // DeleteExistingFiles answers false, so creation stops at the non-empty output folder
            // and its file stays.
            Assert.Equal(new[] { "DeleteExistingFiles " + output }, messages);
            Assert.True(File.Exists(Path.Combine(output, "keep.txt")));

            // Emptying the output lets the second attempt get past the output check and reach the
            // drivers check.
            Directory.Delete(output, true);
            page.DriversSourcePath = Path.Combine(Root, "nodrivers");
            page.CreateCommand.Execute(this);
            Assert.Equal("DirectoryDoesNotExist " + page.DriversSourcePath, messages.Last());
            // Neither attempt started the service's task.
            Assert.Equal(0, started);
        }

        SecureString ICreateActions.GetSecurePassword()
        {
            var password = new SecureString();
            foreach (var c in "Secret 1!") password.AppendChar(c);
            return password;
        }

        /// <summary>
        /// Answers no, which keeps the existing files.
        /// </summary>
        bool IMessageService.DeleteExistingFiles(string path) { messages.Add("DeleteExistingFiles " + path); return false; }
        void IMessageService.DirectoryIsNotEmpty(string path) => messages.Add("DirectoryIsNotEmpty " + path);
        void IMessageService.DirectoryDoesNotExist(string path) => messages.Add("DirectoryDoesNotExist " + path);
        /// <summary>
        /// Answers yes whenever the tool asks about replacing an existing boot image.
        /// </summary>
        bool IMessageService.ReplaceExistingBootImage() => true;
    }
}
