/*
 * Each command gives a usage line and an Execute that returns false on a wrong argument count, and
 * help always returns false, so the loop prints that usage. Local commands touch only the client's
 * file system. The remote file commands serialize one request with WftFormatter, send its bytes
 * through WftNetworking, then block for one reply and cast it to the expected type. Requests and
 * replies thus alternate on the shared stream, and a reply of another type makes the cast throw
 * InvalidCastException.
 */
using System;
using System.IO;

using wft_helpers;

namespace wft_client
{
    interface IWftCommand
    {
        string GetUsage();
        bool Execute(Stream stream, string[] args);
    }

    class WftExitCommand : IWftCommand
    {
        public string GetUsage()
        {
            return "[!]\texit";
        }

        public bool Execute(Stream stream, string[] args)
        {
            var formatter = new WftFormatter();
            // The close message carries status 0, and the client exits right after sending it,
            // without waiting for a reply.
            WftCloseMessage close_msg = new WftCloseMessage(0);

            MemoryStream WftMessageSer = new MemoryStream();
            formatter.Serialize(WftMessageSer, close_msg);
            WftNetworking.SendWireMessage(stream, WftMessageSer.ToArray());
            
            Console.WriteLine("[+] Exiting");
            // Environment.Exit ends the process here, so the return below is never reached.
            Environment.Exit(0);
            return true;
        }
    }

    class WftHelpCommand : IWftCommand
    {
        public string GetUsage()
        {
            var factory = new WftCommandFactory<IWftCommand>();
            // Help lists these names in this order, so a command added to the factory appears here
            // only if its name is added too.
            var help_commands = new String[] { "exit", "l_dir", "l_cd", "dir", "cd", "download", "upload" };
            string ret = "";

            ret += "[!] commands:\n";
            ret += "[!]\thelp\n";
            foreach(string command in help_commands)
            {
                var command_args = new string[] { command };
                // Passing false makes an unrecognized name come back as null, which the check
                // below skips, instead of another help object.
                IWftCommand wft_command = factory.GetWftCommand(command_args, false);
                if(wft_command != null)
                {
                    ret += wft_command.GetUsage() + "\n";
                }

            }
            return ret;
        }
        public bool Execute(Stream stream, string[] args)
        {
            // Always false, so the prompt loop prints GetUsage, the full command list; this is how
            // both help and unknown input display it.
            return false;
        }
    }


    class WftLocalDirCommand : IWftCommand
    {
        public string GetUsage()
        {
            return "[!]\tl_dir";
        }
        public bool Execute(Stream stream, string[] args)
        {
            // Lists the process's current directory, which l_cd changes.
            string pwd = Directory.GetCurrentDirectory();
            foreach (var entry in Directory.EnumerateFileSystemEntries(pwd))
            {
                Console.WriteLine("[LOCAL] {0}", entry);
            }
            return true;
        }
    }

    class WftLocalChangeDirCommand : IWftCommand
    {
        public string GetUsage()
        {
            return "[!]\tl_cd PATH";
        }
        public bool Execute(Stream stream, string[] args)
        {
            if(args.Length != 2)
            {
                return false;
            }
            // A missing directory prints a message but returns true, so the usage line is not
            // printed as well.
            if (!Directory.Exists(args[1]))
            {
                Console.WriteLine("[-] {0} does not exist", args[1]);
                return true;
            }
            // This changes the working directory of the whole process, so later relative local
            // paths in download and upload resolve against it.
            Directory.SetCurrentDirectory(args[1]);
            return true;
        }
    }

    class WftDirCommand : IWftCommand
    {
        public string GetUsage()
        {
            return "[!]\tdir [REMOTE_PATH]";
        }
        public bool Execute(Stream stream, string[] args)
        {
            var formatter = new WftFormatter();
            // With no argument, or with two or more, an empty path is sent. For example, "dir a b"
            // splits into three parts and sends "".
            string DirPath = "";
            if (args.Length == 2)
            {
                DirPath = args[1];
            }
            WftDirMessage dir_msg = new WftDirMessage(DirPath);

            MemoryStream WftMessageSer = new MemoryStream();
            formatter.Serialize(WftMessageSer, dir_msg);
            WftNetworking.SendWireMessage(stream, WftMessageSer.ToArray());

            // Blocks until the server's single reply arrives, then prints each Dirs entry on its
            // own line.
            MemoryStream WireMessage = new MemoryStream(WftNetworking.RecvWireMessage(stream));
            WftDirRespMessage dirResponse = (WftDirRespMessage)formatter.Deserialize(WireMessage);
            foreach (var dir in dirResponse.Dirs)
            {
                Console.WriteLine("[REMOTE] {0}", dir);
            }

            return true;

        }
    }

