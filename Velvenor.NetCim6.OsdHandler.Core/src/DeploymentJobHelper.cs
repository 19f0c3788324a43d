/*
 * Collects the packages a deployment job needs, either for one sequence as plain references or for
 * the whole job as PackageReferenceItem records. Both methods walk the same parts of each
 * sequence: the driver collection, the client actions and the VirtualOS boot environment. Both
 * drop repeats with Distinct, which depends on PackageReference equality. The job-wide variant
 * also adds the boot image and marks VirtualOS packages with the versions requested for them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Velvenor.NetCim6.Common.HostRuntimeManagement;

namespace Velvenor.NetCim6.OsdHandler.Core {
    internal class DeploymentJobHelper: IDeploymentJobHelper {
        /// <summary>
        /// A sequenceID absent from the job yields an empty list, and SingleOrDefault throws
        /// InvalidOperationException if two sequences share the ID. A missing driver collection or
        /// action list is skipped, while the VirtualOS reference is added for every found sequence.
        /// </summary>
        public ICollection<PackageReference> ReadPackageReferences(DeploymentJob deploymentJob, int sequenceID) {
            if (deploymentJob == null) {
                throw new ArgumentNullException("deploymentJob");
            }

            var result = new List<PackageReference>();

            // Die Pakete für die Sequenz lesen.
            var sequence = deploymentJob.Sequences.SingleOrDefault(x => x.ID == sequenceID);
            if (sequence != null) {
                // Treiberpaket
                if (sequence.DriverCollection != null) {
                    result.Add(sequence.DriverCollection.PackageReference);
                }

                // Client-Aktionen
                if (sequence.Actions != null) {
                    foreach (var clientAction in sequence.Actions) {
                        result.Add(clientAction.PackageReference);
                    }
                }

                // Boot-Umgebung
                var vos = sequence.VirtualOS.PackageReference;
                result.Add(vos);
            }

            // Distinct wäre ausreichend, wenn die konkrete Implementierung von PackageReference
            // die GetHashCode() Methode richtig überschreibt (VirtualOS kann zwei mal die
            // gleiche Paket-ID haben, ist aber nicht gleich, weil die Revision verschieden ist)
            return result.Distinct().ToList();
        }

        public ICollection<PackageReferenceItem> ReadPackageReferenceItems(DeploymentJob deploymentJob) {
            if (deploymentJob == null) {
                throw new ArgumentNullException("deploymentJob");
            }

            // Liste mit den einzelnen Paketen zusammenstellen
            var packageReferences = new List<PackageReference>();
            //  VOS-Referenzen sammeln
            var tmpDict = new Dictionary<string, List<int>>();

            // Das BootImage-Paket
            if (deploymentJob.BootImage != null) {
                packageReferences.Add(deploymentJob.BootImage.PackageReference);
            }

            // Die Pakete für alle Sequenzen lesen.
            if (deploymentJob.Sequences != null) {
                foreach (var sequence in deploymentJob.Sequences) {
                    // Treiberpaket
                    if (sequence.DriverCollection != null) {
                        packageReferences.Add(sequence.DriverCollection.PackageReference);
                    }

                    // Client-Aktionen
                    if (sequence.Actions != null) {
                        foreach (var clientAction in sequence.Actions) {
                            packageReferences.Add(clientAction.PackageReference);
                        }
                    }

                    // Boot-Umgebung
                    var vos = sequence.VirtualOS.PackageReference;
                    var version = sequence.VirtualOS.PackageReference.Version;
                    // tmpDict maps each VirtualOS PackageID to the Version of every sequence using
                    // it, in sequence order and with repeats: sequences using package P at
                    // versions 3, 5 and 3 give P -> [3, 5, 3].
                    if (!tmpDict.ContainsKey(vos.PackageID)) {
                        tmpDict.Add(vos.PackageID, new List<int> { version });
                    } else {
                        tmpDict[vos.PackageID].Add(version);
                    }

                    packageReferences.Add(vos);
                }
            }

            // Alle Package-Referenzen in PackageReferenceItem konvertieren
            var result = new List<PackageReferenceItem>();
            // Each distinct reference becomes one item. IsVirtualOS is true for any reference
            // whose PackageID is a key in tmpDict. Such items receive the dictionary's list
            // itself, so items with the same PackageID but different revisions share one
            // TargetVersions instance; other items get a new empty list.
            foreach (var reference in packageReferences.Distinct().ToList()) {
                var packageReferenceItem = new PackageReferenceItem() {
                    PackageID = reference.PackageID,
                    Revision = reference.Revision,
                    IsVirtualOS = tmpDict.ContainsKey(reference.PackageID),
                    TargetVersions = tmpDict.ContainsKey(reference.PackageID) ? tmpDict[reference.PackageID] : new List<int>(),
                };

                result.Add(packageReferenceItem);
            }

            return result;
        }
    }
}
