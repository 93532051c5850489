/*
 * Connects a gateway driver to a command processor that talks to a hub at an IP address and finds
 * the motors behind it. Initialize builds the transport and protocol, links them, and hands both
 * to the base gateway. The transport owns the processor, maps its communicating state to
 * connection changes, and creates a motor component for each new motor ID it reports. When a
 * component reports itself initialized, it is wrapped in a motor driver and added as a paired
 * device through the protocol. The transport's Protocol must therefore be set before any motor
 * finishes initializing.
 */
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.DeviceTypes.Gateway;
using Crestron.RAD.DeviceTypes.RaltelioAutomate.Motor;
using Crestron.SimplSharp;
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;
using DorraRix;

namespace Crestron.RAD.DeviceTypes.RaltelioAutomate.Driver
{
    public class RaltelioAutomateGateway : AGateway, ITcp, ISerial {
        #region Constructors

        public RaltelioAutomateGateway() {
        }

        #endregion

        /// <summary>
        /// Stays null until Initialize runs, so Dispose checks it before use.
        /// </summary>
        private RaltelioAutomateGatewayTransport transport = null;

        /// <summary>
        /// Creates the transport to the hub at this address and the protocol over it, joins them,
        /// and hands both to the base class with this gateway's logging.
        /// </summary>
        public void Initialize(IPAddress ipAddress, int port) {
            transport = new RaltelioAutomateGatewayTransport();
            // Logging is copied before transport.Initialize so that call's own log line follows
            // the gateway's setting.
            transport.EnableLogging = EnableLogging;
            transport.Initialize(ipAddress);

            RaltelioAutomateGatewayProtocol protocol = new RaltelioAutomateGatewayProtocol(transport, Id);
            protocol.EnableLogging = EnableLogging;
            // The transport needs this link because motor registration goes through
            // Protocol.AddPairedDevice.
            transport.Protocol = protocol;

            ConnectionTransport = transport;
            DeviceProtocol = protocol;
        }

        public override void Dispose() {
            // The transport's Dispose is declared new, so only a call through its own type reaches it.
            if (transport != null)
                transport.Dispose();

            base.Dispose();
        }
        
        /// <summary>
        /// Explicit implementation that reports the base class's Port.
        /// </summary>
        int ITcp.Port {
            get { return base.Port; }
        }
    }

    internal class RaltelioAutomateGatewayProtocol : AGatewayProtocol {
        #region Constructors

        public RaltelioAutomateGatewayProtocol(ISerialTransport transport, byte id)
            : base(transport, id) {
            
        }

        #endregion
        
        /// <summary>
        /// Add the paired device
        /// </summary>
        /// <param name="pairedDeviceInfo"></param>
        /// <param name="instance"></param>
        new public void AddPairedDevice(GatewayPairedDeviceInformation pairedDeviceInfo, ABasicDriver instance) {
            // Forwards unchanged; the transport's Protocol property has this type, so its call
            // binds here rather than to the base method.
            base.AddPairedDevice(pairedDeviceInfo, instance);
        }

        #region Dispose

        public override void Dispose() {
            if (EnableLogging)
                Log("Comm.Protocol.Dispose()");

            base.Dispose();
        }

        #endregion
    }

    internal class RaltelioAutomateGatewayTransport : ATransportDriver {
        #region Constructors

        public RaltelioAutomateGatewayTransport() {
            myMotors = new Dictionary<string, MotorComponent>();
            // The counter is static and shared by every transport, so each instance gets the next
            // value: the first gets 1, the second 2. The ushort cast wraps past 65535.
            CommandProcessorId = (ushort)Interlocked.Increment(ref commandProcessorId);

            commandProcessor = new Raltelio();
            commandProcessor.SetIsCrestronHome(1);
            // Handlers are attached before SetDebug(1), so debug output produced from then on
            // reaches OnDebugChange.
            commandProcessor.OnDebugChange += CommandProcessor_OnDebugChange;
            commandProcessor.OnCommunicatingChange += CommandProcessor_OnCommunicatingChange;
            commandProcessor.OnInitializedChange += CommandProcessor_OnInitializedChange;
            commandProcessor.OnMotorIdReceived += CommandProcessor_OnMotorIdReceived;
            commandProcessor.SetDebug(1);
        }
        #endregion

        #region Properties
        internal RaltelioAutomateGatewayProtocol Protocol { get; set; }

        #endregion

        #region Local Variables
        private Raltelio commandProcessor = null;

        private Dictionary<string, MotorComponent> myMotors;
        private static int commandProcessorId;

        #endregion
        #region Command Processor Callbacks

        private void CommandProcessor_OnMotorIdReceived(object sender, StringEventArgs args) {
            // Takes "!", then exactly three characters as the ID, then "v", then any run of
            // non-semicolon characters up to ";". For a payload "!M01vX;", the ID is "M01". The
            // first match anywhere in the payload is used.
            const string pattern = @"!(?<ID>.{3})v([^;]*);";

            var match = Regex.Match(args.payload, pattern);

            if (!match.Success) return;
            
            string motorId = match.Groups["ID"].Value;

            if (EnableLogging)
                Log("Comm.OnMotorReceived " + motorId);

            // The dictionary keeps one component per ID, so a repeated report is ignored. The ID
            // "BR1" never gets a component.
            if (myMotors.ContainsKey(motorId) || motorId == "BR1") return;
            var newMotor = new MotorComponent();
            newMotor.OnInitializedChange += Mc_OnInitializedChange;

            // The motor gets this transport's processor ID, so it uses the same number as the
            // processor configured in Initialize.
            newMotor.Configure(CommandProcessorId, motorId);

            myMotors.Add(motorId, newMotor);
        }

