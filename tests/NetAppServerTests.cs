/*
 * Exercises NetAppServer end to end against StandInFiler instances on free loopback ports, each
 * serving filer.xml from the test output directory. The constructor starts one filer with page
 * size 20 and connects with the right password. Tests that need other conditions start their own
 * filer or connect with other settings. Every filer goes into _filers, so Dispose closes them all,
 * since xUnit builds and disposes a fresh instance for each test. Settings builds a new Config
 * rather than using Config.Instance, so tests share no settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Filer;
using NetApp.Manage;
using Paessler.Config;
using Paessler.Logging;
using Xunit;

namespace NetAppOntapAPI.Tests
{
    /// <summary>
    /// Runs the jobs of NetAppServer against the stand-in filer and its shipped data.
    /// </summary>
    public class NetAppServerTests : IDisposable
    {
        /// <summary>
        /// Holds every filer this instance started, including extra ones from StartFiler, so
        /// Dispose can close them.
        /// </summary>
        private readonly List<StandInFiler> _filers = new List<StandInFiler>();

        private readonly int _port;

        private readonly NetAppServer _server;

        public NetAppServerTests()
        {
            _port = StartFiler(20);
            _server = Connect(_port, "secret");
        }

        public void Dispose()
        {
            _filers.ForEach(f => f.Dispose());
        }

        #region Jobs

        [Fact]
        public void ConnectsAndTellsConnectionInfo()
        {
            // The text names HTTP because Settings sets https to false.
            Assert.Equal($"Port: {_port} TransportType: HTTP", _server.Info());
            Logger noLog = null;
            // A null Logger passed by ref must still allow a connection, and the filer's release
            // 9.8P4 yields generation 9.
            Assert.Equal(9, new NetAppServer(Settings(_port, "secret"), ref noLog).VersionGeneration);
        }

        [Fact]
        public void ReadsOsAndApiVersion()
        {
            Assert.Equal("NetApp Release 9.8P4: Stand-in", _server.getVersion()["version"]);
            // The release text "9.8P4" must split into generation 9, major 8 and minor 4.
            Assert.Equal((9, 8, 4), (_server.VersionGeneration, _server.VersionMajor, _server.VersionMinor));
            var api = _server.getAPIVersion();
            Assert.Equal(("1", "180"), (api["major-version"], api["minor-version"]));
        }

        [Fact]
        public void ReadsPerformanceCountersOfOneInstance()
        {
            Assert.Equal("3", _server.getDiskCounter("disk1-uuid")["disk_busy"]);
            Assert.Equal("820", _server.getIOCounter("vol1-uuid")["avg_latency"]);
            // NIC instances are addressed by uuids of the form node:kernel:port.
            Assert.Equal("123456", _server.getNicCounter("node1:kernel:e0a")["rx_total_bytes"]);
            Assert.Equal("2048", _server.GetLifCounter("lif1-uuid")["sent_data"]);
        }

        [Fact]
        public void ListsInstancesAndNicsWithLinkStatus()
        {
            Assert.Equal(new Dictionary<string, string> { ["1.0.0"] = "disk0-uuid", ["1.0.1"] = "disk1-uuid" },
                _server.getInstances(API.NetAppObjects.Disk));
            // Each NIC value joins the link status and the instance uuid with "|", for example
            // "down|node1:kernel:e0b".
            Assert.Equal(new Dictionary<string, string> { ["e0a"] = "up|node1:kernel:e0a", ["e0b"] = "down|node1:kernel:e0b" },
                _server.getNicInstances());
        }

        [Fact]
        public void ReadsNodeHealthWithSpareDisks()
        {
            var node = _server.getSystemCounter("node1-uuid");
            Assert.Equal(("node1", "true", "35"), (node["node"], node["is-node-healthy"], node["cpu_busy"]));
            // The node result also carries the spare-disk check as spareDisks and each spare disk
            // name mapped to its local usable data size.
            Assert.Equal(("false", "965259952"), (node["spareDisks"], node["1.0.11"]));
        }

        [Fact]
        public void ReadsAggregate()
        {
            var aggregate = _server.getAggrCounter("aggr2-uuid");
            // Aggregate attributes and the performance counter total_transfers come back in one
            // dictionary.
            Assert.Equal(("aggr2", "7", "20"),
                (aggregate["aggregate-name"], aggregate["percent-used-capacity"], aggregate["total_transfers"]));
        }

        [Fact]
        public void ReadsPhysicalPort()
        {
            // The uuid node1:kernel:e0b is split into node node1 and port e0b, its first and last
            // parts.
            var port = _server.GetPhysicalPortInfo("node1:kernel:e0b");
            Assert.Equal(("e0b", "down", "9000"), (port["port"], port["link-status"], port["mtu"]));
        }

        [Fact]
        public void ReadsVolumes()
        {
            Assert.Equal(new Dictionary<string, string> { ["vol1"] = "vol1-uuid", ["vol2"] = "vol2-uuid" }, _server.getVolumes());
            var volume = _server.getVolumeCounter("vol2-uuid");
            Assert.Equal(("vol2", "80", "offline"), (volume["name"], volume["percentage-size-used"], volume["state"]));
        }

        [Fact]
        public void ReadsSnapshotsOfOneVolume()
        {
            // Snapshot names map to their access-time, given as Unix seconds.
            Assert.Equal(new Dictionary<string, string> { ["daily.0"] = "1765497600", ["daily.1"] = "1765411200" },
                _server.getVolumeSnapshots("vol1-uuid"));
        }

        [Fact]
        public void ReadsLunsWithTheirStatistics()
        {
            Assert.Equal(new Dictionary<string, string> { ["/vol/vol1/lun1"] = "lun1-uuid", ["/vol/vol2/lun2"] = "lun2-uuid" },
                _server.getLuns());
            var lun = _server.getLunCounter("lun2-uuid");
            Assert.Equal(("/vol/vol2/lun2", "false", "5"), (lun["path"], lun["online"], lun["read-ops"]));
            Assert.False(lun.ContainsKey("block-size"));
        }

        [Fact]
        public void ReadsNetworkInterface()
        {
            var lif = _server.GetNetworkInterfaceInfo("lif2");
            Assert.Equal(("e0b", "down"), (lif["home-port"], lif["operational-status"]));
        }

        [Fact]
        public void ReadsSnapMirrors()
        {
            // Keys differ by relationship type: the XDP entry uses the destination plus "::XDP",
            // the LS entry source::destination::LS. The values are source||destination||type,
            // which GetSnapMirror splits on "||".
            var mirrors = _server.GetSnapMirrors();
            Assert.Equal(new Dictionary<string, string>
            {
                ["svm2:vol1_dst::XDP"] = "svm1:vol1||svm2:vol1_dst||extended_data_protection",
                ["svm1:vol2::svm1:vol2_ls::LS"] = "svm1:vol2||svm1:vol2_ls||load_sharing"
            }, mirrors);

            var info = _server.GetSnapMirrorInfo(mirrors["svm2:vol1_dst::XDP"]);
            // The test expects the end timestamp turned into whole hours elapsed up to now,
            // truncated by the int cast.
            var hours = (int) (DateTime.UtcNow - DateTimeOffset.FromUnixTimeSeconds(1765497600).UtcDateTime).TotalHours;
            Assert.Equal((hours.ToString(), "true", "-1"),
                (info["last-transfer-end-timestamp"], info["is-healthy"], info["last-transfer-size"]));
        }

        #endregion

        #region Rules and errors

        [Fact]
        public void PagedListComesBackWhole()
        {
            // With page size 1, the first reply holds vol1 and next-tag 1, and the second holds
            // vol2 with no next-tag, because 1 + 1 is not below 2. Both names come back only if
            // getVolumes follows next-tag.
            var server = Connect(StartFiler(1), "secret");
            Assert.Equal(new[] { "vol1", "vol2" }, server.getVolumes().Keys);
        }

        [Fact]
        public void WrongPasswordThrowsAuthenticationError()
        {
            // The filer answers 401, which NaServer turns into NaAuthException, and it already
            // surfaces from the constructor.
            Assert.Throws<NaAuthException>(() => Connect(_port, "wrong"));
            Logger noLog = null;
            Assert.Throws<NaAuthException>(() => new NetAppServer(Settings(_port, "wrong"), ref noLog));
        }

        [Fact]
        public void NoFilerOnThePortFailsAfterEveryTlsVersion()
        {
            // FreePort releases the port it found, so nothing listens there. The assertion
            // requires the process-wide ServicePointManager.SecurityProtocol to be left at Tls11
            // after the failed attempts.
            var e = Assert.Throws<Exception>(() => Connect(FreePort(), "secret"));
            Assert.Equal("Failed opening connection to Filer, check TLS settings", e.Message);
            Assert.Equal(SecurityProtocolType.Tls11, ServicePointManager.SecurityProtocol);
        }

        [Fact]
        public void UnknownVolumeUuidAsksForANewSensor()
        {
            // An unknown volume uuid must fail with a message beginning "Wrong UUID".
            var e = Assert.Throws<NaApiFailedException>(() => _server.getVolumeCounter("gone-uuid"));
            Assert.StartsWith("Wrong UUID", e.Message);
        }

        [Fact]
        public void LunIsFoundAmongAllWhenTheLookupByUuidFails()
        {
            Logger log = null;
            // Uses the subclass below so that the LUN lookup by uuid finds nothing while other
            // calls still reach the filer.
            var server = new LunLookupFails(Settings(_port, "secret"), ref log);
            Assert.Equal("5", server.getLunCounter("lun2-uuid")["read-ops"]);
        }

        [Fact]
        public void UnknownSnapMirrorIsNotFound()
        {
            // An unknown relationship raises a plain Exception, not NaApiFailedException.
            var e = Assert.Throws<Exception>(() => _server.GetSnapMirrorInfo("svm1:vol9||svm2:vol9||vault"));
            Assert.Equal("SnapMirror not found", e.Message);
        }

        #endregion

        #region Helpers

        /// <summary>
        /// A filer that finds no LUN by uuid, as some filers do.
        /// </summary>
        private class LunLookupFails : NetAppServer
        {
            public LunLookupFails(Config config, ref Logger log) : base(config, ref log)
            {
            }

            /// <summary>
            /// Overrides the call path so that a lun-get-iter naming lun2-uuid gets an empty
            /// results element with no attributes-list, and therefore no records.
            /// </summary>
            protected override NaElement InvokeElement(NaElement call)
            {
                // ToPrettyString serializes the whole request, so Contains matches the uuid
                // anywhere, such as in a query leaf. A lookup of every LUN with "*" still passes
                // through.
                if (call.GetName() == "lun-get-iter" && call.ToPrettyString("").Contains("lun2-uuid"))
                    return new NaElement("results");
                return base.InvokeElement(call);
            }
        }

        private int StartFiler(int pageSize)
        {
            var port = FreePort();
            // The user admin and password secret match what Settings sends when asked for
            // "secret".
            _filers.Add(new StandInFiler(port, "admin", "secret", Path.Combine(AppContext.BaseDirectory, "filer.xml"), pageSize));
            return port;
        }

        private static int FreePort()
        {
            // Port 0 lets the system choose a free loopback port. The listener is stopped so the
            // filer can bind that port.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint) listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private static Config Settings(int port, string password)
        {
            var config = new Config();
            config["Host"] = "localhost";
            config["port"] = port;
            config["User"] = "admin";
            config["Password"] = password;
            config["https"] = false;
            // Calls time out after 10 seconds.
            config["Timeout"] = 10000;
            return config;
        }

        private static NetAppServer Connect(int port, string password)
        {
            // TextWriter.Null discards the log output.
            var log = new Logger(TextWriter.Null);
            return new NetAppServer(Settings(port, password), ref log);
        }

        #endregion
    }
}
