using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Windows.Browser;
using System.Windows.Interop;

namespace SuperShootEmUp2
{
    public partial class App : Application
    {

        /// <summary>
        /// Handlers are attached before InitializeComponent, so they are in place before any
        /// startup work runs.
        /// </summary>
        public App()
        {
            this.Startup += this.Application_Startup;
            this.Exit += this.Application_Exit;
            this.UnhandledException += this.Application_UnhandledException;

            // Caps rendering at 60 frames per second for the whole plug-in.
            Current.Host.Settings.MaxFrameRate = 60;

            InitializeComponent();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Load the main control here
            foreach (KeyValuePair<string, string> kvp in e.InitParams)
            {
                // Each init parameter from the hosting page becomes an application resource under
                // its own key; a key that is already present makes Add throw.
                Resources.Add(kvp.Key, kvp.Value);
            }
            this.RootVisual = new MainPage();
        }

        private void Application_Exit(object sender, EventArgs e)
        {

        }

        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // If the app is running outside of the debugger then report the exception using
            // the browser's exception mechanism. On IE this will display it a yellow alert 
            // icon in the status bar and Firefox will display a script error.
            if (!System.Diagnostics.Debugger.IsAttached)
            {

                // NOTE: This will allow the application to continue running after an exception has been thrown
                // but not handled. 
                // For production applications this error handling should be replaced with something that will 
                // report the error to the website and stop the application.


                e.Handled = true;
                // Reporting is deferred through the dispatcher so it runs after this handler has
                // returned with the exception marked handled.
                Deployment.Current.Dispatcher.BeginInvoke(delegate { ReportErrorToDOM(e); });
            }
        }
        private void ReportErrorToDOM(ApplicationUnhandledExceptionEventArgs e)
        {
            try
            {
                string errorMsg = e.ExceptionObject.Message + e.ExceptionObject.StackTrace;
                // The message is placed inside a double-quoted JavaScript string, so double quotes
                // become single quotes and CRLF pairs become the escape \n.
                errorMsg = errorMsg.Replace('"', '\'').Replace("\r\n", "\\n");

                // Throwing in the page's script context makes the browser show this as a script
                // error. Any failure here is swallowed, so reporting can never raise a second
                // exception.
                System.Windows.Browser.HtmlPage.Window.Eval("throw new Error(\"Unhandled Error in Silverlight Application " + errorMsg + "\");");
            }
            catch (Exception)
            {
            }
        }
    }
}
