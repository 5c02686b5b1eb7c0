using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using Silverlight.StandIn;
using SilverlightHost;
using SuperShootEmUp.Components;
using Xunit;

namespace SuperShootEmUp.Tests
{
    public class ArcadeTests
    {
        [Fact]
        public void ArcadeRunsFromLevelOneToTheNextLevelAndToGameOver()
        {
            var host = GameHost.Start("un=Alex");
            // "click startGame" and "click arcadeStart" go through FindTarget. It takes an element
            // of that name if one exists, else a visible button showing that text.
            host.Run("frames 120", "click startGame", "click arcadeStart");

            Level level = host.Level();
            HumanPlayer human = level.LocalPlayer;
            CpuPlayer cpu = level.Players.OfType<CpuPlayer>().Single();
            Assert.Equal(1, level.LevelNo);
            Assert.Equal(new object[] { human, cpu }, level.Players);
            Point cpuStart = new Point(cpu.x, cpu.y);
            bool gotPath = false;
            // The CPU tank is sampled every frame, not once at the end, because its Path may be
            // filled and then emptied again within the 120 frames.
            for (int i = 0; i < 120; i++)
            {
                host.Run("frames 1");
                gotPath |= cpu.Path.Count > 0;
            }
            Assert.True(gotPath);
            Assert.NotEqual(cpuStart, new Point(cpu.x, cpu.y));

            Assert.Equal(new Point(32, 32), new Point(human.x, human.y));
            host.Run("press Space", "frames 1", "release Space");
            // Single() makes the test fail if one Space press put no bullet, or more than one,
            // from the human into the objects canvas.
            Bullet bullet = host.Get<Canvas>("objects").Children.OfType<Bullet>().Single(b => b.Owner == human);
            double bulletY = bullet.y;
            host.Run("frames 3");
            Assert.True(bullet.y > bulletY && PluginHost.IsVisible(bullet));

            // Show lists only visible elements, so "Lv1" has to appear in visible text. The
            // listing also serves as the failure message on the next line, so a wrong position
            // prints the screen.
            string screen = host.Run("press Up", "frames 60", "release Up", "show GameRoot");
            Assert.Contains("Lv1", screen);
            Assert.True(human.x > 60 && human.y > 60, screen);

            // Every CPU tank shot by the human: the level is won and the next one starts with the same tank.
            foreach (CpuPlayer each in level.Players.OfType<CpuPlayer>().ToList())
            {
                each.WeaponHit(new Bullet("../images/bullet", 1, 1) { Owner = human, Strength = 10 });
            }
            // Killing the one CPU tank of level one brings the six-digit score from 000000 to
            // 005000.
            Assert.Equal("005000", host.Get<TextBlock>("MyScore").Text);
            // The win panel is checked only after 310 frames, so the level-end sequence has time
            // to run before it.
            host.Run("frames 310");
            Assert.True(PluginHost.IsVisible(host.Find("win")));
            host.Run("click gameoverButton", "frames 40");

            level = host.Level();
            Assert.Equal(2, level.LevelNo);
            // On level two the same HumanPlayer object is kept, while the level adds a third
            // player, and the tank is put back at the start cell (32, 32).
            Assert.Same(human, level.LocalPlayer);
            Assert.Equal(3, level.Players.Count);
            Assert.Equal(new Point(32, 32), new Point(human.x, human.y));

            // Quit: a new arcade run starts on level 1 with a new tank and no score.
            host.Run("click quitButton", "frames 60", "click startGame", "click arcadeStart", "frames 40");
            level = host.Level();
            Assert.Equal(1, level.LevelNo);
            Assert.NotSame(human, level.LocalPlayer);
            Assert.Equal(0, level.LocalPlayer.Score);
            human = level.LocalPlayer;

            // The human tank shot: game over.
            human.WeaponHit(new Bullet("../images/bullet", 1, 1) { Owner = level.Players.OfType<CpuPlayer>().First(), Strength = 10 });
            host.Run("frames 310");
            Assert.True(PluginHost.IsVisible(host.Find("loose")));
            Assert.True(PluginHost.IsVisible(host.Find("gameoverLogo")));
            Assert.Empty(Plugin.Errors);
        }

