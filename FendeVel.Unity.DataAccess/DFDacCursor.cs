namespace FendeVel.Unity.DataAccess
{
    using System;
    using static DACAPI;

    /// <summary>
    /// Summary description for DFDacCursor.
    /// </summary>
    public partial class DFDacCursor : IDFDacCursor, IDisposable
    {
        /// <summary>
        /// Null until SetCursorObject supplies the native cursor.
        /// </summary>
        unsafe DacCursor* mDacCursor;

        public DFDacCursor()
        {
            unsafe
            {
                mDacCursor = null;
            }
        }

        // IDFDacCursor interface methods
        public virtual void SetCursorObject(IntPtr cursor)
        {
            // Replaces any earlier pointer without releasing it.
            unsafe
            {
                mDacCursor = (DacCursor*)cursor.ToPointer();
            }
        }

        public void Dispose()
        {
            // Pass true to get deterministic cleanup.
            Dispose(true);

            GC.SuppressFinalize(this);
        }
    }
}
