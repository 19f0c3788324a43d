using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;

/// <summary>
/// Provides the <see cref="StoredProcedureExtension"/> class.
/// </summary>
public static class StoredProcedureExtension
{
    #region Private Constant Fields

    /// <summary>
    /// One parameter name is shared by both list methods and also goes into the EXEC text, so the
    /// procedure must declare a parameter with exactly this name.
    /// </summary>
    private const string ParameterName = "@ids";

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

        // A structured parameter needs the user-defined table type name, and a type missing on the
        // server makes the call fail.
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
    /// The procedure name is formatted straight into the command text and is not passed as a
    /// parameter, so callers must supply a fixed, known name.
    /// </summary>
    private static void ExecuteStoredProcedure(Database database, string storedProcedureName, SqlParameter parameter)
    {
        database.ExecuteSqlCommand(string.Format("EXEC {0} {1}", storedProcedureName, ParameterName), parameter);
    }

    #endregion
}
