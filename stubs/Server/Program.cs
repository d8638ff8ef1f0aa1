// Stand-in for the game's online server (not the real one): command-line entry point.
using System;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Hosting;

namespace Server
{
    public static class Program
    {
        /// <summary>
        /// Runs the stand-in until Ctrl+C. Accepts `--urls http://127.0.0.1:PORT` (or
        /// `--urls=...`) or a single port number; the default port is 5080.
        /// </summary>
        public static int Main(string[] args)
        {
            string url = "http://127.0.0.1:" + GameServer.DefaultPort;
            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                if (arg == "--urls" && i + 1 < args.Length)
                    url = args[++i];
                else if (arg.StartsWith("--urls=", StringComparison.Ordinal))
                    url = arg.Substring("--urls=".Length);
                else if (int.TryParse(arg, out int port) && port > 0 && port < 65536)
                    url = "http://127.0.0.1:" + port;
                else
                {
                    Console.Error.WriteLine("Usage: Server [PORT | --urls http://127.0.0.1:PORT]");
                    return 2;
                }
            }

            WebApplication app;
            try
            {
                app = GameServer.Start(url);
            }
            catch (ArgumentException e)
            {
                Console.Error.WriteLine(e.Message);
                return 2;
            }
            Console.WriteLine("Stand-in game server listening on " + string.Join(", ", app.Urls) + " (Ctrl+C to stop)");
            app.WaitForShutdown();
            return 0;
        }
    }
}
