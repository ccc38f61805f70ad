namespace FendeVel.Platform.FedServer
{
    /// <summary>
    /// Catalog encapsulation object.  This is a physical library loaded into a teradata, sybase, ... platform
    /// and not to be confused with a "FedServer Catalog".
    /// </summary>
    public class Catalog : DataHubItem
    {
        string mExternalName = null;

        #region Internal - Fields, Init, Assign

        /// <summary>
        /// assignment
        /// </summary>
        /// <param name="cat"></param>
        private void _assign(Catalog cat)
        {
            // Only the external name is copied here; every other field comes from the base copy.
            ExternalName = cat.ExternalName;
        }
        /// <summary>
        /// Initialization of fields to default values
        /// </summary>
        private void _init()
        {
        }

        #endregion

        #region Constructors and Initialize

        /// <summary>
        /// Constructor
        /// </summary>
        public Catalog()
        {
            _init();
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <param name="cat"></param>
        public Catalog(Catalog cat)
            : base(cat)
        {
            _init();
            _assign(cat);
        }

        /// <summary>
        /// Name constructor
        /// </summary>
        /// <param name="name">catalog name</param>
        public Catalog(string name)
            : base(name)
        {
            _init();
        }

        /// <summary>
        /// Common initialization method
        /// </summary>
        public override void Init()
        {
            base.Init();
            _init();
        }
        /// <summary>
        /// Shallow copy
        /// </summary>
        /// <param name="item">business item to copy</param>
        public override void Assign(DataHubItem item)
        {
            base.Assign(item);

            // Assigning an item that is not a Catalog copies only the base fields and keeps the
            // current external name.
            if (item is Catalog)
                _assign((Catalog)item);
        }

        #endregion

        #region Security

        /// <summary>
        /// CanDo security adjustments
        /// </summary>
        /// <param name="canDo">CanDo enum value</param>
        /// <returns>flag stating if operation allowed</returns>
        public override bool Can(CanDo canDo)
        {
            // The base answer is not consulted. Delete and rename are the only allowed actions;
            // edit, test connect and every other action are refused.
            bool eRet = false;
            switch (canDo)
            {
                case CanDo.Delete:
                case CanDo.Rename:
                    eRet = true;
                    break;
                case CanDo.TestConnect:
                case CanDo.Edit:
                    eRet = false;
                    break;
            }
            return eRet;
        }

        #endregion

        #region Properties
        /// <summary>
        /// Item type for behavior checks
        /// </summary>
        public override ItemType ItemType { get { return ItemType.Catalog; } }

        /// <summary>
        /// External catalog name specific to the engine, e.g. world for example
        /// </summary>
        public string ExternalName
        {
            get { return mExternalName; }
            set { mExternalName = value; Notify(Attr.ExternalName); }
        }

        /// <summary>
        /// The data service (platform) to gather the catalog from to populate the FedServer.
        /// In the XML file this is the name of the element that encapsulates the catalog objects.
        /// </summary>
        public string DataServiceName
        {
            // Stored as the parent name, so renaming the data service and re-parenting the catalog
            // are the same change.
            get { return ParentName; }
            set { ParentName = value; }
        }
        #endregion
    }
}
