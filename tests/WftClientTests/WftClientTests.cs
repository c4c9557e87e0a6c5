using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

using wft_helpers;
using Xunit;

namespace wft_client_tests
{
    // Runs the stand-in server in a temporary folder and the client as a user does, with its commands on standard input.
    public sealed class WftClientTests : IDisposable
    {
        /// <summary>
        /// Bounds both the wait for the server's first line and each client run, so a hang fails
        /// the test instead of blocking.
        /// </summary>
        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(60);
        private readonly string serverDir = Directory.CreateTempSubdirectory("wft-server").FullName;
        private readonly string clientDir = Directory.CreateTempSubdirectory("wft-client").FullName;
        private readonly Process server;
        private readonly int port;

        public WftClientTests()
        {
            // Binding port 0 makes the OS choose a free port, which is read and released for the
            // server to bind.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Directory.CreateDirectory(Path.Combine(serverDir, "sub"));
            File.WriteAllText(Path.Combine(serverDir, "remote.txt"), "remote");
            File.WriteAllText(Path.Combine(serverDir, "sub", "deep.txt"), "deep");
            server = Start("WftServer.dll", serverDir, port.ToString());
            // The server prints its line only after listener.Start, so once it arrives,
            // connections are accepted.
            if (!server.StandardOutput.ReadLineAsync().Wait(Timeout))
            {
                // Cleans up here because the throw leaves no instance for xUnit to dispose.
                Dispose();
                throw new TimeoutException("the server did not start");
            }
        }

        public void Dispose()
        {
            // Kills the whole process tree, since the server loops forever and never exits by
            // itself.
            server.Kill(true);
            server.Dispose();
            Directory.Delete(serverDir, true);
            Directory.Delete(clientDir, true);
        }

        private static Process Start(string dll, string dir, string args)
        {
            // The DLLs must sit beside the test assembly. The arguments are joined by a space, so
            // each space-separated word becomes its own argument.
            var info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, dll) + " " + args)
            {
                WorkingDirectory = dir,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            return Process.Start(info);
        }

        private (string Output, int ExitCode) Run(string args, params string[] commands)
        {
            using Process client = Start("WftClientMain.dll", clientDir, args);
            // Reading starts before any input is written, so a full output pipe cannot stall the
            // client.
            Task<string> output = client.StandardOutput.ReadToEndAsync();
            foreach (string command in commands)
            {
                client.StandardInput.WriteLine(command);
            }
            // Closing input gives the client end of input, which the exit test expects to act like
            // exit.
            client.StandardInput.Close();
            if (!client.WaitForExit(Timeout))
            {
                client.Kill(true);
                throw new TimeoutException("the client did not exit");
            }
            return (output.Result, client.ExitCode);
        }

        private string Client(params string[] commands)
        {
            // For example, Client("dir") sends "dir" and then "exit".
            var result = Run("127.0.0.1 " + port, [.. commands, "exit"]);
            Assert.Equal(0, result.ExitCode);
            return result.Output;
        }

        [Fact]
        public void WrongArgumentCountPrintsUsageWithoutPrompt()
        {
            string output = Run("127.0.0.1").Output;
            Assert.Contains("[!] Usage: WftClientMain SERVER_IP SERVER_PORT", output);
            Assert.DoesNotContain("WFT (", output);
        }

        [Fact]
        public void HelpAndUnknownWordPrintCommandList()
        {
            string output = Client("help", "bogus");
            // Three pieces mean the command list appears exactly twice: once for help and once for
            // the unknown word.
            Assert.Equal(3, output.Split("[!] commands:\n[!]\thelp\n[!]\texit\n[!]\tl_dir\n").Length);
            Assert.Contains("[!]\tupload LOCAL_PATH REMOTE_PATH\n", output);
        }

