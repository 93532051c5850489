/*
 * Represents one motor reached through a component listener: commands and status queries are built
 * by CommandBuilder and handed to the listener's queue, and replies come back through
 * ProcessResponse. ProcessResponse parses each reply, caches name, room, type, version, voltage,
 * position and rotation, and raises a change event per value. Initialization is a cascade: a name
 * reply, which is also the heartbeat reply, starts GetInitialized, and GetInitialized queries only
 * the values still missing; the initialized latch flips once every value is present and a reply
 * has been accepted. After MoveUp, MoveDown or SetPosition, a one-shot 1.5 s timer re-queries
 * position until a reply lands near the target or at an end stop, and Stop or Reset cancels it.
 * Three failures with no accepted reply between them trigger Reset, which clears all state and
 * republishes it, and forceInitialized suppresses polling, heartbeats, strike counting and timer
 * handling.
 */
using System;
using Crestron.SimplSharp;
using CCI_Library;

namespace DorraRix {
    /// <summary>
    /// Every request leaves through the registered listener and every reply enters through
    /// ProcessResponse, so until RegisterComponentListener is called the motor neither sends nor
    /// initializes.
    /// </summary>
    public class MotorComponent : Component {
        /// <summary>
        /// Compared with == in FailedResponse, and Reset puts the count back to 0, so each reset
        /// cycle needs exactly three strikes.
        /// </summary>
        private const ushort MAX_STRIKES = 3;               // number of missed communication attempts before reset
        /// <summary>
        /// Bounds for lastSetPosition; SetPosition sends the complement MAX_POSITION minus the
        /// value, so 0 and 100 swap on the wire.
        /// </summary>
        private const ushort MIN_POSITION = 0;
        private const ushort MAX_POSITION = 100;
        /// <summary>
        /// Rotation bounds; rotation is sent as stored, without the inversion applied to position.
        /// </summary>
        private const ushort MIN_ROTATION = 0;
        private const ushort MAX_ROTATION = 180;
        private const int POLL_TIME = 60000;                // 1 minute poll users
        /// <summary>
        /// Delay in milliseconds passed to CTimer; each tick builds a fresh timer with this same
        /// delay, so queries come about 1.5 s apart.
        /// </summary>
        private const int SET_POLL_TIME = 1500;              // 1.5 seconds poll time for set position polling

        /// <summary>
        /// Null until RegisterComponentListener; while null, debug output, enqueueing and
        /// GetInitialized do nothing.
        /// </summary>
        private IComponentListener listener;

        // component status
        private bool communicating;
        /// <summary>
        /// True while the queries from GetInitialized are outstanding; cleared by a position reply,
        /// by the unparsed position-query branch, by the initialized latch, and by a no-battery
        /// voltage reply.
        /// </summary>
        private bool initializing;
        /// <summary>
        /// A latch raised once in ProcessResponse when IsInitialized first returns true; only Reset
        /// and a no-battery voltage reply lower it again.
        /// </summary>
        private bool initialized;

        // component properties
        private ushort lastSetPosition;
        /// <summary>
        /// Targets are held here until SetPosition or SetRotation sends them; only the validated
        /// Set*Value methods change them, and Reset returns both to 0.
        /// </summary>
        private ushort lastSetRotation;

        // process safety
        private CCriticalSection @lock;

        // command operation
        private CTimer setPollTimer;

        // poll strikes
        private ushort strikeCount;
        /// <summary>
        /// When set, polling, heartbeats, strike counting and set-poll timer handling are skipped,
        /// and IsInitialized reports true as soon as communicating is set.
        /// </summary>
        private bool forceInitialized = false;

        /// <summary>
        /// Integer events carry a ushort: booleans pass through ToCrestronBool, and a null position
        /// or rotation is published as 0.
        /// </summary>
        public event IntegerCallback OnCommunicatingChange;
        public event IntegerCallback OnInitializedChange;
        public event IntegerCallback OnLastSetPositionChange;
        public event IntegerCallback OnLastSetRotationChange;
        public event IntegerCallback OnCurrentPositionChange;
        public event IntegerCallback OnCurrentRotationChange;
        /// <summary>
        /// String events publish an empty string for a null value; wifi strength and battery charge
        /// are not stored, so they come only from voltage replies or as UNKNOWN.
        /// </summary>
        public event StringCallback OnVersionChange;
        public event StringCallback OnTypeChange;
        public event StringCallback OnVoltageChange;
        public event StringCallback OnWifiStrengthChange;
        public event StringCallback OnBatteryChargeChange;
        public event StringCallback OnNameChange;
        public event StringCallback OnRoomChange;

