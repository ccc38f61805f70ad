/*
 * Gathers static helpers used across the model: yes/no conversion for attribute text, linear
 * lookup of items by name, and a factory that maps a DataHubAction to its task class. It also has
 * a type switch that clones an item through its copy constructor. Find, CreateTask and MakeCopy
 * return null when nothing matches rather than throwing.
 */
using System;
using System.Collections.Generic;

namespace FendeVel.Platform.FedServer
{
    public static class ModelUtility
    {
        #region Internal/Private class members

        internal static bool IsTrue(string value)
        {
            // Only the first character counts: "Y", "yes" and "yup" are true, while "N", "true",
            // empty and null are false.
            return !string.IsNullOrEmpty(value) && value.Length > 0 && (value[0] == 'Y' || value[0] == 'y');
        }

        /// <summary>
        /// Convert Bool to YES/NO
        /// </summary>
        internal static string ToString(Boolean flag)
        {
            return flag ? KeyWords.AttrYes : KeyWords.AttrNo;
        }
        #endregion

        #region Find Methods

        //----- Find within a list

        public static T Find<T>(ICollection<T> list, string parentName, string name) where T : DataHubItem
        {
            // Scans in collection order and returns the first item whose ParentName and Name both
            // match with case-sensitive CompareTo. An item with a null ParentName or Name throws.
            foreach (var item in list)
                if (item.ParentName.CompareTo(parentName) == 0 &&
                    item.Name.CompareTo(name) == 0)
                    return item;

            // T is constrained to DataHubItem, a class, so default(T) is null when nothing
            // matches.
            return default(T);
        }

        public static T Find<T>(ICollection<T> list, string name) where T : DataHubItem
        {
            // Matches on Name alone. If items with the same name sit under different parents, the
            // first one enumerated wins.
            foreach (var item in list)
                if (item.Name.CompareTo(name) == 0)
                    return item;

            return default(T);
        }
        #endregion

        #region Task Factory
        internal static DataHubTask CreateTask(DataHubAction dhAction, FedServerAdmin adminHub, DataHubItem item)
        {
            // Update maps to TaskAlter. Any other action, such as Open or Select, yields null, so
            // callers must check the result.
            switch (dhAction)
            {
                case DataHubAction.Create:
                    return new TaskCreate(adminHub, item);
                case DataHubAction.Rename:
                    return new TaskRename(adminHub, item);
                case DataHubAction.Update:
                    return new TaskAlter(adminHub, item);
                case DataHubAction.Delete:
                    return new TaskDelete(adminHub, item);
            }

            return null;
        }

        #endregion

        #region Copy Methods

        public static DataHubItem MakeCopy(DataHubItem original)
        {
            DataHubItem copy = null;
            // Dispatches on ItemType and then casts. If ItemType disagrees with the runtime class,
            // the cast throws InvalidCastException.
            switch (original.ItemType)
            {
                case ItemType.FedServerConnect:
                    copy = new FedServerConnect((FedServerConnect)original);
                    break;
                case ItemType.DataService:
                    copy = new DataService((DataService)original);
                    break;
                case ItemType.DataSource:
                    copy = new DataSource((DataSource)original);
                    break;
                case ItemType.ExternalAccount:
                    copy = new ExternalAccount((ExternalAccount)original);
                    break;
                case ItemType.User:
                    copy = new User((User)original);
                    break;
                case ItemType.UserMap:
                    copy = new UserMap((UserMap)original);
                    break;
                case ItemType.Catalog:
                    copy = new Catalog((Catalog)original);
                    break;
                case ItemType.Schema:
                    copy = new Schema((Schema)original);
                    break;
            }

            // Null for types with no case here, such as Privilege, UserAccount or Config.
            return copy;
        }

        #endregion
    }
}
