/*
 * Wraps a native connection pointer supplied through SetConnectionObject; the wrapper starts with
 * none, and the short overloads here forward to fuller ones with fixed defaults.
 */
namespace FendeVel.Unity.DataAccess
{
    using System;
    using static DACAPI;

    /// <summary>
    ///		Summary description for DFConnection.
    /// </summary>
    public partial class DFConnection : IDFConnection, IDisposable
    {
        unsafe DacConnection* mConnection;

        public DFConnection()
        {
            unsafe
            {
                mConnection = null;
            }
        }

        public virtual void SetConnectionObject(IntPtr connection)
        {
            unsafe
            {
                mConnection = (DacConnection*)connection.ToPointer();
            }
        }

        public virtual bool EndTransaction()
        {
            // The parameterless form always passes true for the commit argument.
            return this.EndTransaction(true);
        }

        public virtual IDFDacCursor GetForeignKeys(string table, string schema, string catalog)
        {
            // isPrimary defaults to false.
            return this.GetForeignKeys(table, schema, catalog, false);
        }

        public virtual bool IsConnected
        {
            get
            {
                unsafe
                {
                    // Connected only means that a pointer has been set; no call is made to the
                    // native side to check the link.
                    if (mConnection == null)
                        return false;
                    else
                        return true;
                }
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
