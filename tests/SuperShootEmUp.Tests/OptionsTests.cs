/*
 * Drives the front screen's options and help dialogs and the in-game pause and quit buttons
 * through GameHost, then checks the dialogs' visibility, the MediaElements' states and volumes,
 * and the tanks' positions. The options test starts the game twice on one storage folder, so the
 * second start shows whatever the first one saved. Sound effects are measured by counting children
 * of the ElementSounds canvas while a tank fires.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Silverlight.StandIn;
using SilverlightHost;
using SuperShootEmUp.Components;
using Xunit;

namespace SuperShootEmUp.Tests
{
    public class OptionsTests
    {
        [Fact]
        public void OptionsAreKeptAcrossStartsAndTakeEffectAtOnce()
        {
            string storage = GameHost.NewStorage();
            var first = GameHost.Start(null, storage);
            // Ten frames let the front screen load before the options button is clicked.
            first.Run("frames 10", "click optionsButton");
            Assert.True(PluginHost.IsVisible(first.Find("optionsDialog")));
            // Both options start ticked, so these clicks turn music and sound effects off; the
            // front music stops before OK is pressed.
            first.Run("click ElementMusicOption", "click ElementSFXOption");
            Assert.Equal(MediaElementState.Stopped, Music(first, "ElementFrontMusic"));
            first.Run("click OK", "frames 10");
            Assert.False(PluginHost.IsVisible(first.Find("optionsDialog")));

            // A new start on the same storage shows and uses the saved choice.
            var second = GameHost.Start(null, storage);
            second.Run("frames 60");
            Assert.False(second.Get<CheckBox>("ElementMusicOption").IsChecked);
            Assert.False(second.Get<CheckBox>("ElementSFXOption").IsChecked);
            Assert.NotEqual(MediaElementState.Playing, Music(second, "ElementFrontMusic"));
            // With sound effects off, firing for 60 frames adds no child to ElementSounds at any
            // time.
            Assert.Equal(0, SoundsWhileFiring(second));

            // Back on the front after a game, music on plays the front music and stays on.
            second.Run("click optionsButton", "click ElementMusicOption", "click ElementSFXOption", "click OK", "frames 120");
            Assert.Equal(MediaElementState.Playing, Music(second, "ElementFrontMusic"));
            Assert.NotEqual(MediaElementState.Playing, Music(second, "ElementGameMusic"));
            Assert.True(SoundsWhileFiring(second) > 0);
            Assert.Empty(Plugin.Errors);
        }

        [Fact]
        public void HelpOpensAndOkClosesIt()
        {
            var host = GameHost.Start();
            host.Run("frames 10", "click helpButton");
            Assert.True(PluginHost.IsVisible(host.Find("helpDialog")));
            host.Run("click OK");
            Assert.False(PluginHost.IsVisible(host.Find("helpDialog")));
        }

        [Fact]
        public void PauseFreezesTheLevelAndQuitReturnsToTheFront()
        {
            var host = GameHost.Start("un=Alex");
            host.Run("frames 60", "click startGame", "click arcadeStart", "frames 40");
            string start = Positions(host);
            // The game music fades in while the front music fades out.
            Assert.True(host.Get<MediaElement>("ElementGameMusic").Volume > host.Get<MediaElement>("ElementFrontMusic").Volume);
            Assert.Equal(MediaElementState.Playing, Music(host, "ElementGameMusic"));
            // Holding Up for 5 frames moves the tank away from its starting place before the
            // pause.
            host.Run("press Up", "frames 5", "click pauseButton");
            string paused = Positions(host);
            Assert.NotEqual(start, paused);
            // While paused, 30 frames pass with no player moving.
            host.Run("frames 30");
            Assert.Equal(paused, Positions(host));
            // Up is still held, so after unpausing the tank moves again.
            host.Run("click pauseButton", "frames 5");
            Assert.NotEqual(paused, Positions(host));

            host.Run("release Up", "click quitButton", "frames 120");
            Assert.True(PluginHost.IsVisible(host.Find("startGame")));
            Assert.Empty(host.Get<Canvas>("GameRoot").Children.OfType<Level>());
            Assert.Equal(MediaElementState.Playing, Music(host, "ElementFrontMusic"));
            // After quitting, the game music is stopped while the front music plays.
            Assert.Equal(MediaElementState.Stopped, Music(host, "ElementGameMusic"));

            // Quitting while the front music is still fading out keeps it playing.
            host.Run("click startGame", "click arcadeStart", "frames 5", "click quitButton", "frames 120");
            Assert.Equal(MediaElementState.Playing, Music(host, "ElementFrontMusic"));
            Assert.Empty(Plugin.Errors);
        }

        private static MediaElementState Music(PluginHost host, string name)
        {
            return host.Get<MediaElement>(name).CurrentState;
        }

        private static string Positions(PluginHost host)
        {
            // Each player's position as "x,y", joined so that two moments can be compared as one
            // string.
            return string.Join(";", host.Level().Players.Select(p => p.x + "," + p.y));
        }

        /// <summary>
        /// Starts an arcade game, fires for a while and quits; returns the most sound effects playing at once.
        /// </summary>
        private static int SoundsWhileFiring(PluginHost host)
        {
            // Space stays held over the 60 frames, so the tank keeps firing.
            host.Run("click startGame", "click arcadeStart", "frames 40", "press Space");
            int most = 0;
            for (int i = 0; i < 60; i++)
            {
                host.Run("frames 1");
                // Sound effects come and go, so only the largest count over all frames is kept.
                most = Math.Max(most, host.Get<Canvas>("ElementSounds").Children.Count);
            }
            // Leaves the host back on the front screen, so the caller can go on with the options
            // dialog.
            host.Run("release Space", "click quitButton", "frames 60");
            return most;
        }
    }
}