        /// <summary>
        /// Null until the first position reply; IsInitialized needs both present, and Reset or a
        /// no-battery voltage reply sets them back to null.
        /// </summary>
        public ushort? currentPosition { get; private set; }
        public ushort? currentRotation { get; private set; }
        /// <summary>
        /// Null until the matching reply arrives; type and version are always set together by one
        /// type-version reply.
        /// </summary>
        public string version { get; private set; }
        public string type { get; private set; }
        public string voltage { get; private set; }
        public string name { get; private set; }
        public string room { get; private set; }

        /// <summary>
        /// Starts with no listener, an empty address and processor 0, so nothing useful can be sent
        /// until Configure and RegisterComponentListener run; an exception here is swallowed and
        /// leaves later fields at their language defaults.
        /// </summary>
        public MotorComponent() {
            try {
                listener = null;                            // component listener
                address = string.Empty;                     // address a string because it can be a number OR a device id

                commandProcessor = 0;                       // ui processor on which the motor is attached.

                // component status
                communicating = false;
                initializing = false;
                initialized = false;

                // component properties

                lastSetPosition = 0;
                lastSetRotation = 0;
                currentPosition = null;
                currentRotation = null;
                version = null;
                type = null;
                voltage = null;
                name = null;
                room = null;

                // synchronization
                @lock = new CCriticalSection();

                // command operations
                strikeCount = 0;
                setPollTimer = null;
            } catch (Exception) {
                // ignore
            }
        }

        /// <summary>
        /// A standardized method of printing component debug messages.
        /// </summary>
        /// <param name="msg">message to print</param>
        private void UpdateDebug(string msg) {
            // Prefixes the address so messages from several motors can be told apart; with no
            // listener the message is dropped.
            if (listener != null)
                listener.Debug(string.Format("MotorComponent[{0}][{1}]", address, msg));
        }

        /// <summary>
        /// Enqueues request for processing.
        /// Requests with priority 0 get pushed to the front of the queue and get processed immediately, typically for direct user feedback.
        /// Requests with priority 1 get enqueued and processed in order. FIFO
        /// </summary>
        /// <param name="request"></param>
        private void Enqueue(Request request) {
            // With no listener the request is discarded without any error or debug output.
            if (listener != null)
                listener.Enqueue(request);
        }

        /// <summary>
        /// Enqueues request with priority for processing.
        /// Requests with priority 0 get pushed to the front of the queue and get processed immediately, typically for direct user feedback.
        /// Requests with priority 1 get enqueued and processed in order. FIFO
        /// </summary>
        /// <param name="request"></param>
        /// <param name="priority"></param>
        private void Enqueue(Request request, ushort priority) {
            // In this class user commands use priority 0 and every status query uses priority 1.
            if (listener != null)
                listener.Enqueue(request, priority);
        }

        /// <summary>
        /// Poll method for the set timer, so only these two calls
        /// are being made during the set timer
        /// </summary>
        private void SetPoll() {
            // Queues only a position query at priority 1, skipping it while the listener reports
            // setup mode; the position reply, checked in ProcessMotorPositionRotationResponse, is
            // what ends the polling.
            try {
                if (!forceInitialized) {
                    if (listener != null && !listener.InSetupMode()) {
                        Request request = CommandBuilder.GetMotorPositionQuery(this, address);
                        Enqueue(request, 1);
                    }
                }
            } catch (Exception e) {
                UpdateDebug(string.Format("SetPoll.Exception.{0}", e.Message));
            }
        }

        // set poll timer
        private void StartSetPollTimer() {
            try {
                if (!forceInitialized) {
                    // A timer is created only when none exists, so repeated MoveUp or SetPosition
                    // calls neither stack timers nor push back the pending tick; this method runs
                    // without taking the lock.
                    if (setPollTimer == null) {
                        setPollTimer = new CTimer(SetPollTimerEvent, SET_POLL_TIME);
                    }
                }
            } catch (Exception e) {
                UpdateDebug(string.Format("StartSetPollTimer.Exception.{0}", e.Message));
            }
        }

        private void StopSetPollTimer() {
            try {
                // Held against a tick on the timer thread, which restarts the timer under the same
                // lock.
                @lock.Enter();
                // The timer is stopped and disposed before the field is nulled, and that null is
                // what SetPollTimerEvent checks to skip a tick that fires after the stop.
                if (!forceInitialized) {
                    if (setPollTimer != null) {
                        setPollTimer.Stop();
                        setPollTimer.Dispose();
                        setPollTimer = null;
                    }
                }
            } catch (Exception e) {
                UpdateDebug(string.Format("StopSetPollTimer.Exception.{0}", e.Message));
            } finally {
                @lock.Leave();
            }
        }

