/*
 * Runs RaltelioAutomateGateway against a HubStandIn on port 1487 and checks what the gateway
 * reports to its host: link state through ConnectedChanged, including recovery after the hub goes
 * away and returns on the same address, and the PairedDeviceAdded events raised for the motors the
 * hub lists. GatewayRig turns each event into a text line kept under a lock, since events arrive
 * on other threads, and tests wait on those lines with timeouts.
 */
using System.Collections.Generic;
using System.Net;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.DeviceTypes.RaltelioAutomate.Driver;
using Hub;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The gateway started as example/CrestronHome starts it, with what it reports to the host kept.
    /// </summary>
    public class GatewayRig : System.IDisposable
    {
        /// <summary>
        /// Reports holds lines such as "connected: True" and "paired: ABC ABC - Kitchen"; the
        /// pairing line gives the id and then the device name.
        /// </summary>
        public RaltelioAutomateGateway Gateway = new RaltelioAutomateGateway();
        public HubStandIn Hub;
        public List<string> Reports = new List<string>();

        public GatewayRig(string address, params string[] hubMotors)
        {
            this.Hub = new HubStandIn(address, hubMotors);
            this.Hub.Start();
            this.Gateway.ConnectedChanged += connected => this.Report("connected: " + connected);
            this.Gateway.PairedDeviceAdded += (information, driver) => this.Report("paired: " + information.Id + " " + information.Name);
            ((ITcp)this.Gateway).Initialize(IPAddress.Parse(address), 1487);
            this.Gateway.Connect();
        }

        private void Report(string line)
        {
            lock (this.Reports) { this.Reports.Add(line); }
        }

        public bool Saw(string line, int seconds)
        {
            return Until.True(() => { lock (this.Reports) { return this.Reports.Contains(line); } }, seconds);
        }

        public void Dispose()
        {
            this.Gateway.Dispose();
            this.Hub.Stop();
        }
    }

    public class GatewayLinkTest
    {
        [Fact]
        public void H1_TheGatewayReportsItsLinkAndReconnects()
        {
            using (GatewayRig rig = new GatewayRig("127.0.0.41", "ABC:Kitchen:Den"))
            {
                Assert.True(rig.Saw("connected: True", 10));
                Assert.True(rig.Gateway.Connected);
                // Cleared so the following wait can only be met by a new "connected: False".
                rig.Reports.Clear();
                rig.Hub.Stop();
                Assert.True(rig.Saw("connected: False", 10));
                // A new HubStandIn on the same address; the gateway has to reconnect without
                // another Connect call.
                rig.Hub = new HubStandIn("127.0.0.41", new[] { "ABC:Kitchen:Den" });
                rig.Hub.Start();
                Assert.True(rig.Saw("connected: True", 15));
            }
        }
    }

    public class GatewayPairingTest
    {
        [Fact]
        public void H2_EachMotorTheHubAnnouncesButTheBridgeIsPaired()
        {
            using (GatewayRig rig = new GatewayRig("127.0.0.42", "ABC:Kitchen:Den", "BR1:Bridge:None", "DEF:Study:Office"))
            {
                Assert.True(rig.Saw("connected: True", 10));
                // Re-announcing ABC must not pair it twice; the count of two pairing lines checks
                // that, and that the bridge was left out.
                rig.Hub.Input("!ABCvD22;");                   // announced again while gathering

                // The gathering window closes 30 s after the last motor id.
                Assert.True(rig.Saw("paired: ABC ABC - Kitchen", 60));
                Assert.True(rig.Saw("paired: DEF DEF - Study", 10));
                // The 2 s wait returning false shows no pairing line for BR1 appeared.
                Assert.False(rig.Saw("paired: BR1 BR1 - Bridge", 2));
                Assert.Equal(2, rig.Reports.FindAll(x => x.StartsWith("paired")).Count);
            }
        }
    }
}
