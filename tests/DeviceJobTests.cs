/*
 * Drives RaltelioAutomateMotor through its host-facing calls against a DeviceRig whose
 * MotorComponent has already initialized with the hub. The UI definition and committed properties
 * are read back, and UI commands, slider property sets and programmable operations are each sent
 * and then confirmed by polling the state the hub holds for motor ABC. DeviceRig inherits Rig's
 * event log and hub, so tests wait on logged lines or on HubState with timeouts rather than fixed
 * sleeps. Each test disposes the device itself before the using block disposes the link and stops
 * the hub.
 */
using System.Collections.Generic;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.DeviceTypes.RaltelioAutomate.Motor;
using Xunit;

namespace Tests
{
    /// <summary>
    /// RaltelioAutomateMotor made as the gateway makes it, over a MotorComponent that Raltelio has
    /// initialized against the hub stand-in.
    /// </summary>
    public class DeviceRig : Rig
    {
        /// <summary>
        /// Set only once the motor has reported initialized, so the device starts from values the
        /// hub has already delivered, such as name Kitchen and version 2.2.
        /// </summary>
        public RaltelioAutomateMotor Device;

        /// <summary>
        /// One hub motor ABC and one MotorComponent for ABC; each test passes its own loopback
        /// address and processor number, so each has its own hub listener and its own tag in debug
        /// lines such as Raltelio[132].
        /// </summary>
        public DeviceRig(string address, ushort processor) : base(address, processor, "ABC:Kitchen:Den", "ABC")
        {
            this.Connect();
            Assert.True(this.Saw("ABC initialized: 1", 20));
            this.Device = new RaltelioAutomateMotor(this["ABC"]);
        }

        /// <summary>
        /// Gives null for a key that was never committed, so an Assert.Equal against it fails
        /// instead of throwing.
        /// </summary>
        public object Committed(string key)
        {
            object value;
            return this.Device.HostCommittedProperties().TryGetValue(key, out value) ? value : null;
        }

        public bool Shows(string key, object value)
        {
            // Polls for up to 5 s because commits follow hub replies asynchronously; Equals
            // compares boxed values, so a ushort 100 matches only a boxed ushort, not an int.
            return Until.True(() => Equals(this.Committed(key), value), 5);
        }

        public bool HubHolds(string state)
        {
            // Compares the reply string the hub holds, e.g. "!ABCr030b090;", so it checks where
            // the motor ended up rather than what was sent.
            return Until.True(() => this.HubState("ABC") == state, 5);
        }
    }

    public class TileTest
    {
        [Fact]
        public void H3_TheUIDefinitionNamesItsControlsAndTheTileFollowsTheMotor()
        {
            using (DeviceRig rig = new DeviceRig("127.0.0.31", 131))
            {
                string json = rig.Device.HostGetUiDefinition("");
                foreach (string id in new[] { "motorSubheader", "moveOpenButton", "moveStopButton", "moveCloseButton", "jogOpenButton", "jogCloseButton", "posSlider", "rotSlider", "statusText", "wifiBatteryText", "infoText" })
                {
                    Assert.Contains("\"id\":\"" + id + "\"", json);
                }
                // The slider value and tile status are bound to property keys, and these are the
                // keys read back with Committed below.
                Assert.Contains("\"value\":\"posSlider_value\"", json);
                Assert.Contains("\"status\":\"tile_status\"", json);

                // The motor reports position 100 after initializing, yet the tile reads 0%, so the
                // tile and slider show 100 minus the motor position; after MoveDown the motor is
                // at 0 and the tile reads 100%.
                Assert.Equal("0%", rig.Committed("tile_status"));
                Assert.Equal("Kitchen", rig.Committed("motorSubheader_label"));
                Assert.Equal("VERSION: 2.2", rig.Committed("infoText_line1"));
                Assert.Equal("TYPE: DC", rig.Committed("infoText_line2"));
                Assert.Equal("VOLTAGE: 12.1V", rig.Committed("infoText_line3"));

                rig["ABC"].MoveDown();
                Assert.True(rig.Shows("tile_status", "100%"));
                Assert.Equal("POSITION: 100%", rig.Committed("statusText_line1"));
                Assert.Equal((ushort)100, rig.Committed("posSlider_value"));
                // Poll queues the voltage query, whose reply carries the wi-fi and battery values
                // shown on the tile.
                rig["ABC"].Poll();
                Assert.True(rig.Shows("wifiBatteryText_line1", "WI-FI SIGNAL: GOOD"));
                Assert.Equal("BATTERY CHARGE: HIGH", rig.Committed("wifiBatteryText_line2"));

                // Arms the hub to answer ABC's next request with an Enl reply; the Stop is that
                // request, and the no-battery answer drops the motor out of initialized, which
                // shows as ^Offline and Connected false.
                rig.Hub.Input("ABC Enl");
                rig["ABC"].Stop();
                Assert.True(rig.Saw("ABC initialized: 0", 5));
                Assert.Equal("^Offline", rig.Committed("tile_status"));
                Assert.False(rig.Device.Connected);
                rig.Device.Dispose();
            }
        }
    }

