/*
 * Bridges one motor component to a Crestron Home extension device. It subscribes to the
 * component's change events and mirrors them into a tile status and a panel of buttons, sliders
 * and text displays. In the other direction, it turns UI commands, slider property writes and
 * programmable operations into component calls. The constructor wires the events, marks the device
 * connected, builds the UI and only then asks the component to refresh, so the first reports land
 * in controls that already exist. Position is inverted at both edges: the UI percentage is 100
 * minus the component's value, both when reporting and when commanding. Dispose detaches the
 * handlers, disposes the component, then tears the UI down.
 */
using CCI.CrestronHome.ExtensionDrivers.UIBuilder;
using CCI.CrestronHome.ExtensionDrivers.UIBuilder.ExtensionUI;
using CCI.CrestronHome.ExtensionDrivers.UIBuilder.Icons;
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;
using Crestron.RAD.Common.Transports;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using System;
using DorraRix;

namespace Crestron.RAD.DeviceTypes.RaltelioAutomate.Motor
{
    /// <summary>
    /// Takes ownership of the motor component passed to its constructor. The component is disposed
    /// by this class's Dispose, so the caller must not reuse it afterwards.
    /// </summary>
    public class RaltelioAutomateMotor : AExtensionDevice, ICloudConnected, ISerial, IDisposable, IExtensionDeviceUIListener
    {
        #region Devices

        /// <summary>
        /// Set once by the constructor and never replaced. Every operation and command path tests
        /// it for null before calling into it.
        /// </summary>
        private MotorComponent component = null;

        #endregion

        #region Variables

        /// <summary>
        /// Last reported position on the UI scale, already inverted. It is cached so the tile can
        /// show it again when the device comes back online. It stays 0 until the first position
        /// report arrives.
        /// </summary>
        private ushort currentPosition = 0;

        #endregion

        #region ExtensionDeviceUI
        /// <summary>
        /// The UI tree built by CreateUIDefinitions. The definition holds the main layout, which
        /// holds one control group containing the subheader, two button groups, two sliders and
        /// three text displays. Each field stays null until created and is set back to null when
        /// destroyed.
        /// </summary>
        private ExtensionDeviceUIDefinition UIDefinition = null;
        private ExtensionDeviceLayout mainLayout = null;
        private ExtensionDeviceControlGroup controlGroup = null;
        private ExtensionDeviceSubHeader motorSubheader = null;
        private ExtensionDeviceButtonGroup moveGroup = null;
        private ExtensionDeviceButton moveOpenButton = null;
        private ExtensionDeviceButton moveStopButton = null;
        private ExtensionDeviceButton moveCloseButton = null;
        private ExtensionDeviceButtonGroup jogGroup = null;
        private ExtensionDeviceButton jogOpenButton = null;
        private ExtensionDeviceButton jogCloseButton = null;
        private ExtensionDeviceSegmentedSlider<ushort> positionSlider = null;
        private ExtensionDeviceSegmentedSlider<ushort> rotationSlider = null;
        private ExtensionDeviceTextDisplay statusText = null;
        private ExtensionDeviceTextDisplay wifiBatteryText = null;
        private ExtensionDeviceTextDisplay informationText = null;
        #endregion


        #region Constructor, Destructor

        /// <summary>
        /// Raltelio Acmeda Motor Constructor
        /// </summary>
        public RaltelioAutomateMotor(MotorComponent motorComponent)
        {
            // Set motor component
            component = motorComponent;

            // Set up events
            component.OnInitializedChange += Component_OnInitializedChange;
            // Every handler is attached before the UI is built and before Refresh is called below,
            // so any change the refresh raises already has a subscriber and, unless UI creation
            // failed, controls to write into.
            component.OnNameChange += Component_OnNameChange;
            component.OnVersionChange += Component_OnVersionChange;
            component.OnTypeChange += Component_OnTypeChange;
            component.OnVoltageChange += Component_OnVoltageChange;
            component.OnWifiStrengthChange += Component_OnWifiStrengthChange;
            component.OnBatteryChargeChange += Component_OnBatteryChargeChange;
            component.OnCurrentPositionChange += Component_OnCurrentPositionChange;
            component.OnCurrentRotationChange += Component_OnCurrentRotationChange;

            // The device is marked connected before its UI is built and before any initialization
            // report, so the tile starts at the position. If a report later says offline,
            // Component_OnInitializedChange flips the state and the tile shows offline.
            Connected = true;

            // Device UI
            CreateUIDefinitions();

            // Initialize Motor
            this.component.Refresh();
        }

