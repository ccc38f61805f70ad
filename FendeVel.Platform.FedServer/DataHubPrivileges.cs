using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text;
using FendeVel.Platform.General;

namespace FendeVel.Platform.FedServer
{
    public class PrivilegeResults : List<Privilege>
    {
        #region Public Static Methods


        /// <summary>
        /// Splits at the first dot only: "A.B.C" gives "A", and a name with no dot gives an empty
        /// parent. A null name throws.
        /// </summary>
        public static string GetParentName(string fullname)
        {
            int pos = fullname.IndexOf('.');
            if (pos >= 0 ) return fullname.Substring(0, pos);
            return string.Empty;
        }

        /// <summary>
        /// Pairs with GetParentName: "A.B.C" gives "B.C", and a name with no dot is returned whole.
        /// </summary>
        public static string GetName(string fullname)
        {
            int pos = fullname.IndexOf('.');
            if (pos >= 0) return fullname.Substring(pos + 1);
            return fullname;
        }

        #endregion Public Static Methods

        #region Constructors

        public PrivilegeResults() { }
        #endregion

        #region Public Methods

        /// <summary>
        /// Returns the first entry whose Matches accepts the triple. When none matches, it builds a
        /// fresh Privilege from the split name; that object is not added to the list.
        /// </summary>
        public Privilege Get(ItemType entityType, string entityFullName, string grantee)
        {
            foreach (Privilege priv in this)
                if (priv.Matches(entityType, entityFullName, grantee)) return priv;

            return new Privilege() { EntityType = entityType, EntityName = GetName(entityFullName), EntityParentName = GetParentName(entityFullName), Grantee = grantee };
        }

        /// <summary>
        /// One item is the secured entity and the other is the grantee. By default item1 is the
        /// entity, and only item2's short Name is used as grantee. When item1 is a user the roles
        /// swap, so a (user, table) pair and a (table, user) pair resolve to the same lookup.
        /// </summary>
        public Privilege Get(DataHubItem item1, DataHubItem item2)
        {
            ItemType entityType = item1.ItemType;
            string grantee = item2.Name;
            string entityname = item1.FullName;

            if (item1.IsUser)
            {
                entityname = item2.FullName;
                grantee = item1.Name;
                entityType = item2.ItemType;
            }

            foreach (Privilege priv in this)
                if (priv.Matches(entityType, entityname, grantee)) return priv;

            return new Privilege() { EntityType = entityType, EntityName = GetName(entityname), EntityParentName = GetParentName(entityname), Grantee = grantee };
        }

        /// <summary>
        /// Writes each privilege followed by a newline, so the text ends with a newline; an empty
        /// list gives an empty string.
        /// </summary>
        public override string ToString()
        {
            StringBuilder newPrivString = new StringBuilder();

            foreach (Privilege priv in this)
            {
                newPrivString.Append(priv.ToString());
                newPrivString.Append(Environment.NewLine);
            }

            return newPrivString.ToString();
        }
        #endregion Public Methods

    }

    /// <summary>
    /// Sorting is done on the backing list returned by Items rather than through the collection's
    /// move operations.
    /// </summary>
    public class SortableObservableCollection<T> : ObservableCollection<T>
    {
        public void Sort()
        {
            // A null comparer makes List<T>.Sort use the default comparer for T.
            this.Sort(0, this.Count, null);
        }

        public void Sort(IComparer<T> comparer)
        {
            this.Sort(0, this.Count, comparer);
        }

        public void Sort(int index, int count, IComparer<T> comparer)
        {
            (Items as List<T>).Sort(index, count, comparer);
        }
   
    }

    public class UserAccount : IComparable<UserAccount>, IEquatable<UserAccount>,  INotifyPropertyChanged
    {
         #region Public Static Methods

        /// <summary>
        /// Determines the order of two accounts by their full user ID, where case matters.
        /// </summary>
        /// <param name="i1"></param>
        /// <param name="i2"></param>
        /// <returns>-1 if i1 is less than i2, 1 if i1 is greater than i2, and 0 if both objects are equal</returns>
        public static int Compare(UserAccount i1, UserAccount i2)
        {
            // When the helper settles the order from the references alone, its answer is used and
            // the full user IDs are never read.
            int comparison;
            if (DataHelper.ReferenceCompare(i1, i2, out comparison)) return comparison;

            // string.Compare with ignoreCase false is culture-sensitive but case-sensitive, so
            // "CORP\svc" and "corp\svc" are different accounts.
            bool ignoreCase = false;

            // values are sorted alphabetically
            comparison = string.Compare(i1.FullUserID, i2.FullUserID, ignoreCase);

            return comparison;
        }

        #endregion Public Static Methods

        #region Public Static Operators

        public static bool operator ==(UserAccount i1, UserAccount i2)
        {
            return (Compare(i1, i2) == 0);
        }

        public static bool operator !=(UserAccount i1, UserAccount i2)
        {
            return (Compare(i1, i2) != 0);
        }

        public static bool operator <(UserAccount i1, UserAccount i2)
        {
            return (Compare(i1, i2) < 0);
        }

        public static bool operator <=(UserAccount i1, UserAccount i2)
        {
            return (Compare(i1, i2) <= 0);
        }

        public static bool operator >(UserAccount i1, UserAccount i2)
        {
            return (Compare(i1, i2) > 0);
        }

        public static bool operator >=(UserAccount i1, UserAccount i2)
        {
            return (Compare(i1, i2) >= 0);
        }

        #endregion Public Static Operators       

        #region Override Methods

