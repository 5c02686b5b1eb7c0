// Stand-in for the browser page and the Silverlight plug-in: starts the application from its
// package folder with the page's init parameters, runs frames and takes typed commands.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Silverlight.StandIn;

namespace SilverlightHost
{
    public class PluginHost
    {
        #region Constants

        /// <summary>
        /// The application package the page loads, and its entry point.
        /// </summary>
        private const string PackageName = "SuperShootEmUp2";
        private const string EntryPointType = "SuperShootEmUp2.App";

        #endregion

        #region Constructor

        /// <summary>
        /// site: the address the page loaded the application from (null: its package folder);
        /// storageFolder: where its isolated storage is kept (null: the user's default).
        /// </summary>
        public PluginHost(string site, IDictionary<string, string> initParams, string storageFolder)
        {
            string folder = Path.GetDirectoryName(typeof(PluginHost).Assembly.Location);
            Directory.SetCurrentDirectory(folder);
            Assembly package = Assembly.Load(new AssemblyName(PackageName));
            Uri source = site != null ? new Uri(site, UriKind.Absolute) : new Uri(Path.Combine(folder, PackageName + ".xap"));
            Application = Plugin.Start(package.GetType(EntryPointType, true), source, initParams, storageFolder);
        }

        #endregion

        #region Properties

        public Application Application { get; private set; }

        /// <summary>
        /// True: frames take their real time (1000 / MaxFrameRate ms), as in the plug-in, so that the
        /// site's answers and the clock keep pace with them; false: they run at once.
        /// </summary>
        public bool RealTime { get; set; }

        #endregion

        #region Commands

        /// <summary>
        /// Runs one typed command and returns what it prints.
        /// </summary>
        public string Execute(string line)
        {
            string[] words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) { return string.Empty; }
            string argument = line.Trim().Substring(words[0].Length).Trim();
            switch (words[0])
            {
                case "frames":
                    Frames(int.Parse(argument));
                    return string.Empty;
                case "click":
                    Plugin.Click(FindTarget(argument));
                    return string.Empty;
                case "press":
                    Plugin.KeyDown((Key)Enum.Parse(typeof(Key), argument, true));
                    return string.Empty;
                case "release":
                    Plugin.KeyUp((Key)Enum.Parse(typeof(Key), argument, true));
                    return string.Empty;
                case "select":
                    ((ComboBox)Find(words[1])).SelectedIndex = int.Parse(words[2]);
                    return string.Empty;
                case "type":
                    ((TextBox)Find(words[1])).Text = words.Length > 2 ? words[2] : string.Empty;
                    return string.Empty;
                case "show":
                    return Show(argument.Length > 0 ? Find(argument) : Application.RootVisual);
                default:
                    throw new ArgumentException("Unknown command: " + words[0]);
            }
        }

        public void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Plugin.RunFrame();
                if (RealTime) { Thread.Sleep(1000 / Application.Host.Settings.MaxFrameRate); }
            }
        }

        public void Exit()
        {
            Plugin.Exit();
        }

        #endregion

        #region Elements

        /// <summary>
        /// The element of that name, the visible one first where several share it.
        /// </summary>
        public UIElement Find(string name)
        {
            List<UIElement> named = All(Application.RootVisual).Where(e => e is FrameworkElement && ((FrameworkElement)e).Name == name).ToList();
            UIElement element = named.FirstOrDefault(IsVisible) ?? named.FirstOrDefault();
            if (element == null) { throw new ArgumentException("No element named " + name); }
            return element;
        }

        /// <summary>
        /// The element of that name, else the visible button whose text is that name.
        /// </summary>
        private UIElement FindTarget(string name)
        {
            List<UIElement> all = All(Application.RootVisual).ToList();
            UIElement button = all.FirstOrDefault(e => e is ButtonBase && IsVisible(e) && Text(e) == name);
            if (all.Any(e => e is FrameworkElement && ((FrameworkElement)e).Name == name) || button == null)
            {
                return Find(name);
            }
            return button;
        }

        public static bool IsVisible(UIElement element)
        {
            for (UIElement e = element; e != null; e = Plugin.ParentOf(e))
            {
                if (e.Visibility != Visibility.Visible) { return false; }
            }
            return true;
        }

        private static IEnumerable<UIElement> All(UIElement root)
        {
            yield return root;
            foreach (UIElement child in Plugin.ChildrenOf(root))
            {
                foreach (UIElement element in All(child)) { yield return element; }
            }
        }

        /// <summary>
        /// Lists the visible elements under root, one a line: type, name, text, canvas position.
        /// </summary>
        public static string Show(UIElement root)
        {
            StringBuilder text = new StringBuilder();
            Show(root, 0, text);
            return text.ToString();
        }

        private static void Show(UIElement element, int depth, StringBuilder text)
        {
            if (element.Visibility != Visibility.Visible) { return; }
            text.Append(' ', depth * 2).Append(element.GetType().Name);
            string name = element is FrameworkElement ? ((FrameworkElement)element).Name : string.Empty;
            if (!string.IsNullOrEmpty(name)) { text.Append(' ').Append(name); }
            string content = Text(element);
            if (content != null) { text.Append(" \"").Append(content).Append('"'); }
            if (Plugin.ParentOf(element) is Canvas)
            {
                text.Append(" (").Append(Canvas.GetLeft(element)).Append(", ").Append(Canvas.GetTop(element)).Append(')');
            }
            if (element.Opacity < 1) { text.Append(" opacity ").Append(Math.Round(element.Opacity, 2)); }
            text.AppendLine();
            foreach (UIElement child in Plugin.ChildrenOf(element))
            {
                Show(child, depth + 1, text);
            }
        }

        /// <summary>
        /// What an element says: its text, its content, a box's check, a list's choice.
        /// </summary>
        public static string Text(UIElement element)
        {
            if (element is TextBlock) { return ((TextBlock)element).Text; }
            if (element is TextBox) { return ((TextBox)element).Text; }
            if (element is ComboBox)
            {
                ComboBox box = (ComboBox)element;
                return box.SelectedItem is ContentControl ? Content(((ContentControl)box.SelectedItem).Content) : Content(box.SelectedItem);
            }
            if (element is ContentControl)
            {
                string content = Content(((ContentControl)element).Content);
                if (element is ToggleButton) { return (((ToggleButton)element).IsChecked == true ? "[x] " : "[ ] ") + content; }
                return content;
            }
            return null;
        }

        private static string Content(object content)
        {
            return content is TextBlock ? ((TextBlock)content).Text : content as string;
        }

        #endregion
    }
}
