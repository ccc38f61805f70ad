/*
 * Wraps one administrative operation against the federation server connection held by a
 * FedServerAdmin, along with shared helpers that run SQL on that connection and report through an
 * FSNotifyChangeArgs. Subclasses override DataHubAction, Prepare and Apply: Prepare fills Sql for
 * the current Item, and Apply updates the admin hub's in-memory lists. The execution helpers share
 * a pattern: put the statement in dhArgs.Content, call Start, run the command, set Success and
 * Message, dispose the command and call Stop. ExecuteSql also classifies ad hoc statements by
 * keyword and, after a successful CREATE, ALTER or DROP, reloads the matching cached list on the
 * hub.
 */
using System;
using System.Data;
using System.Text;
using FendeVel.Platform.General;
using FendeVel.Unity;
using FendeVel.Unity.DataAccess;

namespace FendeVel.Platform.FedServer
{
	internal class DataHubTask
	{
		// Data Hub Task
		private void _init() 
		{
			AdminHub = null;
			Item = null;
			Sql = string.Empty;
		}
		
		public DataHubTask() 
		{
			_init();
		}
		public DataHubTask(FedServerAdmin admin) 
		{
			_init();
			AdminHub = admin;
		}
		
		public DataHubTask(FedServerAdmin admin, DataHubItem item) 
		{
			_init();
			AdminHub = admin;
			Item = item;
		}
		
		/// <summary>
		/// Returns None here; each subclass overrides it to name the action it performs.
		/// </summary>
		public virtual DataHubAction DataHubAction {get{ return DataHubAction.None;}}
		
		public FedServerAdmin AdminHub {get; set;}
		public DataHubItem Item {get; set;}
		public string Sql {get; set;}
		
		/// <summary>
		/// True only when both an item and an admin hub are set; ExecuteQuery does nothing unless
		/// this holds.
		/// </summary>
		public virtual bool Valid 
		{ 
			get 
			{  
				return Item != null && AdminHub != null; 
			} 
		}
		protected void InitSql() 
		{
			Sql = string.Empty;
		}

		/// <summary>
		/// A null item keeps the current Item, so a task built with an item can be re-prepared by
		/// passing null.
		/// </summary>
		public virtual string Prepare (DataHubItem item)
		{
			if (item != null) 
			{
				Item = item;
			}
			return Prepare();
		}
		
		/// <summary>
		/// The base version only clears Sql and returns the empty string; subclasses override it to
		/// build their statement.
		/// </summary>
		public virtual string Prepare()
		{
			InitSql();
			return Sql;
		}

		/// <summary>
		/// Does nothing in the base class; subclasses apply the effect of their statement to the
		/// hub's cached lists.
		/// </summary>
		public virtual void Apply()
		{

		}


		/// <summary>
		/// Single quotes in the user name are doubled so the name stays inside its SQL literal, for
		/// example a'b becomes a''b; a null user name is formatted as an empty value.
		/// </summary>
		private static string AdminCheckSql(string userName) 
		{
			return string.Format("SELECT PRIVILEGE_TYPE FROM PRIVILEGES WHERE DATA_SERVICE = '{0}' AND PRIVILEGE_NAME='{1}'  AND GRANTEE='{2}'",
			                     KeyWords.AttrDataHubServiceName, 
			                     PrivilegeName.Administer.ToString(), 
			                     userName == null ? null : userName.Replace("'", "''"));
		}

