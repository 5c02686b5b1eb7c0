// Generated half of Lv10: the named elements of levels/10.xaml and the method that builds them.

namespace SuperShootEmUp2.levels
{
    public partial class Lv10 : System.Windows.Controls.UserControl
    {
        #region UserControl fields

        internal System.Windows.Controls.Canvas LayoutRoot;
        internal System.Windows.Controls.Canvas background;
        internal System.Windows.Controls.InkPresenter tracks;
        internal System.Windows.Controls.Canvas objects;
        internal System.Windows.Controls.Canvas overlay;
        internal System.Windows.Controls.Canvas testing;
        internal System.Windows.Controls.StackPanel pathFinding;

        private bool _contentLoaded;

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/SuperShootEmUp2;component/levels/10.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Canvas)(this.FindName("LayoutRoot")));
            this.background = ((System.Windows.Controls.Canvas)(this.FindName("background")));
            this.tracks = ((System.Windows.Controls.InkPresenter)(this.FindName("tracks")));
            this.objects = ((System.Windows.Controls.Canvas)(this.FindName("objects")));
            this.overlay = ((System.Windows.Controls.Canvas)(this.FindName("overlay")));
            this.testing = ((System.Windows.Controls.Canvas)(this.FindName("testing")));
            this.pathFinding = ((System.Windows.Controls.StackPanel)(this.FindName("pathFinding")));
        }

        #endregion
    }
}