        [Fact]
        public void ExitOrEndOfInputSaysSoAndEndsWithZero()
        {
            Assert.Contains("[+] Exiting", Client());
            var result = Run("127.0.0.1 " + port, "help");
            Assert.Equal(0, result.ExitCode);
            Assert.Contains("[+] Exiting", result.Output);
        }

        [Fact]
        public void LocalDirListsClientFolder()
        {
            File.WriteAllText(Path.Combine(clientDir, "local.txt"), "local");
            // The / before the name expects a Unix-style path.
            Assert.Matches(@"\[LOCAL\] \S*/local\.txt", Client("l_dir"));
        }

        [Fact]
        public void LocalCdChangesFolderOrSaysWhy()
        {
            File.WriteAllText(Path.Combine(clientDir, "top.txt"), "top");
            Directory.CreateDirectory(Path.Combine(clientDir, "inner"));
            File.WriteAllText(Path.Combine(clientDir, "inner", "in.txt"), "in");
            string output = Client("l_cd inner", "l_dir", "l_cd missing", "l_cd");
            Assert.Matches(@"\[LOCAL\] \S*/inner/in\.txt", output);
            Assert.DoesNotContain("top.txt", output);
            Assert.Contains("[-] missing does not exist", output);
            Assert.Contains("[!]\tl_cd PATH", output);
        }

        [Fact]
        public void DirListsServerFolderAndSubfolder()
        {
            string output = Client("dir", "dir sub");
            Assert.Matches(@"\[REMOTE\] \S*/remote\.txt", output);
            // The \n right after sub matches the folder entry itself, not its contents.
            Assert.Matches(@"\[REMOTE\] \S*/sub\n", output);
            Assert.Matches(@"\[REMOTE\] \S*/sub/deep\.txt", output);
        }

        [Fact]
        public void CdChangesServerFolderOrReportsBadResponse()
        {
            // cd missing gets status 1 from the server, which the test expects the client to
            // report as a bad response.
            string output = Client("cd sub", "dir", "cd missing");
            Assert.Matches(@"\[REMOTE\] \S*/sub/deep\.txt", output);
            Assert.DoesNotContain("remote.txt", output);
            Assert.Contains("[-] Bad response:", output);
        }

        [Fact]
        public void DownloadCopiesServerFileOrWritesNothing()
        {
            // Seeded with 7 so the bytes repeat from run to run. As base64 inside JSON the reply
            // is about 4 MiB, far past the 65536-byte first read, so the receive buffer doubles
            // several times.
            byte[] data = new byte[3 * 1024 * 1024];
            new Random(7).NextBytes(data);
            File.WriteAllBytes(Path.Combine(serverDir, "Big.bin"), data);
            Client("download Big.bin Copy.bin", "download missing.bin none.bin");
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(clientDir, "Copy.bin")));
            // The server answers a missing file with empty data.
            Assert.False(File.Exists(Path.Combine(clientDir, "none.bin")));
        }

        [Fact]
        public void UploadCopiesLocalFileOrSaysItIsMissing()
        {
            byte[] data = Encoding.UTF8.GetBytes("uploaded bytes");
            File.WriteAllBytes(Path.Combine(clientDir, "up.bin"), data);
            string output = Client("upload up.bin sub/put.bin", "upload missing.bin x.bin");
            // The server resolves sub/put.bin against its current folder, serverDir.
            Assert.Equal(data, File.ReadAllBytes(Path.Combine(serverDir, "sub", "put.bin")));
            Assert.Contains("[!] missing.bin does not exits", output);
        }

        [Fact]
        public void FormatterMakesOnlyWftMessages()
        {
            var formatter = new WftFormatter();
            // A "$type" outside WftMessage's list must throw instead of building another class.
            var stream = new MemoryStream(Encoding.UTF8.GetBytes("{\"$type\":\"System.IO.FileInfo\",\"fileName\":\"x\"}"));
            Assert.Throws<JsonException>(() => formatter.Deserialize(stream));
        }
    }
}
