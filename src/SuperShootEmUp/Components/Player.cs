/*
 * Adds player state to a character: team, score and kill tallies, pickups that change speed,
 * turning and weapons, a timed shield and gradual energy recovery. PickUp applies a powerup at
 * once or sets state that the per-tick UpdatePowerups and UpdateEnergyRecovery then run down. The
 * shield is an extra image kept as the last child of _main, which UpdatePowerups pulses and
 * ShieldHit flashes; while it is up, WeaponHit takes no damage. Position setters also move the
 * control on its canvas.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Liquid;

namespace SuperShootEmUp.Components
{
	public class Player : Character
	{
		#region Class Members
		
		// Workspace
		private double _targetHP = 1;
		private int _shieldTimer;
		private bool _shieldOpacityDirForwards = true;
		private bool _useTargetHP;
		private double _x;
		private double _y;

		#endregion
		
		#region Properties

		public override double x
		{
			get { return _x; }
			set
			{
				// A NaN coordinate is stored as 0 without moving the control or calling UpdateZ,
				// so the screen position keeps its last value.
				if (Double.IsNaN(value))
				{
					_x = 0;
				}
				else
				{
					_x = value;
					Canvas.SetLeft(this, Math.Round(value));
					UpdateZ();
				}
			}
		}

		public override double y
		{
			get { return _y; }
			set
			{
				if (Double.IsNaN(value))
				{
					_y = 0;
				}
				else
				{
					_y = value;
					Canvas.SetTop(this, Math.Round(_y));
					UpdateZ();
				}
			}
		}

		public string Team { get; set; }
		public int Score { get; set; }
		public int Kills { get; set; }
		public int DiedCount { get; set; }
		
		public int Frags
		{
			get { return this.Kills - this.DiedCount; }
		}

		public PlayerDefinition Definition { get; set; }
		
		public bool IsShieldEnabled
		{
			get { return _shieldTimer > 0; }
		}

		#endregion

		#region Initializers

		public Player(string image, int count, int frameDelay) : base(image, count, frameDelay)
		{
			Score = 0;
			Value = 5000;
			Team = "";
			Kills = 0;
			DiedCount = 0;
		}

		#endregion

		#region Public Methods

        public override bool Fire(bool speculative)
        {
            if (IsDead)
            {
                return false;
            }

            return base.Fire(speculative);
        }

		public bool IsOnSameTeam(Player b)
		{
			// An empty Team means no team, so two players without one never count as teammates.
			if (Team.Length == 0 || b.Team.Length == 0)
			{
				return false;
			}
			else
			{
				return (Team == b.Team);
			}
		}

		public virtual bool PickUp(Powerup powerup)
		{
			return PickUp(powerup.Type);
		}

		public virtual bool PickUp(PowerupType type)
		{
			switch (type)
			{
				case PowerupType.Wheel:
				{
					_wheelPickups++;

					// The counter is raised first: the fifth wheel pickup finds 5, is set back to
					// 4 and adds no turning speed, yet still returns true.
					if (_wheelPickups <= 4) // Value seems sensible for now
					{
						TurningSpeed += 0.3;
					}
					else
					{
						_wheelPickups = 4; // Safety catch
					}
					return true;
				}
				
				case PowerupType.Speed:
				{
					_speedPickups++;
					
					if (_speedPickups <= 6) // Value seems sensible for now
					{
						Speed = new Point(Speed.X + 0.15, Speed.Y + 0.15);
					}
					else
					{
						_speedPickups = 6; // Safety catch
					}
					return true;
				}
				
				case PowerupType.Rocket:
				{
					// Weapon pickups clear the other weapon counters and stack on their own; e.g.
					// a second rocket pickup gives 20 rockets.
					_laser3Pickups = 0;
					_minePickups = 0;
					_plasmaPickups = 0;
					
					_rocketPickups += 10;
					WeaponType = WeaponType.Rocket;
					return true;
				}
				
				case PowerupType.Laser3:
				{
					_rocketPickups = 0;
					_minePickups = 0;
					_plasmaPickups = 0;

					_laser3Pickups += 50;
					WeaponType = WeaponType.Laser3;
					return true;
				}
				
				case PowerupType.Plasma:
				{
					_rocketPickups = 0;
					_minePickups = 0;
					_laser3Pickups = 0;

					_plasmaPickups += 50;
					WeaponType = WeaponType.Plasma;
					return true;
				}
				
				case PowerupType.Mines:
				{
					_rocketPickups = 0;
					_plasmaPickups = 0;
					_laser3Pickups = 0;

					_minePickups += 3;
					WeaponType = WeaponType.Mine;
					return true;
				}
				
				case PowerupType.Energy:
				{
					_energyPickups++;

					// HP is not raised here; UpdateEnergyRecovery climbs toward this capped
					// target.
					_targetHP = HP + 0.5;
					if (_targetHP > 1.0) { _targetHP = 1.0; }
					_useTargetHP = true;
					return true;
				}
				
				case PowerupType.Shield:
				{
					_shieldPickups++;
					SetShieldState(true);
					return true;
				}
			}
			return false;
		}

		public override void Reset()
		{
			base.Reset();

			TurningSpeed = 4;
			// A shield still up is taken down with its image.
			if (IsShieldEnabled)
			{
				// Zeroing the timer first makes SetShieldState take its removal branch; while the
				// timer is positive it would add 700 ticks instead.
				_shieldTimer = 0;
				SetShieldState(false);
			}
		}

        public override void Update()
        {
            base.Update();
        }

		public override void WeaponHit(GameVisual hit)
		{
			if (IsShieldEnabled)
			{
				ShieldHit();
			}
			else
			{
				// Shielded or immune players take no damage; a shield hit only restarts the
				// shield's flash.
				if (ImmuneCounter <= 0)
				{
					base.WeaponHit(hit);
				}
			}
		}

		public void UpdatePowerups()
		{
			if (_shieldTimer > 0) // Shield protects player from damage
			{
				// Takes the shield image as the last child of _main, where SetShieldState added
				// it.
				Image shield = (Image)_main.Children[_main.Children.Count - 1];

				// Pulses between 0.2 and 1 at 0.02 per tick, about 40 ticks each way.
				if (_shieldOpacityDirForwards) // opacity mode forwards
				{
					shield.Opacity += 0.02;

					if (shield.Opacity >= 1)
					{
						_shieldOpacityDirForwards = false;
						shield.Opacity = 1;
					}
				}
				else // opacity mode backwards
				{
					shield.Opacity -= 0.02;

					if (shield.Opacity <= 0.2)
					{
						_shieldOpacityDirForwards = true;
						shield.Opacity = 0.2;
					}
				}
				_shieldTimer--;
				if (_shieldTimer == 0)
				{
					SetShieldState(false);
				}
			}
		}

		public virtual void UpdateEnergyRecovery()
		{
			if (_useTargetHP)
			{
				// Climbs 0.01 per tick and snaps to the target once past it; e.g. HP 0.3 with
				// target 0.8 takes about 50 ticks.
				HP += 0.01;

				if (HP > _targetHP || HP > 1)
				{
					HP = _targetHP;
					if (HP > 1) { HP = 1; }
					_useTargetHP = false;
				}
			}
		}
		
		public virtual void ForceTurnRight()
		{
		}

		public virtual void ForceTurnLeft()
		{
		}
		
		public void SetShieldState(bool on)
		{
			if (IsShieldEnabled)
			{
				// A shield already up gets 700 more ticks, capped at 2000; e.g. 1500 left becomes
				// 2000, not 2200.
				_shieldTimer += 700;

				if (_shieldTimer > 2000)
				{
					_shieldTimer  = 2000; // Hard limit for now.
				}
			}
			else
			{
				if (on)
				{
					Image shield = AddImage("../images/tank_0.png", false);
					shield.Visibility = Visibility.Visible;
					Canvas.SetLeft(shield, -2);
					Canvas.SetTop(shield, -2);
					
					_shieldTimer = 700;
				}
				else
				{
					// So long as there are other images in _main, we can remove it!
					if (_main.Children.Count > 1)
					{
						_main.Children.RemoveAt(_main.Children.Count - 1);
					}
				}
			}
		}

		#endregion

		#region Private Methods

		private void ShieldHit()
		{
			Image shield = (Image)_main.Children[_main.Children.Count - 1];
			// Jumps to full opacity and sets the pulse to fade down from there.
			_shieldOpacityDirForwards = false;
			shield.Opacity = 1;
		}
		
		#endregion
	}
}
