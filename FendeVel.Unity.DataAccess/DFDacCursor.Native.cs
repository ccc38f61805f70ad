/*
 * Forwards calls to a native result cursor. A reader calls Next to move to each row, then reads
 * columns by index with the typed getters. GetColumnCount, GetName and GetType describe the
 * columns. IsNull reports null columns separately, because the typed getters' return types cannot
 * hold null. After Dispose, Native throws for every call.
 */
namespace FendeVel.Unity.DataAccess
{
    using System;
    using static DACAPI;

    /// <summary>
    /// The calls of DFDacCursor that go through the native cursor. Columns count from 0.
    /// </summary>
    public partial class DFDacCursor
    {
        internal static unsafe IDFDacCursor Wrap(DacCursor* cursor)
        {
            if (cursor == null)
                return null;

            DFDacCursor retVal = new DFDacCursor();
            retVal.SetCursorObject((IntPtr)cursor);
            return retVal;
        }

        unsafe DacCursor* Native
        {
            get
            {
                if (mDacCursor == null)
                    throw new IxroRelException("NoDacCursor");

                return mDacCursor;
            }
        }

        /// <summary>
        /// The native status is cast straight to CursorNextTypes, without checking that it names a
        /// defined value.
        /// </summary>
        public virtual CursorNextTypes Next()
        {
            unsafe { return (CursorNextTypes)Native->next(); }
        }

        public virtual string GetErrorMessage()
        {
            unsafe { return Native->getErrorMessage(); }
        }

        public virtual int GetColumnCount()
        {
            unsafe { return Native->getColumnCount(); }
        }

        public virtual string GetName(int column)
        {
            unsafe { return Native->getName(column); }
        }

        /// <summary>
        /// This overload takes a column index, so object.GetType() with no arguments still returns
        /// the cursor's own runtime type.
        /// </summary>
        public virtual Type GetType(int column)
        {
            unsafe { return Native->getType(column); }
        }

        public virtual DFDataTypes GetDFDataType(int column)
        {
            unsafe { return (DFDataTypes)Native->getDFDataType(column); }
        }

        public virtual bool IsNull(int column)
        {
            unsafe { return Native->isNull(column); }
        }

        public virtual object GetValue(int column)
        {
            unsafe { return Native->getValue(column); }
        }

        public virtual string GetStringValue(int column)
        {
            unsafe { return Native->getStringValue(column); }
        }

        public virtual int GetIntegerValue(int column)
        {
            // The 64-bit value is narrowed in a checked context. A value outside int range, such
            // as 3000000000, throws OverflowException instead of wrapping to a negative number.
            unsafe { return checked((int)Native->getInt64Value(column)); }
        }

        public virtual double GetDoubleValue(int column)
        {
            unsafe { return Native->getDoubleValue(column); }
        }

        public virtual Int64 GetInt64Value(int column)
        {
            unsafe { return Native->getInt64Value(column); }
        }

        public virtual bool GetBooleanValue(int column)
        {
            unsafe { return Native->getBooleanValue(column); }
        }

        public virtual DateTime GetDateTimeValue(int column)
        {
            unsafe { return Native->getDateTimeValue(column); }
        }

        /// <summary>
        /// The number stays owned by the cursor, so it is good until the cursor is disposed.
        /// </summary>
        public virtual DFRealNum GetRealNumValue(int column)
        {
            // A null native result still yields a new DFRealNum around IntPtr.Zero, not null.
            unsafe { return new DFRealNum((IntPtr)Native->getRealNumValue(column)); }
        }

        protected virtual void Dispose(bool disposing)
        {
            unsafe
            {
                // Cleanup runs only once, and the cleared pointer makes Native throw on any later
                // use.
                if (mDacCursor != null)
                {
                    mDacCursor->cleanup();
                    mDacCursor = null;
                }
            }
        }
    }
}
