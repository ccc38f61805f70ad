/*
 * Represents one grant or deny of a named privilege from a grantor to a grantee on an entity. It
 * also records how the privilege was reached: status, inherited type, source grantee and level.
 * Edits are tracked against a baseline: StoreOriginal records the current type as OriginalType,
 * Changed compares against it, and RevertToOriginal restores it. The PrivilegeType setter treats
 * clearing an inherited entry as a revert, so Status must be set before the type for that to
 * apply. Static helpers turn the PrivilegeType and PrivilegeName enums into upper-case text and
 * parse text back through StringUtil.
 */
using System;
using FendeVel.Platform.General;

namespace FendeVel.Platform.FedServer
{
    /// <summary>
    /// The privilege grant, deny or manage
    /// </summary>
    public class PrivilegeItem
    {

        #region Private Class Members

        private const string DefaultGrantor = "SYSTEM";
        private const string DefaultGrantable = "N";

        #endregion

        #region Private Class methods

        /// <summary>
        /// Writes the type field directly, so the inherited-revert rule in the PrivilegeType setter
        /// does not apply. EntityType is not touched and keeps its current value, ItemType.None on
        /// a new instance.
        /// </summary>
        private void _init()
        {

            this.m_privilegeType = PrivilegeType.None;

            this.Grantor = string.Empty;
            this.GrantorID = string.Empty;
            this.Grantable = false;
            this.Grantee = string.Empty;
            this.Grantee = string.Empty;

            this.EntityName = string.Empty;
            this.EntityParentName = string.Empty;
            this.PrivilegeName = PrivilegeName.None;

            this.Status = PrivilegeStatus.Default;

            this.OriginalType = PrivilegeType.None;
            this.InheritedType = PrivilegeType.None;
            this.SourceGrantee = string.Empty;
            this.SourceGranteeType = string.Empty;
            this.SourceObjectLevel = 0;
        }

        /// <summary>
        /// Copies every stored value, including OriginalType and the raw type field, so a copy has
        /// the same Changed state as its source.
        /// </summary>
        private void _assign(PrivilegeItem obj)
        {
            this.m_privilegeType = obj.m_privilegeType;

            this.Grantor = obj.Grantor;
            this.GrantorID = obj.GrantorID;
            this.Grantable = obj.Grantable;
            this.Grantee = obj.Grantee;
            this.EntityType = obj.EntityType;
            this.EntityName = obj.EntityName;
            this.EntityParentName = obj.EntityParentName;
            this.PrivilegeName = obj.PrivilegeName;

            this.Status = obj.Status;
            this.OriginalType = obj.OriginalType;
            this.InheritedType = obj.InheritedType;
            this.SourceGrantee = obj.SourceGrantee;
            this.SourceGranteeType = obj.SourceGranteeType;
            this.SourceObjectLevel = obj.SourceObjectLevel;
        }
        #endregion

        #region Constructor, Init

        public PrivilegeItem()
        {
            this._init();
        }

        /// <summary>
        /// Resets, then copies. Assign below follows the same order.
        /// </summary>
        public PrivilegeItem(PrivilegeItem obj)
        {
            this._init();
            this._assign(obj);
        }
 
        #endregion

        #region Validate, Empty methods

        public bool Valid
        {
            // Needs a Grant or Deny type and a non-empty grantee. Grantor and entity are not
            // checked.
            get { return this.PrivilegeType != PrivilegeType.None && !string.IsNullOrEmpty(this.Grantee); }
        }

        public bool IsEmpty
        {
            // Empty only when both the current and the baseline type are None. A cleared entry
            // that was granted before (current None, original Grant) is not empty.
            get { return this.PrivilegeType == PrivilegeType.None && this.OriginalType == PrivilegeType.None; }
        }

        #endregion

        #region Properties
        
        public bool IsTypeNone
        {
            get { return this.PrivilegeType == PrivilegeType.None; }
        }

        public bool IsTypeRevoke
        {
            // Tests for PrivilegeType.None, the same condition as IsTypeNone.
            get { return this.PrivilegeType == PrivilegeType.None; }
        }

        public bool IsTypeGrant
        {
            get { return this.PrivilegeType == PrivilegeType.Grant; }
        }

        public bool IsTypeDeny
        {
            get { return this.PrivilegeType == PrivilegeType.Deny; }
        }

        public PrivilegeStatus Status { get; set; }

        public bool StatusDefault
        {
            get { return this.Status == PrivilegeStatus.Default; }
        }

        public bool StatusDirect
        {
            get { return this.Status == PrivilegeStatus.Direct; }
        }

        public bool StatusInherited
        {
            get { return this.Status == PrivilegeStatus.Inherited; }
        }

        public bool StatusOverridden
        {
            get { return this.Status == PrivilegeStatus.Overridden; }
        }

        public bool StatusAboutToOverride
        {
            get { return this.Status == PrivilegeStatus.AboutToOverride; }
        }