    class WftCdCommand : IWftCommand
    {
        public string GetUsage()
        {
            return "[+]\tcd PATH";
        }
        public bool Execute(Stream stream, string[] args)
        {
            var formatter = new WftFormatter();
            if(args.Length!=2)
            {
                return false;
            }
            WftCdMessage cd_msg = new WftCdMessage(args[1]);

            MemoryStream WftMessageSer = new MemoryStream();
            formatter.Serialize(WftMessageSer, cd_msg);
            WftNetworking.SendWireMessage(stream, WftMessageSer.ToArray());

            MemoryStream WireMessage = new MemoryStream(WftNetworking.RecvWireMessage(stream));
            WftStatusMessage statusMessage = (WftStatusMessage)formatter.Deserialize(WireMessage);
            // Any nonzero code is printed, but true is still returned, so no usage line follows.
            if(statusMessage.StatusCode != 0)
            {
                Console.WriteLine("[-] Bad response: {0}", statusMessage.StatusCode);
            }
            
            return true;
        }
    }

    class WftDownloadCommand : IWftCommand
    {
        public string GetUsage()
        {
            return "[!]\tdownload REMOTE_PATH LOCAL_PATH";
        }
        public bool Execute(Stream stream, string[] args)
        {
            var formatter = new WftFormatter();
            if (args.Length != 3)
            {
                return false;
            }

            // Only the remote path is sent; args[2] is used locally once the reply arrives.
            WftDownloadMessage downloadMessage = new WftDownloadMessage(args[1]);
            MemoryStream WftMessageSer = new MemoryStream();
            formatter.Serialize(WftMessageSer, downloadMessage);
            WftNetworking.SendWireMessage(stream, WftMessageSer.ToArray());

            MemoryStream WireMessage = new MemoryStream(WftNetworking.RecvWireMessage(stream));
            WftDownloadDataMessage downloadResponse = (WftDownloadDataMessage)formatter.Deserialize(WireMessage);
            // An empty FileData writes nothing, so no local file is created or overwritten.
            // Otherwise WriteAllBytes replaces any existing file at LOCAL_PATH.
            if(downloadResponse.FileData.Length != 0)
            {
                File.WriteAllBytes(args[2], downloadResponse.FileData);
            }
            
            return true;
        }
    }

    class WftUploadCommand : IWftCommand
    {
        public string GetUsage()
        {
            return "[!]\tupload LOCAL_PATH REMOTE_PATH";
        }
        public bool Execute(Stream stream, string[] args)
        {
            var formatter = new WftFormatter();
            if (args.Length != 3)
            {
                return false;
            }
            // A missing local file returns true, so the message is shown without the usage line.
            if (!File.Exists(args[1]))
            {
                Console.WriteLine("[!] {0} does not exits", args[1]);
                return true;
            }

            // The whole file is read into memory and sent as one message.
            var data = File.ReadAllBytes(args[1]);
            WftUploadMessage uploadMessage = new WftUploadMessage(args[2], data);

            MemoryStream WftMessageSer = new MemoryStream();
            formatter.Serialize(WftMessageSer, uploadMessage);
            WftNetworking.SendWireMessage(stream, WftMessageSer.ToArray());

            // get the reply
            MemoryStream WireMessage = new MemoryStream(WftNetworking.RecvWireMessage(stream));
            WftStatusMessage statusMessage = (WftStatusMessage)formatter.Deserialize(WireMessage);
            // Same status handling as cd: nonzero codes are printed, and the command still counts
            // as run.
            if (statusMessage.StatusCode != 0)
            {
                Console.WriteLine("[-] Bad response: {0}", statusMessage.StatusCode);
            }

            return true;
        }
    }
}
