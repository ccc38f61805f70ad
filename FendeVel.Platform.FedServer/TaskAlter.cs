/*
 * Builds ALTER statement text for the task's Item according to its ItemType, and after the
 * statement has run, resets the item's change-tracking state. Prepare calls InitSql, then one
 * type-specific builder that writes Sql. An item type with no case, or an Item that fails the
 * cast, leaves Sql as InitSql left it. Apply calls Touch and clears the new and dropped markers in
 * the item's Config, then does per-type work such as recording a data service's catalog as the
 * original.
 */
using System;
using System.ComponentModel;


namespace FendeVel.Platform.FedServer
{
    /// <summary>
    /// Provides methods to push changes back to a DataHub FedServer.
    /// </summary>
    internal class TaskAlter : DataHubTask
    {
        public override DataHubAction DataHubAction { get { return DataHubAction.Update; } }

        private void _init()
        {

        }

        public TaskAlter()
        {
            _init();
        }

        public TaskAlter(FedServerAdmin admin)
            : base(admin)
        {
            _init();
        }

        public TaskAlter(FedServerAdmin admin, DataHubItem item)
            : base(admin, item)
        {
            _init();
        }

        /// <summary>
        /// Dispatches only DataService, DataSource, Catalog and Schema. Other types return whatever
        /// InitSql put in Sql.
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

            return this.Sql;
        }

        /// <summary>
        /// Adds the DOMAIN phrase only when AdminHub.IsEnterprise is true and the item has a
        /// domain. Adds the CATALOG phrase only for a non-empty, changed main catalog. Empty
        /// phrases still take their place in the format string, so they leave extra blank spaces.
        /// </summary>
        private void PrepareDataService()
        {
            DataService item = Item as DataService;
            if (item != null)
            {
                String phraseDomain = String.Empty;
                String phraseCat = String.Empty;

                if (AdminHub.IsEnterprise && item.HasDomain)
                {
                    phraseDomain = String.Format("{0} \"{1}\"", KeyWords.AttrDomain, Attr.DoubleUpDouble(item.Domain));
                }

                if (item.HasMainCatalog && item.HasCatalogChanged && !String.IsNullOrEmpty(item.Catalog))
                {
                    phraseCat = String.Format("{0} \"{1}\"", KeyWords.AttrCatalog, Attr.DoubleUpDouble(item.Catalog));
                }

                // Rendered before the emptiness check; the else branch does not use it.
                String phraseConfigList = Item.Config.ToBNFString();

                if (!Item.Config.IsEmpty)
                {
                    Sql = String.Format("ALTER DATA SERVICE \"{0}\" {1} {2} {{{3}}}"
                        , Attr.DoubleUpDouble(item.Name)
                        , phraseCat, phraseDomain, phraseConfigList
                        );
                }
                else
                {
                    Sql = String.Format("ALTER DATA SERVICE \"{0}\" {1} {2}"
                        , Attr.DoubleUpDouble(item.Name)
                        , phraseCat, phraseDomain
                        );
                }


            }
        }

        /// <summary>
        /// Produces name, optional DESC '...', the connect keyword, optional quoted content,
        /// optional {config}, and finally AdminHub.RolePhrase, appended with no space added.
        /// </summary>
        private void PrepareDataSource()
        {
            DataSource item = Item as DataSource;

            if (item != null)
            {
                String phraseConnect = KeyWords.Connect;
                String description = item.Description.Trim();
                String phraseContent = item.Content.Value;
                // Called before the config is rendered, so anything it updates in item.Config
                // shows up in phraseConfig.
                item.CompareConfig();
                String phraseConfig = item.Config.ToBNFString();

                if (description.Length > 0)
                {
                    Sql = String.Format("ALTER DSN \"{0}\" DESC '{1}' {2}", Attr.DoubleUpDouble(item.Name), Attr.DoubleUpSingle(description), phraseConnect);
                }
                else
                {
                    Sql = String.Format("ALTER DSN \"{0}\" {1}", Attr.DoubleUpDouble(item.Name), phraseConnect);
                }

                if (!String.IsNullOrEmpty(phraseContent))
                {
                    Sql = String.Format("{0} '{1}'", Sql, Attr.DoubleUpSingle(phraseContent));
                }

                // Tests the rendered string, not Config.IsEmpty as the data service branch does.
                if (!String.IsNullOrEmpty(phraseConfig))
                {
                    Sql = String.Format("{0} {{{1}}}", Sql, phraseConfig);
                }

                Sql += AdminHub.RolePhrase;
            }
        }

