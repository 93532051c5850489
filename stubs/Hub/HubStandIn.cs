// Stand-in for the hub device, which cannot be had here: a plain TCP server on port 1487 that keeps
// each motor's state and answers each request from it, as ../shared/JOBS.md describes.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Hub
{
    public class HubStandIn
    {
        public const int PORT = 1487;
        public const string NAME = "Hub";
        public const string MAC = "00:1A:2B:3C:4D:5E";

        private class Motor
        {
            public string Name;
            public string Room;
            /// <summary>
            /// Voltage and Rssi start at these values and no command ever changes them, so each
            /// pVc? reply for a motor repeats the same reading, unlike a real device, whose battery
            /// voltage and received signal strength are measured and vary.
            /// </summary>
            public int Voltage = 1210;                      // hundredths of a volt
            public int Rssi = 0x50;
            public int Position;
            public int Rotation;
            public bool NoBattery;                          // answers every request with Enl
        }

        private string address;
        private Dictionary<string, Motor> motors = new Dictionary<string, Motor>();
        private List<string> order = new List<string>();
        private List<Socket> clients = new List<Socket>();
        private TcpListener listener;

        /// <summary>
        /// Each motor is given as ID:NAME:ROOM.
        /// </summary>
        public HubStandIn(string address, IEnumerable<string> motors)
        {
            this.address = address;
            foreach (string motor in motors)
            {
                string[] parts = motor.Split(':');
                this.motors[parts[0]] = new Motor { Name = parts[1], Room = parts[2] };
                this.order.Add(parts[0]);
            }
        }

        public void Start()
        {
            this.listener = new TcpListener(IPAddress.Parse(this.address), PORT);
            this.listener.Start();
            Task.Run(this.AcceptLoop);
        }

        public void Stop()
        {
            lock (this.clients)
            {
                if (this.listener != null) this.listener.Stop();
                this.listener = null;
                foreach (Socket client in this.clients) client.Dispose();
                this.clients.Clear();
            }
        }

        /// <summary>
        /// A line typed on standard input: "!..." goes to the clients as it is, "ID Enl" makes that
        /// motor answer Enl to everything and "ID ok" ends it. Returns false for any other line.
        /// </summary>
        public bool Input(string line)
        {
            string[] words = line.Trim().Split(' ');
            if (line.StartsWith("!"))
            {
                this.Send(null, line.Trim());
                return true;
            }
            if (words.Length == 2 && this.motors.ContainsKey(words[0]) && (words[1] == "Enl" || words[1] == "ok"))
            {
                lock (this.motors) { this.motors[words[0]].NoBattery = words[1] == "Enl"; }
                return true;
            }
            return false;
        }

        private async Task AcceptLoop()
        {
            TcpListener listening = this.listener;
            try
            {
                while (true)
                {
                    Socket client = await listening.AcceptSocketAsync();
                    lock (this.clients) { this.clients.Add(client); }
                    _ = Task.Run(() => this.ReadLoop(client));
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Requests are read up to ';'; the '\r' the client adds (or any line end) is ignored.
        /// </summary>
        private async Task ReadLoop(Socket client)
        {
            byte[] data = new byte[1024];
            StringBuilder request = new StringBuilder();
            try
            {
                int count;
                while ((count = await client.ReceiveAsync(new ArraySegment<byte>(data), SocketFlags.None)) > 0)
                {
                    for (int i = 0; i < count; i++)
                    {
                        char c = (char)data[i];
                        if (c == '\r' || c == '\n') continue;
                        request.Append(c);
                        if (c != ';') continue;
                        foreach (string reply in this.Answer(request.ToString())) this.Send(client, reply);
                        request.Clear();
                    }
                }
            }
            catch (Exception) { }
            lock (this.clients) { this.clients.Remove(client); }
            client.Dispose();
        }

        private void Send(Socket only, string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            lock (this.clients)
            {
                foreach (Socket client in this.clients)
                {
                    if (only != null && client != only) continue;
                    try { client.Send(bytes); } catch (Exception) { }
                }
            }
        }

        /// <summary>
        /// The replies to one request "!" + three-character id + command + ";".
        /// </summary>
        public List<string> Answer(string request)
        {
            List<string> replies = new List<string>();
            if (!request.StartsWith("!") || request.Length < 5) return replies;
            string id = request.Substring(1, 3);
            string command = request.Substring(4, request.Length - 5);
            Motor motor;

            lock (this.motors)
            {
                if (id == "000")
                {
                    if (command == "NAME?") replies.Add("!000NAME" + NAME + ";");
                    else if (command == "MAC?") replies.Add("!000MAC" + MAC + ";");
                    else if (command == "v?") foreach (string held in this.order) replies.Add("!" + held + "vD22;");
                }
                else if (!this.motors.TryGetValue(id, out motor)) replies.Add("!" + id + "Enp;");
                else if (motor.NoBattery) replies.Add("!" + id + "Enl;");
                else if (command == "NAME?") replies.Add("!" + id + "NAME" + motor.Name + ";");
                else if (command == "ROOM?") replies.Add("!" + id + "ROOM" + motor.Room + ";");
                else if (command == "v?") replies.Add("!" + id + "vD22;");
                else if (command == "pVc?") replies.Add(string.Format("!{0}pVc{1:D5},R{2:X2};", id, motor.Voltage, motor.Rssi));
                else if (command == "r?") replies.Add(string.Format("!{0}r{1:D3}b{2:D3};", id, motor.Position, motor.Rotation));
                else if (this.Move(motor, command)) replies.Add(request);
            }
            return replies;
        }

        /// <summary>
        /// Applies a command to the motor's state; false for one it does not know.
        /// </summary>
        private bool Move(Motor motor, string command)
        {
            int value;
            if (command == "o") motor.Position = 0;
            else if (command == "c") motor.Position = 100;
            else if (command == "oA") motor.Position = Math.Max(0, motor.Position - 5);
            else if (command == "cA") motor.Position = Math.Min(100, motor.Position + 5);
            else if (command == "s") { }
            else if (command.StartsWith("m") && int.TryParse(command.Substring(1), out value)) motor.Position = value;
            else if (command.StartsWith("b") && int.TryParse(command.Substring(1), out value)) motor.Rotation = value;
            else return false;
            return true;
        }
    }
}