        /// <summary>
        /// Removes the same nine handlers the constructor added, then disposes the owned component.
        /// </summary>
        public override void Dispose()
        {
            // Unsubscribe from the component events
            if (component != null)
            {
                component.OnInitializedChange -= Component_OnInitializedChange;
                component.OnNameChange -= Component_OnNameChange;
                component.OnVersionChange -= Component_OnVersionChange;
                component.OnTypeChange -= Component_OnTypeChange;
                component.OnWifiStrengthChange -= Component_OnWifiStrengthChange;
                component.OnBatteryChargeChange -= Component_OnBatteryChargeChange;
                component.OnVoltageChange -= Component_OnVoltageChange;
                component.OnCurrentPositionChange -= Component_OnCurrentPositionChange;
                component.OnCurrentRotationChange -= Component_OnCurrentRotationChange;

                // dispose of it
                component.Dispose();
            }

            // The UI is torn down only after the handlers are detached, because those handlers
            // write into these controls.
            DestroyUIDefinitions();

            // The base device is disposed last, after everything built on top of it.
            base.Dispose();
        }

        #endregion

        #region Component Events

        private void Component_OnInitializedChange(object sender, IntegerEventArgs args)
        {
            // Any positive payload means online, and zero or a negative payload means offline.
            bool IsOnline = args.payload > 0;
            Log($"Motor.OnInitializeChange Args: {component.address} | {args.payload}");

            // Only a change of state is acted on, so repeated reports of the same state leave the
            // tile untouched. Example: while connected, a payload of 0 sets Connected to false and
            // the tile to ^Offline. A later payload of 1 restores the cached position, such as
            // 75%.
            if (IsOnline != Connected)
            {
                if (EnableLogging) Log($"Motor.OnInitializeChange: {component.address} | {IsOnline}");
                Connected = IsOnline;

                if (UIDefinition != null)
                    UIDefinition.Tile.Status = Connected ? $"{currentPosition}%" : "^Offline";
            }
        }
        
        private void Component_OnNameChange(object sender, StringEventArgs args)
        {
            if (EnableLogging) Log($"Motor.OnNameChange: {component.address} | {args.payload}");
            // The subheader starts blank, and a name report is the only thing that fills it.
            if (motorSubheader != null) motorSubheader.Label = args.payload;
        }

        private void Component_OnVersionChange(object sender, StringEventArgs args)
        {
            if (EnableLogging) Log($"Motor.OnVersionChange: {component.address} | {args.payload}");
            // Version, type and voltage each own one line of the information display, replacing
            // its UNKNOWN placeholder.
            if (informationText != null) informationText.Line1Label = $"VERSION: {args.payload}";
        }

        private void Component_OnTypeChange(object sender, StringEventArgs args)
        {
            if (EnableLogging) Log($"Motor.OnTypeChange: {component.address} | {args.payload}");
            if (informationText != null) informationText.Line2Label = $"TYPE: {args.payload}";
        }

        private void Component_OnVoltageChange(object sender, StringEventArgs args)
        {
            if (EnableLogging) Log($"Motor.OnVoltageChange: {component.address} | {args.payload}");
            if (informationText != null) informationText.Line3Label = $"VOLTAGE: {args.payload}";
        }
        
        private void Component_OnWifiStrengthChange(object sender, StringEventArgs args)
        {
            if (EnableLogging) Log($"Motor.OnWifiStrengthChange: {component.address} | {args.payload}");
            // Upper-cased to match the capitalised label prefix and placeholder used on this
            // display.
            if (wifiBatteryText != null) wifiBatteryText.Line1Label = $"WI-FI SIGNAL: {args.payload.ToUpper()}";
        }

