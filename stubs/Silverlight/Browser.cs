// Stand-in for Silverlight's System.Windows.Browser namespace: the page's script window, whose
// Eval writes the script to standard error (the page's error console).
using System;

namespace System.Windows.Browser
{
    public class HtmlWindow
    {
        public object Eval(string code)
        {
            Console.Error.WriteLine(code);
            return null;
        }
    }

    public static class HtmlPage
    {
        private static readonly HtmlWindow _window = new HtmlWindow();

        public static HtmlWindow Window { get { return _window; } }
    }
}
