// Starts the stand-in servers on loopback for a run of the programs: the pen relay, optionally a
// stand-in pen on it, and the room service of 003; prints the addresses for the RelayAddress
// (001) and ServiceAddress (003) settings and runs until Enter.
using System;
using System.Threading.Tasks;
using Relay;
using RoomService;

namespace StandInServers
{
    internal static class Program
    {
        private const string USAGE = "StandInServers <relay port> <room service port> [<pen id> <scan language id>]";

        private static async Task<int> Main(string[] args)
        {
            if (args.Length != 2 && args.Length != 4)
            {
                Console.WriteLine(USAGE);
                return 1;
            }

            using (var relay = new RelayServer(port: int.Parse(args[0])))
            using (var pen = args.Length == 4 ? new StandInPen(args[2], int.Parse(args[3])) : null)
            {
                if (pen != null)
                    await pen.Start(relay.Address);
                await using (var rooms = await RoomServer.Start(int.Parse(args[1])))
                {
                    Console.WriteLine("RelayAddress:   " + relay.Address);
                    Console.WriteLine("ServiceAddress: " + rooms.Address);
                    if (pen != null)
                        Console.WriteLine("Stand-in pen " + args[2] + " with scan language " + args[3] + " is on the relay.");
                    Console.WriteLine("Press Enter to stop.");
                    Console.ReadLine();
                }
            }
            return 0;
        }
    }
}
