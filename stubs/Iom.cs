// Stand-in for the Authentication Service client (FendeVel.Iom, FendeVel.Iom.AuthServer,
// FendeVel.Iom.FedServer): a plain client that signs in to the stand-in Federation Server and asks
// it for its directory of domains, users, groups and account maps.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using DacEngine;

namespace FendeVel.Iom
{
    public enum IomServerTypes
    {
        DataHubServer,
        AuthServer
    }

    public class IomItem
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }

    public class IomEventArgs : EventArgs
    {
        public IomEventArgs(string message)
        {
            Message = message ?? string.Empty;
        }

        public string Message { get; private set; }

        public bool IsEmpty { get { return Message.Length == 0; } }
    }

    public class IomServerAddress
    {
        public IomServerTypes ServerType { get; set; }
        public string Description { get; set; }
        public bool Synchronous { get; set; }
        public string Name { get; set; }
        public string Server { get; set; }
        public int Port { get; set; }
        public string UserID { get; private set; }
        public string Password { get; private set; }

        public void SetCredentials(string userID, string password)
        {
            UserID = userID;
            Password = password;
        }
    }

    public static class IomUtil
    {
        /// <summary>
        /// The address as text, with the user and, if asked, the password.
        /// </summary>
        public static string ConvertIomServerAddress(IomServerAddress address, bool withPassword)
        {
            string text = string.Format("Type={0}; Server={1}; Port={2}; User={3}", address.ServerType, address.Server, address.Port, address.UserID);
            return withPassword ? text + "; Password=" + address.Password : text;
        }
    }

    public class IomServer : IomItem, INotifyPropertyChanged
    {
        public bool IsOpen { get; protected set; }

        public bool IsAdministrator { get; protected set; }

        public event EventHandler<IomEventArgs> InfoMessage;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void Info(string message)
        {
            InfoMessage?.Invoke(this, new IomEventArgs(message));
        }

        protected void Changed(string property)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property));
        }
    }
}

namespace FendeVel.Iom.AuthServer
{
    public class AuthDomain : IomItem
    {
    }

    public class AuthIdentity : IomItem
    {
        public string DomainName { get; set; }
    }

    public class AuthSubject : AuthIdentity
    {
        public string AccountID { get; set; }
    }

    public class AuthGroup : AuthIdentity
    {
    }

    public class AuthPrincipal
    {
        public string DomainName { get; set; }
        public string UserID { get; set; }
    }

    /// <summary>
    /// An account of a user in another domain, shared under a grouping key.
    /// </summary>
    public class AuthMap : IomItem
    {
        public string OwnerName { get; set; }
        public string OwnerID { get; set; }
        public AuthPrincipal Principal { get; set; }
        public string GroupingKey { get; set; }
        public bool MayConsume { get; set; }
        public bool AmOwner { get; set; }
        public bool MayManage { get; set; }
    }

    /// <summary>
    /// The directory as the Authentication Service gives it. A search filter matches names that
    /// contain it, or, with '*', names that fit the pattern; case does not count.
    /// </summary>
    public class AuthIomServer : IomServer
    {
        private List<AuthDomain> mDomains = new List<AuthDomain>();
        private List<AuthSubject> mSubjects = new List<AuthSubject>();
        private List<AuthGroup> mGroups = new List<AuthGroup>();
        private List<AuthMap> mMaps = new List<AuthMap>();

        public AuthSubject Identity { get; private set; }

        private static string Text(JsonNode node, string name)
        {
            return (string)node?[name] ?? string.Empty;
        }

        /// <summary>
        /// Takes the directory and who signed in.
        /// </summary>
        public void Load(JsonNode directory, string userName)
        {
            mDomains = directory["domains"].AsArray().Select(d => new AuthDomain { ID = Text(d, "name"), Name = Text(d, "name"), Description = Text(d, "description") }).ToList();
            mSubjects = directory["users"].AsArray().Select(u => new AuthSubject
            {
                ID = Text(u, "id"), Name = Text(u, "name"), DomainName = Text(u, "domain"), AccountID = Text(u, "accountId"), Description = Text(u, "name")
            }).ToList();
            mGroups = directory["groups"].AsArray().Select(g => new AuthGroup { ID = Text(g, "id"), Name = Text(g, "name"), DomainName = Text(g, "domain"), Description = Text(g, "name") }).ToList();
            mMaps = directory["maps"].AsArray().Select(m => new AuthMap
            {
                ID = Text(m, "owner") + "@" + Text(m["principal"], "domain"),
                Name = Text(m["principal"], "accountId"),
                Description = Text(m, "groupingKey"),
                OwnerName = Text(m, "owner"),
                OwnerID = mSubjects.Where(s => s.Name == Text(m, "owner")).Select(s => s.ID).FirstOrDefault(),
                Principal = new AuthPrincipal { DomainName = Text(m["principal"], "domain"), UserID = Text(m["principal"], "accountId") },
                GroupingKey = Text(m, "groupingKey"),
                AmOwner = Text(m, "owner") == userName,
                MayConsume = true,
                MayManage = Text(m, "owner") == userName
            }).ToList();
            Identity = mSubjects.FirstOrDefault(s => s.Name == userName);
            JsonNode me = directory["users"].AsArray().FirstOrDefault(u => Text(u, "name") == userName);
            IsAdministrator = me != null && ((bool?)me["administrator"] ?? false);
            IsOpen = Identity != null;
            Changed("IsOpen");
        }

