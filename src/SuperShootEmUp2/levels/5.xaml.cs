/*
 * Binds the seven named elements of levels/5.xaml to fields. It exposes the background, objects,
 * overlay, testing, path-finding and tracks elements for other code to use.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace SuperShootEmUp2.levels
{
    public class Lv5 : UserControl
    {
        #region UserControl fields

        internal System.Windows.Controls.Canvas LayoutRoot;
        internal System.Windows.Controls.Canvas background;
        internal System.Windows.Controls.InkPresenter tracks;
        internal System.Windows.Controls.Canvas objects;
        internal System.Windows.Controls.Canvas overlay;
        internal System.Windows.Controls.Canvas testing;
        internal System.Windows.Controls.StackPanel pathFinding;

        /// <summary>
        /// Turns repeated InitializeComponent calls into no-ops after the first load.
        /// </summary>
        private bool _contentLoaded;

		[System.Diagnostics.DebuggerNonUserCodeAttribute()]
		public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/SuperShootEmUp2;component/levels/5.xaml", System.UriKind.Relative));
            this.LayoutRoot = ((System.Windows.Controls.Canvas)(this.FindName("LayoutRoot")));
            this.background = ((System.Windows.Controls.Canvas)(this.FindName("background")));
            this.tracks = ((System.Windows.Controls.InkPresenter)(this.FindName("tracks")));
            this.objects = ((System.Windows.Controls.Canvas)(this.FindName("objects")));
            this.overlay = ((System.Windows.Controls.Canvas)(this.FindName("overlay")));
            this.testing = ((System.Windows.Controls.Canvas)(this.FindName("testing")));
            this.pathFinding = ((System.Windows.Controls.StackPanel)(this.FindName("pathFinding")));
        }

        #endregion

        public Canvas BackgroundRoot
        {
            get
            {
                return this.background;
            }
        }

        public Canvas Objects
        {
            get
            {
                return this.objects;
            }
        }

        public Canvas Overlay
        {
            get
            {
                return this.overlay;
            }
        }

        public Canvas Testing
        {
            get
            {
                return this.testing;
            }
        }

        public StackPanel PathFinding
        {
            get
            {
                return this.pathFinding;
            }
        }

        /// <summary>
        /// Tracks is the only ink element here; the other layers are canvases and PathFinding is a
        /// stack panel.
        /// </summary>
        public InkPresenter Tracks
        {
            get
            {
                return this.tracks;
            }
        }

        /// <summary>
        /// Constructing the control loads the XAML at once, so the fields are already set when the
        /// constructor returns and every later read of a property sees the same element.
        /// </summary>
        public Lv5()
        {
            InitializeComponent();
        }
    }
}
