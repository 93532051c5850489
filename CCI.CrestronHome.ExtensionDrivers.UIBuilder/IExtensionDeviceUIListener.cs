using Crestron.RAD.Common.Interfaces.ExtensionDevice;

namespace CCI.CrestronHome.ExtensionDrivers.UIBuilder
{
    /// <summary>
    /// The extension device that a UI is built for: the controls make their properties through it
    /// and commit their values to the host with it.
    /// </summary>
    public interface IExtensionDeviceUIListener
    {
        void Commit();

        ClassDefinition CreateClassDefinition(string name);

        ObjectList CreateList(PropertyDefinition listDefinition);

        ObjectValue CreateObject(ClassDefinition classDefinition);

        PropertyValue<T> CreateProperty<T>(PropertyDefinition propertyDefinition);

        void DeleteProperty(PropertyValue propertyInstance);
    }

    public enum ExtensionDeviceBoolean
    {
        False,
        True
    }
}