        [Fact]
        public void ShotBarrelDropsItsPickupAndScoresAndThePickupChangesTheWeapon()
        {
            var host = StartLevelOne();
            HumanPlayer human = host.Level().LocalPlayer;
            Canvas objects = host.Get<Canvas>("objects");
            // The barrel at (224, 160) is 64 pixels from the tank, which is placed at (224, 224)
            // with Rotation 0. With Strength 0.1, one shot is enough to remove the barrel within
            // 20 frames.
            Barrel barrel = objects.Children.OfType<Barrel>().Single(b => b.x == 224 && b.y == 160);
            barrel.Child = PowerupType.Rocket;
            barrel.Strength = 0.1;
            human.x = 224;
            human.y = 224;
            human.Rotation = 0;

            host.Run("press Space", "frames 1", "release Space", "frames 20");
            Assert.DoesNotContain(barrel, objects.Children);
            Powerup rocket = objects.Children.OfType<Powerup>().Single(PluginHost.IsVisible);
            Assert.Equal(PowerupType.Rocket, rocket.Type);
            Assert.Equal(new Point(224, 160), new Point(rocket.x, rocket.y));
            // The barrel is worth 150. Collecting the rocket then raises the score from 000150 to
            // 000350, adding 200, and gives 10 rockets.
            Assert.Equal("000150", host.Get<TextBlock>("MyScore").Text);

            host.Run("press Up", "frames 50", "release Up");
            Assert.False(PluginHost.IsVisible(rocket));
            Assert.Equal(WeaponType.Rocket, human.WeaponType);
            Assert.True(PluginHost.IsVisible(host.Find("generalWeaponPanel")));
            Assert.Equal("x 10", host.Get<TextBlock>("RocketBonuses").Text);
            Assert.Equal("000350", host.Get<TextBlock>("MyScore").Text);
        }

        [Fact]
        public void HumanTankStopsAtAWall()
        {
            var host = StartLevelOne();
            HumanPlayer human = host.Level().LocalPlayer;

            // Up stays held for another 60 frames after the position is recorded. An unchanged
            // position then shows the tank is blocked rather than merely slow.
            host.Run("press Up", "frames 150");
            Point stopped = new Point(human.x, human.y);
            host.Run("frames 60", "release Up");

            Assert.Equal(stopped, new Point(human.x, human.y));
            Assert.InRange(human.x, 40, 96);
        }

        [Fact]
        public void MineBlowsUpTheTankOnItAndItsNeighbourOnTheNextUpdate()
        {
            var host = StartLevelOne();
            HumanPlayer human = host.Level().LocalPlayer;
            // One mine at cell (1, 1), then one under the tank at (2, 1).
            human.PickUp(PowerupType.Mines);
            host.Run("press Space", "frames 1", "release Space");
            human.x = 64;
            host.Run("frames 50", "press Space", "frames 1", "release Space");
            // Sorting by x makes mines[0] the first mine at cell (1, 1) and mines[1] the one under
            // the tank.
            Mine[] mines = host.Get<Canvas>("objects").Children.OfType<Mine>().OrderBy(m => m.x).ToArray();
            Assert.Equal(2, mines.Length);

            // The loop is capped at 200 frames so that a mine that never goes off fails the assert
            // below instead of hanging the test.
            for (int i = 0; i < 200 && PluginHost.IsVisible(mines[1]); i++)
            {
                host.Run("frames 1");
            }
            Assert.False(PluginHost.IsVisible(mines[1]));
            Assert.True(human.HP < 1);
            // The neighbour goes off one update later. It is still visible but flagged, and one
            // more frame removes it.
            Assert.True(PluginHost.IsVisible(mines[0]) && mines[0].DestroyNextUpdate);
            host.Run("frames 1");
            Assert.False(PluginHost.IsVisible(mines[0]));
        }

        [Fact]
        public void TracksAppearWhileATankMovesAndFadeAway()
        {
            var host = StartLevelOne();
            InkPresenter tracks = host.Get<InkPresenter>("tracks");
            Assert.NotEmpty(tracks.Strokes);
            // The newest stroke is followed. Its alpha must fall within 40 frames and the stroke
            // must be gone within 20 more.
            Stroke stroke = tracks.Strokes.Last();
            byte alpha = stroke.DrawingAttributes.Color.A;

            host.Run("frames 40");
            Assert.Contains(stroke, tracks.Strokes);
            Assert.True(stroke.DrawingAttributes.Color.A < alpha);
            host.Run("frames 20");
            Assert.DoesNotContain(stroke, tracks.Strokes);
        }

        [Fact]
        public void ClickOnACpuTankMakesItTheHumansEnemy()
        {
            var host = StartLevelOne();
            Level level = host.Level();
            CpuPlayer cpu = level.Players.OfType<CpuPlayer>().Single();

            // Plugin.Click is called on the tank object itself, skipping the name lookup that
            // "click" commands go through.
            Plugin.Click(cpu);

            Assert.Same(cpu, level.LocalPlayer.Enemy);
        }

        private static PluginHost StartLevelOne()
        {
            var host = GameHost.Start("un=Alex");
            // Unlike the first test, 60 frames run after arcadeStart so that level one is running
            // before the test touches it.
            host.Run("frames 60", "click startGame", "click arcadeStart", "frames 60");
            return host;
        }
    }
}
