using System;
using System.Runtime.InteropServices;

namespace FendeVel.Unity.DataAccess
{
    /// <summary>
    /// Defines functionality for the dynamic creation and execution of SQL statements.
    /// </summary>
    public interface IDFDacStatement
    {
        /// <summary>
        /// Provides the DFDAC handle of the statement object.
        /// </summary>
        /// <param name="stmt">The handle of the statement object</param>
        void SetStatementObject(IntPtr stmt, [MarshalAsAttribute(UnmanagedType.U1)] bool releaseStmt);
        /// <summary>
        /// Overload without the release flag, for callers that need no say over whether the native
        /// statement handle is released.
        /// </summary>
        void SetStatementObject(IntPtr stmt);
        
        // Desired flag, performance parameters
        bool SetParameterInfo(int param, DFDataTypes type, int length);
        /// <summary>
        /// Overload that sets the parameter type without a length, for types that need none.
        /// </summary>
        bool SetParameterInfo(int param, DFDataTypes type);

        /// <summary>
        /// Sets a deferred statement parameter to the specified value. For this call to work, the driver
        /// must support late parameter binding.
        /// </summary>
        /// <param name="param">The parameter ordinal</param>
        /// <param name="val">The value to set</param>
        /// <returns>True on success, otherwise false</returns>
        bool SetParameter(int param, object val);

        // Get results
        /// <summary>
        /// Executes a non-cursor-controlled SQL statement.
        /// </summary>
        /// <param name="numRows">The number of rows affected (if applicable)</param>
        /// <returns>True on success, otherwise false</returns>
        bool Execute(out int numRows);
        /// <summary>
        /// Overload for callers that do not need the affected row count; success is still reported
        /// by the return value.
        /// </summary>
        bool Execute();

        /// <summary>
        /// Executes a cursor-controlled SQL statement.
        /// </summary>
        /// <returns>An initialized IDFDacCursor object on success, or null on error.</returns>
        IDFDacCursor Select();
        /// <summary>
        /// Returns a cursor, as Select does, for describing the statement's columns; callers should
        /// treat a null result as failure.
        /// </summary>
        IDFDacCursor GetColSpec();

        // Generic information retrieval
        bool GetParameterInfo(int param, out DFDataTypes type, out int length);

        /// <summary>
        /// Bulk form of SetParameter that addresses one row of a bulk batch as well as the
        /// parameter ordinal.
        /// </summary>
        bool SetParameterBulk(int row, int param, object val);

        /// <summary>
        /// Read this after a false or null return to get the failure details.
        /// </summary>
        string GetErrorMessage();
    }
}
