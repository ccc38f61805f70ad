/*
 * Forwards calls to a native data source that lists, registers, saves and resolves connection
 * sources and opens connections. Most methods convert enum arguments to ints, forward them and
 * return the native result. The connect calls wrap the native connection through
 * DFConnection.Wrap. AnalyzeConnectString turns the native key-value map into a
 * DFConnectStringInfo. Every call reads the pointer through Native, which throws once Dispose has
 * cleaned it up.
 */
namespace FendeVel.Unity.DataAccess
{
    using System;
    using System.Collections.Generic;
    using static DACAPI;

    /// <summary>
    /// The calls of DFDataSource that go through the native data source.
    /// </summary>
    public partial class DFDataSource
    {
        unsafe DacDataSource* Native
        {
            get
            {
                if (mDataSource == null)
                    throw new IxroRelException("NoDataSource");

                return mDataSource;
            }
        }

        public virtual IDFDacCursor GetDataSourceList(DataSourceTypes srcType, int flags)
        {
            // The native list is wrapped as a cursor, or comes back as null when the native result
            // is null.
            unsafe { return DFDacCursor.Wrap(Native->getDataSourceList((int)srcType, flags)); }
        }

        public virtual string GetConnectString(string dsnName, DataSourceTypes connType)
        {
            unsafe { return Native->getConnectString(dsnName, (int)connType); }
        }

        public virtual bool CreateRegisteredDSN(DataSourceTypes connType, string dsnName, string dsnDesc, string connStr, string domain)
        {
            return this.CreateRegisteredDSN(connType, dsnName, dsnDesc, connStr, domain, null, null);
        }

        public virtual bool CreateRegisteredDSN(DataSourceTypes connType, string dsnName, string dsnDesc, string connStr, string domain, string custom, string fileOverride)
        {
            // custom and fileOverride may be null, as the shorter overload passes them.
            unsafe { return Native->createRegisteredDSN((int)connType, dsnName, dsnDesc, connStr, domain, custom, fileOverride); }
        }

        public virtual bool DeleteRegisteredDSN(string dsnName)
        {
            unsafe { return Native->deleteRegisteredDSN(dsnName); }
        }

        public virtual bool GetRegisteredDSNInfo(string dsnName, out DataSourceTypes connType, out string description, out string connStr, out string domain)
        {
            string custom;
            // custom is fetched but discarded, and no file override is given.
            return this.GetRegisteredDSNInfo(dsnName, out connType, out description, out connStr, out domain, out custom, null);
        }

        public virtual bool GetRegisteredDSNInfo(string dsnName, out DataSourceTypes connType, out string description, out string connStr, out string domain, out string custom, string fileOverride)
        {
            unsafe
            {
                int type;
                bool retVal = Native->getRegisteredDSNInfo(dsnName, out type, out description, out connStr, out domain, out custom, fileOverride);
                // The cast happens after the call, so connType is set even when the native call
                // fails.
                connType = (DataSourceTypes)type;
                return retVal;
            }
        }

        public virtual DFConnectStringInfo AnalyzeConnectString(string connStr)
        {
            unsafe
            {
                // SRCTYPE and COUNT are read with the indexer and int.Parse. If either is missing
                // the call throws KeyNotFoundException, and a non-numeric value throws
                // FormatException.
                Dictionary<string, string> info = Native->analyzeConnectString(connStr);
                // A key absent from the map gives string.Empty, so the optional fields are never
                // null because of a missing key.
                string Value(string key) => info.TryGetValue(key, out string v) ? v : string.Empty;

                // hasCredentials needs both UID and PWD present, even if empty. For example, a map
                // with UID only gives false, with userID filled and password empty. dsnName and
                // origDSN both read DSN, so they start out equal.
                return new DFConnectStringInfo
                {
                    userID = Value("UID"),
                    password = Value("PWD"),
                    hasCredentials = info.ContainsKey("UID") && info.ContainsKey("PWD"),
                    dsnName = Value("DSN"),
                    driverName = Value("DRIVER"),
                    srcType = (DataSourceTypes)int.Parse(info["SRCTYPE"]),
                    attributeCount = int.Parse(info["COUNT"]),
                    domain = Value("DOMAIN"),
                    origDSN = Value("DSN"),
                    file = Value("FILE")
                };
            }
        }