        /// <summary>
        /// Stop followed by Start always yields a new timer with the full 1.5 s delay; the tick
        /// calls this while still holding the lock.
        /// </summary>
        private void RestartSetPollTimer() {
            try {
                if (!forceInitialized) {
                    StopSetPollTimer();
                    StartSetPollTimer();
                }
            } catch (Exception e) {
                UpdateDebug(string.Format("RestartSetPollTimer.Exception.{0}", e.Message));
            }
        }

        /// <summary>
        /// The timer is one-shot. Each tick queues one position query and then replaces the timer,
        /// giving a query about every 1.5 s until a reply falls within the target band, or Stop or
        /// Reset ends it. A tick that finds the timer already stopped neither polls nor starts it
        /// again.
        /// </summary>
        private void SetPollTimerEvent(object sender) {
            try {
                @lock.Enter();
                // Testing setPollTimer under the lock means a tick racing Stop either finishes
                // before the stop or finds null and does nothing.
                if (!forceInitialized && setPollTimer != null) {
                    SetPoll();
                    RestartSetPollTimer();
                }
            } catch (Exception e) {
                UpdateDebug(string.Format("SetPollTimerEvent.Exception.{0}", e.Message));
            } finally {
                @lock.Leave();
            }
        }

        /// <summary>
        /// Primarily for console commands, to refresh the component.
        /// </summary>
        public void Refresh() {
            // Republishes cached values without sending any query; unlike UpdateAll it leaves out
            // communicating and initialized, and wifi and battery go out as UNKNOWN since they are
            // not cached.
            try {
                UpdateLastSetPosition();
                UpdateLastSetRotation();

                UpdateCurrentPosition();
                UpdateCurrentRotation();
                UpdateVersion();
                UpdateType();
                UpdateVoltage();
                UpdateWifiStrength(WifiSignalMap.UNKNOWN);
                UpdateBatteryCharge(BatteryChargeMap.UNKNOWN);
                UpdateName();
                UpdateRoom();
            } catch (Exception e) {
                UpdateDebug(string.Format("Refresh.Exception.{0}", e.Message));
            }
        }
        

        public ushort GetProcessorID() {
            return commandProcessor;
        }

        public string GetMotorAddress() {
            return address;
        }

        /// <summary>
        /// Configures the component with its parent ui processor and address.
        /// </summary>
        public void Configure(ushort commandProcessor, string address) {
            // Must run before any command, since every request is built from address; if
            // registration throws, the processor and address stay set but the exception is
            // swallowed.
            try {
                this.commandProcessor = commandProcessor;
                this.address = address;
                ComponentUtil.Register(this);
            } catch (Exception) {
                // ignore
            }
        }

        public void MoveUp() {
            try {
                UpdateDebug("MoveUp");
                // Priority 0 puts the move ahead of pending queries; the set-poll timer then
                // tracks travel until a position reply lands within two of lastSetPosition or at 0
                // or 100.
                Request request = CommandBuilder.GetMotorMoveUpCommand(this, address);
                Enqueue(request, 0);
                if (!forceInitialized) StartSetPollTimer();
            } catch (Exception e) {
                UpdateDebug(string.Format("MoveUp.Exception.{0}", e.Message));
            }
        }

        public void MoveDown() {
            try {
                UpdateDebug("MoveDown");
                // Same flow as MoveUp: the command goes to the front of the queue and position
                // polling starts if it is not already running.
                Request request = CommandBuilder.GetMotorMoveDownCommand(this, address);
                Enqueue(request, 0);
                if (!forceInitialized) StartSetPollTimer();
            } catch (Exception e) {
                UpdateDebug(string.Format("MoveDown.Exception.{0}", e.Message));
            }
        }

        /// <summary>
        /// No poll timer is started for a jog, so the new position only appears with a later Poll.
        /// </summary>
        public void JogUp() {
            try {
                UpdateDebug("JogUp");
                Request request = CommandBuilder.GetMotorJogUpCommand(this, address);
                Enqueue(request, 0);
            } catch (Exception e) {
                UpdateDebug(string.Format("JogUp.Exception.{0}", e.Message));
            }
        }

        public void JogDown() {
            try {
                UpdateDebug("JogDown");
                Request request = CommandBuilder.GetMotorJogDownCommand(this, address);
                Enqueue(request, 0);
            } catch (Exception e) {
                UpdateDebug(string.Format("JogDown.Exception.{0}", e.Message));
            }
        }

        /// <summary>
        /// Cancels position polling right after queueing the stop, without waiting for any reply;
        /// with forceInitialized set the timer is left alone.
        /// </summary>
        public void Stop() {
            try {
                UpdateDebug("Stop");
                Request request = CommandBuilder.GetMotorStopCommand(this, address);
                Enqueue(request, 0);
                if (!forceInitialized) StopSetPollTimer();
            } catch (Exception e) {
                UpdateDebug(string.Format("Stop.Exception.{0}", e.Message));
            }
        }

