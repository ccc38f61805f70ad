using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using FendeVel.Platform.General;

namespace FendeVel.Platform.FedServer
{
    /// <summary>
    /// Data Source - Defines a specific Data Service needed to be allocated as a datasource
    /// </summary>
    public class DataSource : DataHubItem
    {
        System.Collections.Generic.List<string> mSchemaList = null;


        #region Constants

        public const string AttrFormat = "format";
        public const string AttrOwner = "owner";

        public const string AttrDefaultFormat = "FORMAT";
        public const string AttrDefaultOwner = "STANDARD";
        #endregion

        #region Internal - Fields, Init, Assign

        string mFormat = null;
        string mOwner = null;
        string mOwnerID = null;
        ConfigProperty mContent = null;   // Content == the server defintion

        /// <summary>
        /// Initialize Fields
        /// </summary>
        private void _init()
        {
            Format = AttrDefaultFormat;
            Owner = AttrDefaultOwner;
            OwnerID = string.Empty;
            mSchemaList = null;
            mContent = null;
        }
        /// <summary>
        /// Shallow copy of data source into this object
        /// </summary>
        /// <param name="dsn">data source</param>
        private void _assign(DataSource dsn)
        {
            // Resets the schema cache and content first, so nothing from this object's earlier
            // state survives the copy.
            _init();
            Content = new ConfigProperty(dsn.Content);
            Format = dsn.Format;
            Owner = dsn.Owner;
            OwnerID = dsn.OwnerID;
            // Reading Schemas here rebuilds the cache from the copied Content and then clears it.
            // Names are copied back only for a BASE driver, and only into the cache field, so the
            // getter does not rebuild from Content again, nor into Content.
            Schemas.Clear();
            if (dsn.IsGarretraDriver)
            {
                foreach (string s in dsn.Schemas)
                    mSchemaList.Add(s);
            }
        }

        #endregion

        #region Constructors and Initialize

        /// <summary>
        /// Default constructor
        /// </summary>
        public DataSource()
        {
            _init();
        }
        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="ds">source</param>
        public DataSource(DataSource ds)
            : base(ds)
        {
            _init();
            _assign(ds);
        }
        /// <summary>
        /// Name constructor
        /// </summary>
        /// <param name="name">name</param>
        public DataSource(string name)
            : base(name)
        {
            _init();
        }
        /// <summary>
        /// Common initializer
        /// </summary>
        public override void Init()
        {
            _init();
            base.Init();
        }
        /// <summary>
        /// Shallow copy
        /// </summary>
        /// <param name="item"></param>
        public override void Assign(DataHubItem item)
        {
            // Base fields are always copied. Format, owner and content are copied only when the
            // item is a DataSource; any other item type leaves them as they are.
            base.Assign(item);

            if (item is DataSource)
                _assign((DataSource)item);
        }

        #endregion

        #region Security

