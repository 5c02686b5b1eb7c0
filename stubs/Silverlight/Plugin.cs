// The plug-in's side of the Silverlight stand-in: what the browser plug-in did for an application
// (create it, raise Startup, run frames, deliver input, raise Exit). The host program and the
// tests drive the application through this class; it is not part of Silverlight's API.
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Silverlight.StandIn
{
    public static class Plugin
    {
        #region Fields

        private static readonly List<Storyboard> _running = new List<Storyboard>();
        private static readonly List<MediaElement> _media = new List<MediaElement>();
        private static int _frame;
        private static bool _advancing;

        #endregion

        #region Properties

        /// <summary>
        /// Every exception that reached Application.UnhandledException.
        /// </summary>
        public static List<Exception> Errors { get; } = new List<Exception>();

        #endregion

        #region Start and frames

        /// <summary>
        /// Creates the application as the plug-in did and raises Startup with the page's init
        /// parameters. storageFolder names where IsolatedStorageSettings are kept (null: default).
        /// </summary>
        public static Application Start(Type applicationType, Uri source, IDictionary<string, string> initParams, string storageFolder)
        {
            _running.Clear();
            _media.Clear();
            Errors.Clear();
            Deployment.Current.Dispatcher.TakeQueued();
            Keyboard.Modifiers = ModifierKeys.None;
            IsolatedStorageSettings.Folder = storageFolder;
            Application.PendingSource = source;
            Application application = (Application)Activator.CreateInstance(applicationType);
            Guard(() => application.RaiseStartup(initParams));
            return application;
        }

        /// <summary>
        /// One frame: queued dispatcher work, the clock moved on by 1000 / MaxFrameRate ms, every
        /// running storyboard advanced, then media events.
        /// </summary>
        public static void RunFrame()
        {
            _frame++;
            foreach (Action work in Deployment.Current.Dispatcher.TakeQueued())
            {
                Guard(work);
            }
            double step = 1000.0 / Application.Current.Host.Settings.MaxFrameRate;
            _advancing = true;
            try
            {
                foreach (Storyboard storyboard in _running.ToArray())
                {
                    if (storyboard.BeganInFrame != _frame) { Guard(() => storyboard.Advance(step)); }
                }
            }
            finally
            {
                _advancing = false;
            }
            _running.RemoveAll(s => !s.IsRunning);
            foreach (MediaElement media in _media.ToArray())
            {
                Guard(media.OnFrame);
            }
            _media.RemoveAll(m => m.VisualParent == null && m.CurrentState != MediaElementState.Playing && m.CurrentState != MediaElementState.Opening);
        }

        public static void Exit()
        {
            Guard(Application.Current.RaiseExit);
        }

        internal static void Started(Storyboard storyboard)
        {
            storyboard.BeganInFrame = _advancing ? _frame : -1;
            if (!_running.Contains(storyboard)) { _running.Add(storyboard); }
        }

        internal static void Register(MediaElement media)
        {
            _media.Add(media);
        }

        /// <summary>
        /// Runs the application's code; what escapes it goes to Application.UnhandledException, and
        /// on further only when the application did not handle it.
        /// </summary>
        private static void Guard(Action work)
        {
            try
            {
                work();
            }
            catch (Exception exception)
            {
                Exception inner = exception is TargetInvocationException && exception.InnerException != null ? exception.InnerException : exception;
                Errors.Add(inner);
                if (!Application.Current.RaiseUnhandledException(inner)) { throw; }
            }
        }

        #endregion

        #region Input

        public static void KeyDown(Key key)
        {
            Keyboard.Modifiers |= Modifier(key);
            Guard(() => Application.Current.RootVisual.RaiseKeyDown(new KeyEventArgs(key)));
        }

        public static void KeyUp(Key key)
        {
            Keyboard.Modifiers &= ~Modifier(key);
            Guard(() => Application.Current.RootVisual.RaiseKeyUp(new KeyEventArgs(key)));
        }

        /// <summary>
        /// A mouse click on the element: a button raises Click; anything else gets
        /// MouseLeftButtonDown, passed on to its parents until one handles it.
        /// </summary>
        public static void Click(UIElement element)
        {
            Guard(() =>
            {
                element.RaiseMouseEnter(new MouseEventArgs());
                if (element is ButtonBase)
                {
                    ((ButtonBase)element).OnClick();
                }
                else
                {
                    MouseButtonEventArgs args = new MouseButtonEventArgs();
                    for (UIElement target = element; target != null && !args.Handled; target = target.VisualParent)
                    {
                        target.RaiseMouseLeftButtonDown(args);
                    }
                }
                element.RaiseMouseLeave(new MouseEventArgs());
            });
        }

        private static ModifierKeys Modifier(Key key)
        {
            switch (key)
            {
                case Key.Ctrl: return ModifierKeys.Control;
                case Key.Shift: return ModifierKeys.Shift;
                case Key.Alt: return ModifierKeys.Alt;
                default: return ModifierKeys.None;
            }
        }

        #endregion

        #region Tree

        /// <summary>
        /// The elements that an element shows (children, content, child).
        /// </summary>
        public static IEnumerable<UIElement> ChildrenOf(UIElement element)
        {
            return element.VisualChildren;
        }

        public static UIElement ParentOf(UIElement element)
        {
            return element.VisualParent;
        }

        #endregion
    }
}
