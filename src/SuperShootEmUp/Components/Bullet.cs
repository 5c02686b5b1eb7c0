/*
 * Drives one projectile sprite each tick: it waits out TicksTillActive, then steps along Direction
 * scaled by Speed, and fades in after a short delay. Recycle puts a pooled instance back to its
 * starting movement and visibility state, and GetExplosionScale picks a size factor from the
 * weapon type.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using SuperShootEmUp.Components;
using Liquid;

namespace SuperShootEmUp.Components
{
	public class Bullet : Collidable
	{
		#region Workspace Variables

		/// <summary>
		/// Counts the Update calls left before the bullet turns visible; it runs down even while
		/// TicksTillActive holds the bullet still.
		/// </summary>
		private int _delay;

		#endregion

		#region Properties

		public int TicksTillActive { get; set; }
		public WeaponType Type { get; set; }
		public Player Owner { get; set; }
		public double Strength { get; set; }
		public bool DestroyNextUpdate { get; set; }

		public List<Collidable> ItemsInPath { get; set; }

		#endregion

		#region Initializers

		public Bullet(string image, int count, int frameDelay) : base(image, count, frameDelay)
		{
			Owner = null;
			MoveSteps = 4;
			Strength = 0.5;
			base.Opacity = 0;
			_delay = 3;
			TicksTillActive = 0;

			DestroyNextUpdate = false;
		}

		#endregion
		
		#region Public Methods

		public override void Recycle()
		{
			base.Recycle();

			MoveSteps = 4;
			base.Opacity = 0;
			_delay = 3;
			DestroyNextUpdate = false;
			PlayState = PlayState.Forward;
			Direction = new Point(0.0, 0.0);
			TurningSpeed = 1.0;
			TicksTillActive = 0;
		}

		public override void Update()
		{
			if (TicksTillActive > 0)
			{
				TicksTillActive--;
			}


			if (TicksTillActive <= 0)
			{
				// Move runs only when the low two bits of Index equal Common.UpdateNibble; every
				// other tick takes the MoveNoChecks path.
				if ((Index & 3) == Common.UpdateNibble)
				{
					Move();
				}
				else
				{
					MoveNoChecks();
				}
			}

			UpdateFrame();

			// Starting from 3, the bullet stays at opacity 0 for two updates and reaches 1 on the
			// third.
			if (_delay > 0)
			{
				_delay--;

				if (_delay == 0)
				{
					base.Opacity = 1;
				}
			}
		}

		/// <summary>
		/// Moves the sprite but does not do collision checks
		/// </summary>
		public void MoveNoChecks()
		{
			if (this.Direction.X != 0 || Direction.Y != 0)
			{
				x += Direction.X * Speed.X;
				y += Direction.Y * Speed.Y;
			}
		}
		
		public double GetExplosionScale()
		{
			double scale = 1.0;

			// Follows the bullet's own weapon type, whatever its owner holds now.
			switch (this.Type)
			{
				case WeaponType.MachineGun: scale = 0.3; break;
				case WeaponType.Laser3: scale = 0.3; break;
				case WeaponType.Plasma: scale = 0.3; break;
			}

			return scale;
		}
		
		#endregion
	}
}
