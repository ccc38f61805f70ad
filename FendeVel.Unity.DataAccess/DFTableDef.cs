/*
 * Wraps a native table definition pointer set by SetTableDefObject and fills in defaults for
 * shorter overloads.
 */
namespace FendeVel.Unity.DataAccess
{
    using System;
    using static DACAPI;

    /// <summary>
    ///		Summary description for DFTableDef.
    /// </summary>
    public partial class DFTableDef : IDFTableDef, IDisposable
    {
        unsafe DacTableDef* mTableDef;

        public DFTableDef()
        {
            unsafe
            {
                mTableDef = null;
            }
        }

        //
        // IDFTableDef interface methods
        //
        public virtual void SetTableDefObject(IntPtr tableDef)
        {
            unsafe
            {
                // The pointer is taken as is; IntPtr.Zero leaves the wrapper without a table
                // definition.
                mTableDef = (DacTableDef*)tableDef.ToPointer();
            }
        }

        public virtual IDFDacFieldDef AddFieldDef(string name, DFDataTypes type)
        {
            // The third argument defaults to 0.
            return this.AddFieldDef(name, type, 0);
        }

        public virtual string GenerateCreateIndex(int idx)
        {
            // Both index generators pass idx through unchanged and null as the second argument.
            return this.GenerateCreateIndex(idx, null);
        }

        public virtual string GenerateDropIndex(int idx)
        {
            return this.GenerateDropIndex(idx, null);
        }

        public void Dispose()
        {
            // Pass true to get deterministic cleanup.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
