using System;


using FendeVel.Platform.General;

namespace FendeVel.Platform.FedServer
{
	/// <summary>
	/// State of complete flags of FedServer object hierarchy.
	/// </summary>
	public class Loaded : FlagState<LoadedItem>
	{
		/// <summary>
		/// Default constructor.
		/// </summary>
		public Loaded() : base()
		{
		}

		/// <summary>
		/// Initialization constructor.
		/// </summary>
		public Loaded(LoadedItem flags) : base(flags)
		{
		}

		#region Main Members
		/// <summary>
		/// Indicator that no items have been loaded yet.
		/// </summary>
		public bool None
		{
			get { return this.IsSet(LoadedItem.None); }

			set { Set(LoadedItem.None, value); }
		}

		/// <summary>
		/// Complete Data Service hierarchy.
		/// </summary>
		public bool CompleteDataService
		{
			get { return this.IsSet(LoadedItem.CompleteDataService); }

			set { Set(LoadedItem.CompleteDataService, value); }
		}

		/// <summary>
		/// Complete DSN hierarchy.
		/// </summary>
		public bool CompleteDataSource
		{
			get { return this.IsSet(LoadedItem.CompleteDataSource); }

			set { Set(LoadedItem.CompleteDataSource, value); }
		}

		/// <summary>
		/// Complete Catalog hierarchy.
		/// </summary>
		public bool CompleteCatalog
		{
			get { return IsSet(LoadedItem.CompleteCatalog); }

			set { Set(LoadedItem.CompleteCatalog, value); }
		}

		/// <summary>
		/// Complete User hierarchy.
		/// </summary>
		public bool CompleteUser
		{
			get { return IsSet(LoadedItem.CompleteUser); }

			set { Set(LoadedItem.CompleteUser, value); }
		}

		/// <summary>
		/// Data Service.
		/// </summary>
		public bool DataServices
		{
			get { return IsSet(LoadedItem.DataServices); }

			set { Set(LoadedItem.DataServices, value); }
		}

		/// <summary>
		/// External Accounts.
		/// </summary>
		public bool ExternalAccounts
		{
			get { return IsSet(LoadedItem.ExternalAccounts); }

			set { Set(LoadedItem.ExternalAccounts, value); }
		}

		/// <summary>
		/// Data Service Configuration.
		/// </summary>
		public bool DataServiceConfig
		{
			get { return IsSet(LoadedItem.DataServiceConfig); }

			set { Set(LoadedItem.DataServiceConfig, value); }
		}

		/// <summary>
		/// Data Source.
		/// </summary>
		public bool DataSources
		{
			get { return IsSet(LoadedItem.DataSources); }

			set { Set(LoadedItem.DataSources, value); }
		}

		/// <summary>
		/// Data Source Content.
		/// </summary>
		public bool DataSourceContent
		{
			get { return IsSet(LoadedItem.DataSourceContent); }

			set { Set(LoadedItem.DataSourceContent, value); }
		}

		/// <summary>
		/// Data Source Configuration.
		/// </summary>
		public bool DataSourceConfig
		{
			get { return IsSet(LoadedItem.DataSourceConfig); }

			set { Set(LoadedItem.DataSourceConfig, value); }
		}

		/// <summary>
		/// Catalog.
		/// </summary>
		public bool Catalogs
		{
			get { return IsSet(LoadedItem.Catalogs); }

			set { Set(LoadedItem.Catalogs, value); }
		}

		/// <summary>
		/// Catalog Configuration.
		/// </summary>
		public bool CatalogConfig
		{
			get { return IsSet(LoadedItem.CatalogConfig); }

			set { Set(LoadedItem.CatalogConfig, value); }
		}

		/// <summary>
		/// Schema.
		/// </summary>
		public bool Schemas
		{
			get { return IsSet(LoadedItem.Schemas); }

			set { Set(LoadedItem.Schemas, value); }
		}

		/// <summary>
		/// Schema Configuration.
		/// </summary>
		public bool SchemaConfig
		{
			get { return IsSet(LoadedItem.SchemaConfig); }

			set { Set(LoadedItem.SchemaConfig, value); }
		}

