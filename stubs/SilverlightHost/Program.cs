// The browser and plug-in stand-in's command line: starts the application, then reads typed
// commands (frames N, click NAME, press KEY, release KEY, select NAME INDEX, type NAME TEXT,
// show [NAME]) one a line from standard input; the end of input raises Exit.
using System;
using System.Collections.Generic;

namespace SilverlightHost
{
    public static class Program
    {
        /// <summary>
        /// Arguments: [--site URL] [--storage FOLDER] [key=value ...] (the page's init parameters).
        /// </summary>
        public static int Main(string[] args)
        {
            string site = null;
            string storage = null;
            Dictionary<string, string> initParams = new Dictionary<string, string>();

            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--site") { site = args[++i]; }
                else if (args[i] == "--storage") { storage = args[++i]; }
                else
                {
                    int split = args[i].IndexOf('=');
                    initParams[args[i].Substring(0, split)] = args[i].Substring(split + 1);
                }
            }

            PluginHost host = new PluginHost(site, initParams, storage) { RealTime = true };
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                Console.Write(host.Execute(line));
            }
            host.Exit();
            return 0;
        }
    }
}
