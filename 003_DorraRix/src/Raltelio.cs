/*
 * Runs the TCP link to a motor hub and routes traffic between a two-level request queue and the
 * components registered under one command processor id. Configure must run before Connect, because
 * Connect does nothing until ready is set. ConnectStatusChange reacts to link changes: it starts
 * the queue, or in Crestron Home mode it first gathers motor ids for a timed window. SendMessage
 * records each outgoing request as lastOut. DataReceived handles incoming text under a lock: a
 * reply matching lastOut goes to that request's sender and advances the queue, and anything else
 * goes to ProcessResponse as unsolicited.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using Crestron.SimplSharp;
using CCI_Library;

namespace DorraRix
{
    public class Raltelio : ICommUtil, IMainProcess, IComponentListener, ITCPTransportListener, ITransportListener, IDisposable
    {
        /// <summary>
        /// REINIT_TIME and GATHER_TIME are CTimer due times in milliseconds (3 s and 30 s);
        /// HEARTBEAT_TIME and RESPONSE_TIME are only handed out through GetHeartbeatTime and
        /// GetResponseTime.
        /// </summary>
        private const int HEARTBEAT_TIME = 30000;
        private const int RESPONSE_TIME = 15000;
        private const int REINIT_TIME = 3000;
        private const int GATHER_TIME = 30000;
        private const int BUFFER_SIZE = 10000;

        /// <summary>
        /// The queue is built with two levels. Enqueue without a priority uses PRIORITY_QUERY, and
        /// every request this class queues itself also uses PRIORITY_QUERY.
        /// </summary>
        private const ushort PRIORITY_LEVELS = 2;
        public const ushort PRIORITY_COMMAND = 0;
        public const ushort PRIORITY_QUERY = 1;

        private string name;                                // hub name
        private string mac;                                 // hub MAC address
        /// <summary>
        /// This id doubles as listenerID and as the key for ComponentUtil.GetComponents, so it
        /// selects which components this instance resets, polls, forwards to and disposes.
        /// </summary>
        private ushort commandProcessor;                    // listener communication with CommandProcessor
        private TCPTransportComm transport;                 // TCP communication with Hub
        private PriorityCommUtil<Request> comm;             // priority queue communication thread safe
        private ByteBuffer buffer;                          // keeps track of whatever has come in
        /// <summary>
        /// Holds the request written most recently by SendMessage that is still awaiting its reply;
        /// DataReceived matches incoming text against it with isMyResponse and clears it once
        /// answered.
        /// </summary>
        private Request lastOut;                            // not initialized
        /// <summary>
        /// Holds a value only while DataReceived runs; its finally block always sets it back to
        /// null.
        /// </summary>
        private Response lastIn;                            // not initialized
        private bool ready;                                 // not configured
        /// <summary>
        /// Connect sets this and Disconnect clears it; a dropped link triggers Reset and the
        /// reconnection timer only while it is true.
        /// </summary>
        private bool running;                               // not enabled
        private bool communicating;                         // no two way communication yet
        private bool initialized;                           // not initialized
        private bool connected;                             // not connected
        private bool debug;                                 // no debug info
        private bool setup;                                 // not looking for motor addresses
        private bool passback;                              // not looking for extra passback responses
        private CCriticalSection @lock;                     // thread safe
        private CTimer reinitTimer;                         // for reinitialization
        /// <summary>
        /// This field is non-null exactly while motor ids are being gathered, because
        /// IsGatheringMotors tests it, so it must be nulled when gathering ends.
        /// </summary>
        private CTimer gatherTimer;

        private string motorString;
        /// <summary>
        /// Set by SetIsCrestronHome; when true, a new connection gathers motor ids before the queue
        /// is started.
        /// </summary>
        private bool isCrestronHome = false;

        public event StringCallback OnDebugChange;          // send debug info
        public event IntegerCallback OnCommunicatingChange; // detect two way communication
        public event IntegerCallback OnInitializedChange;   // detect communication initialization
        public event StringCallback OnMotorAddressChange;
        public event StringCallback OnPassbackChange;       // send extra responses
        public event StringCallback OnHubNameChange;
        public event StringCallback OnHubMACChange;
        public event StringCallback OnMotorIdReceived;


        public Raltelio()
        {
            try
            {
                this.name = string.Empty;
                this.mac = string.Empty;

                this.commandProcessor = 0;

                this.transport = null;
                this.comm = new PriorityCommUtil<Request>(this, PRIORITY_LEVELS);
                this.comm.AutoInitialize = true;
                this.buffer = new ByteBuffer();
                this.lastOut = null;
                this.lastIn = null;

                this.ready = false;
                this.running = false;
                this.communicating = false;
                this.initialized = false;
                this.connected = false;
                this.debug = false;
                this.setup = false;
                this.passback = false;

                this.@lock = new CCriticalSection();
                this.reinitTimer = null;
                this.gatherTimer = null;
                this.motorString = string.Empty;

                // ComponentUtil.OnRegistrationFinished is a static event, so every instance hears
                // each registration finish. Dispose removes the handler with a new delegate, which
                // works because delegates compare by target and method.
                ComponentUtil.OnRegistrationFinished += new EventHandler(ComponentUtil_OnRegistrationFinished);
            }
            catch (Exception) { }
        }

        public void SetIsCrestronHome(ushort state)
        {
            // This line is logged before the flag changes, and it reaches OnDebugChange only if
            // debug is already on.
            UpdateDebug(string.Format("SetIsCrestronHome: {0}", state));
            isCrestronHome = state.FromCrestronBool();
        }

        private void StartReinitTimer()
        {
            try
            {
                // Creates a one-shot 3 s timer only if none exists. The field is not cleared when
                // the timer fires, so this guard would block any later start unless
                // RestartReinitTimer disposes the old timer first.
                if (reinitTimer == null) reinitTimer = new CTimer(new CTimerCallbackFunction(ReinitTimerEvent), Raltelio.REINIT_TIME);
            }
            catch (Exception e) { UpdateDebug(string.Format("StartReinitTimer.Exception.{0}", e.Message)); }
        }

        private void StopReinitTimer()
        {
            try
            {
                if (reinitTimer != null)
                {
                    reinitTimer.Dispose();
                    reinitTimer = null;
                }
            }
            catch (Exception e) { UpdateDebug(string.Format("StopReinitTimer.Exception.{0}", e.Message)); }
        }

        private void RestartReinitTimer()
        {
            try
            {
                StopReinitTimer();
                StartReinitTimer();
            }
            catch (Exception e) { UpdateDebug(string.Format("RestartReinitTimer.Exception.{0}", e.Message)); }
        }

        private void ReinitTimerEvent(object sender)
        {
            try
            {
                // Connect takes effect only while ready is true, and it touches the transport only
                // when the transport reports that it is not connected.
                this.Connect();
            }
            catch (Exception e) { UpdateDebug(string.Format("ReinitTimerEvent.Exception.{0}", e.Message)); }
        }

        public ushort GetProcessorID()
        {
            return this.commandProcessor;
        }

        public void Configure(ushort commandProcessor, string ipAddress)
        {
            try
            {
                // The id is stored first, so the debug prefix and later component lookups refer to
                // the new processor.
                this.commandProcessor = commandProcessor;

                UpdateDebug("Configure");

                // Any earlier transport is disposed before it is replaced, so each instance holds
                // a single transport.
                if (this.transport != null) this.transport.Dispose();
                this.transport = new TCPTransportComm(this, ipAddress);
                // Until this flag is set, Connect is a no-op.
                this.ready = true;
            }
            catch (Exception e) { UpdateDebug(string.Format("Configure.Exception.{0}",e.Message)); }
        }

        public void Connect()
        {
            try
            {
                UpdateDebug("Connect");
                if (this.ready)
                {
                    // running is set even when the transport is null or already connected; this
                    // arms the reset-and-reconnect path in ConnectStatusChange.
                    this.running = true;
                    if (this.transport != null)
                    {
                        ITCPTransport tcpTransport = this.transport;
                        // Repeated Connect calls, from the reinit timer or from Reconnect, skip
                        // the transport while it reports connected.
                        if (!tcpTransport.IsConnected()) tcpTransport.Connect();
                    }
                }
            }
            catch (Exception e) { UpdateDebug(string.Format("Connect.Exception.{0}", e.Message)); }
        }

        private void Reset()
        {
            try
            {
                // Clears the queue, buffer, pending request, hub identity and status flags, then
                // resets each component. It leaves the transport, running and the reconnection
                // timer untouched.
                UpdateDebug("Reset");
                if (this.comm != null)
                {
                    // Clearing before stopping means no queued request carries over into the next
                    // connection.
                    this.comm.Clear();
                    this.comm.Stop();
                }

                if (this.buffer != null) this.buffer.Clear();
                this.lastOut = null;
                this.lastIn = null;
                this.communicating = false;
                this.initialized = false;

                this.name = string.Empty;
                this.mac = string.Empty;
                // UpdateAll raises every status event, so listeners see communicating and
                // initialized as false, and name, MAC and motor address as empty.
                UpdateAll();

                List<Component> components = ComponentUtil.GetComponents(this.commandProcessor);
                foreach (Component component in components)
                {
                    component.Reset();
                }
            }
            catch (Exception e) { UpdateDebug(string.Format("Reset.Exception.{0}", e.Message)); }
        }

        public void Disconnect()
        {
            try
            {
                UpdateDebug("Disconnect");
                // Does nothing unless ConnectStatusChange last recorded the link as up.
                if (this.transport != null && this.connected)
                {
                    // running is cleared before the transport closes, so a
                    // ConnectStatusChange(false) that follows skips the Reset and the reconnection
                    // timer; Reset is called here directly instead.
                    this.running = false;
                    this.Reset();
                    ((ITCPTransport)this.transport).Disconnect();
                }
            }
            catch (Exception e) { UpdateDebug(string.Format("Disconnect.Exception.{0}", e.Message)); }
        }

        public void Reinitialize()
        {
            try
            {
                UpdateDebug("Reinitialize");
                // The link state is captured first, because the disconnect below can lead to
                // ConnectStatusChange updating connected.
                bool connectState = this.connected;

                List<Component> components = ComponentUtil.GetComponents(this.commandProcessor);
                foreach (Component component in components)
                {
                    component.Reset();
                }
                // When connected, the link is closed and Connect is retried after the 3 s reinit
                // timer. If the transport reports the drop, running is still true, so
                // ConnectStatusChange also resets and starts the queue's reconnection timer.
                if (this.transport != null && connectState) ((ITCPTransport)this.transport).Disconnect();
                if (connectState) this.RestartReinitTimer();
                else this.Connect();
            }
            catch (Exception e) { UpdateDebug(string.Format("Reinitialize.Exception.{0}", e.Message)); }
        }

        public void SetDebug(ushort state)
        {
            try
            {
                // Because the log comes first, switching debug on prints nothing for this call:
                // with debug false, UpdateDebug drops the message, and only then does the flag
                // become true.
                UpdateDebug(string.Format("SetDebug = {0}", state));
                this.debug = state.FromCrestronBool();
            }
            catch (Exception e) { UpdateDebug(string.Format("SetDebug.Exception.{0}", e.Message)); }
        }

        public void SetSetup(ushort state)
        {
            try
            {
                UpdateDebug(string.Format("SetSetup = {0}", state));
                this.setup = state.FromCrestronBool();
                // Leaving setup mode clears the published motor address with an empty string.
                if (!this.setup) UpdateMotorAddress(string.Empty);
            }
            catch (Exception e) { UpdateDebug(string.Format("SetSetup.Exception.{0}", e.Message)); }
        }

        public void SetPassback(ushort state)
        {
            try
            {
                UpdateDebug(string.Format("SetPassback = {0}", state));
                this.passback = state.FromCrestronBool();
            }
            catch (Exception e) { UpdateDebug(string.Format("SetPassback.Exception.{0}", e.Message)); }
        }

        public void Passthrough(string msg)
        {
            try
            {
                // Passthrough is dropped silently when the queue is not ready. It goes straight to
                // SendMessage rather than through the queue, so it becomes the lastOut that
                // replies are matched against.
                if (this.comm.IsReady())
                {
                    UpdateDebug(string.Format("Passthrough = {0}", msg));
                    Request request = CommandBuilder.GetHubPassthrough(this, msg);
                    this.SendMessage(request);
                }
            }
            catch (Exception e) { UpdateDebug(string.Format("Passthrough.Exception.{0}", e.Message)); }
        }

        private void ProcessMotorId(string id)
        {
            try
            {
                if (OnMotorIdReceived != null) OnMotorIdReceived(this, new StringEventArgs(id));
            }
            catch (Exception e) { UpdateDebug(string.Format("ProcessMotorId.Exception.{0}", e.Message)); }
        }

        private void StartGathering()
        {
            this.Debug(string.Format("StartGathering"));
            // The motors query is queued and the 30 s gather window opens. ConnectStatusChange
            // does not start the queue in this mode, so GatherTimerEvent starts it when the window
            // closes.
            var query = CommandBuilder.GetMotorsQuery(this);
            this.Enqueue(query, Raltelio.PRIORITY_QUERY);
            this.RestartGatherTimer();
        }

        private void StopGathering()
        {
            this.Debug(string.Format("StopGathering"));
            SendHeartbeat();
        }

        private bool IsGatheringMotors()
        {
            // Both DataReceived and SendHeartbeat change behaviour only while the gather timer
            // object exists.
            return gatherTimer != null;
        }

        private void StartGatherTimer()
        {
            try
            {
                if (this.gatherTimer == null)
                {
                    // This timer fires once, GATHER_TIME (30 s) after its most recent restart.
                    this.gatherTimer = new CTimer(new CTimerCallbackFunction(GatherTimerEvent), Raltelio.GATHER_TIME);
                }
            }
            catch (Exception e) { UpdateDebug(string.Format("StartGatherTimer.Exception.{0}", e.Message)); }
        }

        private void StopGatherTimer()
        {
            try
            {
                if (this.gatherTimer != null)
                {
                    this.gatherTimer.Stop();
                    this.gatherTimer.Dispose();
                    this.gatherTimer = null;
                }
            }
            catch (Exception e) { UpdateDebug(string.Format("StopGatherTimer.Exception.{0}", e.Message)); }
        }

        private void RestartGatherTimer()
        {
            try
            {
                // DataReceived restarts the timer on each motor id, so the window stays open until
                // 30 s pass with no id.
                StopGatherTimer();
                StartGatherTimer();
            }
            catch (Exception e) { UpdateDebug(string.Format("RestartReinitTimer.Exception.{0}", e.Message)); }
        }

        private void GatherTimerEvent(object sender)
        {
            try
            {
                // The timer is nulled first, so IsGatheringMotors is false before the queue
                // resumes. Any pending request is dropped, and GoodResponse tells the queue not to
                // wait for its reply.
                this.StopGatherTimer();
                if (lastOut != null) lastOut = null;
                this.GoodResponse();

                // In Crestron Home mode this is where the queue starts; ConnectStatusChange leaves
                // the start to this handler.
                comm.Start();

                UpdateDebug("GatherTimerEvent.Complete");
            }
            catch (Exception e) { UpdateDebug(string.Format("GatherTimerEvent.Exception.{0}", e.Message)); }
        }

        private void GetMotorInfo(string motorID)
        {
            Request query = null;

            query = CommandBuilder.GetMotorNameQuery(this, motorID);
            this.Enqueue(query, Raltelio.PRIORITY_QUERY);
        }

        /**
         * ICommUtil
         */
        public void GoodResponse()
        {
            // Passes the answered signal to the queue. DataReceived calls this after handing a
            // matched reply to its sender, and GatherTimerEvent calls it to release the queue.
            UpdateDebug("GoodResponse!");
            this.comm.GoodResponse();
        }

        public void FailedResponse()
        {
            try
            {
                // Only logs; no state changes here.
                UpdateDebug("FailedResponse!");
            }
            catch (Exception e) { UpdateDebug(string.Format("FailedResponse.Exception.{0}", e.Message)); }
        }

        public int GetHeartbeatTime()
        {
            return Raltelio.HEARTBEAT_TIME;
        }

        public void GetInitialized()
        {
            try
            {
                // Runs only while not yet initialized and after ComponentUtil has reported that
                // registration is finished.
                if (!this.initialized && this.RegistrationFinished)
                {
                    UpdateDebug("GetInitialized");

                    // The MAC is queried only while it is unknown; the hub name is not queried
                    // here.
                    if (String.IsNullOrEmpty(this.mac))
                    {
                        // send the command to get the mac
                        Request request = CommandBuilder.GetHubMacQuery(this);
                        this.Enqueue(request, Raltelio.PRIORITY_QUERY);
                    }

                    
                    List<Component> components = null;
                    components = ComponentUtil.GetComponents(this.commandProcessor);
                    if (components != null)
                    {
                        Debug(string.Format("GetInitialized - count: {0}", components.Count));
                        // With no components the flag is set at once. DataReceived later
                        // recomputes it with IsInitialized, which also needs name and MAC, so it
                        // can flip back to false and raise OnInitializedChange again.
                        if (components.Count == 0)
                        {
                            this.initialized = true;
                            this.UpdateInitialized();
                        }
                        else
                        {
                            foreach (Component component in components)
                            {
                                // Each component runs its own initialization; the hub's flag turns
                                // true later, when DataReceived finds IsInitialized true.
                                component.GetInitialized();
                            }
                        }
                    }
                    
                }
            }
            catch (Exception e) { UpdateDebug(string.Format("GetInitialized.Exception.{0}", e.Message)); }
        }

        public int GetResponseTime()
        {
            return Raltelio.RESPONSE_TIME;
        }

        public bool IsInitialized()
        {
            // Requires data seen from the hub, a known name and MAC, and every component both
            // communicating and initialized; with zero components only the first three conditions
            // count.
            if (!this.communicating) return false;
            else if (string.IsNullOrEmpty(this.name) || string.IsNullOrEmpty(this.mac)) return false;
            else
            {
                List<Component> components = null;
                components = ComponentUtil.GetComponents(this.commandProcessor);
                if (components != null)
                {
                    foreach (Component component in components)
                    {
                        if (!component.IsCommunicating()) return false;
                        if (component.IsCommunicating() && (!component.IsInitialized())) return false;
                    }
                }
                return true;
            }
        }

        public void Reconnect (){

            try
            {
                // Behaves as Connect, apart from the extra log line.
                UpdateDebug("Reconnect");
                this.Connect();
            }
            catch (Exception e) { UpdateDebug(string.Format("Reconnect.Exception.{0}", e.Message)); }
        }
        public  void SendHeartbeat()
        {
            try {
                // Skipped while the queue is not ready or motor ids are being gathered, so no hub
                // or component heartbeat is queued during the gather window.
                if (this.comm.IsReady() && !IsGatheringMotors())
                {
                    UpdateDebug("SendHeartbeat");

                    Request request = CommandBuilder.GetHubHeartbeatQuery(this);
                    this.Enqueue(request, Raltelio.PRIORITY_QUERY);

                    // Each component's own heartbeat (a motor's name query) goes with the hub's.
                    List<Component> components = ComponentUtil.GetComponents(this.commandProcessor);
                    foreach (Component component in components)
                    {
                        component.SendHeartbeat();
                    }
                }
            }
            catch (Exception e) { UpdateDebug(string.Format("SendHeartbeat.Exception.{0}", e.Message)); }
        }

        public void SendMessage(object msg)
        {
            try
            {
                // Anything that is not a Request, and any call made before Configure, is ignored
                // without a log.
                if (msg is Request && this.transport != null)
                {
                    // lastOut is recorded before the write, so even an immediate reply can be
                    // matched in DataReceived; this replaces any earlier pending request.
                    this.lastOut = (Request)msg;
                    UpdateDebug(string.Format("SendMessage: {0}", lastOut.message));
                    this.transport.SendMessage(lastOut.message, lastOut.message.Length);
                }
            }
            catch (Exception e) { Debug(string.Format("SendMessage.Exception: {0}", e.Message)); }
        }
        public void Strikeout()
        {
            try
            {
                // Unlike ConnectStatusChange, this reset and reconnection happen whether or not
                // running is set.
                UpdateDebug("Strikeout");
                this.Reset();
                // A strikeout is handled like a lost connection: state is cleared, the link is
                // closed quietly so that Reconnect connects it again, and reconnection is scheduled.
                if (this.transport != null) this.transport.Dispose();
                this.comm.StartReconnectionTimer();
            }
            catch (Exception e) { UpdateDebug(string.Format("Enqueue.Exception.{0}", e.Message)); }
        }

        public void sendTrace(string msg)
        {
            this.UpdateDebug(msg);
        }

        /**
         * ITCPTransportListener
         */
        public void ConnectStatusChange(bool state)
        {
            try
            {
                UpdateDebug(string.Format("ConnectStatusChange: {0}", state));
                // connected is stored before any branching, so Disconnect and Reinitialize read
                // the latest state.
                this.connected = state;

                // A drop resets and schedules reconnection only while running is true; after
                // Disconnect has cleared running, a drop is just recorded.
                if (this.running && !state)
                {
                    this.Reset();
                    this.comm.StartReconnectionTimer();
                }
                if (state)
                {
                    // On connection the reconnection timer stops, then either motor ids are
                    // gathered first (Crestron Home) or the queue starts at once.
                    this.comm.StopReconnectionTimer();
                    if (isCrestronHome)
                    {
                        this.StartGathering();
                    }
                    else
                    {
                        this.comm.Start();
                    }
                }
            }
            catch (Exception e) { UpdateDebug(string.Format("ConnectStatusChange.Exception.{0}", e.Message)); }
        }

        public void ErrorChange(string msg)
        {
            // Transport errors are only logged; loss of the link is handled through
            // ConnectStatusChange.
            UpdateDebug(string.Format("Error: {0}", msg));
        }

        /// <summary>
        /// Set only by ComponentUtil_OnRegistrationFinished; GetInitialized waits for it.
        /// </summary>
        public bool RegistrationFinished { get; private set; }

        /**
         * IComponentListener
         */
        public ushort listenerID { 
            get{
                // Components see the command processor id as this listener's id.
                return commandProcessor;
            }
        }      

        /**
         * IMainProcess
         */
        public void Enqueue(Request request)
        {
            try
            {
                // A request queued through this overload goes in at PRIORITY_QUERY.
                this.comm.Enqueue(request, Raltelio.PRIORITY_QUERY);
            }
            catch (Exception e) { UpdateDebug(string.Format("Enqueue.Exception.{0}", e.Message)); }
        }

        public void Enqueue(Request request, ushort priority)
        {
            try
            {
                this.comm.Enqueue(request, priority);
            }
            catch (Exception e) { UpdateDebug(string.Format("Enqueue.Exception.{0}", e.Message)); }
        }

        public void Debug(string msg)
        {
            // Public route into UpdateDebug, so it obeys the same debug flag and prefix.
            UpdateDebug(msg);
        }
        public bool InSetupMode()
        {
            return setup;
        }

        /**
         * HANDLERS
         */
        public void DataReceived(string msg, int length)
        {
            // The whole handler runs under one lock, so each message is matched, lastIn is used
            // and flags are updated one message at a time; finally always releases the lock and
            // clears lastIn.
            this.@lock.Enter();
            try
            {
                this.lastIn = new Response(msg);

                // While gathering, any reply containing "v", the same letter as
                // Protocol.CMD_MOTOR_TYPE_VERSION, is sent out as a motor id. It skips request
                // matching, passback and component parsing, and it restarts the 30 s window.
                if (lastIn.message.Contains("v") && IsGatheringMotors())
                {
                    ProcessMotorId(lastIn.message);
                    RestartGatherTimer();
                }
                else
                {
                    // Replies containing "Enl" or "Ebz" are kept out of the passback output and
                    // out of unsolicited processing, but they can still match lastOut.
                    if (!msg.Contains("Enl") && !msg.Contains("Ebz"))
                        this.UpdatePassback(this.lastIn.message);

                    // if it's lastOut, well process it as such...
                    if (this.lastOut != null && this.lastOut.isMyResponse(this.lastIn.message))
                    {
                        UpdateDebug(string.Format("ResponseReceived: {0}", lastIn.message));
                        // The sender receives both request and reply; when the sender is this hub,
                        // the reply lands in the request branch of ProcessResponse.
                        if (this.lastOut.sender != null) this.lastOut.sender.ProcessResponse(this.lastOut, this.lastIn);
                        // lastOut is cleared so a later message is not matched to it, then the queue
                        // is told the request was answered, so the next one is sent.
                        this.lastOut = null;
                        this.GoodResponse();
                    }
                    else
                    {
                        // Unmatched text goes to ProcessResponse with no request. That routes it
                        // to the motor-address parser in setup mode, or to every component
                        // otherwise.
                        UpdateDebug(string.Format("UnsolicitedReceived: {0}", lastIn.message));
                        if (!msg.Contains("Enl") && !msg.Contains("Ebz"))
                            this.ProcessResponse(null, this.lastIn);
                    }
                }

                // The first message of any kind marks the link as communicating; the event fires
                // only on that change, and Reset sets the flag back to false.
                if (!this.communicating)
                {
                    this.communicating = true;
                    this.UpdateCommunicating();
                }
                // initialized is recomputed after every message and the event fires only on a
                // change, for example false to true once the last component reports initialized.
                bool init = this.initialized;
                this.initialized = this.IsInitialized();
                if (init != this.initialized) this.UpdateInitialized();
            }
            catch (Exception e) { UpdateDebug(string.Format("DataReceived.Exception.{0}", e.Message)); }
            finally { this.lastIn = null; this.@lock.Leave(); }
        }
        public void ProcessResponse(Request request, Response response)
        {
            try
            {
                // With a request, only replies to the hub's own non-passthrough requests are
                // parsed here; without a request, the reply is unsolicited.
                if (response != null)
                {
                    object msg;
                    if (request != null)
                    {
                        if (request.sender == this && !request.isPassthrough)
                        {
                            msg = ResponseParser.ParseHub(response);
                            // Parsed results other than a name or MAC are ignored in this branch.
                            if (msg is ResponseHubName) ProcessHubNameResponse((ResponseHubName)msg);
                            else if (msg is ResponseHubMac) ProcessHubMacResponse((ResponseHubMac)msg);
                        }
                    }
                    else
                    {
                        if (setup)
                        {
                            // Setup mode parses the lastIn field, which DataReceived sets to this
                            // same response before calling in. Unsolicited replies then reach only
                            // the motor-address parser, not the components.
                            msg = ResponseParser.ParseHub(lastIn);
                            if (msg is ResponseHubMotorAddress) ProcessMotorAddressResponse((ResponseHubMotorAddress)msg);
                        }
                        else
                        {
                            List<Component> components = null;
                            components = ComponentUtil.GetComponents(this.commandProcessor);
                            if (components != null)
                            {
                                foreach (Component component in components)
                                {
                                    // Every component receives every unsolicited reply, each time
                                    // with a null request.
                                    component.ProcessResponse(request, response);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e) { UpdateDebug(string.Format("ProcessResponse.Exception.{0}", e.Message)); }
        }

        private void ProcessMotorAddressResponse(ResponseHubMotorAddress response)
        {
            try
            {
                UpdateDebug("ProcessMotorAddressResponse");
                // The parsed address goes straight out through OnMotorAddressChange.
                if (response != null) this.UpdateMotorAddress(response.GetAddress());
            }
            catch (Exception e) { UpdateDebug(string.Format("ProcessMotorAddressResponse.Exception.{0}", e.Message)); }
        }

        private void ProcessHubNameResponse(ResponseHubName response)
        {
            try
            {
                UpdateDebug("ProcessHubNameResponse");
                if (response != null)
                {
                    this.name = response.GetName();
                    this.UpdateHubName();

                    // Besides updating the name and raising OnHubNameChange, a hub name reply
                    // counts as the heartbeat answer for the queue.
                    comm.ReceivedHeartbeat();
                }
            }
            catch (Exception e) { UpdateDebug(string.Format("ProcessHubNameResponse.Exception.{0}", e.Message)); }
        }

        private void ProcessHubMacResponse(ResponseHubMac response)
        {
            try
            {
                UpdateDebug("ProcessHubMacResponse");
                if (response != null)
                {
                    this.mac = response.GetMac();
                    this.UpdateHubMAC();
                }
            }
            catch (Exception e) { UpdateDebug(string.Format("ProcessHubMacResponse.Exception.{0}", e.Message)); }
        }
        /**
         * UPDATERS
         */
        private void UpdateDebug(string msg)
        {
            // Nothing is built or raised while debug is off. Each line is prefixed with the
            // processor id, for example Raltelio[3][Connect].
            if (this.debug && this.OnDebugChange != null) OnDebugChange(this, new StringEventArgs(string.Format("Raltelio[{0}][{1}]", this.commandProcessor, msg)));
        }
        private void UpdateCommunicating()
        {
            try
            {
                if (this.OnCommunicatingChange != null) OnCommunicatingChange(this, new IntegerEventArgs(this.communicating.ToCrestronBool()));
            }
            catch (Exception e) { UpdateDebug(string.Format("UpdateCommunicating.Exception.{0}", e.Message)); }
        }
        private void UpdateInitialized()
        {
            try
            {
                if (this.OnInitializedChange != null) OnInitializedChange(this, new IntegerEventArgs(this.initialized.ToCrestronBool()));
            }
            catch (Exception e) { UpdateDebug(string.Format("UpdateInitialized.Exception.{0}", e.Message)); }
        }
        private void UpdateMotorAddress(string msg)
        {
            try
            {
                if (this.OnMotorAddressChange != null) this.OnMotorAddressChange(this, new StringEventArgs(msg));
            }
            catch (Exception e) { UpdateDebug(string.Format("UpdateMotorAddress.Exception.{0}", e.Message)); }
        }
        private void UpdatePassback(string msg)
        {
            try
            {
                if (this.passback && this.OnPassbackChange != null) this.OnPassbackChange(this, new StringEventArgs(msg));
            }
            catch (Exception e) { UpdateDebug(string.Format("UpdatePassback.Exception.{0}", e.Message)); }
        }
        private void UpdateHubName()
        {
            try
            {
                if (this.OnHubNameChange != null) this.OnHubNameChange(this, new StringEventArgs(this.name));
            }
            catch (Exception e) { UpdateDebug(string.Format("UpdateHubName.Exception.{0}", e.Message)); }
        }
        private void UpdateHubMAC()
        {
            try
            {
                if (this.OnHubMACChange != null) this.OnHubMACChange(this, new StringEventArgs(this.mac));
            }
            catch (Exception e) { UpdateDebug(string.Format("UpdateHubMAC.Exception.{0}", e.Message)); }
        }
        private void UpdateAll()
        {
            try
            {
                this.UpdateCommunicating();
                this.UpdateInitialized();
                this.UpdateMotorAddress(string.Empty);
                this.UpdateHubName();
                this.UpdateHubMAC();
            }
            catch (Exception e) { UpdateDebug(string.Format("UpdateAll.Exception.{0}", e.Message)); }
        }
        private void ComponentUtil_OnRegistrationFinished(object sender, EventArgs e)
        {
            // Runs for every registration finish that ComponentUtil raises, and attaches this
            // instance as listener to each component of its processor; before Configure, the
            // lookup uses processor id 0.
            List<Component> components = ComponentUtil.GetComponents(this.commandProcessor);

            this.Debug(string.Format("OnComponentRegistrationFinished: {0}", components.Count));
            // With no components registered, registration has still finished: GetInitialized then
            // counts the hub alone.
            if (components.Count > 0)
            {
                foreach (Component component in components)
                {
                    component.RegisterComponentListener(this);
                }
            }
            this.RegistrationFinished = true;
        }

        public void Dispose()
        {
            // Each teardown step has its own empty catch, so one failure does not stop the rest.
            // The order is link, queue, timers, components, then event handlers.
            try
            {
                this.Disconnect();
                this.transport.Dispose();
            }catch{}
            this.transport = null;

            try{
                this.comm.Stop();
                this.comm.Dispose();
            }catch{}
            this.comm = null;

            try{ StopReinitTimer(); }catch{}
            this.reinitTimer = null;
            try
            {
                StopGatherTimer();
            }
            catch { }
            this.gatherTimer = null;

            try
            {
                // Components registered under this processor id are disposed as well.
                List<Component> components = ComponentUtil.GetComponents(this.commandProcessor);
                foreach (Component component in components)
                {
                    component.Dispose();
                }
            }
            catch { }

            this.@lock = null;
            this.buffer = null;
            this.lastOut = null;
            this.lastIn = null;

            // REMOVE EVENT HANDLERS

            ComponentUtil.OnRegistrationFinished -= new EventHandler(ComponentUtil_OnRegistrationFinished);
            // Nulling the events drops all their subscribers at once.
            this.OnDebugChange = null;
            this.OnCommunicatingChange = null;
            this.OnInitializedChange = null;

            this.OnMotorAddressChange = null;
            this.OnPassbackChange = null;

            this.OnHubNameChange = null;
            this.OnHubMACChange = null;
            this.OnMotorIdReceived = null;
        }
    }
}
