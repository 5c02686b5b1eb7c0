/*
 * Tests Player, HumanPlayer and CpuPlayer on their own, outside any Level, each tank prepared by
 * Tank, which resets it and adds the MoveStart handler that movement needs. Update advances one
 * tick, so Ticks runs a tank forward by a count, and Shots records the weapon in use at each
 * WeaponFire event. The tests follow pickups, healing, shields, firing with ammunition, hits down
 * to death, and a CPU tank left without a path.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SuperShootEmUp.Components;
using Xunit;

namespace SuperShootEmUp.Tests
{
    public class PlayerTests
    {
        [Fact]
        public void SpeedAndTurningPickupsAreCapped()
        {
            HumanPlayer tank = Tank(new HumanPlayer("../images/tank", 1, 1));
            // Eight of each are picked up, more than either cap, so the values below show the
            // capped amounts.
            for (int i = 0; i < 8; i++)
            {
                tank.PickUp(PowerupType.Speed);
                tank.PickUp(PowerupType.Wheel);
            }

            // Six speed pickups at most: 1.5 + 6 * 0.15 a tick; four wheels: 4 + 4 * 0.3 (+ 1).
            tank.KeyDown(Key.Up);
            tank.Update();
            // Up moves the tank toward negative y, so one tick at the capped speed of 2.4 takes y
            // from 0 to -2.4.
            Assert.Equal(-2.4, tank.y, 9);
            tank.KeyUp(Key.Up);
            tank.KeyDown(Key.Right);
            tank.Update();
            Assert.Equal(6.2, tank.Rotation, 9);
        }

        [Fact]
        public void OnlyOneSpecialWeaponHoldsAmmunition()
        {
            Player tank = Tank(new Player("../images/tank", 1, 1));

            tank.PickUp(PowerupType.Rocket);
            tank.PickUp(PowerupType.Rocket);
            // Each rocket pickup adds 10, so two give 20.
            Assert.Equal(20, tank.RocketPickups);
            tank.PickUp(PowerupType.Laser3);
            // Picking up another special weapon empties the one before it.
            Assert.Equal(new[] { 0, 50 }, new[] { tank.RocketPickups, tank.Laser3Pickups });
            tank.PickUp(PowerupType.Mines);
            Assert.Equal(new[] { 0, 3 }, new[] { tank.Laser3Pickups, tank.MinePickups });
            tank.PickUp(PowerupType.Plasma);
            Assert.Equal(new[] { 0, 50 }, new[] { tank.MinePickups, tank.PlasmaPickups });
            // The last special weapon picked up becomes the current one.
            Assert.Equal(WeaponType.Plasma, tank.WeaponType);
        }

        [Fact]
        public void EnergyHealsGraduallyUpToItsCap()
        {
            HumanPlayer tank = Tank(new HumanPlayer("../images/tank", 1, 1));

            tank.HP = 0.2;
            tank.PickUp(PowerupType.Energy);
            tank.Update();
            // Healing comes 0.01 a tick, so the first tick takes HP from 0.2 to 0.21.
            Assert.Equal(0.21, tank.HP, 9);
            Ticks(tank, 100);
            // After 101 ticks in all HP is 0.7, so one Energy pickup heals 0.5 in total.
            Assert.Equal(0.7, tank.HP, 9);

            tank.PickUp(PowerupType.Energy);
            Ticks(tank, 100);
            // A second pickup would bring HP to 1.2, but it stops at 1.0.
            Assert.Equal(1.0, tank.HP, 9);
        }

        [Fact]
        public void ShieldAbsorbsHitsUntilItsTimerRunsOut()
        {
            HumanPlayer tank = Tank(new HumanPlayer("../images/tank", 1, 1));
            Canvas images = (Canvas)tank.Children[0];
            int imageCount = images.Children.Count;
            Bullet bullet = new Bullet("../images/bullet", 1, 1);

            // 700 ticks a shield, 2000 at most.
            for (int i = 0; i < 4; i++)
            {
                tank.PickUp(PowerupType.Shield);
            }
            // Four shields give 2800 ticks, capped at 2000, so after 1999 ticks the shield is
            // still up.
            Ticks(tank, 1999);
            tank.WeaponHit(bullet);
            Assert.True(tank.IsShieldEnabled);
            // While the shield is up, the hit takes no HP.
            Assert.Equal(1.0, tank.HP);

            tank.Update();
            Assert.False(tank.IsShieldEnabled);
            // When the shield ends, its image is removed, leaving as many images as before the
            // pickups.
            Assert.Equal(imageCount, images.Children.Count);
            tank.WeaponHit(bullet);
            // Unshielded, the same bullet takes 0.1 HP.
            Assert.Equal(0.9, tank.HP, 9);
        }

        [Fact]
        public void FiringUsesAmmunitionThenFallsBackToTheMachineGun()
        {
            HumanPlayer human = Tank(new HumanPlayer("../images/tank", 1, 1));
            human.PickUp(PowerupType.Mines);
            human.KeyDown(Key.Space);

            // Mines every 50 ticks; the last one leaves the machine gun's 14.
            Assert.Equal(new[] { WeaponType.Mine, WeaponType.Mine, WeaponType.Mine, WeaponType.MachineGun }, Shots(human, 120));
            // Firing the three mines uses up all the mine ammunition.
            Assert.Equal(0, human.MinePickups);

            // A CPU tank drops its mines without a target.
            CpuPlayer cpu = Tank(new CpuPlayer("../images/tank", 1, 1));
            cpu.PickUp(PowerupType.Mines);
            // Within 120 ticks the CPU tank fires only its three mines and then switches to the
            // machine gun.
            Assert.Equal(new[] { WeaponType.Mine, WeaponType.Mine, WeaponType.Mine }, Shots(cpu, 120));
            Assert.Equal(WeaponType.MachineGun, cpu.WeaponType);
        }

        [Fact]
        public void ACancelledShotDoesNotCount()
        {
            Player tank = Tank(new Player("../images/tank", 1, 1));
            tank.PickUp(PowerupType.Rocket);
            bool blocked = true;
            tank.WeaponFire += (s, e) => e.Cancel = blocked;

            // A WeaponFire handler that sets Cancel makes Fire return false and keeps the
            // ammunition at 10.
            Assert.False(tank.Fire(false));
            Assert.Equal(10, tank.RocketPickups);

            blocked = false;
            Assert.True(tank.Fire(false));
            Assert.Equal(9, tank.RocketPickups);
            // A second Fire straight after a successful one returns false.
            Assert.False(tank.Fire(false));
        }

        [Fact]
        public void HitsWearHealthDownUntilTheTankDies()
        {
            Player tank = Tank(new Player("../images/tank", 1, 1));
            HealthBar bar = tank.Children.OfType<HealthBar>().Single();
            Bullet bullet = new Bullet("../images/bullet", 1, 1) { Strength = 2.5 };
            List<object> deaths = new List<object>();
            tank.CharacterDied += (s, e) => deaths.Add(e.Source);

            tank.WeaponHit(bullet);
            Ticks(tank, 5);
            // A 2.5 strength hit takes 0.5 HP, but the health bar goes down over several ticks,
            // reaching 0.75 after 5 ticks and 0.5 after 10.
            Assert.Equal(0.75, bar.Value, 9);
            Ticks(tank, 5);
            Assert.Equal(0.5, bar.Value, 9);

            // The hit that brings HP to exactly 0 kills.
            tank.WeaponHit(bullet);
            Assert.True(tank.IsDead);
            Assert.Equal(0, tank.HP);
            // CharacterDied fires once, with the bullet as its source.
            Assert.Equal(new object[] { bullet }, deaths);
            Assert.Equal(Visibility.Collapsed, tank.Visibility);
            // A dead tank is hidden and cannot fire.
            Assert.False(tank.Fire(false));
        }

        [Fact]
        public void ACpuTankWithNoPathToItsEnemyStaysAndTracksIt()
        {
            CpuPlayer cpu = Tank(new CpuPlayer("../images/tank", 1, 1));
            Player enemy = Tank(new Player("../images/tank", 1, 1));
            enemy.x = 320;
            cpu.SetEnemy(enemy);

            // A null path leaves the CPU tank with nowhere to go.
            cpu.SetPath(null, false);
            Ticks(cpu, 30);

            Assert.Equal(CpuState.Tracking, cpu.State);
            Assert.Equal(new Point(0, 0), new Point(cpu.x, cpu.y));
            // The enemy at (320,0) lies at 90 degrees from the origin, and the CPU tank turns to
            // within 2 degrees of that without moving.
            Assert.InRange(Common.CalculateDifferenceBetweenAngles(cpu.Rotation, Common.CalculateAngle(new Point(0, 0), new Point(320, 0))), -2, 2);
        }

        /// <summary>
        /// Reset, as Level adds a tank; GetNextPosition needs a MoveStart handler (Level's only
        /// refreshes the collision points).
        /// </summary>
        private static T Tank<T>(T tank) where T : Player
        {
            tank.Reset();
            tank.MoveStart += (s, e) => { };
            return tank;
        }

        private static void Ticks(Player tank, int count)
        {
            for (int i = 0; i < count; i++)
            {
                tank.Update();
            }
        }

        private static List<WeaponType> Shots(Player tank, int ticks)
        {
            List<WeaponType> shots = new List<WeaponType>();
            // The weapon type is read when each WeaponFire event is raised.
            tank.WeaponFire += (s, e) => shots.Add(tank.WeaponType);
            Ticks(tank, ticks);
            return shots;
        }
    }
}
