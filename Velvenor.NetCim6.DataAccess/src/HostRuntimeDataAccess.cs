/*
 * Gathers in one read everything a host needs to deploy: the host group's boot settings plus a
 * config for each assigned sequence. Each config carries the sequence's virtual OS versions,
 * actions, variables and matching driver collection. GetDeploymentConfig loads the host, then maps
 * each assignment through CreateSequenceConfig on the same context, which also queries driver
 * collections directly. Failures other than NetCimDataAccessException are logged and wrapped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Velvenor.NetCim6.Common;
using Velvenor.NetCim6.Common.HostRuntimeManagement;
using Velvenor.NetCim6.Entities;

namespace Velvenor.NetCim6.DataAccess
{
    /// <summary>
    /// Reads what a host needs for its deployment, from its host group's sequence assignments.
    /// </summary>
    internal class HostRuntimeDataAccess : IHostRuntimeReader
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        public DeploymentConfig GetDeploymentConfig(int hostID)
        {
            Log.DebugFormat("Get deployment config of host '{0}'.", hostID);

            try
            {
                using (NetCimEntities context = EntitiesFactory.CreateNetCimEntities())
                {
                    // Everything below, including ToList over the sequences, runs inside the using
                    // block, so CreateSequenceConfig can still query the context before it is
                    // disposed.
                    Host host = context.Host.Find(hostID);
                    // A missing host throws with its ID in the message, and the first catch below
                    // rethrows it unwrapped.
                    if (host == null)
                    {
                        string message = string.Format("Host with id '{0}' does not exist.", hostID);
                        Log.Error(message);
                        throw new NetCimDataAccessException(message);
                    }

                    // Sequences follow the boot order of the host group's assignments.
                    return new DeploymentConfig
                    {
                        NativeBootEnabled = host.HostGroup.NativeBootEnabled,
                        BootMenuTimeout = host.HostGroup.BootMenuTimeout,
                        HostPasswordHash = host.HostGroup.HostPassword,
                        Sequences = host.HostGroup.DeploymentSequenceAssignment.OrderBy(x => x.BootOrder).Select(x => CreateSequenceConfig(x, host, context)).ToList()
                    };
                }
            }
            catch (NetCimDataAccessException)
            {
                throw;
            }
            catch (Exception ex)
            {
                Log.Error("Error while reading deployment config.", ex);
                throw new NetCimDataAccessException("Error while reading deployment config.", ex);
            }
        }

        /// <summary>
        /// Maps one assignment to its runtime config. The assignment gives host naming, recovery
        /// and data partition settings, the sequence gives its XML, actions and variables, and the
        /// sequence's target virtual OS version gives the OS data.
        /// </summary>
        private static DeploymentSequenceConfig CreateSequenceConfig(DeploymentSequenceAssignment assignment, Host host, NetCimEntities context)
        {
            DeploymentSequence sequence = assignment.DeploymentSequence;
            VirtualOSVersion targetVersion = sequence.VirtualOSVersion;
            VirtualOS virtualOS = targetVersion.VirtualOS;
            // The driver collection must match the host's hardware type and the virtual OS's
            // version and architecture. FirstOrDefault yields null when none matches, which leaves
            // DriverCollection null. The same three keys appear in IDriverCollectionReader's
            // existence check.
            DriverCollection driverCollection = context.DriverCollection.FirstOrDefault(x => x.HardwareTypeID == host.HardwareTypeID && x.OSVersion == virtualOS.OSVersion && x.OSArchitecture == virtualOS.OSArchitecture);

            // A blank drive letter means no data partition; otherwise only the first character is
            // used and a missing size becomes 0, so "E:" gives drive 'E'. The version list holds
            // every version of the virtual OS in version order, with only the sequence's target
            // flagged. Variables are keyed by name, so two variables with the same name make
            // ToDictionary throw. A null host value falls back to the variable's own value, while
            // host value "y" wins over own value "x".
            return new DeploymentSequenceConfig
            {
                ID = sequence.ID,
                Name = sequence.Name,
                AutoRecoveryEnabled = assignment.AutoRecoveryEnabled,
                HostName = HostBuilder.CreateHostSequenceName(assignment.HostNamePrefix, host.Name, assignment.HostNameSuffix),
                UnattendXml = sequence.UnattendXml,
                DataPartition = string.IsNullOrWhiteSpace(assignment.DataPartitionDriveLetter) ? null : new DataPartitionConfig
                {
                    DriveLetter = assignment.DataPartitionDriveLetter[0],
                    Size = assignment.DataPartitionSize ?? 0
                },
                VirtualOS = new VirtualOSConfig
                {
                    Name = virtualOS.Name,
                    OSVersion = (OSVersion)virtualOS.OSVersion,
                    OSArchitecture = (OSArchitecture)virtualOS.OSArchitecture,
                    TargetVersionModificationTime = targetVersion.ModifiedTime,
                    PackageReference = new VirtualOSPackageReference { PackageID = virtualOS.PackageID, Revision = virtualOS.Package.Revision, Version = targetVersion.Version },
                    VirtualOSVersionItems = virtualOS.VirtualOSVersion.OrderBy(x => x.Version).Select(x => new VirtualOSVersionItem
                    {
                        Version = x.Version,
                        ModificationTime = x.ModifiedTime,
                        IsTargetVersion = x.ID == targetVersion.ID
                    }).ToList()
                },
                Actions = sequence.ActionAssignment.OrderBy(x => x.SequenceOrder).Select(x => new DeploymentActionConfig
                {
                    Name = x.Action.Name,
                    PowerShellCodeBlock = x.Action.PowerShellCodeBlock,
                    RebootAfterExecution = x.Action.RebootAfterExecution,
                    PackageReference = new PackageReference { PackageID = x.Action.PackageID, Revision = x.Action.Package.Revision }
                }).ToList(),
                // A variable takes the host's value, else its own value or default option.
                Variables = sequence.Variable.OrderBy(x => x.SortOrder).ToDictionary(x => x.Name, x => VariableBuilder.CreateVariable(x,
                    x.VariableValue.Where(y => y.HostID == host.ID).Select(y => y.Value).FirstOrDefault() ?? x.Value).StringValue),
                DriverCollection = driverCollection == null ? null : new DriverCollectionConfig
                {
                    PackageReference = new PackageReference { PackageID = driverCollection.PackageID, Revision = driverCollection.Package.Revision }
                }
            };
        }
    }
}
