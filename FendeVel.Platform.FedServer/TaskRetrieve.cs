/*
 * Loads query results from the hub's DataSet into AdminHub's item lists and their configurations.
 * Apply finds the table named by the InfoView, runs one handler for that view, then clears the
 * data set. The list handlers create items and set the matching Loaded flag. The config handlers
 * attach text to items that are already loaded, so a list must be applied before its config view.
 * Config text for one item may span several rows, and Extract joins those rows back together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using FendeVel.Platform.General;

namespace FendeVel.Platform.FedServer
{
	internal class TaskRetrieve : DataHubTask
	{
		#region Constructors

		private void _init()
		{
			Table = null;
		}

		public TaskRetrieve()
		{
			_init();
		}

		public TaskRetrieve( FedServerAdmin admin )
			: base(admin)
		{
			_init();
		}
		#endregion

		#region Properties

		/// <summary>
		/// Get/set retrieved table
		/// </summary>
		public DataTable Table { get; set; }

		/// <summary>
		/// Returns true if task can be attempted.
		/// </summary>
		public override bool Valid { get { return ((null != AdminHub) && (AdminHub.Connected) ); } }
		#endregion

		public void Apply(InfoView infoView)
		{
			Table = null;
			try
			{
				// If the lookup throws, the exception is logged and Table stays null, so no
				// handler runs.
				Table = AdminHub.DataSet.Tables[infoView.ToString()];
			}
			catch (Exception e)
			{
				Table = null;
				FedServerAdmin.Log("Apply", e);
			}
			// Valid also requires AdminHub to be non-null and connected.
			if (Valid && Table != null)
			{
				switch (infoView)
				{
					case InfoView.Data_Services:
						ApplyDataServices();
						break;

					case InfoView.Config_Data_Services:
						ApplyConfigDataServices();
						break;

					case InfoView.Config_Dsns:
						ApplyConfigDsns();
						break;

					case InfoView.DSN_Content:
						ApplyDsnContent();
						break;

					case InfoView.Data_Source_Names:
						ApplyDsns();
						break;

					case InfoView.Catalogs:
						ApplyCatalogs();
						break;

					case InfoView.Config_Catalogs:
						ApplyConfigCatalogs();
						break;

					case InfoView.Schemas:
						ApplySchemas();
						break;

					case InfoView.Config_Schemas:
						ApplyConfigSchemas();
						break;
				}
				// Reached only when a table was found, even when the view has no case above.
				AdminHub.ClearDataSet();
			}
		}

		private void ApplyDataServices()
		{
			// Data services are cleared and reloaded here, while catalogs and schemas below are
			// added without clearing.
			List<DataService> items = Mapping.GetDataServices( Table );

			// Load items into datahub and remove special '__SERVER__' data
			// service
			AdminHub.DataServices.Clear();
			foreach ( DataService ds in items )
			{
				// Only a GARRETRA_TABLE_SERVER entry named "__SERVER__" is dropped. A service of
				// another type with that name is kept.
				if ( ds.ServiceType != ServiceType.GARRETRA_TABLE_SERVER
					|| !ds.Name.Equals( KeyWords.AttrDataHubServiceName ) )
				{
					ds.SetDataHub( AdminHub );
					AdminHub.DataServices.Add( ds );
				}
			}
			AdminHub.Loaded.DataServices = true;
		}
		
		private void ApplyConfigDataServices()
		{
			List<FendeVel.Platform.FedServer.Config> configList = Mapping.GetConfig( Table, ItemType.DataService );
			if ( (null != configList) && (configList.Count > 0) )
			{
				// Rows whose parent is the hub's own service name hold the hub's configuration,
				// not a data service's.
				string config = string.Empty;
				// Handle special server
				config = Extract( configList, KeyWords.AttrDataHubServiceName );
				if ( !string.IsNullOrEmpty( config ) )
				{
					AdminHub.Config = new FendeVel.Platform.General.ConfigProperty() { Key = KeyWords.AttrOptions, Value = config };
				}

				// Handle each data service
				foreach ( DataService ds in AdminHub.DataServices )
				{
					config = Extract( configList, ds.Name );
					if ( !string.IsNullOrEmpty( config ) )
					{
						ds.Config = new FendeVel.Platform.General.ConfigProperty() { Key = KeyWords.AttrOptions, Value = config };
						ds.Config.ClearAllNew();
						// Copies the loaded config into OriginalConfig; CompareConfig later checks
						// keys against this copy.
						ds.StoreConfig();
					}
				}
			}
		}
		
		private void ApplyDsns()
		{
			AdminHub.Loaded.DataSources = true;
			AdminHub.DataSources.Clear();
			List<DataSource> items = Mapping.GetDataSources( Table );
			foreach (DataSource item in items)
			{
				item.SetDataHub(AdminHub);
				AdminHub.DataSources.Add(item);
				// The Config getter creates a config on first use, so this call never runs on
				// null.
				item.Config.ClearAllNew();
			}
		}
		
		private void ApplyConfigDsns()
		{
			List<FendeVel.Platform.FedServer.Config> configList = Mapping.GetConfig( Table, ItemType.DataSource );
			if ( (null != configList) && (configList.Count > 0) )
			{
				string config = string.Empty;
				foreach ( DataSource ds in AdminHub.DataSources )
				{
					config = Extract( configList, ds.Name );
					if ( !string.IsNullOrEmpty( config ) )
					{
						ds.Config = new FendeVel.Platform.General.ConfigProperty() { Key = KeyWords.AttrOptions, Value = config };
						ds.Config.ClearAllNew();
						ds.StoreConfig();
					}
				}
			}
		}
		
		public void ApplyDsnContent()
		{
			AdminHub.Loaded.DataSourceContent = true;
			List<FendeVel.Platform.FedServer.Config> configList = Mapping.GetDsnContent( Table );
			string config;
			foreach (DataSource ds in AdminHub.DataSources)
			{
				config = Extract( configList, ds.Name );
				// Every data source gets Content, even an empty one when Extract finds no rows for
				// it.
				ds.Content = new FendeVel.Platform.General.ConfigProperty() { Key = KeyWords.AttrContent, Value = config };
				ds.Content.ClearAllNew();
			}
		}

		/// <summary>
		/// Joins the trimmed Data of each entry whose ParentName matches exactly (case-sensitive),
		/// in list order. For example, rows "a " and " b" give "ab", and no match gives an empty
		/// string.
		/// </summary>
		private string Extract( List<Config> list, string parentName )
		{
			StringBuilder all = new StringBuilder();
			foreach ( Config config in list )
			{
				if ( 0 == string.Compare( config.ParentName, parentName ) )
				{
					all.Append( config.Data.Trim() );
				}
			}
			return all.ToString();
		}

		private void ApplyCatalogs()
		{
			List<Catalog> items = Mapping.GetCatalogs( Table );
			DataService ds = null;
			AdminHub.Loaded.Catalogs = true;
			foreach ( Catalog catalog in items )
			{
				catalog.SetDataHub( AdminHub );
				ds = ModelUtility.Find<DataService>( AdminHub.DataServices, catalog.DataServiceName );
				if ( null != ds )
				{
					// CatalogOriginal sets both Catalog and its original value, so
					// HasCatalogChanged is false right after loading.
					ds.CatalogOriginal = catalog.Name;
				}
				AdminHub.Catalogs.Add( catalog );
				catalog.Config.ClearAllNew();
			}
		}
		
		
		private void ApplyConfigCatalogs()
		{
			List<FendeVel.Platform.FedServer.Config> configList = Mapping.GetConfig( Table, ItemType.Catalog );
			if ( (null != configList) && (configList.Count > 0) )
			{
				string config = string.Empty;
				foreach ( Catalog item in AdminHub.Catalogs)
				{
					config = Extract( configList, item.Name );
					if ( !string.IsNullOrEmpty( config ) )
					{
						item.Config = new FendeVel.Platform.General.ConfigProperty() { Key = KeyWords.AttrOptions, Value = config };
						item.Config.ClearAllNew();
						item.StoreConfig();
					}
				}
			}
		}

		private void ApplySchemas()
		{
			List<Schema> items = Mapping.GetSchemas( Table );
			AdminHub.Loaded.Schemas = true;
			// Schemas are added to the existing list; nothing clears it first.
			foreach ( Schema item in items )
			{
				item.SetDataHub( AdminHub );
				AdminHub.Schemas.Add( item );
				item.Config.ClearAllNew();
			}
		}

		private void ApplyConfigSchemas()
		{
			List<FendeVel.Platform.FedServer.Config> configList = Mapping.GetConfig( Table, ItemType.Schema );
			if ((null != configList) && (configList.Count > 0))
			{
				string config = string.Empty;
				foreach (Schema schema in AdminHub.Schemas)
				{
					config = Extract(configList, schema.Name);
					if (!string.IsNullOrEmpty(config))
					{
						schema.Config = new FendeVel.Platform.General.ConfigProperty() { Key = KeyWords.AttrOptions, Value = config };
						schema.Config.ClearAllNew();
						schema.StoreConfig();
					}
				}
			}
		}
	}
}