    public class UiCommandTest
    {
        [Fact]
        public void H4_UICommandsReachTheHub()
        {
            using (DeviceRig rig = new DeviceRig("127.0.0.32", 132))
            {
                // On the tile's scale close is 100, so the hub holds r100; a jog open then steps 5
                // to r095, and a jog close from 30 steps to r035.
                Assert.Equal(OperationResultCode.Success, rig.Device.HostDoCommand("moveCloseButton", new string[0]).Code);
                Assert.True(rig.HubHolds("!ABCr100b000;"));
                rig.Device.HostDoCommand("jogOpenButton", new string[0]);
                Assert.True(rig.HubHolds("!ABCr095b000;"));
                // The slider takes its value as a string argument and on the same scale the hub
                // holds, so "30" gives r030 and a 30% tile.
                rig.Device.HostDoCommand("posSlider", new[] { "30" });
                Assert.True(rig.HubHolds("!ABCr030b000;"));
                Assert.True(rig.Shows("tile_status", "30%"));
                rig.Device.HostDoCommand("rotSlider", new[] { "90" });
                // Rotation is set apart from position: b090 arrives while r030 is kept, and later
                // position commands keep b090.
                Assert.True(rig.HubHolds("!ABCr030b090;"));
                rig.Device.HostDoCommand("jogCloseButton", new string[0]);
                Assert.True(rig.HubHolds("!ABCr035b090;"));
                rig.Device.HostDoCommand("moveOpenButton", new string[0]);
                rig.Device.HostDoCommand("moveStopButton", new string[0]);
                // Waiting for the Stop reply proves the stop reached the hub before the final
                // state is checked.
                Assert.True(rig.Saw("debug: Raltelio[132][ResponseReceived: !ABCs;]", 5));
                Assert.True(rig.HubHolds("!ABCr000b090;"));

                // An unknown command id comes back as an Error result rather than an exception.
                Assert.Equal(OperationResultCode.Error, rig.Device.HostDoCommand("spinButton", new string[0]).Code);
                rig.Device.Dispose();
            }
        }
    }

    public class SliderPropertyTest
    {
        [Fact]
        public void H5_SliderPropertiesMoveTheMotor()
        {
            using (DeviceRig rig = new DeviceRig("127.0.0.33", 133))
            {
                // Setting posSlider_value takes the same path as the posSlider command, here with
                // a ushort value.
                Assert.Equal(OperationResultCode.Success, rig.Device.HostSetDriverPropertyValue("posSlider_value", (ushort)60).Code);
                Assert.True(rig.HubHolds("!ABCr060b000;"));
                rig.Device.HostSetDriverPropertyValue("rotSlider_value", (ushort)45);
                Assert.True(rig.HubHolds("!ABCr060b045;"));

                // tile_status is read-only from the host side, so setting it returns Error.
                Assert.Equal(OperationResultCode.Error, rig.Device.HostSetDriverPropertyValue("tile_status", "1").Code);
                rig.Device.Dispose();
            }
        }
    }

    public class OperationTest
    {
        [Fact]
        public void H6_ProgrammableOperationsMoveTheMotor()
        {
            using (DeviceRig rig = new DeviceRig("127.0.0.34", 134))
            {
                // Operation names are passed exactly as registered, leading ^ included.
                Assert.True(rig.Device.HostRunOperation("^Move Close"));
                Assert.True(rig.HubHolds("!ABCr100b000;"));
                rig.Device.HostRunOperation("^Jog Open");
                Assert.True(rig.HubHolds("!ABCr095b000;"));
                rig.Device.HostRunOperation("^Jog Close");
                Assert.True(rig.HubHolds("!ABCr100b000;"));
                // Go To Position and Go To Rotation take their target as an extra integer argument
                // on the tile's scale.
                rig.Device.HostRunOperation("^Go To Position", 25);
                Assert.True(rig.HubHolds("!ABCr025b000;"));
                rig.Device.HostRunOperation("^Go To Rotation", 120);
                Assert.True(rig.HubHolds("!ABCr025b120;"));
                rig.Device.HostRunOperation("^Move Open");
                rig.Device.HostRunOperation("^Move Stop");
                Assert.True(rig.Saw("debug: Raltelio[134][ResponseReceived: !ABCs;]", 5));
                Assert.True(rig.HubHolds("!ABCr000b120;"));
                // An unknown operation name makes HostRunOperation return false.
                Assert.False(rig.Device.HostRunOperation("^Fly"));
                rig.Device.Dispose();
            }
        }
    }
}