        /// <summary>
        /// CanDo security adjustments
        /// </summary>
        /// <param name="canDo">CanDo enum value</param>
        /// <returns>flag stating if operation allowed</returns>
        public override bool Can(CanDo canDo)
        {
            // Starts from the base answer. Edit, delete, rename and connection test are always
            // allowed, and any other action is left to the base.
            bool eRet = base.Can(canDo);
            switch (canDo)
            {
                case CanDo.Edit:
                case CanDo.Delete:
                case CanDo.Rename:
                case CanDo.TestConnect:
                    eRet = true;
                    break;
            }
            return eRet;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Item type for behavior checks
        /// </summary>
        [XmlIgnore()]
        public override ItemType ItemType { get { return ItemType.DataSource; } }

        /// <summary>
        /// Validate the object state
        /// </summary>
        public override bool IsValid
        {
            get
            {
                // && binds tighter than ||, so this reads as (base valid, service named, driver
                // not BASE) OR (CATALOG set and at least one schema). A BASE-driver source is
                // therefore valid only through the second branch, which does not consult
                // base.IsValid.
                return base.IsValid && !string.IsNullOrEmpty(DataServiceName) && !IsGarretraDriver
                    || !string.IsNullOrEmpty(Content.ValueOf(KeyWords.AttrCatalog))
                        && Schemas.Count > 0;
            }
        }

        /// <summary>
        /// The name of the service, also is the parent
        /// </summary>
        [XmlIgnore()]
        public string DataServiceName
        {
            get { return ParentName; }
            set { ParentName = value; }
        }

        /// <summary>
        /// The content to use to define the server, e.g.  of config properties
        /// which include things like such as DATASVR=SAMPLES, ESP_NAME=GARRETRA_DI_Accounts_ESP, etc.
        /// </summary>
        [XmlIgnore()]
        public ConfigProperty Content
        {
            get 
            {
                // Created on first read with key CONTENT, so reads never return null, even after
                // null was assigned.
                if (mContent == null)
                    mContent = new ConfigProperty { Key = KeyWords.AttrContent };
                return mContent; 
            }
            set { mContent = value; Notify("Content"); }
        }

        /// <summary>
        /// Format to use for space separated tables
        /// </summary>
        public string Format
        {
            get { return mFormat; }
            set { mFormat = value; Notify(AttrFormat); }
        }
        /// <summary>
        /// Owner type to use for space separated tables, as of GARRETRA 9.2 this isn't supported
        /// </summary>
        public string Owner
        {
            get { return mOwner; }
            set { mOwner = value; Notify(AttrOwner); }
        }
        /// <summary>
        /// Used for explicit database owner definitions for space separated tables.
        /// </summary>
        public string OwnerID
        {
            get { return mOwnerID; }
            set { mOwnerID = value; Notify(AttrOwner); }
        }

        /// <summary>
        /// The catalog to retrieve physical tables from   Optional.
        /// </summary>
        public string Catalog
        {
            get { return this.Content.ValueOf(KeyWords.AttrCatalog); }
            set 
            {
                // A null or empty catalog removes the CATALOG entry instead of storing an empty
                // value. A non-empty value is written with braces.
                if (string.IsNullOrEmpty(value))
                    Content.Remove(KeyWords.AttrCatalog);
                else
                {
                    Content.Set(KeyWords.AttrCatalog, value);
                    ConfigProperty cfg = Content.Get(KeyWords.AttrCatalog);
                    if (cfg != null)
                        cfg.UseBraces = true;
                }
            }   // do not inform Content Changed to avoid loop
        }

        /// <summary>
        /// List of schemas to use for the definition set. These are objects in the database that will be retrieved by the server.
        /// </summary>
        [XmlIgnore()]
        public ICollection<string> Schemas
        {
            get
            {
                // The cache is rebuilt from the SCHEMA entries in Content whenever it is null or
                // empty, skipping entries without a NAME. The returned list is the live cache, so
                // adding to or clearing it changes no SCHEMA entry in Content; only the setter
                // writes names back.
                if (mSchemaList == null || mSchemaList.Count == 0)
                {
                    mSchemaList = new List<string>();
                    ConfigProperty schemaCfg = Content.GetAll(KeyWords.AttrSchema);
                    string schemaName = null;
                    foreach (ConfigProperty cfg in schemaCfg.Elements)
                    {
                        schemaName = cfg.ValueOf(KeyWords.AttrName);
                        if (!string.IsNullOrEmpty(schemaName))
                            mSchemaList.Add(schemaName);
                    }
                }
                return mSchemaList;
            }
            set
            {
                // Values are copied, so later changes to the passed collection are not seen. Null
                // leaves the cache null, and the next read rebuilds it from Content.
                mSchemaList = null;
                if (value != null)
                {
                    mSchemaList = new List<string>();
                    foreach (string s in value)
                        mSchemaList.Add(s);
                }
                FoldSchemas();
            }
        }
        /// <summary>
        /// Writes the cached names back into Content as braced SCHEMA entries, only for a BASE
        /// driver with a non-null cache. SCHEMA entries no longer listed are flagged Removed rather
        /// than deleted.
        /// </summary>
        void FoldSchemas()
        {
            if (IsGarretraDriver && mSchemaList != null)
            {
                ConfigProperty parm = null;
                ConfigProperty newParms = new ConfigProperty();
                foreach (string s in mSchemaList)
                {
                    parm = new ConfigProperty(KeyWords.AttrName, s);
                    parm.UseBraces = true;
                    newParms.Add(KeyWords.AttrSchema, parm);
                }
                ConfigProperty parms = Content.GetAll(KeyWords.AttrSchema);
                foreach (ConfigProperty p in parms.Elements)
                {
                    if (!newParms.Contains(p))
                        p.State = ConfigState.Removed;
                }
                ConfigProperty existParm = null;
                // A name the lookup finds is flagged for update and braced rather than added
                // again; one it does not find is appended to Content.
                foreach (ConfigProperty cfg in newParms.Elements)
                {
                    existParm = Content.Get(cfg);
                    if (existParm != null)
                    {
                        existParm.State = ConfigState.Update;
                        existParm.UseBraces = true;
                    }
                    else
                        Content.Add(cfg);
                }
            }
        }

        bool IsGarretraDriver { get { return DriverType == DriverType.BASE; } }

        /// <summary>
        /// Turn on or off garretra using sql in new connections
        /// </summary>
        public bool GarretraSql
        {
            get
            {
                // Reads true when the driver is BASE, security is on, or TS_SQL is missing or
                // empty; it reads false only when TS_SQL is explicitly false and neither of the
                // others holds.
                string ts_sql = Config.ValueOf(KeyWords.AttrGarretraSql);
                return IsGarretraDriver || GarretraSecurity || string.IsNullOrEmpty(ts_sql) || ModelUtility.IsTrue(ts_sql);
            }
            set
            {
                // The same override applies on write, so false is stored only when the driver is
                // not BASE and security is off; otherwise TS_SQL is written as true.
                value = value || IsGarretraDriver || GarretraSecurity;
                Config.Set(KeyWords.AttrGarretraSql, ModelUtility.ToString(value));
            }
        }
        /// <summary>
        /// Enable or disable security, used for Table Server connections only,
        /// not used for base GARRETRA engine.
        /// </summary>
        public bool GarretraSecurity
        {
            get
            {
                // A missing or empty TS_SECURITY counts as enabled, which in turn forces GarretraSql
                // on.
                string ts_sec = Config.ValueOf(KeyWords.AttrGarretraSecurity);
                return string.IsNullOrEmpty(ts_sec) || ModelUtility.IsTrue(ts_sec);
            }
            set
            {
                Config.Set(KeyWords.AttrGarretraSecurity, ModelUtility.ToString(value));
            }
        }

        /// <summary>
        /// Shared group to use for authentication
        /// </summary>
        public string SharedGroup
        {
            get
            {
                // The group is reported only while the source is shared, so turning sharing off
                // hides GROUP without removing it. The IsShared check adds a PERSONAL search order
                // to Config when none exists.
                if (IsShared)
                {
                    ConfigProperty grpCfg = Content.Get(KeyWords.AttrGroup);
                    if (grpCfg != null)
                        return grpCfg.Value;
                }
                return string.Empty;
            }
            set
            {
                // A null or empty group removes GROUP. Setting a group does not turn sharing on by
                // itself.
                if (!string.IsNullOrEmpty(value))
                {
                    ConfigProperty grpCfg = Content.Get(KeyWords.AttrGroup);
                    if (grpCfg == null)
                    {
                        grpCfg = new ConfigProperty(KeyWords.AttrGroup, value);
                        grpCfg.UseBraces = true;
                        Content.Add(grpCfg);
                    }
                    else
                    {
                        grpCfg.UseBraces = true;
                        grpCfg.Value = value;
                    }
                }
                else
                    Content.Remove(KeyWords.AttrGroup);
            }
        }
 
        /// <summary>
        /// Check CSO value as property for Shared
        /// </summary>
        ConfigProperty CSO
        {
            get
            {
                // Never returns null: a missing CREDENTIALS_SEARCH_ORDER is created as PERSONAL
                // and added to Config, so even a plain read can change Config.
                ConfigProperty cso = Config.Get(KeyWords.AttrCSO);
                if (cso == null)
                {
                    cso = new ConfigProperty(KeyWords.AttrCSO, KeyWords.AttrPersonal);
                    Config.Add(cso);
                }
                return cso;
            }
            set
            {
                ConfigProperty cso = Config.Get(KeyWords.AttrCSO);
                // When no entry exists, a new one is built from the given property and added;
                // otherwise only its value is copied.
                if (cso == null)
                {
                    cso = new ConfigProperty(value);
                    Config.Add(cso);
                }
                else
                    cso.Value = value.Value;
            }
        }
        /// <summary>
        /// Is the datasource marked as shared
        /// </summary>
        public bool IsShared
        {
            // This is a substring test, so any order containing SHARED, e.g. "SHARED PERSONAL",
            // counts as shared. Setting replaces the whole order with the single value SHARED or
            // PERSONAL.
            get { return CredentialSearchOrder.Contains(KeyWords.AttrShared); }
            set { CredentialSearchOrder = value ? KeyWords.AttrShared : KeyWords.AttrPersonal; }
        }

        /// <summary>
        /// Hidden config value, GARRETRA ONLY: this is a Constant value
        /// </summary>
        public string CredentialSearchOrder
        {
            get { return CSO.Value; }
            set { CSO.Value = value; }
        }

        /// <summary>
        /// Datasource type defined as FendeVel, Garretra, or ESP
        /// </summary>
        public DriverType DriverType
        {
            get
            {
                // A service named BASE, in any case, makes the driver BASE whatever DRIVER holds.
                // Otherwise DRIVER is parsed, and a missing or unknown name gives None.
                if (string.Compare(DataServiceName, DriverType.BASE.ToString(), true) == 0)
                    return DriverType.BASE;
                string drvName = Content.ValueOf(KeyWords.AttrDriver);
                return StringUtil.FromString<DriverType>(drvName, DriverType.None);
            }
            set
            {
                // Only DRIVER is written, so under a service named BASE a later read still returns
                // BASE whatever value was set.
                string drvName = value.ToString();
                Content.Set(KeyWords.AttrDriver, drvName);
            }
        }
        #endregion
    }
}
