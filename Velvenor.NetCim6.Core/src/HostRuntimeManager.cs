/*
 * Resolves the host that is booting or polling, by its BIOS GUID or numeric ID, and serves the
 * runtime data it needs from the shared host, job, boot image, content server and package
 * managers. GetHostJobData hands out the host's next job and moves a pending job to Running, and
 * CompleteHostJob later sets that Running job's final state. GetContentServerPackageMap splits
 * requested package revisions into those held, in Distributed state, on the host group's content
 * servers and those held nowhere. Calls to the managers are wrapped so that only NetCimException
 * leaves the class; other exceptions are logged first.
 */
namespace Velvenor.NetCim6.Core {
	using log4net;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reflection;
	using Velvenor.NetCim6.Common;
	using Velvenor.NetCim6.Common.HostGroupManagement;
	using Velvenor.NetCim6.Common.HostManagement;
	using Velvenor.NetCim6.Common.HostJobManagement;
	using Velvenor.NetCim6.Common.ContentServerManagement;
	using Velvenor.NetCim6.Common.BootImageManagement;
	using Velvenor.NetCim6.Common.PackageManagement;
	
	using Velvenor.NetCim6.Common.HostRuntimeManagement;
	using Velvenor.NetCim6.DataAccess;
	
	using HostGroup = Velvenor.NetCim6.Common.HostGroupManagement.HostGroup;
	using Host = Velvenor.NetCim6.Common.HostManagement.Host;
	using HostJob = Velvenor.NetCim6.Common.HostJobManagement.HostJob;
	using ContentServer = Velvenor.NetCim6.Common.ContentServerManagement.ContentServer;
	using BootImage = Velvenor.NetCim6.Common.BootImageManagement.BootImage;
	using DistributedPackage = Velvenor.NetCim6.Common.PackageManagement.DistributedPackage;
	
	internal class HostRuntimeManager : IHostRuntimeManager {
		
		/// <summary>
		/// Logger named after this class, shared by all instances and used only before wrapping a
		/// non-NetCimException.
		/// </summary>
		private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		
		private readonly IHostManager hostManager;
		
		private readonly IHostGroupManager hostGroupManager;

		/// <summary>
		/// Job lister and state updater, used both to hand out jobs and to complete them.
		/// </summary>
		private readonly IInternalHostJobManager hostJobManager;
		
		private readonly IBootImageManager bootImageManager;
		
		private readonly IContentServerManager contentServerManager;
		
		private readonly IPackageDistributionManager packageDistributionManager;		
		
		private readonly IHostRuntimeReader hostRuntimeReader;
				
		private readonly IAgentRuntimeManager agentRuntimeManager;
		
		/// <summary>
		/// Supplies the multicast settings copied into deployment jobs when multicast is enabled.
		/// </summary>
		private readonly IGlobalConfig globalConfig;
		
		public HostRuntimeManager(
			IHostManager hostManager,
			IHostGroupManager hostGroupManager,
			IInternalHostJobManager hostJobManager,
			IBootImageManager bootImageManager,
			IContentServerManager contentServerManager,
			IPackageDistributionManager packageDistributionManager,
			IAgentRuntimeManager agentRuntimeManager,
			IHostRuntimeReader hostRuntimeReader,
			IGlobalConfig globalConfig) {
			// All nine dependencies are required; a null one fails construction with
			// ArgumentNullException naming the parameter.
			if (null == hostManager) throw new ArgumentNullException("hostManager");
			if (null == hostGroupManager) throw new ArgumentNullException("hostGroupManager");
			if (null == hostJobManager) throw new ArgumentNullException("hostJobManager");
			if (null == bootImageManager) throw new ArgumentNullException("bootImageManager");
			if (null == contentServerManager) throw new ArgumentNullException("contentServerManager");
			if (null == packageDistributionManager) throw new ArgumentNullException("packageDistributionManager");
			if (null == agentRuntimeManager) throw new ArgumentNullException("agentRuntimeManager");
			if (null == hostRuntimeReader) throw new ArgumentNullException("hostRuntimeReader");
			if (null == globalConfig) throw new ArgumentNullException("globalConfig");
			
			this.hostManager = hostManager;
			this.hostGroupManager = hostGroupManager;
			this.hostJobManager = hostJobManager;
			this.bootImageManager = bootImageManager;
			this.contentServerManager = contentServerManager;
			this.packageDistributionManager = packageDistributionManager;
			this.agentRuntimeManager = agentRuntimeManager;
			this.hostRuntimeReader = hostRuntimeReader;
			this.globalConfig = globalConfig;
		}
		
