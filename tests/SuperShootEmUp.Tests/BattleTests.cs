using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml.Linq;
using Silverlight.StandIn;
using SilverlightHost;
using SuperShootEmUp.Components;
using SuperShootEmUp2;
using Xunit;

namespace SuperShootEmUp.Tests
{
    public class BattleTests
    {
        /// <summary>
        /// Opens the battle dialog, runs the given dialog commands and presses START.
        /// </summary>
        private static PluginHost StartBattle(params string[] dialog)
        {
            var host = GameHost.Start("un=Alex");
            host.Run("frames 120", "click startGame", "click battleStart");
            host.Run(dialog);
            // No element is named START, so FindTarget falls back to the visible button whose text
            // is START.
            host.Run("click START");
            return host;
        }

        [Fact]
        public void BattleFromTheDialogEndsInTheRanksTableSortedByFrags()
        {
            // Map index 2 loads level 3. Enabling players 3 and 4 and naming player 4 Zed gives
            // four players in total.
            var host = StartBattle("select mapSelect 2", "click p3Checkbox", "click p4Checkbox", "type p4Name Zed", "select timeSelect 0");
            Level level = host.Level();

            Assert.Equal(3, level.LevelNo);
            Assert.Equal(GameType.Battle, level.GameType);
            Assert.Equal(new[] { "Alex", "CPU 2", "CPU 3", "Zed" }, level.Players.Select(p => p.Definition.Name).OrderBy(n => n));
            // Each Row's Data string is one map row, indexed by GridY then GridX. A player's cell
            // must be floor, a numbered start or '*'.
            string[] rows = XDocument.Load("levels/3.xml").Descendants("Row").Select(r => r.Attribute("Data").Value).ToArray();
            Assert.All(level.Players, p => Assert.Contains(rows[p.GridY][p.GridX], ".12345678*"));

            // After 1860 frames the clock reads 00:2x. The next 1800 frames bring it to exactly
            // 00:00:00, which ends the battle and shows the table.
            host.Run("frames 1860");
            Assert.StartsWith("00:2", host.Get<TextBlock>("MyTime").Text);
            host.Run("frames 1800");

            Assert.Equal("00:00:00", host.Get<TextBlock>("MyTime").Text);
            Grid table = host.Get<Grid>("battleTable");
            Assert.True(PluginHost.IsVisible(table));
            // Row 0 and column 0 are skipped as the table's frame. Each remaining row is a rank,
            // ordered by column into team, name, kills, deaths, frags.
            var cells = table.Children.OfType<FrameworkElement>().Where(e => Grid.GetRow(e) > 0 && Grid.GetColumn(e) > 0);
            var ranks = cells.GroupBy(Grid.GetRow).Select(r => r.OrderBy(Grid.GetColumn).ToArray()).ToList();
            Assert.Equal(4, ranks.Count);
            foreach (var rank in ranks)
            {
                Player player = level.Players.Single(p => p.Definition.Name == ((TextBlock)rank[1]).Text);
                Assert.Equal(player.Team, ((TeamSelector)rank[0]).Team);
                Assert.Equal(player.Kills.ToString(), ((TextBlock)rank[2]).Text);
                Assert.Equal(player.DiedCount.ToString(), ((TextBlock)rank[3]).Text);
                Assert.Equal(player.Frags.ToString(), ((TextBlock)rank[4]).Text);
            }
            var frags = ranks.Select(r => int.Parse(((TextBlock)r[4]).Text)).ToList();
            Assert.Equal(frags.OrderByDescending(f => f), frags);
            Assert.Empty(Plugin.Errors);
        }

