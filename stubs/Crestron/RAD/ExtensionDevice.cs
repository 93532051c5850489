// Stand-in for Crestron's Crestron Home (RAD) SDK, which no registry serves: only the members this
// project calls, playing the host's side plainly.
using System;
using System.Collections.Generic;
using System.Reflection;
using Crestron.RAD.Common.Attributes.Programming;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Enums;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.Common.Interfaces.ExtensionDevice;

namespace Crestron.RAD.Common.Interfaces.ExtensionDevice
{
    public class PropertyDefinition
    {
        public string Id { get; private set; }

        public PropertyDefinition(string id, DevicePropertyType type)
        {
            this.Id = id;
        }
    }

    /// <summary>
    /// A property a device made through the host; its value reaches the host on Commit.
    /// </summary>
    public abstract class PropertyValue
    {
        public PropertyDefinition Definition { get; private set; }

        public string Id
        {
            get { return this.Definition.Id; }
        }

        public abstract object ValueAsObject { get; }

        protected PropertyValue(PropertyDefinition definition)
        {
            this.Definition = definition;
        }
    }

    public class PropertyValue<T> : PropertyValue
    {
        public T Value { get; set; }

        public override object ValueAsObject
        {
            get { return this.Value; }
        }

        public PropertyValue(PropertyDefinition definition) : base(definition)
        {
        }
    }

    public class ClassDefinition
    {
        public ClassDefinition(string name)
        {
        }
    }

    public class ObjectList
    {
        public ObjectList(PropertyDefinition definition)
        {
        }
    }

    public class ObjectValue
    {
        public ObjectValue(ClassDefinition classDefinition)
        {
        }
    }
}

namespace Crestron.RAD.DeviceTypes.ExtensionDevice
{
    /// <summary>
    /// A Crestron Home extension device. The host keeps the properties it creates and their values
    /// as last committed, and reaches its UI definition, commands, property values and programmable
    /// operations through the Host members.
    /// </summary>
    public abstract class AExtensionDevice : ABasicDriver
    {
        private Dictionary<string, PropertyValue> properties = new Dictionary<string, PropertyValue>();
        private Dictionary<string, object> committed = new Dictionary<string, object>();

        public bool Connected { get; protected set; }

        protected abstract IOperationResult DoCommand(string command, string[] parameters);

        protected abstract IOperationResult SetDriverPropertyValue<T>(string propertyKey, T value);

        protected abstract IOperationResult SetDriverPropertyValue<T>(string objectId, string propertyKey, T value);

        protected virtual string GetUiDefinition(string uiFolderPath)
        {
            return string.Empty;
        }

        /// <summary>
        /// Sends the current value of every property to the host.
        /// </summary>
        protected void Commit()
        {
            lock (this.properties)
            {
                foreach (PropertyValue property in this.properties.Values)
                {
                    this.committed[property.Id] = property.ValueAsObject;
                }
            }
        }

        protected ClassDefinition CreateClassDefinition(string name)
        {
            return new ClassDefinition(name);
        }

        protected ObjectList CreateList(PropertyDefinition listDefinition)
        {
            return new ObjectList(listDefinition);
        }

        protected ObjectValue CreateObject(ClassDefinition classDefinition)
        {
            return new ObjectValue(classDefinition);
        }

        protected PropertyValue<T> CreateProperty<T>(PropertyDefinition propertyDefinition)
        {
            PropertyValue<T> property = new PropertyValue<T>(propertyDefinition);
            lock (this.properties) { this.properties[propertyDefinition.Id] = property; }
            return property;
        }

        protected void DeleteProperty(PropertyValue propertyInstance)
        {
            lock (this.properties)
            {
                this.properties.Remove(propertyInstance.Id);
                this.committed.Remove(propertyInstance.Id);
            }
        }

        public string HostGetUiDefinition(string uiFolderPath)
        {
            return this.GetUiDefinition(uiFolderPath);
        }

        public IOperationResult HostDoCommand(string command, string[] parameters)
        {
            return this.DoCommand(command, parameters);
        }

        public IOperationResult HostSetDriverPropertyValue<T>(string propertyKey, T value)
        {
            return this.SetDriverPropertyValue<T>(propertyKey, value);
        }

        /// <summary>
        /// The property values as last committed, by key.
        /// </summary>
        public Dictionary<string, object> HostCommittedProperties()
        {
            lock (this.properties) { return new Dictionary<string, object>(this.committed); }
        }

        /// <summary>
        /// Runs the method whose ProgrammableOperation attribute has this name (a leading '^' aside),
        /// each value converted to its parameter's type; false when there is no such operation.
        /// </summary>
        public bool HostRunOperation(string name, params object[] values)
        {
            foreach (MethodInfo method in this.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                ProgrammableOperationAttribute operation = method.GetCustomAttribute<ProgrammableOperationAttribute>();
                if (operation == null || operation.Name.TrimStart('^') != name.TrimStart('^')) continue;

                ParameterInfo[] parameters = method.GetParameters();
                if (parameters.Length != values.Length) return false;
                object[] arguments = new object[values.Length];
                for (int i = 0; i < values.Length; i++)
                {
                    arguments[i] = Convert.ChangeType(values[i], parameters[i].ParameterType);
                }
                method.Invoke(this, arguments);
                return true;
            }
            return false;
        }
    }
}
