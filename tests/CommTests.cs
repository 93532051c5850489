/*
 * Checks PriorityCommUtil against a recording ICommUtil owner, and TCPTransportComm against a
 * local TcpListener. The owner logs every callback as a string. Each test drives the queue with
 * Enqueue, GoodResponse, ReceivedHeartbeat, Start, Stop and Clear, then compares that log.
 * Timeouts come from the owner's 300 ms response time, which is why some checks poll with
 * Until.True instead of asserting at once.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using CCI_Library;
using DorraRix;
using Xunit;

namespace Tests
{
    public class CommTests
    {
        /// <summary>
        /// A queue owner that records what the queue asks of it, with a 300 ms response time.
        /// </summary>
        private class Owner : ICommUtil
        {
            /// <summary>
            /// Calls can arrive from the queue while a test is polling, so every read and write
            /// locks the list, and Seen returns a copy.
            /// </summary>
            public List<string> Calls = new List<string>();
            public bool Initialized;

            private void Add(string call) { lock (this.Calls) { this.Calls.Add(call); } }
            public string[] Seen() { lock (this.Calls) { return this.Calls.ToArray(); } }
            /// <summary>
            /// Counts exact matches only, so "failed" is counted but "send failed" is not.
            /// </summary>
            public int Count(string call) { return System.Array.FindAll(this.Seen(), x => x == call).Length; }

            public void SendMessage(object msg) { this.Add("send " + msg); }
            public void FailedResponse() { this.Add("failed"); }
            public void Strikeout() { this.Add("strikeout"); }
            public void SendHeartbeat() { this.Add("heartbeat"); }
            public void GetInitialized() { this.Add("initialize"); }
            public bool IsInitialized() { return this.Initialized; }
            public void Reconnect() { this.Add("reconnect"); }
            public int GetHeartbeatTime() { return 60000; }
            public int GetResponseTime() { return 300; }
            public void sendTrace(string msg) { }
        }

        [Fact]
        public void QueueSendsOneAtATimeCommandsFirst()
        {
            Owner owner = new Owner();
            PriorityCommUtil<string> comm = new PriorityCommUtil<string>(owner, 2);
            comm.Enqueue("query1", 1);
            comm.Enqueue("query2", 1);
            comm.Enqueue("command", 0);
            // Only the first request goes out; the rest wait for an answer.
            Assert.Equal(new[] { "send query1" }, owner.Seen());

            comm.GoodResponse();
            comm.GoodResponse();
            comm.GoodResponse();
            // Each GoodResponse frees the queue for the next send, and priority 0 jumps ahead:
            // "command", though enqueued last, goes out before "query2".
            Assert.Equal(new[] { "send query1", "send command", "send query2" }, owner.Seen());
            comm.Dispose();
        }

        [Fact]
        public void UnansweredRequestsFailThenStrikeOutUnlessAHeartbeatComesBack()
        {
            Owner owner = new Owner();
            PriorityCommUtil<string> comm = new PriorityCommUtil<string>(owner, 2);
            comm.Enqueue("a", 1);
            comm.Enqueue("b", 1);
            // Neither request is answered: "a" fails after the response time, then "b" is sent and
            // fails too.
            Assert.True(Until.True(() => owner.Count("failed") == 2, 5));
            Assert.Contains("send b", owner.Seen());
            comm.ReceivedHeartbeat();                               // the row starts again

            comm.Enqueue("c", 1);
            comm.Enqueue("d", 1);
            comm.Enqueue("e", 1);
            // After the heartbeat restarts the row, three more unanswered requests fail (five
            // failures in all), and the strikeout is the last call recorded.
            Assert.True(Until.True(() => owner.Count("strikeout") == 1, 5));
            Assert.Equal(5, owner.Count("failed"));
            Assert.Equal("strikeout", owner.Seen()[owner.Seen().Length - 1]);
            comm.Dispose();
        }

        [Fact]
        public void StartBeatsAndInitializesUntilInitialized()
        {
            Owner owner = new Owner();
            PriorityCommUtil<string> comm = new PriorityCommUtil<string>(owner, 2);
            comm.AutoInitialize = true;
            Assert.False(comm.IsReady());
            comm.Start();
            Assert.True(comm.IsReady());
            // With AutoInitialize set and the owner not yet initialized, Start sends a heartbeat,
            // then asks for initialization, and the queue becomes ready.
            Assert.Equal(new[] { "heartbeat", "initialize" }, owner.Seen());

            owner.Initialized = true;
            comm.Stop();
            comm.Start();
            // Once the owner reports that it is initialized, a restart only sends the heartbeat.
            Assert.Equal(new[] { "heartbeat", "initialize", "heartbeat" }, owner.Seen());

            comm.Enqueue("a", 1);
            comm.Clear();                                           // the awaited request is dropped
            comm.Enqueue("b", 1);
            // After Clear, "b" is sent even though "a" was never answered.
            Assert.Contains("send b", owner.Seen());
            comm.Dispose();
        }

        private class Listener : ITCPTransportListener
        {
            public List<string> Messages = new List<string>();
            public bool Connected;
            public void DataReceived(string msg, int length) { lock (this.Messages) { this.Messages.Add(msg); } }
            public void ConnectStatusChange(bool state) { this.Connected = state; }
            public void ErrorChange(string error) { }
        }

        [Fact]
        public void TransportSplitsTheStreamIntoMessages()
        {
            // A loopback address and the same port, 1487, that the hub uses.
            TcpListener server = new TcpListener(IPAddress.Parse("127.0.0.9"), 1487);
            server.Start();
            Listener listener = new Listener();
            TCPTransportComm transport = new TCPTransportComm(listener, "127.0.0.9");
            transport.Connect();
            Socket peer = server.AcceptSocket();
            // The connect status arrives through the listener, possibly later, so it is polled.
            Assert.True(Until.True(() => listener.Connected, 5));

            // Messages end at ';' and keep it: "!A;" and "!BB;" are delivered, while "!C" waits
            // for the next read, "C;", to become "!CC;".
            peer.Send(Encoding.ASCII.GetBytes("!A;!BB;!C"));
            Assert.True(Until.True(() => listener.Messages.Count == 2, 5));
            peer.Send(Encoding.ASCII.GetBytes("C;"));
            Assert.True(Until.True(() => listener.Messages.Count == 3, 5));
            Assert.Equal(new[] { "!A;", "!BB;", "!CC;" }, listener.Messages);

            peer.Dispose();
            Assert.True(Until.True(() => !listener.Connected, 5));  // the far end closed
            transport.Dispose();
            server.Stop();
        }
    }
}