		/// <summary>
		/// Returns UserIdentity.Empty unless the hub is connected and the IDENTITY query returns at
		/// least one row; only the first row is read. A DacException is logged and leaves the
		/// result empty, and in that case Success stays false and no notification is sent.
		/// </summary>
		public static UserIdentity GetIdentity(FedServerAdmin adminHub, FSNotifyChangeArgs dhArgs) 
		{
			UserIdentity result = UserIdentity.Empty; 
			
			if (adminHub != null && adminHub.Connected) 
			{
				DataTable dt = null;
				try 
				{
					string sql = "SELECT * FROM IDENTITY";
					dhArgs.Content = sql;
					dhArgs.Success = false;
					dhArgs.Start();
					dt = FendeVel.Unity.DataAccess.DfxConnection.GetDataTable(
						adminHub.Connection, 
						sql, 
						"IDENTITY"); 
						
				} 
				catch (DacException de) 
				{
					FedServerAdmin.Log("GetIdentity" ,de);
				}

				// Only a returned table counts as success, and the hub is notified even when that
				// table has no rows.
				if (dt != null) 
				{
					dhArgs.Success = true;
					dhArgs.Stop();
					int rows = dt.Rows.Count;
					dhArgs.RowsReturned = rows;
					adminHub.Notification(dhArgs);
					
					if (rows > 0) 
					{
						DataRow dr = dt.Rows[0];
						result = new UserIdentity();
						result.UserName = Mapping.GetStringValue(dr, "USER_NAME");
						result.Domain = Mapping.GetStringValue(dr, "AUTH_DOMAIN");
						result.UserID = Mapping.GetStringValue(dr, "AUTH_ID");
						// IsAdministrator comes from the hub, not from the IDENTITY row.
						result.IsAdministrator = adminHub.IsAdministrator; 
						return result;
					} 
				} 
			}

			return result;
		}
		

		/// <summary>
		/// Runs a statement that returns no rows. The text put into Content has PWD and PASSWORD
		/// values obscured, but the command runs the unchanged text. Nothing happens, not even
		/// Start, when AdminHub is null; when the hub is set but disconnected, Start and Stop run
		/// with no command.
		/// </summary>
		public void ExecuteNonQuery(string sql, FSNotifyChangeArgs dhArgs) 
		{
			FendeVel.Unity.DataAccess.DfxCommand sqlCommand = null;
			
			if (AdminHub != null) 
			{
				string s = StringUtil.ObscureValue(sql, KeyWords.AttrPWD);
				s = StringUtil.ObscureValue(s, KeyWords.AttrPASSWORD);
				
				dhArgs.Content = s;
				dhArgs.Start();

				try
				{
					if (AdminHub.Connected) 
					{
						sqlCommand = new DfxCommand();
						
						sqlCommand.CommandText = sql;
						sqlCommand.Connection = AdminHub.Connection;
						int rows = sqlCommand.ExecuteNonQuery();
						// A negative row count means failure; the message is the connection's
						// LastError, or DefaultErrorMessage when that is empty.
						dhArgs.Success = rows >= 0;
						
						if (!dhArgs.Success) 
						{
							if (!string.IsNullOrEmpty(AdminHub.Connection.LastError))
							{
								dhArgs.Message = AdminHub.Connection.LastError;
							} 
							else 
							{
								dhArgs.Message = KeyWords.DefaultErrorMessage;
							}
						}
					}
					
				}
				catch (Exception e) 
				{
					dhArgs.Message = e.ToString();
					dhArgs.PropertyName = "ExecuteNonQuery";
				}
				finally 
				{
					if (sqlCommand != null) 
					{
						sqlCommand.Dispose();
					}
				}
				dhArgs.Stop();
			}
		}

		/// <summary>
		/// Returns the first DDLType name, in declaration order, that occurs anywhere in the
		/// upper-cased text, or None when none does.
		/// </summary>
		private DDLType GetDDLType(string sqlUpper) 
		{
			foreach (string en  in Enum.GetNames(typeof(DDLType))) 
			{
				string sEn = en.ToUpper();
				if (sqlUpper.Contains(sEn)) 
				{
					return (DDLType) Enum.Parse(typeof(DDLType), en);
				}
			}
			return DDLType.None;
		}
		
		/// <summary>
		/// Unlike GetDDLType, this loop does not stop at a match, so the last EntityType name in
		/// declaration order that appears in the text wins. That entity is then mapped to an
		/// ItemType, and entities missing from the switch give None.
		/// </summary>
		private ItemType GetItemType(string sqlUpper) 
		{
			EntityType entity = EntityType.None;
			
			foreach (string en  in Enum.GetNames(typeof(EntityType))) 
			{
				string sEn = en.ToUpper();
				if (sqlUpper.Contains(sEn)) 
				{
					entity = (EntityType) Enum.Parse(typeof(EntityType), en);
				}
			}
			
			switch (entity) 
			{
			case EntityType.SERVICE:
				return ItemType.DataService;
			case EntityType.DSN:
				return ItemType.DataSource;
			case EntityType.CATALOG:
				return ItemType.Catalog;
			case EntityType.SCHEMA:
				return ItemType.Schema;
			case EntityType.USER:
				return ItemType.User;
			case EntityType.ACCOUNT:
				return ItemType.UserAccount;
			case EntityType.MAPPING:
				return ItemType.UserMap;
			case EntityType.PRIVILEGE:
				return ItemType.Privilege;
			}
			return ItemType.None;
		}
		
