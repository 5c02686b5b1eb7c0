using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Liquid;

namespace SuperShootEmUp.Components
{
	/// <summary>
	/// Health bar drawn by clipping its fill to Width * Value, 4 pixels tall.
	/// </summary>
	public class HealthBar : Grid
	{
		#region Workspace Variables

		private Canvas _health;
		private Border _overlay;
		private double _value;
		private Rect _rect;

		#endregion
		#region Properties

		public double Value
		{
			get { return _value; }
			set
			{
				_value = value;
				// Only negative values are clamped; values above 1 would draw past Width.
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
