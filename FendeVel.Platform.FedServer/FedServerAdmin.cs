using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Xml.Serialization;

using FendeVel.Iom;
using FendeVel.Iom.AuthServer;
using FendeVel.Iom.FedServer;
using FendeVel.Framework.Logging;
using FendeVel.Platform.General;
using FendeVel.Unity.DataAccess;

namespace FendeVel.Platform.FedServer
{
	/// <summary>Federation Server administration class</summary>
	public class FedServerAdmin : FedServerConnect
	{
		#region Constants

		/// <summary>Ignore value.</summary>
		private const string Ignore = "ignore";

		/// <summary>iomInfo header.</summary>
		private const string IomInfoHeader = @"AuthService";

		/// <summary>Invalid type value.</summary>
		private const string InvalidType = @"Invalid Type";

		/// <summary>Error message when Auth Server is not accessible.</summary>
		private const string IomAuthServerError = @"Can't open the Authentication Service.";

		#endregion Constants

		/// <summary>For logging.</summary>
		private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.Namespace);

		/// <summary>Empty administration object.</summary>
		private static readonly FedServerAdmin s_empty = new FedServerAdmin();

		private System.Data.DataSet m_dataSet;

		private DfxConnection _connection;

		private bool _systemUser;

		private bool _determinedSystemUser;

		private User _identity;

		private FSNotifyChangeArgs iomArgs;

		private bool _iomInfoSuppress;

		#region Common

		internal System.Data.DataSet DataSet
		{
			get
			{
				// The DataSet is created lazily, so it is rebuilt after ClearDataSet.
				if (m_dataSet == null)
				{
					m_dataSet = new DataSet("FedServerAdmin");
				}
				return m_dataSet;
			}
			set { m_dataSet = value; }
		}

		#endregion

		#region Methods

		#region Common

		/// <summary>Dispose the DataSet.  This is to be used with TasKRetrieve</summary>
		internal void ClearDataSet()
		{
			if (m_dataSet != null)
			{
				// Tables are removed and the set disposed and dropped, so the next access gets a
				// new empty set.
				m_dataSet.Tables.Clear();
				m_dataSet.Clear();
				m_dataSet.Dispose();
				m_dataSet = null;
			}
		}

		/// <summary>Initialize object.</summary>
		private void _init()
		{
			Loaded = new Loaded();
			Connection = new DfxConnection();
			InfoMessageArgs = new DacInfoMessageEventArgs();
			Connection.DataSourceType = DataSourceTypes.Enterprise;
			m_dataSet = null;
			DataServices = new ObservableCollection<DataService>();
			Catalogs = new ObservableCollection<Catalog>();
			DataSources = new ObservableCollection<DataSource>();
			Schemas = new ObservableCollection<Schema>();
			AutoConnect = true;
			_determinedSystemUser = false;
		}

		/// <summary>User name for managing shared login credentials.</summary>
		public Credentials SharedLoginManager
		{
			get
			{
				Credentials credentials = new Credentials();
				if (Config != null)
				{
					ConfigProperty prop = Config.Get(Attr.SharedLoginManager);
					if (prop != null)
					{
						credentials.UserID = prop.Value;
					}
				}
				return credentials;
			}
		}

		/// <summary>Shared login key</summary>
		public string SharedLoginKey
		{
			get
			{
				ConfigProperty prop = Config.Get(Attr.SharedLoginKey);
				return prop == null ? string.Empty : prop.Value;
			}
		}

		/// <summary>Trace file path</summary>
		public string TraceFilePath
		{
			get
			{
				ConfigProperty prop = Config.Get(Attr.TraceFilePath);
				return prop == null ? string.Empty : prop.Value;
			}
		}

		/// <summary>Constructor.</summary>
		public FedServerAdmin()
		{
			_init();
		}

		/// <summary>Constructor.</summary>
		/// <param name="fsConnect">FedServerConnect object containing connection data.</param>
		public FedServerAdmin(FedServerConnect fsConnect)
			: base(fsConnect)
		{
			_init();
		}

		/// <summary>Constructor.</summary>
		/// <param name="entry">DataSourceEntry object containing connection data.</param>
		public FedServerAdmin(DataSourceEntry entry)
			: base(entry)
		{
			_init();
		}

		/// <summary>Determin if a catalog has a schema who's parent is this catalog.</summary>
		/// <param name="cat">Catatlog object to check.</param>
		/// <returns>Does this catalog have a parent schema.</returns>
		public bool CatalogIsValid(Catalog cat)
		{
			bool isValid = false;
			if (null != cat)
			{
				foreach (Schema schItem in Schemas)
				{
					// The comparison is ordinal and case-sensitive, unlike the Find methods, which
					// ignore case.
					isValid = (string.Compare(schItem.CatalogName, cat.Name) == 0);
					if (isValid)
					{
						break;
					}
				}
			}
			return isValid;
		}

		/// <summary>Determin from an object's type if the object action can be performed.</summary>
		/// <param name="canDo">Type of action.</param>
		/// <returns>Can perform the action.</returns>
		public override bool Can(CanDo canDo)
		{
			bool can = false;
			switch (canDo)
			{
				case CanDo.Logout:
					can = Connected;
					break;
				case CanDo.Login:
					// Login needs a server name and no open connection.
					can = !Connected && !String.IsNullOrEmpty(Server);
					break;
				case CanDo.Delete:
					can = false;
					break;
				case CanDo.Edit:
					// Editing is allowed only while disconnected; delete and rename are never
					// allowed here.
					can = !Connected;
					break;
				case CanDo.Rename:
					can = false;
					break;
			}
			return can;
		}

		/// <summary>Determin if the data service has a valid catalog.
		/// The reason is the catalog can't do anything unless there is a schema in it.</summary>
		/// <param name="baseService">DataService to check.</param>
		/// <returns>Does the data service have a valid catlaog.</returns>
		public bool BaseServiceIsValid(DataService baseService)
		{
			bool isValid = false;
			if ((null != baseService) && baseService.IsBaseService)
			{
				foreach (Catalog catalog in Catalogs)
				{
					if (string.Compare(catalog.DataServiceName, baseService.Name) == 0)
					{
						isValid = CatalogIsValid(catalog);
						if (!isValid)
							break;
					}
				}
			}
			return isValid;
		}

		/// <summary>Set shared logins.</summary>
		/// <param name="uid">Shared login UID.</param>
		/// <param name="pwd">Shared login password.</param>
		/// <returns>Were the shared logins set.</returns>
		public bool SetSharedLoginCredentials(string uid, string pwd)
		{
			bool set = false;
			EventHandler<FSNotifyChangeArgs> taken = (sender, args) => set = args.Success;
			NotifyChange += taken;
			AlterServer(uid, pwd, null);
			NotifyChange -= taken;
			return set;
		}

		/// <summary>Swap in a different connection.</summary>
		/// <param name="alterConnect">Connection to swap in.</param>
		public void SwapConnection(IDFConnection alterConnect)
		{
			// Close runs first and clears the loaded data and stored connect string; they are
			// restored only if the swapped connection is open.
			Close();
			if (_connection.SwapConnection(alterConnect))
			{
				FSNotifyChangeArgs args = new FSNotifyChangeArgs(Enum.GetName(typeof(ItemType), ItemType.FedServerConnect));
				args.Item = this;
				args.Action = DataHubAction.Swapped;
				args.Success = true;
				// Swapped is always announced on success, and Open follows only when the new
				// connection is open.
				Notification(args);
				if (Connected)
				{
					ConnectedConnectString = _connection.ConnectionString;
					args.Action = DataHubAction.Open;
					Notification(args);
				}

			}
		}

