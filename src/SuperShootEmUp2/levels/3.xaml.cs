/*
 * Level code-behind giving public read access to the background, objects, overlay and testing
 * canvases, the path-finding stack panel and the tracks ink presenter.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using SuperShootEmUp.Components;

namespace SuperShootEmUp2.levels
{
	public partial class Lv3 : UserControl
	{
		#region Properties

		public Canvas BackgroundRoot
		{
			get { return background; }
		}

		public Canvas Objects
		{
			get { return objects; }
		}

		public Canvas Overlay
		{
			get { return overlay; }
		}

		public Canvas Testing
		{
			get { return testing; }
		}

		public StackPanel PathFinding
		{
			get { return pathFinding; }
		}

		public InkPresenter Tracks
		{
			get { return tracks; }
		}
		
		#endregion

		public Lv3()
		{
			// InitializeComponent builds the markup and sets those fields.
			InitializeComponent();
		}
	}
}
