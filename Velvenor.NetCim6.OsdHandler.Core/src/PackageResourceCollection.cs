/*
 * Holds a list of package resources and answers which of them belong to given package references,
 * optionally only those at or above a size threshold. It also removes resources by equality. The
 * list is kept by reference, so removals also change the caller's list, and the lazy query results
 * reflect the list as it is when they are enumerated.
 */
namespace Velvenor.NetCim6.OsdHandler.Core
{
  using System;
  using System.Collections.Generic;
  using System.Linq;

  using Velvenor.NetCim6.Common.HostRuntimeManagement;

  internal class PackageResourceCollection
  {
    private readonly List<PackageResource> values;

    public PackageResourceCollection(List<PackageResource> packageResources)
    {
      if (packageResources == null)
      {
        throw new ArgumentNullException("packageResources");
      }

      this.values = packageResources;
    }

    public bool HasPackageResources
    {
      get
      {
        return this.values.Any();
      }
    }

    /// <summary>
    /// Matches resources to references with Join using the types' default equality, so a reference
    /// listed twice yields its resources twice. Resources with no size are excluded.
    /// </summary>
    public IEnumerable<PackageResource> ListPackageResources(IEnumerable<PackageReference> packageReferences, long minimumFileSize)
    {
      if (packageReferences == null)
      {
        throw new ArgumentNullException("packageReferences");
      }

      // minimumFileSize is in KiB: for example, 5 gives 5 * 1024 = 5120 bytes. The result is lazy
      // and is filtered when enumerated.
      var minimumFileSizeInBytes = minimumFileSize * (long)Math.Pow(2, 10);
      return packageReferences.Join(
        this.values,
        packageReference => packageReference,
        packageResource => packageResource.PackageReference,
        (packageReference, packageResource) => new { packageReference, packageResource }).Where(
          a => a.packageResource.ResourceInfo.Size.HasValue && a.packageResource.ResourceInfo.Size.Value >= minimumFileSizeInBytes).Select(
            a => a.packageResource);
    }

    public IEnumerable<PackageResource> ListPackageResources(IEnumerable<PackageReference> packageReferences)
    {
      if (packageReferences == null)
      {
        throw new ArgumentNullException("packageReferences");
      }

      return packageReferences.Join(
        this.values,
        packageReference => packageReference,
        packageResource => packageResource.PackageReference,
        (packageReference, packageResource) => packageResource);
    }

    /// <summary>
    /// Returns how many entries were removed. Every list entry equal to one in packageResources is
    /// removed, including duplicates.
    /// </summary>
    public int DeletePackageResources(IEnumerable<PackageResource> packageResources)
    {
      if (packageResources == null)
      {
        throw new ArgumentNullException("packageResources");
      }

      return this.values.RemoveAll(x => packageResources.Contains(x));
    }
  }
}
