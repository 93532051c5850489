// Stand-in for Crestron's SIMPL# SDK, which no registry serves: only the members this project calls.
using System;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Crestron.SimplSharp.CrestronSockets
{
    public enum SocketStatus
    {
        SOCKET_STATUS_NO_CONNECT,
        SOCKET_STATUS_WAITING,
        SOCKET_STATUS_CONNECTED,
        SOCKET_STATUS_CONNECT_FAILED,
        SOCKET_STATUS_BROKEN_REMOTELY,
        SOCKET_STATUS_BROKEN_LOCALLY,
        SOCKET_STATUS_DNS_LOOKUP,
        SOCKET_STATUS_DNS_FAILED,
        SOCKET_STATUS_DNS_RESOLVED,
        SOCKET_STATUS_LINK_LOST,
        SOCKET_STATUS_SOCKET_NOT_EXIST
    }

    public delegate void TCPClientSocketStatusChangeEventHandler(TCPClient myTCPClient, SocketStatus clientSocketStatus);
    public delegate void TCPClientConnectCallback(TCPClient myTCPClient);
    public delegate void TCPClientReceiveCallback(TCPClient myTCPClient, int numberOfBytesReceived);

    /// <summary>
    /// A TCP client over System.Net.Sockets. SocketStatusChange is raised on connect, on a failed
    /// connect, when the far end closes and on DisconnectFromServer; Dispose closes silently.
    /// </summary>
    public class TCPClient : IDisposable
    {
        private string address;
        private int port;
        private Socket socket;
        private object sync = new object();

        public event TCPClientSocketStatusChangeEventHandler SocketStatusChange;

        public byte[] IncomingDataBuffer { get; private set; }

        public SocketStatus ClientStatus { get; private set; }

        public TCPClient(string addressToConnectTo, int portNumber, int bufferSize)
        {
            this.address = addressToConnectTo;
            this.port = portNumber;
            this.IncomingDataBuffer = new byte[bufferSize];
            this.ClientStatus = SocketStatus.SOCKET_STATUS_NO_CONNECT;
        }

        /// <summary>
        /// Connects on a thread-pool thread, raises the status, then calls back either way.
        /// </summary>
        public void ConnectToServerAsync(TCPClientConnectCallback callback)
        {
            Task.Run(() =>
            {
                Socket connecting = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                lock (this.sync) { this.socket = connecting; }
                try
                {
                    connecting.Connect(this.address, this.port);
                    this.SetStatus(connecting, SocketStatus.SOCKET_STATUS_CONNECTED);
                }
                catch (Exception)
                {
                    this.SetStatus(connecting, SocketStatus.SOCKET_STATUS_CONNECT_FAILED);
                }
                callback(this);
            });
        }

        /// <summary>
        /// Waits for data on a thread-pool thread and calls back with the count read into
        /// IncomingDataBuffer, or with 0 once the far end has closed. Does nothing unless connected.
        /// </summary>
        public void ReceiveDataAsync(TCPClientReceiveCallback callback)
        {
            Socket reading;
            lock (this.sync)
            {
                if (this.ClientStatus != SocketStatus.SOCKET_STATUS_CONNECTED) return;
                reading = this.socket;
            }
            Task.Run(async () =>
            {
                int count = 0;
                try
                {
                    count = await reading.ReceiveAsync(new ArraySegment<byte>(this.IncomingDataBuffer), SocketFlags.None);
                }
                catch (Exception) { }

                // A socket closed or replaced here ends quietly.
                if (count == 0 && !this.SetStatus(reading, SocketStatus.SOCKET_STATUS_BROKEN_REMOTELY)) return;
                callback(this, count);
            });
        }

        public void SendData(byte[] data, int count)
        {
            Socket writing;
            lock (this.sync) { writing = this.socket; }
            writing.Send(data, 0, count, SocketFlags.None);
        }

        public void DisconnectFromServer()
        {
            Socket closing;
            lock (this.sync) { closing = this.socket; }
            if (closing != null) this.SetStatus(closing, SocketStatus.SOCKET_STATUS_BROKEN_LOCALLY);
        }

        public void Dispose()
        {
            lock (this.sync)
            {
                if (this.socket != null) this.socket.Dispose();
                this.socket = null;
            }
        }

        /// <summary>
        /// Sets and raises a status for the socket still in use; a status that ends a connection
        /// closes it. Returns false when the socket is no longer this client's or nothing changes.
        /// </summary>
        private bool SetStatus(Socket current, SocketStatus status)
        {
            lock (this.sync)
            {
                if (current != this.socket || status == this.ClientStatus) return false;
                this.ClientStatus = status;
                if (status != SocketStatus.SOCKET_STATUS_CONNECTED)
                {
                    current.Dispose();
                    this.socket = null;
                }
            }
            TCPClientSocketStatusChangeEventHandler handler = this.SocketStatusChange;
            if (handler != null) handler(this, status);
            return true;
        }
    }
}
