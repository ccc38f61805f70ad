/*
 * Checks the federation model classes: copying and comparing hub items, DataSource content rules,
 * service type and driver mappings, privilege counting, user types, credential serialization, and
 * error-message cleanup with change notifications. Every test builds objects directly, with no
 * server connection. The behaviour shown therefore comes from constructors, property setters and
 * static lookups.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using FendeVel.Platform.FedServer;
using FendeVel.Platform.General;
using Xunit;

namespace FendeVel.Tests
{
    public class ModelTests
    {
        [Fact]
        public void ItemsCopyCompareAndPermit()
        {
            // The copy comes back with Version trimmed and with Domain, Catalog and ServiceType
            // carried over, and == finds it equal. A service built from a name alone takes that
            // name as its Domain.
            var service = new DataService("sales", ServiceType.ORACLE) { Version = " 9 ", Domain = "ORA", Catalog = "main" };
            var copy = new DataService(service);
            Assert.Equal(("9", "ORA", "main", ServiceType.ORACLE), (copy.Version, copy.Domain, copy.Catalog, copy.ServiceType));
            Assert.True(copy == service);
            Assert.Equal("sales", new DataService("sales").Domain);
            var a = new Catalog("a") { DataServiceName = "x" };
            var b = new Catalog("b") { DataServiceName = "x" };
            // Catalogs under the same service order by name.
            Assert.True(a < b);
            var dbo = new Schema("dbo") { CatalogName = "a" };
            // Schema equality includes the catalog name, and the HashSet lookup shows that equal
            // schemas hash alike.
            Assert.NotEqual(dbo, new Schema("dbo") { CatalogName = "b" });
            Assert.Contains(new Schema("dbo") { CatalogName = "a" }, new System.Collections.Generic.HashSet<DataHubItem> { dbo });
            var loaded = new Loaded(LoadedItem.CompleteCatalog);
            loaded.CompleteCatalog = false;
            Assert.False(loaded.CompleteCatalog);
            // FullName joins service and catalog with a dot, and the quoted form quotes each part.
            Assert.Equal("x.a", a.FullName);
            Assert.Equal("\"x\".\"a\"", a.QuotedFullName);
            // A catalog allows delete and rename but not edit. An admin can log in only once
            // Server is set.
            Assert.True(a.Can(CanDo.Delete) && a.Can(CanDo.Rename) && !a.Can(CanDo.Edit));
            Assert.False(new FedServerAdmin().Can(CanDo.Login));
            Assert.True(new FedServerAdmin { Server = "h" }.Can(CanDo.Login));
        }

        [Fact]
        public void DataSourceContentRules()
        {
            var source = new DataSource("d") { DataServiceName = "svc" };
            source.Catalog = "cat";
            // Setting Catalog writes a braced CATALOG entry into Content, and setting an empty
            // string removes it.
            Assert.Equal("CATALOG={cat}; ", source.Content.Value);
            source.Catalog = "";
            Assert.False(source.Content.Contains("CATALOG"));

            // Both flags start true; clearing GarretraSql writes TS_SQL=NO into Config.
            Assert.True(source.GarretraSecurity && source.GarretraSql);
            source.GarretraSecurity = false;
            source.GarretraSql = false;
            Assert.False(source.GarretraSql);
            Assert.Equal("NO", source.Config.ValueOf("TS_SQL"));

            // SharedGroup reads empty while IsShared is false, and the stored value shows again
            // once IsShared is true.
            source.SharedGroup = "team";
            Assert.Equal(string.Empty, source.SharedGroup);
            source.IsShared = true;
            Assert.Equal("team", source.SharedGroup);

            // DriverType comes from a DRIVER content entry in any case, or from the service name
            // BASE when there is none.
            Assert.Equal(DriverType.None, source.DriverType);
            source.Content.Add("DRIVER", "oracle");
            Assert.Equal(DriverType.ORACLE, source.DriverType);
            var baseSource = new DataSource("b") { DataServiceName = "BASE" };
            Assert.Equal(DriverType.BASE, baseSource.DriverType);
            // Assigning the same schemas twice leaves two SCHEMA entries, not four. Assigning null
            // keeps the existing list, and the copy constructor carries it over.
            baseSource.Schemas = new[] { "s1", "s2" };
            baseSource.Schemas = new[] { "s1", "s2" };
            Assert.Equal(2, baseSource.Content.CountOf("SCHEMA"));
            baseSource.Schemas = null;
            Assert.Equal(new[] { "s1", "s2" }, baseSource.Schemas);
            Assert.Equal(new[] { "s1", "s2" }, new DataSource(baseSource).Schemas);
        }

        [Fact]
        public void ServiceTypesAndDrivers()
        {
            // SERVER maps to GARRETRA_TABLE_SERVER in both directions, and unknown text gives
            // None, which has no drivers.
            Assert.Equal(ServiceType.GARRETRA_TABLE_SERVER, DataService.StringToServiceType("SERVER"));
            Assert.Equal("SERVER", DataService.ServiceTypeToString(ServiceType.GARRETRA_TABLE_SERVER));
            Assert.Equal(ServiceType.None, DataService.StringToServiceType("nothing"));
            Assert.Equal(new[] { DriverType.ORACLE, DriverType.ODBC }, DataService.GetDriverList(ServiceType.ORACLE));
            Assert.Empty(DataService.GetDriverList(ServiceType.None));
            // ORACLE services have a main catalog; SAP services do not.
            Assert.True(new DataService("o", ServiceType.ORACLE).HasMainCatalog);
            Assert.False(new DataService("s", ServiceType.SAP).HasMainCatalog);
        }

        [Fact]
        public void PrivilegeCountsAndItems()
        {
            var privilege = new Privilege { EntityType = ItemType.DataService, EntityName = "svc", Grantee = "ann" };
            // A data service privilege holds ten items, all at the default to begin with.
            Assert.Equal(10, privilege.Count);
            Assert.Contains(PrivilegeName.References, Privilege.GetPrivilegeNames(ItemType.Catalog));
            Assert.Single(Privilege.GetPrivilegeNames(ItemType.DataSource));
            // One Grant and one Deny give counts of 1 and 1, eight left at the default, two
            // non-default, and two changed.
            privilege.PrivilegeItems[PrivilegeName.Select].PrivilegeType = PrivilegeType.Grant;
            privilege.PrivilegeItems[PrivilegeName.Insert].PrivilegeType = PrivilegeType.Deny;
            Assert.Equal((1, 1, 8, 2, 2), (privilege.CountType(PrivilegeType.Grant), privilege.CountType(PrivilegeType.Deny), privilege.CountDefault, privilege.CountNonDefault, privilege.CountChanged));
            Assert.Equal("SELECT", TaskPrivilegeNames(privilege, PrivilegeType.Grant));

            // After StoreOriginal, an inherited item keeps its Grant when set to None.
            var inherited = new PrivilegeItem { PrivilegeType = PrivilegeType.Grant, Status = PrivilegeStatus.Inherited };
            inherited.StoreOriginal();
            inherited.PrivilegeType = PrivilegeType.None;
            Assert.Equal(PrivilegeType.Grant, inherited.PrivilegeType);
            // Text parses to a type in any case and blank text gives None; the enum overload
            // renders upper-case text. Exist is an alias of Direct.
            Assert.Equal(PrivilegeType.Grant, PrivilegeItem.GetPrivilegeType("grant"));
            Assert.Equal(PrivilegeType.None, PrivilegeItem.GetPrivilegeType(" "));
            Assert.Equal(PrivilegeName.CreateTable, PrivilegeItem.GetPrivilegeName("CREATETABLE"));
            Assert.Equal("DENY", PrivilegeItem.GetPrivilegeType(PrivilegeType.Deny));
            Assert.Equal(PrivilegeStatus.Direct, PrivilegeStatus.Exist);
        }

        /// <summary>
        /// Joins, with commas, the PrivilegeNameName of each changed item whose type matches; gives
        /// an empty string when there is none.
        /// </summary>
        private static string TaskPrivilegeNames(Privilege privilege, PrivilegeType type)
        {
            var names = new System.Collections.Generic.List<string>();
            foreach (PrivilegeItem item in privilege.ChangedItems)
            {
                if (item.PrivilegeType == type)
                {
                    names.Add(item.PrivilegeNameName);
                }
            }
            return string.Join(",", names);
        }

        [Fact]
        public void UserTypesAndExpiry()
        {
            // SYSTEM has type RSystem, and PUBLIC is a group that can't be edited. Clearing
            // IsGroup on PUBLIC doesn't stick, and setting IsGroup on SYSTEM leaves its type
            // unchanged.
            Assert.True(new User("SYSTEM").IsSystem);
            Assert.Equal((UserType.RSystem, UserType.Group), (new User("SYSTEM").UserType, new User("PUBLIC").UserType));
            Assert.False(new User("PUBLIC").Can(CanDo.Edit));
            var everyone = new User("PUBLIC");
            everyone.IsGroup = false;
            Assert.True(everyone.IsPublicGroup && everyone.IsGroup);
            var user = new User("ann");
            user.IsGroup = true;
            Assert.Equal(UserType.Group, user.UserType);
            // Compare puts a group ahead of a user with the same name.
            Assert.True(User.Compare(new User("ann"), user) > 0);
            var system = new User("SYSTEM");
            system.IsGroup = true;
            Assert.True(system.IsSystem);
            Assert.Equal(UserType.RSystem, system.UserType);
            // The later assignment of the older date is ignored, so the first value stays.
            var date = new DateTime(2030, 1, 1);
            user.ExpireDate = date;
            user.ExpireDate = new DateTime(1950, 1, 1);
            Assert.Equal(date, user.ExpireDate);
        }

        [Fact]
        public void CredentialsSaveAnEncryptedPassword()
        {
            // The password is written encrypted rather than as plain text, and reading back
            // restores it with the user ID trimmed.
            var serializer = new XmlSerializer(typeof(Credentials));
            var writer = new StringWriter();
            serializer.Serialize(writer, new Credentials(" ann ", "pa55word"));
            Assert.DoesNotContain("pa55word", writer.ToString());
            var back = (Credentials)serializer.Deserialize(new StringReader(writer.ToString()));
            Assert.Equal(("ann", "pa55word"), (back.UserID, back.Password));
            // MatchUser ignores case and MatchPassword does not. An empty password is invalid
            // unless SSPI is set.
            Assert.True(back.MatchUser("ANN") && !back.MatchPassword("PA55WORD"));
            Assert.False(new Credentials("ann", "").IsValid);
            Assert.True(new Credentials { SSPI = true }.IsValid);
        }

        [Fact]
        public void ErrorMessagesAndNotifications()
        {
            // CleanupErrorMessage moves the text after ERROR: into its own paragraph, after a
            // blank line.
            Assert.Equal("Cannot create value atom." + Environment.NewLine + Environment.NewLine + "Datasource x not defined.",
                General.CleanupErrorMessage("Cannot create value atom. ERROR:Datasource x not defined."));
            // ItemType comes from the item passed in, and Success starts false. After Start,
            // TimeSpan measures until Success is set, so it is at least 15 ms after a 20 ms sleep.
            var args = new FSNotifyChangeArgs("Catalog", DataHubAction.Create, new Catalog("c"));
            Assert.Equal(ItemType.Catalog, args.ItemType);
            Assert.False(args.Success);
            args.Start();
            System.Threading.Thread.Sleep(20);
            args.Success = true;
            Assert.True(args.TimeSpan >= TimeSpan.FromMilliseconds(15));
            Assert.Equal(ItemType.Catalog, new FSNotifyChangeArgs(new Catalog("c"), DataHubAction.Delete).ItemType);
        }
    }
}
