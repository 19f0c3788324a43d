/*
 * Holds a content server name and a local package root, both required to be non-empty. From these
 * it builds a DownloadDefinition for each package resource, giving the matching server and local
 * paths. After a file is written, CompleteDownload accepts it only if its length matches the
 * expected size, and only then sets its last write time. Errors in these file checks are logged
 * and returned as false rather than thrown.
 */
using System;
using System.IO;
using System.Reflection;
using Velvenor.NetCim6.OsdHandler.BufferedLogging;

namespace Velvenor.NetCim6.OsdHandler.Core
{
   internal abstract class DownloadClient : IDisposable
   {
      private const string ContentServerDirectory = "netCimContent";

      /// <summary>
      /// One logger for the declaring type, shared by all instances and derived classes.
      /// </summary>
      private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

      private bool disposed;

      /// <summary>
      /// The null check runs first so a null argument raises ArgumentNullException, which leaves
      /// the IsNullOrEmpty check to catch only the empty string.
      /// </summary>
      protected DownloadClient(string contentServerName, string packageRootPath)
      {
         if (contentServerName == null)
         {
            throw new ArgumentNullException("contentServerName");
         }
         if (string.IsNullOrEmpty(contentServerName))
         {
            throw new ArgumentException("contentServerName");
         }

         if (packageRootPath == null)
         {
            throw new ArgumentNullException("packageRootPath");
         }
         if (string.IsNullOrEmpty(packageRootPath))
         {
            throw new ArgumentException("packageRootPath");
         }

         this.ContentServerName = contentServerName;
         this.PackageRootPath = packageRootPath;
      }

      protected string ContentServerName { get; private set; }

      protected string PackageRootPath { get; private set; }

      public void Dispose()
      {
         this.Dispose(true);
         GC.SuppressFinalize(this);
      }

      /// <summary>
      /// The flag makes a second call return at once, so repeated Dispose calls are no-ops; derived
      /// classes override this to release their own resources.
      /// </summary>
      protected virtual void Dispose(bool disposing)
      {
         if (this.disposed)
         {
            return;
         }
         this.disposed = true;
      }

      /// <summary>
      /// Any error while reading the length, such as a missing file, is logged and returns false,
      /// so the caller sees it as a size mismatch.
      /// </summary>
      private bool IsFileSizeCorrect(string path, long expectedSize)
      {
         var result = false;
         try
         {
            result = new FileInfo(path).Length == expectedSize;
         }
         catch (Exception exception)
         {
            var message = string.Format("Error while determine size of file '{0}'", path);
            Log.Error(message, exception);
         }

         return result;
      }

      private bool SetLastWriteTime(string path, DateTime lastWriteTime)
      {
         var result = true;
         try
         {
            // The value is applied as UTC, so callers must pass a UTC time for the stamp to be
            // correct.
            File.SetLastWriteTimeUtc(path, lastWriteTime);
         }
         catch (Exception exception)
         {
            result = false;
            var message = string.Format("Error while determine size of file '{0}'", path);
            Log.Error(message, exception);
         }

         return result;
      }

      /// <summary>
      /// The &amp;&amp; short-circuits, so the write time is set only when the size matches; a
      /// truncated file keeps the time it was written.
      /// </summary>
      protected bool CompleteDownload(string path, long expectedSize, DateTime lastWriteTime)
      {
         return
            this.IsFileSizeCorrect(path, expectedSize) &&
            this.SetLastWriteTime(path, lastWriteTime);
      }

      protected class DownloadDefinition
      {
         public DownloadDefinition(PackageResource resource, string contentServerName, string packageRootPath)
         {
            if (resource == null)
            {
               throw new ArgumentNullException("resource");
            }

            if (contentServerName == null)
            {
               throw new ArgumentNullException("contentServerName");
            }
            if (string.IsNullOrEmpty(contentServerName))
            {
               throw new ArgumentException("contentServerName");
            }

            if (packageRootPath == null)
            {
               throw new ArgumentNullException("packageRootPath");
            }
            if (string.IsNullOrEmpty(packageRootPath))
            {
               throw new ArgumentException("packageRootPath");
            }

            // Example: package "ABC", revision 3 and path "bin/a.dll" give "ABC_3/bin/a.dll"; with
            // server "srv" the absolute source is "srv/netCimContent/ABC_3/bin/a.dll", with
            // separators turned to '/'.
            this.SourceFilePathRelative = string.Format("{0}_{1}/{2}", resource.PackageReference.PackageID, resource.PackageReference.Revision, resource.ResourceInfo.Path);
            this.SourceFilePathAbsolute = Path.Combine(contentServerName, ContentServerDirectory, this.SourceFilePathRelative).Replace(Path.DirectorySeparatorChar, '/');
            // The local path uses the package ID without the revision, so every revision of a
            // package lands in the same folder.
            this.DestinationFilePathRelative = Path.Combine(resource.PackageReference.PackageID, resource.ResourceInfo.Path);
            this.DestinationFilePathAbsolute = Path.Combine(packageRootPath, this.DestinationFilePathRelative);

            // Rejects a resource whose package ID or path resolves outside the package root, for
            // example through ".." segments.
            if (!IsInsideDirectory(this.DestinationFilePathAbsolute, packageRootPath))
            {
               throw new ArgumentException("resource");
            }
         }

         private static bool IsInsideDirectory(string path, string baseDirectory)
         {
            var basePath = Path.GetFullPath(baseDirectory);
            // The trailing separator keeps a sibling such as "C:\pkgs2" from matching the base
            // "C:\pkgs" as a plain prefix.
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
               basePath += Path.DirectorySeparatorChar;
            }

            // Both paths are made absolute before an ordinal, case-insensitive prefix comparison.
            return Path.GetFullPath(path).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
         }

         public string SourceFilePathRelative { get; private set; }

         public string SourceFilePathAbsolute { get; private set; }

         public string DestinationFilePathRelative { get; private set; }

         public string DestinationFilePathAbsolute { get; private set; }
      }
   }
}
