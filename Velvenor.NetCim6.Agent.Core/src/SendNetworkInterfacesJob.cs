namespace Velvenor.NetCim6.Agent.Core
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net.Sockets;
    using System.Reflection;
    using System.Threading.Tasks;

    using log4net;

    using Velvenor.NetCim6.Common.HostManagement;

    using Quartz;

    /// <summary>
    /// Sends this machine's IPv4 adapter data to the server under its BIOS GUID. On any failure it
    /// replaces its own trigger with a single retry five minutes later.
    /// </summary>
    internal class SendNetworkInterfacesJob : IJob
    {
        public const string Name = "SendNetworkInterfacesJob";

        public const string BiosGuidParamName = "BiosGuidParamName";

        public const string ProxyFactoryParamName = "ProxyFactoryParamName";

        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public Task Execute(IJobExecutionContext context)
        {
            Log.Debug("Send network information to netCIM server.");

            try
            {
                // Both job data entries must exist with these types. A missing or wrong entry
                // throws here and leads to the retry path.
                var biosGuid = (Guid)context.JobDetail.JobDataMap.Get(BiosGuidParamName);
                var proxyFactory = (IProxyFactory)context.JobDetail.JobDataMap.Get(ProxyFactoryParamName);

                Log.Debug("Send infos to netCIM server.");

                proxyFactory
                    .CreateAgentRuntimeManagerProxy()
                    .SetNetworkInterfaces(biosGuid, GetNetworkInterfaces());

                Log.Debug("Sending network information to netCIM server completed successfully.");
            }
            catch (Exception exception)
            {
                Log.Warn("Error while sending network interface information. The job will be rescheduled.", exception);

                ReScheduleJob(context);
            }

            return Task.CompletedTask;
        }

        private void ReScheduleJob(IJobExecutionContext context)
        {
            try
            {
                // The key uses Name in the default group, so the job must have been scheduled
                // under exactly that key.
                var jobKey = new JobKey(Name);
                var jobDetail = context.Scheduler.GetJobDetail(jobKey).Result;

                // Deleting first frees the key, since scheduling a job whose key already exists
                // fails. It also drops the job's current triggers.
                context.Scheduler.DeleteJob(jobKey).Wait();

                // A one-shot trigger. Every failed run repeats this, so retries continue every
                // five minutes until a send succeeds.
                var trigger = TriggerBuilder
                    .Create()
                    .StartAt(DateBuilder.FutureDate(5, IntervalUnit.Minute))
                    .Build();

                context.Scheduler.ScheduleJob(jobDetail, trigger).Wait();
            }
            catch (Exception exception)
            {
                // If this fails after the delete, the job is gone until the service restarts.
                Log.Error("Reschedule SendNetworkInterfacesJob failed. Restart service to send information.", exception);
            }
        }

        private IEnumerable<NetworkInterfaceAttributes> GetNetworkInterfaces()
        {
            Log.Debug("Read adapter information.");

            // Get all adapters.
            var adapters = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();

            // Go through all adapters and collect needed information.
            var networkInterfaces = new List<NetworkInterfaceAttributes>();
            // Errors are caught per adapter, so one failing adapter is skipped and the rest are
            // still sent.
            foreach (var adapter in adapters)
            {
                try
                {
                    Log.DebugFormat("Inventory of adapter {0} started.", adapter.Name);

                    // Skip all adapters that do not support IPv4.
                    if (!adapter.Supports(System.Net.NetworkInformation.NetworkInterfaceComponent.IPv4))
                    {
                        Log.DebugFormat("Ignoring adapter {0} because it does not support IPv4.", adapter.Name);
                        continue;
                    }

                    var ipConfigurations = new List<IPConfiguration>();
                    foreach (var address in adapter.GetIPProperties().UnicastAddresses)
                    {
                        // Skip all IPv6 addresses.
                        if (address.Address.AddressFamily != AddressFamily.InterNetwork)
                        {
                            Log.DebugFormat("Ignoring IP configuration {0}.", address.Address);
                            continue;
                        }

                        // Skip all APIPA configurations.
                        if (address.Address.ToString().StartsWith("169.254."))
                        {
                            Log.DebugFormat("Ignoring IP configuration {0} because it uses APIPA.", address.Address);
                            continue;
                        }

                        // Get network configuration.
                        ipConfigurations.Add(
                            new IPConfiguration
                            {
                                Address = address.Address,
                                SubnetMask = address.IPv4Mask
                            });
                    }

                    // Get infos from network card.
                    networkInterfaces.Add(
                        new NetworkInterfaceAttributes
                        {
                            Name = adapter.Name,
                            Description = adapter.Description,
                            MacAddress = MacAddress.FromBytes(adapter.GetPhysicalAddress().GetAddressBytes()),
                            Configurations = ipConfigurations
                        });

                    Log.DebugFormat("Inventory of adapter {0} finished.", adapter.Name);
                }
                catch (Exception exception)
                {
                    Log.Error(string.Format("Inventory of adapter {0} failed.", adapter.Name), exception);
                }
            }

            Log.DebugFormat("Reading adapter information completed successfully. {0} Adapters found.", networkInterfaces.Count);

            return networkInterfaces;
        }
    }
}
