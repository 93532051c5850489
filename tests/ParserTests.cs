/*
 * Checks the DorraRix text protocol with no connection: ResponseParser sorting raw replies into
 * typed responses for one motor or for the hub, the value readers on those types, the wi-fi and
 * battery band edges, the request texts CommandBuilder produces, and how a Request decides that a
 * reply is its own. CommandBuilder gets null as its first argument throughout, which these text
 * checks don't rely on.
 */
using DorraRix;
using Xunit;

namespace Tests
{
    public class ParserTests
    {
        /// <summary>
        /// Each row pairs a raw reply with the exact type ParseMotor returns for motor ABC; two
        /// different texts both come back as not present.
        /// </summary>
        [Theory]
        [InlineData("!EUC;", typeof(ResponseMotorNotPresent))]
        [InlineData("!ABCEnp;", typeof(ResponseMotorNotPresent))]
        [InlineData("!ABCNAMEKitchen;", typeof(ResponseMotorName))]
        [InlineData("!ABCROOMDen;", typeof(ResponseMotorRoom))]
        [InlineData("!ABCvD22;", typeof(ResponseMotorTypeVersion))]
        [InlineData("!ABCpVc01210,R50;", typeof(ResponseMotorVoltage))]
        [InlineData("!ABCEnl;", typeof(ResponseMotorNoBattery))]
        [InlineData("!ABCr030b090;", typeof(ResponseMotorPositionRotation))]
        [InlineData("!ABCNAMEr030b090;", typeof(ResponseMotorName))]   // the name check comes first
        [InlineData("!DEFNAMEKitchen;", typeof(Response))]             // another motor's reply
        public void ParseMotorGivesEachReplyKindInTheOrderOfItsChecks(string message, System.Type kind)
        {
            // IsType demands the exact type, so a subclass of the expected response would fail.
            Assert.IsType(kind, ResponseParser.ParseMotor("ABC", new Response(message)));
        }

        [Fact]
        public void ParseMotorReadsTheValues()
        {
            // A lower-case d still gives DC, and the digits 22 give version 2.2.
            ResponseMotorTypeVersion version = (ResponseMotorTypeVersion)ResponseParser.ParseMotor("ABC", new Response("!ABCvd22;"));
            Assert.Equal("DC", version.GetMotorType().outputCmd);
            Assert.Equal("2.2", version.GetVersion());

            ResponseMotorPositionRotation position = (ResponseMotorPositionRotation)ResponseParser.ParseMotor("ABC", new Response("!ABCr030b090;"));
            // r030 reads back as position 70: position is 100 minus the raw value, the same
            // inversion that sends target 30 as m070.
            Assert.Equal(70, position.GetPosition());
            Assert.Equal(90, position.GetRotation());
            Assert.Equal("Kitchen", ((ResponseMotorName)ResponseParser.ParseMotor("ABC", new Response("!ABCNAMEKitchen;"))).GetName());
            // Unrecognised text for the right motor gives a Response whose message is empty.
            Assert.Equal(string.Empty, ResponseParser.ParseMotor("ABC", new Response("!ABCxyz;")).message);
        }

        [Fact]
        public void ParseHubGivesEachReplyKindInTheOrderOfItsChecks()
        {
            // Each motor is listed once in the order first seen; the trailing position report
            // doesn't add XYZ to the list.
            ResponseHubMotors motors = (ResponseHubMotors)ResponseParser.ParseHub(new Response("!ABCvD22;!DEFvB12;!ABCvD22;!XYZr050b000;"));
            Assert.Equal(new[] { "ABC", "DEF" }, motors.motors);
            // On its own a position report gives its address, which is what setup mode reports.
            Assert.Equal("XYZ", ((ResponseHubMotorAddress)ResponseParser.ParseHub(new Response("!XYZr050b000;"))).GetAddress());
            Assert.Equal("Hub", ((ResponseHubName)ResponseParser.ParseHub(new Response("!000NAMEHub;"))).GetName());
            Assert.Equal("00:1A", ((ResponseHubMac)ResponseParser.ParseHub(new Response("!000MAC00:1A;"))).GetMac());
            // A name reply with nothing after NAME gives an empty message.
            Assert.Equal(string.Empty, ResponseParser.ParseHub(new Response("!000NAME;")).message);
        }