		/// <summary>Open with a connection string.</summary>
		/// <param name="strConnection">Connection string.</param>
		/// <returns>Did the open occur.</returns>
		public bool OpenWith(string strConnection)
		{
			return OpenWith(strConnection, IntPtr.Zero);
		}

		/// <summary>Open with a connection string.</summary>
		/// <param name="strConnection">Connection string.</param>
		/// <param name="handleParent">Handle of parent object. </param>
		/// <returns>Did the open occur.</returns>
		public bool OpenWith(string strConnection, IntPtr handleParent)
		{
			// Any current connection is closed even when the new string is empty; in that case
			// nothing is opened and the result is false.
			Close();
			FSNotifyChangeArgs args = new FSNotifyChangeArgs(Enum.GetName(typeof(ItemType), ItemType.FedServerConnect));
			args.Item = this;
			args.Action = DataHubAction.Open;
			if (!string.IsNullOrEmpty(strConnection))
			{
				PerformOpen(strConnection, args, handleParent);
			}
			return Connected;
		}

		#endregion Common

		#region Server Connection

		/// <summary>Data access connection.</summary>
		internal DfxConnection Connection
		{
			get { return _connection; }
			private set { _connection = value; }
		}

		/// <summary>Data access ifo message event data.</summary>
		internal DacInfoMessageEventArgs InfoMessageArgs
		{
			get;
			set;
		}

		/// <summary>Object to indicate which objects have been loaded.</summary>
		[XmlIgnore]
		public Loaded Loaded
		{
			get;
			private set;
		}

		/// <summary>Can the last connection be reopened.</summary>
		[XmlIgnore]
		public bool CanReconnect
		{
			get { return AutoConnect && !string.IsNullOrEmpty(ConnectedConnectString); }
		}

		/// <summary>Data access object connection status.</summary>
		[XmlIgnore]
		public bool Connected
		{
			get
			{
				return Connection != null && Connection.IsOpen;
			}
		}

		/// <summary>Automaticlly connect.</summary>
		[XmlIgnore]
		public bool AutoConnect
		{
			get;
			set;
		}

		/// <summary>Common verbage for administrator.</summary>
		[XmlIgnore]
		public bool IsAdministrator
		{
			get { return IsEnterprise && ((IomServer)FedIomServer).IsAdministrator; }
		}

		/// <summary>Common verbage for administrator.</summary>
		[XmlIgnore]
		public bool IsAdministratorOrSystemUser
		{
			get { return IsAdministrator || IsSystemUser; }
		}

		/// <summary>Is system user.</summary>
		[XmlIgnore]
		public bool IsSystemUser
		{
			get
			{
				// The system-user check runs once per connection and is then cached; Close clears
				// the flag so the next connection checks again.
				if (!_determinedSystemUser && IsEnterprise)
				{
					_systemUser = false;
					// Only administrators are asked for their identity; everyone else is treated
					// as a non-system user.
					if (IsAdministrator)
					{
						FSNotifyChangeArgs args = new FSNotifyChangeArgs();
						UserIdentity identity = DataHubTask.GetIdentity(this, args);
						if (args.Success && (identity != null))
						{
							_systemUser = identity.IsSystem;
						}
					}
					_determinedSystemUser = true;
				}
				return _systemUser;
			}
		}

		/// <summary>Common verbage for administrator.</summary>
		[XmlIgnore]
		public bool IsAdministratorAuthServer
		{
			get { return IsEnterprise && ((IomServer)FedIomServer.AuthServer).IsAdministrator; }
		}

		/// <summary>Authentication Server User definition.</summary>
		[XmlIgnore]
		public User Identity
		{
			get
			{
				if ((_identity == null) && IsEnterprise)
				{
					// Create user definition.
					_identity = new User((IomItem)FedIomServer.AuthServer.Identity);
				}
				return _identity;
			}
			private set { _identity = null; }
		}

		/// <summary>Phrase to indicate an action to be executed at the administrator level.</summary>
		[XmlIgnore]
		public string RolePhrase
		{
			get
			{
				return IsAdministrator ? @" AS ADMINISTRATOR" : string.Empty;
			}
		}

		/// <summary>Close enterprise connections.</summary>
		public void CloseEnterprise()
		{
			if (null != FedIomServer)
			{
				// Close happens before the handlers are detached and the reference is cleared, so
				// IsEnterprise stays true until then.
				FedIomServer.Close();
				((IomServer)FedIomServer).InfoMessage -= OnIomInfoMessage;
				((IomServer)FedIomServer.AuthServer).InfoMessage -= OnIomInfoMessage;
				((IomServer)FedIomServer.AuthServer).PropertyChanged -= OnAuthServerPropertyChanged;
				FedIomServer = null;
				Identity = null;
				Notify("");
			}
		}

		/// <summary>Open the Enterprise connection.</summary>
		public void OpenEnterprise()
		{
			if (Connected)
			{
				CloseEnterprise();
				FedIomServer = null;
				FSNotifyChangeArgs args = new FSNotifyChangeArgs();
				SetIomArgs(DataHubAction.Open, "Authentication Service");
				IomServerAddress address = IomEnterprise.ToIomServerAddress(this);
				FedIomServer fedIomServer = new FedIomServer();
				IomServerAddress empty = null;

				try
				{
					// The out address is reported in the failure message below.
					fedIomServer.Open(address, out empty);
					// A partial open is closed so that only a fully open server is kept.
					if (!fedIomServer.IsFullOpen && fedIomServer.IsOpen)
					{
						fedIomServer.Close();
					}
				}
				catch (Exception) { }

				if (fedIomServer.IsFullOpen)
				{
					// The handlers are attached only once the server is fully open and assigned;
					// CloseEnterprise detaches the info handler.
					FedIomServer = fedIomServer;
					((IomServer)FedIomServer.AuthServer).InfoMessage += OnIomInfoMessage;
					((IomServer)FedIomServer.AuthServer).PropertyChanged += OnAuthServerPropertyChanged;
					LoadEnterpriseData();
				}
				else
				{
					((IomServer)fedIomServer).InfoMessage -= OnIomInfoMessage;
					args.Success = false;
					args.Message = IomAuthServerError;
					string authConnectInfo = @"Unknown";
					if (empty != null)
					{
						authConnectInfo = IomUtil.ConvertIomServerAddress(empty, false);
					}
					args.Message += Environment.NewLine + @"Auth Server Connection Info:" + Environment.NewLine + authConnectInfo;
					Notification(args);
				}
				// Shared notification data is reset so later Authentication Service messages start
				// fresh.
				ResetIomArgs();
			}
		}

