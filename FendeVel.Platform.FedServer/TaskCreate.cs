/*
 * Builds and applies the creation statement for a new data service, catalog, schema or data
 * source. Prepare first calls InitSql, then picks a builder by the item's ItemType and returns
 * Sql. Apply binds the item to the admin hub, clears the config's new markers and adds the item to
 * the hub collection for its type. Both methods handle the same four item types. For any other
 * type, Prepare returns Sql as InitSql left it, and Apply only binds the item and clears its
 * config markers.
 */
using System;

namespace FendeVel.Platform.FedServer
{
    internal class TaskCreate : DataHubTask
    {
        #region Init Section

        private void _init()
        {
        }

        #endregion

        #region Constructors

        public TaskCreate()
        {
            this._init();
        }

        public TaskCreate(FedServerAdmin admin)
            : base(admin)
        {
            this._init();
        }

        public TaskCreate(FedServerAdmin admin, DataHubItem item)
            : base(admin, item)
        {
            this._init();
        }

        #endregion

        #region Public Properties

        public override DataHubAction DataHubAction
        {
            get { return DataHubAction.Create; }
        }

        #endregion

        #region Public Methods

        public override string Prepare()
        {
            this.InitSql();

            switch (this.Item.ItemType)
            {
                case ItemType.DataService:
                    this.PrepareDataService();
                    break;
                case ItemType.Catalog:
                    this.PrepareCatalog();
                    break;
                case ItemType.Schema:
                    this.PrepareSchema();
                    break;
                case ItemType.DataSource:
                    this.PrepareDataSource();
                    break;
            }

            return this.Sql;
        }

        private void PrepareDataService()
        {
            // The as-cast guards against an ItemType that disagrees with the runtime class. On a
            // mismatch, Sql is left unchanged.
            var ds = this.Item as DataService;
            if (ds != null)
            {
                var catalogClause = string.Empty;
                var domainClause = string.Empty;
                var versionClause = string.Empty;

                // Each optional clause stays empty when its condition fails. That leaves extra
                // spaces in the statement but no keyword.
                if (!string.IsNullOrEmpty(ds.Version))
                    versionClause = string.Format("{0} '{1}'", KeyWords.AttrVersion, Attr.DoubleUpSingle(ds.Version));

                // A domain clause is emitted only on an enterprise hub and only when the service
                // has a domain.
                if (this.AdminHub.IsEnterprise && ds.HasDomain)
                    domainClause = string.Format("{0} \"{1}\"", KeyWords.AttrDomain, Attr.DoubleUpDouble(ds.Domain));

                // Needs both the HasMainCatalog flag and a non-empty catalog name.
                if (ds.HasMainCatalog && (!string.IsNullOrEmpty(ds.Catalog)))
                    catalogClause = string.Format("{0} \"{1}\"", KeyWords.AttrCatalog, Attr.DoubleUpDouble(ds.Catalog));

                var serverType = DataService.ServiceTypeToString(ds.ServiceType);
                var config = this.Item.Config.ToBNFString();
                // Placeholder {5}, the version clause, is placed before the braced config {4}, and
                // {{ and }} emit literal braces. With config present, the text ends with the
                // version clause followed by {config}.
                if (!this.Item.Config.IsEmpty)
                    this.Sql = string.Format("CREATE DATA SERVICE \"{0}\" TYPE {1} {2} {3} {5} {{{4}}}",
                                             Attr.DoubleUpDouble(ds.Name), serverType, catalogClause,
                                             domainClause, config, versionClause);
                else
                    this.Sql = string.Format("CREATE DATA SERVICE \"{0}\" TYPE {1} {2} {3} {4}",
                                              Attr.DoubleUpDouble(ds.Name), serverType, catalogClause, domainClause, versionClause);
            }
        }

