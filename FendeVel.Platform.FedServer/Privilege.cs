/*
 * Holds the privilege settings that one grantee has on one entity, as a dictionary of
 * PrivilegeItem keyed by PrivilegeName. Setting EntityType rebuilds that dictionary from the
 * static name arrays through GetPrivilegeNames, discarding earlier items, and then raises a
 * notification. Copying through the copy constructor or Assign builds a new dictionary with a new
 * PrivilegeItem per entry and sets the fields directly, so no notification is raised. Set, Get and
 * RemoveIf edit or read single entries. The count properties and ChangedItems scan the dictionary
 * on every call.
 */
using System;
using System.Collections.Generic;
using System.Text;


namespace FendeVel.Platform.FedServer
{
    public class Privilege : DataHubItem
    {
        #region Class Members and Properties

        #region Private Fields

        /// <summary>
        /// Backing field for EntityType; written directly only by _init and _assign, which skip the
        /// setter's rebuild and notification.
        /// </summary>
        private ItemType mEntityType;
        private string mGrantee;
        /// <summary>
        /// Replaced by a new instance in _init, _assign and InitPrivilegeItems, so references taken
        /// earlier through PrivilegeItems go stale.
        /// </summary>
        private Dictionary<PrivilegeName, PrivilegeItem> m_privileges;

        #endregion Private Fields 

        #region Public Properties

        public override ItemType ItemType { get { return ItemType.Privilege; } }

        #endregion Public Properties 

        #endregion Class Members and Properties

        #region Constructors and Initializers

        #region Methods

        /// <summary>
        /// Leaves the dictionary empty; items appear only once EntityType is set,
        /// InitPrivilegeItems is called or entries are Set.
        /// </summary>
        private void _init()
        {
            mEntityType = ItemType.None;
            mGrantee = string.Empty;

            m_privileges = new Dictionary<PrivilegeName, PrivilegeItem>();
        }

        /// <summary>
        /// Each entry gets a new PrivilegeItem filled through Assign, so the copy holds none of the
        /// source's item instances.
        /// </summary>
        private void _assign(Privilege obj)
        {
            mEntityType = obj.mEntityType;
            mGrantee = obj.mGrantee;

            m_privileges = new Dictionary<PrivilegeName, PrivilegeItem>();
            PrivilegeItem tempItem = null;

            foreach (var entry in obj.m_privileges)
            {
                tempItem = new PrivilegeItem();
                tempItem.Assign(entry.Value);

                m_privileges.Add(entry.Key, tempItem);
            }
        }

        /// <summary>
        /// Gets the privilege names that are valid for an entity of the given type.
        /// </summary>
        /// <param name="entityType">Type of the entity</param>
        /// <returns>Collection of valid privilege names.</returns>
        public static IList<PrivilegeName> GetPrivilegeNames(ItemType entityType)
        {
            // Returns a fresh list so callers can change it without touching the static arrays.
            // For example, DataSource gives 1 name (Connect), FedServerConnect 12, and Schema 8
            // (the 7 common names plus References).
            IList<PrivilegeName> result = new List<PrivilegeName>();

            PrivilegeName[] temp = null;
            switch (entityType)
            {
                case ItemType.FedServerConnect:
                    temp = FedServerPrivileges;
                    break;
                case ItemType.DataService:
                    temp = DataServicePrivileges;
                    break;
                case ItemType.DataSource:
                    temp = DataSourcePrivileges;
                    break;
                default:
                    temp = CommonPrivileges;
                    break;
            }

            foreach (var pn in temp)
            {
                result.Add(pn);
            }

            // Schema and Catalog fall to the default branch, whose common list lacks References,
            // so it is appended here; the Contains check stops a duplicate.
            if (entityType == ItemType.Schema || entityType == ItemType.Catalog)
            {
                if (!result.Contains(PrivilegeName.References))
                {
                    result.Add(PrivilegeName.References);
                }
            }

            return result;
        }

