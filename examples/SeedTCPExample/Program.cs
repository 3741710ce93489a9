/*
 * Runs one command against the first device that answers. It prints the local addresses, scans the
 * hosts after COMMAND for a listener on PORT, and connects slot 0 to the first host found. It then
 * sends the command with a newline, prints the reply and disconnects.
 */
using System;
using System.Linq;
using System.Text;
using SeedTCPlibv4;

namespace SeedTCPExample
{
    // Does a COM client's part: SeedTCPExample PORT COMMAND HOST [HOST ...]
    class Program
    {
        static int Main(string[] args)
        {
            int port = int.Parse(args[0]);
            string[] hosts = args.Skip(2).ToArray();
            mSeedTCP m = new mSeedTCP();
            Console.WriteLine("Init: " + m.Init(1));
            Console.WriteLine("This machine: " + string.Join(" ", m.HostAddresses()));
            string[] found = m.Scan(ref hosts, port, 1000, true);
            Console.WriteLine("Scan found: " + string.Join(" ", found));
            // Scan reports "nothing found" as a single empty string, not as an empty array.
            if (found[0] == "")
            {
                Console.WriteLine("No device found on port " + port);
                return 1;
            }
            Console.WriteLine("Connect " + found[0] + ": " + m.Connect(0, found[0], port, 2000));
            byte[] cmd = Encoding.ASCII.GetBytes(args[1] + "\n");
            Console.WriteLine("WriteCommand: " + m.WriteCommand(0, ref cmd));
            byte[] resp = new byte[256];
            Console.WriteLine("ReadCommandResponse: " + m.ReadCommandResponse(0, ref resp, 2000));
            // ReadCommandResponse zero-fills the buffer past the received bytes, so trimming '\0'
            // and '\n' leaves only the reply text.
            Console.WriteLine("Answer: " + Encoding.ASCII.GetString(resp).TrimEnd('\0', '\n'));
            Console.WriteLine("Disconnect: " + m.Disconnect(0));
            return 0;
        }
    }
}
