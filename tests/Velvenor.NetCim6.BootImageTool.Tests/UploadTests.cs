using System;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Velvenor.NetCim6.BootImage.BootImageTool.Model;
using Velvenor.NetCim6.BootImage.BootImageTool.Service;
using Velvenor.NetCim6.Client;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Tests;
using Xunit;

// Mono finds the contract of a "*" client endpoint by name in the loaded assemblies, in load order, reading all types
// of each; Core's WIF-based classes and the tool's WPF classes can't be read under Mono. These forwarders answer first.
[assembly: TypeForwardedTo(typeof(IWcfNetCimServer))]
[assembly: TypeForwardedTo(typeof(IWcfNetCimServerPublic))]

namespace Velvenor.NetCim6.BootImageTool.Tests
{
    /// <summary>
    /// The upload job: the tool's UploadService against the server's services hosted over loopback (App.config).
    /// </summary>
    [Trait("Category", "Database")]
    public sealed class UploadTests : HostedServer
    {
        private static async Task<TaskCompletedEventArgs> Upload(string folder)
        {
            var service = new UploadService();
            TaskCompletedEventArgs completed = null;
            service.UploadTaskCompleted += (sender, e) => completed = e;
            await service.UploadBootImage(folder);
            return completed;
        }

        private string BootImageFolder(string name, string file)
        {
            string folder = Path.Combine(db.Folder, name);
            Directory.CreateDirectory(Path.Combine(folder, "media", "sources"));
            File.WriteAllText(Path.Combine(folder, "media", "sources", file), name);
            return folder;
        }

        [Fact]
        public async Task AnUploadBecomesTheDefaultBootImage_AndTheNextReplacesItsFiles()
        {
            Serve();
            Assert.False(new UploadService().DefaultBootImageExists());

            Assert.True((await Upload(BootImageFolder("first", "boot.wim"))).Success);

            Assert.True(new UploadService().DefaultBootImageExists());
            using (var proxy = new NetCimServerProxy())
            {
                var bootImage = proxy.BootImageManager.ListBootImages().Items.Single();
                Assert.True(bootImage.IsDefault);
                string packagePath = proxy.PackageManager.GetPackageSourcePath(bootImage.Package.ID);
                Assert.Equal("first", File.ReadAllText(Path.Combine(packagePath, "media", "sources", "boot.wim")));
                int revision = proxy.PackageManager.GetPackage(bootImage.Package.ID).Revision;

                // With the default present, the view model asks to replace it, and the upload replaces its package's files.
                Assert.True((await Upload(BootImageFolder("second", "boot2.wim"))).Success);

                var replaced = proxy.BootImageManager.ListBootImages().Items.Single();
                Assert.Equal(bootImage.ID, replaced.ID);
                Assert.Equal(new[] { "boot2.wim" }, Directory.GetFiles(Path.Combine(packagePath, "media", "sources")).Select(Path.GetFileName));
                Assert.True(proxy.PackageManager.GetPackage(bootImage.Package.ID).Revision > revision);
            }
        }

        [Fact]
        public async Task AnUploadOfAMissingFolder_ReportsTheFailure_AndAddsNoBootImage()
        {
            Serve();

            var completed = await Upload(Path.Combine(db.Folder, "missing"));

            Assert.False(completed.Success);
            Assert.Equal("Unexpected error.", completed.ErrorReason);
            Assert.False(new UploadService().DefaultBootImageExists());
        }
    }
}
