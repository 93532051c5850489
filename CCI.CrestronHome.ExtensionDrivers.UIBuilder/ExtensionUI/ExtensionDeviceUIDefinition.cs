using System;
using System.Collections.Generic;
using System.Text.Json;

namespace CCI.CrestronHome.ExtensionDrivers.UIBuilder.ExtensionUI
{
    /// <summary>
    /// An extension device's whole UI: its tile and layouts. Cast to string, it is the JSON the host
    /// reads as the device's UI definition.
    /// </summary>
    public class ExtensionDeviceUIDefinition : IDisposable
    {
        public ExtensionDeviceTile Tile { get; private set; }

        public List<ExtensionDeviceLayout> Layouts { get; private set; }

        public ExtensionDeviceUIDefinition(IExtensionDeviceUIListener listener)
        {
            this.Tile = new ExtensionDeviceTile(listener);
            this.Layouts = new List<ExtensionDeviceLayout>();
        }

        public static explicit operator string(ExtensionDeviceUIDefinition definition)
        {
            Dictionary<string, object> description = new Dictionary<string, object>();
            description["tile"] = definition.Tile.Describe();
            description["layouts"] = definition.Layouts.ConvertAll(x => x.Describe());
            return JsonSerializer.Serialize(description);
        }

        public void Dispose()
        {
            this.Tile.Dispose();
            this.Layouts.Clear();
        }
    }
}
