/*
 * Wraps a native statement pointer together with a release flag. Both are set through
 * SetStatementObject, and the flag starts as true.
 */
namespace FendeVel.Unity.DataAccess
{
    using System;
    using static DACAPI;

    /// <summary>
    /// Summary description for DFDacStatement.
    /// </summary>
    public partial class DFDacStatement : IDFDacStatement, IDisposable
    {
        bool mReleaseStatement;
        unsafe DacStatement* mStatement;

        public DFDacStatement()
        {
            unsafe
            {
                mReleaseStatement = true;
                mStatement = null;
            }
        }

        // IDFDacStatement interface methods
        public virtual void SetStatementObject(IntPtr stmt, bool releaseStmt)
        {
            unsafe
            {
                mStatement = (DacStatement*)stmt.ToPointer();
                mReleaseStatement = releaseStmt;
            }
        }

        public virtual void SetStatementObject(IntPtr stmt)
        {
            // This overload passes true, matching the constructor default, so the flag only
            // changes when a caller passes false explicitly.
            this.SetStatementObject(stmt, true);
        }

        public void Dispose()
        {
            // Pass true to get deterministic cleanup.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
