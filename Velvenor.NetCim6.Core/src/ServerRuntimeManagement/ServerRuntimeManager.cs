/*
 * Builds a snapshot of the running server from the machine name, the configured version, the SQL
 * Server data source parsed out of the Entity Framework connection string, and the host count from
 * the permission reader. Every call to GetRuntimeData reads these values again. GetDataSource
 * unwraps the entity connection string to reach the provider's own connection string.
 */
using System;
using System.Data.Entity.Core.EntityClient;
using System.Data.SqlClient;
using Velvenor.NetCim6.Common.ServerRuntimeManagement;
using Velvenor.NetCim6.DataAccess;

namespace Velvenor.NetCim6.Core.ServerRuntimeManagement
{
    internal class ServerRuntimeManager : IServerRuntimeManager
    {
        private readonly AppConfig appConfig;
        private readonly IRuntimePermissionReader runtimePermissionReader;

        public ServerRuntimeManager(AppConfig appConfig, IRuntimePermissionReader runtimePermissionReader)
        {
            this.appConfig = appConfig;
            this.runtimePermissionReader = runtimePermissionReader;
        }

        public RuntimeData GetRuntimeData()
        {
            return new RuntimeData
            {
                ServerName = Environment.MachineName,
                Version = appConfig.NetCimVersion,
                InstanceName = this.GetDataSource(),
                NumManagedHosts = this.runtimePermissionReader.GetHostCount()
            };
        }

        private string GetDataSource()
        {
            string dataSource = null;
            EntityConnectionStringBuilder entityConnary = new EntityConnectionStringBuilder(appConfig.NetCimEntitiesConnectionString);
            // The comparison is exact and case-sensitive. For any other provider InstanceName
            // stays null, because only SQL Server connection-string syntax is parsed here.
            if (entityConnary.Provider.Equals("System.Data.SqlClient"))
            {
                SqlConnectionStringBuilder sqlConnary = new SqlConnectionStringBuilder(entityConnary.ProviderConnectionString);
                // This is the server part of the string, which may carry an instance name, as in
                // "db01\SQLEXPRESS".
                dataSource = sqlConnary.DataSource;
            }
            return dataSource;
        }
    }
}
