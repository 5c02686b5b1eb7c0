/*
 * Tests start the hosted game with and without a "un=" parameter, check the front screen's name
 * and music option, then drive frames and a click to show that the loop advances and opens level
 * select without plugin errors.
 */
using System.Windows;
using System.Windows.Controls;
using Silverlight.StandIn;
using SuperShootEmUp.Components;
using SuperShootEmUp2;
using Xunit;

namespace SuperShootEmUp.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartShowsTheFrontScreenAndTheGameLoopRuns()
        {
            var host = GameHost.Start("un=Alex");

            Assert.IsType<MainPage>(host.Application.RootVisual);
            Assert.Equal("Alex", host.Get<TextBlock>("userLogin").Text);
            Assert.True(host.Get<CheckBox>("ElementMusicOption").IsChecked);

            host.Run("frames 1");
            Assert.False(IsVisible(host, "startGame"));

            // Ticks is read before and after, so only ticks from these 120 frames count; at least
            // 100 leaves some slack.
            int ticks = Common.Ticks;
            host.Run("frames 120");
            Assert.True(Common.Ticks - ticks >= 100);
            Assert.True(IsVisible(host, "startGame"));

            host.Run("click startGame");
            Assert.True(IsVisible(host, "levelSelect"));
            Assert.Empty(Plugin.Errors);
        }

        [Fact]
        public void WithoutAUserNameThePlayerIsGuest()
        {
            // With no start parameter, the name falls back to Guest.
            var host = GameHost.Start();

            Assert.Equal("Guest", host.Get<TextBlock>("userLogin").Text);
        }

        private static bool IsVisible(SilverlightHost.PluginHost host, string name)
        {
            return SilverlightHost.PluginHost.IsVisible(host.Find(name));
        }
    }
}
