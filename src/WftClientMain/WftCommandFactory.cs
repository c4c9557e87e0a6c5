/*
 * Maps the first word of a split input line, case-insensitively, to a new command object. Unknown
 * words give either the help command or null, depending on the caller.
 */
using System;

namespace wft_client
{
    interface IWftCommandFactory
    {
        IWftCommand GetWftCommand(string[] args);
    }

    class WftCommandFactory<T> : IWftCommandFactory where T : IWftCommand
    {
        public IWftCommand GetWftCommand(string[] args, bool RetHelp)
        {
            // Run never reaches this, because splitting an empty line gives one empty string,
            // which falls to the default case instead.
            if(args.Length == 0)
            {
                return new WftHelpCommand();
            }

            switch (args[0].ToLower())
            {
                case "exit":
                    return new WftExitCommand();
                case "l_dir":
                    return new WftLocalDirCommand();
                case "l_cd":
                    return new WftLocalChangeDirCommand();
                case "dir":
                    return new WftDirCommand();
                case "cd":
                    return new WftCdCommand();
                case "download":
                    return new WftDownloadCommand();
                case "upload":
                    return new WftUploadCommand();
                default:
                    {
                        // Unknown words, including "" and "help", give a help command to the
                        // prompt loop. WftHelpCommand asks for null here so it can skip them.
                        if (RetHelp)
                        {
                            return new WftHelpCommand();
                        }
                        else
                        {
                            return null;
                        }
                    }
            }
        }
        public IWftCommand GetWftCommand(string[] args) { return GetWftCommand(args, true); }
    }
}