        [Fact]
        public void VoltageReplyGivesVoltsSignalAndCharge()
        {
            // 0x50 = 80 gives 80 / 2 - 134 = -94 dBm.
            ResponseMotorVoltage reply = new ResponseMotorVoltage("", "01210", "50");
            // The voltage field is in hundredths of a volt: 01210 gives 12.10 V, High, and 1000
            // gives 10.00 V, which falls in Low.
            Assert.Equal(12.1f, reply.GetVoltageValue());
            Assert.Same(WifiSignalMap.GOOD, reply.GetWifiStrength());
            Assert.Same(BatteryChargeMap.HIGH, reply.GetBatteryCharge());

            ResponseMotorVoltage noRssi = new ResponseMotorVoltage("", "1000", "");
            // An empty RSSI gives Unknown wi-fi, but the charge is still read.
            Assert.Same(WifiSignalMap.UNKNOWN, noRssi.GetWifiStrength());
            Assert.Same(BatteryChargeMap.LOW, noRssi.GetBatteryCharge());

            // A bad RSSI stops the parse before the charge is read.
            Assert.Same(BatteryChargeMap.UNKNOWN, new ResponseMotorVoltage("", "1210", "ZZ").GetBatteryCharge());
            // A no-battery reply carries no voltage, so its charge is Unknown.
            Assert.Same(BatteryChargeMap.UNKNOWN, new ResponseMotorNoBattery("!ABCEnl;", "Out of range").GetBatteryCharge());
        }

        /// <summary>
        /// An edge value stays in the lower band: -102 is No Signal, -97 Low and -89 Good, while a
        /// step past each moves up; the positive 0.5 is Unknown.
        /// </summary>
        [Theory]
        [InlineData(-120, "No Signal")]
        [InlineData(-102, "No Signal")]
        [InlineData(-101.5, "Low")]
        [InlineData(-97, "Low")]
        [InlineData(-95.5, "Good")]
        [InlineData(-89, "Good")]
        [InlineData(-88.5, "Very Good")]
        [InlineData(0.5, "Unknown")]
        public void WifiBandsAtTheirEdges(double dbm, string band)
        {
            Assert.Equal(band, WifiSignalMap.Parse(dbm).name);
        }

        /// <summary>
        /// Each edge is an inclusive upper bound, so 12.6 is still High and 12.61 is Full; a
        /// negative voltage is Unknown.
        /// </summary>
        [Theory]
        [InlineData(-1, "Unknown")]
        [InlineData(8.947, "Empty")]
        [InlineData(9.531, "Very Low")]
        [InlineData(10.335, "Low")]
        [InlineData(11.723, "Medium")]
        [InlineData(12.6, "High")]
        [InlineData(12.61, "Full")]
        public void BatteryBandsAtTheirEdges(double volts, string band)
        {
            Assert.Equal(band, BatteryChargeMap.Parse(volts).name);
        }

        [Fact]
        public void CommandTexts()
        {
            // Hub requests use address 000, and motor requests use the motor's own address.
            Assert.Equal("!000NAME?;", CommandBuilder.GetHubHeartbeatQuery(null).message);
            Assert.Equal("!000MAC?;", CommandBuilder.GetHubMacQuery(null).message);
            Assert.Equal("!000v?;", CommandBuilder.GetMotorsQuery(null).message);
            Assert.Equal("!ABCNAME?;", CommandBuilder.GetMotorNameQuery(null, "ABC").message);
            Assert.Equal("!ABCROOM?;", CommandBuilder.GetMotorRoomQuery(null, "ABC").message);
            Assert.Equal("!ABCv?;", CommandBuilder.GetMotorTypeVersionQuery(null, "ABC").message);
            Assert.Equal("!ABCpVc?;", CommandBuilder.GetMotorVoltageQuery(null, "ABC").message);
            Assert.Equal("!ABCr?;", CommandBuilder.GetMotorPositionQuery(null, "ABC").message);
            Assert.Equal("!ABCo;", CommandBuilder.GetMotorMoveUpCommand(null, "ABC").message);
            Assert.Equal("!ABCc;", CommandBuilder.GetMotorMoveDownCommand(null, "ABC").message);
            Assert.Equal("!ABCoA;", CommandBuilder.GetMotorJogUpCommand(null, "ABC").message);
            Assert.Equal("!ABCcA;", CommandBuilder.GetMotorJogDownCommand(null, "ABC").message);
            Assert.Equal("!ABCs;", CommandBuilder.GetMotorStopCommand(null, "ABC").message);
            // The set value is zero-padded to three digits, so 7 goes out as m007.
            Assert.Equal("!ABCm007;", CommandBuilder.GetMotorSetPositionCommand(null, "ABC", 7).message);
            Assert.Equal("!ABCb180;", CommandBuilder.GetMotorSetRotationCommand(null, "ABC", 180).message);
            Assert.True(CommandBuilder.GetHubPassthrough(null, "!ABCs;").isPassthrough);
        }

        [Fact]
        public void RequestKnowsItsReply()
        {
            Request request = CommandBuilder.GetMotorVoltageQuery(null, "ABC");
            Assert.True(request.isMyResponse("!ABCpVc01210,R50;"));
            Assert.True(request.isMyResponse("!DEFEnl;"));                  // Enl answers any request
            // A position reply doesn't answer the voltage query, and an empty reply answers
            // nothing.
            Assert.False(request.isMyResponse("!ABCr050b000;"));
            Assert.False(request.isMyResponse(""));
            // A passthrough request accepts any reply as its own.
            Assert.True(CommandBuilder.GetHubPassthrough(null, "x").isMyResponse("!ABCs;"));
        }
    }
}
