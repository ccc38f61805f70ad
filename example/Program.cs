/*
 * Runs a command-line session against FedServerAdmin. It checks the four arguments and prints each
 * NotifyChange before opening. It then loads what the server already holds and creates four
 * objects that refer to one another by name and share one suffix. Last it prints the four
 * collections and closes. Exit codes: 0 on success, 1 when the connection does not open, 2 on
 * wrong usage.
 */
using System;
using FendeVel.Platform.FedServer;

namespace FendeVel.Example
{
    /// <summary>
    /// Opens a Federation Server, creates a data service with a catalog, a schema and a DSN, and
    /// lists what the server holds, printing every notification on the way.
    /// Usage: Example &lt;server&gt; &lt;port&gt; &lt;user&gt; &lt;password&gt;
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.Error.WriteLine("usage: Example <server> <port> <user> <password>");
                // Exit code 2 keeps a usage error apart from the 1 returned for a failed
                // connection.
                return 2;
            }

            // The first argument serves as both Name and Server. int.Parse throws FormatException
            // for a port that is not a number, before any connection is tried.
            var admin = new FedServerAdmin { Name = args[0], Server = args[0], Port = int.Parse(args[1]) };
            // Subscribed before Open, so notices raised while opening are printed too.
            admin.NotifyChange += (sender, e) =>
                Console.WriteLine("{0} {1}: {2}{3}", e.Action, e.Success ? "ok" : "failed", e.Content, string.IsNullOrEmpty(e.Message) ? "" : " - " + e.Message);
            admin.Open(new Credentials(args[2], args[3]));
            if (!admin.Connected)
            {
                // Nothing is printed here, so any reason for the failure shows only if the handler
                // got it.
                return 1;
            }
            admin.LoadDataService();
            admin.LoadCatalog();
            admin.LoadDataSource();

            // A run at 14:05:09 gives "sales140509". Two runs in the same second use the same
            // names.
            string suffix = DateTime.Now.ToString("HHmmss");
            var service = new DataService("sales" + suffix, ServiceType.ORACLE);
            service.Config.Add("DRIVER", "ORACLE");
            admin.Create(service);
            admin.Create(new Catalog("sales_cat" + suffix) { DataServiceName = service.Name });
            // The catalog name is built again from the same expression, so it matches the catalog
            // created just above.
            admin.Create(new Schema("sales_schema" + suffix) { CatalogName = "sales_cat" + suffix });
            admin.Create(new DataSource("sales_dsn" + suffix) { DataServiceName = service.Name, Description = "example" });

            foreach (DataService item in admin.DataServices)
            {
                Console.WriteLine("data service {0} ({1})", item.Name, item.ServiceTypeName);
            }
            foreach (Catalog item in admin.Catalogs)
            {
                Console.WriteLine("catalog {0} under {1}", item.Name, item.DataServiceName);
            }
            foreach (Schema item in admin.Schemas)
            {
                Console.WriteLine("schema {0}", item.FullName);
            }
            foreach (DataSource item in admin.DataSources)
            {
                Console.WriteLine("dsn {0} under {1}", item.Name, item.DataServiceName);
            }
            admin.Close();
            return 0;
        }
    }
}
