using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace FendeVel.Tests
{
    /// <summary>
    /// Points the engine's registered data sources and saved connections at a fresh folder.
    /// </summary>
    public static class TestHome
    {
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "fendevel-tests-" + Guid.NewGuid().ToString("N"));

        [ModuleInitializer]
        internal static void Init()
        {
            Directory.CreateDirectory(Folder);
            Environment.SetEnvironmentVariable("DFDAC_HOME", Folder);
        }

        public static string NewFile(string name)
        {
            return Path.Combine(Folder, Guid.NewGuid().ToString("N") + "-" + name);
        }
    }
}