		/// <summary>
		/// Pure delegation; boot parameters come from the agent runtime manager without a host
		/// lookup here.
		/// </summary>
		public HostBootParams GetHostBootParams(Guid biosGuid) {
			return this.agentRuntimeManager.GetHostBootParams(biosGuid);
		}		
		
		/// <summary>
		/// JobAlreadyRunning stays null when no host matches the GUID or the host has no eligible
		/// job, so callers can tell "nothing to do" from "resumed" (true) and "just started"
		/// (false).
		/// </summary>
		public HostJobData GetHostJobData(Guid biosGuid) {
			Host host = this.FindHostByBiosGuid(biosGuid);
			bool? jobAlreadyRunning = null;
			AbstractJob job = null;			
			if (null != host) {
				try {
					// The state flags are OR-ed so one query returns both Running and Pending
					// jobs, and AvailableTimeTo keeps out jobs not yet available at the current
					// UTC time.
					HostJobFilter filter = new HostJobFilter {
						HostID = host.ID,
						AvailableTimeTo = DateTime.UtcNow,
						State = HostJobState.Running | HostJobState.Pending
					};
					ListResult<HostJob> list = this.hostJobManager.ListHostJobs(filter, null);
					if (list.NumItemsFiltered > 0) {
						// A running job comes first. Otherwise the oldest pending one by creation
						// time is handed out.
						HostJob firstHostJob = list.Items.OrderBy(x => x.State != HostJobState.Running).ThenBy(x => x.CreationTime).FirstOrDefault();
						// The job data is built before any state change, so if building it throws,
						// the pending job stays Pending.
						job = this.CreateHostJobData(host, firstHostJob);
						bool jobRunning = firstHostJob.State == HostJobState.Running;
						// Example: no Running job and Pending jobs created at 09:00 and 10:00; the
						// 09:00 job is chosen, set to Running, the host's config-changed flag is
						// cleared, and JobAlreadyRunning is false.
						if (!jobRunning) {
							this.hostJobManager.UpdateHostJobState(firstHostJob.ID, HostJobState.Running);
							this.hostManager.ResetConfigChangedFlag(new int[] { host.ID });
						}
						// A job of an unhandled type still gets this flag and still moves to
						// Running, even though Job is null.
						jobAlreadyRunning = jobRunning;
					}
				} catch (NetCimException) {
					throw;
				} catch (Exception ex) {
					Log.Error("Get pending host job failed", ex);
					throw new NetCimException("Get pending host job failed", ex);
				}
			}
			return new HostJobData {
				HostID = null == host? null as int? : host.ID,
				JobAlreadyRunning = jobAlreadyRunning,
				Job = job
			};
		}
		
		/// <summary>
		/// Only one Running job per host is expected; if several match, the first returned is the
		/// one updated.
		/// </summary>
		public void CompleteHostJob(int hostID, HostJobState hostJobState) {
			HostJob hostJob = null;
			try {
				HostJobFilter filter = new HostJobFilter {
					HostID = hostID,
					State = HostJobState.Running
				};
				hostJob = this.hostJobManager.ListHostJobs(filter, null).Items.FirstOrDefault();
				if (null != hostJob) {
					this.hostJobManager.UpdateHostJobState(hostJob.ID, hostJobState);
				} else {
					// Raised when the host has no Running job, for example when completion is
					// reported twice or the job was never handed out by GetHostJobData.
					throw new NetCimBusinessException("NoHostJobFound");
				}
			} catch (NetCimException) {
				throw;
			} catch (Exception ex) {
				Log.Error("Complete host job failed", ex);
				throw new NetCimException("Complete host job failed", ex);
			}
		}

