// Stand-in for the WFT server, which is another program and not part of this source.
// It serves the folder it is started in, on 127.0.0.1 and the port given, to one client at a time.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;

using wft_helpers;

namespace wft_server
{
    class WftServer
    {
        static void Main(string[] args)
        {
            var listener = new TcpListener(IPAddress.Loopback, Int32.Parse(args[0]));
            listener.Start();
            Console.WriteLine("[+] WFT stand-in server on 127.0.0.1:{0}, serving {1}", args[0], Directory.GetCurrentDirectory());
            var formatter = new WftFormatter();
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    Stream stream = client.GetStream();
                    try
                    {
                        WftMessage request;
                        while (!((request = formatter.Deserialize(new MemoryStream(WftNetworking.RecvWireMessage(stream)))) is WftCloseMessage))
                        {
                            MemoryStream reply = new MemoryStream();
                            formatter.Serialize(reply, Answer(request));
                            WftNetworking.SendWireMessage(stream, reply.ToArray());
                        }
                    }
                    catch (IOException)
                    {
                        // the client went away without closing: wait for the next one
                    }
                }
            }
        }

        static WftMessage Answer(WftMessage request)
        {
            switch (request)
            {
                case WftDirMessage dir:
                    string path = Path.Combine(Directory.GetCurrentDirectory(), dir.Path);
                    return new WftDirRespMessage(Directory.Exists(path) ? Directory.GetFileSystemEntries(path) : new string[0]);
                case WftCdMessage cd:
                    if (!Directory.Exists(cd.Path))
                    {
                        return new WftStatusMessage(1);
                    }
                    Directory.SetCurrentDirectory(cd.Path);
                    return new WftStatusMessage(0);
                case WftDownloadMessage download:
                    return new WftDownloadDataMessage(File.Exists(download.Path) ? File.ReadAllBytes(download.Path) : new byte[0]);
                case WftUploadMessage upload:
                    try
                    {
                        File.WriteAllBytes(upload.Path, upload.Data);
                        return new WftStatusMessage(0);
                    }
                    catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                    {
                        return new WftStatusMessage(1);
                    }
                default:
                    throw new InvalidDataException("unexpected message " + request.GetType().Name);
            }
        }
    }
}
