/*
 * Pairs a reply's raw text with a stored position and rotation; the position is reported inverted.
 */
namespace DorraRix
{
    public class ResponseMotorPositionRotation : Response
    {
        private ushort position;
        private ushort rotation;

        public ResponseMotorPositionRotation(string response, ushort position, ushort rotation) : base(response)
        {
            this.position = position;
            this.rotation = rotation;
        }

        public ushort GetPosition()
        {
            // Inverts the stored position on a 0–100 scale, so a stored 30 returns 70; a stored
            // value above 100 wraps in the ushort cast, for example 101 gives 65535.
            return (ushort)(100 - this.position);
        }

        public ushort GetRotation()
        {
            return this.rotation;
        }
    }
}
