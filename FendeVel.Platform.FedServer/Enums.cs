/*
 * Declares the enumerations shared by the FedServer model: item kinds, actions, permissions,
 * driver and service types, and privilege states. All but PrivilegeStatus start with None at zero,
 * which is what an unset field of that type holds; PrivilegeStatus uses Default. LoadedItem is a
 * bit-flag set whose Complete members combine groups of single flags. PrivilegeStatus gives two
 * names to one value.
 */
using System;

namespace FendeVel.Platform.FedServer
{
    public enum AlterAction
    {
        None,
        Add,
        Drop
    }

    /// <summary>
    /// Asked of items through Can. Schema, for instance, answers true only for Edit, Delete, Rename
    /// and TestConnect.
    /// </summary>
    public enum CanDo
    {
        None,
        Add,
        Edit,
        Delete,
        Rename,
        TestConnect,
        Login,
        Logout
    }

    public enum CredentialSearchOrder
    {
        None,
        Personal,
        Mapped,
        Shared
    }

    /// <summary>
    /// Data Definition language type (eg. SELECT, CREATE, ALTER, DROP, REVOKE)
    /// </summary>
    public enum DDLType
    {
        None,
        Select,
        Create,
        Alter,
        Drop,
        Revoke,
        Grant,
        Deny
    }

    /// <summary>
    /// ModelUtility.CreateTask turns Create, Rename, Update and Delete into tasks and returns null
    /// for every other member.
    /// </summary>
    public enum DataHubAction
    {
        None,
        Open,
        Swapped,
        Close,
        Retrieve,
        Create,
        Rename, 
        Update,
        Delete,
        Select,
        UpdateUserMap,
        AddUserAccounts,
        Privilege,
        PrivilegeExplicit,
        PrivilegeSubmit,
        PrivilegeSubmitAll,
        DDLExecute,
        Error,
        AuthServer,
        Cleanup
    }

    public enum DriverType
    {
        None,
        BASE,
        DB2,
        MYSQL,
        ORACLE,
        SPD,
        TERADATA,
        ODBC,
        SAP
    }
    
    public enum EntityType
    {
        None,
        SERVICE,
        DSN,
        CATALOG,
        SCHEMA,
        USER,
        ACCOUNT,
        MAPPING,
        PRIVILEGE
    }

    internal enum InfoView
    {
        /// <summary>
        /// Users is pinned to 1 and each later name counts up by one, so Data_Services is 7 and
        /// DSN_Content is 20.
        /// </summary>
        None = 0,
        Users = 1,
        Privileges,
        Effective_Privileges,
        External_Accounts,
        User_Maps,
        User_Accounts,
        Data_Services,
        Config_Data_Services,
        DS_Privileges,
        Catalogs,
        Config_Catalogs,
        Catalog_Privileges,
        Schemas,
        Config_Schemas,
        Schema_Privileges,
        Data_Source_Names,
        DSN_Privileges,
        Effective_DSN_Privileges,
        Config_Dsns,
        DSN_Content
    }

    /// <summary>
    /// Enum of all Types of "Iom" Classs Items.
    /// </summary>
    public enum ItemType
    {
        None,
        BaseItem,
        Config,
        FedServerConnect,
        DataService,
        DataSource,
        DataSourceContent,
        AdminUser,
        Privilege,
        Catalog,
        Schema,
        User,
        UserMap,
        UserAccount,
        ExternalAccount
    }


    /// <summary>
    /// Each single member owns one bit, so loaded parts can be OR-ed together and tested with a
    /// mask.
    /// </summary>
    [Flags]
    public enum LoadedItem
    {
        None = 0,
        DataServices = 1,
        ExternalAccounts = 2,
        DataServiceConfig = 4,
        DataSources = 8,
        DataSourceContent = 16,
        DataSourceConfig = 32,
        Catalogs = 64,
        CatalogConfig = 128,
        Schemas = 256,
        SchemaConfig = 512,
        Users = 1024,
        UserAccounts = 2048,
        UserMaps = 4096,
        /// <summary>
        /// Composite masks: 7 = DataServices|ExternalAccounts|DataServiceConfig (1+2+4), and 56 =
        /// 8+16+32 for the data source group.
        /// </summary>
        CompleteDataService = 7,
        CompleteDataSource = 56,
        /// <summary>
        /// 960 = 64+128+256+512 covers catalogs and schemas with their configs. 7168 =
        /// 1024+2048+4096 covers users, user accounts and user maps.
        /// </summary>
        CompleteCatalog = 960,
        CompleteUser = 7168
    }

    public enum Operation
    {
        None,
        Add,
        Edit,
        Delete
    }

    public enum PrivilegeName
    {
        None,
        /// <summary>
        /// Implicit numbering runs from Select = 1 to CreateDsn = 14, so the explicit values 15, 16
        /// and 17 below continue the sequence without clashing.
        /// </summary>
        Select, Insert, Update, Delete, Execute,
        AlterTable, DropTable, CreateTable,
        CreateView, AlterView, DropView, Administer,
        Trace, CreateDsn,

        // FedSrv PrivilegeCodes Privilege Type = 4
        AccountRegistration = 15,
        Connect = 16, 

        // FedSrv PrivilegeCodes Privilege Type = 3
        References = 17             // Enum value chosen to avoid conflict with FedSrv_PrivilegeCodes enum values   
    }

    public enum PrivilegeStatus
    {
        Default = 0,
        Inherited = 1,
        Direct = 2,
        AboutToOverride = 3,
        Overridden = 4,
        /// <summary>
        /// Exist shares value 2 with Direct, so the two compare equal, and Enum.ToString on that
        /// value may yield either name.
        /// </summary>
        Exist = Direct
    }

    public enum PrivilegeType
    {
        None,
        Grant,
        Deny
    }

    public enum ServiceType
    {
        None,
        GARRETRA_TABLE_SERVER,
        BASE,
        ORACLE,
        ORACLE_RDB,
        TERADATA,
        DB2UNXPC,
        SQLSERVER,
        MYSQL,
        SAP
    }

    public enum UserType
    {
        None,
        Group, User, RSystem
    }
}
