using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Net;
using System.Net.Sockets;
using System.Text.Json.Nodes;
using PelroTo.ClusterStandIn;
using Xunit;

namespace PelroTo.Tests
{
    /// <summary>
    /// A cluster stand-in on a free loopback port, seeded afresh, and a runspace with the built
    /// module imported and connected to it, as a user's session would be.
    /// </summary>
    public sealed class ModuleSession : IDisposable
    {
        private readonly HttpListener _cluster;
        private readonly Runspace _runspace;

        public ModuleSession(Action<JsonObject> seed = null, bool connect = true)
        {
            Port = StartCluster(seed, out _cluster);
            _runspace = RunspaceFactory.CreateRunspace(InitialSessionState.CreateDefault2());
            _runspace.Open();
            Run($"Import-Module '{typeof(PelroTo.Core.SFCmdlet).Assembly.Location}'");
            if (connect)
            {
                Run(Connect("127.0.0.1", Port));
            }
        }

        public int Port { get; }

        public static string Connect(string target, int port, string password = "admin", string extra = "") =>
            $"Connect-SFCluster {target} (New-Object PSCredential('admin', (ConvertTo-SecureString '{password}' -AsPlainText -Force))) -Port {port} {extra}";

        /// <summary>Starts a stand-in seeded from the default state, changed by seed.</summary>
        public static int StartCluster(Action<JsonObject> seed, out HttpListener cluster)
        {
            var state = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "default-state.json"))).AsObject();
            seed?.Invoke(state);
            var path = Path.GetTempFileName();
            File.WriteAllText(path, state.ToJsonString());
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            cluster = Program.Start(port, path);
            File.Delete(path);
            return port;
        }

        /// <summary>Runs the script; any error it writes fails the call.</summary>
        public Collection<PSObject> Run(string script)
        {
            using var ps = PowerShell.Create();
            ps.Runspace = _runspace;
            var result = ps.AddScript(script).Invoke();
            if (ps.Streams.Error.Count > 0)
            {
                throw new InvalidOperationException(string.Join("; ", ps.Streams.Error.Select(e => e.ToString())));
            }
            return result;
        }

        /// <summary>The script's output as text, one line per object.</summary>
        public string Text(string script) => string.Join("\n", Run(script).Select(o => o?.ToString()));

        /// <summary>The message of the error that stops the script.</summary>
        public string Error(string script) => Assert.ThrowsAny<Exception>(() => Run(script)).Message;

        public void Dispose()
        {
            _runspace.Dispose();
            _cluster.Stop();
        }
    }
}
