using log4net;
using Velvenor.NetCim6.Client;
using Velvenor.NetCim6.Common;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Velvenor.NetCim6.Pxe.BootScript
{
    public class BootScriptParameterProvider
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public const string ParamContentServerRootPath = "CSROOTPATH";
        public const string ParamBootScriptName = "BOOTSCRIPTNAME";
        public const string ParamPackageID = "PACKAGEID";
        public const string ParamPackageRevision = "PACKAGEREVISION";
        public const string ParamSMBiosGuid = "SMBIOSGUID";

        public IDictionary<string, string> GetParametersByJob(string contentServerRootPath, Guid smBiosGuid, string architecture)
        {
            if (Log.IsDebugEnabled) { Log.Debug("Request parameters:"); }
            if (Log.IsDebugEnabled) { Log.DebugFormat("contentServerRootPath: \"{0}\".", contentServerRootPath); }
            if (Log.IsDebugEnabled) { Log.DebugFormat("smBiosGuid: \"{0}\".", smBiosGuid); }
            if (Log.IsDebugEnabled) { Log.DebugFormat("architecture: \"{0}\".", architecture); }

            Dictionary<string, string> bootScriptParameters = new Dictionary<string, string>();

            string bootScriptName = string.Empty;
            string packageID = string.Empty;
            int packageRevision = 0;

            if(smBiosGuid == Guid.Empty)
            {
                bootScriptName = "abort";
                Log.Error("Required parameter SMBIOS GUID is missing.");
            }
            else
            {
                try
                {
                    using (var proxy = new NetCimServerProxy())
                    {
                        Common.HostRuntimeManagement.HostBootParams hostBootParams = null;

                        try
                        {
                            hostBootParams = proxy.HostRuntimeManager.GetHostBootParams(smBiosGuid);
                        }
                        catch (NetCimException nex)
                        {
                            bootScriptName = "abort";
                            Log.Error("Failed to get boot parameters for host.", nex);
                        }

                        if (hostBootParams != null)
                        {
                            if (Log.IsDebugEnabled)
                            {
                                if (hostBootParams.DefaultBootImage != null)
                                {
                                    Log.DebugFormat("hostBootParams.DefaultBootImage.ID: \"{0}\".", hostBootParams.DefaultBootImage.ID);
                                    Log.DebugFormat("hostBootParams.DefaultBootImage.Name: \"{0}\".", hostBootParams.DefaultBootImage.Name);
                                    Log.DebugFormat("hostBootParams.DefaultBootImage.IsDefault: \"{0}\".", hostBootParams.DefaultBootImage.IsDefault);
                                    Log.DebugFormat("hostBootParams.DefaultBootImage.Package.ID: \"{0}\".", hostBootParams.DefaultBootImage.Package.ID);
                                    Log.DebugFormat("hostBootParams.DefaultBootImage.Package.Revision: \"{0}\".", hostBootParams.DefaultBootImage.Package.Revision);
                                }
                                else
                                {
                                    Log.Debug("hostBootParams.DefaultBootImage: \"null\".");
                                }
                                if (hostBootParams.Host != null)
                                {
                                    Log.DebugFormat("hostBootParams.Host.ID: \"{0}\".", hostBootParams.Host.ID);
                                    Log.DebugFormat("hostBootParams.Host.Name: \"{0}\".", hostBootParams.Host.Name);
                                    Log.DebugFormat("hostBootParams.Host.BiosGuid: \"{0}\".", hostBootParams.Host.BiosGuid);
                                }
                                else
                                {
                                    Log.Debug("hostBootParams.Host: \"null\".");
                                }
                                Log.DebugFormat("hostBootParams.JobStatus: \"{0}\".", hostBootParams.JobStatus);
                            }

                            if (hostBootParams.DefaultBootImage == null)
                            {
                                bootScriptName = "abortNoBootImage";
                                Log.Error("No default boot image found.");
                            }
                            else if (hostBootParams.Host == null)
                            {
                                bootScriptName = "unknown";
                                packageID = hostBootParams.DefaultBootImage.Package.ID;
                                packageRevision = hostBootParams.DefaultBootImage.Package.Revision;
                                Log.Info("Found no host that matches the SMBIOS GUID.");
                            }
                            else
                            {
                                packageID = hostBootParams.DefaultBootImage.Package.ID;
                                packageRevision = hostBootParams.DefaultBootImage.Package.Revision;
                                Log.Info("Found host that matches the SMBIOS GUID.");

                                Log.Debug("Determining boot script name by job status.");
                                switch (hostBootParams.JobStatus)
                                {
                                    case Common.HostRuntimeManagement.JobStatus.Pending:
                                    case Common.HostRuntimeManagement.JobStatus.Running:
                                        bootScriptName = "boot";
                                        break;
                                    case Common.HostRuntimeManagement.JobStatus.NoJobs:
                                        bootScriptName = "noJob";
                                        break;
                                    case Common.HostRuntimeManagement.JobStatus.Cancel:
                                        bootScriptName = "abortRunningJob";
                                        break;
                                    default:
                                        bootScriptName = "abort";
                                        Log.ErrorFormat("Unknown job status \"{0}\".", hostBootParams.JobStatus);
                                        break;
                                }
                            }
                        }
                        else
                        {
                            bootScriptName = "abort";
                            Log.Error("Received empty boot parameters for host.");
                        }
                    }
                }
                catch (NetCimException nex)
                {
                    bootScriptName = "abort";
                    Log.Error("Failed to initiate NetCimProxy.", nex);
                }
            }
            
            bootScriptParameters.Add(ParamBootScriptName, bootScriptName);
            bootScriptParameters.Add(ParamPackageID, packageID);
            bootScriptParameters.Add(ParamPackageRevision, packageRevision.ToString());
            bootScriptParameters.Add(ParamContentServerRootPath, contentServerRootPath);
            bootScriptParameters.Add(ParamSMBiosGuid, smBiosGuid.ToString());

            if (Log.IsDebugEnabled)
            {
                Log.Debug("Boot script parameters:");
                foreach (KeyValuePair<string, string> param in bootScriptParameters)
                {
                    Log.DebugFormat("{0}: \"{1}\".", param.Key, param.Value);
                }
            }

            return bootScriptParameters;
        }

        public IDictionary<string, string> GetParametersByUuid(string contentServerRootPath, Guid smBiosGuid, string architecture)
        {
            Dictionary<string, string> bootScriptParameters = new Dictionary<string, string>();

            string bootScriptName = smBiosGuid.ToString();
            bootScriptParameters.Add(ParamBootScriptName, bootScriptName);
            bootScriptParameters.Add(ParamContentServerRootPath, contentServerRootPath);
            bootScriptParameters.Add(ParamSMBiosGuid, smBiosGuid.ToString());

            return bootScriptParameters;
        }
    }
}
