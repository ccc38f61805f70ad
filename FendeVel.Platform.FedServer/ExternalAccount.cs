/*
 * Models an external account that belongs to a data service: domain, user ID, password, owner,
 * mapping target and three permission flags. It can be filled from another ExternalAccount or from
 * an auth-server AuthMap; any other IomItem leaves its own fields untouched. DataServiceName is an
 * alias for the inherited ParentName. The Owner, OwnerID, Password and MappedTo setters raise
 * change notifications through Notify, while Domain, UserID and the flags do not.
 */
using FendeVel.Iom;
using Auth = FendeVel.Iom.AuthServer;

namespace FendeVel.Platform.FedServer
{
    public class ExternalAccount : DataHubItem
    {
        #region Private Class Members

        private const string s_defaultOwner = "SYSTEM";

        #endregion

        #region Init, Assign Methods

        /// <summary>
        /// Goes through the setters, so the Owner, Password and MappedTo notifications also fire
        /// during initialisation.
        /// </summary>
        private void _init()
        {
            this.DataServiceName = string.Empty;
            this.Domain = string.Empty;

            this.Owner = string.Empty;
            this.MappedTo = string.Empty;
            this.UserID = string.Empty;
            this.Password = string.Empty;
        }

        /// <summary>
        /// Copies account state on top of the base assignment. UserID and OwnerID are not copied
        /// here.
        /// </summary>
        private void _assign(ExternalAccount obj)
        {
            this.Password = obj.Password;
            this.Owner = obj.Owner;
            this.MappedTo = obj.MappedTo;
            this.Domain = obj.Domain;
            this.MayConsume = obj.MayConsume;
            this.AmOwner = obj.AmOwner;
            this.MayManage = obj.MayManage;
        }

        private void _assign(IomItem obj)
        {
            // Only an AuthMap is recognised. Principal supplies the domain and user ID, so a null
            // Principal throws here.
            var authMap = obj as Auth.AuthMap;
            if (authMap != null)
            {
                this.Name = authMap.Name;
                this.Description = authMap.Description;
                this.Owner = authMap.OwnerName;
                this.OwnerID = authMap.OwnerID;
                this.Domain = authMap.Principal.DomainName;
                this.UserID = authMap.Principal.UserID;
                this.MayConsume = authMap.MayConsume;
                this.AmOwner = authMap.AmOwner;
                this.MayManage = authMap.MayManage;
            }
        }

        #endregion

        #region Constructors

        public ExternalAccount()
        {
            this._init();
        }

        /// <summary>
        /// The base constructor handles inherited state, then _assign copies the account fields.
        /// _init is not run on this path.
        /// </summary>
        public ExternalAccount(ExternalAccount obj)
            : base(obj)
        {
            this._assign(obj);
        }

        /// <summary>
        /// Runs neither _init nor base.Assign, so for an item that is not an AuthMap the string
        /// fields stay null.
        /// </summary>
        public ExternalAccount(IomItem sharedPrincipal)
        {
            this._assign(sharedPrincipal);
        }

        public ExternalAccount(string name)
            : base(name)
        {
            this._init();
        }
        #endregion

        #region Public Properties

        /// <summary>
        /// External Account Domain
        /// </summary>
        private string mDomain;
        public string Domain
        {
            get { return this.mDomain; }
            set { this.mDomain = value; }
        }

        /// <summary>
        /// Stored in the inherited ParentName, so ModelUtility.Find by parent name matches accounts
        /// on their data service.
        /// </summary>
        public string DataServiceName
        {
            get { return this.ParentName; }
            set { this.ParentName = value; }
        }

        private string mUserID;
        public string UserID
        {
            get { return this.mUserID; }
            set { this.mUserID = value; }
        }

        private string mOwner;
        public string Owner
        {
            get { return this.mOwner; }
            set
            {
                this.mOwner = value;
                this.Notify(Attr.Owner);
            }
        }

        private string mOwnerID;
        public string OwnerID
        {
            get { return this.mOwnerID; }
            set
            {
                this.mOwnerID = value;
                // Notifies with a literal name, where the other notifying setters use Attr
                // members.
                this.Notify("OwnerID");
            }
        }

        public bool AmOwner { get; set; }

        public bool MayManage { get; set; }

        public bool MayConsume { get; set; }

        private string mPassword;
        public string Password
        {
            get { return this.mPassword; }
            set
            {
                this.mPassword = value;
                this.Notify(Attr.Password);
            }
        }

        private string mMappedTo;
        public string MappedTo
        {
            get { return this.mMappedTo; }
            set
            {
                this.mMappedTo = value;
                this.Notify(Attr.MappedTo);
            }
        }

        #endregion

        #region Public Methods

        public override ItemType ItemType
        {
            get { return ItemType.ExternalAccount; }
        }

        /// <summary>
        /// Resets this class's fields first, then lets the base reset inherited state.
        /// </summary>
        public override void Init()
        {
            this._init();
            base.Init();
        }

        public override void Assign(DataHubItem item)
        {
            // Base fields are always assigned. The account-specific copy runs only when item is an
            // ExternalAccount.
            base.Assign(item);
            if (item is ExternalAccount)
                this._assign((ExternalAccount)item);
        }

        public override void Assign(IomItem item)
        {
            // Unlike the DataHubItem overload, _assign runs for any IomItem and does its own
            // AuthMap check.
            base.Assign(item);
            this._assign(item);
        }

        public void SetOwner(string owner)
        {
            this.Owner = owner;
        }
        #endregion
    }
}
