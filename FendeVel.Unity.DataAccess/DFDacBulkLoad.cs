/*
 * Holds a native bulk-load pointer that stays null until SetBulkLoadObject supplies one; Dispose
 * runs Dispose(true) before suppressing finalization.
 */
namespace FendeVel.Unity.DataAccess
{
    using System;
    using static DACAPI;
    public partial class DFDacBulkLoad : IDFDacBulkLoad, IDisposable
    {
        unsafe DacBulkLoad* mBulkLoad;

        public DFDacBulkLoad()
        {
            unsafe
            {
                mBulkLoad = null;
            }
        }

        public virtual void SetBulkLoadObject(IntPtr bulkLoad)
        {
            unsafe
            {
                // The pointer is stored as given, without a null check.
                mBulkLoad = (DacBulkLoad*)bulkLoad.ToPointer();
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
