using System;
using System.Collections.Generic;
using System.Reflection;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.IO;
using System.Text;
using log4net;

namespace Velvenor.NetCim6.Pxe.BootScript
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class BootScriptProviderService : IBootScriptProviderService
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private BootScriptParameterProvider paramsProvider;
        private MethodInfo paramsMethod;
        private string contentServerRootPath;
        private IDictionary<string, string> bootScripts;

        public BootScriptProviderService(string contentServerRootPath, IDictionary<string, string> bootScripts, string paramsMethod)
        {
            if (Log.IsDebugEnabled) { Log.Debug("Configuration parameters:"); }
            if (Log.IsDebugEnabled) { Log.DebugFormat("contentServerRootPath: \"{0}\"", contentServerRootPath); }
            if (Log.IsDebugEnabled) { Log.DebugFormat("paramsMethod: \"{0}\"", paramsMethod); }
            if (Log.IsDebugEnabled) { Log.Debug("BootScripts:"); }
            foreach (var bootScript in bootScripts)
            {
                if (Log.IsDebugEnabled) { Log.DebugFormat("BootScript name: \"{0}\", path: \"{1}\"", bootScript.Key, bootScript.Value); }
            }

            this.contentServerRootPath = contentServerRootPath;

            this.bootScripts = bootScripts;

            InitParamsMethod(paramsMethod);
        }

        public Stream Get(string u, string a)
        {
            if (Log.IsInfoEnabled) { Log.Info("Requested BootScript for:"); }
            if (Log.IsInfoEnabled) { Log.InfoFormat("SMBIOS GUID (byte format): \"{0}\"", u); }
            if (Log.IsInfoEnabled) { Log.InfoFormat("Architecture: \"{0}\"", a); }

            // Convert SMBIOS UUID (hex) to GUID
            Guid smBiosGuid = Guid.Empty;
            
            try
            {
                smBiosGuid = ConvertHexStringToGuid(u);
                if (Log.IsInfoEnabled) { Log.InfoFormat("SMBIOS GUID: \"{0}\"", smBiosGuid); }
            }
            catch(Exception ex)
            {
                Log.Error("Failed to convert byte format SMBIOS GUID to GUID.", ex);
                throw new ArgumentException("SMBiosGuid");
            }

            WebOperationContext.Current.OutgoingResponse.ContentType = "text/plain";

            IDictionary<string, string> paramList = GetParameters(contentServerRootPath, smBiosGuid, a);
            string bootScriptName = string.Empty;
            paramList.TryGetValue(BootScriptParameterProvider.ParamBootScriptName, out bootScriptName);
            if (string.IsNullOrEmpty(bootScriptName))
            {
                var exMsg = string.Format("The BootScript name parameter \"{0}\" is missing in the list of parameters received from the paramsMethod.", BootScriptParameterProvider.ParamBootScriptName);
                Log.Error(exMsg);
                throw new Exception(exMsg);
            }
            
            if (Log.IsInfoEnabled) { Log.InfoFormat("Using BootScript name: \"{0}\", path: \"{1}\"", bootScriptName, bootScripts[bootScriptName]); }
            if (Log.IsInfoEnabled) { Log.Info("Loading content from BootScript..."); }
            string bootScriptContent = GetFileContent(bootScripts[bootScriptName]);
            if (Log.IsInfoEnabled) { Log.Info("Loaded content from BootScript."); }

            if (Log.IsDebugEnabled) { Log.DebugFormat("Using parameter list to replace placeholders in BootScript content...", bootScriptName); }
            foreach (var param in paramList)
            {
                if (Log.IsDebugEnabled) { Log.DebugFormat("Replacing placeholder \"[{0}]\" with value \"{1}\".", param.Key, param.Value); }
                bootScriptContent = bootScriptContent.Replace(string.Format("[{0}]", param.Key), param.Value);
            }
            if (Log.IsInfoEnabled) { Log.Info("Replaced placeholders with parameter values in BootScript content."); }

            if (Log.IsDebugEnabled) { Log.Debug("Converting BootScript into bytes array."); }
            byte[] scriptBytes = Encoding.UTF8.GetBytes(bootScriptContent);

            if (Log.IsInfoEnabled) { Log.Info("Returning BootScript content to requester."); }
            return new MemoryStream(scriptBytes);
        }

        private void InitParamsMethod(string methodName)
        {
            try
            {
                if (Log.IsDebugEnabled) { Log.DebugFormat("Loading paramsMethod \"{0}\" from class BootScriptParameterProvider.", methodName); }
                paramsMethod = typeof(BootScriptParameterProvider).GetMethod(methodName);
                paramsProvider = new BootScriptParameterProvider();

                if (Log.IsDebugEnabled) { Log.DebugFormat("Loaded paramsMethod \"{0}\" from class BootScriptParameterProvider.", methodName); }
            }
            catch (Exception ex)
            {
                Log.Error(string.Format("Failed to load paramsMethod \"{0}\" from class BootScriptParameterProvider.", methodName), ex);
                throw ex;
            }
        }

        private IDictionary<string, string> GetParameters(string contentServerRootPath, Guid smBiosGuid, string architecture)
        {
            if (Log.IsDebugEnabled) { Log.Debug("Getting parameters from paramsMethod..."); }
            IDictionary<string, string> paramList = (IDictionary<string, string>)paramsMethod.Invoke(paramsProvider, new object[] { contentServerRootPath, smBiosGuid, architecture });
            if (Log.IsDebugEnabled)
            {
                Log.DebugFormat("Received \"{0}\" parameters:", paramList.Count);
                foreach (var item in paramList)
                {
                    Log.DebugFormat("Key: \"{0}\", Value: \"{1}\"", item.Key, item.Value);
                }
            }
            return paramList;
        }
        
        private string GetFileContent(string filePath)
        {
            string fileContent = string.Empty;
            try
            {
                if (Log.IsDebugEnabled) { Log.DebugFormat("Reading content from file \"{0}\"...", filePath); }
                fileContent = File.ReadAllText(filePath);
                if (Log.IsDebugEnabled) { Log.DebugFormat("Read content from file \"{0}\".", filePath); }
            }
            catch (Exception ex)
            {
                var exMsg = string.Format("Failed to read content from file: \"{0}\"", filePath);
                Log.Error(exMsg, ex);
                throw new Exception(exMsg, ex);
            }
            return fileContent;
        }

        private Guid ConvertHexStringToGuid(string uuidHex)
        {
            string[] bytesHex = uuidHex.Split(':');
            byte[] bytes = new byte[bytesHex.Length];
            for (int index = 0; index < bytesHex.Length; index++)
                bytes[index] = Convert.ToByte(bytesHex[index], 16);
            return new Guid(bytes);
        }
    }
}