        /// <summary>
        /// Sends the stored target inverted, e.g. lastSetPosition 30 goes out as 100 - 30 = 70, 0
        /// as 100 and 100 as 0; call SetPositionValue first, as this only sends what is already
        /// stored.
        /// </summary>
        public void SetPosition() {
            try {
                if (lastSetPosition >= MIN_POSITION && lastSetPosition <= MAX_POSITION) {
                    UpdateDebug("SetPosition");
                    Request request = CommandBuilder.GetMotorSetPositionCommand(this, address, (ushort)(MAX_POSITION - lastSetPosition));
                    Enqueue(request, 0);
                    if (!forceInitialized) StartSetPollTimer();
                }
            } catch (Exception e) {
                UpdateDebug(string.Format("SetPosition.Exception.{0}", e.Message));
            }
        }

        /// <summary>
        /// Sends lastSetRotation unchanged, e.g. 90 goes out as 90, and starts no poll timer.
        /// </summary>
        public void SetRotation() {
            try {
                if (lastSetRotation >= MIN_ROTATION && lastSetRotation <= MAX_ROTATION) {
                    UpdateDebug("SetRotation");
                    Request request = CommandBuilder.GetMotorSetRotationCommand(this, address, lastSetRotation);
                    Enqueue(request, 0);
                }
            } catch (Exception e) {
                UpdateDebug(string.Format("SetRotation.Exception.{0}", e.Message));
            }
        }

        /// <summary>
        /// Values above 100 are dropped with no event; an accepted value is stored and published
        /// but reaches the motor only through SetPosition.
        /// </summary>
        public void SetPositionValue(ushort value) {
            try {
                if (value >= MIN_POSITION && value <= MAX_POSITION) {
                    UpdateDebug(String.Format("SetPositionValue: {0}", value));
                    lastSetPosition = value;
                    UpdateLastSetPosition();
                }
            } catch (Exception e) {
                UpdateDebug(String.Format("SetPositionValue.Exception.{0}", e.Message));
            }
        }

        /// <summary>
        /// Values above 180 are dropped with no event; an accepted value is sent only by a later
        /// SetRotation.
        /// </summary>
        public void SetRotationValue(ushort value) {
            try {
                if (value >= MIN_ROTATION && value <= MAX_ROTATION) {
                    UpdateDebug(String.Format("SetRotationValue: {0}", value));
                    lastSetRotation = value;
                    UpdateLastSetRotation();
                }
            } catch (Exception e) {
                UpdateDebug(String.Format("SetRotationValue.Exception.{0}", e.Message));
            }
        }

        /// <summary>
        /// The ushort from the caller is turned into a bool by FromCrestronBool; user commands are
        /// still queued whatever the state.
        /// </summary>
        public void SetForceInitialized(ushort state) {
            try {
                UpdateDebug(String.Format("SetForceInitialized = {0}", state));
                forceInitialized = CrestronSimplPlusHelper.FromCrestronBool(state);
            } catch (Exception e) {
                UpdateDebug(String.Format("SetForceInitialized.Exception.{0}", e.Message));
            }
        }

        /// <summary>
        /// Replaces any earlier listener; passing null turns debug, enqueueing and GetInitialized
        /// into no-ops.
        /// </summary>
        public override void RegisterComponentListener(IComponentListener requester) {
            listener = requester;
        }

        // special routine called when the processor is changed (e.g. from offline mode to online)
        public override void Reset() {
            // Stops polling first so no tick queries for the cleared state, then clears everything
            // including the user's targets and the strike count; UpdateAll then publishes the
            // cleared values, with wifi and battery as UNKNOWN.
            try {
                UpdateDebug("Reset");
                StopSetPollTimer();

                strikeCount = 0;

                communicating = false;
                initializing = false;
                initialized = false;

                lastSetPosition = 0;
                lastSetRotation = 0;
                currentPosition = null;
                currentRotation = null;
                version = null;
                type = null;
                voltage = null;
                name = null;
                room = null;

                UpdateAll();
            } catch (Exception e) {
                UpdateDebug(string.Format("Reset.Exception.{0}", e.Message));
            }
        }

        /// <summary>
        /// The heartbeat is a name query; its reply goes through ProcessMotorNameResponse and, once
        /// initialized, triggers Poll, so each answered heartbeat also refreshes voltage and
        /// position.
        /// </summary>
        public override void SendHeartbeat() {
            try {
                if (!forceInitialized) {
                    UpdateDebug("SendHeartbeat");
                    Request request = CommandBuilder.GetMotorNameQuery(this, address);
                    Enqueue(request, 1);
                }
            } catch (Exception e) {
                UpdateDebug(string.Format("SendHeartbeat.Exception.{0}", e.Message));
            }
        }

