/*
 * Starts the Federation Server as a separate dotnet process running FedServer.dll from the test
 * output folder, and passes it a port, a store file and a directory file. The constructor blocks
 * until the process's first stdout line contains "listening", so Port and ConnectString can be
 * used as soon as it returns. Dispose kills the process.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace FendeVel.Tests
{
    /// <summary>
    /// Starts the stand-in Federation Server on a free loopback port, with a directory the test
    /// writes, and stops it on Dispose.
    /// </summary>
    public sealed class StandInServer : IDisposable
    {
        /// <summary>
        /// The default directory. OSUSER is replaced with the current account name when the file is
        /// written, so the account running the tests is also a user.
        /// </summary>
        public const string Directory = @"{
  ""domains"": [ { ""name"": ""CORP"", ""description"": ""Company"" }, { ""name"": ""ORA"", ""description"": ""Oracle"" } ],
  ""users"": [
    { ""name"": ""SYSTEM"", ""id"": ""S-0"", ""domain"": ""CORP"", ""accountId"": ""system"", ""password"": ""sys"", ""administrator"": true, ""groups"": [] },
    { ""name"": ""boss"", ""id"": ""S-1"", ""domain"": ""CORP"", ""accountId"": ""boss"", ""password"": ""b0ss"", ""administrator"": true, ""groups"": [ ""ADMINS"" ] },
    { ""name"": ""ann"", ""id"": ""S-2"", ""domain"": ""CORP"", ""accountId"": ""ann"", ""password"": ""ann1"", ""administrator"": false, ""groups"": [ ""ANALYSTS"" ] },
    { ""name"": ""OSUSER"", ""id"": ""S-3"", ""domain"": ""CORP"", ""accountId"": ""OSUSER"", ""password"": ""x"", ""administrator"": false, ""groups"": [] }
  ],
  ""groups"": [
    { ""name"": ""PUBLIC"", ""id"": ""G-0"", ""domain"": ""CORP"" },
    { ""name"": ""ADMINS"", ""id"": ""G-1"", ""domain"": ""CORP"" },
    { ""name"": ""ANALYSTS"", ""id"": ""G-2"", ""domain"": ""CORP"" }
  ],
  ""maps"": [ { ""owner"": ""ann"", ""principal"": { ""domain"": ""ORA"", ""accountId"": ""scott"" }, ""groupingKey"": ""ORAKEY"" } ]
}";

        private Process mProcess;

        /// <summary>
        /// A null directory falls back to Directory. A null store gets a new, uniquely named file
        /// under TestHome's folder.
        /// </summary>
        public StandInServer(string directory = null, string store = null)
        {
            Store = store ?? TestHome.NewFile("catalog.db");
            DirectoryFile = TestHome.NewFile("directory.json");
            File.WriteAllText(DirectoryFile, (directory ?? Directory).Replace("OSUSER", Environment.UserName));
            // Port 0 lets the OS pick a free loopback port. The listener is stopped so the server
            // process can bind that port itself.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            string dll = Path.Combine(AppContext.BaseDirectory, "FedServer.dll");
            ProcessStartInfo start = new ProcessStartInfo("dotnet")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            // ArgumentList passes each value as a separate argument, so folder paths that contain
            // spaces need no quoting.
            foreach (string arg in new[] { dll, "--port", Port.ToString(), "--store", Store, "--directory", DirectoryFile })
            {
                start.ArgumentList.Add(arg);
            }
            mProcess = Process.Start(start);
            // ReadLine waits for the first line. Null means stdout closed before anything was
            // written, and the exception then carries all of stderr.
            string line = mProcess.StandardOutput.ReadLine();
            if (line == null || !line.Contains("listening"))
            {
                throw new InvalidOperationException("The stand-in server did not start: " + mProcess.StandardError.ReadToEnd());
            }
        }

        public int Port { get; private set; }

        public string Store { get; private set; }

        public string DirectoryFile { get; private set; }

        public string ConnectString(string uid, string pwd)
        {
            // uid and pwd are inserted as given. For example, ("ann", "ann1") ends in
            // "UID=ann;PWD=ann1;".
            return "DFXTYPE=TKTS;DRIVER=REMTS;SERVER=localhost;PORT=" + Port + ";PROTOCOL=BRIDGE;UID=" + uid + ";PWD=" + pwd + ";";
        }

        public void Dispose()
        {
            // WaitForExit makes sure the process is gone before Dispose returns. Clearing mProcess
            // makes a second Dispose do nothing.
            if (mProcess != null && !mProcess.HasExited)
            {
                mProcess.Kill();
                mProcess.WaitForExit();
            }
            mProcess = null;
        }
    }
}