		/// <summary>
		/// User.
		/// </summary>
		public bool Users
		{
			get { return IsSet(LoadedItem.Users); }

			set { Set(LoadedItem.Users, value); }
		}

		/// <summary>
		/// User Accounts.
		/// </summary>
		public bool UserAccounts
		{
			get { return IsSet(LoadedItem.UserAccounts); }

			set { Set(LoadedItem.UserAccounts, value); }
		}

		/// <summary>
		/// User Maps.
		/// </summary>
		public bool UserMaps
		{
			get { return IsSet(LoadedItem.UserMaps); }

			set { Set(LoadedItem.UserMaps, value); }
		}

		/// <summary>
		/// Implicit convert from a LoadedItem value.
		/// </summary>
		public static implicit operator Loaded(LoadedItem flags)
		{
			return new Loaded(flags);
		}

		/// <summary>
		/// Clear the complete phrases of the given item type.
		/// </summary>
		public void Clear(ItemType itemType)
		{
			// Only the Complete* flags are cleared, except for a server connection, which clears
			// every flag.
			switch (itemType)
			{
				case ItemType.FedServerConnect:
					this.Clear();
					break;

				case ItemType.DataService:
					// Catalogs belong under data services, so clearing a service also invalidates
					// the catalog hierarchy.
					this.Clear(LoadedItem.CompleteDataService);
					this.Clear(LoadedItem.CompleteCatalog); // Effects lineage consistency.
					break;

				case ItemType.DataSource:
					this.Clear(LoadedItem.CompleteDataSource);
					break;

				case ItemType.Catalog:
					this.Clear(LoadedItem.CompleteCatalog);
					break;

				case ItemType.Schema:
					// Schemas have no flag of their own, so a schema change invalidates the whole
					// catalog hierarchy.
					this.Clear(LoadedItem.CompleteCatalog); // Effects lineage consistency.
					break;

				case ItemType.User:
					this.Clear(LoadedItem.CompleteUser);
					break;

				case ItemType.DataSourceContent:
				case ItemType.AdminUser:
				case ItemType.Privilege:
				default:
					break;
			}
		}
		#endregion

		#region InfoView

		/// <summary>
		/// Set a load state based on an InfoView.
		/// </summary>
		internal void Set(InfoView infoView)
		{
			this.Set(infoView, true);
		}

		/// <summary>
		/// Set a load state based on an InfoView.
		/// </summary>
		internal void Set(InfoView infoView, bool loaded)
		{
			// Views with no mapping convert to LoadedItem.None, so setting them only affects the
			// None flag.
			LoadedItem loadedItem = Convert(infoView);
			this.Set(loadedItem, loaded);
		}

		/// <summary>
		/// Convert an InfoView to a LoadedItem.
		/// </summary>
		internal static LoadedItem Convert(InfoView infoView)
		{
			switch (infoView)
			{
				case InfoView.Users:
					return LoadedItem.Users;

				case InfoView.External_Accounts:
					return LoadedItem.ExternalAccounts;

				case InfoView.User_Maps:
					return LoadedItem.UserMaps;

				case InfoView.User_Accounts:
					return LoadedItem.UserAccounts;

				case InfoView.Data_Services:
					return LoadedItem.DataServices;

				case InfoView.Config_Data_Services:
					return LoadedItem.DataServiceConfig;

				case InfoView.Catalogs:
					return LoadedItem.Catalogs;

				case InfoView.Config_Catalogs:
					return LoadedItem.CatalogConfig;

				case InfoView.Schemas:
					return LoadedItem.Schemas;

				case InfoView.Config_Schemas:
					return LoadedItem.SchemaConfig;

				case InfoView.Data_Source_Names:
					return LoadedItem.DataSources;

				case InfoView.Config_Dsns:
					return LoadedItem.DataSourceConfig;

				case InfoView.DSN_Content:
					return LoadedItem.DataSourceContent;

				default:
					return LoadedItem.None;
			}
		}
		#endregion
	}
}
