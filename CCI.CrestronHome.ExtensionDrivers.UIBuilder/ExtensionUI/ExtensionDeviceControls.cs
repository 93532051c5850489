/*
 * Describes an extension device's UI to its host as dictionaries. The three container classes only
 * pass a type name ("layout", "controlGroup" or "buttonGroup") to ExtensionDeviceContainer. Each
 * control passes its id and type to ExtensionDeviceControl and adds its own keys to the dictionary
 * that the base Describe returns. Values that follow the device (sub-header label, slider value,
 * text lines, tile status) are properties made once in the constructor by CreateProperty and
 * written only through Change. Label, Title, Icon and the slider's bounds are plain fields or
 * auto-properties read only when Describe runs, so a later change to them is not in a description
 * already taken.
 */
using System.Collections.Generic;
using CCI.CrestronHome.ExtensionDrivers.UIBuilder.Icons;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;

namespace CCI.CrestronHome.ExtensionDrivers.UIBuilder.ExtensionUI
{
    public class ExtensionDeviceLayout : ExtensionDeviceContainer
    {
        /// <summary>
        /// Kept as ExtensionDeviceBoolean and turned into a bool only in Describe.
        /// </summary>
        private ExtensionDeviceBoolean main;

        public ExtensionDeviceLayout(IExtensionDeviceUIListener listener, string id, ExtensionDeviceBoolean main) : base(listener, id, "layout")
        {
            this.main = main;
        }

        internal override Dictionary<string, object> Describe()
        {
            Dictionary<string, object> description = base.Describe();
            // Only ExtensionDeviceBoolean.True gives true; every other value of the enum is
            // written as false.
            description["main"] = this.main == ExtensionDeviceBoolean.True;
            return description;
        }
    }

    public class ExtensionDeviceControlGroup : ExtensionDeviceContainer
    {
        public ExtensionDeviceControlGroup(IExtensionDeviceUIListener listener, string id) : base(listener, id, "controlGroup")
        {
        }
    }

    public class ExtensionDeviceButtonGroup : ExtensionDeviceContainer
    {
        public ExtensionDeviceButtonGroup(IExtensionDeviceUIListener listener, string id) : base(listener, id, "buttonGroup")
        {
        }
    }

    /// <summary>
    /// A heading whose label follows the device.
    /// </summary>
    public class ExtensionDeviceSubHeader : ExtensionDeviceControl
    {
        private PropertyValue<string> label;

        public ExtensionDeviceSubHeader(IExtensionDeviceUIListener listener, string id) : base(listener, id, "subHeader")
        {
            // Made once here, so the Label getter and setter always work on this one property,
            // named "label".
            this.label = this.CreateProperty<string>("label", DevicePropertyType.String);
        }

        public string Label
        {
            get { return this.label.Value; }
            // The setter hands the new value to Change rather than storing it, so every write goes
            // through the base class.
            set { this.Change(this.label, value); }
        }
    }

    /// <summary>
    /// A button: pressing it sends its id to the device as a command.
    /// </summary>
    public class ExtensionDeviceButton : ExtensionDeviceControl
    {
        /// <summary>
        /// Set by the caller; a label that is never set goes into the description as null.
        /// </summary>
        public string Label { get; set; }

        public ExtensionDeviceIcon Icon { get; set; }

        public ExtensionDeviceButton(IExtensionDeviceUIListener listener, string id) : base(listener, id, "button")
        {
        }

        internal override Dictionary<string, object> Describe()
        {
            Dictionary<string, object> description = base.Describe();
            description["label"] = this.Label;
            // Icon is an enum, so ToString gives the member's name, for example "Stop"; an icon
            // never set is the enum's default, DrapesClose.
            description["icon"] = this.Icon.ToString();
            return description;
        }
    }

    /// <summary>
    /// A slider from min to max in steps; its value is the property "id_value", which the host sets
    /// on the device when the slider moves.
    /// </summary>
    public class ExtensionDeviceSegmentedSlider<T> : ExtensionDeviceControl
    {
        private PropertyValue<T> value;
        /// <summary>
        /// The bounds and step are fixed at construction and used only by Describe; only the value
        /// can change later.
        /// </summary>
        private T min;
        private T max;
        private T step;

        public string Label { get; set; }

        public ExtensionDeviceSegmentedSlider(IExtensionDeviceUIListener listener, string id, DevicePropertyType type, T min, T max, T step) : base(listener, id, "segmentedSlider")
        {
            // The caller supplies the DevicePropertyType that matches T, and it is passed on as
            // given.
            this.value = this.CreateProperty<T>("value", type);
            this.min = min;
            this.max = max;
            this.step = step;
        }

        public T Value
        {
            get { return this.value.Value; }
            set { this.Change(this.value, value); }
        }

        internal override Dictionary<string, object> Describe()
        {
            Dictionary<string, object> description = base.Describe();
            description["label"] = this.Label;
            // The bounds go in as T values boxed into the object dictionary, not as text.
            description["min"] = this.min;
            description["max"] = this.max;
            description["step"] = this.step;
            return description;
        }
    }

    /// <summary>
    /// A titled block of up to three lines that follow the device.
    /// </summary>
    public class ExtensionDeviceTextDisplay : ExtensionDeviceControl
    {
        /// <summary>
        /// Each line is its own property, so the three can change one at a time.
        /// </summary>
        private PropertyValue<string> line1;
        private PropertyValue<string> line2;
        private PropertyValue<string> line3;

        /// <summary>
        /// Unlike the lines, the title is a plain value that is sent only in Describe.
        /// </summary>
        public string Title { get; set; }

        public ExtensionDeviceTextDisplay(IExtensionDeviceUIListener listener, string id) : base(listener, id, "textDisplay")
        {
            this.line1 = this.CreateProperty<string>("line1", DevicePropertyType.String);
            this.line2 = this.CreateProperty<string>("line2", DevicePropertyType.String);
            this.line3 = this.CreateProperty<string>("line3", DevicePropertyType.String);
        }

        public string Line1Label
        {
            get { return this.line1.Value; }
            set { this.Change(this.line1, value); }
        }

        public string Line2Label
        {
            get { return this.line2.Value; }
            set { this.Change(this.line2, value); }
        }

        public string Line3Label
        {
            get { return this.line3.Value; }
            set { this.Change(this.line3, value); }
        }

        internal override Dictionary<string, object> Describe()
        {
            Dictionary<string, object> description = base.Describe();
            description["title"] = this.Title;
            return description;
        }
    }

    /// <summary>
    /// The device's tile: an icon and a status line that follows the device.
    /// </summary>
    public class ExtensionDeviceTile : ExtensionDeviceControl
    {
        private PropertyValue<string> status;

        public ExtensionDeviceIcon Icon { get; set; }

        /// <summary>
        /// Both the id and the type are "tile", so the status shows among committed properties as
        /// "tile_status", the key the CrestronHome example reads.
        /// </summary>
        public ExtensionDeviceTile(IExtensionDeviceUIListener listener) : base(listener, "tile", "tile")
        {
            this.status = this.CreateProperty<string>("status", DevicePropertyType.String);
        }

        public string Status
        {
            get { return this.status.Value; }
            set { this.Change(this.status, value); }
        }

        internal override Dictionary<string, object> Describe()
        {
            Dictionary<string, object> description = base.Describe();
            // The same name-as-text rule as the button's icon.
            description["icon"] = this.Icon.ToString();
            return description;
        }
    }
}
