using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SilverlightHost;
using SuperShootEmUp.Components;
using Xunit;

// The game keeps static state (Application.Current, Common), so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SuperShootEmUp.Tests
{
    /// <summary>
    /// Starts the game through the host, as the page and the plug-in did.
    /// </summary>
    public static class GameHost
    {
        /// <summary>
        /// A new start with its own storage folder; initParams are "key=value".
        /// </summary>
        public static PluginHost Start(params string[] initParams)
        {
            return Start(null, NewStorage(), initParams);
        }

        public static PluginHost Start(string site, string storage, params string[] initParams)
        {
            Common.Username = string.Empty;
            Common.ShowFPS = false;
            return new PluginHost(site, initParams.ToDictionary(p => p.Split('=')[0], p => p.Split('=')[1]), storage);
        }

        public static string NewStorage()
        {
            return Path.Combine(Path.GetTempPath(), "SuperShootEmUp.Tests", Guid.NewGuid().ToString("N"));
        }

        public static T Get<T>(this PluginHost host, string name) where T : UIElement
        {
            return (T)host.Find(name);
        }

        /// <summary>
        /// Runs the commands, one a line, and returns what they print.
        /// </summary>
        public static string Run(this PluginHost host, params string[] commands)
        {
            return string.Concat(commands.Select(host.Execute));
        }

        /// <summary>
        /// The level that MainPage shows in GameRoot.
        /// </summary>
        public static Level Level(this PluginHost host)
        {
            return host.Get<Canvas>("GameRoot").Children.OfType<Level>().Single();
        }
    }
}
