/*
 * Icons a button or tile can show; Describe sends the member's name, and DrapesClose is the value
 * of an icon that is never set.
 */
namespace CCI.CrestronHome.ExtensionDrivers.UIBuilder.Icons
{
    public enum ExtensionDeviceIcon
    {
        DrapesClose,
        DrapesOpen,
        ShadesSemiOpen,
        Stop
    }
}
