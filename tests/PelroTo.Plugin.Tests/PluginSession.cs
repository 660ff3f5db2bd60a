using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Cyleno.Backup.PublicStoragePlugin.Interaction;
using CylenoHost;
using PelroTo.Element.Api;

namespace PelroTo.Plugin.Tests
{
    /// <summary>
    /// Each test gets a cluster stand-in of its own on a free loopback port, the plug-in created
    /// as the host creates it, and a client connected through IStoragePlugin.Connect with the
    /// host's credentials and logger.
    /// </summary>
    public abstract class PluginSession : IDisposable
    {
        private readonly Process _cluster;

        protected PluginSession()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var build = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            var root = build.Parent.Parent.Parent.Parent.Parent.FullName;
            var standIn = Path.Combine(root, "stubs", "PelroTo.ClusterStandIn", "bin", build.Parent.Name, "net10.0", "PelroTo.ClusterStandIn.dll");
            _cluster = Process.Start(new ProcessStartInfo("dotnet", $"\"{standIn}\" --port {Port}") { UseShellExecute = false, RedirectStandardOutput = true });
            _cluster.StandardOutput.ReadLine();
            Plugin = Program.CreatePlugin(typeof(Cyleno.Backup.PublicStoragePlugin.PelsaRo.TaggedPluginLogger).Assembly.Location);
            Client = Connect("admin");
            Api = new PelroToElement("127.0.0.1", new NetworkCredential("admin", "admin"), Port, "9.0");
        }

        protected int Port { get; }
        protected IStoragePlugin Plugin { get; }
        protected IStorageClient Client { get; }
        /// <summary>The API client, to look at the stand-in's state.</summary>
        protected PelroToElement Api { get; }

        protected static readonly IscsiHost Host = new IscsiHost { Name = "backup01", IQN = "iqn.1998-01.com.example:backup01" };

        /// <summary>
        /// The user is always admin, so a test varies only the password and, optionally, the port.
        /// </summary>
        protected IStorageClient Connect(string password, int? port = null) =>
            Plugin.Connect("127.0.0.1", port ?? Port, new Credentials { Username = "admin", Password = password }, new ConsoleLogger());

        protected Volume[] Volumes() => Api.ListActiveVolumes().Volumes;

        protected VolumeAccessGroup[] Groups() => Api.ListVolumeAccessGroups().VolumeAccessGroups;

        /// <summary>
        /// WaitForExit after Kill keeps Dispose from returning while the process still holds the
        /// port.
        /// </summary>
        public void Dispose()
        {
            _cluster.Kill();
            _cluster.WaitForExit();
        }
    }
}
