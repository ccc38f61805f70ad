/*
 * Forwards calls to a native bulk loader that fills rows column by column and writes them in
 * batches. A caller sets each column with SetValue, then calls AddRow to finish the row. Because
 * rows are written only when the buffer fills, Flush must be called at the end so buffered rows
 * are written; both AddRow and Flush report rows written through numWritten. Native throws once
 * Dispose has cleared the pointer.
 */
namespace FendeVel.Unity.DataAccess
{
    using System;
    using static DACAPI;

    /// <summary>
    /// The calls of DFDacBulkLoad that go through the native loader. Columns count from 0.
    /// </summary>
    public partial class DFDacBulkLoad
    {
        /// <summary>
        /// A null native pointer gives null, so a failed BulkLoad request shows up as null at the
        /// caller.
        /// </summary>
        internal static unsafe IDFDacBulkLoad Wrap(DacBulkLoad* bulkLoad)
        {
            if (bulkLoad == null)
                return null;

            DFDacBulkLoad retVal = new DFDacBulkLoad();
            retVal.SetBulkLoadObject((IntPtr)bulkLoad);
            return retVal;
        }

        unsafe DacBulkLoad* Native
        {
            get
            {
                if (mBulkLoad == null)
                    throw new IxroRelException("NoDacBulkLoad");

                return mBulkLoad;
            }
        }

        public virtual int GetColumnCount()
        {
            unsafe { return Native->getColumnCount(); }
        }

        public virtual bool SetValue(int column, object val)
        {
            unsafe { return Native->setValue(column, val); }
        }

        /// <summary>
        /// Rows are written only when the row buffer is full; numWritten tells how many.
        /// </summary>
        public virtual bool AddRow(out int numWritten)
        {
            unsafe { return Native->addRow(out numWritten); }
        }

        public virtual bool AddRow()
        {
            int numWritten;
            // The written count is dropped, so a caller tracking progress needs the out overload.
            return this.AddRow(out numWritten);
        }

        public virtual bool Flush(out int numWritten)
        {
            unsafe { return Native->flush(out numWritten); }
        }

        public virtual bool Flush()
        {
            int numWritten;
            return this.Flush(out numWritten);
        }

        public virtual string GetErrorMessage()
        {
            unsafe { return Native->getErrorMessage(); }
        }

        protected virtual void Dispose(bool disposing)
        {
            unsafe
            {
                if (mBulkLoad != null)
                {
                    mBulkLoad->cleanup();
                    mBulkLoad = null;
                }
            }
        }
    }
}
