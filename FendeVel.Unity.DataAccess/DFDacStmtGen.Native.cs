/*
 * Forwards calls to a native statement generator created for a table and schema. Callers add field
 * and filter parameters, then prepare either for single rows or with a bulk row count. They then
 * set values and run the statement through Execute or Select, which both go through the
 * generator's own statement. GetSQL returns the generated text. Native throws after Dispose has
 * cleaned up the generator.
 */
namespace FendeVel.Unity.DataAccess
{
    using System;
    using static DACAPI;

    /// <summary>
    /// The calls of DFDacStmtGen that go through the native generator. Field and filter parameters
    /// each count from 1, in the order they were added.
    /// </summary>
    public partial class DFDacStmtGen
    {
        internal static unsafe IDFDacStmtGen Wrap(DacStmtGen* stmtGen)
        {
            if (stmtGen == null)
                return null;

            DFDacStmtGen retVal = new DFDacStmtGen();
            retVal.SetStmtGenObject((IntPtr)stmtGen);
            return retVal;
        }

        unsafe DacStmtGen* Native
        {
            get
            {
                if (mStmtGen == null)
                    throw new IxroRelException("NoDacStmtGen");

                return mStmtGen;
            }
        }

        public virtual bool AddFilterParameter(string fieldName, DFDataTypes type, int size)
        {
            unsafe { return Native->addFilterParameter(fieldName, (int)type, size); }
        }

        public virtual bool AddFieldParameter(string fieldName, DFDataTypes type, int size)
        {
            unsafe { return Native->addFieldParameter(fieldName, (int)type, size); }
        }

        public virtual bool Prepare(bool getFieldInfo)
        {
            // This is the same native prepare as PrepareBulk, with a row count of 1.
            unsafe { return Native->prepare(1, getFieldInfo); }
        }

        public virtual bool PrepareBulk(int bulkRowCount, bool getFieldInfo)
        {
            unsafe { return Native->prepare(bulkRowCount, getFieldInfo); }
        }

        public virtual string GetSQL()
        {
            unsafe { return Native->getSQL(); }
        }

        public virtual bool SetFilterParameter(int param, object val)
        {
            unsafe { return Native->setFilterParameter(param, val); }
        }

        public virtual bool SetFieldParameter(int param, object val)
        {
            unsafe { return Native->setFieldParameter(param, val); }
        }

        public virtual void SetCurrentBulkRow(int row)
        {
            unsafe { Native->setCurrentBulkRow(row); }
        }

        public virtual bool Execute(out int numRows)
        {
            // A new wrapper is made on each call. It does not own the native statement, so
            // dropping or disposing it never cleans up the generator's statement.
            IDFDacStatement stmt = this.GetStatement();
            // numRows is set to 0 first so the out parameter has a value when there is no
            // statement.
            numRows = 0;
            return stmt != null && stmt.Execute(out numRows);
        }

        public virtual IDFDacCursor Select()
        {
            IDFDacStatement stmt = this.GetStatement();
            // A null statement gives a null cursor rather than an exception.
            return stmt == null ? null : stmt.Select();
        }

        /// <summary>
        /// The statement stays owned by the generator.
        /// </summary>
        public virtual IDFDacStatement GetStatement()
        {
            unsafe { return DFDacStatement.Wrap(Native->getStatement(), false); }
        }

        public virtual string GetErrorMessage()
        {
            unsafe { return Native->getErrorMessage(); }
        }

        protected virtual void Dispose(bool disposing)
        {
            unsafe
            {
                if (mStmtGen != null)
                {
                    mStmtGen->cleanup();
                    mStmtGen = null;
                }
            }
        }
    }
}
