// Stand-in for the native data access engine (DACAPI): the registered data sources and saved
// connections that the real engine keeps in the Windows registry, kept here in JSON files under the
// folder named by DFDAC_HOME.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace DacEngine
{
    public class RegisteredDsn
    {
        public int Type { get; set; }
        public string Description { get; set; }
        public string ConnectString { get; set; }
        public string Domain { get; set; }
        public string Custom { get; set; }
    }

    public static class Store
    {
        private static readonly object s_lock = new object();

        public static string Home
        {
            get
            {
                string home = Environment.GetEnvironmentVariable("DFDAC_HOME");
                if (string.IsNullOrEmpty(home))
                {
                    home = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "FendeVel", "DataAccess");
                }
                Directory.CreateDirectory(home);
                return home;
            }
        }

        public static string RegisteredFile(string fileOverride)
        {
            return string.IsNullOrEmpty(fileOverride) ? Path.Combine(Home, "registered.json") : fileOverride;
        }

        public static string SavedFile(int target)
        {
            return Path.Combine(Home, target == 1 ? "saved-system.json" : "saved-user.json");
        }

        public static Dictionary<string, T> Read<T>(string file)
        {
            lock (s_lock)
            {
                Dictionary<string, T> map = File.Exists(file)
                    ? JsonSerializer.Deserialize<Dictionary<string, T>>(File.ReadAllText(file))
                    : null;
                return new Dictionary<string, T>(map ?? new Dictionary<string, T>(), StringComparer.OrdinalIgnoreCase);
            }
        }

        public static void Write<T>(string file, Dictionary<string, T> map)
        {
            lock (s_lock)
            {
                File.WriteAllText(file, JsonSerializer.Serialize(map, new JsonSerializerOptions { WriteIndented = true }));
            }
        }

        /// <summary>
        /// Saved connections are keyed by data source type and name.
        /// </summary>
        public static string SavedKey(int type, string name)
        {
            return type + "|" + name;
        }
    }
}