        private void Component_OnBatteryChargeChange(object sender, StringEventArgs args)
        {
            if (EnableLogging) Log($"Motor.OnBatteryChargeChange: {component.address} | {args.payload}");
            if (wifiBatteryText != null) wifiBatteryText.Line2Label = $"BATTERY CHARGE: {args.payload.ToUpper()}";
        }

        private void Component_OnCurrentPositionChange(object sender, IntegerEventArgs args)
        {
            if (EnableLogging) Log($"Motor.OnPositionChange: {component.address} | {args.payload}");
            // A cleared position (after a Reset or a no-battery reply) is no report: the tile keeps
            // ^Offline and the last position is kept for when the motor comes back.
            if (component.currentPosition == null) return;
            // The component counts the other way from the UI. A payload of 30 is cached and shown
            // as 70%. The ushort cast relies on the payload lying within 0–100.
            this.currentPosition = (ushort)(100-args.payload);
            // The tile, the status line and the slider are all set from the same cached value so
            // they agree.
            if (UIDefinition != null) UIDefinition.Tile.Status = $"{currentPosition}%";
            if (statusText != null) statusText.Line1Label = $"POSITION: {currentPosition}%";
            if (positionSlider != null) positionSlider.Value = currentPosition;
        }

        private void Component_OnCurrentRotationChange(object sender, IntegerEventArgs args)
        {
            if (EnableLogging) Log($"Motor.OnRotationChange: {component.address} | {args.payload}");
            // Rotation is shown and fed to the slider as reported, with no inversion, unlike
            // position.
            if (statusText != null) statusText.Line2Label = $"ROTATION: {args.payload}°";
            if (rotationSlider != null) rotationSlider.Value = args.payload;
        }
        #endregion

        #region Device UI

