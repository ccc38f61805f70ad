/*
 * FedServerConnect holds the settings for reaching a federation server (driver, server, port,
 * protocol, conopts, extra properties, SSPI flag and credentials) and turns them into
 * ConfigProperty attribute sets whose ToString gives a connect string. Data moves both ways: the
 * GetConnectionAttr family builds attribute sets from the fields, while setting
 * ConnectedConnectString parses a connect string back into those fields and derives credentials
 * from it. Every constructor path runs _init for defaults before anything is copied in, and
 * Credentials is computed lazily from the connected string when it is null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

using FendeVel.Platform.General;
using FendeVel.Unity.DataAccess;
using System.Diagnostics;

namespace FendeVel.Platform.FedServer
{
    /// <summary>
    /// This class represents a connection to a Federation Server.
    /// </summary>
    public class FedServerConnect : DataHubItem
    {        
        /// <summary>
        /// Escapes only UID and PWD values when the attribute set is rendered; every other key
        /// keeps its value verbatim. Because !UseBraces is passed, the value gets wrapped in braces
        /// only when UseBraces is false.
        /// </summary>
        public class FedSvrConfigProperty : ConfigProperty
        {
            public FedSvrConfigProperty() : base() { }
            public FedSvrConfigProperty(string key, string value) : base(key, value) { }

            protected override string expandValue(string key, string value)
            {
                string expandedValue = value;
                if (key == KeyWords.AttrPWD || key == KeyWords.AttrUID)
                    expandedValue = expandConnectionStringValue(value, !UseBraces);
                return expandedValue;
            }
        }
        #region Public Static Utility methods
        /// <summary>
        /// Always wraps the value in braces, so the value is delimited even if it contains
        /// separator characters.
        /// </summary>
        public static string expandConnectionStringValue(string connValue)
        {
            return expandConnectionStringValue(connValue, true);
        }
        /// <summary>
        /// Expands a connection string value to containing quotes.
        /// Except for quotes gets value verbatim.
        /// Always adds quotes.
        /// Works well for username/password or known quoted value.
        /// See ConfigProperty.Parse(...) for untrusted strings.
        /// </summary>
        /// <param name="connValue"></param>
        /// <returns></returns>
        public static string expandConnectionStringValue(string connValue, bool addBraces)
        {
            // A null or empty value comes back unchanged and unbraced, so an empty password never
            // becomes "{}".
            if (!string.IsNullOrEmpty(connValue))
            {
                connValue = connValue.Trim();
                // Closing braces are doubled so they cannot end the braced value early: "  a}b "
                // trims to "a}b", becomes "a}}b", and with braces "{a}}b}".
                connValue = connValue.Replace("}", "}}");
                if (addBraces)
                    connValue = '{' + connValue + '}';
            }
            return connValue;
        }
        #endregion
        #region Full connection
        /// <summary>
        /// Builds the base attribute set in a fixed order with no UID or PWD, so the result (and
        /// ConnectString) never carries credentials. An empty Server is only traced, not rejected.
        /// Port is rendered as decimal text, for example 2171 becomes "2171". The SSPI key appears
        /// only when SSPI is true, and Properties is added last.
        /// </summary>
        public ConfigProperty GetConnectionAttr()
        {
            string server = Server;
            if (string.IsNullOrEmpty(server))
            {
                Trace.WriteLine("This is a problem.");
            }
            ConfigProperty attributes = new FedSvrConfigProperty();
            attributes.Add(KeyWords.AttrDfxType, KeyWords.AttrTKTS);
            attributes.Add(KeyWords.AttrDriver, Driver);
            attributes.Add(KeyWords.AttrServer, server);
            attributes.Add(KeyWords.AttrPort, "" + Port);
            attributes.Add(KeyWords.AttrProtocol, Protocol);
            if (SSPI)
            {
                attributes.Add(KeyWords.AttrSSPI, KeyWords.AttrYes);
            }
            attributes.Add(KeyWords.AttrConopts, Conopts);
            attributes.Add(Properties);
            return attributes;
        }

        /// <summary>
        /// Keeps the raw string first so GetLoggedInCredentials, called at the end, reads this new
        /// string. Each field is overwritten only when its key is present in the string, so missing
        /// keys keep their current values.
        /// </summary>
        private void SetConnectedConnect(string connectStr)
        {
            mConnectedConnect = connectStr;
            ConfigProperty properties = new ConfigProperty { Key = KeyWords.Connect, Value = connectStr };
            ConfigProperty attr;

            attr = properties.Get(KeyWords.AttrDriver);
            if (null != attr)
            {
                Driver = attr.Value;
            }

            attr = properties.Get(KeyWords.AttrServer);
            if (null != attr)
            {
                Server = attr.Value;
            }

            attr = properties.Get(KeyWords.AttrPort);
            if (null != attr)
            {
                int port = 0;
                // A port that does not parse, such as "abc", leaves Port unchanged rather than
                // setting it to zero.
                if (int.TryParse(attr.Value, out port))
                {
                    Port = port;
                }
            }

            attr = properties.Get(KeyWords.AttrProtocol);
            if (null != attr)
            {
                Protocol = attr.Value;
            }

            attr = properties.Get(KeyWords.AttrConopts);
            if (null != attr)
            {
                Conopts = attr.Value;
            }
            attr = properties.Get(KeyWords.AttrSSPI);
            if (null != attr)
            {
                // An SSPI key with an empty value counts as on. Otherwise only a first letter of Y
                // or T in any case counts, so "yes" and "True" enable it and "no" or "1" do not.
                SSPI = String.IsNullOrEmpty(attr.Value);
                if (!SSPI)
                {
                    char c = Char.ToUpper(attr.Value[0]); 
                    SSPI = (c == 'Y' || c == 'T');
                }
            }

            // Credentials are replaced only when a connected string exists, which is the case
            // whenever the string just stored is non-null.
            Credentials loggedInCredentials = GetLoggedInCredentials();
            if (null != loggedInCredentials)
            {
                Credentials = loggedInCredentials;
            }
        }

        /// <summary>
        /// Adds UID and PWD only for non-SSPI connections. Reading Credentials here may trigger its
        /// lazy lookup from the connected string.
        /// </summary>
        public ConfigProperty GetFullConnectionAttr()
        {
            ConfigProperty properties = GetConnectionAttr();
            if (!SSPI && null != Credentials)
            {
                properties.Add(KeyWords.AttrUID, Credentials.UserID);
                properties.Add(KeyWords.AttrPWD, Credentials.Password);
            }
            return properties;
        }

        /// <summary>
        /// Any supplied login removes the SSPI key, even when both its UserID and Password are
        /// empty. In that case the result has neither SSPI nor credentials.
        /// </summary>
        public ConfigProperty GetConnectionAttr(Credentials userLogin)
        {
            ConfigProperty attributes = GetConnectionAttr();
            if (userLogin != null)
            {
                attributes.Remove(KeyWords.AttrSSPI);
                if (!String.IsNullOrEmpty(userLogin.UserID))
                    attributes.Add(KeyWords.AttrUID, userLogin.UserID, true);
                if (!String.IsNullOrEmpty(userLogin.Password))
                    attributes.Add(KeyWords.AttrPWD, userLogin.Password, true);
            }
            return attributes;
        }
        /// <summary>
        /// Returns true whenever a connected string exists, even if nothing usable was found. SSPI
        /// credentials or invalid ones add SSPI=Yes. Otherwise only non-empty UID and PWD values
        /// are added.
        /// </summary>
        public bool AddLoggedInCredentials(ConfigProperty config)
        {
            Credentials loggedIn = GetLoggedInCredentials();
            if (null != loggedIn)
            {
                if (loggedIn.SSPI || !loggedIn.IsValid)
                {
                    config.Add(KeyWords.AttrSSPI, KeyWords.AttrYes);
                }
                else
                {
                    if (!String.IsNullOrEmpty(loggedIn.UserID))
                        config.Add(KeyWords.AttrUID, loggedIn.UserID, true);
                    if (!String.IsNullOrEmpty(loggedIn.Password))
                        config.Add(KeyWords.AttrPWD, loggedIn.Password, true);
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// The conopts value is replaced outright, not appended to. For a dsnName of Sales it
        /// becomes the DSN keyword followed by ='Sales', which drops the default DRIVER=SYSCAT.
        /// Credentials then come from the connected string, not from the Credentials property.
        /// </summary>
        public ConfigProperty GetDSNConnectionAttr(string dsnName)
        {
            ConfigProperty attributes = GetConnectionAttr();

            ConfigProperty conopts = attributes.Get(KeyWords.AttrConopts);
            if (conopts != null)
                conopts.Value = String.Format("{0}='{1}'", KeyWords.AttrDSN, dsnName);

            AddLoggedInCredentials(attributes);

            return attributes;
        }
        /// <summary>
        /// Returns null only when ConnectedConnectString is null. After _init the string is empty,
        /// so a Credentials object is returned. An SSPI key in any form marks SSPI.
        /// </summary>
        public Credentials GetLoggedInCredentials()
        {
            if (ConnectedConnectString != null)
            {
                ConfigProperty configProperties = new ConfigProperty { Value = ConnectedConnectString };
                ConfigProperty sspiKey, userKey, passKey;
                sspiKey = configProperties.Get(KeyWords.AttrSSPI);
                userKey = configProperties.Get(KeyWords.AttrUID);
                passKey = configProperties.Get(KeyWords.AttrPWD);

                Credentials loginCredentials = new Credentials();

                if (null != sspiKey)
                {
                    loginCredentials.SSPI = true;
                }

                // Both UID and PWD keys must be present. Their values are then read again through
                // the data source's GetConnectStringElement rather than from the parsed
                // attributes. If the pair is not valid, the result falls back to SSPI, so callers
                // treat bad credentials as integrated login.
                if (null != userKey && null != passKey)
                {
                    IDFDataSource dataSource = IxroRel.GetDataSource();
                    loginCredentials.UserID = dataSource.GetConnectStringElement(ConnectedConnectString, KeyWords.AttrUID);
                    loginCredentials.Password = dataSource.GetConnectStringElement(ConnectedConnectString, KeyWords.AttrPWD);

                    if (!loginCredentials.IsValid)
                    {
                        loginCredentials.SSPI = true;
                    }
                }
                return loginCredentials;
            }
            return null;
        }
        #endregion
        #region Support DataSourceEntry
        public DataSourceEntry CreateDataSourceEntry()
        {
            return CreateDataSourceEntry(false);
        }
        /// <summary>
        /// With useDacName the entry takes DacName, which falls back to Name when unset. The stored
        /// ConnectString comes from GetConnectionAttr, so it holds no UID or PWD.
        /// </summary>
        public DataSourceEntry CreateDataSourceEntry(bool useDacName)
        {
            return new DataSourceEntry
            {
                Name = useDacName ? DacName : Name,
                UserDescription = Description,
                ConnectString = this.ConnectString,
                DataSourceType = DataSourceTypes.DBMS,
                SourceType = SourceTypes.DataHub
            };
        }
        
        /// <summary>
        /// _init runs first so fields absent from the entry's connect string get defaults and a new
        /// FedServerID. Name and DacName both take the entry's name. Setting ConnectedConnectString
        /// then parses the resolved string into Driver, Server, Port and the other fields, and
        /// fills Credentials.
        /// </summary>
        public virtual void Assign(DataSourceEntry entry)
        {
            _init();
            Name = entry.Name;
            DacName = entry.Name;
            Description = entry.UserDescription;
            ConnectedConnectString = entry.ResolveConnectString();
        }
        /// <summary>
        /// Two connects count as the same source when their ports match and their server names
        /// match ignoring case. Driver, protocol and credentials are not compared.
        /// </summary>
        public bool IsSameSource(FedServerConnect connect)
        {
            return (this.Port == connect.Port &&
                    String.Compare(this.Server, connect.Server, true) == 0);
        }
        #endregion

        #region Fields
        string mConnectedConnect;
        #endregion
        #region Constructors / Initialization / Assignment
        /// <summary>
        /// This value is applied to Port by _init, so it affects every object initialised
        /// afterwards.
        /// </summary>
        static int DefaultPort = 2171;
        string _dacName;

        /// <summary>
        /// Each call draws a new FedServerID, so Init, Assign(entry) and the copy constructor all
        /// give the object a fresh identity. Credentials is set to Credentials.Empty, not null,
        /// which keeps the lazy getter from recomputing it.
        /// </summary>
        void _init()
        {
            FedServerID = IDGenerator.InternalGen.NextID;
            Driver = KeyWords.AttrRemts;
            Port = DefaultPort;
            Protocol = KeyWords.AttrBridge;
            Properties = string.Empty;
            LastUse = DateTime.MinValue;
            LoginTime = DateTime.MinValue;
            LastVerified = DateTime.MinValue;
            Conopts = "DRIVER=SYSCAT";
            SetDataHub(this);
            mConnectedConnect = string.Empty;
            Server = string.Empty;
            Credentials = Credentials.Empty;
            SSPI = false;
        }
        /// <summary>
        /// Copies the connection settings but not LoginTime, LastUse or FedServerID, which keep the
        /// values _init just set. The connected string is copied into the field directly, bypassing
        /// SetConnectedConnect, so the copied fields are not overwritten by a re-parse. Credentials
        /// are copied last, and reading hub.Credentials may trigger hub's lazy lookup.
        /// </summary>
        void _assign(FedServerConnect hub)
        {
            Server = hub.Server;
            if (String.IsNullOrEmpty(Server))
            {
                Trace.WriteLine("emtpy");
            }
            Driver = hub.Driver;
            Port = hub.Port;
            Protocol = hub.Protocol;
            Conopts = hub.Conopts;
            Properties = hub.Properties;
            LastVerified = hub.LastVerified;
            SSPI = hub.SSPI;

            mConnectedConnect = hub.ConnectedConnectString;

            Credentials = hub.Credentials;
        }
        /// <summary>
        /// Default Constructor
        /// </summary>
        public FedServerConnect()
        {
            _init();
        }
        /// <summary>
        /// Copy Constructor
        /// </summary>
        /// <param name="hub"></param>
        public FedServerConnect(FedServerConnect hub)
            : base(hub)
        {
            // _init must run before _assign so the uncopied fields start from defaults and the
            // copy gets its own ID.
            _init();
            _assign(hub);
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="entry"></param>
        public FedServerConnect(DataSourceEntry entry)
        {
            // No _init call is needed here because Assign(entry) performs it first.
            Assign(entry);
        }
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="name"></param>
        public FedServerConnect(string name) : base(name) { _init(); }

        #endregion

        internal string DacName
        {
            get { return string.IsNullOrEmpty(_dacName) ? Name : _dacName; }
            set
            {
                _dacName = value;
            }
        }
        /// <summary>
        /// A numeric identifier; equals FedServerID.
        /// </summary>
        public int ID { get { return FedServerID; } }
        /// <summary>
        /// The ItemType... FedServerConnect...
        /// </summary>
        public override ItemType ItemType { get { return ItemType.FedServerConnect; } }

        public bool SSPI { get; set; }

        #region ConnectString Elements
        /// <summary>
        /// Connect
        /// </summary>

        public string Conopts { get; set; }

        /// <summary>
        /// Connect
        /// </summary>
        public int Port { get; set; }

        /// <summary>
        /// Connect
        /// </summary>
        public string Protocol { get; set; }
        /// <summary>
        /// Connect
        /// </summary>
        public string Driver { get; set; }
        /// <summary>
        /// Server.
        /// </summary>
        public string Server { get; set; }

        /// <summary>
        /// Connect.
        /// </summary>
        public string Properties { get; set; }
        #endregion

        /// <summary>
        /// Timestamp of last login.
        /// </summary>
        [XmlIgnore]
        public DateTime LoginTime { get; set; }
        /// <summary>
        /// Timestamp of last known use.
        /// </summary>
        public DateTime LastUse { get; set; }
        /// <summary>
        /// Time stamp of verification.
        /// </summary>
        [XmlIgnore]
        public DateTime LastVerified
        {
            get;
            set;
        }

        /// <summary>
        /// Has this Hub been verified?
        /// </summary>
        [XmlIgnore]
        public bool IsVerified { get { return LastVerified != DateTime.MinValue; } }
        /// <summary>
        /// Determines if this hub was verified today.
        /// </summary>
        [XmlIgnore]
        public bool IsVerifiedToday { get { return LastVerified.Date.Equals(DateTime.Now.Date); } }

        /// <summary>
        /// Returns the actual connect string that was successfully used to connect to the DataService.
        /// This is only available after a connection has be established.
        /// </summary>
        [XmlIgnore]
        public string ConnectedConnectString { get{ return mConnectedConnect; } set { SetConnectedConnect(value); } }
        /// <summary>
        /// Connect string built from the connection attributes.
        /// </summary>
        [XmlIgnore]
        public string ConnectString
        {
            get
            {
                // Rebuilt from the current fields on every read, so later property changes show up
                // immediately.
                return GetConnectionAttr().ToString();
            }
        }

        [XmlIgnore]
        public Credentials Credentials
        {
            get
            {
                // Only a null value, for example after assigning null, triggers the lookup. The
                // result can still be null when there is no connected string.
                if (_credentials == null)
                {
                    _credentials = GetLoggedInCredentials();
                }
                return _credentials;
            }
            set
            {
                _credentials = value;
            }
        }
        Credentials _credentials;

        #region DataHub standard
        /// <summary>
        /// See DataHub.Init
        /// </summary>
        public override void Init()
        {
            // Resets this class's fields before the base class runs its own Init.
            _init();
            base.Init();
        }
        /// <summary>
        /// See DataHub.Assign
        /// </summary>
        /// <param name="item"></param>
        public override void Assign(DataHubItem item)
        {
            // Items that are not a FedServerConnect are ignored entirely; even base.Assign is
            // skipped for them.
            FedServerConnect fedServer = item as FedServerConnect;
            if (fedServer != null)
            {
                base.Assign(fedServer);
                _assign(fedServer);
            }
        }
		/// <summary>
		/// Login is the only action reported as allowed. Edit, Delete, Rename and every unlisted
		/// action return false.
		/// </summary>
		public override bool Can(CanDo canDo)
		{
			bool result = false;
			switch (canDo)
            {
                // modification is not supported.
				case CanDo.Edit:
				case CanDo.Delete:
				case CanDo.Rename:
					result = false;
					break;
				case CanDo.Login:
					result = true;
					break;
			}
			return result;
		}
        #endregion
        

        /// <summary>
        /// Empty FedSevrConnect
        /// </summary>
        private static readonly FedServerConnect s_empty = new FedServerConnect();
        /// <summary>
        /// Empty FedServerConnect
        /// </summary>
        public static FedServerConnect Empty
        {
            // Returns one shared instance built by the default constructor, so any change made
            // through it is seen by every caller of Empty.
            get { return s_empty; }
        }
    }
}
