using System;
namespace DorraRix
{
    /// <summary>
    /// Sends text messages; any framing is left to the implementation.
    /// </summary>
    public interface ITransport :
    IDisposable
    {
        /**
		 * Sends a message through a Transport layer.
		 * @param msg The message to be sent.
		 */
        void SendMessage(string msg);


        /**
		 * Sends a message through a Transport layer.
		 * @param msg The message to be sent.
		 * @param length The length to cut the message short if necessary.
		 */
        void SendMessage(string msg, int length);

    }
}
