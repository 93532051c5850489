/*
 * Pairs a hub reply's raw text with its MAC, which Raltelio reads through GetMac.
 */
namespace DorraRix
{
    public class ResponseHubMac : Response
    {
        private string mac;

        public ResponseHubMac(string response, string mac) : base(response)
        {
            this.mac = mac;
        }

        public string GetMac()
        {
            return this.mac;
        }
    }
}
