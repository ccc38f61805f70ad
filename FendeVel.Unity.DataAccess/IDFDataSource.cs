using System;
using System.Runtime.InteropServices;

namespace FendeVel.Unity.DataAccess
{
    /// <summary>
    /// Defines functionality for available data connections, dataset registration, connection string parsing and management,
    /// and saved and cached connection storage.
    /// </summary>
    public interface IDFDataSource
    {
        /// <summary>
        /// Specifies a source type for use during belrotec operations. This function must be called before doing
        /// connection-oriented activities.
        /// </summary>
        /// <param name="srcType">The source to initialize</param>
        /// <returns>True on success, otherwise false</returns>
        bool Initialize(DataSourceTypes srcType);

        /// <summary>
        /// Retrieves a list of available data connections of the specified source type. For most src types this
        /// function retrieves available ODBC DSN names. For ROOT src type this function retrieves a list of
        /// saved connections in the Windows registry.
        /// </summary>
        /// <param name="srcType">The source type</param>
        /// <param name="flags">Flags used for specifying additional options (currently unused, set to zero)</param>
        /// <returns>A configured DFCursor object enabling callers to browse the list of DSNs</returns>
        IDFDacCursor GetDataSourceList(DataSourceTypes srcType, int flags);

        /// <summary>
        /// Gets the connection string for a saved connection
        /// </summary>
        /// <param name="dsnName">The name of the connection to retrieve</param>
        /// <param name="connType">The source type</param>
        /// <returns>The connection string</returns>
        string GetConnectString(string dsnName, DataSourceTypes connType);

        /// <summary>
        /// Registers a dataset name with the connection information for tracking, cataloging and reporting purposes.
        /// </summary>
        /// <remarks>Be default PUBLIC registration is performed.</remarks>
        /// <param name="connType">The source type</param>
        /// <param name="dsnName">The dataset name</param>
        /// <param name="dsnDesc">The dataset description</param>
        /// <param name="connStr">The connection string to the dataset being registered</param>
        /// <param name="domain">The user domain</param>
        /// <returns>True if registration succeeds, False otherwise</returns>
        bool CreateRegisteredDSN(DataSourceTypes connType, string dsnName, string dsnDesc, string connStr, string domain);
        /// <summary>
        /// Overload that adds a custom value and a file override; the shorter overload takes
        /// neither.
        /// </summary>
        bool CreateRegisteredDSN(DataSourceTypes connType, string dsnName, string dsnDesc, string connStr, string domain, string custom, string fileOverride);

        /// <summary>
        /// Deletes the registered dataset name and connection string from the registry.
        /// </summary>
        /// <remarks>By default PUBLIC registration is performed.</remarks>
        /// <param name="dsnName">The dataset name</param>
        /// <returns>True if registration succeeds, False otherwise</returns>
        bool DeleteRegisteredDSN(string dsnName);

        /// <summary>
        /// Obtains the registered dataset name and connection string from the registry.
        /// </summary>
        /// <remarks>By default PUBLIC registration is performed.</remarks>
        /// <param name="dsnName">The dataset name</param>
        /// <param name="connType">The source type</param>
        /// <param name="description">The dataset description</param>
        /// <param name="connStr">The connection string to the dataset being registered</param>
        /// <param name="domain">The user domain</param>
        /// <returns>True if registration succeeds, False otherwise</returns>
        bool GetRegisteredDSNInfo(string dsnName, out DataSourceTypes connType, out string description, out string connStr, out string domain);
        /// <summary>
        /// Counterpart of the longer CreateRegisteredDSN overload that also returns the custom
        /// value and reads from the file override.
        /// </summary>
        bool GetRegisteredDSNInfo(string dsnName,out DataSourceTypes connType, out string description, out string connStr, out string domain, out string custom, string fileOverride);

        /// <summary>
        /// Parses a connection string and returns the parameter name and value pairs contained.
        /// 
        /// A DFConnectStringInfo object provides parameters common to all data sources.
        /// </summary>
        /// <param name="connStr">The connection string to analyze</param>
        /// <returns>An DFConnectStringInfo object on successful analysis, otherwise null</returns>
        DFConnectStringInfo AnalyzeConnectString(string connStr);