        public PrivilegeName PrivilegeName { get; set; }

        private PrivilegeType m_privilegeType;
        public PrivilegeType PrivilegeType
        {
            get { return this.m_privilegeType; }
            set
            {
                // Clearing an inherited privilege restores OriginalType instead of storing None.
                // Example: with Status Inherited and OriginalType Grant, assigning None leaves the
                // type at Grant. With any other status, None is stored as given.
                if (value == PrivilegeType.None && this.StatusInherited)
                {
                    this.m_privilegeType = this.OriginalType;
                    return;
                }

                this.m_privilegeType = value;
            }
        }
        public PrivilegeType InheritedType { get; set; }
        /// <summary>
        /// The private setter means only _init, _assign and StoreOriginal change the baseline.
        /// </summary>
        public PrivilegeType OriginalType { get; private set; }

        public string Grantor { get; set; }
        public string GrantorID { get; set; }
        public Boolean Grantable { get; set; }
        public string Grantee { get; set; }
        public string SourceGrantee { get; set; }
        public string SourceGranteeType { get; set; }
        public Int32 SourceObjectLevel { get; set; }

        public ItemType EntityType { get; set; }
        public string EntityName { get; set; }
        public string EntityParentName { get; set; }

        public string FullName
        {
            get
            {
                if (string.IsNullOrEmpty(this.EntityParentName))
                    return this.EntityName;

                // Example: parent "SALES" and entity "ORDERS" give "SALES.ORDERS"; with no parent
                // only "ORDERS" is returned.
                return string.Format("{0}.{1}", this.EntityParentName, this.EntityName);
            }
        }

        public string PrivilegeNameName
        {
            get { return GetPrivilegeName(this.PrivilegeName); }
        }

        public string PrivilegeTypeName
        {
            get { return GetPrivilegeType(this.PrivilegeType); }
        }
        #endregion

        #region Changed, Store, RevertToOriginal methods

        public void Assign(PrivilegeItem item)
        {
            this._init();
            this._assign(item);
        }

        /// <summary>
        /// Determine we need to submit privilege
        /// </summary>
        public bool Changed
        {
            // True when the type differs from the baseline, or when the status is AboutToOverride
            // even with an unchanged type. Example: original Grant and current Deny give true, and
            // RevertToOriginal makes it false again.
            get { return this.m_privilegeType != this.OriginalType || this.StatusAboutToOverride; }
        }

        public void RevertToOriginal()
        {
            this.m_privilegeType = this.OriginalType;
        }

        public void StoreOriginal()
        {
            // Makes the current type the new baseline, so Changed reads false until the type is
            // edited again or the status becomes AboutToOverride.
            this.OriginalType = this.m_privilegeType;
        }
        #endregion

        #region ToString methods

        /// <summary>
        /// Convert to String for Flat display
        /// </summary>
        public override string ToString()
        {
            // Name and type pass through the static helpers, and a None type prints as an empty
            // pair of quotes.
            return string.Format("[{0}] '{1}' {2} Grantor: {3}",
                        GetPrivilegeName(this.PrivilegeName),
                        GetPrivilegeType(this.PrivilegeType),
                        this.Status, this.Grantor);
        }

        #endregion

        #region Static Accessors

        /// <summary>
        /// Convert Privilege Type Enum to string
        /// </summary>
        public static string GetPrivilegeType(PrivilegeType privilegeType)
        {
            // None maps to an empty string. Other values are upper-cased from their enum names.
            if (privilegeType == PrivilegeType.None)
                return string.Empty;

            var s = privilegeType.ToString();
            s = StringUtil.FormatString(s, TextFormat.UpperCase);

            return s;
        }

        /// <summary>
        /// Convert String to Privilege Type Enum
        /// </summary>
        public static PrivilegeType GetPrivilegeType(string privType)
        {
            // Blank or whitespace-only text gives None, while a null argument throws because Trim
            // is called on it first. Other text is name-cased and parsed, with None passed as the
            // fallback.
            if (string.IsNullOrEmpty(privType.Trim()))
                return PrivilegeType.None;

            var s = StringUtil.FormatString(privType, TextFormat.NameCase);
            return StringUtil.FromString(s, PrivilegeType.None);
        }

        /// <summary>
        /// Convert Privilege Name Enum to String
        /// </summary>
        public static string GetPrivilegeName(PrivilegeName privilegeName)
        {
            // Unlike GetPrivilegeType, None is not special-cased and is upper-cased like any other
            // member.
            var s = privilegeName.ToString();
            s = StringUtil.FormatString(s, TextFormat.UpperCase);

            return s;
        }

        public static PrivilegeName GetPrivilegeName(string privName)
        {
            // Has no blank or null check, unlike the PrivilegeType overload; the text goes
            // straight to StringUtil.
            var s = StringUtil.FormatString(privName, TextFormat.NameCase);
            return StringUtil.FromString(s, PrivilegeName.None);
        }

        #endregion
    }
}
