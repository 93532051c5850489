/*
 * Builds a Raltelio link and one MotorComponent per id, turns every event into a "label: payload"
 * line in a shared list, and optionally starts a HubStandIn with the given motors on the same
 * address. Tests call Connect, act on Link or the motors, then wait with Saw or inspect with Count
 * and IndexOf; every list access takes the list's lock because events are raised on other threads.
 * Dispose disposes the link and then stops the hub, if there is one.
 */
using System;
using System.Collections.Generic;
using DorraRix;
using Hub;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Raltelio and one MotorComponent per id, joined as example/Simpl joins them, against a hub
    /// stand-in on an address of its own; every event is kept as the line the example prints.
    /// </summary>
    public class Rig : IDisposable
    {
        public HubStandIn Hub;
        public Raltelio Link = new Raltelio();
        public Dictionary<string, MotorComponent> Motors = new Dictionary<string, MotorComponent>();
        private List<string> lines = new List<string>();

        /// <summary>
        /// hubMotors: "ID:NAME:ROOM ..." for a hub stand-in, or null for none.
        /// </summary>
        public Rig(string address, ushort processor, string hubMotors, params string[] ids)
        {
            // With null the Rig starts no hub and Hub stays null, which Dispose checks and
            // HubState does not.
            if (hubMotors != null)
            {
                this.Hub = new HubStandIn(address, hubMotors.Split(' '));
                this.Hub.Start();
            }
            this.Link.SetIsCrestronHome(0);
            // Debug is on so traces arrive as lines such as "debug: Raltelio[111][Connect]", which
            // many tests count.
            this.Link.SetDebug(1);
            this.Link.OnDebugChange += this.Keep("debug");
            this.Link.OnCommunicatingChange += this.KeepInteger("communicating");
            this.Link.OnInitializedChange += this.KeepInteger("initialized");
            this.Link.OnMotorAddressChange += this.Keep("motor address");
            this.Link.OnPassbackChange += this.Keep("passback");
            this.Link.OnHubNameChange += this.Keep("hub name");
            this.Link.OnHubMACChange += this.Keep("hub mac");
            // Configured after every handler is attached, so events from configuration onward are
            // logged.
            this.Link.Configure(processor, address);
            foreach (string id in ids)
            {
                MotorComponent motor = new MotorComponent();
                motor.OnInitializedChange += this.KeepInteger(id + " initialized");
                motor.OnCurrentPositionChange += this.KeepInteger(id + " position");
                motor.OnCurrentRotationChange += this.KeepInteger(id + " rotation");
                motor.OnVersionChange += this.Keep(id + " version");
                motor.OnTypeChange += this.Keep(id + " type");
                motor.OnVoltageChange += this.Keep(id + " voltage");
                motor.OnWifiStrengthChange += this.Keep(id + " wifi");
                motor.OnBatteryChargeChange += this.Keep(id + " battery");
                motor.OnNameChange += this.Keep(id + " name");
                motor.OnRoomChange += this.Keep(id + " room");
                // Configured with the rig's processor number and its id, once its handlers are
                // attached.
                motor.Configure(processor, id);
                this.Motors[id] = motor;
            }
        }

        public MotorComponent this[string id]
        {
            get { return this.Motors[id]; }
        }

        /// <summary>
        /// Connects once registration has finished, as the example does.
        /// </summary>
        public void Connect()
        {
            // The constructor doesn't wait for registration; Connect does, for up to 30 s, and
            // fails the test if it never finishes.
            Assert.True(Until.True(() => this.Link.RegistrationFinished, 30));
            this.Link.Connect();
        }

        public bool Saw(string line, int seconds)
        {
            return Until.True(() => this.Count(line) > 0, seconds);
        }

        public int Count(string line)
        {
            // Matches whole lines exactly, so "ABC position: 5" doesn't count "ABC position: 50".
            lock (this.lines) { return this.lines.FindAll(x => x == line).Count; }
        }

        public int IndexOf(string line)
        {
            // Gives the first occurrence or -1; order checks compare first occurrences.
            lock (this.lines) { return this.lines.IndexOf(line); }
        }

        public void Clear()
        {
            lock (this.lines) { this.lines.Clear(); }
        }

        /// <summary>
        /// The motor's state as the hub stand-in holds it, e.g. "!ABCr070b000;".
        /// </summary>
        public string HubState(string id)
        {
            // Asks the HubStandIn directly with the position query and takes its first reply.
            return this.Hub.Answer("!" + id + "r?;")[0];
        }

        private StringCallback Keep(string label)
        {
            // The payload is joined by string concatenation, so an integer payload 1 reads as
            // "initialized: 1".
            return (sender, args) => { lock (this.lines) { this.lines.Add(label + ": " + args.payload); } };
        }

        private IntegerCallback KeepInteger(string label)
        {
            return (sender, args) => { lock (this.lines) { this.lines.Add(label + ": " + args.payload); } };
        }

        public void Dispose()
        {
            this.Link.Dispose();
            if (this.Hub != null) this.Hub.Stop();
        }
    }
}