        /// <summary>
        /// Discards every existing item and its state, and creates one default item per valid name
        /// for the current EntityType.
        /// </summary>
        public void InitPrivilegeItems()
        {
            IList<PrivilegeName> names = GetPrivilegeNames(EntityType);

            m_privileges = new Dictionary<PrivilegeName, PrivilegeItem>();

            foreach (var pn in names)
            {
                m_privileges.Add(pn, new PrivilegeItem() { PrivilegeName = pn });
            }
        }

        /// <summary>
        /// Adds a fresh References item for a schema or catalog only when the entry is absent, as
        /// after copying from a source that lacks it or after a Set-only setup; an existing entry
        /// is kept unchanged.
        /// </summary>
        public void MarkAsBase()
        {
            if (EntityType == ItemType.Schema || EntityType == ItemType.Catalog)
            {
                if (!m_privileges.ContainsKey(PrivilegeName.References))
                {
                    m_privileges.Add(PrivilegeName.References, new PrivilegeItem() { PrivilegeName = PrivilegeName.References });
                }
            }
        }

        #endregion Methods 

        public Privilege()
        {
            _init();
        }

        /// <summary>
        /// _init runs first, but _assign overwrites every field it set.
        /// </summary>
        public Privilege(Privilege obj)
        {
            _init();

            _assign(obj);
        }

        #endregion Constructors and Initializers

        #region Properties

        #region Methods

        public ItemType EntityType
        {
            get
            {
                return mEntityType;
            }
            set
            {
                // Assigning the current value keeps the existing items and raises no notification.
                // The field is written before InitPrivilegeItems because that method reads
                // EntityType.
                if (value != EntityType)
                {
                    mEntityType = value;

                    InitPrivilegeItems();

                    Notify(Attr.EntityType);
                }
            }
        }

        /// <summary>
        /// Removes given privilege if the current privilege type is the one provided.
        /// </summary>
        /// <param name="privName"></param>
        /// <param name="privType"></param>
        private void RemoveIf(PrivilegeName privName, PrivilegeType privType)
        {
            // Nothing happens if the name is absent or its type differs from privType.
            PrivilegeItem priv = null;

            if (m_privileges.ContainsKey(privName))
            {
                priv = m_privileges[privName];

                if (priv.PrivilegeType == privType)
                {
                    m_privileges.Remove(privName);
                }
            }
        }

        /// <summary>
        /// Drops AccountRegistration only while it is still PrivilegeType.None, so a value already
        /// set is kept. None of the static arrays list it, so it is present only after Set or a
        /// copy.
        /// </summary>
        public void GranteeIsGroup()
        {
            RemoveIf(PrivilegeName.AccountRegistration, PrivilegeType.None);
        }

        /// <summary>
        /// Maps onto the inherited Name.
        /// </summary>
        public string EntityName
        {
            get
            {
                return Name;
            }
            set
            {
                Name = value;
            }
        }

        /// <summary>
        /// Maps onto the inherited ParentName.
        /// </summary>
        public string EntityParentName
        {
            get
            {
                return ParentName;
            }
            set
            {
                ParentName = value;
            }
        }

        /// <summary>
        /// Only a schema with a parent gets a two-part name. Each part is passed through
        /// Attr.DoubleUpDouble, wrapped in double quotes, and joined with a dot; every other case
        /// quotes the entity name alone.
        /// </summary>
        public override string QuotedFullName
        {
            get
            {
                string phrase = string.Empty;

                if (!string.IsNullOrEmpty(EntityParentName) && EntityType == ItemType.Schema)
                {
                    phrase = string.Format("\"{0}\".\"{1}\"", Attr.DoubleUpDouble(EntityParentName), Attr.DoubleUpDouble(EntityName));
                }
                else
                {
                    phrase = string.Format("\"{0}\"", Attr.DoubleUpDouble(EntityName));
                }

                return phrase;
            }
        }