		/// <summary>
		/// Upper-cases only characters outside quotes, so quoted names keep their case. A single or
		/// double quote opens a quoted span, the next quote of either kind closes it, and quote
		/// characters are copied as they are; for example drop dsn "MyDsn" becomes DROP DSN
		/// "MyDsn".
		/// </summary>
		private static string ToUpper(string input) 
		{
			// we must worry about case sensitive DSN names.
			// only to UPPER the parts outside of quotes.
			bool inQuote = false;
			StringBuilder sb = new StringBuilder();
			char cUpper = ' ';
			foreach (char c in input) 
			{
				cUpper = c;
				if (inQuote) 
				{
					if (c == '\'' || c == '"') 
					{
						inQuote = false;
					}
				}
				else 
				{
					if (c == '\'' || c == '"') 
					{
						inQuote = true;
					}
					else 
					{
						cUpper = Char.ToUpper(c);
					}
				}
				sb.Append(cUpper);
			}
			return sb.ToString();
		}
		
		/// <summary>
		/// Runs an ad hoc statement. The upper-cased copy is used only to classify the statement
		/// and to build the text recorded in Content, while the command runs the original text.
		/// SELECT fills dhArgs.Results and anything else runs as a non-query; on success the hub's
		/// caches are refreshed through ApplySuccessfulAdHocDDL.
		/// </summary>
		internal void ExecuteSql(string sql, FSNotifyChangeArgs dhArgs) 
		{
			if (AdminHub != null && AdminHub.Connected) 
			{
				AdminHub.InfoMessageArgs.Init();
				dhArgs.Success = false;
				
				// the original sql for eobject and passwords, etc... the uppercased for checking language.
				string sqlUpper = ToUpper(sql);

				dhArgs.ItemType = GetItemType(sqlUpper);
				dhArgs.DDLType = GetDDLType(sqlUpper);
				// some special cases
				if (ItemType.None == dhArgs.ItemType) 
				{
					// When no entity keyword was found, DROP, REVOKE and GRANT statements are
					// treated as privilege statements.
					switch (dhArgs.DDLType) 
					{
					case DDLType.Drop:
					case DDLType.Revoke:
					case DDLType.Grant:
						dhArgs.ItemType = ItemType.Privilege;
						break;
					}
				}

				// PWD, SHAREDLOGINPASSWORD and PASSWORD values are obscured in the text recorded
				// in Content.
				string obscured = StringUtil.ObscureValue(sqlUpper, KeyWords.AttrPWD, true);
				obscured = StringUtil.ObscureValue(obscured, KeyWords.AttrSHAREDLOGINPASSWORD, true);

				dhArgs.Content = StringUtil.ObscureValue(obscured, KeyWords.AttrPASSWORD, true);

				FendeVel.Unity.DataAccess.DfxCommand sqlCommand = null;
				dhArgs.Start();
				try
				{
					if (DDLType.Select == dhArgs.DDLType) 
					{
						const string SResults = "Results";
						dhArgs.Results = FendeVel.Unity.DataAccess.DfxConnection.GetDataTable(
							AdminHub.Connection,
							sql, 
							SResults); 
						// A null table leaves Success false, so the message below is taken from
						// LastError or the default.
						if (null != dhArgs.Results) 
						{
							dhArgs.RowsReturned = dhArgs.Results.Rows.Count;
							dhArgs.Success = true;
						}
					}
					else 
					{
						sqlCommand = new FendeVel.Unity.DataAccess.DfxCommand();
						sqlCommand.Connection = AdminHub.Connection;
						sqlCommand.CommandText = sql; // original case
						int rows = sqlCommand.ExecuteNonQuery();
						
						dhArgs.Success = rows >= 0;
					}
					
					if (!dhArgs.Success) 
					{
						if (!string.IsNullOrEmpty(AdminHub.Connection.LastError))
						{
							dhArgs.Message = AdminHub.Connection.LastError;
						} 
						else 
						{
							dhArgs.Message = KeyWords.DefaultErrorMessage;
						}
					} 
				}
				catch (Exception e) 
				{
					// The exception is logged here and Logged is set, so callers can tell the
					// error was already recorded.
					dhArgs.Message = e.ToString();
					FedServerAdmin.Log("ExecuteSql" ,e);
					dhArgs.Logged = true;
				}
				finally 
				{
					if (sqlCommand != null) 
					{
						sqlCommand.Dispose();
					}
				}
				dhArgs.Stop();
				if (dhArgs.Success) 
				{
					ApplySuccessfulAdHocDDL(dhArgs);
				}
			}
		}
		