        private void CreateUIDefinitions()
        {
            // Any exception is swallowed. Controls not yet created stay null, which is why the
            // event handlers and DestroyUIDefinitions test each field before use.
            try
            {
                this.UIDefinition = new ExtensionDeviceUIDefinition(this);
                this.UIDefinition.Tile.Icon = ExtensionDeviceIcon.ShadesSemiOpen;
                // The constructor has already set Connected to true when it calls this, so the
                // tile starts at 0% until a position report arrives.
                this.UIDefinition.Tile.Status = Connected ? $"{currentPosition}%" : "^Offline";

                this.mainLayout = new ExtensionDeviceLayout(this, "main", ExtensionDeviceBoolean.True);
                this.UIDefinition.Layouts.Add(mainLayout);

                this.controlGroup = new ExtensionDeviceControlGroup(this, "controlGroup");
                this.mainLayout.Controls.Add(controlGroup);

                this.motorSubheader = new ExtensionDeviceSubHeader(this, "motorSubheader");
                this.motorSubheader.Label = "";
                this.controlGroup.Controls.Add(this.motorSubheader);

                this.moveGroup = new ExtensionDeviceButtonGroup(this, "moveGroup");
                this.controlGroup.Controls.Add(this.moveGroup);

                // The control ids given here are the command names DoCommand switches on, so
                // renaming a control needs the matching case changed there.
                this.moveOpenButton = new ExtensionDeviceButton(this, "moveOpenButton");
                this.moveOpenButton.Label = "^MoveOpen";
                this.moveOpenButton.Icon = ExtensionDeviceIcon.DrapesOpen;
                this.moveGroup.Controls.Add(this.moveOpenButton);

                this.moveStopButton = new ExtensionDeviceButton(this, "moveStopButton");
                this.moveStopButton.Label = "^MoveStop";
                this.moveStopButton.Icon = ExtensionDeviceIcon.Stop;
                this.moveGroup.Controls.Add(this.moveStopButton);

                this.moveCloseButton = new ExtensionDeviceButton(this, "moveCloseButton");
                this.moveCloseButton.Label = "^MoveClose";
                this.moveCloseButton.Icon = ExtensionDeviceIcon.DrapesClose;
                this.moveGroup.Controls.Add(this.moveCloseButton);

                this.jogGroup = new ExtensionDeviceButtonGroup(this, "jogGroup");
                this.controlGroup.Controls.Add(this.jogGroup);

                this.jogOpenButton = new ExtensionDeviceButton(this, "jogOpenButton");
                this.jogOpenButton.Label = "^JogOpen";
                this.jogOpenButton.Icon = ExtensionDeviceIcon.DrapesOpen;
                this.jogGroup.Controls.Add(this.jogOpenButton);

                this.jogCloseButton = new ExtensionDeviceButton(this, "jogCloseButton");
                this.jogCloseButton.Label = "^JogClose";
                this.jogCloseButton.Icon = ExtensionDeviceIcon.DrapesClose;
                this.jogGroup.Controls.Add(this.jogCloseButton);

                // The id posSlider also forms the property key posSlider_value handled in
                // SetDriverPropertyValue. The 0–100 range is what keeps 100 minus the value in
                // range.
                this.positionSlider = new ExtensionDeviceSegmentedSlider<ushort>(this, "posSlider", DevicePropertyType.UShort, 0, 100, 1);
                positionSlider.Label = "^PosControl";
                this.controlGroup.Controls.Add(this.positionSlider);

                // Rotation uses its own 0–180 range in steps of 1, matching the bounds declared on
                // GoToRotation.
                this.rotationSlider = new ExtensionDeviceSegmentedSlider<ushort>(this, "rotSlider", DevicePropertyType.UShort, 0, 180, 1);
                rotationSlider.Label = "^RotControl";
                this.controlGroup.Controls.Add(this.rotationSlider);

                // The three text displays start with UNKNOWN placeholders that the component event
                // handlers overwrite line by line.
                this.statusText = new ExtensionDeviceTextDisplay(this, "statusText");
                this.statusText.Title = "^StatusHeader";
                this.statusText.Line1Label = $"POSITION: UNKNOWN";
                this.statusText.Line2Label = $"ROTATION: UNKNOWN";
                this.controlGroup.Controls.Add(this.statusText);

                this.wifiBatteryText = new ExtensionDeviceTextDisplay(this, "wifiBatteryText");
                this.wifiBatteryText.Title = "^WifiBatteryHeader";
                this.wifiBatteryText.Line1Label = $"WI-FI SIGNAL: UNKNOWN";
                this.wifiBatteryText.Line2Label = $"BATTERY CHARGE: UNKNOWN";
                this.controlGroup.Controls.Add(this.wifiBatteryText);

                this.informationText = new ExtensionDeviceTextDisplay(this, "infoText");
                this.informationText.Title = "^InfoHeader";
                this.informationText.Line1Label = $"VERSION: UNKNOWN";
                this.informationText.Line2Label = $"TYPE: UNKNOWN";
                this.informationText.Line3Label = $"VOLTAGE: UNKNOWN";
                this.controlGroup.Controls.Add(this.informationText);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Disposes leaf controls before the groups holding them, and the definition last. Each
        /// field is set to null, so a second call does nothing and the handlers' null checks skip
        /// controls that are gone.
        /// </summary>
        private void DestroyUIDefinitions()
        {
            if (this.motorSubheader != null)
            {
                this.motorSubheader.Dispose();
                this.motorSubheader = null;
            }

            if (this.moveOpenButton != null)
            {
                this.moveOpenButton.Dispose();
                this.moveOpenButton = null;
            }

            if (this.moveStopButton != null)
            {
                this.moveStopButton.Dispose();
                this.moveStopButton = null;
            }

            if (this.moveCloseButton != null)
            {
                this.moveCloseButton.Dispose();
                this.moveCloseButton = null;
            }

            if (this.moveGroup != null)
            {
                this.moveGroup.Dispose();
                this.moveGroup = null;
            }

            if (this.jogOpenButton != null)
            {
                this.jogOpenButton.Dispose();
                this.jogOpenButton = null;
            }

            if (this.jogCloseButton != null)
            {
                this.jogCloseButton.Dispose();
                this.jogCloseButton = null;
            }

            if (this.jogGroup != null)
            {
                this.jogGroup.Dispose();
                this.jogGroup = null;
            }

            if (this.positionSlider != null)
            {
                this.positionSlider.Dispose();
                this.positionSlider = null;
            }

            if (this.rotationSlider != null)
            {
                this.rotationSlider.Dispose();
                this.rotationSlider = null;
            }

            if (this.statusText != null)
            {
                this.statusText.Dispose();
                this.statusText = null;
            }

            if (this.wifiBatteryText != null)
            {
                this.wifiBatteryText.Dispose();
                this.wifiBatteryText = null;
            }

            if (this.informationText != null)
            {
                this.informationText.Dispose();
                this.informationText = null;
            }

            if (this.controlGroup != null)
            {
                this.controlGroup.Dispose();
                this.controlGroup = null;
            }

            if (this.mainLayout != null)
            {
                this.mainLayout.Dispose();
                this.mainLayout = null;
            }

            if (this.UIDefinition != null)
            {
                this.UIDefinition.Dispose();
                this.UIDefinition = null;
            }
        }

        #endregion

        #region operations

        #region control

        [ProgrammableOperation("^Go To Position")]
        private void GoToPosition([Display("^Position"), Unit(Unit.Percentage), Min(0), Max(100)] int percentage)
        {
            // Converts the UI percentage to the component's scale, so 25 becomes 75. The declared
            // bounds of 0–100 keep the result within the ushort range.
            ushort position = (ushort)(100 - (ushort)percentage);
            
            if (component != null)
            {
                // The target is stored by one call and the move is started by the next. DoCommand
                // and SetDriverPropertyValue use the same pair in the same order.
                component.SetPositionValue(position);
                component.SetPosition();
            }
        }

        [ProgrammableOperation("^Go To Rotation")]
        private void GoToRotation([Display("^Rotation"), Unit(Unit.Percentage), Min(0), Max(180)] int percentage )
        {
            if (component != null)
            {
                // Rotation is passed through unchanged, within the declared 0–180 bounds.
                component.SetRotationValue((ushort)percentage);
                component.SetRotation();
            }
        }

        [ProgrammableOperation("^Move Open")]
        private void MoveOpen()
        {
            // Open maps to the component's MoveUp and close to MoveDown. The jog operations below
            // follow the same pairing with JogUp and JogDown.
            if (component != null) component.MoveUp();
        }

        [ProgrammableOperation("^Move Stop")]
        private void MoveStop()
        {
            if (component != null) component.Stop();
        }

        [ProgrammableOperation("^Move Close")]
        private void MoveClose()
        {
            if (component != null) component.MoveDown();
        }

        [ProgrammableOperation("^Jog Open")]
        private void JogOpen()
        {
            if (component != null) component.JogUp();
        }

        [ProgrammableOperation("^Jog Close")]
        private void JogClose()
        {
            if (component != null) component.JogDown();
        }

        #endregion
        #endregion

        #region override function
        public void Initialize()
        {
            // Only writes a log line, and does so whether or not EnableLogging is set.
            Log($"************** Motor.Initialize");
        }

        protected override string GetUiDefinition(string uiFolderPath)
        {
            // Serialises the whole definition through its explicit string conversion. The folder
            // path argument is not used.
            var uiDefinitionJson = (string)this.UIDefinition;
            return uiDefinitionJson;
        }

        /// <summary>
        /// Used to respond to operation requests in the UI.
        /// (!)Calls such as: custom UI buttons.
        /// Replacement of DoAction in previous extension API versions. 
        /// </summary>
        protected override IOperationResult DoCommand(string command, string[] parameters)
        {
            if (EnableLogging) Log($"Motor.DoCommand: {command}");

            if (component != null)
            {
                // The cases are the control ids from CreateUIDefinitions. An unknown id, or any
                // command while the component is null, falls through to the error result.
                switch (command)
                {
                    case "moveOpenButton":
                        component.MoveUp();
                        return new OperationResult(OperationResultCode.Success);

                    case "moveStopButton":
                        component.Stop();
                        return new OperationResult(OperationResultCode.Success);

                    case "moveCloseButton":
                        component.MoveDown();
                        return new OperationResult(OperationResultCode.Success);

                    case "jogOpenButton":
                        component.JogUp();
                        return new OperationResult(OperationResultCode.Success);

                    case "jogCloseButton":
                        component.JogDown();
                        return new OperationResult(OperationResultCode.Success);

                    case "posSlider":
                        // parameters[0] must hold a whole number, and Parse throws on empty or
                        // non-numeric text. A slider value of 40 sends 60 to the component.
                        component.SetPositionValue((ushort)(100 - ushort.Parse(parameters[0])));
                        component.SetPosition();
                        return new OperationResult(OperationResultCode.Success);

                    case "rotSlider":
                        // Rotation slider values go to the component without inversion.
                        component.SetRotationValue(ushort.Parse(parameters[0]));
                        component.SetRotation();
                        return new OperationResult(OperationResultCode.Success);
                }
            }

            return new OperationResult(OperationResultCode.Error, $"Unsupported Command: {command}");
        }

        /// <summary>
        /// Used to respond to Daisywheel connections. 
        /// New product supported API.
        /// (!)Calls such as messages added to a slider, status indications and etc.
        /// Replacement of SetProperty in previous extension API versions. 
        /// Used with Daisywheel join-specific type.
        /// </summary>
        protected override IOperationResult SetDriverPropertyValue<T>(string propertyKey, T value)
        {
            if (EnableLogging) Log($"Motor.SetDriverPropertyValue: {propertyKey} | {value}");
            
            if (component != null)
            {
                // Keys are the slider ids with a _value suffix. The value is turned into text and
                // parsed, so any T whose ToString yields a whole number works: a ushort 10 on
                // posSlider_value sends 90.
                switch (propertyKey)
                {                    
                    case "posSlider_value":
                        ushort position = (ushort)(100 - ushort.Parse(value.ToString()));
                        component.SetPositionValue(position);
                        component.SetPosition();
                        return new OperationResult(OperationResultCode.Success);

                    case "rotSlider_value":
                        component.SetRotationValue(ushort.Parse(value.ToString()));
                        component.SetRotation();
                        return new OperationResult(OperationResultCode.Success);
                }
            }

            // Reached for any other key, and for every key while the component is null.
            return new OperationResult(OperationResultCode.Error, $"Unsupported Command: {propertyKey}");
        }

        protected override IOperationResult SetDriverPropertyValue<T>(string objectId, string propertyKey, T value)
        {
            // No object-scoped properties exist in this UI, so every such write is reported as
            // unsupported.
            return new OperationResult(OperationResultCode.Error, $"Unsupported Command: {propertyKey}");
        }

        #endregion

        #region Extension Notifications

        /// <summary>
        /// These explicit listener members forward to the base device's own members. They expose
        /// those members to code holding this device as an IExtensionDeviceUIListener; each UI
        /// builder object is given this instance when it is created.
        /// </summary>
        void IExtensionDeviceUIListener.Commit()
        {
            base.Commit();
        }

        ClassDefinition IExtensionDeviceUIListener.CreateClassDefinition(string name)
        {
            return base.CreateClassDefinition(name);
        }

        ObjectList IExtensionDeviceUIListener.CreateList(PropertyDefinition listDefinition)
        {
            return base.CreateList(listDefinition);
        }

        ObjectValue IExtensionDeviceUIListener.CreateObject(ClassDefinition classDefinition)
        {
            return base.CreateObject(classDefinition);
        }

        PropertyValue<T> IExtensionDeviceUIListener.CreateProperty<T>(PropertyDefinition propertyDefinition)
        {
            return base.CreateProperty<T>(propertyDefinition);
        }

        void IExtensionDeviceUIListener.DeleteProperty(PropertyValue propertyInstance)
        {
            base.DeleteProperty(propertyInstance);
        }

        #endregion
    }
}
