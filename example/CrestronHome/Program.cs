// The gateway's start: plays Crestron Home's part over RaltelioAutomateGateway.
// dotnet run --project example/CrestronHome -- ADDRESS [--log]
using System;
using System.Collections.Generic;
using System.Net;
using Crestron.RAD.Common.BasicDriver;
using Crestron.RAD.Common.Interfaces;
using Crestron.RAD.DeviceTypes.ExtensionDevice;
using Crestron.RAD.DeviceTypes.Gateway;
using Crestron.RAD.DeviceTypes.RaltelioAutomate.Driver;

namespace CrestronHome
{
    public class Program
    {
        private const int PORT = 1487;

        private const string USAGE = "usage: list | ID CONTROL [VALUE] | ID set KEY VALUE | ID op NAME [VALUE] | quit";

        /// <summary>
        /// Filled by Paired and read by the console loop, so every access locks on the map itself.
        /// </summary>
        private static Dictionary<string, AExtensionDevice> devices = new Dictionary<string, AExtensionDevice>();

        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: CrestronHome ADDRESS [--log]");
                return 2;
            }
            RaltelioAutomateGateway gateway = new RaltelioAutomateGateway();
            // The index must be above zero, so "--log" counts only after the address, because
            // args[0] is always parsed as the address.
            gateway.EnableLogging = Array.IndexOf(args, "--log") > 0;
            gateway.ConnectedChanged += connected => Console.WriteLine("gateway connected: {0}", connected);
            // Handlers are attached before Initialize and Connect, so events raised once
            // connecting begins reach them.
            gateway.PairedDeviceAdded += Paired;
            ((ITcp)gateway).Initialize(IPAddress.Parse(args[0]), PORT);
            gateway.Connect();

            string line;
            // Ends on "quit" or at end of input, when ReadLine returns null.
            while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
            {
                // At most three words, so the third keeps its spaces: "d1 set mode eco" gives
                // "d1", "set" and "mode eco".
                string[] words = line.Trim().Split(new char[] { ' ' }, 3);
                AExtensionDevice device;
                // The order of the branches matters. "list" alone prints everything; an unknown id
                // or a single word prints usage; "set" needs a key and a value; "op" runs an
                // operation. Anything else is a command: "d1 open" calls HostDoCommand("open")
                // with no arguments, and "d1 pos 40" calls it with ["40"].
                if (words.Length == 1 && words[0] == "list") List();
                else if (words.Length < 2 || !Find(words[0], out device)) Console.WriteLine(USAGE);
                else if (words[1] == "set" && words.Length == 3 && words[2].Contains(" "))
                {
                    // The key is the first word and the value is all the rest: "mode eco plus"
                    // gives "mode" and "eco plus".
                    string[] pair = words[2].Split(new char[] { ' ' }, 2);
                    Print(device.HostSetDriverPropertyValue(pair[0], pair[1]));
                }
                else if (words[1] == "op" && words.Length == 3) Operation(device, words[2]);
                else Print(device.HostDoCommand(words[1], words.Length == 3 ? new[] { words[2] } : new string[0]));
            }
            gateway.Dispose();
            return 0;
        }

        /// <summary>
        /// The host adds each paired device, reads its UI definition and initializes it.
        /// </summary>
        private static void Paired(GatewayPairedDeviceInformation information, ABasicDriver driver)
        {
            // The cast throws if the gateway hands over a driver that is not an AExtensionDevice.
            AExtensionDevice device = (AExtensionDevice)driver;
            // Uses the same lock as Find and List; pairing an id again replaces the earlier
            // device.
            lock (devices) { devices[information.Id] = device; }
            Console.WriteLine("paired: {0} \"{1}\" ({2}, {3})", information.Id, information.Name, information.Model, information.DeviceType);
            // The UI definition is read before Initialize is called.
            Console.WriteLine("{0} ui: {1}", information.Id, device.HostGetUiDefinition(string.Empty));
            // Only drivers that are ICloudConnected get initialized.
            if (device is ICloudConnected) ((ICloudConnected)device).Initialize();
        }

        private static bool Find(string id, out AExtensionDevice device)
        {
            lock (devices) { return devices.TryGetValue(id, out device); }
        }

        private static void List()
        {
            lock (devices)
            {
                foreach (KeyValuePair<string, AExtensionDevice> device in devices)
                {
                    // The tile's status sits among the committed properties under "tile_status";
                    // when it is absent, status stays null and prints as empty.
                    Dictionary<string, object> properties = device.Value.HostCommittedProperties();
                    object status;
                    properties.TryGetValue("tile_status", out status);
                    Console.WriteLine("{0}: connected {1}, tile {2}", device.Key, device.Value.Connected, status);
                    foreach (KeyValuePair<string, object> property in properties)
                    {
                        Console.WriteLine("  {0} = {1}", property.Key, property.Value);
                    }
                }
            }
        }

        /// <summary>
        /// "NAME [VALUE]": a last word that is a number is the operation's value.
        /// </summary>
        private static void Operation(AExtensionDevice device, string text)
        {
            // The last space splits the name from the value. "tilt 30" runs "tilt" with 30. "open"
            // (no space, so -1) or "set mode" (not a number) runs the whole text as the name.
            // Requiring split > 0 rules out an empty name.
            int split = text.LastIndexOf(' ');
            int value;
            bool run;
            if (split > 0 && int.TryParse(text.Substring(split + 1), out value)) run = device.HostRunOperation(text.Substring(0, split), value);
            else run = device.HostRunOperation(text);
            // A false from HostRunOperation is reported as an unknown operation.
            Console.WriteLine(run ? "done" : "no such operation: " + text);
        }

        private static void Print(IOperationResult result)
        {
            Console.WriteLine("{0} {1}", result.Code, result.Message);
        }
    }
}
