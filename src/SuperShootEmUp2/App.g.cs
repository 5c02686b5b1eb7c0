// Generated half of App: the method that loads App.xaml and its resources.

namespace SuperShootEmUp2
{
    public partial class App : System.Windows.Application
    {
        #region Application fields

        private bool _contentLoaded;

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/SuperShootEmUp2;component/App.xaml", System.UriKind.Relative));
        }

        #endregion
    }
}
