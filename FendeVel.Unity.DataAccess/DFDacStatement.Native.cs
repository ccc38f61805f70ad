/*
 * Forwards calls to a native prepared statement. Callers describe and set parameters, then run it
 * with Execute for a row count or Select for a cursor. SetParameter always fills row 0, while
 * SetParameterBulk chooses the row of a bulk statement. Whether Dispose cleans up the native
 * statement depends on the release flag given to Wrap.
 */
namespace FendeVel.Unity.DataAccess
{
    using System;
    using static DACAPI;

    /// <summary>
    /// The calls of DFDacStatement that go through the native statement. Parameters count from 1,
    /// bulk rows from 0.
    /// </summary>
    public partial class DFDacStatement
    {
        /// <summary>
        /// releaseStmt defaults to true, which makes the wrapper the owner.
        /// DFDacStmtGen.GetStatement passes false, so disposing that wrapper leaves the generator's
        /// statement intact.
        /// </summary>
        internal static unsafe IDFDacStatement Wrap(DacStatement* stmt, bool releaseStmt = true)
        {
            if (stmt == null)
                return null;

            DFDacStatement retVal = new DFDacStatement();
            retVal.SetStatementObject((IntPtr)stmt, releaseStmt);
            return retVal;
        }

        unsafe DacStatement* Native
        {
            get
            {
                if (mStatement == null)
                    throw new IxroRelException("NoDacStatement");

                return mStatement;
            }
        }

        public virtual bool SetParameterInfo(int param, DFDataTypes type, int length)
        {
            unsafe { return Native->setParameterInfo(param, (int)type, length); }
        }

        public virtual bool SetParameterInfo(int param, DFDataTypes type)
        {
            return this.SetParameterInfo(param, type, 0);
        }

        public virtual bool SetParameter(int param, object val)
        {
            // Row 0 is the only row of a single-row statement, so this call is SetParameterBulk
            // with row 0.
            unsafe { return Native->setParameter(0, param, val); }
        }

        public virtual bool SetParameterBulk(int row, int param, object val)
        {
            unsafe { return Native->setParameter(row, param, val); }
        }

        public virtual bool Execute(out int numRows)
        {
            unsafe
            {
                // A negative result means failure; 0 or more is the affected row count.
                numRows = Native->execute();
                return numRows >= 0;
            }
        }

        public virtual bool Execute()
        {
            int numRows;
            return this.Execute(out numRows);
        }

        public virtual IDFDacCursor Select()
        {
            unsafe { return DFDacCursor.Wrap(Native->select()); }
        }

        public virtual IDFDacCursor GetColSpec()
        {
            unsafe { return DFDacCursor.Wrap(Native->getColSpec()); }
        }

        public virtual bool GetParameterInfo(int param, out DFDataTypes type, out int length)
        {
            unsafe
            {
                int nativeType;
                bool retVal = Native->getParameterInfo(param, out nativeType, out length);
                // The type is cast even when the call fails, so type and length only hold meaning
                // when the result is true.
                type = (DFDataTypes)nativeType;
                return retVal;
            }
        }

        public virtual string GetErrorMessage()
        {
            unsafe { return Native->getErrorMessage(); }
        }

        protected virtual void Dispose(bool disposing)
        {
            unsafe
            {
                if (mStatement != null)
                {
                    if (mReleaseStatement)
                        mStatement->cleanup();

                    mStatement = null;
                }
            }
        }
    }
}