        /// <summary>
        /// Voltage is queued before position, both at priority 1, so they are handled in that order
        /// behind any earlier queries.
        /// </summary>
        public override void Poll() {
            try {
                if (!forceInitialized) {
                    Request request = null;
                    request = CommandBuilder.GetMotorVoltageQuery(this, address); Enqueue(request, 1);
                    request = CommandBuilder.GetMotorPositionQuery(this, address); Enqueue(request, 1);
                }
            } catch (Exception e) {
                UpdateDebug(string.Format("Poll.Exception.{0}", e.Message));
            }
        }

        /// <summary>
        /// Nothing is sent until the listener reports RegistrationFinished; initializing is set
        /// even when every value is already present and no query goes out.
        /// </summary>
        public override void GetInitialized() {
            try {
                UpdateDebug("GetInitialized");
                if (listener == null) return;
                if (listener.RegistrationFinished) {
                    initializing = true;

                    Request request = null;
                    if (string.IsNullOrEmpty(name)) { UpdateDebug("Query Motor Name"); request = CommandBuilder.GetMotorNameQuery(this, address); Enqueue(request, 1); }
                    if (string.IsNullOrEmpty(room)) { UpdateDebug("Query Room"); request = CommandBuilder.GetMotorRoomQuery(this, address); Enqueue(request, 1); }
                    // Type and version share one query, as do position and rotation below, so if
                    // either half is missing the shared query is sent again.
                    if (string.IsNullOrEmpty(version) || string.IsNullOrEmpty(type)) { UpdateDebug("Query Version"); request = CommandBuilder.GetMotorTypeVersionQuery(this, address); Enqueue(request, 1); }
                    if (string.IsNullOrEmpty(voltage)) { UpdateDebug("Query Voltage"); request = CommandBuilder.GetMotorVoltageQuery(this, address); Enqueue(request, 1); }
                    if (currentPosition == null || currentRotation == null) { UpdateDebug("Query Position"); request = CommandBuilder.GetMotorPositionQuery(this, address); Enqueue(request, 1); }
                }
            } catch (Exception e) {
                UpdateDebug(string.Format("GetInitialized.Exception.{0}", e.Message));
            }
        }

        public override bool IsCommunicating() {
            return communicating;
        }

        public override bool IsInitializing() {
            return initializing;
        }

        /// <summary>
        /// Computed on each call, unlike the initialized latch: communicating is required first,
        /// forceInitialized then short-circuits, and otherwise all seven cached values must be
        /// present, with empty strings counting as missing.
        /// </summary>
        public override bool IsInitialized() {
            if (!communicating) return false;

            if (forceInitialized) return true;

            if (!String.IsNullOrEmpty(name))
                if (!String.IsNullOrEmpty(room))
                    if (!String.IsNullOrEmpty(type))
                        if (currentRotation != null)
                            if (currentPosition != null)
                                if (!String.IsNullOrEmpty(voltage))
                                    if (!String.IsNullOrEmpty(version))
                                        return true;
            return false;
        }

        /// <summary>
        /// Keeping track of strikes / no responses from the processor -> a timeout situation.
        /// </summary>
        public override void FailedResponse() {
            try {
                UpdateDebug("FailedResponse");
                // ProcessResponse clears strikeCount on any accepted reply, so Reset needs three
                // failures with no good reply between them: fail, fail, good, fail leaves the
                // count at 1.
                if (!forceInitialized) {
                    strikeCount++;

                    // out of strikes!
                    if (strikeCount == MAX_STRIKES) {
                        Reset();
                    }
                }
            } catch (Exception e) {
                UpdateDebug(string.Format("FailedResponse.Exception.{0}", e.Message));
            }
        }