		/// <summary>
		/// Asks for one package revision and returns only the content servers holding it; packages
		/// held by no server are dropped from this result.
		/// </summary>
		public System.Collections.Generic.ICollection<ContentServer> ListAvailableContentServers(int hostID, string packageID, int revision) {
			Host host = this.FindHostByID(hostID);
			PackageReference packageReference = new PackageReference {
				PackageID = packageID,
				Revision = revision
			};				
			return this.GetContentServerPackageMap(host, new PackageReference[] { packageReference }).ContentServers.Keys;
		}
		
		public ContentServerPackageMap GetContentServerPackageMap(Guid biosGuid, params PackageReference[] packageReferences) {
			Host host = this.FindHostByBiosGuid(biosGuid);
			return this.GetContentServerPackageMap(host, packageReferences);
		}
		
		/// <summary>
		/// Example: the group lists servers 1 and 2, package A is Distributed on both and B on
		/// neither; the map becomes {1: [A], 2: [A]} and NotAllocatedPackages is [B].
		/// </summary>
		private ContentServerPackageMap GetContentServerPackageMap(Host host, params PackageReference[] packageReferences) {
			try {
				ContentServerFilter filter = new ContentServerFilter {
					HostGroupID = host.HostGroupID
				};
				ListResult<ContentServer> contentServers = this.contentServerManager.ListContentServers(filter, null);
				Dictionary<int, List<PackageReference>> contentServerMap = new Dictionary<int, List<PackageReference>>();
				List<PackageReference> notAllocatedPackageReferences = new List<PackageReference>();
				// A null reference array yields an empty map and an empty not-allocated list.
				if (null != packageReferences) {
					if (contentServers.Items.Any()) {
						// Keys are seeded from the group's own ContentServerIDs, so each server ID
						// returned by the distribution query must be one of them or the indexer
						// below throws, which ends up wrapped as NetCimException.
						this.hostGroupManager.GetHostGroup(host.HostGroupID).ContentServerIDs.ToList().ForEach(x => contentServerMap.Add(x, new List<PackageReference>()));
						List<int> contentServerIDs = contentServers.Items.Select(x => x.ID).ToList();
						foreach (PackageReference packageReference in packageReferences) {
							DistributedPackageFilter packageDistributionFilter = new DistributedPackageFilter {
								ContentServerIDs = contentServerIDs,
								PackageIDs = new string[] { packageReference.PackageID },
								Revision = packageReference.Revision,
								State = PackageDistributionState.Distributed
							};
							// One query per package reference, limited to this group's servers and
							// to the Distributed state, so copies still in progress do not count.
							List<int> foundContentServerIDs = this.packageDistributionManager.ListDistributedPackages(packageDistributionFilter, null).Items.Select(x => x.ContentServerID).ToList();
							if (foundContentServerIDs.Any()) {
								foundContentServerIDs.ForEach(x => contentServerMap[x].Add(packageReference));
							} else {
								notAllocatedPackageReferences.Add(packageReference);
							}
						}						
					} else {
						// With no content servers in the group, every requested package is
						// reported as not allocated.
						packageReferences.ToList().ForEach(x => notAllocatedPackageReferences.Add(x));
					}
				}
				// Servers with no matched packages are removed, and the join swaps each remaining
				// ID for its ContentServer object; an ID absent from the listed servers is
				// silently dropped.
				Dictionary<ContentServer, List<PackageReference>> result = contentServerMap.
					Where(x => x.Value.Any()).
					Join(contentServers.Items, a => a.Key, b => b.ID, (a, b) => new KeyValuePair<ContentServer, List<PackageReference>>(b, a.Value)).
					ToDictionary(x => x.Key, y => y.Value);
				
				return new ContentServerPackageMap {
					ContentServers = result,
					NotAllocatedPackages = notAllocatedPackageReferences
				};
			} catch (NetCimException) {
				throw;
			} catch (Exception ex) {
				Log.Error("List available content servers failed", ex);
				throw new NetCimException("List available content servers failed", ex);
			}	
		}
		