        /// <summary>
        /// Gets a saved connection string from storage, optionally clearing password information from the string.
        /// If connType is UNDEF, system-wide, followed by data-source-specific (UNICODE if applicable). You may
        /// override this search path by specifying a connType as well. In the case of an override, system-wide,
        /// followed by type-specific (UNICODE if applicable), will be searched.
        /// </summary>
        /// <param name="dsnName">The name of the connection to retrieve</param>
        /// <param name="connType">The source type</param>
        /// <param name="target">Specifies whether to look at SYSTEM or USER stored connections</param>
        /// <param name="connInfo">A string to receive the connection information</param>
        /// <returns>True on success (connection was saved and retrieved), otherwise false</returns>
        bool GetSavedConnection(string dsnName, DataSourceTypes connType, SavedConnectionTypes target, out string connInfo);

        /// <summary>
        /// Takes a connection string and determines whether it needs any additional parameter information or authenticates the username
        /// and password to ensure access.
        /// </summary>
        /// <param name="connStr">The connection string to examine</param>
        /// <param name="connStrOut">The connection string to resolve</param>
        /// <param name="havecredentials">True if the password was specified in the connection string, otherwise false</param>
        /// <param name="flags">Provides directives to the resolver on how the connection should be potentially resolved</param>
        /// <returns>True if the connection was successfully resolved, otherwise false</returns>
        bool ResolveConnection(string connStr, out string connStrOut, out bool havecredentials, ResolveFlags flags);

        /// <summary>
        /// Takes a connection string and determines whether it needs any additional parameter information or authenticates the username
        /// and password to ensure access. For data sources that are authenticated by matching another repository on the PC (often
        /// not the case in newer data sources) the function may look in the repository to see if the username and password are correct.
        /// If correct, it may attempt to fill other database-specific information in the connection string that may be missing. If the
        /// user was denied access, the database engine will provide a string to the user to show why login failed.
        /// </summary>
        /// <param name="connStr">The connection string to examine</param>
        /// <param name="connStrOut">The connection string to resolve</param>
        /// <param name="havecredentials">True if the password was specified in the connection string, otherwise false</param>
        /// <returns>
        /// True if the connection was successfully resolved to at least the point where a username and password
        /// should not be omitted from the string. False if the connection string was clearly missing information,
        /// had an invalid path, or the connection information was not adequate (e.g. invalid user-name or password,
        /// server requires additional parameters, etc.).
        /// </returns>
        bool ResolveConnection(string connStr, out string connStrOut, out bool havecredentials);

        /// <summary>
        /// Merges a connection string with another connection string, updating any
        /// existing parameter/value pairs and adding new pairs that appear only in
        /// the additional connection string.
        /// </summary>
        /// <param name="connStr">The connection string to receive the new parameters</param>
        /// <param name="addStr">The connection string containing the new parameters</param>
        /// <returns>A connection string containing the merged parameter information</returns>
        string MergeConnectString(string connStr, string addStr);

        /// <summary>
        /// Saves a connection string to storage in the appropriate user/system location based on type.
        /// </summary>
        /// <param name="connStr">The connection string</param>
        /// <param name="target">Specifies whether to look at SYSTEM or USER stored connections</param>
        /// <param name="connType">The source type</param>
        /// <param name="dsnName">The name of the connection to use</param>
        /// <returns>True on success, false on failure</returns>
        bool SaveConnection(string connStr, SavedConnectionTypes target, DataSourceTypes connType, string dsnName);

        /// <summary>
        /// Deletes a connection from storage.
        /// </summary>
        /// <param name="connType">The source type</param>
        /// <param name="target">Specifies whether to look at SYSTEM or USER stored connections</param>
        /// <param name="dsnName">The name of the connection to delete</param>
        /// <returns>True on success, false on failure</returns>
        bool DeleteSavedConnection(DataSourceTypes connType, SavedConnectionTypes target, string dsnName);

        /// <summary>
        /// Alters a connection string by setting, removing, or checking for a parameter/value pair.
        /// </summary>
        /// <param name="connStr">The connection string</param>
        /// <param name="action">The action to perform</param>
        /// <param name="element">The parameter/value pair to alter</param>
        /// <param name="value">The value to use during the alteration</param>
        /// <returns>The modified connection string, or null on failure</returns>
        string AlterConnectString(string connStr, AlterConnectStringActions action, string element, string value);

        /// <summary>
        /// Encrypts a connection string by disguising all values except for server and DSN info, which is
        /// not sensitive.
        /// </summary>
        /// <param name="connStr">The connection string to encrypt</param>
        /// <returns>The encrypted string, or null upon failure</returns>
        string EncryptConnectString(string connStr);