        /// <summary>
        /// Response to a successful Request.
        /// There always is a request that preceeded a response. This means that we always know what request was sent when we parse the response.
        /// </summary>
        /// <param name="request"></param>
        /// <param name="response"></param>
        public override void ProcessResponse(Request request, Response response) {
            try {
                // Replies whose message does not contain this motor's address are ignored
                // entirely, so they change neither strikes nor state.
                if (response != null && (response.message.Contains(address))) {
                    UpdateDebug(String.Format("ProcessResponse: {0}", response.message));

                    // The request is used only for the unparsed-position fallback below; every
                    // other branch works from the parsed reply type.
                    Response parsedResponse = ResponseParser.ParseMotor(address, response);

                    // A not-present reply counts one more strike through FailedResponse; any other
                    // reply carrying this address clears the count.
                    if (parsedResponse is ResponseMotorNotPresent) {
                        FailedResponse();
                    }
                    else {
                        strikeCount = 0;

                        // IsInitialized here still sees communicating as it was before this reply,
                        // so the very first accepted reply never triggers Poll.
                        if (parsedResponse is ResponseMotorName) {
                            ProcessMotorNameResponse((ResponseMotorName)parsedResponse);
                            if (IsInitialized())
                                Poll();
                        }
                        else if (parsedResponse is ResponseMotorRoom) ProcessMotorRoomResponse((ResponseMotorRoom)parsedResponse);
                        else if (parsedResponse is ResponseMotorTypeVersion) ProcessMotorTypeVersionResponse((ResponseMotorTypeVersion)parsedResponse);
                        else if (parsedResponse is ResponseMotorVoltage) ProcessMotorVoltageResponse((ResponseMotorVoltage)parsedResponse);
                        else if (parsedResponse is ResponseMotorPositionRotation) ProcessMotorPositionRotationResponse((ResponseMotorPositionRotation)parsedResponse);

                        else if (request != null && request.message.Equals(CommandBuilder.GetMotorPositionQuery(this, address).message)) {
                            initializing = false;
                            // just in case the timer keeps spinning...
                            StopSetPollTimer();
                        }

                        // Raised only on the false-to-true change, so subscribers get one event
                        // per connection rather than one per reply.
                        if (!communicating) {
                            communicating = true;
                            UpdateCommunicating();
                        }
                        
                        // The latch fires its event once; later replies skip this until Reset or a
                        // no-battery voltage reply clears initialized.
                        if (!initialized && IsInitialized()) {
                            initializing = false;
                            initialized = true;
                            UpdateInitialized();
                        }
                    }
                }
            } catch (Exception e) {
                UpdateDebug(string.Format("ProcessResponse.Exception.{0}", e.Message));
            }
        }

        /// <summary>
        /// Every name reply, heartbeat replies included, can start GetInitialized; the initializing
        /// guard keeps a second batch of queries from being queued while the first is still
        /// outstanding.
        /// </summary>
        private void ProcessMotorNameResponse(ResponseMotorName response) {
            try {
                UpdateDebug(String.Format("ProcessMotorNameResponse"));

                if (response != null) {
                    name = response.GetName();
                    UpdateName();

                    // cascade only when we're partially initialized, but not finished
                    if (!initializing && !IsInitialized())
                        GetInitialized();
                }
            } catch (Exception e) {
                UpdateDebug(String.Format("ProcessMotorNameResponse.Exception.{0}", e.Message));
            }
        }

        private void ProcessMotorRoomResponse(ResponseMotorRoom response) {
            try {
                UpdateDebug(String.Format("ProcessMotorRoomResponse"));
                if (response != null) {
                    room = response.GetRoom();
                    UpdateRoom();
                }
            } catch (Exception e) {
                UpdateDebug(String.Format("ProcessMotorRoomResponse.Exception.{0}", e.Message));
            }
        }

        private void ProcessMotorTypeVersionResponse(ResponseMotorTypeVersion response) {
            try {

                UpdateDebug(String.Format("ProcessMotorTypeVersionResponse: {0} | {1} | {2}", response.message, response.GetMotorType().outputCmd, response.GetVersion()));

                if (response != null) {
                    // type is stored as the outputCmd string of the parsed motor type, and that
                    // string is what IsInitialized checks for emptiness.
                    type = response.GetMotorType().outputCmd;
                    version = response.GetVersion();

                    UpdateType();
                    UpdateVersion();
                }
            } catch (Exception e) {
                UpdateDebug(String.Format("ProcessMotorTypeVersionResponse.Exception.{0}", e.Message));
            }
        }

        private void ProcessMotorVoltageResponse(ResponseMotorVoltage response) {
            try {
                UpdateDebug(String.Format("ProcessMotorVoltageResponse"));

                if (response != null) {
                    // Voltage is stored with a V suffix, e.g. a value of 12 becomes "12V", so it
                    // is never empty once a voltage reply arrives.
                    voltage = String.Format("{0}V", response.GetVoltageValue().ToString());
                    UpdateVoltage();
                    // Wifi and battery are published straight from the reply and not cached, which
                    // is why Refresh and UpdateAll can only send UNKNOWN.
                    UpdateWifiStrength(response.GetWifiStrength());
                    UpdateBatteryCharge(response.GetBatteryCharge());
                    // A no-battery reply keeps the voltage but drops the latch and clears position
                    // and rotation, published as 0; IsInitialized then stays false until a new
                    // position reply, so ProcessResponse cannot re-latch on this same reply.
                    if ((object)response is ResponseMotorNoBattery && !forceInitialized) {
                        initializing = false;
                        initialized = false;
                        UpdateInitialized();
                        currentPosition = null;
                        UpdateCurrentPosition();
                        currentRotation = null;
                        UpdateCurrentRotation();
                    }
                }
            } catch (Exception e) {
                UpdateDebug(String.Format("ProcessMotorVoltageResponse.Exception.{0}", e.Message));
            }
        }