		/// <summary>
		/// Pure delegation; null is whatever the job manager returns for an unknown job.
		/// </summary>
		public HostJobState? GetHostJobState(int hostJobID) {
			return this.hostJobManager.GetHostJobState(hostJobID);
		}
		
		/// <summary>
		/// Turns a stored job into the payload sent to the host; any type other than Deployment or
		/// RapidRecovery yields null.
		/// </summary>
		private AbstractJob CreateHostJobData(Host host, HostJob hostJob) {
			switch (hostJob.Type) {
				case HostJobType.Deployment:
					
					DeploymentConfig deploymentConfig = this.hostRuntimeReader.GetDeploymentConfig(host.ID);
					
					// Only the first boot image flagged as default is used; with none, BootImage
					// stays null in the deployment job.
					BootImage bootImage = this.bootImageManager.ListBootImages(new BootImageFilter { IsDefault = true }, null).Items.FirstOrDefault();
					BootImageConfig bootImageConfig = null;
					if (null != bootImage) {
						bootImageConfig = new BootImageConfig {
							PackageReference = new PackageReference {
								PackageID = bootImage.Package.ID,
								Revision = bootImage.Package.Revision
							}
						};
					}
					
					bool multicastEnabled = hostJob.MulticastEnabled;
					MulticastConfig multicastConfig = null;
					// Multicast settings are read from global config only for multicast jobs;
					// otherwise MulticastConfig stays null.
					if (multicastEnabled) {
						multicastConfig = new MulticastConfig {
							CommandPort = this.globalConfig.MulticastCommandPort,			
							ConnectionTimeout = this.globalConfig.MulticastConnectionTimeout,
							RetransmissionLimit = this.globalConfig.MulticastRetransmissionLimit,
							MinimumFileSize = this.globalConfig.MulticastMinimumFileSize
						};
					}
					
					return new DeploymentJob {
						HostID = host.ID,
						HostName = host.Name,
						HostGroupName = host.HostGroupName,
						JobID = hostJob.ID,
						JobName = hostJob.Name,
						Shutdown = hostJob.Shutdown,
						Rebuild = hostJob.Rebuild,
						MulticastEnabled = multicastEnabled,
						MulticastConfig = multicastConfig,
						NativeBootEnabled = deploymentConfig.NativeBootEnabled,
						BootMenuTimeout = deploymentConfig.BootMenuTimeout,
						HostPasswordHash = deploymentConfig.HostPasswordHash,
						Sequences = deploymentConfig.Sequences,
						BootImage = bootImageConfig
					};
				case HostJobType.RapidRecovery:
					return new RapidRecoveryJob {
						HostID = host.ID,
						HostName = host.Name,
						HostGroupName = host.HostGroupName,
						JobID = hostJob.ID,
						JobName = hostJob.Name,
						DeploymentSequenceIDs = hostJob.DeploymentSequencesToRecover,
						Shutdown = hostJob.Shutdown
					};
				default:
					return null;
			}
		}
		
		private Host FindHostByID(int hostID) {
			try {
				// Exceptions other than NetCimException are logged with the requested ID and
				// wrapped.
				return this.hostManager.GetHost(hostID);
			} catch (NetCimException) {
				throw;
			} catch (Exception ex) {
				string message = string.Format("Find host by ID '{0}' failed", hostID);
				Log.Error(message, ex);
				throw new NetCimException(message, ex);
			}
		}				
		
		private Host FindHostByBiosGuid(Guid biosGuid) {
			try {
				// The GUID is matched in its default string form, lowercase digits in hyphenated
				// groups.
				HostFilter filter = new HostFilter {
					BiosGuid = biosGuid.ToString()
				};
				// FirstOrDefault returns null when no host has this GUID, which callers must
				// handle.
				return this.hostManager.ListHosts(filter, null).Items.FirstOrDefault();
			} catch (NetCimException) {
				throw;
			} catch (Exception ex) {
				string message = string.Format("Find host by biosGuid '{0}' failed", biosGuid);
				Log.Error(message, ex);
				throw new NetCimException(message, ex);
			}
		}					
	}
}
