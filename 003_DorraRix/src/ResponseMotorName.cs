/*
 * Pairs a reply's raw text with the motor name given at construction, which GetName returns
 * unchanged.
 */
namespace DorraRix
{
    public class ResponseMotorName : Response
    {
        private string name;

        public ResponseMotorName(string response, string name) : base(response)
        {
            this.name = name;
        }

        public string GetName()
        {
            return this.name;
        }
    }
}