        [Fact]
        public void DeadTanksRespawnImmuneWithTheMachineGun()
        {
            var host = StartBattle();
            host.Run("frames 60");
            Level level = host.Level();
            HumanPlayer human = level.LocalPlayer;
            CpuPlayer cpu = level.Players.OfType<CpuPlayer>().Single();
            // The weapon and four Speed pickups are set first, so the respawn can be seen
            // resetting them and the death can be seen dropping pickups.
            cpu.WeaponType = WeaponType.Rocket;
            Canvas objects = host.Get<Canvas>("objects");
            int pickups = objects.Children.OfType<Powerup>().Count(PluginHost.IsVisible);
            for (int i = 0; i < 4; i++)
            {
                cpu.PickUp(PowerupType.Speed);
            }

            cpu.WeaponHit(new Bullet("../images/bullet", 1, 1) { Owner = human, Strength = 10 });

            Assert.True(objects.Children.OfType<Powerup>().Count(PluginHost.IsVisible) > pickups);
            Assert.True(cpu.IsDead);
            Assert.Equal(Visibility.Collapsed, cpu.Visibility);
            Assert.Equal(1, cpu.DiedCount);
            Assert.Equal(1, human.Kills);
            // MyKills reads kills / deaths for the human: "1 / 0" after this kill, "1 / 1" after
            // the human dies below.
            Assert.Equal("1 / 0", host.Get<TextBlock>("MyKills").Text);

            host.Run("frames 300");
            Assert.False(cpu.IsDead);
            Assert.Equal(Visibility.Visible, cpu.Visibility);
            Assert.True(cpu.ImmuneCounter > 0);
            Assert.Equal(WeaponType.MachineGun, cpu.WeaponType);
            // A hit during ImmuneCounter must not kill, so IsDead stays false even with strength
            // 10.
            cpu.WeaponHit(new Bullet("../images/bullet", 1, 1) { Owner = human, Strength = 10 });
            Assert.False(cpu.IsDead);

            human.WeaponHit(new Bullet("../images/bullet", 1, 1) { Owner = cpu, Strength = 10 });
            Assert.True(human.IsDead);
            Assert.Equal("1 / 1", host.Get<TextBlock>("MyKills").Text);
            Assert.True(PluginHost.IsVisible(host.Find("regenerate")));
            // The regenerate panel is still up after 290 frames and gone by 340, which brackets
            // the human's respawn delay.
            host.Run("frames 290");
            Assert.True(PluginHost.IsVisible(host.Find("regenerate")));
            host.Run("frames 50");
            Assert.False(human.IsDead);
            Assert.True(human.ImmuneCounter > 0);
            Assert.False(PluginHost.IsVisible(host.Find("regenerate")));
            Assert.Empty(Plugin.Errors);
        }

        [Fact]
        public void SpawnedBarrelsHoldOnlyAllowedPickupsAndKeepAwayFromTheHuman()
        {
            // Clicking every powerEnable box leaves each barrel spawned during the 1500 frames
            // empty, with Child None.
            var host = StartBattle("click powerEnableSpeed", "click powerEnableEnergy", "click powerEnableWheel", "click powerEnableShield",
                "click powerEnableRocket", "click powerEnableLasers", "click powerEnablePlasma", "click powerEnableMines");
            Level level = host.Level();
            Canvas objects = host.Get<Canvas>("objects");
            var before = objects.Children.OfType<Barrel>().ToList();

            host.Run("frames 1500");

            var spawned = objects.Children.OfType<Barrel>().Except(before).ToList();
            Assert.NotEmpty(spawned);
            Assert.All(spawned, b => Assert.Equal(PowerupType.None, b.Child));
            HumanPlayer human = level.LocalPlayer;
            // A spawned barrel passes if it is more than 3 cells from the human on either axis.
            Assert.All(spawned, b => Assert.True(Math.Abs(b.GridX - human.GridX) > 3 || Math.Abs(b.GridY - human.GridY) > 3));
            Assert.Empty(Plugin.Errors);
        }

        [Fact]
        public void TeamMatesAreNotHurtByEachOthersBullets()
        {
            // Four clicks put the CPU on Green, the same team the first selector starts on.
            var host = StartBattle("click p2Team", "click p2Team", "click p2Team", "click p2Team");
            host.Run("frames 60");
            Level level = host.Level();
            HumanPlayer human = level.LocalPlayer;
            CpuPlayer cpu = level.Players.OfType<CpuPlayer>().Single();
            Assert.Equal("Green", cpu.Team);

            human.Rotation = 90;
            host.Run("press Space");
            // The CPU tank is placed back 48 pixels right of the human before every frame, so it
            // stays in the line of fire while Space is held, whatever it does itself.
            Action fireAtCpu = () =>
            {
                for (int i = 0; i < 60; i++)
                {
                    cpu.x = human.x + 48;
                    cpu.y = human.y;
                    host.Frames(1);
                }
            };
            fireAtCpu();
            Assert.Equal(1.0, cpu.HP);

            cpu.Team = "Red";
            fireAtCpu();
            Assert.True(cpu.HP < 1.0 || cpu.DiedCount > 0);
            Assert.Empty(Plugin.Errors);
        }

        [Fact]
        public void TeamSelectorClicksStepThroughTheTeams()
        {
            var host = GameHost.Start("un=Alex");
            TeamSelector selector = host.Get<TeamSelector>("p1Team");

            Assert.Equal("Green", selector.Team);
            // Each click moves to the next team, and the fifth wraps round to Green.
            foreach (string team in new[] { "Red", "Blue", "Magenta", "Cyan", "Green" })
            {
                Plugin.Click(selector);
                Assert.Equal(team, selector.Team);
            }
        }
    }
}
