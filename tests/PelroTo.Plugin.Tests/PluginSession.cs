using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Cyleno.Backup.PublicStoragePlugin.Interaction;
using PelroTo.Element.Api;

namespace PelroTo.Plugin.Tests
{
    public class Credentials : IStorageCredentials
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }

    public class IscsiHost : IISCSIHost
    {
        public string Name { get; set; }
        public string IQN { get; set; }
    }

    /// <summary>A logger that formats only when arguments are given, as the host's does.</summary>
    public class NullLogger : IStoragePluginLogger
    {
        public void Error(string text, params object[] args) { }
        public void Exception(Exception ex, string text, params object[] args) { }
        public void Message(string text, params object[] args) { }
        public void Message(EStoragePluginLogLevels logLevels, string text, params object[] args) { }
        public void Warning(string text, params object[] args) { }
    }

    /// <summary>
    /// Each test gets a cluster stand-in of its own on a free loopback port, the plug-in created
    /// as the host creates it, and a client connected through IStoragePlugin.Connect.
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
            Plugin = (IStoragePlugin)Activator.CreateInstance(typeof(Cyleno.Backup.PublicStoragePlugin.PelsaRo.TaggedPluginLogger).Assembly.GetTypes()
                .Single(t => typeof(IStoragePlugin).IsAssignableFrom(t)), true);
            Client = Connect("admin");
            Api = new PelroToElement("127.0.0.1", new NetworkCredential("admin", "admin"), Port, "9.0");
        }

        protected int Port { get; }
        protected IStoragePlugin Plugin { get; }
        protected IStorageClient Client { get; }
        /// <summary>The API client, to look at the stand-in's state.</summary>
        protected PelroToElement Api { get; }

        protected static readonly IscsiHost Host = new IscsiHost { Name = "backup01", IQN = "iqn.1998-01.com.example:backup01" };

        protected IStorageClient Connect(string password, int? port = null) =>
            Plugin.Connect("127.0.0.1", port ?? Port, new Credentials { Username = "admin", Password = password }, new NullLogger());

        protected Volume[] Volumes() => Api.ListActiveVolumes().Volumes;

        protected VolumeAccessGroup[] Groups() => Api.ListVolumeAccessGroups().VolumeAccessGroups;

        public void Dispose()
        {
            _cluster.Kill();
            _cluster.WaitForExit();
        }
    }
}