		private void OnAuthServerPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
		}

		/// <summary>Determine if the Connection is an enterprise.</summary>
		public bool IsEnterprise
		{
			get { return null != FedIomServer; }
		}

		/// <summary>FedIom server class</summary>
		[XmlIgnore]
		public FedIomServer FedIomServer { get; private set; }

		#endregion Server Connection

		#region Load Items

		/// <summary>Data services loaded into this administration client.</summary>
		[XmlIgnore]
		public ObservableCollection<DataService> DataServices { get; private set; }

		/// <summary>Catalogs loaded into this administration client.</summary>
		[XmlIgnore]
		public ObservableCollection<Catalog> Catalogs { get; private set; }

		/// <summary>Schemas loaded into this administration client.</summary>
		[XmlIgnore]
		public ObservableCollection<Schema> Schemas { get; private set; }

		/// <summary>Data Sources loaded into this administration client.</summary>
		public ObservableCollection<DataSource> DataSources { get; set; }

		#endregion Load Items

		/// <summary>Initialize the FedServerConnect object.</summary>
		public override void Init()
		{
			_init();
		}

		#endregion Methods

		#region Members

		#region Error Messages

		/// <summary>The last error that occurred from connecting to the data source.</summary>
		[XmlIgnore]
		public string LastError { get; set; }

		#endregion Error Messages

		#endregion Members

		#region Open and Close

		/// <summary>Open a connection with integrated security.</summary>
		public void Open()
		{
			Open(null, IntPtr.Zero);
		}

		/// <summary>Open a connection.</summary>
		/// <param name="user">User login credentials.</param>
		public void Open(Credentials user)
		{
			Open(user, IntPtr.Zero);
		}

		/// <summary>Open a connection with integrated security.</summary>
		/// <param name="handleParent">Handle of parent object.</param>
		public void Open(IntPtr handleParent)
		{
			Open(null, handleParent);
		}

		/// <summary>Open a connection.</summary>
		/// <param name="userLogin">User login credentials, null for integrated security.</param>
		/// <param name="handleParent">Handle of parent object.</param>
		private void Open(Credentials userLogin, IntPtr handleParent)
		{
			if (Connected)
			{
				Close();
			}
			Identity = null;
			FSNotifyChangeArgs args = new FSNotifyChangeArgs(Enum.GetName(typeof(ItemType), ItemType.FedServerConnect));
			args.Action = DataHubAction.Open;
			args.Item = this;
			ConfigProperty connectAttr = GetConnectionAttr(userLogin);
			// With no credentials, SSPI=YES is added so the open uses integrated security, unless
			// the attributes already name SSPI.
			if (userLogin == null && !connectAttr.Contains(KeyWords.AttrSSPI))
			{
				connectAttr.Add(KeyWords.AttrSSPI, KeyWords.AttrYes);
			}
			string connectString = connectAttr.ToPropertyString();
			connectString = StringUtil.RemoveWhiteSpace(connectString);
			PerformOpen(connectString, args, handleParent);
		}

		/// <summary>Reopen the last connection.</summary>
		public void Reopen()
		{
			if (!Connected)
			{
				FSNotifyChangeArgs args = new FSNotifyChangeArgs();
				args.Action = DataHubAction.Open;
				args.Item = this;
				PerformOpen(ConnectedConnectString, args, IntPtr.Zero);
			}
		}

		/// <summary>Open the connection.</summary>
		/// <param name="connectString">Connection string.</param>
		/// <param name="args">Notification data.</param>
		private void PerformOpen(string connectString, FSNotifyChangeArgs args)
		{
			PerformOpen(connectString, args, IntPtr.Zero);
		}

		/// <summary>Data access info message handler.</summary>
		private void OnInfoMessage(object sender, DacInfoMessageEventArgs args)
		{
			InfoMessageArgs.Assign(args);
		}

		/// <summary>Open the connection.</summary>
		/// <param name="connectString">Connection string.</param>
		/// <param name="args">Notification data.</param>
		/// <param name="handleParent">Handle of parent object.</param>
		private void PerformOpen(string connectString, FSNotifyChangeArgs args, IntPtr handleParent)
		{
			Identity = null;
			// The password value is obscured before the connect string is put into the
			// notification content.
			args.Content = StringUtil.ObscureValue(connectString, KeyWords.AttrPWD);
			try
			{
				args.Start();
				Connection.ConnectionString = connectString;
				Connection.Open(handleParent);
				args.Success = Connection.IsOpen;
				if (args.Success)
				{
					// The info message handler is attached only after a successful open; Close
					// detaches it.
					Connection.InfoMessage += OnInfoMessage;
					// The connect string is stored only on success, which is what CanReconnect and
					// Reopen rely on.
					ConnectedConnectString = Connection.ConnectionString;
					LoginTime = DateTime.Now;
					LastVerified = DateTime.Now;
				}
				else
				{
					args.Message = Connection.LastError;
					LastError = args.Message;
					log.Debug("PerformOpen:  " + args.Message);
				}
			}
			catch (Exception ex)
			{
				args.Message = ex.Message;
				Log("PerformOpen", ex);
				args.Logged = true;
			}
			Notification(args);
		}

		/// <summary>Close the data access and enterprise connections.</summary>
		public void CloseConnection()
		{
			if (Connected)
			{
				Connection.Close();
				CloseEnterprise();
				Identity = null;
				Notify("");
			}
		}

		/// <summary>Close the connection.</summary>
		public void Dispose()
		{
			Close();
		}

		/// <summary>Close the connection and clear the loaded data.</summary>
		public void Close()
		{
			_determinedSystemUser = false;
			FSNotifyChangeArgs args = null;
			if (Connected)
			{
				// The enterprise connection is closed before the data connection.
				CloseEnterprise();
				args = new FSNotifyChangeArgs(Enum.GetName(typeof(ItemType), ItemType.FedServerConnect));
				args.Action = DataHubAction.Close;
				args.Item = this;
				Connection.InfoMessage -= OnInfoMessage;
				args.Start();
				Connection.Close();
				args.Stop();
				args.Success = true;
			}
			ClearDataSet();
			// Loaded data is cleared whether or not a connection was open; data sources are kept
			// by ClearData().
			ClearData();
			// Clearing the connect string makes CanReconnect false until the next successful open.
			ConnectedConnectString = string.Empty;
			// A close notification is sent only if a connection was actually open.
			if (args != null)
			{
				Notification(args);
			}
		}

		#endregion Open and Close

		#region Find Items

		/// <summary>Find the data service of a domain.</summary>
		/// <param name="domainName">Domain name.</param>
		/// <returns>Data service or null.</returns>
		public DataService FindDataServiceDomain(string domainName)
		{
			foreach (DataService service in DataServices)
			{
				// The domain match is case-sensitive, and services with no domain never match.
				if (!string.IsNullOrEmpty(service.Domain) && string.Compare(service.Domain, domainName, false) == 0)
				{
					return service;
				}
			}
			return null;
		}

		/// <summary>Find an authentication domain.</summary>
		/// <param name="name">Domain name.</param>
		/// <returns>Domain or null.</returns>
		public AuthDomain FindDomain(string name)
		{
			// The name match ignores case; items that are not AuthDomain give null.
			return GetDomainList().FirstOrDefault(item => string.Compare(name, item.Name, true) == 0) as AuthDomain;
		}

		/// <summary>Find a data service.</summary>
		/// <param name="name">Data service name.</param>
		/// <returns>Data service or null.</returns>
		public DataService FindDataService(string name)
		{
			return DataServices.FirstOrDefault(item => string.Compare(name, item.Name, true) == 0);
		}

		/// <summary>Find a catalog.</summary>
		/// <param name="name">Catalog name.</param>
		/// <returns>Catalog or null.</returns>
		public Catalog FindCatalog(string name)
		{
			return Catalogs.FirstOrDefault(item => string.Compare(name, item.Name, true) == 0);
		}

		/// <summary>Find a schema.</summary>
		/// <param name="catalog">Catalog name.</param>
		/// <param name="name">Schema name.</param>
		/// <returns>Schema or null.</returns>
		public Schema FindSchema(string catalog, string name)
		{
			return Schemas.FirstOrDefault(item => string.Compare(catalog, item.CatalogName, true) == 0 && string.Compare(name, item.Name, true) == 0);
		}

		/// <summary>Find a data source.</summary>
		/// <param name="name">Data source name.</param>
		/// <returns>Data source or null.</returns>
		public DataSource FindDataSource(string name)
		{
			return DataSources.FirstOrDefault(item => string.Compare(name, item.Name, true) == 0);
		}

		/// <summary>Find a group in the Authentication Server.</summary>
		/// <param name="name">Group name.</param>
		/// <returns>Group or null.</returns>
		public User FindGroup(string name)
		{
			if (IsEnterprise)
			{
				AuthGroup group = FedIomServer.AuthServer.GetGroupByName(name);
				if (group != null)
				{
					return new User(group);
				}
			}
			return null;
		}

		/// <summary>Find a user in the Authentication Server.</summary>
		/// <param name="name">User name.</param>
		/// <returns>User or null.</returns>
		public User FindUser(string name)
		{
			if (IsEnterprise)
			{
				AuthSubject subject = FedIomServer.AuthServer.GetSubjectByName(name);
				if (subject != null)
				{
					return new User(subject);
				}
			}
			return null;
		}

		/// <summary>Find a user in the Authentication Server by ID.</summary>
		/// <param name="id">User ID.</param>
		/// <returns>User or null.</returns>
		public User FindUserByID(string id)
		{
			if (IsEnterprise)
			{
				AuthSubject subject = FedIomServer.AuthServer.GetSubjectByID(id);
				if (subject != null)
				{
					return new User(subject);
				}
			}
			return null;
		}

		#endregion Find Items

		#region Execute

		/// <summary>Execute an action on an item.</summary>
		/// <param name="action">Action to perform.</param>
		/// <param name="item">Item to act on.</param>
		/// <returns>Did the action succeed.</returns>
		internal bool Execute(DataHubAction action, DataHubItem item)
		{
			DataHubTask task = ModelUtility.CreateTask(action, this, item);
			if (task != null)
			{
				FSNotifyChangeArgs args = new FSNotifyChangeArgs(item.ItemType.ToString());
				args.Action = task.DataHubAction;
				args.Item = item;
				return Execute(task, args, true);
			}
			return false;
		}

		/// <summary>Execute a task.</summary>
		/// <param name="dhTask">Task to execute.</param>
		/// <param name="dhArgs">Notification data.</param>
		/// <returns>Did the task succeed.</returns>
		internal bool Execute(DataHubTask dhTask, FSNotifyChangeArgs dhArgs)
		{
			return Execute(dhTask, dhArgs, true);
		}

		/// <summary>Execute a task.</summary>
		/// <param name="dhTask">Task to execute.</param>
		/// <param name="dhArgs">Notification data.</param>
		/// <param name="bNotify">Send a notification.</param>
		/// <returns>Did the task succeed.</returns>
		internal bool Execute(DataHubTask dhTask, FSNotifyChangeArgs dhArgs, bool bNotify)
		{
			bool success = false;
			if (Connected)
			{
				if (!IsAuthServiceItem(dhArgs.Item))
				{
					string sql = dhTask.Prepare();
					dhTask.ExecuteNonQuery(sql, dhArgs);
					if (dhArgs.Success)
					{
						// Apply runs only on success, so the local model changes only after the
						// server has accepted the change.
						dhTask.Apply();
						success = dhArgs.Success;
					}
				}
				else
				{
					dhArgs.Message = InvalidType;
				}
				// A notification is sent even for a refused item type, but only while connected.
				if (bNotify)
				{
					Notification(dhArgs);
				}
			}
			return success;
		}

		/// <summary>Update an item.</summary>
		/// <param name="item">Item to update.</param>
		/// <returns>Did the update succeed.</returns>
		public bool Update(DataHubItem item)
		{
			return Execute(DataHubAction.Update, item);
		}

		/// <summary>Is the item managed by the Authentication Service.</summary>
		/// <param name="item">Item to check.</param>
		/// <returns>Is an Authentication Service item.</returns>
		private bool IsAuthServiceItem(DataHubItem item)
		{
			switch (item.ItemType)
			{
				case ItemType.AdminUser:
				case ItemType.User:
				case ItemType.UserMap:
				case ItemType.UserAccount:
				case ItemType.ExternalAccount:
					return true;
				default:
					return false;
			}
		}

		/// <summary>Create an item.</summary>
		/// <param name="item">Item to create.</param>
		/// <returns>Did the create succeed.</returns>
		public bool Create(DataHubItem item)
		{
			return Execute(DataHubAction.Create, item);
		}

		/// <summary>Delete an item.</summary>
		/// <param name="item">Item to delete.</param>
		/// <returns>Did the delete succeed.</returns>
		public bool Delete(DataHubItem item)
		{
			return Execute(DataHubAction.Delete, item);
		}

		/// <summary>Rename an item.</summary>
		/// <param name="item">Item to rename.</param>
		/// <param name="newName">New name.</param>
		/// <returns>Did the rename succeed.</returns>
		public bool Rename(DataHubItem item, string newName)
		{
			DataHubTask task = ModelUtility.CreateTask(DataHubAction.Rename, this, item);
			if (task != null)
			{
				// Only tasks of type TaskRename can take the new name; anything else returns
				// false.
				TaskRename renameTask = task as TaskRename;
				if (renameTask != null)
				{
					renameTask.NewName = newName;
					FSNotifyChangeArgs args = new FSNotifyChangeArgs(item.ItemType.ToString());
					args.Action = task.DataHubAction;
					args.Item = item;
					return Execute(renameTask, args);
				}
			}
			return false;
		}

		#endregion Execute

		#region Retrieve

		/// <summary>Refresh the accounts of a user.</summary>
		/// <param name="user">User to refresh.</param>
		/// <returns>Did the refresh succeed.</returns>
		private bool RefreshUserAccounts(User user)
		{
			bool success = false;
			FSNotifyChangeArgs args = new FSNotifyChangeArgs();
			args.Action = DataHubAction.Retrieve;
			args.ItemType = ItemType.UserAccount;
			User found = FindUser(user.Name);
			if (found != null)
			{
				found.UserAccounts.Clear();
				RetrieveInfoView view = new RetrieveInfoView(InfoView.User_Accounts);
				// Single quotes in the name are doubled so the value stays inside the SQL literal.
				view.Where = string.Format("USER_NAME='{0}'", Attr.DoubleUpSingle(found.Name));
				success = Retrieve(view, args);
			}
			return success;
		}

		/// <summary>Retrieve an info view.</summary>
		/// <param name="retrieveView">View to retrieve.</param>
		/// <param name="dhArgs">Notification data.</param>
		/// <returns>Did the retrieve succeed.</returns>
		private bool Retrieve(RetrieveInfoView retrieveView, FSNotifyChangeArgs dhArgs)
		{
			dhArgs.Success = false;
			// When disconnected, one reconnect with the last connect string is tried if
			// AutoConnect allows it.
			if (!Connected && AutoConnect && CanReconnect)
			{
				Reopen();
			}
			if (Connected)
			{
				TaskRetrieve task = new TaskRetrieve(this);
				task.ExecuteQuery(retrieveView, dhArgs);
				if (dhArgs.Success)
				{
					task.Apply(retrieveView.InfoView);
				}
			}
			return dhArgs.Success;
		}

		/// <summary>Retrieve an info view.</summary>
		/// <param name="infoView">View to retrieve.</param>
		/// <param name="dhArgs">Notification data.</param>
		/// <returns>Did the retrieve succeed.</returns>
		private bool Retrieve(InfoView infoView, FSNotifyChangeArgs dhArgs)
		{
			dhArgs.Success = false;
			if (!Connected && AutoConnect && CanReconnect)
			{
				Reopen();
			}
			if (Connected)
			{
				TaskRetrieve task = new TaskRetrieve(this);
				RetrieveInfoView view = new RetrieveInfoView(infoView);
				task.ExecuteQuery(view, dhArgs);
				if (dhArgs.Success)
				{
					// Loaded is marked before Apply, and only for a full info view retrieve; the
					// filtered overload leaves Loaded alone.
					Loaded.Set(infoView);
					task.Apply(infoView);
				}
			}
			return dhArgs.Success;
		}

		/// <summary>Clear all loaded data except the data sources.</summary>
		public void ClearData()
		{
			// All flags are set except the data source ones, so data sources survive.
			Loaded loaded = new Loaded();
			loaded.SetAll();
			loaded.Clear(LoadedItem.DataSources);
			loaded.Clear(ItemType.DataSource);
			ClearData(loaded);
		}

		/// <summary>Clear loaded data.</summary>
		/// <param name="loaded">Items to clear.</param>
		public void ClearData(Loaded loaded)
		{
			if (loaded.DataServices)
			{
				DataServices.Clear();
				Loaded.Clear(LoadedItem.CompleteDataService);
			}
			if (loaded.DataSources)
			{
				DataSources.Clear();
				Loaded.Clear(LoadedItem.CompleteDataSource);
			}
			if (loaded.Catalogs)
			{
				Catalogs.Clear();
				Schemas.Clear();
				Loaded.Clear(LoadedItem.CompleteCatalog);
			}
		}

		/// <summary>Load the data services.</summary>
		/// <returns>Did the load succeed.</returns>
		public bool LoadDataService()
		{
			FSNotifyChangeArgs args = new FSNotifyChangeArgs();
			args.Action = DataHubAction.Retrieve;
			args.ItemType = ItemType.DataService;
			ClearData((Loaded)LoadedItem.DataServices);
			// Each later view loads only if the one before succeeded; every successful stage sends
			// its own notification.
			Retrieve(InfoView.Data_Services, args);
			if (args.Success)
			{
				Notification(args);
				Retrieve(InfoView.Config_Data_Services, args);
			}
			// The final notification is sent even on failure and carries the last stage's result.
			Notification(args);
			return args.Success;
		}

		/// <summary>Load the enterprise data.</summary>
		private void LoadEnterpriseData()
		{
			FSNotifyChangeArgs args = new FSNotifyChangeArgs();
			args.Action = DataHubAction.Retrieve;
			if (IsEnterprise)
			{
				SetIomArgs(args.Action, "Domain", true);
				SetIomArgs(args.Action, "Shared Login", true);
				ResetIomArgs();
			}
		}

		/// <summary>Load the data sources.</summary>
		/// <returns>Did the load succeed.</returns>
		public bool LoadDataSource()
		{
			FSNotifyChangeArgs args = new FSNotifyChangeArgs();
			args.Action = DataHubAction.Retrieve;
			args.ItemType = ItemType.DataSource;
			ClearData((Loaded)LoadedItem.DataSources);
			Retrieve(InfoView.Data_Source_Names, args);
			if (args.Success)
			{
				Notification(args);
				Retrieve(InfoView.DSN_Content, args);
				if (args.Success)
				{
					Notification(args);
					Retrieve(InfoView.Config_Dsns, args);
				}
			}
			Notification(args);
			return args.Success;
		}

		/// <summary>Load the catalogs and schemas.</summary>
		/// <returns>Did the load succeed.</returns>
		public bool LoadCatalog()
		{
			FSNotifyChangeArgs args = new FSNotifyChangeArgs();
			args.Action = DataHubAction.Retrieve;
			args.ItemType = ItemType.Catalog;
			// Clearing catalogs also clears schemas, because schemas belong to catalogs.
			ClearData((Loaded)LoadedItem.Catalogs);
			Retrieve(InfoView.Catalogs, args);
			if (args.Success)
			{
				Notification(args);
				Retrieve(InfoView.Config_Catalogs, args);
				if (args.Success)
				{
					Notification(args);
					Retrieve(InfoView.Schemas, args);
					if (args.Success)
					{
						Notification(args);
						Retrieve(InfoView.Config_Schemas, args);
					}
				}
			}
			Notification(args);
			return args.Success;
		}

		/// <summary>Load the users.</summary>
		/// <returns>Did the load succeed.</returns>
		public bool LoadUser()
		{
			ClearData((Loaded)LoadedItem.Users);
			return true;
		}

		#endregion Retrieve

		#region Privileges

		/// <summary>Get the privileges of an entity.</summary>
		/// <param name="entity">Entity to get the privileges for.</param>
		/// <param name="grantee">Grantee, null for explicit privileges.</param>
		public void GetPrivilegeFor(DataHubItem entity, User grantee)
		{
			GetPrivilegeFor(entity, grantee, false);
		}

		/// <summary>Get the privileges of an entity.</summary>
		/// <param name="entity">Entity to get the privileges for.</param>
		/// <param name="grantee">Grantee, null for explicit privileges.</param>
		/// <param name="effective">Get the effective privileges.</param>
		public void GetPrivilegeFor(DataHubItem entity, User grantee, bool effective)
		{
			if (Connected && entity != null)
			{
				if (entity.IsDataHub)
				{
					// Server-level (DataHub) entities are queried as the special "__SERVER__" data
					// service.
					entity = new DataService(KeyWords.AttrDataHubServiceName);
				}
				TaskPrivilege task = new TaskPrivilege(this);
				task.Entity = entity;
				task.Grantee = grantee;
				task.Effective = effective;
				RetrieveInfoView view = new RetrieveInfoView(task.InfoView);
				FSNotifyChangeArgs args = new FSNotifyChangeArgs(view.InfoView.ToString());
				args.Action = DataHubAction.Privilege;
				// With no grantee, the explicit privilege list is returned in Tag; with a grantee,
				// the single privilege is returned in Item.
				if (grantee == null)
				{
					args.Action = DataHubAction.PrivilegeExplicit;
				}
				view.OrderBy = task.OrderBy;
				view.Where = task.Where;
				task.ExecuteQuery(view, args);
				if (args.Success)
				{
					task.Apply();
					if (grantee != null)
					{
						args.Item = task.Privilege;
					}
					else
					{
						args.Tag = task.PrivilegeItems;
					}
				}
				Notification(args);
			}
		}

		/// <summary>Submit one privilege type for all privileges.</summary>
		/// <param name="privilege">Privilege to submit.</param>
		/// <param name="privType">Privilege type to set.</param>
		/// <returns>Did the submit succeed.</returns>
		public bool SubmitPrivilegeAll(Privilege privilege, PrivilegeType privType)
		{
			bool submitted = false;
			if (Connected && privilege != null)
			{
				bool isSystemUser = IsSystemUser;
				// A system user setting None takes the single statement path below, even for
				// groups or server-level entities.
				bool systemRevoke = isSystemUser && privType == PrivilegeType.None;
				User grantee = FindUser(privilege.Grantee) ?? FindGroup(privilege.Grantee);
				if (grantee == null)
				{
					// A grantee unknown to the Authentication Service ends the call with false and
					// sends no notification.
					return false;
				}
				// Groups and server-level privileges are set one item at a time through
				// SubmitPrivilege instead of one all-items statement.
				bool perItem = grantee.IsGroup || privilege.EntityType == ItemType.FedServerConnect;
				if (perItem && !systemRevoke)
				{
					bool skip = false;
					bool adminOnly = false;
					foreach (KeyValuePair<PrivilegeName, PrivilegeItem> pair in privilege.PrivilegeItems)
					{
						PrivilegeItem item = pair.Value;
						// Each item goes back to its original value first, so only the requested
						// type is applied as a change.
						item.RevertToOriginal();
						// Non-system users never change the Administer privilege.
						skip = !isSystemUser && item.PrivilegeName == PrivilegeName.Administer;
						if (!skip && grantee.IsGroup)
						{
							// Groups skip AccountRegistration and CreateDsn.
							skip = item.PrivilegeName == PrivilegeName.AccountRegistration || item.PrivilegeName == PrivilegeName.CreateDsn;
						}
						if (skip)
						{
							// A skipped item stays skipped only while it is unset (None); if it
							// already holds a type, the skip is lifted, although Administer is
							// still blocked for non-system users by adminOnly below.
							skip = item.PrivilegeType == PrivilegeType.None;
						}
						adminOnly = item.PrivilegeName == PrivilegeName.Administer && !isSystemUser;
						if (!skip && !adminOnly)
						{
							// Administrators who are not the system user cannot change items whose
							// grantor is SYSTEM.
							if (isSystemUser || (IsAdministrator && string.Compare(item.Grantor, KeyWords.AttrSystem) != 0))
							{
								item.PrivilegeType = privType;
							}
						}
					}
					return SubmitPrivilege(privilege);
				}

				TaskPrivilege task = new TaskPrivilege(this);
				task.Privilege = privilege;
				FSNotifyChangeArgs args = new FSNotifyChangeArgs(privilege.ItemType.ToString());
				args.Action = DataHubAction.PrivilegeSubmitAll;
				args.Item = privilege;
				string sql = TaskPrivilege.PrepareSubmitAll(privilege, privType);
				if (!string.IsNullOrEmpty(sql))
				{
					// RolePhrase adds " AS ADMINISTRATOR" only for administrators, so the
					// statement runs at that role level.
					sql += RolePhrase;
					task.ExecuteNonQuery(sql, args);
					task.ApplySubmit(privType, args.Success);
					submitted = args.Success;
					Notification(args);
				}
			}
			return submitted;
		}

		/// <summary>Submit the changed privileges.</summary>
		/// <param name="privilege">Privilege to submit.</param>
		/// <returns>Did the submit succeed.</returns>
		public bool SubmitPrivilege(Privilege privilege)
		{
			return SubmitPrivilege(privilege, true);
		}

		/// <summary>Submit the changed privileges.</summary>
		/// <param name="privilege">Privilege to submit.</param>
		/// <param name="bNotify">Send notifications.</param>
		/// <returns>Did the submit succeed.</returns>
		public bool SubmitPrivilege(Privilege privilege, bool bNotify)
		{
			bool submitted = false;
			// Nothing is sent unless at least one privilege item has changed.
			if (Connected && privilege != null && privilege.CountChanged > 0)
			{
				TaskPrivilege task = new TaskPrivilege(this);
				task.Privilege = privilege;
				FSNotifyChangeArgs args = new FSNotifyChangeArgs(privilege.ItemType.ToString());
				args.Action = DataHubAction.PrivilegeSubmit;
				args.Item = privilege;
				// A changed item is of one of the three types, so at least one pass runs.
				submitted = true;

				// Changes are submitted in three passes: revokes (None) first, then grants, then
				// denies. Each pass runs only if PrepareSubmit yields SQL for that type.
				string sql = TaskPrivilege.PrepareSubmit(privilege, PrivilegeType.None);
				if (!string.IsNullOrEmpty(sql))
				{
					sql += RolePhrase;
					task.ExecuteNonQuery(sql, args);
					task.ApplySubmit(PrivilegeType.None, args.Success);
					submitted &= args.Success;
					if (bNotify)
					{
						Notification(args);
					}
					// Task state is refreshed after the revoke pass, before the grant and deny
					// passes run.
					task.Refresh(sql);
				}

				sql = TaskPrivilege.PrepareSubmit(privilege, PrivilegeType.Grant);
				if (!string.IsNullOrEmpty(sql))
				{
					sql += RolePhrase;
					task.ExecuteNonQuery(sql, args);
					task.ApplySubmit(PrivilegeType.Grant, args.Success);
					// The result is true only when every pass that ran succeeded.
					submitted &= args.Success;
					if (bNotify)
					{
						Notification(args);
					}
				}

				sql = TaskPrivilege.PrepareSubmit(privilege, PrivilegeType.Deny);
				if (!string.IsNullOrEmpty(sql))
				{
					sql += RolePhrase;
					task.ExecuteNonQuery(sql, args);
					task.ApplySubmit(PrivilegeType.Deny, args.Success);
					submitted &= args.Success;
					if (bNotify)
					{
						Notification(args);
					}
				}
			}
			return submitted;
		}

		#endregion Privileges

		#region Cleanup

		/// <summary>Double up the double quotes of a quoted identifier.</summary>
		/// <param name="value">Identifier.</param>
		/// <returns>Escaped identifier.</returns>
		private static string DoubleUpDouble(string value)
		{
			return value == null ? null : value.Replace("\"", "\"\"");
		}

		/// <summary>Drop an authorization identifier.</summary>
		/// <param name="id">Authorization identifier.</param>
		/// <param name="args">Notification data.</param>
		/// <returns>Did the drop succeed.</returns>
		public bool DropAuthorizationID(string id, out FSNotifyChangeArgs args)
		{
			// Double quotes in the id are doubled to keep it one quoted identifier; a"b becomes
			// "a""b".
			string sql = string.Format("DROP AUTHORIZATION \"{0}\" FORCE", DoubleUpDouble(id));
			args = new FSNotifyChangeArgs("DropAuthorization");
			args.Action = DataHubAction.Cleanup;
			args.Content = sql;
			// Without both an enterprise and an open connection no SQL runs, and the result is
			// whatever args.Success holds by default.
			if (IsEnterprise && Connected)
			{
				DataHubTask task = new DataHubTask(this);
				task.ExecuteNonQuery(sql, args);
			}
			return args.Success;
		}

		/// <summary>Drop an authorization identifier and transfer its objects to a new owner.</summary>
		/// <param name="id">Authorization identifier.</param>
		/// <param name="newOwnerName">Name of the new owner.</param>
		/// <param name="args">Notification data.</param>
		/// <returns>Did the transfer succeed.</returns>
		public bool TransferAuthorizationID(string id, string newOwnerName, out FSNotifyChangeArgs args)
		{
			// The new owner name is trimmed before quoting; the id is not.
			string sql = string.Format("DROP AUTHORIZATION \"{0}\" TRANSFER TO \"{1}\"", DoubleUpDouble(id), DoubleUpDouble(newOwnerName.Trim()));
			args = new FSNotifyChangeArgs("TransferAuthorization");
			args.Action = DataHubAction.Cleanup;
			args.Content = sql;
			if (IsEnterprise && Connected)
			{
				DataHubTask task = new DataHubTask(this);
				task.ExecuteNonQuery(sql, args);
			}
			return args.Success;
		}

		/// <summary>Get the authorization identifiers without a name.</summary>
		/// <param name="args">Notification data.</param>
		/// <returns>Orphaned identifiers.</returns>
		public IList<string> GetOrphanedIdentifiers(out FSNotifyChangeArgs args)
		{
			string sql = "Select * from authorization_identifiers ai where ai.name is null";
			args = new FSNotifyChangeArgs("OrphanedIdentifiers");
			args.Action = DataHubAction.Cleanup;
			args.Content = sql;
			List<string> identifiers = new List<string>();
			if (IsEnterprise && Connected)
			{
				DataHubTask task = new DataHubTask(this);
				task.ExecuteSql(sql, args);
				if (args.Success && args.RowsReturned > 0 && args.Results != null)
				{
					foreach (DataRow row in args.Results.Rows)
					{
						// Rows are read only when the result has an ID column; empty or non-string
						// IDs are skipped.
						if (args.Results.Columns.Contains("ID"))
						{
							string id = row["ID"] as string;
							if (!string.IsNullOrEmpty(id))
							{
								identifiers.Add(id);
							}
						}
					}
				}
			}
			return identifiers;
		}

		/// <summary>Get the data sources whose owner has no name.</summary>
		/// <param name="args">Notification data.</param>
		/// <returns>Orphaned data sources.</returns>
		public IList<DataSource> GetOrphanedDsns(out FSNotifyChangeArgs args)
		{
			string sql = "Select * from data_source_names dsn left outer join authorization_identifiers ai on  dsn.Owner_id = ai.id where ai.name is null";
			args = new FSNotifyChangeArgs("OrphanedIdentifiers");
			args.Action = DataHubAction.Cleanup;
			args.Content = sql;
			List<DataSource> dataSources = new List<DataSource>();
			if (IsEnterprise && Connected)
			{
				DataHubTask task = new DataHubTask(this);
				task.ExecuteSql(sql, args);
				if (args.Success && args.RowsReturned > 0 && args.Results != null)
				{
					foreach (DataRow row in args.Results.Rows)
					{
						dataSources.Add(Mapping.CreateDataSource(row));
					}
				}
			}
			return dataSources;
		}

		/// <summary>Get the privileges whose grantor has no name.</summary>
		/// <param name="args">Notification data.</param>
		/// <returns>Orphaned privileges.</returns>
		public IList<PrivilegeItem> GetOrphanedPrivileges(out FSNotifyChangeArgs args)
		{
			string sql = "Select * from dsn_privileges priv left outer join authorization_identifiers ai on  priv.Grantor_ID = ai.ID where ai.name is null";
			args = new FSNotifyChangeArgs("OrphanedPrivileges");
			args.Action = DataHubAction.Cleanup;
			args.Content = sql;
			List<PrivilegeItem> privileges = new List<PrivilegeItem>();
			if (IsEnterprise && Connected)
			{
				DataHubTask task = new DataHubTask(this);
				task.ExecuteSql(sql, args);
				if (args.Success && args.RowsReturned > 0 && args.Results != null)
				{
					foreach (DataRow row in args.Results.Rows)
					{
						privileges.Add(Mapping.CreatePrivilegeItem(row, InfoView.DSN_Privileges));
					}
				}
				// The second query reuses the same task and args, so the returned args describe
				// only this query.
				sql = "Select * from privileges priv left outer join authorization_identifiers ai on  priv.Grantor_ID = ai.ID where ai.name is null";
				task.ExecuteSql(sql, args);
				if (args.Success && args.RowsReturned > 0 && args.Results != null)
				{
					foreach (DataRow row in args.Results.Rows)
					{
						privileges.Add(Mapping.CreatePrivilegeItem(row, InfoView.Privileges));
					}
				}
			}
			return privileges;
		}

		#endregion Cleanup

		#region Server

		/// <summary>Execute a SQL statement.</summary>
		/// <param name="sql">SQL statement.</param>
		public void Execute(string sql)
		{
			if (Connected)
			{
				FSNotifyChangeArgs args = new FSNotifyChangeArgs("GENERAL");
				args.Action = DataHubAction.DDLExecute;
				args.Content = sql;
				DataHubTask task = new DataHubTask(this);
				task.ExecuteSql(sql, args);
				Notification(args);
			}
		}

		/// <summary>Alter the server options.</summary>
		/// <param name="uidManager">Shared login manager UID.</param>
		/// <param name="pwdManager">Shared login manager password.</param>
		/// <param name="sharedLoginKey">Shared login key.</param>
		public void AlterServer(string uidManager, string pwdManager, string sharedLoginKey)
		{
			AlterServer(uidManager, pwdManager, sharedLoginKey, Ignore);
		}

		/// <summary>Alter the server options.</summary>
		/// <param name="uidManager">Shared login manager UID.</param>
		/// <param name="pwdManager">Shared login manager password.</param>
		/// <param name="sharedLoginKey">Shared login key.</param>
		/// <param name="traceFilePath">Trace file path.</param>
		public void AlterServer(string uidManager, string pwdManager, string sharedLoginKey, string traceFilePath)
		{
			// The manager is changed only when both the UID and the password are non-empty; a UID
			// without a password leaves the manager alone.
			bool setManager = !string.IsNullOrEmpty(uidManager) && !string.IsNullOrEmpty(pwdManager);
			// Only null leaves the key alone; an empty string is still sent as the new key.
			bool setKey = sharedLoginKey != null;
			string currentTracePath = TraceFilePath;
			// The trace path counts as changed only if it differs from the cached TRACEFILEPATH,
			// ignoring case, and is not the "ignore" marker. For example, a cached "C:\Trace" and
			// a passed "c:\trace" give no change, and the short overload passes "ignore" so it
			// never touches the trace setting.
			bool traceChanged = string.Compare(traceFilePath, currentTracePath, true) != 0 && string.Compare(traceFilePath, Ignore, true) != 0;
			// A changed path that is empty or all whitespace means drop the option rather than set
			// it to blank.
			bool dropTrace = traceChanged && string.IsNullOrEmpty(traceFilePath.Trim());
			// Dropping and setting exclude each other, so a blank path never goes into the options
			// block.
			bool setTrace = dropTrace ? false : traceChanged;
			FSNotifyChangeArgs args = new FSNotifyChangeArgs("GENERAL");
			args.Action = DataHubAction.DDLExecute;
			DataHubTask task = new DataHubTask(this);
			if (setManager || setKey || setTrace)
			{
				// All chosen options go into one ALTER SERVER statement, in this order: key,
				// manager and password, then trace path, with a comma only between two of them.
				string sql = "alter server {options ";
				if (setKey)
				{
					sql = string.Format("{0} xset sharedloginkey '{1}'", sql, Attr.DoubleUpSingle(sharedLoginKey));
				}
				if (setManager)
				{
					sql = string.Format("{0}{1} xset sharedloginmanager '{2}', xset sharedloginpassword '{3}'", sql, setKey ? "," : string.Empty, Attr.DoubleUpSingle(uidManager), Attr.DoubleUpSingle(pwdManager));
				}
				if (setTrace)
				{
					sql = string.Format("{0}{1} xset TRACEFILEPATH '{2}'", sql, (setKey || setManager) ? "," : string.Empty, Attr.DoubleUpSingle(traceFilePath));
				}
				sql += "}";
				task.ExecuteSql(sql, args);
				// The cached Config values are updated only after the server accepts the
				// statement, so SharedLoginKey, SharedLoginManager and TraceFilePath match the
				// server.
				if (args.Success)
				{
					if (setManager)
					{
						Config.Set(Attr.SharedLoginManager, uidManager);
						Config.Set(Attr.SharedLoginPassword, pwdManager);
					}
					if (setKey)
					{
						Config.Set(Attr.SharedLoginKey, sharedLoginKey);
					}
					if (setTrace)
					{
						Config.Set(Attr.TraceFilePath, traceFilePath);
					}
				}
				Notification(args);
			}
			// The drop runs as its own statement after any set statement and reuses the same
			// notification data.
			if (dropTrace)
			{
				task.ExecuteSql("ALTER SERVER {OPTIONS DROP TRACEFILEPATH}", args);
				if (args.Success)
				{
					Config.Set(Attr.TraceFilePath, traceFilePath);
				}
				Notification(args);
			}
		}

		#endregion Server

		#region Authentication Server

		/// <summary>Get the Authentication Server domains.</summary>
		/// <returns>Domains.</returns>
		public IList<IomItem> GetDomainList()
		{
			if (IsEnterprise)
			{
				return FedIomServer.AuthServer.ListDomains(string.Empty);
			}
			return new List<IomItem>();
		}

		/// <summary>Convert Authentication Server items to users.</summary>
		/// <param name="list">Authentication Server items.</param>
		/// <param name="isGroup">Are the items groups.</param>
		/// <returns>Users.</returns>
		public IList<User> GetUserList(IList<IomItem> list, bool isGroup)
		{
			IList<User> users = new List<User>();
			if (list != null)
			{
				User user = null;
				foreach (IomItem item in list)
				{
					// Null entries are skipped, and a null list gives an empty result.
					if (null != item)
					{
						user = new User(item);
						user.IsGroup = isGroup;
						users.Add(user);
					}
				}
			}
			return users;
		}

		/// <summary>Get the external accounts of the shared login key.</summary>
		/// <returns>External accounts.</returns>
		public IList<ExternalAccount> GetExternalAccountList()
		{
			List<ExternalAccount> accounts = new List<ExternalAccount>();
			if (IsEnterprise)
			{
				ExternalAccount account = null;
				AuthMap map = null;
				string sharedLoginKey = SharedLoginKey;
				IList<IomItem> maps = FedIomServer.AuthServer.ListMaps(string.Empty);
				if (maps != null)
				{
					foreach (IomItem item in maps)
					{
						map = item as AuthMap;
						// Only maps with a principal domain whose grouping key matches the shared
						// login key, ignoring case, are returned.
						if (!string.IsNullOrEmpty(map.Principal.DomainName) && string.Compare(sharedLoginKey, map.GroupingKey, true) == 0)
						{
							account = new ExternalAccount(map);
							account.SetDataHub(this);
							accounts.Add(account);
						}
					}
				}
			}
			return accounts;
		}

		/// <summary>List the Authentication Server groups.</summary>
		/// <param name="searchFilter">Search filter.</param>
		/// <returns>Groups.</returns>
		public IList<User> ListGroups(string searchFilter)
		{
			IList<IomItem> groups = null;
			if (IsEnterprise)
			{
				groups = FedIomServer.AuthServer.ListGroups(searchFilter);
			}
			return GetUserList(groups, true);
		}

		/// <summary>List the Authentication Server users.</summary>
		/// <param name="searchFilter">Search filter.</param>
		/// <returns>Users.</returns>
		public IList<User> ListUsers(string searchFilter)
		{
			IList<IomItem> subjects = null;
			if (IsEnterprise)
			{
				subjects = FedIomServer.AuthServer.ListSubjects(searchFilter);
			}
			return GetUserList(subjects, false);
		}

		#endregion Authentication Server

		#region Notification

		/// <summary>Empty administration object.</summary>
		[XmlIgnore]
		public static FedServerAdmin Empty
		{
			get { return s_empty; }
		}

		/// <summary>Raised when an action has been performed.</summary>
		public event EventHandler<FSNotifyChangeArgs> NotifyChange;

		/// <summary>Send a notification.</summary>
		/// <param name="property">Property name.</param>
		/// <param name="action">Action performed.</param>
		/// <param name="item">Item acted on.</param>
		private void Notification(string property, DataHubAction action, DataHubItem item)
		{
			if (NotifyChange != null)
			{
				Notification(new FSNotifyChangeArgs(property, action, item));
			}
		}

		/// <summary>Send a notification.</summary>
		/// <param name="dhArgs">Notification data.</param>
		public void Notification(FSNotifyChangeArgs dhArgs)
		{
			// The message is cleaned before handlers see it.
			dhArgs.Message = General.CleanupErrorMessage(dhArgs.Message);
			EventHandler<FSNotifyChangeArgs> handler = NotifyChange;
			if (handler != null)
			{
				handler(this, dhArgs);
			}
			// Failures are logged once; the Logged flag stops repeat logging when the same args
			// are sent again.
			if (!dhArgs.Success && !dhArgs.Logged)
			{
				string message = string.Format("{0} - {1}", dhArgs.PropertyName, dhArgs.Message);
				log.Debug(message);
				dhArgs.Logged = true;
			}
		}

		/// <summary>Notification data for Authentication Service messages.</summary>
		private FSNotifyChangeArgs IomInfoArgs
		{
			get
			{
				if (iomArgs == null)
				{
					iomArgs = new FSNotifyChangeArgs("Authentication Service", DataHubAction.AuthServer);
				}
				return iomArgs;
			}
		}

		/// <summary>Reset the Authentication Service notification data.</summary>
		private void ResetIomArgs()
		{
			iomArgs = null;
		}

		/// <summary>Set the Authentication Service notification data.</summary>
		/// <param name="action">Action performed.</param>
		/// <param name="content">Content description.</param>
		private void SetIomArgs(DataHubAction action, string content)
		{
			SetIomArgs(action, content, false);
		}

		/// <summary>Set the Authentication Service notification data.</summary>
		/// <param name="action">Action performed.</param>
		/// <param name="content">Content description.</param>
		/// <param name="plural">Make the content plural.</param>
		private void SetIomArgs(DataHubAction action, string content, bool plural)
		{
			// Clearing first makes the IomInfoArgs getter build new args before action and content
			// are set.
			iomArgs = null;
			IomInfoArgs.Action = action;
			IomInfoArgs.Content = content;
			if (plural)
			{
				// Plural just adds "s", giving for example "Domain" then "Domains".
				IomInfoArgs.Content += "s";
			}
		}

		/// <summary>Suppress Authentication Service messages.</summary>
		public bool IomInfoSuppress
		{
			get { return _iomInfoSuppress; }
			set
			{
				_iomInfoSuppress = value;
				Notify("IomInfoSuppress");
			}
		}

		/// <summary>Authentication Service info message handler.</summary>
		private void OnIomInfoMessage(object sender, IomEventArgs args)
		{
			if (!IomInfoSuppress && !args.IsEmpty)
			{
				// The message is the content label, a newline, then the service text; for example
				// "Domains" followed by the message on the next line.
				IomInfoArgs.Message = string.Format("{1}{0}{2}", Environment.NewLine, IomInfoArgs.Content, args.Message);
				Notification(IomInfoArgs);
				// Resetting after each message means the next one gets fresh args with the default
				// action and content.
				iomArgs = null;
			}
		}

		/// <summary>Log a debug message.</summary>
		/// <param name="message">Message.</param>
		internal static void Log(string message)
		{
			log.Debug(message);
		}

		/// <summary>Log an error.</summary>
		/// <param name="message">Message.</param>
		/// <param name="ex">Exception.</param>
		internal static void Log(string message, Exception ex)
		{
			log.Error(message, ex);
		}

		#endregion Notification
	}
}
