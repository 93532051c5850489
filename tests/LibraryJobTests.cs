/*
 * Tests the Raltelio link and MotorComponent directly through Rig: startup and registration,
 * status reaching the events, command texts and their queue priorities, setup-mode discovery,
 * passback, debug traces, and the recovery paths for a lost link, a no-battery answer, three
 * unanswered requests and a motor the hub doesn't know. Most tests act and then wait on lines Rig
 * logged from the components' events, so counts and order describe the events those components
 * raised. Long timeouts cover component timers, such as the 40 s wait that spans the 30 s
 * heartbeat.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using DorraRix;
using Xunit;

namespace Tests
{
    public class HubLinkTest
    {
        [Fact]
        public void L1_ConnectsNamesTheHubInitializesOnceEveryMotorIsAndDisconnects()
        {
            // rig has a two-motor hub and components for both; alone has a hub with ABC but no
            // components at all.
            using (Rig rig = new Rig("127.0.0.11", 111, "ABC:Kitchen:Den DEF:Study:Office", "ABC", "DEF"))
            using (Rig alone = new Rig("127.0.0.21", 121, "ABC:Kitchen:Den"))
            {
                rig.Connect();
                // "initialized: 1" is the link's own event; the IndexOf checks below show it is
                // raised only after each motor has raised its own.
                Assert.True(rig.Saw("initialized: 1", 20));
                // Communicating and the MAC fire once, while the hub name may repeat since the
                // heartbeat query asks for the name again.
                Assert.True(rig.Count("communicating: 1") == 1 && rig.Count("hub name: Hub") > 0 && rig.Count("hub mac: 00:1A:2B:3C:4D:5E") == 1);
                Assert.True(rig.IndexOf("ABC initialized: 1") < rig.IndexOf("initialized: 1"));
                Assert.True(rig.IndexOf("DEF initialized: 1") < rig.IndexOf("initialized: 1"));

                // A deliberate disconnect lowers communicating and leaves a ConnectStatusChange
                // False trace.
                rig.Link.Disconnect();
                Assert.True(rig.Saw("communicating: 0", 5));
                Assert.True(rig.Saw("debug: Raltelio[111][ConnectStatusChange: False]", 5));

                // A hub with no motors of its own finishes registration too, and initializes alone.
                alone.Connect();
                Assert.True(alone.Saw("hub mac: 00:1A:2B:3C:4D:5E", 20));
                // With no components the link is polled through IsInitialized as well as the
                // event.
                Assert.True(Until.True(() => alone.Link.IsInitialized() && alone.Count("initialized: 1") > 0, 20));
            }
        }
    }

    public class MotorStatusTest
    {
        [Fact]
        public void L2_StatusReachesTheEventsAndEachHeartbeatPollsTheMotor()
        {
            using (Rig rig = new Rig("127.0.0.12", 112, "ABC:Kitchen:Den", "ABC"))
            {
                rig.Connect();
                Assert.True(rig.Saw("ABC initialized: 1", 20));
                // After initialization every status event has fired at least once; wifi Good and
                // battery High come from the voltage reply.
                foreach (string line in new[] { "ABC name: Kitchen", "ABC room: Den", "ABC type: DC", "ABC version: 2.2", "ABC voltage: 12.1V", "ABC wifi: Good", "ABC battery: High", "ABC position: 100", "ABC rotation: 0" })
                {
                    Assert.True(rig.Count(line) > 0, line);
                }

                rig.Clear();
                // Refresh raises each event exactly once, with wifi carried as Unknown, so the
                // later Good can only come from the heartbeat's polls.
                rig["ABC"].Refresh();
                Assert.True(rig.Count("ABC name: Kitchen") == 1 && rig.Count("ABC position: 100") == 1 && rig.Count("ABC wifi: Unknown") == 1);

                // The next heartbeat (30 s) asks the motor its name, and that reply polls voltage and position.
                Assert.True(rig.Saw("ABC wifi: Good", 40));
                // Exactly one heartbeat trace for ABC since Clear, so the Good wifi line came from
                // that single heartbeat.
                Assert.True(rig.Count("debug: Raltelio[112][MotorComponent[ABC][SendHeartbeat]]") == 1);
            }
        }
    }

    public class MotorControlTest
    {
        /// <summary>
        /// Implements IComponentListener by recording each request as "priority message", so a
        /// MotorComponent can queue requests with no connection; it reports registration finished
        /// and never in setup mode.
        /// </summary>
        private class Listener : IComponentListener
        {
            public List<string> Queued = new List<string>();
            public ushort listenerID { get { return 0; } }
            public bool RegistrationFinished { get { return true; } }
            public void Enqueue(Request request) { this.Enqueue(request, 1); }
            public void Enqueue(Request request, ushort priority) { lock (this.Queued) { this.Queued.Add(priority + " " + request.message); } }
            public void Debug(string msg) { }
            public bool InSetupMode() { return false; }
        }

        [Fact]
        public void L3_CommandsMoveTheMotorAndAMoveIsFollowedUntilItLands()
        {
            using (Rig rig = new Rig("127.0.0.13", 113, "ABC:Kitchen:Den", "ABC"))
            {
                // Taken before Connect; its handlers are already attached by Rig, so its startup
                // events are logged.
                MotorComponent motor = rig["ABC"];
                rig.Connect();
                Assert.True(rig.Saw("ABC initialized: 1", 20));

                motor.MoveDown();
                // The moves report position 0 and 100 directly; on the hub's scale position 0 is
                // r100.
                Assert.True(rig.Saw("ABC position: 0", 5));
                motor.JogUp();
                // A jog up from position 0 lands at r095, position 5.
                Assert.True(Until.True(() => rig.HubState("ABC") == "!ABCr095b000;", 5));
                motor.JogDown();
                // SetRotationValue only stores the target; SetRotation sends it, which is why the
                // priority test sees a single b045 message.
                motor.SetRotationValue(90);
                motor.SetRotation();
                Assert.True(Until.True(() => rig.HubState("ABC") == "!ABCr100b090;", 5));
                motor.MoveUp();
                Assert.True(rig.Saw("ABC position: 100", 5));
                motor.Stop();
                Assert.True(rig.Saw("debug: Raltelio[113][ResponseReceived: !ABCs;]", 5));

                // Target 30 goes out as m070; while the motor stands elsewhere it is polled again.
                motor.SetPositionValue(30);
                motor.SetPosition();
                // Target 30 is sent as m070 because the hub's value is 100 minus the position.
                Assert.True(Until.True(() => rig.HubState("ABC") == "!ABCr070b090;", 5));
                // Answer moves the hub's motor straight to r050, position 50; seeing that position
                // at least twice shows the component keeps polling while 50 is more than 2 from
                // the target 30.
                rig.Hub.Answer("!ABCm050;");
                Assert.True(Until.True(() => rig.Count("ABC position: 50") >= 2, 8));
                rig.Hub.Answer("!ABCm071;");                      // within 2 of the target
                // m071 reads back as position 29, which is 1 from 30, so following stops and no
                // new position poll appears within 4 s.
                Assert.True(rig.Saw("ABC position: 29", 5));
                string poll = "debug: Raltelio[113][SendMessage: !ABCr?;]";
                int polls = rig.Count(poll);
                Assert.False(Until.True(() => rig.Count(poll) > polls, 4));
            }
        }

        [Fact]
        public void L3_CommandsGoAtPriorityZeroAndQueriesAtOne()
        {
            Listener listener = new Listener();
            MotorComponent motor = new MotorComponent();
            motor.address = "ABC";
            motor.RegisterComponentListener(listener);
            motor.MoveUp();
            motor.MoveDown();
            motor.JogUp();
            motor.JogDown();
            motor.Stop();
            motor.SetPositionValue(30);
            motor.SetPosition();
            motor.SetRotationValue(45);
            motor.SetRotation();
            motor.Poll();
            motor.SendHeartbeat();
            // Motion commands queue at priority 0 and queries at 1; Poll queues the voltage query
            // then the position query, and SendHeartbeat the name query. Only the first ten
            // entries are compared.
            Assert.Equal(new[] { "0 !ABCo;", "0 !ABCc;", "0 !ABCoA;", "0 !ABCcA;", "0 !ABCs;", "0 !ABCm070;", "0 !ABCb045;", "1 !ABCpVc?;", "1 !ABCr?;", "1 !ABCNAME?;" }, listener.Queued.GetRange(0, 10));
            motor.Dispose();
        }
    }

    public class DiscoveryPassbackDebugTest
    {
        [Fact]
        public void L4_L5_L7_SetupReportsAddressesPassbackEchoesRepliesDebugTraces()
        {
            using (Rig rig = new Rig("127.0.0.14", 114, "ABC:Kitchen:Den", "ABC"))
            {
                rig.Connect();
                Assert.True(rig.Saw("ABC initialized: 1", 20));

                // L4: in setup mode an unsolicited position report names a motor's address.
                rig.Link.SetSetup(1);
                // An unsolicited position report for XYZ, an address no component is configured
                // with.
                rig.Hub.Input("!XYZr050b000;");
                Assert.True(rig.Saw("motor address: XYZ", 5));
                rig.Link.SetSetup(0);
                // Leaving setup mode raises the address event again with an empty payload.
                Assert.True(rig.Saw("motor address: ", 5));

                // L5: every reply but Enl comes out; Passthrough sends raw text.
                rig.Link.SetPassback(1);
                // The raw text reaches the hub, which then holds r040, and its reply is echoed
                // through the passback event.
                rig.Link.Passthrough("!ABCm040;");
                Assert.True(rig.Saw("passback: !ABCm040;", 5));
                Assert.Equal("!ABCr040b000;", rig.HubState("ABC"));
                rig.Hub.Input("ABC Enl");
                rig["ABC"].Stop();
                // The Enl reply reaches the link, as the trace shows, yet no passback line is
                // raised for it.
                Assert.True(rig.Saw("debug: Raltelio[114][ResponseReceived: !ABCEnl;]", 5));
                Assert.Equal(0, rig.Count("passback: !ABCEnl;"));

                // L7: no trace without debug, and a tagged trace with it.
                rig.Link.SetDebug(0);
                // Cleared after SetDebug(0), so anything logged while switching debug off cannot
                // be counted below.
                rig.Clear();
                rig.Link.SetPassback(0);
                Assert.Equal(0, rig.Count("debug: Raltelio[114][SetPassback = 0]"));
                rig.Link.SetDebug(1);
                rig.Link.SetPassback(0);
                Assert.Equal(1, rig.Count("debug: Raltelio[114][SetPassback = 0]"));
            }
        }
    }

    public class RecoveryTest
    {
        [Fact]
        public void L6_ALostLinkReconnectsAndReinitializeStartsOver()
        {
            using (Rig rig = new Rig("127.0.0.16", 116, "ABC:Kitchen:Den", "ABC"))
            {
                rig.Connect();
                Assert.True(rig.Saw("initialized: 1", 20));

                // Losing the hub lowers communicating, and the motor raises its name event with an
                // empty payload.
                rig.Hub.Stop();
                Assert.True(rig.Saw("communicating: 0", 5));
                Assert.True(rig.Saw("ABC name: ", 5));
                rig.Clear();
                // A fresh HubStandIn on the same address; the link reconnects and initializes
                // again with no Connect call.
                rig.Hub = new Hub.HubStandIn("127.0.0.16", new[] { "ABC:Kitchen:Den" });
                rig.Hub.Start();
                Assert.True(rig.Saw("initialized: 1", 20));

                rig.Clear();
                // Reinitialize takes the motor out of initialized, reconnects with a Connect
                // trace, and runs motor initialization again.
                rig.Link.Reinitialize();
                Assert.True(rig.Saw("ABC initialized: 0", 5));
                Assert.True(rig.Saw("debug: Raltelio[116][Connect]", 10));
                Assert.True(rig.Saw("ABC initialized: 1", 20));
            }
        }

        [Fact]
        public void L6_ANoBatteryAnswerTakesTheMotorOutUnlessForced()
        {
            using (Rig rig = new Rig("127.0.0.20", 120, "ABC:Kitchen:Den DEF:Study:Office", "ABC", "DEF"))
            {
                rig.Connect();
                Assert.True(rig.Saw("initialized: 1", 20));
                // Forced before either motor gets its Enl answer, so only ABC is taken out.
                rig["DEF"].SetForceInitialized(1);
                rig.Clear();
                rig.Hub.Input("ABC Enl");
                rig.Hub.Input("DEF Enl");
                // Stop and MoveUp give each motor the request its armed Enl answer replies to.
                rig["ABC"].Stop();
                rig["DEF"].MoveUp();
                Assert.True(rig.Saw("ABC initialized: 0", 5));
                Assert.True(rig.Saw("debug: Raltelio[120][ResponseReceived: !DEFEnl;]", 5));
                Assert.Equal(0, rig.Count("DEF initialized: 0"));
                Assert.True(rig["DEF"].IsInitialized());
                // A forced motor's move is not followed by position polls.
                Assert.False(rig.Saw("debug: Raltelio[120][SendMessage: !DEFr?;]", 3));
            }
        }
    }

    public class StrikeoutTest
    {
        [Fact]
        public void L6_ThreeUnansweredRequestsStrikeOut()
        {
            // A bare listener on the hub's port that accepts but never answers; Rig gets null
            // hubMotors so it starts no HubStandIn, and the ABC component never hears from a hub.
            TcpListener silent = new TcpListener(IPAddress.Parse("127.0.0.17"), 1487);
            silent.Start();
            using (Rig rig = new Rig("127.0.0.17", 117, null, "ABC"))
            {
                rig.Connect();
                // Blocks until the link connects; the socket is then held open without being read
                // or written.
                Socket peer = silent.AcceptSocket();
                Assert.True(rig.Saw("debug: Raltelio[117][Strikeout]", 60));
                // Exactly three failed responses come before the strikeout.
                Assert.Equal(3, rig.Count("debug: Raltelio[117][FailedResponse!]"));
                // The struck-out link is dropped and connected again.
                Assert.True(Until.True(() => silent.Pending(), 10));
                // The accepted socket is disposed only after the reconnect attempt is pending.
                peer.Dispose();
            }
            silent.Stop();
        }
    }

    public class NotPresentTest
    {
        [Fact]
        public void L6_AMotorNotPresentThreeTimesIsResetUnlessForced()
        {
            // Each hub knows only ABC, so the XYZ and QQQ components are asking for motors the hub
            // can't answer for.
            using (Rig rig = new Rig("127.0.0.18", 118, "ABC:Kitchen:Den", "XYZ"))
            using (Rig forced = new Rig("127.0.0.19", 119, "ABC:Kitchen:Den", "QQQ"))
            {
                forced["QQQ"].SetForceInitialized(1);
                rig.Connect();
                forced.Connect();
                string reset = "debug: Raltelio[118][MotorComponent[XYZ][Reset]]";
                // Three failures of XYZ's own requests lead to its reset, within 45 s.
                Assert.True(rig.Saw(reset, 45));
                Assert.Equal(3, rig.Count("debug: Raltelio[118][MotorComponent[XYZ][FailedResponse]]"));
                // Only the motor resets; the link logs no Reset of its own.
                Assert.Equal(-1, rig.IndexOf("debug: Raltelio[118][Reset]"));

                // The forced QQQ keeps failing at least three times yet is never reset.
                Assert.True(Until.True(() => forced.Count("debug: Raltelio[119][MotorComponent[QQQ][FailedResponse]]") >= 3, 45));
                Assert.Equal(0, forced.Count("debug: Raltelio[119][MotorComponent[QQQ][Reset]]"));
            }
        }
    }
}
