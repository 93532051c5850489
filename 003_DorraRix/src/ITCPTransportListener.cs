/*
 * TCPTransportComm calls these with true when the socket connects, false for every other socket
 * state, and with exception messages.
 */
namespace DorraRix
{
    public interface ITCPTransportListener :
    ITransportListener
    {
        void ConnectStatusChange(bool state);
        void ErrorChange(string error);

    }
}
