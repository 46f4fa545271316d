/*
 * Gives every test class in the "server" collection one shared local Financials server. The
 * constructor finds a free loopback port and starts the server there, using the fixture's
 * credentials and a JSON data file from the test output folder. xUnit disposes the fixture after
 * the collection, which shuts the server down.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Xunit;

namespace PriraTor.Connectors.VelviNix.Financials.Tests
{
    /// <summary>
    /// Starts the Financials server stand-in on a free loopback port for the tests.
    /// </summary>
    public sealed class ServerFixture : IDisposable
    {
        public const string User = "demo";
        public const string Password = "demo-pass";
        public const string ClientId = "demo-client";
        public const string ClientSecret = "demo-secret";

        public ServerFixture()
        {
            // Binding port 0 lets the OS pick an unused port; the probe is stopped again so the
            // server can bind that same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            ServiceUrl = $"http://127.0.0.1:{port}/";
            Server = new Stubs.FinancialsServer(port, User, Password, ClientId, ClientSecret,
                Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "financials-data.json"));
            Server.Start();
        }

        public string ServiceUrl { get; }

        public Stubs.FinancialsServer Server { get; }

        public void Dispose() => Server.Dispose();
    }

    [CollectionDefinition("server")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}