        public void Close()
        {
            IsOpen = false;
            Changed("IsOpen");
        }

        private IList<IomItem> List<T>(IEnumerable<T> items, string filter, string what) where T : IomItem
        {
            string pattern = string.IsNullOrEmpty(filter) ? ".*"
                : filter.Contains('*') ? "^" + Regex.Escape(filter).Replace("\\*", ".*") + "$" : Regex.Escape(filter);
            List<IomItem> found = items.Where(i => Regex.IsMatch(i.Name, pattern, RegexOptions.IgnoreCase)).Cast<IomItem>().ToList();
            if (found.Count == 0)
            {
                Info(string.Format("No {0} matches '{1}'.", what, filter));
            }
            return found;
        }

        public IList<IomItem> ListDomains(string filter) { return List(mDomains, filter, "domain"); }
        public IList<IomItem> ListSubjects(string filter) { return List(mSubjects, filter, "user"); }
        public IList<IomItem> ListGroups(string filter) { return List(mGroups, filter, "group"); }
        public IList<IomItem> ListMaps(string filter) { return List(mMaps, filter, "account map"); }

        private T Find<T>(IEnumerable<T> items, Func<T, bool> match, string what) where T : IomItem
        {
            T found = items.FirstOrDefault(match);
            if (found == null)
            {
                Info("No " + what + " is known.");
            }
            return found;
        }

        public AuthGroup GetGroupByName(string name) { return Find(mGroups, g => string.Equals(g.Name, name, StringComparison.OrdinalIgnoreCase), "group " + name); }
        public AuthSubject GetSubjectByName(string name) { return Find(mSubjects, s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase), "user " + name); }
        public AuthSubject GetSubjectByID(string id) { return Find(mSubjects, s => s.ID == id, "user with the id " + id); }
    }
}

namespace FendeVel.Iom.FedServer
{
    using FendeVel.Iom.AuthServer;

    /// <summary>
    /// The Federation Server as the Authentication Service sees it; opening it signs in and loads
    /// the directory into AuthServer.
    /// </summary>
    public class FedIomServer : IomServer
    {
        private TktsDriver mDriver;

        public AuthIomServer AuthServer { get; } = new AuthIomServer();

        public bool IsFullOpen { get { return IsOpen && AuthServer.IsOpen; } }

        /// <summary>
        /// authServerAddress tells where the Authentication Service was looked for. Without a
        /// user id the OS account signs in.
        /// </summary>
        public void Open(IomServerAddress address, out IomServerAddress authServerAddress)
        {
            authServerAddress = new IomServerAddress
            {
                ServerType = IomServerTypes.AuthServer,
                Name = address.Name,
                Server = address.Server,
                Port = address.Port,
                Synchronous = address.Synchronous
            };
            authServerAddress.SetCredentials(address.UserID, address.Password);

            ConnectString cs = new ConnectString();
            cs.Set("SERVER", address.Server);
            cs.Set("PORT", address.Port.ToString());
            if (string.IsNullOrEmpty(address.UserID))
            {
                cs.Set("SSPI", "YES");
            }
            else
            {
                cs.Set("UID", address.UserID);
                cs.Set("PWD", address.Password);
            }
            mDriver = new TktsDriver(cs.ToString(), cs);
            IsOpen = true;
            JsonObject who = mDriver.Request(new JsonObject { ["op"] = "query", ["sql"] = "SELECT USER_NAME FROM IDENTITY" });
            JsonObject answer = mDriver.Request(new JsonObject { ["op"] = "directory" });
            if (who == null || answer == null)
            {
                Info(mDriver.Error);
                return;
            }
            string user = (string)who["rows"][0][0];
            Name = address.Name;
            AuthServer.Load(answer["directory"], user);
            IsAdministrator = AuthServer.IsAdministrator;
        }

        public void Close()
        {
            AuthServer.Close();
            mDriver?.Dispose();
            mDriver = null;
            IsOpen = false;
        }
    }
}
