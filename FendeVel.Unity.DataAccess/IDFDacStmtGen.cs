using System;

namespace FendeVel.Unity.DataAccess
{
    /// <summary>
    /// Defines functionality for the dynamic creation and execution of SQL statements.
    /// </summary>
    public interface IDFDacStmtGen 
    {
        /// <summary>
        /// Provides the DFDAC handle of the statement generator object.
        /// </summary>
        /// <param name="stmtGen">The nativeObject handle of the statement generator</param>
        void SetStmtGenObject(IntPtr stmtGen);

        // Generation

        /// <summary>
        /// Specifies a filter column to use in the WHERE statement.
        /// </summary>
        /// <param name="fieldName">The field name</param>
        /// <param name="type">The desired data type</param>
        /// <param name="size">The field length</param>
        /// <returns>True on success, otherwise false</returns>
        bool AddFilterParameter(string fieldName, DFDataTypes type, int size);
        /// <summary>
        /// Overload with no explicit size, for types that need no length.
        /// </summary>
        bool AddFilterParameter(string fieldName, DFDataTypes type);
        /// <summary>
        /// Overload with no type or size, so the column is given by name alone.
        /// </summary>
        bool AddFilterParameter(string fieldName);

        /// <summary>
        /// Specifies a field column to use in the results set.
        /// </summary>
        /// <param name="fieldName">The field name</param>
        /// <param name="type">The desired data type</param>
        /// <param name="size">The field length</param>
        /// <returns>True on success, otherwise false</returns>
        bool AddFieldParameter(string fieldName, DFDataTypes type, int size);
        /// <summary>
        /// Overload with no explicit size, for types that need no length.
        /// </summary>
        bool AddFieldParameter(string fieldName, DFDataTypes type);
        /// <summary>
        /// Overload with no type or size, so the column is given by name alone.
        /// </summary>
        bool AddFieldParameter(string fieldName);

        /// <summary>
        /// Generates the SQL statement based on the added parameters. Assuming the tables, columns, and parameter types
        /// specified are valid, SELECT, INSERT, UPDATE, and DELETE statement types should be supported on all providers.
        /// Other statement types may not have full ANSI and driver support.
        /// </summary>
        /// <param name="getFieldInfo">If True, the driver will retrieve parameter metadata for the columns specified.</param>
        /// <returns>True on success, otherwise false</returns>
        bool Prepare(bool getFieldInfo);

        /// <summary>
        /// Retrieves the SQL string that was prepared via a call to the <i>Prepare()</i> method.
        /// </summary>
        /// <returns>A string containing statement text</returns>
        string GetSQL();

        /// <summary>
        /// Sets a deferred statement parameter used in the WHERE claus to the specified value.
        /// For this call to succeed, the driver must support late parameter binding.
        /// </summary>
        /// <param name="param">The parameter ordinal</param>
        /// <param name="val">The value to set</param>
        /// <returns>True on success, otherwise false</returns>
        bool SetFilterParameter(int param, object val);

        /// <summary>
        /// Sets a deferred statement field used set or retrieve statement data.
        /// For this call to succeed, the driver must support late parameter binding.
        /// For statement types such as SELECT, this value is used as an input during a call the the
        /// Select() function.
        /// </summary>
        /// <param name="param">The parameter ordinal</param>
        /// <param name="val">The value to set</param>
        /// <returns>True on success, otherwise false</returns>
        bool SetFieldParameter(int param, object val);

        // Execution
        /// <summary>
        /// Executes a non-cursor-controlled SQL statement.
        /// </summary>
        /// <param name="numRows">The number of rows affected (if applicable)</param>
        /// <returns>True on success, otherwise false</returns>
        bool Execute(out int numRows);

        /// <summary>
        /// Executes a cursor-controlled SQL statement.
        /// </summary>
        /// <returns>An initialized IDFDacCursor object on success, or null on error.</returns>
        IDFDacCursor Select();

        // Access an exposed statement object
        IDFDacStatement GetStatement();

        // Bulk operations
        bool PrepareBulk(int bulkRowCount, bool getFieldInfo);
        /// <summary>
        /// Selects which bulk row the following parameter sets apply to, within the row count given
        /// to PrepareBulk.
        /// </summary>
        void SetCurrentBulkRow(int row);

        // Special
        /// <summary>
        /// Retrieves the last error message, which is useful after a failure to gather messaging details.
        /// </summary>
        /// <returns>A string containing an error message</returns>
        string GetErrorMessage();
    }
}
