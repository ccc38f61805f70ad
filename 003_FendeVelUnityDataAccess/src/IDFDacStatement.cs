namespace FendeVel.Unity.DataAccess
{
    using System;

    /// <summary>
    /// Summary description for IDFDacStatement.
    /// </summary>
    public interface IDFDacStatement
    {
        /// <summary>
        /// releaseStmt decides whether the wrapper releases the native statement.
        /// </summary>
        void SetStatementObject(IntPtr stmt, bool releaseStmt);
        void SetStatementObject(IntPtr stmt);
    }
}
