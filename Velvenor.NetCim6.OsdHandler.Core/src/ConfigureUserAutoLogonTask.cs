/*
 * Sets up Windows automatic logon for one account by writing the Winlogon values in the local
 * machine registry. The constructor validates and stores the account data and builds the combined
 * logon name. DoExec is run through the AbstractTask base and uses the environment's registry
 * helper in a fixed order: it first clears two existing values, then writes the domain, user,
 * password and enable flag. Any registry failure surfaces as a single wrapping exception.
 */
namespace Velvenor.NetCim6.OsdHandler.Core
{
  using System;
  using System.Reflection;

  using log4net;

  using Microsoft.Win32;

  using Velvenor.NetCim6.Common;
  using Velvenor.NetCim6.Common.HostRuntimeManagement;

  /// <summary>
  /// Represents a configure user autologon task.
  /// </summary>
  [Serializable]
  public class ConfigureUserAutoLogonTask : AbstractTask
  {
    private static readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    private readonly DeploymentSequenceConfig deploymentSequenceConfig;

    private readonly string userDomain;

    private readonly string userName;

    private readonly string userLogonName;

    private readonly string userPassword;

    /// <summary>
    /// The domain may be empty but not null. The user name must be non-empty, and an empty one also
    /// raises ArgumentNullException. The password may be empty but not null.
    /// </summary>
    public ConfigureUserAutoLogonTask(DeploymentSequenceConfig deploymentSequenceConfig, string userDomain, string userName, string userPassword)
      : base(TaskType.ConfigureUserAutoLogon, ExecContext.WindowsSetupSuccess)
    {
      if (deploymentSequenceConfig == null)
      {
        throw new ArgumentNullException("deploymentSequenceConfig");
      }

      if (userDomain == null)
      {
        throw new ArgumentNullException("userDomain");
      }

      if (string.IsNullOrEmpty(userName))
      {
        throw new ArgumentNullException("userName");
      }

      if (userPassword == null)
      {
        throw new ArgumentNullException("userPassword");
      }

      this.deploymentSequenceConfig = deploymentSequenceConfig;
      this.userDomain = userDomain;
      this.userName = userName;
      this.userPassword = userPassword;
      this.userLogonName = string.IsNullOrEmpty(userDomain) ? userName : string.Format(@"{0}\{1}", userDomain, userName);
    }

    public DeploymentSequenceConfig DeploymentSequenceConfig
    {
      get
      {
        return this.deploymentSequenceConfig;
      }
    }

    public string UserLogonName
    {
      get
      {
        return this.userLogonName;
      }
    }

    /// <summary>
    /// Stale values are removed before the new ones are written. AutoAdminLogon is set last, after
    /// the credentials it relies on are already in place.
    /// </summary>
    protected override TaskResult DoExec(IHandlerEnvironment environment)
    {
      // Only the domain and user are logged here, not the password.
      Log.DebugFormat("Configure user auto logon. UserDomain: '{0}', UserName: '{1}'.", this.userDomain, this.userName);

      try
      {
        // DefaultSID is removed only when it is present, so a missing value causes no removal
        // call.
        if (environment.WindowsRegistryHelper.RegistryValueExists(
          RegistryHive.LocalMachine,
          @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon",
          "DefaultSID"))
        {
          Log.Debug("Auto logon registry entry DefaultSID exists and will be deleted.");
          environment.WindowsRegistryHelper.RemoveRegistryValue(
            RegistryHive.LocalMachine, @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon", "DefaultSID");
        }

        // Removing AutoLogonCount means no leftover count limits how many automatic logons Windows
        // performs.
        if (environment.WindowsRegistryHelper.RegistryValueExists(
          RegistryHive.LocalMachine,
          @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon",
          "AutoLogonCount"))
        {
          Log.Debug("Auto logon registry entry AutoLogonCount exists and will be deleted.");
          environment.WindowsRegistryHelper.RemoveRegistryValue(
            RegistryHive.LocalMachine, @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon", "AutoLogonCount");
        }

        // DefaultDomainName is written even when the domain is an empty string.
        environment.WindowsRegistryHelper.SetRegistryValue(
          RegistryHive.LocalMachine,
          @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon",
          "DefaultDomainName",
          this.userDomain);
        environment.WindowsRegistryHelper.SetRegistryValue(
          RegistryHive.LocalMachine, @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon", "DefaultUserName", this.userName);
        environment.WindowsRegistryHelper.SetRegistryValue(
          RegistryHive.LocalMachine, @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon", "DefaultPassword", this.userPassword);
        environment.WindowsRegistryHelper.SetRegistryValue(
          RegistryHive.LocalMachine, @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon", "AutoAdminLogon", "1");
      }
      catch (Exception ex)
      {
        // Any failure, including one partway through the writes, is rethrown wrapped with the
        // original as its inner exception. Values written before the failure stay in the registry.
        throw new Exception("Failed to configure auto logon entries.", ex);
      }

      return new TaskResult(false);
    }
  }
}
