// The host's part of the game's script hook, for running and testing the mod here.
using System;
using System.Text;

namespace Host
{
    public static class Program
    {
        /// <summary>IVVaultHost [game folder] [--build X]: reads commands from standard input, one a line.</summary>
        public static int Main(string[] args)
        {
            string folder = "game";
            string build = "1.2.0.59";
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--build" && i + 1 < args.Length)
                    build = args[++i];
                else
                    folder = args[i];
            }
            Console.OutputEncoding = new UTF8Encoding(false);
            var host = new GameHost(folder, build);
            host.Start();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.Trim().Length == 0)
                    continue;
                if (line.Trim().Equals("quit", StringComparison.OrdinalIgnoreCase))
                    break;
                try
                {
                    string output = host.Run(line);
                    if (output.Length > 0)
                        Console.WriteLine(output);
                }
                catch (Exception ex)
                {
                    Console.WriteLine("error: " + ex);
                }
            }
            return 0;
        }
    }
}