        private void CommandProcessor_OnDebugChange(object sender, StringEventArgs args) {
            if (EnableLogging)
                Log(string.Format("Comm.OnSendDebug : {0}", args.payload));
        }

        private void CommandProcessor_OnCommunicatingChange(object sender, IntegerEventArgs args) {
            if (EnableLogging)
                Log(string.Format("Comm.OnCommunicatingChange : {0}", args.payload));
            // Any positive payload counts as connected. Zero or a negative value counts as
            // disconnected.
            ConnectionChanged(args.payload > 0);
        }

        private void CommandProcessor_OnInitializedChange(object sender, IntegerEventArgs args) {
            if (EnableLogging)
                Log(string.Format("Comm.OnInitializeChange : {0}", args.payload));
        }

        private void CommandProcessor_OnMotorIdListComplete(object sender, MotorIdListEventArgs args) {
            Log(string.Format("Comm.OnMotorIdListComplete"));

            if (args.payload != null) {
                foreach (var id in args.payload) {
                    if (id == "BR1") {
                    }
                    else {
                        MotorComponent newMotor = new MotorComponent();
                        newMotor.OnInitializedChange += Mc_OnInitializedChange;

                        newMotor.Configure(CommandProcessorId, id);
                    }
                }
            }
        }

        private void Mc_OnInitializedChange(object sender, IntegerEventArgs args) {
            Log(string.Format("********Mc_OnInitializedChange1"));
            // Only a payload of exactly 1 registers the motor. For example, 0 or 2 returns here.
            if (args.payload != 1) return;
            Log(string.Format("********Mc_OnInitializedChange2"));


            MotorComponent mcc = sender as MotorComponent;
            // Unsubscribing first means a later repeat of 1 cannot register the same motor twice.
            mcc.OnInitializedChange -= Mc_OnInitializedChange;

            RaltelioAutomateMotor mc = new RaltelioAutomateMotor(mcc);

            // The motor's address serves as the device ID. The display name joins address and
            // name, such as "A1 - Kitchen".
            GatewayPairedDeviceInformation pairedDeviceInfo = new GatewayPairedDeviceInformation(mcc.address, mcc.address + " - " + mcc.name, "Raltelio Automate Motor", "Raltelio",
                                                                    "Motor", ((Crestron.RAD.Common.Enums.DeviceTypes)0x21).ToString(), "Motor");
            Protocol.AddPairedDevice(pairedDeviceInfo, mc);
        }
        #endregion

        #region Command Processor Methods

        public override void SendMethod(string message, object[] paramaters) { }

        public void Initialize(IPAddress ipAddress) {
            if (EnableLogging)
                Log(string.Format("Comm.Initialize : {0}", ipAddress));

            // The processor is bound to the address here, before Start calls Connect.
            commandProcessor.Configure(CommandProcessorId, ipAddress.ToString());
        }


        public override void Start() {
            if (EnableLogging)
                Log("Comm.Start()");
            commandProcessor.Connect();            
        }

        public override void Stop() {
            if (EnableLogging)
                Log("Comm.Stop()");
            commandProcessor.Disconnect();
        }
        #region Dispose

        /// <summary>
        /// Motor handlers are detached before each motor is disposed, so a disposing motor cannot
        /// trigger registration. Setting myMotors and commandProcessor to null makes a second call
        /// skip both blocks.
        /// </summary>
        public new void Dispose() {
            if (EnableLogging)
                Log("Comm.Transport.Dispose()");

            if (myMotors != null) {
                foreach (var motor in myMotors.Values
                    ) {
                    motor.OnInitializedChange -= Mc_OnInitializedChange;
                    motor.Dispose();
                }
                myMotors.Clear();
                myMotors = null;
            }

            if (commandProcessor != null) {
                commandProcessor.OnDebugChange -= CommandProcessor_OnDebugChange;
                commandProcessor.OnCommunicatingChange -= CommandProcessor_OnCommunicatingChange;
                commandProcessor.OnInitializedChange -= CommandProcessor_OnInitializedChange;
                commandProcessor.OnMotorIdReceived -= CommandProcessor_OnMotorIdReceived;
                // Events are detached before Disconnect, so the resulting communicating change
                // does not reach ConnectionChanged during teardown.
                commandProcessor.Disconnect();
            }

            if (commandProcessor != null)
                commandProcessor.Dispose();
            commandProcessor = null;
        }

        #endregion
        #endregion
        /// <summary>
        /// Set once in the constructor and shared by the processor and every motor created by
        /// OnMotorIdReceived.
        /// </summary>
        public ushort CommandProcessorId { get; private set; }

    }
}
