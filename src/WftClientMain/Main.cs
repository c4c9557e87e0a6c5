/*
 * Entry point: requires exactly a server address and port on the command line, then hands them to
 * WftClient and runs its prompt loop.
 */
using System;

namespace wft_client
{
    class WftClientMain
    {
        static void Main(string[] args)
        {
            Console.WriteLine("[+] Wacky File Transfer Client");
            if(args.Length != 2)
            {
                Console.WriteLine("[!] Usage: {0} SERVER_IP SERVER_PORT",System.AppDomain.CurrentDomain.FriendlyName);
                return;
            }
            WftClient client = new WftClient(args[0], args[1]);
            client.Run();
        }
    }
}
