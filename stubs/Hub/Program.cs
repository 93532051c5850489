// Starts the hub stand-in: dotnet run --project stubs/Hub -- ADDRESS ID:NAME:ROOM ...
using System;
using System.Linq;

namespace Hub
{
    public class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: Hub ADDRESS ID:NAME:ROOM ...");
                return 2;
            }
            HubStandIn hub = new HubStandIn(args[0], args.Skip(1));
            hub.Start();
            Console.WriteLine("hub stand-in listening on {0}:{1}", args[0], HubStandIn.PORT);

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length > 0 && !hub.Input(line)) Console.WriteLine("usage: !RAW;  |  ID Enl  |  ID ok");
            }
            // With standard input closed it serves on until stopped.
            System.Threading.Thread.Sleep(System.Threading.Timeout.Infinite);
            return 0;
        }
    }
}
