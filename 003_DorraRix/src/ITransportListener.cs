/*
 * TCPTransportComm passes each semicolon-terminated message here, along with its length.
 */
namespace DorraRix
{
    public interface ITransportListener
    {
        void DataReceived(string msg, int length);

    }
}
