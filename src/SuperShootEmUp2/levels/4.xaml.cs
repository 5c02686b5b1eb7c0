/*
 * Holds one level layout and exposes its named XAML parts as properties: canvases for background,
 * objects, overlay and testing, a StackPanel for path finding, and an InkPresenter for tracks.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace SuperShootEmUp2.levels
{
    public partial class Lv4 : UserControl
    {
        public Canvas BackgroundRoot { get { return background; } }
        public Canvas Objects { get { return objects; } }
        public Canvas Overlay { get { return overlay; } }
        public Canvas Testing { get { return testing; } }
        public StackPanel PathFinding { get { return pathFinding; } }
        public InkPresenter Tracks { get { return tracks; } }


        public Lv4()
        {
            InitializeComponent();
        }
    }
}
