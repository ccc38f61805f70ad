/*
 * Models a schema that sits under a catalog, with an owning user name and a primary path. The
 * primary path is not a field: it is read from and written to the inherited Config under
 * KeyWords.AttrPrimaryPath. So it travels with the rest of the configuration, for example into the
 * config block that TaskCreate appends to CREATE SCHEMA. CatalogName is an alias for ParentName.
 */
namespace FendeVel.Platform.FedServer
{
    public class Schema : DataHubItem
    {
        #region Init, Assignment

        private void _init()
        {
            // Sets PrimaryPath through Config, so this relies on Config being available once the
            // base constructor has run.
            this.PrimaryPath = string.Empty;
        }

        private void _assign(Schema schema)
        {
            this.UserName = schema.UserName;
            this.PrimaryPath = schema.PrimaryPath;
        }

        #endregion

        #region Constructors

        public Schema()
        {
            this._init();
        }

        public Schema(Schema schema)
            : base(schema)
        {
            // The base copies inherited state first. _assign then copies UserName, and copies
            // PrimaryPath into this instance's Config.
            this._assign(schema);
        }

        public Schema(string name)
            : base(name)
        {
            this._init();
        }

        #endregion

        #region Public Methods

        public override void Assign(DataHubItem item)
        {
            base.Assign(item);

            // Schema-specific values are copied only when the source is a Schema.
            if (item is Schema)
                this._assign((Schema)item);
        }

        public override bool Can(CanDo canDo)
        {
            var can = false;
            // Edit, Delete, Rename and TestConnect are allowed. Add, Login, Logout and None fall
            // through to false.
            switch (canDo)
            {
                case CanDo.Edit:
                case CanDo.Delete:
                case CanDo.Rename:
                case CanDo.TestConnect:
                    can = true;
                    break;
            }

            return can;
        }

        #endregion

        #region Properties

        public override ItemType ItemType
        {
            get { return ItemType.Schema; }
        }

        private string mUserName;

        public string UserName
        {
            get { return this.mUserName; }
            set
            {
                this.mUserName = value;
                Notify(Attr.UserName);
            }
        }

        public string CatalogName
        {
            get { return this.ParentName; }
            set { this.ParentName = value; }
        }

        public string PrimaryPath
        {
            get { return this.Config.ValueOf(KeyWords.AttrPrimaryPath); }
            set
            {
                // Null is turned into an empty string before it is stored in Config.
                if (string.IsNullOrEmpty(value))
                    value = string.Empty;

                this.Config.Set(KeyWords.AttrPrimaryPath, value);
            }
        }

        #endregion
    }
}
