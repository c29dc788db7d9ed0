/*
 * Drives the static WpsGoClient against a local relay and pen. Its event handlers chain the pair,
 * find and device-info requests, and each event is recorded as one line. The client and its events
 * are static, so the constructor subscribes and Dispose unsubscribes, closes the client silently
 * and clears the relay address; each test's new instance then starts clean. Record adds under a
 * lock and releases a semaphore once per event. WaitFor takes that many releases before the list
 * is compared.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Relay;
using WpsGoWifi.Properties;
using WpsGoWifi.Win;
using Xunit;

namespace Tests.WpsGoWifi.Connect
{
    /// <summary>
    /// WpsGoClient against the relay stand-in and the stand-in pen on loopback. The handlers chain
    /// the requests as QrCodeConnectWindow does and record each event in order.
    /// </summary>
    public class WpsGoClientTests : IDisposable
    {
        /// <summary>
        /// The client and the pen get the same id, so the client looks for the pen the test starts.
        /// </summary>
        private const string PEN_ID = "3663600000001";
        private readonly List<string> events = new List<string>();
        /// <summary>
        /// Starts at zero and gains one count per recorded event. Events raised before WaitFor runs
        /// are not lost.
        /// </summary>
        private readonly SemaphoreSlim raised = new SemaphoreSlim(0);
        private RelayServer relay;

        public WpsGoClientTests()
        {
            WpsGoClient.ServerConnected += OnServerConnected;
            WpsGoClient.Paired += OnPaired;
            WpsGoClient.Found += OnFound;
            WpsGoClient.DeviceInfo += OnDeviceInfo;
            WpsGoClient.PenDisconnected += OnPenDisconnected;
            WpsGoClient.ServerDisconnected += OnServerDisconnected;
        }

        public void Dispose()
        {
            WpsGoClient.ServerConnected -= OnServerConnected;
            WpsGoClient.Paired -= OnPaired;
            WpsGoClient.Found -= OnFound;
            WpsGoClient.DeviceInfo -= OnDeviceInfo;
            WpsGoClient.PenDisconnected -= OnPenDisconnected;
            WpsGoClient.ServerDisconnected -= OnServerDisconnected;
            // The silent close adds no ServerDisconnected line after the list has been checked.
            WpsGoClient.Close(true);
            Settings.Default.RelayAddress = null;
            relay?.Dispose();
        }

        [Fact]
        public async Task RegisterPairFindDeviceInfo_WithPenOnRelay()
        {
            ConnectToRelay("1.0");
            // The 3 given to the pen comes back as the device info's ScanLang.
            using (var pen = new StandInPen(PEN_ID, 3))
            {
                await pen.Start(relay.Address);
                Assert.True(await WpsGoClient.RequestConnect());

                // Four events arrive, each set off by the handler of the one before: connected,
                // paired, found, device info.
                await WaitFor(4);
                Assert.Equal(new[] { "ServerConnected 1.0", "Paired", "Found SUCCESS", "DeviceInfo 3" }, events);
                Assert.True(WpsGoClient.IsPenConnected);
            }
        }

        [Fact]
        public async Task FindWithoutPen_NotConnected_AndDeviceInfoReportsPenDisconnected()
        {
            ConnectToRelay("1.0");
            Assert.True(await WpsGoClient.RequestConnect());

            await WaitFor(4);
            // With no pen, find reports DEVICE_NOT_CONNECTED. The device-info request that OnFound
            // still sends comes back as PenDisconnected, not DeviceInfo.
            Assert.Equal(new[] { "ServerConnected 1.0", "Paired", "Found DEVICE_NOT_CONNECTED", "PenDisconnected" }, events);
            Assert.False(WpsGoClient.IsPenConnected);
        }

        [Fact]
        public async Task RelayVersion2_IsTheServerVersionTheWindowRejects()
        {
            ConnectToRelay("2.0");
            Assert.True(await WpsGoClient.RequestConnect());

            await WaitFor(1);
            Assert.Equal("ServerConnected 2.0", events[0]);
            Assert.True(Version.TryParse(WpsGoClient.ServerVersion, out var version));
            // The client still connects at relay version 2.0. It is the test that finds the major
            // version is not 1.
            Assert.NotEqual(1, version.Major);
        }

        [Fact]
        public async Task RelayClosingSocket_RaisesServerDisconnected()
        {
            ConnectToRelay("1.0");
            // A close from the relay's side, with no client call, raises ServerDisconnected and
            // clears IsConnected.
            relay.Dispose();

            await WaitFor(1);
            Assert.Equal(new[] { "ServerDisconnected" }, events);
            Assert.False(WpsGoClient.IsConnected);
        }

        [Fact]
        public async Task Close_SilentOrNot()
        {
            ConnectToRelay("1.0");
            WpsGoClient.Close(true);
            Assert.False(WpsGoClient.IsConnected);
            // Once closed, a request returns false.
            Assert.False(await WpsGoClient.RequestFind());

            // The client can connect again after Close. Close(false) then raises
            // ServerDisconnected, unlike the silent close above, which recorded nothing.
            Assert.True(WpsGoClient.Connect(3));
            WpsGoClient.Close(false);
            Assert.False(WpsGoClient.IsConnected);
            await WaitFor(1);
            Assert.Equal(new[] { "ServerDisconnected" }, events);
        }

        private void ConnectToRelay(string version)
        {
            relay = new RelayServer(version);
            Settings.Default.RelayAddress = relay.Address;
            WpsGoClient.Uid = "127.0.0.1:123456";
            WpsGoClient.PenId = PEN_ID;
            Assert.True(WpsGoClient.Connect(3));
            Assert.True(WpsGoClient.IsConnected);
        }

        private async Task WaitFor(int count)
        {
            // Each count waits up to five seconds. A timeout fails with the events seen so far.
            for (int i = 0; i < count; i++)
                Assert.True(await raised.WaitAsync(TimeSpan.FromSeconds(5)), "events so far: " + string.Join(", ", events));
            // The short pause lets any extra event arrive, so the exact-list checks also catch
            // extras.
            await Task.Delay(100);
        }

        private void Record(string e)
        {
            // Handlers may run on other threads, so the list is locked. The release comes after
            // the add, so a woken waiter sees the new entry.
            lock (events)
                events.Add(e);
            raised.Release();
        }

        private void OnServerConnected(object sender, EventArgs e)
        {
            Record("ServerConnected " + WpsGoClient.ServerVersion);
            // The discarded task lets the handler return at once. The pair result shows only
            // through the Paired event.
            _ = WpsGoClient.RequestPair();
        }

        private void OnPaired(object sender, EventArgs e)
        {
            Record("Paired");
            _ = WpsGoClient.RequestFind();
        }

        private void OnFound(object sender, FindResult e)
        {
            Record("Found " + e.Code);
            // Device info is requested even when find failed, and the no-pen test depends on this.
            _ = WpsGoClient.RequestDeviceInfo();
        }

        private void OnDeviceInfo(object sender, WpsGoDeviceInfo e) => Record("DeviceInfo " + e.ScanLang);
        private void OnPenDisconnected(object sender, EventArgs e) => Record("PenDisconnected");
        private void OnServerDisconnected(object sender, MessageArgs e) => Record("ServerDisconnected");
    }
}
