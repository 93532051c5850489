// The library's example: plays a SIMPL+ program's part over Raltelio and MotorComponent.
// dotnet run --project example/Simpl -- ADDRESS ID ...
using System;
using System.Collections.Generic;
using System.Threading;
using DorraRix;

namespace Simpl
{
    public class Program
    {
        /// <summary>
        /// The processor number given to both the hub and every motor in Configure.
        /// </summary>
        private const ushort PROCESSOR = 1;

        private const string USAGE = "usage: connect | disconnect | reinit | debug 0|1 | setup 0|1 | passback 0|1 | pass RAW"
            + " | ID open|close|jogopen|jogclose|stop|refresh | ID pos N | ID rot N | ID force 0|1 | quit";

        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: Simpl ADDRESS ID ...");
                return 2;
            }
            // Set once ComponentUtil reports that registration has finished; the main thread waits
            // on it before connecting.
            ManualResetEvent registered = new ManualResetEvent(false);
            ComponentUtil.OnRegistrationFinished += (sender, e) => registered.Set();

            Raltelio hub = new Raltelio();
            hub.SetIsCrestronHome(0);
            // Each handler only prints its label and the event's payload; Print and PrintInteger
            // differ only in delegate type.
            hub.OnDebugChange += Print("debug");
            hub.OnCommunicatingChange += PrintInteger("communicating");
            hub.OnInitializedChange += PrintInteger("initialized");
            hub.OnMotorAddressChange += Print("motor address");
            hub.OnPassbackChange += Print("passback");
            hub.OnHubNameChange += Print("hub name");
            hub.OnHubMACChange += Print("hub mac");
            hub.OnMotorIdReceived += Print("motor id");
            // The hub is configured with the address from the command line before any motor is
            // made.
            hub.Configure(PROCESSOR, args[0]);

            Dictionary<string, MotorComponent> motors = new Dictionary<string, MotorComponent>();
            // Every argument after the address is a motor id, which is also the map key used by
            // console commands.
            for (int i = 1; i < args.Length; i++)
            {
                MotorComponent motor = new MotorComponent();
                string id = args[i];
                // Labels start with the motor's id, so output from several motors can be told
                // apart.
                motor.OnCommunicatingChange += PrintInteger(id + " communicating");
                motor.OnInitializedChange += PrintInteger(id + " initialized");
                motor.OnLastSetPositionChange += PrintInteger(id + " set position");
                motor.OnLastSetRotationChange += PrintInteger(id + " set rotation");
                motor.OnCurrentPositionChange += PrintInteger(id + " position");
                motor.OnCurrentRotationChange += PrintInteger(id + " rotation");
                motor.OnVersionChange += Print(id + " version");
                motor.OnTypeChange += Print(id + " type");
                motor.OnVoltageChange += Print(id + " voltage");
                motor.OnWifiStrengthChange += Print(id + " wifi");
                motor.OnBatteryChargeChange += Print(id + " battery");
                motor.OnNameChange += Print(id + " name");
                motor.OnRoomChange += Print(id + " room");
                // Configured last, after every handler is attached, and then stored under its id;
                // a repeated id replaces the earlier motor in the map.
                motor.Configure(PROCESSOR, id);
                motors[id] = motor;
            }

            // WaitOne has no timeout, so when there are motors the hub connects only after
            // registration finishes; with none it connects at once.
            if (motors.Count > 0) registered.WaitOne();
            hub.Connect();

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                // Splits into two parts, the first word and everything after it: "M1 pos 40" gives
                // "M1" and "pos 40".
                string[] words = line.Trim().Split(new char[] { ' ' }, 2);
                string rest = words.Length > 1 ? words[1] : string.Empty;
                ushort value;
                MotorComponent motor;
                // Hub commands are tried first. A hub command whose number does not parse as a
                // ushort (such as "debug on") falls through to the motor lookup. That case, an
                // unknown id and a bad motor command all print the usage.
                if (words[0] == "quit") break;
                else if (words[0] == "connect") hub.Connect();
                else if (words[0] == "disconnect") hub.Disconnect();
                else if (words[0] == "reinit") hub.Reinitialize();
                else if (words[0] == "debug" && ushort.TryParse(rest, out value)) hub.SetDebug(value);
                else if (words[0] == "setup" && ushort.TryParse(rest, out value)) hub.SetSetup(value);
                else if (words[0] == "passback" && ushort.TryParse(rest, out value)) hub.SetPassback(value);
                else if (words[0] == "pass" && rest.Length > 0) hub.Passthrough(rest);
                else if (!motors.TryGetValue(words[0], out motor) || !Command(motor, rest.Split(' '))) Console.WriteLine(USAGE);
            }
            hub.Dispose();
            return 0;
        }

        /// <summary>
        /// A motor's command; false when the words are not one.
        /// </summary>
        private static bool Command(MotorComponent motor, string[] words)
        {
            // Parsed once up front, and two words need a ushort second word: "pos 40" passes,
            // while "pos -5" or "pos 70000" returns false at once.
            ushort value = 0;
            if (words.Length == 2 && !ushort.TryParse(words[1], out value)) return false;
            // One-word commands map to a single motor call. "pos" and "rot" first store the value
            // and then issue the move that uses it. "force" passes the value straight on.
            if (words.Length == 1 && words[0] == "open") motor.MoveUp();
            else if (words.Length == 1 && words[0] == "close") motor.MoveDown();
            else if (words.Length == 1 && words[0] == "jogopen") motor.JogUp();
            else if (words.Length == 1 && words[0] == "jogclose") motor.JogDown();
            else if (words.Length == 1 && words[0] == "stop") motor.Stop();
            else if (words.Length == 1 && words[0] == "refresh") motor.Refresh();
            else if (words.Length == 2 && words[0] == "pos") { motor.SetPositionValue(value); motor.SetPosition(); }
            else if (words.Length == 2 && words[0] == "rot") { motor.SetRotationValue(value); motor.SetRotation(); }
            else if (words.Length == 2 && words[0] == "force") motor.SetForceInitialized(value);
            else return false;
            // Reached only when one of the branches ran.
            return true;
        }

        /// <summary>
        /// The returned lambda captures the label, so each subscription prints its own label.
        /// </summary>
        private static StringCallback Print(string label)
        {
            return (sender, args) => Console.WriteLine("{0}: {1}", label, args.payload);
        }

        private static IntegerCallback PrintInteger(string label)
        {
            return (sender, args) => Console.WriteLine("{0}: {1}", label, args.payload);
        }
    }
}
