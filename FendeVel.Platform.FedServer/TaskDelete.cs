/*
 * Deletes a data service, data source, catalog or schema. Prepare builds the matching DROP
 * statement from Item, and Apply removes the item from the admin hub's in-memory lists. Removal
 * cascades from a data service to its catalogs, their schemas and its data sources. Names pass
 * through Attr.DoubleUpDouble and are wrapped in double quotes. Both methods dereference Item, so
 * it must be set first.
 */
using System.Collections.Generic;
using FendeVel.Unity;

namespace FendeVel.Platform.FedServer
{
	internal class TaskDelete : DataHubTask
	{
		private void _init() 
		{
		}
		
		public override DataHubAction DataHubAction 
		{
			get {return DataHubAction.Delete;}
		}
		
		public TaskDelete() 
		{
			_init();
		}
		public TaskDelete(FedServerAdmin admin)	: base(admin) 
		{
			_init();
		}
		public TaskDelete(FedServerAdmin admin, DataHubItem item) : base(admin, item) 
		{
			_init();
		}
		
		/// <summary>
		/// Item types other than the four listed leave Sql empty.
		/// </summary>
		public override string Prepare() 
		{
			InitSql();
			switch (Item.ItemType) 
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
			return Sql;
		}
		
		private void PrepareDataService() 
		{
			Sql = string.Format("DROP DATA SERVICE \"{0}\"", Attr.DoubleUpDouble(Item.Name));
		}
		
		private void PrepareCatalog() 
		{
			Sql = string.Format("DROP CATALOG \"{0}\"", Attr.DoubleUpDouble(Item.Name));
		}
		
		private void PrepareSchema() 
		{
			// The schema name is qualified by its catalog; if Item is not actually a Schema, Sql
			// stays empty.
			Schema s = Item as Schema;
			if (s != null) 
			{
				Sql = string.Format("DROP SCHEMA \"{0}\".\"{1}\"", Attr.DoubleUpDouble(s.CatalogName), Attr.DoubleUpDouble(s.Name));
			}
		}

		private void PrepareDataSource() 
		{
			// Unlike the other statements, DROP DSN ends with the hub's RolePhrase.
			Sql = string.Format("DROP DSN \"{0}\" {1}", Attr.DoubleUpDouble(Item.Name), AdminHub.RolePhrase);
		}	
		
		/// <summary>
		/// Children are matched by case-sensitive name comparison and collected into a list before
		/// removal, so the hub's collections are not changed while they are being enumerated.
		/// Removing each catalog through ApplyCatalog also removes that catalog's schemas.
		/// </summary>
		private void ApplyDataService(DataService ds)
		{
			if (ds != null) 
			{
				AdminHub.DataServices.Remove(ds);
				//Delete the Offspring
				List<DataHubItem> list = new List<DataHubItem>();
				foreach (Catalog cat in AdminHub.Catalogs) 
				{
					if (string.Compare(cat.DataServiceName, ds.Name) == 0) 
					{
						list.Add(cat);
					}
				}
				foreach (DataHubItem item in list) 
				{
					ApplyCatalog(item as Catalog);
				}

				list = new List<DataHubItem>();
				foreach (DataSource ds2 in AdminHub.DataSources) 
				{
					if (string.Compare(ds2.DataServiceName, ds.Name) == 0) 
					{
						list.Add(ds2);
					}
				}
				foreach (DataHubItem item in list) 
				{
					ApplyDataSource(item as DataSource);
				}

			}
		}
		
		private void ApplyCatalog(Catalog cat)
		{
			if (cat != null) 
			{
				AdminHub.Catalogs.Remove(cat);
				//Delete the Offspring
				List<DataHubItem> list = new List<DataHubItem>();
				foreach (Schema schema in AdminHub.Schemas) 
				{
					if (string.Compare(schema.CatalogName, cat.Name) == 0) 
					{
						list.Add(schema);
					}
				}
				foreach (DataHubItem item in list) 
				{
					ApplySchema(item as Schema);
				}
			}
		}
		
		private void ApplyDataSource(DataSource dsn)
		{
			if (dsn != null) 
			{
				AdminHub.DataSources.Remove(dsn);
			}
		}
		
		
		private void ApplySchema(Schema schema)
		{
			if (schema != null) 
			{
				AdminHub.Schemas.Remove(schema);
			}
		}

		/// <summary>
		/// DataSourceContent, AdminUser and Privilege are accepted but change nothing in the cached
		/// lists.
		/// </summary>
		public override void Apply()
		{
			switch (Item.ItemType) 
			{
				case ItemType.DataService:
					ApplyDataService(Item as DataService);
					break;
				case ItemType.Catalog:
					ApplyCatalog(Item as Catalog);
					break;
				case ItemType.Schema:
					ApplySchema(Item as Schema);
					break;
				case ItemType.DataSource:
					ApplyDataSource(Item as DataSource);
					break;
				case ItemType.DataSourceContent:
					break;
				case ItemType.AdminUser:
					break;
				case ItemType.Privilege:
					break;
			}
		}
	}
}
