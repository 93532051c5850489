using System;

namespace DorraRix
{
    /// <summary>
    /// Transport with an explicit connection lifecycle on top of sending.
    /// </summary>
    public interface ITCPTransport :
    ITransport, IDisposable
    {

        /**
		 * Connect to the TCP Port.
		 */
        void Connect();

        /**
		 * Disconnect from the TCP Port.
		 */
        void Disconnect();

        /**
		 * Returns whether the port is connected.
		 */
        bool IsConnected();

    }
}