        private void ProcessMotorPositionRotationResponse(ResponseMotorPositionRotation response) {
            try {
                UpdateDebug(String.Format("ProcessMotorPositionRotationResponse"));

                if (response != null) {
                    currentPosition = response.GetPosition();
                    UpdateCurrentPosition();
                    currentRotation = response.GetRotation();
                    UpdateCurrentRotation();

                    // Target band of plus or minus 2 clamped to 0..100: lastSetPosition 30 gives
                    // 28..32, 1 gives 0..3, and 99 gives 97..100.
                    ushort checkMinPosition = (lastSetPosition >= 2) ? (ushort)(lastSetPosition - 2) : (ushort)0;
                    ushort checkMaxPosition = (lastSetPosition <= 98) ? (ushort)(lastSetPosition + 2) : (ushort)100;
                    // A reply inside the band or at either end stop ends the set polling; any
                    // other reply leaves the timer ticking.
                    if ((currentPosition >= checkMinPosition && currentPosition <= checkMaxPosition)
                        || currentPosition == 0 || currentPosition == 100)
                        StopSetPollTimer();
                    // Any position reply ends initializing, even if other initialization queries
                    // are still pending.
                    initializing = false;
                }
            } catch (Exception e) {
                UpdateDebug(String.Format("ProcessMotorPositionRotationResponse.Exception.{0}", e.Message));
            }
        }

        // invoke the communicating change event
        private void UpdateCommunicating() {
            // Publishes the current flag as a ushort through ToCrestronBool; ProcessResponse calls
            // it only on a change, while UpdateAll calls it regardless.
            try {
                // invoke the change event
                if (OnCommunicatingChange != null)
                    OnCommunicatingChange(this, new IntegerEventArgs(CrestronSimplPlusHelper.ToCrestronBool(communicating)));
            } catch (Exception e) {
                UpdateDebug(string.Format("UpdateCommunicating.Exception.{0}", e.Message));
            }
        }

        // invoke the initialized change event
        private void UpdateInitialized() {
            // Publishes the latch itself, not a fresh IsInitialized result.
            try {
                // invoke the change event
                if (OnInitializedChange != null)
                    OnInitializedChange(this, new IntegerEventArgs(CrestronSimplPlusHelper.ToCrestronBool(initialized)));
            } catch (Exception e) {
                UpdateDebug(string.Format("UpdateInitialized.Exception.{0}", e.Message));
            }
        }

        // invoke the LastSetPosition change event
        private void UpdateLastSetPosition() {
            // Called on every accepted SetPositionValue, even when the value equals the one
            // already stored.
            try {
                // invoke the change event for lastSetPosition
                if (OnLastSetPositionChange != null)
                    OnLastSetPositionChange(this, new IntegerEventArgs(lastSetPosition));
            } catch (Exception e) {
                UpdateDebug(string.Format("UpdateLastSetPosition.Exception.{0}", e.Message));
            }
        }

        // invoke the LastSetRotation change event
        private void UpdateLastSetRotation() {
            try {
                // invoke the change event for lastSetRotation
                if (OnLastSetRotationChange != null)
                    OnLastSetRotationChange(this, new IntegerEventArgs(lastSetRotation));
            } catch (Exception e) {
                UpdateDebug(string.Format("UpdateLastSetRotation.Exception.{0}", e.Message));
            }
        }

        // invoke the current position change event
        private void UpdateCurrentPosition() {
            // A null position is published as 0, so subscribers see the same value for unknown and
            // for position 0.
            try {
                // invoke the change event for current position
                if (OnCurrentPositionChange != null)
                    OnCurrentPositionChange(this, new IntegerEventArgs(currentPosition != null ? (ushort)currentPosition : (ushort)0));
            } catch (Exception e) {
                UpdateDebug(string.Format("UpdateCurrentPosition.Exception.{0}", e.Message));
            }
        }

        // invoke the current rotation change event
        private void UpdateCurrentRotation() {
            // A null rotation is likewise published as 0.
            try {
                // invoke the change event for current rotation
                if (OnCurrentRotationChange != null)
                    OnCurrentRotationChange(this, new IntegerEventArgs(currentRotation != null ? (ushort)currentRotation : (ushort)0));
            } catch (Exception e) {
                UpdateDebug(string.Format("UpdateCurrentRotation.Exception.{0}", e.Message));
            }
        }

