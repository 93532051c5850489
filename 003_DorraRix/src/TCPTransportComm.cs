using System;
using CCI_Library;
using Crestron.SimplSharp.CrestronSockets;

namespace DorraRix {
	/// <summary>
	/// TCP transport to the hub on a fixed port; splits incoming bytes into messages ending in ';'
	/// and forwards data, errors and connection changes to one listener.
	/// </summary>
	public class TCPTransportComm :
		ITCPTransport {

		/// <summary>
		/// Receive buffer length handed to each new TCPClient.
		/// </summary>
		private const int BUFFERSIZE = 1024;
		private const int PORT = 1487;

		private string ip;
		private ITCPTransportListener listener;

		/**
		 * The incoming buffer that houses the incoming bytes.
		 */
		private ByteBuffer buffer;

		private TCPClient client;

		public TCPTransportComm(ITCPTransportListener listener, string ip)
		{
			// Set IP Address
			this.ip = ip;

			// Set Listener Handler
			this.listener = listener;

			// Create the buffer
			this.buffer = new ByteBuffer();

			// Set null client
			client = null;
		}

		/// <summary>
		/// Any existing client is torn down first so a reconnect never leaves two sockets or two
		/// status handlers alive.
		/// </summary>
		public void Connect() {
			try {

				if(client != null) { 
					Disconnect(); 
				}
				// Open up a new client with the ipaddress, port and buffer length
				client = new TCPClient(ip, PORT, BUFFERSIZE);

				// Hook up the status handler event
				client.SocketStatusChange += new TCPClientSocketStatusChangeEventHandler(myClient_SocketStatusChange);

				// Connect to the server using the new socket
				client.ConnectToServerAsync(new TCPClientConnectCallback(myClient_TCPClientConnectCallback));

			} catch(Exception e) {
				// Setup failures go to the listener instead of being thrown.
				OnError(e.Message);
			}
		}

		/// <summary>
		/// False whenever no client exists, including after Disconnect or Dispose.
		/// </summary>
		public bool IsConnected() {
			if(client != null) {
				return (client.ClientStatus == Crestron.SimplSharp.CrestronSockets.SocketStatus.SOCKET_STATUS_CONNECTED);
			}
			return false;
		}

		//Async Callback if Connected Successfully
		void myClient_TCPClientConnectCallback(TCPClient myTCPClient) {
			// The client may already have been disposed by the time the connect callback runs.
			if(client != null) { 
				//Async ReceiveData Method. Initial Entry point to the receive method.
				client.ReceiveDataAsync(new TCPClientReceiveCallback(myClient_TCPClientReceiveCallback));
			}
		}

		//Async Callback if TCP Client Receives Data 
		void myClient_TCPClientReceiveCallback(TCPClient myTCPClient, int numberOfBytesReceived) {

			// Nothing received, stop receiving
			if(numberOfBytesReceived == 0) {
				// Returns without queuing another receive, so reading stops until the next
				// Connect.
				return;
			}

			try {

				// Append the received bytes to the buffer
				buffer.Append(myTCPClient.IncomingDataBuffer, numberOfBytesReceived);

				int index = -1;
				// Several messages can arrive in one read; loop until no terminator is left. A
				// trailing partial message stays buffered for the next read. For example "A;B;C"
				// yields "A;" and "B;", keeping "C".
				while((index = buffer.IndexOf(";")) >= 0) {
					// Get the message and do what we need
					string response = buffer.Substring(0, (index + ";".Length));
					// Removes exactly the message just taken so the next search starts at the
					// following message.
					buffer.Delete(0, (index + ";".Length)); // clears the buffer
					OnDataReceived(response, response.Length);
				}

			} catch(Exception e) {
				// A failure drops out of the loop; bytes not yet taken stay in the buffer.
				OnError(e.Message);
			} finally {
				// Repeat the async callback for next time!
				client.ReceiveDataAsync(new TCPClientReceiveCallback(myClient_TCPClientReceiveCallback));
			}

		}
		/// <summary>
		/// Only a connected status reports true; every other listed status, including DNS steps,
		/// reports false.
		/// </summary>
		void myClient_SocketStatusChange(TCPClient myTCPClient, Crestron.SimplSharp.CrestronSockets.SocketStatus clientSocketStatus) {

			switch(clientSocketStatus) {

				case Crestron.SimplSharp.CrestronSockets.SocketStatus.SOCKET_STATUS_CONNECTED: {
					OnConnectionChange(true);
					break;
				}
				case Crestron.SimplSharp.CrestronSockets.SocketStatus.SOCKET_STATUS_NO_CONNECT:
				case Crestron.SimplSharp.CrestronSockets.SocketStatus.SOCKET_STATUS_WAITING:
				case Crestron.SimplSharp.CrestronSockets.SocketStatus.SOCKET_STATUS_CONNECT_FAILED:
				case Crestron.SimplSharp.CrestronSockets.SocketStatus.SOCKET_STATUS_BROKEN_REMOTELY:
				case Crestron.SimplSharp.CrestronSockets.SocketStatus.SOCKET_STATUS_BROKEN_LOCALLY:
				case Crestron.SimplSharp.CrestronSockets.SocketStatus.SOCKET_STATUS_DNS_LOOKUP:
				case Crestron.SimplSharp.CrestronSockets.SocketStatus.SOCKET_STATUS_DNS_FAILED:
				case Crestron.SimplSharp.CrestronSockets.SocketStatus.SOCKET_STATUS_DNS_RESOLVED:
				case Crestron.SimplSharp.CrestronSockets.SocketStatus.SOCKET_STATUS_LINK_LOST:
				case Crestron.SimplSharp.CrestronSockets.SocketStatus.SOCKET_STATUS_SOCKET_NOT_EXIST: {
					OnConnectionChange(false);
					break;
				}
			}

		}

		/**
		 * Disconnects from the client
		 */
		public void Disconnect() {
			// Dispose also sets the client to null, so IsConnected reports false afterwards.
			if(client != null) { 
				client.DisconnectFromServer();
			}
			Dispose();
		}

		public void SendMessage(string msg) {
			// The length argument is not used by the overload this forwards to.
			SendMessage(msg, msg.Length);
		}

		public void SendMessage(string msg, int length) {
			// Every outgoing command is terminated with a carriage return.
			byte[] bytes = StringUtil.toByteArray(msg + "\r");
			client.SendData(bytes, bytes.Length);
		}

		private void OnError(string msg) {
			if(listener != null) { listener.ErrorChange(msg); }
		}

		private void OnDataReceived(string data, int length) {
			if(listener != null) { listener.DataReceived(data, length); }
		}

		private void OnConnectionChange(bool state) {
			if(listener != null) { listener.ConnectStatusChange(state); }
		}

		/// <summary>
		/// Safe to call repeatedly; the client becomes null either way.
		/// </summary>
		public void Dispose() {
			if(client != null) {
				client.Dispose();
			}
			client = null;
		}

	}

}