        /// <summary>
        /// Unquoted form of QuotedFullName, and the form Matches compares against. A schema dbo
        /// under parent Sales gives "Sales.dbo", while a catalog with any parent gives just its
        /// name.
        /// </summary>
        public override string FullName
        {
            get
            {
                if (!string.IsNullOrEmpty(EntityParentName) && EntityType == ItemType.Schema)
                {
                    return string.Format("{0}.{1}", EntityParentName, EntityName);
                }
                else
                {
                    return EntityName;
                }
            }
        }

        /// <summary>
        /// Unlike EntityType, this notifies on every assignment, even when the value is unchanged.
        /// </summary>
        public string Grantee
        {
            get { return mGrantee; }
            set
            {
                mGrantee = value;

                Notify(Attr.Grantee);
            }
        }

        /// <summary>
        /// Exposes the live dictionary, so adds and removes made through it change this object
        /// directly.
        /// </summary>
        public Dictionary<PrivilegeName, PrivilegeItem> PrivilegeItems { get { return m_privileges; } }

        /// <summary>
        /// Builds a new list on each call, holding the items whose Changed flag is set.
        /// </summary>
        public ICollection<PrivilegeItem> ChangedItems
        {
            get
            {
                List<PrivilegeItem> result = new List<PrivilegeItem>();

                foreach (var entry in m_privileges)
                {
                    if (entry.Value.Changed)
                    {
                        result.Add(entry.Value);
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Determines if this object represent the given values
        /// </summary>
        /// <param name="entityType"></param>
        /// <param name="entityFullName"></param>
        /// <param name="grantee"></param>
        /// <returns></returns>
        public bool Matches(ItemType entityType, String entityFullName, String grantee)
        {
            // String.Compare here is case-sensitive and treats two nulls as equal, so a null
            // grantee matches only a null grantee.
            return (this.EntityType == entityType
                && String.Compare(FullName, entityFullName) == 0
                && String.Compare(Grantee, grantee) == 0
                );
        }

        /// <summary>
        /// Determines if this object represent the values of the given item
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public bool Matches(PrivilegeItem item)
        {
            // Uses the item's own EntityType, FullName and Grantee.
            return Matches(item.EntityType, item.FullName, item.Grantee);
        }

        /// <summary>
        /// Assigns a copy the specified privilege.
        /// </summary>
        /// <param name="item">The item.</param>
        public void Assign(Privilege item)
        {
            // Goes through _init and _assign, so neither the EntityType setter's rebuild nor any
            // notification runs.
            _init();

            _assign(item);
        }

        /// <summary>
        /// Stores the given instance itself, not a copy, either replacing the existing entry or
        /// adding a new one.
        /// </summary>
        public void Set(PrivilegeName privName, PrivilegeItem item)
        {
            if (m_privileges.ContainsKey(privName))
            {
                m_privileges[privName] = item;
            }
            else
            {
                m_privileges.Add(privName, item);
            }
        }

        /// <summary>
        /// A missing name returns PrivilegeType.None, the same result as an item explicitly at
        /// None, so callers cannot tell the two apart.
        /// </summary>
        public PrivilegeType Get(PrivilegeName privName)
        {
            if (m_privileges.ContainsKey(privName))
            {
                return m_privileges[privName].PrivilegeType;
            }
            else
            {
                return PrivilegeType.None;    // Return default
            }
        }

        /// <summary>
        /// Passes ignoreInherited = true, so every item of the given type counts, whatever its
        /// inherited status.
        /// </summary>
        public int CountType(PrivilegeType privType)
        {
            return CountType(privType, false, true);
        }

        /// <summary>
        /// Counts only items whose StatusInherited equals inherited. With two items of type T, one
        /// inherited, CountType(T) is 2, CountType(T, true) is 1 and CountType(T, false) is 1.
        /// </summary>
        public int CountType(PrivilegeType privType, bool inherited)
        {
            return CountType(privType, inherited, false);
        }


        private int CountType(PrivilegeType privType, bool inherited, bool ignoreInherited)
        {
            int num = 0;

            foreach (var pi in this.PrivilegeItems)
            {
                if (ignoreInherited || (pi.Value.StatusInherited == inherited))
                {
                    if (pi.Value.PrivilegeType == privType)
                    {
                        num++;
                    }
                }
            }

            return num;
        }

        public int Count
        {
            get
            {
                // Guards a null dictionary, although every constructor creates one.
                if (PrivilegeItems == null)
                {
                    return 0;
                }

                return PrivilegeItems.Count;
            }
        }

        /// <summary>
        /// Counts None items whether inherited or not, so CountDefault plus CountNonDefault always
        /// equals Count.
        /// </summary>
        public int CountDefault { get { return CountType(PrivilegeType.None); } }

        public int CountNonDefault
        {
            get
            {
                int result = 0;

                foreach (var item in PrivilegeItems.Values)
                {
                    if (item.PrivilegeType != PrivilegeType.None)
                    {
                        result++;
                    }
                }

                return result;
            }
        }

        public int CountInherited
        {
            get
            {
                int result = 0;

                foreach (var item in PrivilegeItems.Values)
                {
                    if (item.StatusInherited)
                    {
                        result++;
                    }
                }

                return result;
            }
        }

        public int CountChanged
        {
            get
            {
                int result = 0;

                foreach (var item in PrivilegeItems.Values)
                {
                    if (item.Changed)
                    {
                        result++;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Writes a header line of entity type, full name and grantee, then one line per item
        /// numbered from 1, each ending with Environment.NewLine.
        /// </summary>
        public override string ToString()
        {
            string title = String.Format("{0}:{1} Grantee: {2}", this.EntityType.ToString(), FullName, Grantee);

            StringBuilder strAll = new StringBuilder();
            strAll.Append(title);
            strAll.Append(System.Environment.NewLine);

            int counter = 0;

            foreach (var pi in this.PrivilegeItems)
            {
                title = String.Format("{0}.{1}", ++counter, pi.Value.ToString());

                strAll.Append(title);
                strAll.Append(System.Environment.NewLine);
            }

            return strAll.ToString();
        }

        #endregion Methods 

        #endregion Properties

        #region Constants

        #region Public Fields

        /// <summary>
        /// Used for any entity type without its own array, including Schema and Catalog.
        /// </summary>
        public static PrivilegeName[] CommonPrivileges = new PrivilegeName[]{
                PrivilegeName.Select,
                PrivilegeName.Update,
                PrivilegeName.Insert,
                PrivilegeName.Delete,
                PrivilegeName.CreateTable,
                PrivilegeName.AlterTable,
                PrivilegeName.DropTable
        };

        /// <summary>
        /// Twelve names: the common seven plus CreateDsn, References, Administer, Trace and
        /// Connect.
        /// </summary>
        public static PrivilegeName[] FedServerPrivileges = new PrivilegeName[]{
                PrivilegeName.Select,
                PrivilegeName.Update,
                PrivilegeName.Insert,
                PrivilegeName.Delete,
                PrivilegeName.CreateTable,
                PrivilegeName.AlterTable,
                PrivilegeName.DropTable,
                PrivilegeName.CreateDsn,
                PrivilegeName.References,
                PrivilegeName.Administer,
                PrivilegeName.Trace,
                PrivilegeName.Connect,
        };

        /// <summary>
        /// Ten names: like FedServerPrivileges but without Administer and Trace.
        /// </summary>
        public static PrivilegeName[] DataServicePrivileges = new PrivilegeName[]{
                PrivilegeName.Select,
                PrivilegeName.Update,
                PrivilegeName.Insert,
                PrivilegeName.Delete,
                PrivilegeName.CreateTable,
                PrivilegeName.AlterTable,
                PrivilegeName.DropTable,
                PrivilegeName.CreateDsn,
                PrivilegeName.References,
                PrivilegeName.Connect
        };

        /// <summary>
        /// A data source gets only Connect.
        /// </summary>
        public static PrivilegeName[] DataSourcePrivileges = new PrivilegeName[]{
                PrivilegeName.Connect
        };

        #endregion Public Fields 

        #endregion Constants
    }
}