        // invoke the version change event
        private void UpdateVersion() {
            // A null version is published as an empty string, as are the other cached strings
            // below.
            try {
                // invoke the change event for version 
                if (OnVersionChange != null)
                    OnVersionChange(this, new StringEventArgs(version != null ? version : string.Empty));
            } catch (Exception e) {
                UpdateDebug(string.Format("UpdateVersion.Exception.{0}", e.Message));
            }
        }

        // invoke the type change event
        private void UpdateType() {
            try {
                // invoke the change event for type
                if (OnTypeChange != null)
                    OnTypeChange(this, new StringEventArgs(type != null ? type : string.Empty));
            } catch (Exception e) {
                UpdateDebug(string.Format("UpdateType.Exception.{0}", e.Message));
            }
        }

        // invoke the voltage change event
        private void UpdateVoltage() {
            try {
                // invoke the change event for voltage
                if (OnVoltageChange != null)
                    OnVoltageChange(this, new StringEventArgs(voltage != null ? voltage : string.Empty));
            } catch (Exception e) {
                UpdateDebug(string.Format("UpdateVoltage.Exception.{0}", e.Message));
            }
        }

        // invoke the wifi strength change event
        private void UpdateWifiStrength(WifiSignalMap wifiStrength) {
            // Takes the value as an argument because wifi strength is not stored; subscribers
            // receive the map entry's name string.
            try {
                // invoke the change event for wifi strength
                if (OnWifiStrengthChange != null)
                    OnWifiStrengthChange(this, new StringEventArgs(wifiStrength.name));
            } catch (Exception e) {
                UpdateDebug(string.Format("UpdateWifiStrength.Exception.{0}", e.Message));
            }
        }

        // invoke the battery charge change event
        private void UpdateBatteryCharge(BatteryChargeMap batteryCharge) {
            // Same pattern as wifi: battery charge is passed in, not cached, and published by its
            // name string.
            try {
                // invoke the change event for battery charge 
                if (OnBatteryChargeChange != null)
                    OnBatteryChargeChange(this, new StringEventArgs(batteryCharge.name));
            } catch (Exception e) {
                UpdateDebug(string.Format("UpdateBatteryCharge.Exception.{0}", e.Message));
            }
        }

        // invoke the name change event
        private void UpdateName() {
            try {
                // invoke the change event for name 
                if (OnNameChange != null)
                    OnNameChange(this, new StringEventArgs(name != null ? name : string.Empty));
            } catch (Exception e) {
                UpdateDebug(string.Format("UpdateName.Exception.{0}", e.Message));
            }
        }

        // invoke the room change event
        private void UpdateRoom() {
            try {
                // invoke the change event for room 
                if (OnRoomChange != null)
                    OnRoomChange(this, new StringEventArgs(room != null ? room : string.Empty));
            } catch (Exception e) {
                UpdateDebug(string.Format("UpdateRoom.Exception.{0}", e.Message));
            }
        }

        // invoke all change events
        private void UpdateAll() {
            // Publishes every value, including communicating and initialized, unlike Refresh;
            // Reset relies on it to push the cleared state.
            try {
                UpdateCommunicating();
                UpdateInitialized();
                UpdateLastSetPosition();
                UpdateLastSetRotation();
                UpdateCurrentPosition();
                UpdateCurrentRotation();
                UpdateVersion();
                UpdateType();
                UpdateVoltage();
                UpdateWifiStrength(WifiSignalMap.UNKNOWN);
                UpdateBatteryCharge(BatteryChargeMap.UNKNOWN);
                UpdateName();
                UpdateRoom();
            } catch (Exception e) {
                UpdateDebug(string.Format("UpdateAll.Exception.{0}", e.Message));
            }
        }

        public override void Dispose() {
            // Unregisters first, then stops the timer without taking the lock, and finally drops
            // every event subscriber so no later reply or tick can reach them.
            ComponentUtil.Unregister(this);

            if (setPollTimer != null) {
                setPollTimer.Stop();
                setPollTimer.Dispose();
                setPollTimer = null;
            }

            OnCommunicatingChange = null;
            OnInitializedChange = null;
            OnLastSetPositionChange = null;
            OnLastSetRotationChange = null;
            OnCurrentPositionChange = null;
            OnCurrentRotationChange = null;
            OnVersionChange = null;
            OnTypeChange = null;
            OnVoltageChange = null;
            OnWifiStrengthChange = null;
            OnBatteryChargeChange = null;
            OnNameChange = null;
            OnRoomChange = null;
        }
    }
}
