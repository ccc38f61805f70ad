using System;
using System.Linq;
using FendeVel.Platform.General;

namespace FendeVel.Platform.FedServer
{
    /// <summary>
    /// User mapping representation for DataHub Platform.
    /// </summary>
    public class UserMap : DataHubItem, IComparable<UserMap>, IEquatable<UserMap>
    {
        /// <summary>
        /// Each setter below raises Notify with a lower-camel property name, so listeners see one
        /// change per assignment, including those made in _init and _assign.
        /// </summary>
        string mDataServiceName;
        string mUserID;
        string mOwner;

        #region Constructors / Initialization / Assignment
        void _init()
        {
            DataServiceName = String.Empty;
            UserID = String.Empty;
            UserName = String.Empty;
            Owner = String.Empty;
            // A freshly initialised mapping defaults to Drop, not to an add action.
            AlterAction = AlterAction.Drop;
        }
        void _assign(UserMap obj)
        {
            // UserName writes through to the base Name, so this also overwrites what base(obj)
            // copied.
            DataServiceName = obj.DataServiceName;
            UserID = obj.UserID;
            UserName = obj.UserName;
            Owner = obj.Owner;
            AlterAction = obj.AlterAction;
        }

        /// <summary>
        /// Default Constructor.
        /// </summary>
        public UserMap()
        {
            _init();
        }
        /// <summary>
        /// Copy Construtor.
        /// </summary>
        /// <param name="obj"></param>
        public UserMap(UserMap obj)
            : base(obj)
        {
            // The base copy constructor runs first; _assign then re-sets the mapping fields and
            // raises a change notification for each.
            _assign(obj);
        }
        #endregion

        #region Properties
        /// <summary>
        /// Indicates the intended alter action for this User mapping.
        /// </summary>
        public AlterAction AlterAction { get; set; }
        /// <summary>
        /// External userName. (alias for Name)
        /// </summary>
        public string UserName { get { return Name; } set { Name = value; } }
        /// <summary>
        /// DataService name.
        /// </summary>
        public string DataServiceName { get { return mDataServiceName; } set { mDataServiceName = value; Notify(Attr.DataServiceName); } }
        /// <summary>
        /// User identifier.
        /// </summary>
        public string UserID { get { return mUserID; } set { mUserID = value; Notify(Attr.UserID); } }
        /// <summary>
        /// Who owns these objects.
        /// </summary>
        public string Owner { get { return mOwner; } set { mOwner = value; Notify(Attr.Owner); } }
        /// <inheritdoc/>
        public override string ParentName { get { return String.Format("{0}.{1}", DataServiceName, UserID); } }
        #endregion

        #region Overridden Methods
        /// <summary>
        /// Determines if the external account refers to the same data service and user.
        /// </summary>
        /// <param name="ea"></param>
        /// <returns></returns>
        public bool Matches(ExternalAccount ea)
        {
            // Ordinal, case-sensitive comparison: "Sales" and "sales" are not a match. A null ea
            // throws.
            return (String.Compare(ea.DataServiceName, DataServiceName) == 0
                    && String.Compare(ea.UserID, UserID) == 0);
        }
        #endregion

        #region Virtual Methods
        /// <inheritdoc/>
        public override ItemType ItemType { get { return ItemType.UserMap; } }
        /// <inheritdoc/>
        public override void Init()
        {
            // Local fields are reset before base.Init, so the base reset of Name runs last.
            _init();
            base.Init();
        }
        /// <inheritdoc/>
        public override void Assign(DataHubItem item)
        {
            base.Assign(item);
            // Any DataHubItem is accepted; only a UserMap also copies the mapping fields, others
            // copy just the base state.
            if (item is UserMap)
                _assign((UserMap)item);
        }
        #endregion

        #region Operators for Comparison
        /// <summary>
        /// Compare Operator. Determines if lhs equals rhs.
        /// </summary>
        /// <param name="i1"></param>
        /// <param name="i2"></param>
        /// <returns></returns>
        public static bool operator ==(UserMap i1, UserMap i2)
        {
            // Compare handles null on either side, so "a == null" is safe to write and does not
            // recurse into this operator.
            return (Compare(i1, i2) == 0);
        }
        /// <summary>
        /// Compare Operator. Determines if lhs differs from rhs.
        /// </summary>
        /// <param name="i1"></param>
        /// <param name="i2"></param>
        /// <returns></returns>
        public static bool operator !=(UserMap i1, UserMap i2)
        {
            return !(Compare(i1, i2) == 0);
        }
        /// <summary>
        /// Compare Operator. Determines if lhs is less than rhs.
        /// </summary>
        /// <param name="i1"></param>
        /// <param name="i2"></param>
        /// <returns></returns>
        public static bool operator <(UserMap i1, UserMap i2)
        {
            return Compare(i1, i2) < 0;
        }
        /// <summary>
        /// Compare Operator. Determines if lhs is less than or equal to rhs.
        /// </summary>
        /// <param name="i1"></param>
        /// <param name="i2"></param>
        /// <returns></returns>
        public static bool operator <=(UserMap i1, UserMap i2)
        {
            return Compare(i1, i2) <= 0;
        }
        /// <summary>
        /// Compare Operator.
        /// </summary>
        /// <param name="i1"></param>
        /// <param name="i2"></param>
        /// <returns></returns>
        public static bool operator >(UserMap i1, UserMap i2)
        {
            return Compare(i1, i2) > 0;
        }
        /// <summary>
        /// Compare Operator.
        /// </summary>
        /// <param name="i1"></param>
        /// <param name="i2"></param>
        /// <returns></returns>
        public static bool operator >=(UserMap i1, UserMap i2)
        {
            return Compare(i1, i2) >= 0;
        }
        #endregion

        #region Standard Comparison implementation
        /// <inheritdocs />
        public override bool Equals(object other)
        {
            // The is check already rejects null; the explicit null test only short-circuits it.
            if (other == null || !(other is UserMap))
                return false;
            return (Compare(this, (UserMap)other) == 0);
        }
        /// <inheritdocs />
        public bool Equals(UserMap other)
        {
            return (Compare(this, other) == 0);
        }
        /// <summary>
        /// See IComparable
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public int CompareTo(UserMap other)
        {
            return Compare(this, other);
        }
        /// <summary>
        /// Returns a constant hash code.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // A constant hash keeps equal mappings in the same bucket whatever fields they differ
            // in, at the cost of every UserMap colliding in hashed collections.
            return 23;
        }
        /// <summary>
        /// Full Compare implementation.
        /// </summary>
        /// <param name="i1"></param>
        /// <param name="i2"></param>
        /// <returns></returns>
        public static int Compare(UserMap i1, UserMap i2)
        {
            int result;
            // ReferenceCompare resolves same-reference and null cases and sets result; the field
            // comparisons below run only when both are non-null.
            if (DataHelper.ReferenceCompare<UserMap>(i1, i2, out result))
                return result;

            // Order of keys: base item fields first, then data service, then user ID, all ordinal
            // and case-sensitive. Owner and AlterAction never take part.
            result = DataHubItem.Compare(i1, i2);
            if (result == 0) result = String.Compare(i1.DataServiceName, i2.DataServiceName);
            if (result == 0) result = String.Compare(i1.UserID, i2.UserID);
            return result;
        }
        #endregion
    }
}
