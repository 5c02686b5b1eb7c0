// Generated half of Highscores: the named elements of Highscores.xaml and the method that builds them.

namespace SuperShootEmUp2
{
    public partial class Highscores : System.Windows.Controls.UserControl
    {
        #region UserControl fields

        internal System.Windows.Shapes.Polygon HighscoresControlLeft;
        internal System.Windows.Controls.TextBlock trackName;
        internal System.Windows.Shapes.Polygon HighscoresControlRight;
        internal System.Windows.Controls.Grid Header;
        internal Liquid.Scroller scroller;
        internal System.Windows.Controls.Grid Items;

        private bool _contentLoaded;

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/SuperShootEmUp2;component/Highscores.xaml", System.UriKind.Relative));
            this.HighscoresControlLeft = ((System.Windows.Shapes.Polygon)(this.FindName("HighscoresControlLeft")));
            this.trackName = ((System.Windows.Controls.TextBlock)(this.FindName("trackName")));
            this.HighscoresControlRight = ((System.Windows.Shapes.Polygon)(this.FindName("HighscoresControlRight")));
            this.Header = ((System.Windows.Controls.Grid)(this.FindName("Header")));
            this.scroller = ((Liquid.Scroller)(this.FindName("scroller")));
            this.Items = ((System.Windows.Controls.Grid)(this.FindName("Items")));
        }

        #endregion
    }
}