        /// <summary>
        /// NATIVE NAME appears only for a non-empty ExternalName, and the braced config list only
        /// when Config.Count &gt; 0.
        /// </summary>
        private void PrepareCatalog()
        {
            Catalog item = Item as Catalog;

            if (item != null)
            {
                string phraseExtName = string.Empty;

                if (!String.IsNullOrEmpty(item.ExternalName))
                {
                    phraseExtName = String.Format("NATIVE NAME \"{0}\"", Attr.DoubleUpDouble(item.ExternalName));
                }

                string phraseConfigList = Item.Config.ToBNFString();

                if (Item.Config.Count > 0)
                {
                    Sql = String.Format("ALTER CATALOG \"{0}\" {1} {{{2}}}"
                        , Attr.DoubleUpDouble(item.Name)
                        , phraseExtName, phraseConfigList
                        );
                }
                else
                {
                    Sql = String.Format("ALTER CATALOG \"{0}\" {1}"
                        , Attr.DoubleUpDouble(item.Name)
                        , phraseExtName
                        );
                }
            }
        }

        /// <summary>
        /// The schema is always addressed as two quoted parts, catalog then schema name.
        /// </summary>
        private void PrepareSchema()
        {
            Schema item = Item as Schema;

            if (item != null)
            {
                string phraseConfigList = Item.Config.ToBNFString();

                if (Item.Config.Count > 0)
                {
                    Sql = String.Format("ALTER SCHEMA \"{0}\".\"{1}\" {{{2}}}"
                        , Attr.DoubleUpDouble(item.CatalogName), Attr.DoubleUpDouble(item.Name)
                        , phraseConfigList
                        );
                }
                else
                {
                    Sql = String.Format("ALTER SCHEMA \"{0}\".\"{1}\""
                        , Attr.DoubleUpDouble(item.CatalogName), Attr.DoubleUpDouble(item.Name)
                        );
                }
            }

        }


        /// <summary>
        /// Touch runs first, then new markers are cleared and dropped config entries are removed,
        /// before the per-type steps.
        /// </summary>
        public override void Apply()
        {
            Item.Touch();
            Item.Config.ClearAllNew();
            Item.Config.RemoveDropped();

            switch (Item.ItemType)
            {
                case ItemType.DataService:
                    DataService ds = Item as DataService;

                    if (ds != null)
                    {
                        // Copies the current catalog into CatalogOriginal.
                        ds.CatalogOriginal = ds.Catalog;
                        ModelUtility.Find<DataService>(AdminHub.DataServices, ds.Name);
                    }

                    break;

                case ItemType.DataSource:
                    DataSource newDs = Item as DataSource;

                    if (newDs != null)
                    {
                        // The new markers are cleared on the Content of the stored data source
                        // with the same name in AdminHub.DataSources, not on the Item's Content;
                        // nothing happens if no such entry is found.
                        DataSource oldDs = ModelUtility.Find<DataSource>(AdminHub.DataSources, newDs.Name);

                        if (oldDs != null)
                        {
                            oldDs.Content.ClearAllNew();
                        }
                    }

                    break;

                case ItemType.Catalog:
                    Catalog cat = Item as Catalog;

                    if (cat != null)
                    {
                        ModelUtility.Find<Catalog>(AdminHub.Catalogs, cat.Name);
                    }

                    break;

                case ItemType.Schema:
                    Schema sch = Item as Schema;

                    if (sch != null)
                    {
                        // Schemas are looked up by parent name plus name, the other types by name
                        // alone.
                        ModelUtility.Find<Schema>(AdminHub.Schemas, sch.ParentName, sch.Name);
                    }

                    break;
            }
        }
    }
}