        /// <summary>
        /// Decrypts an encrypted connection string.
        /// </summary>
        /// <param name="connStr">The connection string to decrypt</param>
        /// <returns>The decrypted string, or null upon failure</returns>
        string DecryptConnectString(string connStr);

        /// <summary>
        /// Obscures passwords and other secure information in a connection string.
        /// </summary>
        /// <param name="connStr">The connection string to sanitize.</param>
        /// <returns>The sanitized connection string or null on failure.</returns>
        string GetPrintableConnectString(string connStr);

        /// <summary>
        /// Given a connect string, retrieve the contents of a single element.
        /// </summary>
        /// <param name="connStr">The connect string</param>
        /// <param name="element">The element to retrieve such as <i>DSN</i> or <i>UID</i></param>
        /// <returns>The element contents or null upon failure</returns>
        string GetConnectStringElement(string connStr, string element);

        /// <summary>
        /// Retrieves the last error message, which is useful after a failure to gather messaging details.
        /// </summary>
        /// <returns>A string containing an error message</returns>
        string GetErrorMessage();

        /// <summary>
        /// Connect to a data source, check cache for available connections and cached data flows,
        /// and handle gathering user and password on an as-needed basis.
        /// </summary>
        /// <param name="dsnName">The connection string or name</param>
        /// <param name="type">The source type such as UNIFYODBC for the default ODBC driver</param>
        /// <param name="parentHwnd">The parent window handle as a low-level HWND type. This is used as the parent for the GUI dialog.</param>
        /// <returns>A configured IDFConnection object or null if not connected</returns>
        IDFConnection ConnectWithCache(string dsnName, DataSourceTypes type, IntPtr parentHwnd);
        /// <summary>
        /// Overload without a parent window handle, for callers that have no window to own the
        /// login dialog.
        /// </summary>
        IDFConnection ConnectWithCache(string dsnName, DataSourceTypes type);
        /// <summary>
        /// Variant for callers that must not show a login dialog; a null result means the
        /// connection could not be made without one.
        /// </summary>
        IDFConnection ConnectWithCacheNoPrompt(string dsnName, DataSourceTypes type);

        /// <summary>
        /// Connect to a data source. Unlike the <i>ConnectWithCache()</i> method this service does not check the cache,
        /// but simply tries to connect based on the connect string provided by the application.
        /// </summary>
        /// <param name="connectString">The connection string</param>
        /// <returns>A configured IDFConnection object or null if not connected</returns>
        IDFConnection Connect(string connectString);
        /// <summary>
        /// Overload that takes a parent window handle to own any login dialog, as ConnectWithCache
        /// does.
        /// </summary>
        IDFConnection Connect(string connectString, IntPtr parentHwnd);
        /// <summary>
        /// Variant for callers that must not show a login dialog; check for a null result.
        /// </summary>
        IDFConnection ConnectNoPrompt(string connectString);

        /// <summary>
        /// Adds or updates the cache entry for a given ODBC DSN
        /// </summary>
        /// <param name="dsnName">The connection string name</param>
        /// <param name="type">The source type</param>
        /// <param name="connectString">A connect string to associate with a cache element</param>
        void UpdateCache(string dsnName, DataSourceTypes type, string connectString);

        /// <summary>
        /// Clears the cache entry for a given ODBC DSN
        /// </summary>
        /// <param name="dsn">The ODBC DSN</param>
        /// <param name="type">The source type</param>
        void ClearCache(string dsn, DataSourceTypes type);

        /// <summary>
        /// Clears all cache entries
        /// </summary>
        void ClearCache();

        /// <summary>
        /// Saves a connection string to a file
        /// </summary>
        /// <param name="connStr">The connection string</param>
        /// <param name="fileName">The output file (use SYSCAT for the system catalog, UCAT for the user catalog)</param>
        /// <param name="dsnName">The DSN name to use</param>
        /// <returns>True on success, otherwise false</returns>
        bool SaveConnectionToFile(string connStr, string fileName, string dsnName);

        /// <summary>
        /// Searches registry for system catalog path.
        /// </summary>
        /// <param name="parent">Used to search SYSCAT\parent</param>
        /// <param name="dsn">Used to serch for SYSCAT\parent\dsn</param>
        /// <returns>The system catalog path</returns>
        string GetSyscatDsn(string parent, string dsn);
    }
}
