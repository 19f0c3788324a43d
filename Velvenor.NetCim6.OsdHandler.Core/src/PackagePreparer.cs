/*
 * Brings the on-disk package folder in line with computed resource states before downloading.
 * Packages and resources in state Unknown are removed, and those in state New get directories
 * created. PreparePackages works in a fixed order: whole package folders are cleared and created
 * first, then the directories and files inside them are handled. Every path is built through
 * GetContainedPath, which refuses any package ID or resource path that would resolve outside its
 * base directory.
 */
namespace Velvenor.NetCim6.OsdHandler.Core
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using System.Reflection;

  using log4net;

  using Velvenor.NetCim6.Common.PackageManagement;

  internal class PackagePreparer : IPackagePreparer
  {
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    private readonly IFileSystemHelper fileSystemHelper;

    public PackagePreparer(IFileSystemHelper fileSystemHelper)
    {
      if (fileSystemHelper == null)
      {
        throw new ArgumentNullException("fileSystemHelper");
      }

      this.fileSystemHelper = fileSystemHelper;
    }

    public void PreparePackages(
      string packageDirectoryPath,
      IEnumerable<PackageReferenceState> packageReferenceStates,
      IEnumerable<PackageResourceState> packageResourceStates)
    {
      try
      {
        // Step 1 deletes the folders of packages in state Unknown, and only where those folders
        // exist. Packages in other states are left alone.
        foreach (var packageReferenceState in packageReferenceStates.Where(x => x.State == ResourceState.Unknown))
        {
          var packageDirectory = GetContainedPath(packageDirectoryPath, packageReferenceState.PackageReference.PackageID);
          if (this.fileSystemHelper.DirectoryExists(packageDirectory))
          {
            this.fileSystemHelper.DeleteDirectory(packageDirectory);
          }
        }

        // Step 2 creates folders for New packages before step 5 creates any resource directory
        // inside them.
        foreach (var packageReferenceState in packageReferenceStates.Where(x => x.State == ResourceState.New))
        {
          var packageDirectory = GetContainedPath(packageDirectoryPath, packageReferenceState.PackageReference.PackageID);
          this.fileSystemHelper.CreateDirectory(packageDirectory);
        }

        // Steps 3 and 4 remove Unknown directories and then Unknown files. Each resource path is
        // resolved under its package folder and checked for containment at both levels.
        foreach (var dirState in packageResourceStates.Where(x => x.ResourceInfo.Type == ResourceType.Directory && x.State == ResourceState.Unknown))
        {
          var dirPath = GetContainedPath(GetContainedPath(packageDirectoryPath, dirState.PackageReference.PackageID), dirState.ResourceInfo.Path);
          if (this.fileSystemHelper.DirectoryExists(dirPath))
          {
            this.fileSystemHelper.DeleteDirectory(dirPath);
          }
        }

        foreach (var fileState in packageResourceStates.Where(x => x.ResourceInfo.Type == ResourceType.File && x.State == ResourceState.Unknown))
        {
          var filePath = GetContainedPath(GetContainedPath(packageDirectoryPath, fileState.PackageReference.PackageID), fileState.ResourceInfo.Path);
          if (this.fileSystemHelper.FileExists(filePath))
          {
            this.fileSystemHelper.DeleteFile(filePath);
          }
        }

        // Step 5 creates the New resource directories last. Files are not created here.
        foreach (var dirState in packageResourceStates.Where(x => x.ResourceInfo.Type == ResourceType.Directory && x.State == ResourceState.New))
        {
          var dirPath = GetContainedPath(GetContainedPath(packageDirectoryPath, dirState.PackageReference.PackageID), dirState.ResourceInfo.Path);
          this.fileSystemHelper.CreateDirectory(dirPath);
        }
      }
      catch (Exception ex)
      {
        Log.Error("Prepare packages failed", ex);
        // throw; rethrows the same exception with its stack trace after logging it. Deletions
        // already done are not undone.
        throw;
      }
    }

    /// <summary>
    /// Combines the two paths and throws InvalidOperationException unless the full result lies
    /// strictly under basePath, compared ignoring case. Example: base D:\Pkgs with ..\x resolves to
    /// D:\x, which does not start with D:\Pkgs\, so it throws. The added trailing separator stops
    /// D:\Pkgs2 from counting as inside D:\Pkgs. A relativePath that resolves to basePath itself
    /// also throws. A rooted relativePath, which Path.Combine returns unchanged, is rejected the
    /// same way. An empty basePath means the current directory.
    /// </summary>
    private static string GetContainedPath(string basePath, string relativePath)
    {
      var path = Path.Combine(basePath, relativePath);
      var baseFullPath = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath)
        .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
      if (!Path.GetFullPath(path).StartsWith(baseFullPath, StringComparison.OrdinalIgnoreCase))
      {
        throw new InvalidOperationException(string.Format("Path '{0}' is not located inside '{1}'.", relativePath, basePath));
      }

      return path;
    }
  }
}
