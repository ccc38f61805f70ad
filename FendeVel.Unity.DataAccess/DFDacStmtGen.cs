/*
 * Wraps a native statement-generator pointer supplied through SetStmtGenObject and offers shorter
 * overloads for adding filter and field parameters.
 */
namespace FendeVel.Unity.DataAccess
{
    using System;
    using static DACAPI;

    /// <summary>
    /// Summary description for DFDacStmtGen.
    /// </summary>
    public partial class DFDacStmtGen : IDFDacStmtGen, IDisposable
    {
        unsafe DacStmtGen* mStmtGen;

        public DFDacStmtGen()
        {
            unsafe
            {
                mStmtGen = null;
            }
        }

        public virtual void SetStmtGenObject(IntPtr stmtGen)
        {
            unsafe
            {
                mStmtGen = (DacStmtGen*)stmtGen.ToPointer();
            }
        }

        public virtual bool AddFilterParameter(string fieldName, DFDataTypes type)
        {
            // The omitted third argument is always 0.
            return this.AddFilterParameter(fieldName, type, 0);
        }

        public virtual bool AddFilterParameter(string fieldName)
        {
            // With no type given, DFDataTypes.Unknown (0) is passed with 0 as the third argument.
            // For example, AddFilterParameter("id") becomes AddFilterParameter("id", Unknown, 0).
            return this.AddFilterParameter(fieldName, DFDataTypes.Unknown, 0);
        }

        public virtual bool AddFieldParameter(string fieldName, DFDataTypes type)
        {
            return this.AddFieldParameter(fieldName, type, 0);
        }

        /// <summary>
        /// Same defaults as the filter overloads above.
        /// </summary>
        public virtual bool AddFieldParameter(string fieldName)
        {
            return this.AddFieldParameter(fieldName, DFDataTypes.Unknown, 0);
        }

        public void Dispose()
        {
            // Pass true to get deterministic cleanup.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
