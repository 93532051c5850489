/*
 * Pairs a reply's raw text with the room value given at construction, which GetRoom returns
 * unchanged.
 */
namespace DorraRix
{
    public class ResponseMotorRoom : Response
    {
        private string room;

        public ResponseMotorRoom(string response, string room) : base(response)
        {
            this.room = room;
        }

        public string GetRoom()
        {
            return this.room;
        }
    }
}
