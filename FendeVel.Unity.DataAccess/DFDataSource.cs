/*
 * Wraps a native data source that Initialize creates from a DataSourceTypes value; the other
 * methods shown fill in defaults for fuller overloads.
 */
namespace FendeVel.Unity.DataAccess
{
    using System;
    using static DACAPI;

    /// <summary>
    /// Summary description for DataSource.
    /// </summary>
    public partial class DFDataSource : IDFDataSource, IDisposable
    {
        unsafe DacDataSource* mDataSource;

        public DFDataSource()
        {
            unsafe
            {
                mDataSource = null;
            }
        }

        public virtual bool Initialize(DataSourceTypes srcType)
        {
            unsafe
            {
                // The enum's int value selects the kind of source. Failure shows only as a null
                // result, so false gives no reason. Calling Initialize again replaces the stored
                // pointer.
                mDataSource = dacCreateDataSource((int)srcType);
                return (mDataSource != null);
            }
        }

        public virtual bool ResolveConnection(string connStr, out string connStrOut, out bool havecreds)
        {
            // ResolveFlags.None is the default.
            return this.ResolveConnection(connStr, out connStrOut, out havecreds, ResolveFlags.None);
        }

        public virtual IDFConnection ConnectWithCache(string dsnName, DataSourceTypes type)
        {
            // IntPtr.Zero is passed as the trailing pointer argument, here and in Connect below.
            return ConnectWithCache(dsnName, type, IntPtr.Zero);
        }

        public virtual IDFConnection Connect(string connectString)
        {
            return Connect(connectString, IntPtr.Zero);
        }

        public void Dispose()
        {
            // Pass true to get deterministic cleanup.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
