/*
 * Connects once over TCP and runs an endless prompt loop. Each typed line becomes a command object
 * that talks to the server over the one shared stream.
 */
using System;
using System.Net.Sockets;
using System.IO;

namespace wft_client
{
    class WftClient
    {
        private string ip { get; set; }
        private int port { get; set; }

        public WftClient(string ip, string port)
        {
            this.ip = ip;
            // Int32.Parse throws FormatException for a non-numeric port string.
            this.port = Int32.Parse(port);
        }

        public void Run()
        {
            TcpClient client = new TcpClient(ip, port);
            Stream networkStream = client.GetStream();

            var factory = new WftCommandFactory<IWftCommand>();

            while (true)
            {
                Console.Write("[+] WFT ({0}:{1})> ", ip, port);
                // End of input makes ReadLine return null, which maps to "exit" so the session is
                // closed.
                var raw_input = (Console.ReadLine() ?? "exit").Trim();
                string[] command = raw_input.Split(' ');
                var wft_command = factory.GetWftCommand(command);

                // A false result means the arguments were not accepted, so the command's usage is
                // shown and the loop continues.
                if(!wft_command.Execute(networkStream, command))
                {
                    Console.WriteLine(wft_command.GetUsage());
                }
            }
        }
    }
}