        public virtual bool GetSavedConnection(string dsnName, DataSourceTypes connType, SavedConnectionTypes target, out string connInfo)
        {
            unsafe { return Native->getSavedConnection(dsnName, (int)connType, (int)target, out connInfo); }
        }

        public virtual bool ResolveConnection(string connStr, out string connStrOut, out bool havecredentials, ResolveFlags flags)
        {
            unsafe { return Native->resolveConnection(connStr, out connStrOut, out havecredentials, (int)flags); }
        }

        public virtual string MergeConnectString(string connStr, string addStr)
        {
            unsafe { return Native->mergeConnectString(connStr, addStr); }
        }

        public virtual bool SaveConnection(string connStr, SavedConnectionTypes target, DataSourceTypes connType, string dsnName)
        {
            unsafe { return Native->saveConnection(connStr, (int)target, (int)connType, dsnName); }
        }

        public virtual bool DeleteSavedConnection(DataSourceTypes connType, SavedConnectionTypes target, string dsnName)
        {
            unsafe { return Native->deleteSavedConnection((int)connType, (int)target, dsnName); }
        }

        public virtual string AlterConnectString(string connStr, AlterConnectStringActions action, string element, string value)
        {
            unsafe { return Native->alterConnectString(connStr, (int)action, element, value); }
        }

        public virtual string EncryptConnectString(string connStr)
        {
            unsafe { return Native->encryptConnectString(connStr); }
        }

        public virtual string DecryptConnectString(string connStr)
        {
            unsafe { return Native->decryptConnectString(connStr); }
        }

        public virtual string GetPrintableConnectString(string connStr)
        {
            unsafe { return Native->getPrintableConnectString(connStr); }
        }

        public virtual string GetConnectStringElement(string connStr, string element)
        {
            unsafe { return Native->getConnectStringElement(connStr, element); }
        }

        public virtual string GetErrorMessage()
        {
            unsafe { return Native->getErrorMessage(); }
        }

        public virtual IDFConnection ConnectWithCache(string dsnName, DataSourceTypes type, IntPtr parentHwnd)
        {
            // The prompting variants pass true with the caller's window handle. The NoPrompt
            // variants pass IntPtr.Zero and false, so no parent window is given.
            unsafe { return DFConnection.Wrap(Native->connectWithCache(dsnName, (int)type, parentHwnd, true)); }
        }

        public virtual IDFConnection ConnectWithCacheNoPrompt(string dsnName, DataSourceTypes type)
        {
            unsafe { return DFConnection.Wrap(Native->connectWithCache(dsnName, (int)type, IntPtr.Zero, false)); }
        }

        public virtual IDFConnection Connect(string connectString, IntPtr parentHwnd)
        {
            // A null native connection gives a null IDFConnection, so the result must be checked
            // before use.
            unsafe { return DFConnection.Wrap(Native->connect(connectString, parentHwnd, true)); }
        }

        public virtual IDFConnection ConnectNoPrompt(string connectString)
        {
            unsafe { return DFConnection.Wrap(Native->connect(connectString, IntPtr.Zero, false)); }
        }

        public virtual void UpdateCache(string dsnName, DataSourceTypes type, string connectString)
        {
            unsafe { Native->updateCache(dsnName, (int)type, connectString); }
        }

        public virtual void ClearCache(string dsn, DataSourceTypes type)
        {
            unsafe { Native->clearCache(dsn, (int)type); }
        }

        /// <summary>
        /// This overload calls a separate native clearCache with no arguments, unlike the form that
        /// takes a source name and type.
        /// </summary>
        public virtual void ClearCache()
        {
            unsafe { Native->clearCache(); }
        }

        public virtual bool SaveConnectionToFile(string connStr, string fileName, string dsnName)
        {
            unsafe { return Native->saveConnectionToFile(connStr, fileName, dsnName); }
        }

        public virtual string GetSyscatDsn(string parent, string dsn)
        {
            unsafe { return Native->getSyscatDsn(parent, dsn); }
        }

        protected virtual void Dispose(bool disposing)
        {
            unsafe
            {
                // Cleanup runs only while the pointer is set, and the pointer is then cleared.
                // Repeated Dispose calls therefore do nothing more, and later calls through Native
                // throw.
                if (mDataSource != null)
                {
                    mDataSource->cleanup();
                    mDataSource = null;
                }
            }
        }
    }
}
