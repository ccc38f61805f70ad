using System;

namespace FendeVel.Unity.DataAccess
{
    /// <summary>
    /// Specifies the resolution strategies a client can require when the
    /// functions DFDataSource_ResolveConnection or DFDataSource_ResolveRegisteredDSN
    /// execute.
    /// </summary>
    /// <remarks>
    /// Passing in the flag <i>DF_RESOLVE_NO_SAVED</i> causes the resolution logic
    /// not to take into account the possibility that a client application may have
    /// the needed information already stored in a saved connection on the system
    /// (system-wide or user-specific).
    /// 
    /// Passing in the flag <i>DF_RESOLVE_NO_DOMAIN</i> causes the resolution logic
    /// not to take into account the possibility that a client application has the
    /// option of resolving the authentication requirements via a domain identity
    /// when a username/password is not provided.
    /// </remarks>
    /// <see cref="IDFDataSource"/>
    [FlagsAttribute]
    public enum ResolveFlags
    {
        /// <summary>
        /// Default value, with no resolution strategy turned off.
        /// </summary>
        None = 0x00,
        /// <summary>
        /// Single-bit values, so the flags can be combined, as in NoDomain | NoSaved.
        /// </summary>
        NoDomain = 0x01,
        /// <summary>
        /// Turns off the use of saved connections when resolving; see the remarks above.
        /// </summary>
        NoSaved = 0x02
    }


    /// <summary>
    /// Specifies the <i>target</i> reference for a saved DSN.
    /// </summary>
    /// <see cref="IDFDataSource"/>
    public enum SavedConnectionTypes
    {
        /// <remarks>All connections are stored in the HKEY_USERS registry hive.</remarks>
        User,

        /// <remarks>
        /// <para>
        /// All connections are stored in the HKEY_LOCAL_MACHINE registry hive. DFDac
        /// attempts to find system connections by first looking under the SOFTWARE tree,
        /// then under the WOW6432Node\SOFTWARE tree. Newly added connections are placed
        /// under the SOFTWARE tree. The final lookup order is WOW6432Node\SOFTWARE followed
        /// by SOFTWARE. This means that for 64-bit systems, connections stored under
        /// WOW6432Node are lower in precedence than any connection defined under the
        /// singular SOFTWARE tree.
        /// </para>
        /// <para>
        /// 32-bit systems that have connections defined under WOW6432Node can change the
        /// lookup order on save connection, delete connection and get saved connection
        /// if the <i>RegWOW6432Only</i> registry key is defined under the
        /// SOFTWARE\FendeVel\Sources registry key. You can also modify the lookup order
        /// on a 32/64-bit software implementation by altering the value of the registry
        /// key. Set the key value to PRIMARY to deactivate the backwards-compatibility
        /// mode on a 32-bit system or under a 64-bit implementation...
        ///   0 - Same behavior as not having RegWOW6432Only defined
        ///   1 - Only check in WOW6432Node on a 64-bit machine
        ///   Anything else - Same behavior as not having RegWOW6432Only defined
        ///
        /// These are changes to default system behaviors that should be considered
        /// carefully!
        /// </para>
        /// </remarks>
        System
    }


    /// <summary>
    /// Specifies the type of statement being generated for use in the
    /// API function DFStatement_prepareInvariant()
    /// </summary>
    /// <see cref="IDFDacStatement"/>
    public enum StatementTypes
    {
        /// <summary>
        /// Values follow declaration order starting at zero, so reordering the members changes
        /// their numeric values.
        /// </summary>
        Select,
        Insert,
        Update,
        Delete
    }


    /// <summary>
    /// Defines how the indices for a table that are retrieved via <i>GetStatisticsIndices()</i> should
    /// be populated. If <i>ALL</i> is chosen, statistics for each index in the table
    /// are retrieved, otherwise only <i>UNIQUE</i> indices are retrieved.
    /// </summary>
    /// <see cref="IDFDacTableList"/>
    public enum StatisticsIndexTypes
    {
        /// <summary>
        /// Unique is zero and so is the default value of a field of this type.
        /// </summary>
        Unique, All,

        /// <summary>
        /// The numbering starts at 1 and is not the raw ODBC constant values.
        /// </summary>
        SQL_INDEX_ALL = 1,
        SQL_INDEX_CLUSTERED = 2,
        SQL_INDEX_HASHED = 3,
        SQL_INDEX_OTHER = 4,
        SQL_STATISTIC_ALL_DEFAULT = 5
    }


    /// <summary>
    /// Defines time restraints the driver can be under when building statistics info in
    /// the <i>GetStatisticsIndexInfo</i> function. If the optimization <i>QUICK</i> is specified, the function
    /// will optimize for quick retrieval and get as many sets as possible within the
    /// time limit. If <i>ENSURE</i> is specified, the function will ensure at least one set
    /// per index regardless of performance limits, and will then optimize for speed.
    /// </summary>
    /// <see cref="IDFDacTableList"/>
    public enum StatisticsSearchTypes
    {
        /// <summary>
        /// Quick is zero and so is the default value of a field of this type.
        /// </summary>
        Quick, Ensure,

        /// <summary>
        /// These values are not contiguous with the index types.
        /// </summary>
        SQL_QUICK = 7,
        SQL_ENSURE = 8
    }


    /// <summary>
    /// Used to identify which type of special column to retrieve via
    /// <i>GetSpecialColumnList()</i>.
    /// </summary>
    /// <see cref="IDFDacTableList"/>
    public enum SpecialColumnIDTypes
    {
        /// <summary>
        /// No member has the value zero, so a field of this type left at its default matches
        /// neither member.
        /// </summary>
        BestRowID = 1,
        RowVerify = 2,

        /// <summary>
        /// The values start at 1.
        /// </summary>
        Row = 1,
        Scroll = 2
    }
}