        private void PrepareCatalog()
        {
            var catalog = this.Item as Catalog;
            if (catalog != null)
            {
                var nativeName = string.Empty;
                // NATIVE NAME is added only when ExternalName is non-empty. Each identifier passes
                // through Attr.DoubleUpDouble before being wrapped in double quotes.
                if (!string.IsNullOrEmpty(catalog.ExternalName))
                    nativeName = string.Format("NATIVE NAME \"{0}\"", Attr.DoubleUpDouble(catalog.ExternalName));
                var config = this.Item.Config.ToBNFString();

                // Catalog and schema test Config.Count, while the data service tests
                // Config.IsEmpty. ToBNFString is computed either way.
                if (this.Item.Config.Count > 0)
                    this.Sql = string.Format("CREATE CATALOG \"{0}\" UNDER \"{1}\" {2} {{{3}}}", Attr.DoubleUpDouble(catalog.Name),
                        Attr.DoubleUpDouble(catalog.DataServiceName), nativeName, config);
                else
                    this.Sql = string.Format("CREATE CATALOG \"{0}\" UNDER \"{1}\" {2}", Attr.DoubleUpDouble(catalog.Name),
                        Attr.DoubleUpDouble(catalog.DataServiceName), nativeName);
            }
        }

        private void PrepareSchema()
        {
            var schema = this.Item as Schema;
            if (schema != null)
            {
                var config = this.Item.Config.ToBNFString();
                // Example: catalog C1, schema S1 and an empty config give CREATE SCHEMA "C1"."S1".
                // The catalog part comes from ParentName via CatalogName.
                if (this.Item.Config.Count > 0)
                    this.Sql = string.Format("CREATE SCHEMA \"{0}\".\"{1}\" {{{2}}}",
                        Attr.DoubleUpDouble(schema.CatalogName), Attr.DoubleUpDouble(schema.Name), config);
                else
                    this.Sql = string.Format("CREATE SCHEMA \"{0}\".\"{1}\"",
                        Attr.DoubleUpDouble(schema.CatalogName), Attr.DoubleUpDouble(schema.Name));
            }
        }

        private void PrepareDataSource()
        {
            var dsn = this.Item as DataSource;
            if (dsn != null)
            {
                var connectClause = KeyWords.Connect;
                // Description is trimmed first, so a whitespace-only description omits the DESC
                // clause, and a null description throws.
                var description = dsn.Description.Trim();
                var content = dsn.Content.Value;
                var config = dsn.Config.ToBNFString();

                // Clauses are appended in a fixed order: DESC, the connect keyword, quoted
                // content, braced config, then the role phrase.
                if (description.Length > 0)
                    this.Sql = string.Format("CREATE DSN \"{0}\" UNDER \"{1}\" DESC '{2}' {3}",
                        Attr.DoubleUpDouble(dsn.Name), Attr.DoubleUpDouble(dsn.ParentName), Attr.DoubleUpSingle(description),
                        connectClause);
                else
                    this.Sql = string.Format("CREATE DSN \"{0}\" UNDER \"{1}\"  {2}", Attr.DoubleUpDouble(dsn.Name),
                        Attr.DoubleUpDouble(dsn.ParentName), connectClause);

                // Content is added single-quoted after the connect keyword, and only when
                // non-empty.
                if (!string.IsNullOrEmpty(content))
                    this.Sql = string.Format("{0} '{1}'", this.Sql, Attr.DoubleUpSingle(content));

                if (dsn.Config.Count > 0)
                    this.Sql = string.Format("{0} {{{1}}}", this.Sql, config);

                // RolePhrase is joined with no separator, so any spacing has to come from the
                // phrase itself.
                this.Sql = this.Sql + this.AdminHub.RolePhrase;
            }
        }

        public override void Apply()
        {
            DataService data_service = null;
            DataSource data_source = null;
            Catalog catalog = null;
            Schema schema = null;

            // The item is attached to the hub before it is added to a collection.
            // Config.ClearAllNew runs for every item type, including ones not added below.
            this.Item.SetDataHub(this.AdminHub);
            this.Item.Config.ClearAllNew();

            // Each case adds the item to the matching hub collection only if the as-cast succeeds.
            // Other item types are not added anywhere.
            switch (this.Item.ItemType)
            {
                case ItemType.DataService:
                    data_service = this.Item as DataService;
                    if (data_service != null)
                        this.AdminHub.DataServices.Add(data_service);
                    break;
                case ItemType.DataSource:
                    data_source = this.Item as DataSource;
                    if (data_source != null)
                        this.AdminHub.DataSources.Add(data_source);
                    break;
                case ItemType.Catalog:
                    catalog = this.Item as Catalog;
                    if (catalog != null)
                        this.AdminHub.Catalogs.Add(catalog);
                    break;
                case ItemType.Schema:
                    schema = this.Item as Schema;
                    if (schema != null)
                        this.AdminHub.Schemas.Add(schema);
                    break;
            }
        }

        #endregion
    }
}
