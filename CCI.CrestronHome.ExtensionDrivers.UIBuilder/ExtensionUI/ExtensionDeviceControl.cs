using System;
using System.Collections.Generic;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;

namespace CCI.CrestronHome.ExtensionDrivers.UIBuilder.ExtensionUI
{
    /// <summary>
    /// A control of an extension device's UI, made with its listener and its id. Each value that
    /// changes after creation is held in a host property keyed "id_name", made through the listener
    /// and committed when it changes; Dispose deletes those properties.
    /// </summary>
    public abstract class ExtensionDeviceControl : IDisposable
    {
        private IExtensionDeviceUIListener listener;
        private string kind;
        private Dictionary<string, PropertyValue> properties;

        public string Id { get; private set; }

        protected ExtensionDeviceControl(IExtensionDeviceUIListener listener, string id, string kind)
        {
            this.listener = listener;
            this.Id = id;
            this.kind = kind;
            this.properties = new Dictionary<string, PropertyValue>();
        }

        protected PropertyValue<T> CreateProperty<T>(string name, DevicePropertyType type)
        {
            PropertyValue<T> property = this.listener.CreateProperty<T>(new PropertyDefinition(this.Id + "_" + name, type));
            this.properties[name] = property;
            return property;
        }

        protected void Change<T>(PropertyValue<T> property, T value)
        {
            if (Equals(property.Value, value)) return;
            property.Value = value;
            this.listener.Commit();
        }

        /// <summary>
        /// The control as it goes into the UI definition: id, kind and the keys of its properties.
        /// </summary>
        internal virtual Dictionary<string, object> Describe()
        {
            Dictionary<string, object> description = new Dictionary<string, object>();
            description["id"] = this.Id;
            description["kind"] = this.kind;
            if (this.properties.Count == 0) return description;

            Dictionary<string, string> keys = new Dictionary<string, string>();
            foreach (KeyValuePair<string, PropertyValue> property in this.properties)
            {
                keys[property.Key] = property.Value.Id;
            }
            description["properties"] = keys;
            return description;
        }

        public virtual void Dispose()
        {
            foreach (PropertyValue property in this.properties.Values)
            {
                this.listener.DeleteProperty(property);
            }
            this.properties.Clear();
        }
    }

    /// <summary>
    /// A control that holds other controls.
    /// </summary>
    public abstract class ExtensionDeviceContainer : ExtensionDeviceControl
    {
        public List<ExtensionDeviceControl> Controls { get; private set; }

        protected ExtensionDeviceContainer(IExtensionDeviceUIListener listener, string id, string kind) : base(listener, id, kind)
        {
            this.Controls = new List<ExtensionDeviceControl>();
        }

        internal override Dictionary<string, object> Describe()
        {
            Dictionary<string, object> description = base.Describe();
            description["controls"] = this.Controls.ConvertAll(x => x.Describe());
            return description;
        }
    }
}
