/*
 * Shared base for tanks in play. Update eases the health bar toward HP and counts down the fire
 * cooldown, while UpdateImmunity, called separately, flashes opacity during immunity and times the
 * respawn. Movement commands set Direction and go through GetNextPosition, which tries two half
 * steps and asks CanCharacterMove handlers and CheckPosition before accepting each; SetNewPosition
 * then stores the result and raises ItemCheck and CharacterMoved. Fire checks the cooldown, lets
 * WeaponFire handlers cancel, spends pickup ammo and falls back to MachineGun when it runs out,
 * and bullet hits lower HP until Died is called at zero.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Liquid;

namespace SuperShootEmUp.Components
{
	public class Character : Destructable
	{
		#region Class Members
		
		// Workspace
		protected bool IsStopped = true;
		/// <summary>
		/// Ticks left before the next shot; Fire only proceeds at 0 or below, UpdateFiring lowers
		/// it by one per tick, and UpdateFireCounters sets it after each shot.
		/// </summary>
		protected int LastFireCounter;
		
		// Pickups
		protected int _speedPickups;
		/// <summary>
		/// The rocket, mine, laser3 and plasma counters work as ammo that Fire spends one per shot.
		/// </summary>
		protected int _wheelPickups;
		protected int _rocketPickups;
		protected int _energyPickups;
		protected int _shieldPickups;
		protected int _minePickups;
		protected int _laser3Pickups;
		protected int _plasmaPickups;
		
		// General
		private int _ticksTillRespawn;
		/// <summary>
		/// Opacity change per UpdateImmunity tick while immune; its sign flips at 0 and at 1 to
		/// make the flash.
		/// </summary>
		private double _opacityFlashDirection = -0.01;
		
		// UI
		protected HealthBar _health;
		
		#endregion

		#region Events

		/// <summary>
		/// Handlers get a GameVisualEventArgs; for CharacterDied, WeaponFire, CanCharacterMove and
		/// CharacterSelected, setting Cancel changes what the character does next.
		/// </summary>
		public event GameVisualEventHandler MoveStart;
		public event GameVisualEventHandler MoveEnd;
		public event GameVisualEventHandler CanCharacterMove;
		public event GameVisualEventHandler ItemCheck;
		public event GameVisualEventHandler CharacterMoved;
		public event GameVisualEventHandler WeaponFire;
		public event GameVisualEventHandler CharacterDied;
		public event GameVisualEventHandler CharacterSelected;
		public event GameVisualEventHandler CharacterRespawn;
				
		#endregion

		#region Properties

		public int RocketPickups
		{
			get { return _rocketPickups; }
		}

		public int SpeedPickups
		{
			get { return _speedPickups; }
		}

		public int WheelPickups
		{
			get { return _wheelPickups; }
		}

		public int EnergyPickups
		{
			get { return _energyPickups; }
		}

		public int ShieldPickups
		{
			get { return _shieldPickups; }
		}

		public int MinePickups
		{
			get { return _minePickups; }
		}

		public int Laser3Pickups
		{
			get { return _laser3Pickups; }
		}

		public int PlasmaPickups
		{
			get { return _plasmaPickups; }
		}

		public int Index { get; set; }
		public int ServerID { get; set; }
		public bool IsRemote { get; set; }
		public bool IsEnemy { get; set; }
		public double Acceleration { get; set; }
		public WeaponType WeaponType { get; set; }
		public Moving Moving { get; set; }
		public double HP { get; set; }
		public Destructable Enemy { get; set; }
		public int ImmuneCounter { get; set; }

		#endregion

		#region Initializers

		public Character(string image, int count, int frameDelay) : base(image, count, frameDelay)
		{
			// Workspace
			ServerID = -1;
			Index = 1;
			IsRemote = false;
			IsEnemy = true;
			ImmuneCounter = 0;
			MouseLeftButtonDown += new MouseButtonEventHandler(OnMouseLeftButtonDown);

			// UI
			_health = new HealthBar();
			_health.Value = 1.0;
			// Places the health bar 8 pixels above the character's top edge.
			Canvas.SetTop(_health, -8);
			Children.Add(_health);
		}

		public void ResetPickups()
		{
			_energyPickups = 0;
			_laser3Pickups = 0;
			_minePickups = 0;
			_plasmaPickups = 0;
			_rocketPickups = 0;
			_shieldPickups = 0;
			_speedPickups = 0;
			_wheelPickups = 0;
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Restores speed, HP and immunity but leaves pickup counts and WeaponType alone;
		/// ResetPickups clears the counters separately.
		/// </summary>
		public override void Reset()
		{
			base.Reset();

			Speed = new Point(1.5, 1.5);
			IsDead = false;
			Acceleration = 0.1;
			HP = 1.0;
			ImmuneCounter = 0;
			if (_health != null) { _health.Value = 1.0; }
		}

		/// <summary>
		/// A CharacterDied handler that sets Cancel keeps the character visible and alive, though
		/// HP stays at whatever WeaponHit left it.
		/// </summary>
		public virtual void Died(object source)
		{
			GameVisualEventArgs args = new GameVisualEventArgs();
			args.Source = source;
			if (this.CharacterDied != null) { CharacterDied(this, args); }

			if (!args.Cancel)
			{
				this.Visibility = Visibility.Collapsed;
				IsDead = true;
			}
		}

		public virtual void Stop()
		{
			// Casting truncates toward zero, so 12.7 becomes 12 and -3.4 becomes -3.
			x = (int)x;
			y = (int)y;
			IsStopped = true;
		}

		public virtual void Start()
		{
			IsStopped = false;
		}

		public virtual void Up()
		{
			this.TryMove(new Point(0, -1));
		}

		public virtual void Down()
		{
			this.TryMove(new Point(0, 1));
		}

		public virtual void Left()
		{
			this.TryMove(new Point(-1, 0));
		}

		public virtual void Right()
		{
			this.TryMove(new Point(1, 0));
		}

		public void PrepareToRespawn()
		{
			// Counted down by UpdateImmunity, not Update, so UpdateImmunity must keep being called
			// while the character is dead for CharacterRespawn to be raised.
			_ticksTillRespawn = 300;
		}

		public void SetImmune()
		{
			_opacityFlashDirection = -0.05;
			// At 0.05 per tick, opacity takes 20 ticks to fall from 1 to 0 and 20 to rise back, so
			// 200 ticks give about five flashes.
			ImmuneCounter = 200;
		}

		public override void Update()
		{
			// A dead character skips base.Update and does not advance its fire cooldown or health
			// bar.
			if (!IsDead)
			{
				base.Update();
				this.UpdateFiring();
			}
		}

		public void UpdateImmunity()
		{
			if (ImmuneCounter > 0)
			{
				this.Opacity += _opacityFlashDirection;
				if (_opacityFlashDirection < 0)
				{
					if (this.Opacity <= 0) // Flash dark
					{
						this.Opacity = 0;
						_opacityFlashDirection = -_opacityFlashDirection;
					}
				}
				else if (_opacityFlashDirection > 0)
				{
					if (this.Opacity >= 1) // Flash light
					{
						this.Opacity = 1;
						_opacityFlashDirection = -_opacityFlashDirection;
					}
				}
				--ImmuneCounter;
			}
			else
			{
				// Outside immunity opacity is forced back to 1 every tick, ending any flash
				// midway.
				this.Opacity = 1;
			}

			if (_ticksTillRespawn > 0)
			{
				_ticksTillRespawn--;
				if (_ticksTillRespawn == 0)
				{
					this.CharacterRespawn(this, new GameVisualEventArgs());
				}
			}
		}

		public void UpdateFiring()
		{
			if (LastFireCounter > 0) { --LastFireCounter; }
			
			// Eases the bar toward HP by 0.05 per tick and clamps any overshoot; e.g. HP 0.62 with
			// the bar at 1.0 goes 0.95, 0.90 and on to 0.65, then the eighth step lands below and
			// snaps to 0.62.
			if (HP < _health.Value)
			{
				_health.Value -= 0.05;

				if (HP > _health.Value)
				{
					_health.Value = HP;
				}
			}
			else if (HP > _health.Value)
			{
				_health.Value += 0.05;

				if (HP < _health.Value)
				{
					_health.Value = HP;
				}
			}
			else
			{
				_health.Value = HP;
			}
		}

		/// <summary>
		/// Returns true only when the cooldown has run out and no WeaponFire handler cancelled;
		/// with speculative true a cancelled shot skips the CannotFireTargetBlocked hook.
		/// </summary>
		public virtual bool Fire(bool speculative)
		{
			bool result = false;

			if (LastFireCounter <= 0)
			{
				GameVisualEventArgs args = new GameVisualEventArgs();

				if (WeaponFire != null)
				{
					WeaponFire(this, args);
				}

				if (!args.Cancel)
				{
					// Each special weapon spends one unit, and the shot that takes its count to 0
					// or below switches WeaponType to MachineGun; e.g. firing the last of 1 rocket
					// leaves 0 rockets and the machine gun selected.
					switch (WeaponType)
					{
						case WeaponType.Rocket:
							_rocketPickups--;
							if (_rocketPickups <= 0)
							{
								_rocketPickups = 0;
								WeaponType = WeaponType.MachineGun;
							}
							break;
						case WeaponType.Mine:
							_minePickups--;
							if (_minePickups <= 0)
							{
								_minePickups = 0;
								WeaponType = WeaponType.MachineGun;
							}
							break;
						case WeaponType.Laser3:
							_laser3Pickups--;
							if (_laser3Pickups <= 0)
							{
								_laser3Pickups = 0;
								WeaponType = WeaponType.MachineGun;
							}
							break;
						case WeaponType.Plasma:
							_plasmaPickups--;
							if (_plasmaPickups <= 0)
							{
								_plasmaPickups = 0;
								WeaponType = WeaponType.MachineGun;
							}
							break;
					}

					// Runs after the ammo switch, so the final rocket shot gets the MachineGun
					// cooldown of 14 rather than 50.
					this.UpdateFireCounters();
					result = true;
				}
				else
				{
					if (!speculative)
					{
						this.CannotFireTargetBlocked();
					}
				}
			}

			return result;
		}

		public virtual void WeaponHit(GameVisual hit)
		{
			if (hit is Bullet)
			{
				// Damage is Strength * 0.2, so the default bullet strength of 0.5 takes 0.1 HP.
				// A hit that brings HP to 0 or below kills.
				this.HP -= ((Bullet)hit).Strength * 0.2;

				if (this.HP <= 0)
				{
					this.HP = 0;
					Died(hit);
				}
			}
		}

		public virtual void SelectNextTarget(List<Destructable> targets)
		{
		}

		public virtual void SetEnemy(Destructable enemy)
		{
			Enemy = enemy;
		}

		public virtual void EnemyDied()
		{
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Weapons not listed here leave the counter at 0, so they can fire on every tick.
		/// </summary>
		protected void UpdateFireCounters()
		{
			switch (WeaponType)
			{
				case WeaponType.MachineGun:
				{
					LastFireCounter = 14;
					break;
				}

				case WeaponType.TankShell:
				{
					LastFireCounter = 50;
					break;
				}

				case WeaponType.Rocket:
				{
					LastFireCounter = 50;
					break;
				}

				case WeaponType.Mine:
				{
					LastFireCounter = 50;
					break;
				}

				case WeaponType.Laser3:
				{
					LastFireCounter = 22;
					break;
				}

				case WeaponType.Plasma:
				{
					LastFireCounter = 18;
					break;
				}
			}
		}

		protected virtual void CannotFireTargetBlocked()
		{
		}

		/// <summary>
		/// Returns true here, so every step not cancelled by a CanCharacterMove handler is
		/// accepted; subclasses can override it to adjust newPosition or reject the step.
		/// </summary>
		protected virtual bool CheckPosition(ref Point newPosition, double scope)
		{
			return true;
		}
		
		// Updating the position and handling direction logic
		private void TryMove(Point direction)
		{
			// Must be set first: GetNextPosition scales the step by the Direction property, not by
			// its dir argument.
			Direction = direction;

			Point newPosition = GetNextPosition(direction, Rotation, false);
			SetNewPosition(newPosition);
		}

		// Setting position and positional events
		protected void SetNewPosition(Point newPosition)
		{
			x = newPosition.X;
			y = newPosition.Y;
			if (ItemCheck != null) { ItemCheck(this, new GameVisualEventArgs()); }
			if (CharacterMoved != null) { CharacterMoved(this, new GameVisualEventArgs()); }
		}

		// Calculates the next valid position taking into account collidable objects
		protected virtual Point GetNextPosition(Point dir, double rotation, bool forcedCheck)
		{
			Point lastValidPosition = new Point(x, y); // Only updated if the new position is valid
			Point stepPosition = new Point(x, y); // Updated every half loop, then checked

			GameVisualEventArgs args = new GameVisualEventArgs();
			MoveStart(this, new GameVisualEventArgs());

			// Two half steps, each starting from the last accepted position, so the result is the
			// start, one half step or both. With Speed 1.5, Acceleration 0.1 and Direction (1, 0),
			// each half is 1 × 0.15 × 0.5 = 0.075, so a clear path moves 0.15.
			for (int i = 0; i < 2; ++i)
			{
				stepPosition = new Point(lastValidPosition.X, lastValidPosition.Y);
				Point scaledDirection = new Point(Direction.X * (Speed.X * Acceleration) * 0.5, Direction.Y * (Speed.Y * Acceleration) * 0.5);
				stepPosition.X += scaledDirection.X;
				stepPosition.Y += scaledDirection.Y;
				args.Index = i;
				args.NewPosition = stepPosition;
				args.Direction = dir;
				args.Offset = scaledDirection;
				args.UseNewPosition = false;
				args.ForcedCheck = forcedCheck;

				// Check Movement
				if (CanCharacterMove != null) { CanCharacterMove(this, args); }

				// Fix rotation
				if (args.Cancel)
				{
					if (Rotation < 30)
					{
						Rotation--;
					}
					else if (Rotation > 330)
					{
						Rotation++;
					}
					else if (Rotation > 180 && Rotation < 210)
					{
						Rotation--;
					}
					else if (Rotation < 180 && Rotation > 150)
					{
						Rotation++;
					}
					else if (Rotation > 90 && Rotation < 120)
					{
						Rotation--;
					}
					else if (Rotation < 90 && Rotation > 60)
					{
						Rotation++;
					}
					else if (Rotation > 270 && Rotation < 300)
					{
						Rotation--;
					}
					else if (Rotation < 270 && Rotation > 240)
					{
						Rotation++;
					}
				}
				else
				{
					bool validPosition = CheckPosition(ref stepPosition, 1);

					// Should this happen. Only set the rotation if the position was valid
					if (validPosition)
					{
						lastValidPosition = new Point(stepPosition.X, stepPosition.Y);
						// Restores the rotation passed in, undoing a nudge from a cancelled
						// earlier half step; e.g. 20 nudged to 19 on step 0 returns to 20 when
						// step 1 is accepted.
						Rotation = rotation;
					}
				}
			}

			return lastValidPosition;
		}

		/// <summary>
		/// These wrappers let subclasses raise the events, which code outside this class can only
		/// subscribe to.
		/// </summary>
		protected void RaiseMoveStart(GameVisualEventArgs args)
		{
			if (MoveStart != null)
			{
				MoveStart(this, args);
			}
		}

		protected void RaiseMoveEnd(GameVisualEventArgs args)
		{
			if (MoveEnd != null)
			{
				MoveEnd(this, args);
			}
		}

		protected void RaiseCanCharacterMove(GameVisualEventArgs args)
		{
			if (CanCharacterMove != null)
			{
				CanCharacterMove(this, args);
			}
		}

		private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
			GameVisualEventArgs args = new GameVisualEventArgs();
			if (CharacterSelected != null)
			{
				CharacterSelected(this, args);
				// The click is marked handled only when a CharacterSelected handler exists and
				// leaves Cancel unset.
				if (!args.Cancel) { e.Handled = true; }
			}
		}

		#endregion
	}
}
