/*
 * Builds and applies the rename of a data service, data source, catalog or schema. Prepare records
 * OriginalName from Item, then picks an ALTER statement by ItemType and returns it in Sql. Apply
 * renames Item in memory and moves references held by AdminHub from OriginalName to NewName, so
 * Prepare must run first or no reference will match. Schema and catalog renames end by fetching
 * DSN content again through a TaskRetrieve.
 */
using System;

namespace FendeVel.Platform.FedServer
{
	internal class TaskRename : DataHubTask
	{
        #region Overrides

		public override DataHubAction DataHubAction { get { return DataHubAction.Rename; } }
        
        #endregion
	#region Members

		#region Constructors

		private void _init()
		{
		}

		public TaskRename()
		{
			_init();
		}

		public TaskRename( FedServerAdmin admin )
			: base(admin)
		{
			_init();
		}

		public TaskRename( FedServerAdmin admin, DataHubItem item )
			: base( admin, item )
		{
			_init();
		}

		public TaskRename( FedServerAdmin admin, DataHubItem item, string newName )
			: base( admin, item )
		{
			_init();
			// NewName must be non-empty for Valid to hold.
			NewName = newName;
		}
		#endregion

		#region Properties

		/// <summary>
		/// Get/set new item's name
		/// </summary>
		public string NewName { set; get; }

		/// <summary>
		/// Get/set item's original name
		/// </summary>
		public string OriginalName { set; get; }

		/// <summary>
		/// Returns true if task can be attempted.
		/// </summary>
		public override bool Valid { get { return (base.Valid && !string.IsNullOrEmpty(NewName)); } }

		#endregion
		#endregion
		
		#region Reload and store methods

		public override string Prepare()
		{
			InitSql();
			// Captured before Apply overwrites Item.Name; the reference updates in Apply match on
			// this value.
			this.OriginalName = Item.Name;

			switch ( Item.ItemType )
			{
			case ItemType.DataService:
				PrepareDataService();
				break;

			case ItemType.DataSource:
				PrepareDataSource();
				break;

			case ItemType.Catalog:
				PrepareCatalog();
				break;

			case ItemType.Schema:
				PrepareSchema();
				break;
			}
			// Item types with no case return Sql as InitSql left it.
			return Sql;
		}

		private void PrepareDataService()
		{
			Sql = string.Format( "ALTER DATA SERVICE \"{0}\" RENAME TO \"{1}\"", Attr.DoubleUpDouble( Item.Name ), Attr.DoubleUpDouble( NewName ) );
		}

		private void PrepareCatalog()
		{
			Sql = string.Format( "ALTER CATALOG \"{0}\" RENAME TO \"{1}\"", Attr.DoubleUpDouble( Item.Name ), Attr.DoubleUpDouble( NewName ) );
		}

		private void PrepareSchema()
		{
			Schema schema = Item as Schema;
			if (null != schema)
			{
				// Schemas are qualified by their catalog: catalog c, schema s and new name t give
				// ALTER SCHEMA "c"."s" RENAME TO "t". If Item is not a Schema, Sql is left
				// unchanged.
				Sql = string.Format( "ALTER SCHEMA \"{0}\".\"{1}\" RENAME TO \"{2}\"", Attr.DoubleUpDouble( schema.CatalogName ), 
					Attr.DoubleUpDouble( schema.Name ), Attr.DoubleUpDouble( NewName ) );
			}
		}

		private void PrepareDataSource()
		{
			Sql = string.Format( "ALTER DSN \"{0}\" RENAME TO \"{1}\"", Attr.DoubleUpDouble( Item.Name ), Attr.DoubleUpDouble( NewName ) );
			// Only the DSN rename adds the hub's RolePhrase.
			Sql += AdminHub.RolePhrase;
		}

		public override void Apply()
		{
			// Item already holds the new name from here on, so the helpers below compare against
			// OriginalName.
			Item.Name = NewName;
			Item.Touch();
			
			switch ( Item.ItemType )
			{
			case ItemType.DataService:
				ApplyDataService();
				break;
			
			case ItemType.Schema:
				ApplySchema();
				break;
			
			case ItemType.Catalog:
				ApplyCatalog();
				break;
				
			}
		}

		private void ApplyDataService()
		{
			// Catalogs and data sources refer to their data service by name, so a case-sensitive
			// match on the old name moves them to the new one.
			foreach ( Catalog catalog in AdminHub.Catalogs )
			{
				if ( 0 == string.Compare( catalog.DataServiceName, OriginalName ))
				{
					catalog.DataServiceName = NewName;
				}
			}
			foreach ( DataSource dsn in AdminHub.DataSources )
			{
				if ( 0 == string.Compare( dsn.DataServiceName, OriginalName ))
				{
					dsn.DataServiceName = NewName;
				}
			}
		}

        #region Apply support methods
        private void RefreshDsnContent()
        {
            // Runs only while connected. Success starts false, and the retrieved view is applied
            // only if ExecuteQuery sets it to true.
            if (this.AdminHub != null && this.AdminHub.Connected)
            {
                var stateArgs = new FSNotifyChangeArgs();
                stateArgs.Action = DataHubAction.Retrieve;
                stateArgs.ItemType = ItemType.DataSource;
                stateArgs.Success = false;

                var iv = new RetrieveInfoView( InfoView.DSN_Content );
                var task = new TaskRetrieve(AdminHub);
                task.ExecuteQuery(iv, stateArgs);
                if (stateArgs.Success)
                {
                    task.Apply(iv.InfoView);
                }
            }
        }
        #endregion

        private void ApplySchema()
        {
            RefreshDsnContent();
        }

        private void ApplyCatalog()
        {
			// Schemas refer to their catalog by name, so they are moved to the new name before DSN
			// content is refreshed.
			foreach ( Schema schema in AdminHub.Schemas )
			{
				if ( 0 == string.Compare( schema.CatalogName, OriginalName ) )
				{
					schema.CatalogName = NewName;
				}
			}

            RefreshDsnContent();
        }
		#endregion
	}
}
