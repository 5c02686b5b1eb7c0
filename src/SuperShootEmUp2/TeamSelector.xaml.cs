/*
 * Team picker whose border background shows the current team colour. Each left click steps Team
 * through Green, Red, Blue, Magenta, Cyan and back to Green. The Team setter looks up the matching
 * brush in the application resources, and hovering swaps the border brush between two resource
 * brushes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;

namespace SuperShootEmUp2
{
    public class TeamSelector : UserControl
    {
        #region UserControl fields

        internal System.Windows.Controls.Border border;

        /// <summary>
        /// Set by InitializeComponent so the XAML is loaded and the border looked up only once.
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
            System.Windows.Application.LoadComponent(this, new System.Uri("/SuperShootEmUp2;component/TeamSelector.xaml", System.UriKind.Relative));
            this.border = ((System.Windows.Controls.Border)(this.FindName("border")));
        }

        #endregion

        /// <summary>
        /// The default is written straight to the field without going through the setter, so no
        /// team brush is applied until Team is first assigned, and the XAML background shows until
        /// then.
        /// </summary>
        private string _team = "Green";

        public string Team
        {
            get
            {
                return _team;
            }
            set
            {
                _team = value;
                // Any other name is stored but leaves the background as it was; a resource that is
                // missing or is not a Brush sets the background to null.
                switch(value)
                {
                    case "Green":
                        border.Background = Application.Current.Resources["TeamGreen"] as Brush;
                        break;
                    case "Red":
                        border.Background = Application.Current.Resources["TeamRed"] as Brush;
                        break;
                    case "Blue":
                        border.Background = Application.Current.Resources["TeamBlue"] as Brush;
                        break;
                    case "Magenta":
                        border.Background = Application.Current.Resources["TeamMagenta"] as Brush;
                        break;
                    case "Cyan":
                        border.Background = Application.Current.Resources["TeamCyan"] as Brush;
                        break;
                }
            }
        }

        public TeamSelector()
        {
            // Must run before Team is set, since the setter uses the border found here.
            InitializeComponent();

            MouseEnter += new MouseEventHandler(TeamSelector_MouseEnter);
            MouseLeave += new MouseEventHandler(TeamSelector_MouseLeave);
            MouseLeftButtonDown += new MouseButtonEventHandler(TeamSelector_MouseLeftButtonDown);
        }

        void TeamSelector_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // If Team holds a value outside the five names, clicks do nothing.
            switch (_team)
            {
                case "Green":
                    Team = "Red";
                    break;
                case "Red":
                    Team = "Blue";
                    break;
                case "Blue":
                    Team = "Magenta";
                    break;
                case "Magenta":
                    Team = "Cyan";
                    break;
                case "Cyan":
                    Team = "Green";
                    break;
            }
        }

        void TeamSelector_MouseLeave(object sender, MouseEventArgs e)
        {
            border.BorderBrush = Application.Current.Resources["TeamBorder"] as Brush;
        }

        void TeamSelector_MouseEnter(object sender, MouseEventArgs e)
        {
            border.BorderBrush = Application.Current.Resources["TeamBorderHover"] as Brush;
        }
    }
}