		/// <summary>
		/// Only successful CREATE, ALTER and DROP statements on a connected hub reload anything;
		/// SELECT and every other DDL type return at once. ItemType then picks which list is
		/// reloaded, and types not in the second switch, such as Privilege, reload nothing.
		/// </summary>
		internal void ApplySuccessfulAdHocDDL(FSNotifyChangeArgs dhArgs) 
		{
			if (dhArgs.Success) 
			{
				if (AdminHub != null && AdminHub.Connected) 
				{
					switch (dhArgs.DDLType) 
					{
					case DDLType.Select:
						return;
					case DDLType.Create:
						break;
					case DDLType.Alter:
						break;
					case DDLType.Drop:
						break;
					default:
						return;
					}
					
					switch (dhArgs.ItemType) 
					{
					case ItemType.DataService:
					case ItemType.ExternalAccount:
						AdminHub.LoadDataService();
						break;
					case ItemType.Catalog:
					case ItemType.Schema:
						AdminHub.LoadCatalog();
						break;
					case ItemType.DataSource:
						AdminHub.LoadDataSource();
						break;
					case ItemType.User:
					case ItemType.UserMap:
					case ItemType.UserAccount:
						AdminHub.LoadUser();
						break;
					}
				
				}
			}
		}
		
		// general
		internal void ExecuteQuery(RetrieveInfoView view, FSNotifyChangeArgs dhArgs) 
		{
			// Runs a view's query into the hub's DataSet as a table named after view.InfoView. Any
			// existing table of that name is removed first, so Fill creates it afresh instead of
			// adding to the old rows.
			if (Valid) 
			{
				int rows = 0;
				FendeVel.Unity.DataAccess.DfxCommand sqlCommand = null;
				dhArgs.Content = view.Query;
				dhArgs.Start();
				DataTable dt = AdminHub.DataSet.Tables[view.InfoView.ToString()];
				
				if (dt != null) 
				{
					AdminHub.DataSet.Tables.Remove(dt);
				}
				
				try
				{
					if (AdminHub.Connected) 
					{
						AdminHub.InfoMessageArgs.Init();
						sqlCommand = new DfxCommand();
						sqlCommand.CommandText = view.Query;
						sqlCommand.Connection = AdminHub.Connection;
						DfxDataAdapter adapter = new DfxDataAdapter();
						adapter.DfxCommand = sqlCommand;
						adapter.TableName = view.InfoView.ToString();
						rows = adapter.Fill(AdminHub.DataSet);
						// InfoMessageArgs was reset before the fill, so any informational message
						// raised during it marks the query as failed and is reported as an Error
						// action on the hub.
						dhArgs.Success = AdminHub.InfoMessageArgs.IsEmpty;
						if (!dhArgs.Success) 
						{
							dhArgs.Item = AdminHub;
							dhArgs.Action = DataHubAction.Error;
							dhArgs.Message = AdminHub.InfoMessageArgs.Message;
						}
					}
				}
				catch (Exception e) 
				{
					dhArgs.Message = e.ToString();
					FedServerAdmin.Log("ExecuteQuery" ,e);
					dhArgs.Logged = true;
				}
				finally 
				{
					if (sqlCommand != null) 
					{
						sqlCommand.Dispose();
					}
				}
				dhArgs.Stop();
				dhArgs.RowsReturned = rows;
			}
		}
	}
}
