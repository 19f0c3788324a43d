using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;

/// <summary>
/// Provides the <see cref="StoredProcedureExtension"/> class.
/// </summary>
public static class StoredProcedureExtension
{
    #region Private Constant Fields

    /// <summary>
    /// One parameter name is shared by both list methods.
    /// </summary>
    private const string ParameterName = "@ids";

    /// <summary>
    /// The SQLite form of each procedure: the hosts it marks as config changed, {0} being the ids.
    /// </summary>
    private static readonly Dictionary<string, string> Procedures = new Dictionary<string, string>
    {
        { "OnHostConfigChanged", "ID IN ({0})" },
        { "OnHostGroupConfigChanged", "HostGroupID IN ({0})" },
        { "OnHardwareTypeConfigChanged", "HardwareTypeID IN ({0})" },
        { "OnDeploymentSequenceConfigChanged", "HostGroupID IN (SELECT HostGroupID FROM DeploymentSequenceAssignment WHERE DeploymentSequenceID IN ({0}))" },
        { "OnVirtualOSVersionConfigChanged", "HostGroupID IN (SELECT a.HostGroupID FROM DeploymentSequenceAssignment a JOIN DeploymentSequence s ON s.ID = a.DeploymentSequenceID WHERE s.VirtualOSVersionID IN ({0}))" },
        { "OnVirtualOSConfigChanged", "ID IN (SELECT HostID FROM HostPackage WHERE PackageID IN (SELECT PackageID FROM VirtualOS WHERE ID IN ({0})))" },
        { "OnActionConfigChanged", "ID IN (SELECT HostID FROM HostPackage WHERE PackageID IN (SELECT PackageID FROM Action WHERE ID IN ({0})))" },
        { "OnDriverCollectionConfigChanged", "ID IN (SELECT HostID FROM HostPackage WHERE PackageID IN (SELECT PackageID FROM DriverCollection WHERE ID IN ({0})))" },
        { "OnPackageConfigChanged", "ID IN (SELECT HostID FROM HostPackage WHERE PackageID IN ({0}))" }
    };

    #endregion

    #region Public Extension Methods

    /// <summary>
    /// Executes the stored procedure with package identifier list parameter.
    /// </summary>
    /// <param name="database">The database.</param>
    /// <param name="storedProcedureName">The name of the stored procedure.</param>
    /// <param name="identifiers">An array of string identifiers.</param>
    public static void ExecuteStoredProcedureWithPackageIdentifierListParameter(this Database database, string storedProcedureName, params string[] identifiers)
    {
        // The single column is named to match the table type's column; for an empty array the
        // table is sent with no rows.
        DataTable table = new DataTable();
        table.Columns.Add("ID", typeof(string));

        foreach (string packageId in identifiers)
        {
            table.Rows.Add(packageId);
        }

        SqlParameter parameter = new SqlParameter(ParameterName, SqlDbType.Structured)
        {
            Value = table,
            TypeName = "PackageIdentifierList"
        };

        ExecuteStoredProcedure(database, storedProcedureName, parameter);
    }

    /// <summary>
    /// Executes the stored procedure with identifier list parameter.
    /// </summary>
    /// <param name="database">The database.</param>
    /// <param name="storedProcedureName">The name of the stored procedure.</param>
    /// <param name="identifiers">An array of int identifiers.</param>
    public static void ExecuteStoredProcedureWithIdentifierListParameter(this Database database, string storedProcedureName, params int[] identifiers)
    {
        // The column type is int so the rows match the integer identifier table type.
        DataTable table = new DataTable();
        table.Columns.Add("ID", typeof(int));

        foreach (int id in identifiers)
        {
            table.Rows.Add(id);
        }

        SqlParameter parameter = new SqlParameter(ParameterName, SqlDbType.Structured)
        {
            Value = table,
            TypeName = "IdentifierList"
        };

        ExecuteStoredProcedure(database, storedProcedureName, parameter);
    }

    #endregion

    #region Private Methods

    /// <summary>
    /// The name picks the procedure's statement, so callers must supply a known name. SQLite has
    /// no procedures or table types: the statement runs on the caller's connection and
    /// transaction, with one SQL parameter per row of the table.
    /// </summary>
    private static void ExecuteStoredProcedure(Database database, string storedProcedureName, SqlParameter parameter)
    {
        object[] ids = ((DataTable)parameter.Value).Rows.Cast<DataRow>().Select(row => row[0]).ToArray();
        string list = string.Join(",", ids.Select((id, i) => "{" + i + "}"));
        database.ExecuteSqlCommand("UPDATE Host SET ConfigChanged = 1 WHERE " + string.Format(Procedures[storedProcedureName], list), ids);
    }

    #endregion
}
