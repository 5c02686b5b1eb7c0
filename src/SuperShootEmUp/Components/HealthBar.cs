/*
 * Draws a health bar as a green fill clipped to a fraction of its 32-pixel width under a black
 * 1-pixel border; setting Value redraws it at once.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Liquid;

namespace SuperShootEmUp.Components
{
	public class HealthBar : Grid
	{
		#region Workspace Variables

		private Canvas _health;
		private Border _overlay;
		private double _value;
		private Rect _rect;

		#endregion
		#region Initializers

		/// <summary>
		/// A coloured fill under a 1-pixel frame, 32 pixels wide.
		/// </summary>
		public HealthBar()
		{
			_health = new Canvas() { Background = new SolidColorBrush(Colors.Green), Height = 4 };
			_overlay = new Border() { BorderBrush = new SolidColorBrush(Colors.Black), BorderThickness = new Thickness(1), Height = 4 };
			Children.Add(_health);
			Children.Add(_overlay);
			Width = 32;
		}

		#endregion
		#region Properties

		public double Value
		{
			get { return _value; }
			set
			{
				_value = value;
				// Only negatives are clamped, values above 1 are kept; the clip width is Width
				// times Value, so 0.5 gives 16 pixels and 1.0 the full 32.
				if (_value < 0) { _value = 0; }
				this.Update();
			}
		}

		#endregion

		#region Public Methods

		public void Update()
		{
			_rect = new Rect(0, 0, Width * _value, 4);
			_health.Clip = new RectangleGeometry() { Rect = _rect };
		}

		#endregion
	}
}