        public override bool Equals(object other)
        {
            // Null or any non-UserAccount object is never equal; otherwise equality means the full
            // user IDs compare as zero.
            return other != null && other is UserAccount && (Compare(this, (UserAccount)other)) == 0;
        }

        public bool Equals(UserAccount other)
        {
            return Compare(this, other) == 0;
        }

        public int CompareTo(UserAccount other)
        {
            return Compare(this, other);
        }

        public override int GetHashCode()
        {
            // A constant hash stays consistent with Equals even after Domain or UserID change, at
            // the cost of putting every account in the same bucket.
            return 23;
        }

        #endregion Override Methods
        
        #region Fields

        public const string AttrDomain = "domain";
        public const string AttrUserID = "userID";
        public const string AttrUserName = "userName";

        string mDomain;
        string mUserID;
        string mUserName;
        string mOriginalFullDomain;
        Operation mOperation;

        #endregion Fields

        #region Private Member Methods

        /// <summary>
        /// Goes through the UserID and Domain setters, so notifications fire for them. A new
        /// account starts with an empty original and a pending Add.
        /// </summary>
        void _init()
        {
            UserID = string.Empty;
            Domain = string.Empty;
            mUserName = mOriginalFullDomain = string.Empty;
            mOperation = Operation.Add;
        }

        /// <summary>
        /// Copies the snapshot and pending operation as well as the values, so the copy reports the
        /// same IsNew, IsChanged and Add/Delete/Edit state. Event subscribers are not copied.
        /// </summary>
        void _assign(UserAccount obj)
        {
            UserID = obj.UserID;
            Domain = obj.Domain;
            mUserName = obj.mUserName;
            this.mOriginalFullDomain = obj.mOriginalFullDomain;
            mOperation = obj.mOperation;
        }

        #endregion Private Member Methods

        #region Constructors

        public UserAccount() { _init(); }

        public UserAccount(UserAccount obj)
        {
            _assign(obj);
        }

        #endregion Constructors

        #region Public Member Properties

        public string UserName
        {
            get { return mUserName; }
            set { mUserName = value; Notify(AttrUserName); }
        }

        public string Domain
        {
            get { return mDomain; }
            set { mDomain = value; Notify(AttrDomain); }
        }

        public string UserID
        {
            get { return mUserID; }
            set { mUserID = value; Notify(AttrUserID); }
        }

        public string Original
        {
            get { return mOriginalFullDomain; }
        }

        public string FullUserID
        {
            // With Domain "CORP" and UserID "svc" this gives "CORP\svc"; a null or empty Domain
            // gives just "svc". Identity, ordering and the snapshot all use this value.
            get { return string.IsNullOrEmpty(Domain) ? UserID : String.Format("{0}\\{1}", Domain, UserID); }
        }

        #endregion Public Member Properties

        #region Public Member Methods

        public void ClearOperation() { mOperation = Operation.None; }

        /// <summary>
        /// The assigned value is ignored: setting Add, Delete or Edit to either true or false
        /// selects that operation. ClearOperation is the only way to drop it.
        /// </summary>
        public bool Add
        {
            get { return mOperation == Operation.Add; }
            set { mOperation = Operation.Add; }
        }

        public bool Delete
        {
            get { return mOperation == Operation.Delete; }
            set { mOperation = Operation.Delete; }
        }

        public bool Edit
        {
            get { return mOperation == Operation.Edit; }
            set { mOperation = Operation.Edit; }
        }

        #endregion Public Member Methods

        #region Override Methods

        public override string ToString()
        {
            return FullUserID;
        }

        #endregion Override Methods

        #region Public Member Methods

        public bool Matches(UserAccount ua)
        {
            return UserAccount.Compare(this, ua) == 0;
        }

        /// <summary>
        /// Original stays empty until StoreOriginal runs. For example, after StoreOriginal at
        /// "CORP\svc" and a Domain change to "EU", IsNew is false, IsOriginal is false and
        /// IsChanged is true.
        /// </summary>
        public bool IsNew { get { return string.IsNullOrEmpty(Original); } }
        public bool IsOriginal { get { return string.Compare(Original, FullUserID) == 0; } }
        public bool IsChanged { get { return !IsNew && !IsOriginal; } }
        /// <summary>
        /// Records the current identity as the baseline and clears the pending operation together,
        /// so the account reads as unchanged until it is edited again.
        /// </summary>
        public void StoreOriginal() { mOriginalFullDomain = FullUserID; ClearOperation(); }

        #endregion Public Member Methods

       

        #region Event Handlers

        /// <summary>
        /// The backing delegate is kept out of serialization, so subscribers are not persisted with
        /// the account.
        /// </summary>
        [field: NonSerialized]
        private PropertyChangedEventHandler PropertyChangedHandler;
        public event PropertyChangedEventHandler PropertyChanged
        {
            // Synchronized accessors lock on the instance, so concurrent subscribe and unsubscribe
            // calls do not lose handlers.
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add { PropertyChangedHandler += value; }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove { PropertyChangedHandler -= value; }
        }

        protected void Notify(string property)
        {
            // Copying to a local means a handler removed on another thread between the null check
            // and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChangedHandler;
            if (handler != null)
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(property));
        }

        #endregion Event Handlers


       
        /// <summary>
        /// Produces the same text as FullUserID.
        /// </summary>
        public string GetDomainUser()
        {
            return (string.IsNullOrEmpty(Domain)) ? UserID : string.Format("{0}\\{1}", Domain, UserID);
        }
    }
}
