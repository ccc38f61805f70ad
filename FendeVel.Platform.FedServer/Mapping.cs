/*
 * Converts rows of ADO.NET DataTables into the platform's model objects and writes those objects
 * back into rows. For each kind of object a Get method walks a table's rows and returns a list in
 * row order, a Create method reads one row, and a matching writer fills a row from an object. All
 * of them go through the shared column-name constants, so a read and a later write hit the same
 * columns. Most readers cast columns directly, so a missing column or a DBNull value throws, while
 * GetStringValue turns both into an empty string. ItemType and InfoView decide which columns apply
 * to config and privilege rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime;
using FendeVel;
using FendeVel.Platform.General;
using FendeVel.Platform.FedServer;


namespace FendeVel.Platform.FedServer
{
	internal static class Mapping
	{
		/// <summary>
		/// Column names shared by the readers and writers below. A reader and its writer must use
		/// the same constant, or a round trip would move a value into a different column.
		/// </summary>
		private const string s_data_service_name = "DATA_SERVICE_NAME";
		private const string s_domain = "DOMAIN";
		private const string s_dsn_name = "DSN_NAME";
		private const string s_dsn_type = "DSN_TYPE";
		private const string s_owner = "OWNER";
		private const string s_owner_name = "OWNER_NAME";
		private const string s_owner_id = "OWNER_ID";
		private const string s_sequence = "SEQUENCE";
		private const string s_data = "DATA";
		private const string s_desc = "DESC";
		private const string s_type = "TYPE";
		private const string s_content = "CONTENT";
		private const string s_version = "VERSION";
		private const string s_format = "FORMAT";
		private const string s_user_id = "USER_ID";
		private const string s_user_domain = "USER_DOMAIN";
		private const string s_user_name = "USER_NAME";
		private const string s_expires = "EXPIRES";
		private const string s_native_catalog_name = "NATIVE_CATALOG_NAME";
		private const string s_catalog_name = "CATALOG_NAME";
		private const string s_schema_name = "SCHEMA_NAME";
		private const string s_data_service = "DATA_SERVICE";
		private const string s_grantable = "GRANTABLE";
		/// <summary>
		/// Unlike the other column names this one is public, so code outside this class can name
		/// the privilege type column.
		/// </summary>
		public const string s_privilege_type = "PRIVILEGE_TYPE";
		private const string s_privilege_name = "PRIVILEGE_NAME";
		private const string s_grantee = "GRANTEE";
		private const string s_grantor = "GRANTOR";
		private const string s_grantor_id = "GRANTOR_ID";
		private const string s_inherited = "INHERITED";
		private const string s_source_object_level = "SOURCE_OBJECT_LEVEL";
		private const string s_source_grantee = "SOURCE_GRANTEE";
		private const string s_source_grantee_type = "SOURCE_GRANTEE_TYPE";
		private const string s_group = "GROUP";

		/// <summary>
		/// Never returns null. A null row, a missing column (the DataRow indexer throws
		/// ArgumentException) or a non-string or DBNull value (the "as" cast gives null) all come
		/// back as string.Empty.
		/// </summary>
		internal static string GetStringValue(DataRow dataRow, string columnName)
		{
			string returnStr = string.Empty;
			if (dataRow != null)
			{
				try
				{
					returnStr = dataRow[columnName] as string;
				}
				catch (ArgumentException)
				{
					returnStr = string.Empty;
				}
				if (returnStr == null)
				{
					returnStr = string.Empty;
				}
			}
			return returnStr;
		}

		private static int GetIntegerValue(DataRow dataRow, string columnName)
		{
			int nullValue = 0;
			int returnValue = nullValue;
			if (dataRow != null)
			{
				try
				{
					returnValue = (int)dataRow[columnName];
				}
				catch (ArgumentException argEx)
				{
					returnValue = nullValue;
					FedServerAdmin.Log("GetIntegerValue", argEx);
				}
			}
			return returnValue;
		}

		/// <summary>
		/// A null table gives an empty list rather than null. Otherwise there is one DataService
		/// per row, in the table's row order.
		/// </summary>
		internal static List<DataService> GetDataServices(DataTable dataTable)
		{
			// Serialised on s_lock, so only one thread builds a data service list at a time.
			lock (s_lock)
			{
				List<DataService> dataServices = new List<DataService>();
				if (dataTable != null)
				{
					DataService dataService = null;
					foreach (DataRow dataRow in dataTable.Rows)
					{
						dataService = Mapping.CreateDataService(dataRow);
						dataServices.Add(dataService);
					}
				}
				return dataServices;
			}
		}

		/// <summary>
		/// Both table-server keywords map to GARRETRA_TABLE_SERVER; string.Compare here is
		/// case-sensitive, so other casings fall through. Any other name goes to
		/// StringUtil.FromString, with ServiceType.None passed as the fallback.
		/// </summary>
		internal static ServiceType StringToDataServiceType(string serviceTypeName)
		{
			if (string.Compare(serviceTypeName, KeyWords.AttrGarretraTableServer) == 0 || string.Compare(serviceTypeName, KeyWords.AttrTableServer) == 0)
			{
				return (ServiceType.GARRETRA_TABLE_SERVER);
			}
			return (FendeVel.Platform.General.StringUtil.FromString<ServiceType>(serviceTypeName, ServiceType.None));
		}
		/// <summary>
		/// Inverse of StringToDataServiceType, but not one-to-one: a row typed with AttrTableServer
		/// reads as GARRETRA_TABLE_SERVER and is written back as AttrGarretraTableServer. All other
		/// types are written with the enum's own name.
		/// </summary>
		internal static string DataServiceTypeToString(ServiceType type)
		{
			if (type == ServiceType.GARRETRA_TABLE_SERVER)
			{
				return (KeyWords.AttrGarretraTableServer);
			}
			return (type.ToString());
		}

		/// <summary>
		/// Reads through GetStringValue, so missing or null columns leave empty strings instead of
		/// throwing.
		/// </summary>
		internal static DataService CreateDataService(DataRow dataRow)
		{
			DataService dataService = new DataService();
			dataService.Name = Mapping.GetStringValue(dataRow, Mapping.s_data_service_name);
			dataService.Version = Mapping.GetStringValue(dataRow, Mapping.s_version);
			dataService.Domain = Mapping.GetStringValue(dataRow, Mapping.s_domain);
			string serviceTypeName = Mapping.GetStringValue(dataRow, Mapping.s_type);
			dataService.ServiceType = Mapping.StringToDataServiceType(serviceTypeName);
			return dataService;
		}

		/// <summary>
		/// Each of the four columns must exist in the row's table, or the indexer throws
		/// ArgumentException.
		/// </summary>
		internal static void SetDataRow(DataRow dataRow, DataService ds)
		{
			dataRow[Mapping.s_data_service_name] = ds.Name;
			dataRow[Mapping.s_domain] = ds.Domain;
			dataRow[Mapping.s_type] = DataServiceTypeToString(ds.ServiceType);
			dataRow[Mapping.s_version] = ds.Version;
		}

		internal static List<DataSource> GetDataSources(DataTable dataTable)
		{
			List<DataSource> dataSources = new List<DataSource>();
			if (dataTable != null)
			{
				DataSource dataSource = null;
				foreach (DataRow dataRow in dataTable.Rows)
				{
					dataSource = Mapping.CreateDataSource(dataRow);
					dataSources.Add(dataSource);
				}
			}
			return dataSources;
		}

		/// <summary>
		/// DATA_SERVICE_NAME, DSN_NAME, DESC and FORMAT must exist and hold strings; a DBNull there
		/// makes the cast throw InvalidCastException.
		/// </summary>
		internal static DataSource CreateDataSource(DataRow dataRow)
		{
			DataSource dataSource = new DataSource();
			dataSource.DataServiceName = (string)dataRow[Mapping.s_data_service_name];
			dataSource.Name = (string)dataRow[Mapping.s_dsn_name];
			dataSource.Description = (string)dataRow[Mapping.s_desc];
			dataSource.Format = (string)dataRow[Mapping.s_format];
			// OWNER takes precedence over OWNER_NAME. If neither column exists, Owner is left as a
			// new DataSource has it.
			if(dataRow.Table.Columns.Contains(Mapping.s_owner))
			{
				dataSource.Owner = (string)dataRow[Mapping.s_owner];
			}
			else
			if (dataRow.Table.Columns.Contains(Mapping.s_owner_name))
			{
				dataSource.Owner = (string)dataRow[Mapping.s_owner_name];
			}
			// OWNER_ID is optional and is read whichever owner column was used.
			if (dataRow.Table.Columns.Contains(Mapping.s_owner_id))
			{
				dataSource.OwnerID = (string)dataRow[Mapping.s_owner_id];
			}
			return dataSource;
		}

		internal static void SetDataRow(DataRow dataRow, DataSource dsn)
		{
			dataRow[Mapping.s_data_service_name] = dsn.DataServiceName;
			dataRow[Mapping.s_dsn_name] = dsn.Name;
			dataRow[Mapping.s_format] = dsn.Format;
			// DSN_TYPE is always written as KeyWords.Connect, whatever the DataSource holds.
			dataRow[Mapping.s_dsn_type] = KeyWords.Connect;
			// Mirrors the reader: tables with OWNER get only that column, while tables without it
			// must have both OWNER_NAME and OWNER_ID.
			if(dataRow.Table.Columns.Contains(Mapping.s_owner))
			{
				dataRow[Mapping.s_owner] = dsn.Owner;
			}
			else
			{
				dataRow[Mapping.s_owner_name] = dsn.Owner;
				dataRow[Mapping.s_owner_id] = dsn.OwnerID;
			}
			dataRow[Mapping.s_desc] = dsn.Description;
		}

		internal static List<User> GetUsers(DataTable dataTable)
		{
			List<User> users = new List<User>();
			if (dataTable != null)
			{
				User user = null;
				foreach (DataRow dataRow in dataTable.Rows)
				{
					user = Mapping.CreateUser(dataRow);
					users.Add(user);
				}
			}
			return users;
		}

		internal static User CreateUser(DataRow dataRow)
		{
			User user = new User();
			user.Name = (string)dataRow[Mapping.s_user_name];
			user.Type = (string)dataRow[Mapping.s_type];
			// The unboxing cast needs EXPIRES to hold a DateTime; DBNull or any other type throws
			// InvalidCastException.
			DateTime expDate = (DateTime)dataRow[Mapping.s_expires];
			// expDate <= DateTime.MinValue is true only when it equals MinValue, so a row holding
			// MinValue counts as never expiring, as do system and group users.
			user.NeverExpires = (user.IsSystem || user.IsGroup || expDate <= DateTime.MinValue);
			user.ExpireDate = expDate;
			return user;
		}

		internal static void SetDataRow(DataRow dataRow, User user)
		{
			dataRow[Mapping.s_user_name] = user.Name;
			dataRow[Mapping.s_type] = user.Type;
			// Stored as text from DateTime.ToString(), so the format follows the current culture
			// rather than being a typed DateTime.
			dataRow[Mapping.s_expires] = user.ExpireDate.ToString();
		}

		internal static List<UserAccount> GetUserAccounts(DataTable dataTable)
		{
			List<UserAccount> users = new List<UserAccount>();
			if (dataTable != null)
			{
				UserAccount user = null;
				foreach (DataRow dataRow in dataTable.Rows)
				{
					user = Mapping.CreateUserAccount(dataRow);
					users.Add(user);
				}
			}
			return users;
		}

		/// <summary>
		/// USER_NAME, USER_ID and USER_DOMAIN must all exist and hold strings.
		/// </summary>
		internal static UserAccount CreateUserAccount(DataRow dataRow)
		{
			UserAccount user = new UserAccount();
			user.UserName = (string)dataRow[Mapping.s_user_name];
			user.UserID = (string)dataRow[Mapping.s_user_id];
			user.Domain = (string)dataRow[Mapping.s_user_domain];
			return user;
		}

		internal static void SetDataRow(DataRow dataRow, UserAccount userAccount)
		{
			dataRow[Mapping.s_user_name] = userAccount.UserName;
			dataRow[Mapping.s_user_id] = userAccount.UserID;
			dataRow[Mapping.s_user_domain] = userAccount.Domain;
		}

		internal static List<Catalog> GetCatalogs(DataTable dataTable)
		{
			List<Catalog> catalogs = new List<Catalog>();
			if (dataTable != null)
			{
				Catalog catalog = null;
				foreach (DataRow dataRow in dataTable.Rows)
				{
					catalog = Mapping.CreateCatalog(dataRow);
					catalogs.Add(catalog);
				}
			}
			return catalogs;
		}

		/// <summary>
		/// ExternalName comes from NATIVE_CATALOG_NAME, while Name comes from CATALOG_NAME.
		/// </summary>
		internal static Catalog CreateCatalog(DataRow dataRow)
		{
			Catalog catalog = new Catalog();
			catalog.Name = (string)dataRow[Mapping.s_catalog_name];
			catalog.ExternalName = (string)dataRow[Mapping.s_native_catalog_name];
			catalog.DataServiceName = (string)dataRow[Mapping.s_data_service_name];
			return catalog;
		}

		internal static void SetDataRow(DataRow dataRow, Catalog item)
		{
			dataRow[Mapping.s_catalog_name] = item.Name;
			dataRow[Mapping.s_native_catalog_name] = item.ExternalName;
			dataRow[Mapping.s_data_service_name] = item.DataServiceName;
		}

		internal static List<Schema> GetSchemas(DataTable dataTable)
		{
			List<Schema> schemas = new List<Schema>();
			if (dataTable != null)
			{
				Schema item = null;
				foreach (DataRow dataRow in dataTable.Rows)
				{
					item = Mapping.CreateSchema(dataRow);
					schemas.Add(item);
				}
			}
			return schemas;
		}

		/// <summary>
		/// The schema's owner is read from USER_NAME and its parent catalog from CATALOG_NAME.
		/// </summary>
		internal static Schema CreateSchema(DataRow dataRow)
		{
			Schema item = new Schema();
			item.Name = (string)dataRow[Mapping.s_schema_name];
			item.UserName = (string)dataRow[Mapping.s_user_name];
			item.CatalogName = (string)dataRow[Mapping.s_catalog_name];
			return item;
		}

		internal static void SetDataRow(DataRow dataRow, Schema item)
		{
			dataRow[Mapping.s_schema_name] = item.Name;
			dataRow[Mapping.s_user_name] = item.UserName;
			dataRow[Mapping.s_catalog_name] = item.CatalogName;
		}

		/// <summary>
		/// Builds the full Config list for the table and hands it to Config.PropertyString to turn
		/// into a single string.
		/// </summary>
		internal static string GetConfigPropertyString(DataTable dataTable, ItemType itemType)
		{
			return (Config.PropertyString(GetConfig(dataTable, itemType)));
		}

		/// <summary>
		/// The same itemType applies to every row, so every Config in the list takes its parent
		/// from the same column.
		/// </summary>
		internal static List<Config> GetConfig(DataTable dataTable, ItemType itemType)
		{
			List<Config> configs = new List<Config>();

			if (dataTable != null)
			{
				Config config = null;
				foreach (DataRow dataRow in dataTable.Rows)
				{
					config = Mapping.CreateConfig(dataRow, itemType);
					configs.Add(config);
				}
			}
			return configs;
		}

		/// <summary>
		/// Chooses the column that names a config row's parent object. Any other ItemType gives an
		/// empty string, which tells CreateConfig and SetDataRow to skip the parent column.
		/// </summary>
		private static string ParentName(ItemType itemType)
		{
			switch (itemType)
			{
				case ItemType.DataService:
					return (Mapping.s_data_service_name);
				case ItemType.Catalog:
					return (Mapping.s_catalog_name);
				case ItemType.DataSource:
					return (Mapping.s_dsn_name);
				case ItemType.Schema:
					return (Mapping.s_schema_name);
				default:
					return (string.Empty);
			}
		}

		/// <summary>
		/// Example: for ItemType.Catalog, a row with SEQUENCE 3, DATA "x" and CATALOG_NAME "c1"
		/// gives Sequence 3, Data "x" and ParentName "c1".
		/// </summary>
		internal static Config CreateConfig(DataRow dataRow, ItemType itemType)
		{
			Config config = new Config();
			string parentName = ParentName(itemType);
			// Unboxing needs the column to hold an int exactly; a long or decimal value throws
			// InvalidCastException.
			config.Sequence = (int)dataRow[Mapping.s_sequence];
			config.Data = (string)dataRow[Mapping.s_data];
			if (!string.IsNullOrEmpty(parentName))
			{
				// Read through GetStringValue, so a missing or null parent column gives an empty
				// ParentName instead of an exception.
				config.ParentName = Mapping.GetStringValue(dataRow, parentName);
			}
			return config;
		}

		/// <summary>
		/// Writes DATA and SEQUENCE for every item type. The parent column is written only when
		/// ParentName maps the type to a column.
		/// </summary>
		internal static void SetDataRow(DataRow dataRow, Config item, ItemType itemType)
		{
			string parentName = ParentName(itemType);
			dataRow[Mapping.s_data] = item.Data;
			dataRow[Mapping.s_sequence] = item.Sequence;
			if (!string.IsNullOrEmpty(parentName))
			{
				dataRow[parentName] = item.ParentName;
			}
		}

		/// <summary>
		/// The same infoView applies to every row. Only items whose EntityType is not ItemType.None
		/// are returned, so rows that name no entity are left out.
		/// </summary>
		internal static List<PrivilegeItem> GetPrivilegeItems(DataTable dataTable, InfoView infoView)
		{
			List<PrivilegeItem> items = new List<PrivilegeItem>();
			if (dataTable != null)
			{
				PrivilegeItem item = null;
				foreach (DataRow dataRow in dataTable.Rows)
				{
					item = Mapping.CreatePrivilegeItem(dataRow, infoView);
					if (item.EntityType != ItemType.None)
					{
						items.Add(item);
					}
				}
			}
			return items;
		}

		/// <summary>
		/// Only the first character is checked and the check is case-sensitive, so "Y" and "YES"
		/// count as true but "y" does not. An empty string throws IndexOutOfRangeException, and a
		/// null throws NullReferenceException.
		/// </summary>
		private static bool IsYes(string value)
		{
			return (value[0] == 'Y');
		}

		/// <summary>
		/// The view sets the entity columns and the entity type. The remaining columns are read the
		/// same way for every view, apart from the optional ones checked with Columns.Contains.
		/// </summary>
		internal static PrivilegeItem CreatePrivilegeItem(DataRow dataRow, InfoView infoView)
		{
			string data_service_name = string.Empty;
			string catalog_name = string.Empty;
			string schema_name = string.Empty;
			string value = string.Empty;
			PrivilegeItem item = new PrivilegeItem();

			switch (infoView)
			{
				case InfoView.DS_Privileges:
					item.EntityType = ItemType.DataService;
					item.EntityName = (string)dataRow[Mapping.s_data_service_name];
					break;
				case InfoView.Catalog_Privileges:
					item.EntityType = ItemType.Catalog;
					item.EntityName = (string)dataRow[Mapping.s_catalog_name];
					break;
				case InfoView.Schema_Privileges:
					item.EntityType = ItemType.Schema;
					item.EntityParentName = (string)dataRow[Mapping.s_catalog_name];
					item.EntityName = (string)dataRow[Mapping.s_schema_name];
					break;
				case InfoView.DSN_Privileges:
				case InfoView.Effective_DSN_Privileges:
					item.EntityType = ItemType.DataSource;
					item.EntityName = (string)dataRow[Mapping.s_dsn_name];
					break;
				case InfoView.Privileges:
				case InfoView.Effective_Privileges:
					// These views can hold privileges at several levels, so each entity column is
					// optional and read only if the table has it. The data service comes from
					// DATA_SERVICE, not DATA_SERVICE_NAME.
					if (dataRow.Table.Columns.Contains(Mapping.s_data_service))
					{
						data_service_name = (string)dataRow[Mapping.s_data_service];
					}
					if (dataRow.Table.Columns.Contains(Mapping.s_catalog_name))
					{
						catalog_name = (string)dataRow[Mapping.s_catalog_name];
					}
					if (dataRow.Table.Columns.Contains(Mapping.s_schema_name))
					{
						schema_name = (string)dataRow[Mapping.s_schema_name];
					}
					// The most specific non-empty name wins. Example: DATA_SERVICE "ds1",
					// CATALOG_NAME "c1" and SCHEMA_NAME "" give a Catalog entity named "c1".
					if (!string.IsNullOrEmpty(schema_name))
					{
						item.EntityType = ItemType.Schema;
						item.EntityParentName = catalog_name;
						item.EntityName = schema_name;
					}
					else if (!string.IsNullOrEmpty(catalog_name))
					{
						item.EntityType = ItemType.Catalog;
						item.EntityName = catalog_name;
					}
					else
					{
						item.EntityType = ItemType.DataService;
						item.EntityName = data_service_name;
					}
					break;
				// These views set no entity, so EntityType keeps its value from the new
				// PrivilegeItem.
				case InfoView.Schemas:
					break;
				case InfoView.Config_Schemas:
					break;
				case InfoView.Data_Source_Names:
					break;
			}

			// GRANTOR_ID is optional; without it GrantorID is left unset.
			if (dataRow.Table.Columns.Contains(Mapping.s_grantor_id))
			{
				item.GrantorID = (string)dataRow[Mapping.s_grantor_id];
			}

			// Having SOURCE_GRANTEE means SOURCE_GRANTEE_TYPE and SOURCE_OBJECT_LEVEL must exist
			// too, and the level must hold a boxed int.
			if (dataRow.Table.Columns.Contains(Mapping.s_source_grantee))
			{
				item.SourceGrantee = (string)dataRow[Mapping.s_source_grantee];
				item.SourceGranteeType = (string)dataRow[Mapping.s_source_grantee_type];
				item.SourceObjectLevel = (int)dataRow[Mapping.s_source_object_level];
			}

			bool isInherited = false;
			// INHERITED is read only for these two views; every other view gives Status Exist.
			if (infoView == InfoView.Privileges || infoView == InfoView.DSN_Privileges)
			{
				value = (string)dataRow[Mapping.s_inherited];
				isInherited = IsYes(value);
			}
			item.Status = (isInherited ? PrivilegeStatus.Inherited : PrivilegeStatus.Exist);

			value = (string)dataRow[Mapping.s_privilege_name];
			item.PrivilegeName = PrivilegeItem.GetPrivilegeName(value);

			value = (string)dataRow[Mapping.s_privilege_type];
			item.PrivilegeType = PrivilegeItem.GetPrivilegeType(value);

			// InheritedType copies PrivilegeType only for inherited rows and is None otherwise, so
			// PrivilegeName and PrivilegeType must be read before this.
			item.InheritedType = PrivilegeType.None;
			if (item.Status == PrivilegeStatus.Inherited)
			{
				item.InheritedType = item.PrivilegeType;
			}

			item.Grantor = (string)dataRow[Mapping.s_grantor];
			item.Grantee = (string)dataRow[Mapping.s_grantee];

			// GRANTABLE is required for every view and goes through IsYes, so an empty value
			// throws.
			value = (string)dataRow[Mapping.s_grantable];
			item.Grantable = IsYes(value);

			return (item);
		}

		internal static void SetDataRow(DataRow dataRow, PrivilegeItem item)
		{
		}

		/// <summary>
		/// A null table gives an empty list. Each row becomes a Config whose ParentName is its DSN.
		/// </summary>
		internal static List<Config> GetDsnContent(DataTable dataTable)
		{
			List<Config> dsnContent = new List<Config>();
			if (dataTable != null)
			{
				Config item = null;
				foreach (DataRow dataRow in dataTable.Rows)
				{
					item = Mapping.CreateDsnContent(dataRow);
					dsnContent.Add(item);
				}
			}
			return dsnContent;
		}
		/// <summary>
		/// Reuses Config for DSN content: ParentName comes from DSN_NAME and Data from CONTENT, not
		/// from DATA as in CreateConfig.
		/// </summary>
		internal static Config CreateDsnContent(DataRow dataRow)
		{
			Config item = new Config();
			item.ParentName = (string)dataRow[Mapping.s_dsn_name];
			item.Sequence = (int)dataRow[Mapping.s_sequence];
			item.Data = (string)dataRow[Mapping.s_content];
			return item;
		}

		/// <summary>
		/// Inverse of CreateDsnContent; a Config read by it and written back here lands in the same
		/// three columns.
		/// </summary>
		internal static void SetDsnContentDataRow(DataRow dataRow, Config item)
		{
			dataRow[Mapping.s_content] = item.Data;
			dataRow[Mapping.s_sequence] = item.Sequence;
			dataRow[Mapping.s_dsn_name] = item.ParentName;
		}

		/// <summary>
		/// Only GetDataServices takes this lock, so the other list builders here run without it.
		/// </summary>
		private static object s_lock = new object();
	}

}
