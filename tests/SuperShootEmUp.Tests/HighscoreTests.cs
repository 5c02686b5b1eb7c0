/*
 * Runs the game against a real highscore service started for each test on a loopback port picked
 * by FreePort. A middleware added ahead of the service records the username and instanceID of
 * every RegisterGamePlay form post into _plays, then passes the request on. Tests seed scores with
 * Submit, start the game through GameHost with the service's address as site, drive it with Run or
 * RunUntil, and read the highscore board back from its TextBlocks. Server replies arrive
 * asynchronously, so RunUntil advances frames with real sleeps until a condition holds, and
 * DisposeAsync stops the server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Media;
using HighscoreServer;
using Liquid;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Silverlight.StandIn;
using SilverlightHost;
using SuperShootEmUp.Components;
using Xunit;

namespace SuperShootEmUp.Tests
{
    /// <summary>
    /// The game against the highscore service, started on a free loopback port for each test.
    /// </summary>
    public class HighscoreTests : IAsyncLifetime
    {
        private WebApplication _server;
        private string _site;
        /// <summary>
        /// Filled from server request threads while the test thread reads it, so additions are made
        /// under a lock on the list.
        /// </summary>
        private readonly List<string> _plays = new List<string>();

        public async Task InitializeAsync()
        {
            // The trailing slash is kept so that paths can be appended to _site; the server's
            // --urls value takes it without the slash.
            _site = "http://127.0.0.1:" + FreePort() + "/";
            _server = HighscoreService.Create(new[] { "--urls", _site.TrimEnd('/'), "--Logging:LogLevel:Default=Warning" });
            // Registered after Create, so it runs for each request before the service's own
            // handlers, and next() hands the request on so the play is still registered.
            _server.Use(async (context, next) =>
            {
                if (context.Request.Path.Value.EndsWith("RegisterGamePlay"))
                {
                    IFormCollection form = await context.Request.ReadFormAsync();
                    lock (_plays) { _plays.Add(form["username"] + " " + form["instanceID"]); }
                }
                await next();
            });
            await _server.StartAsync();
        }

        public async Task DisposeAsync()
        {
            await _server.StopAsync();
        }

        [Fact]
        public void StartShowsTheBattleBoardAndTheArrowsSwitchBoards()
        {
            // Level -2 puts a score on the Battle Mode board and -1 on the Arcade Mode board, as
            // the asserts below show.
            Submit("Bob", 7, -2);
            Submit("Alex", 12, -2);
            Submit("Carol", 300, -1);
            var host = GameHost.Start(_site, GameHost.NewStorage(), "un=Alex");

            RunUntil(host, () => Title(host) != null);
            Assert.Equal("Battle Mode", host.Get<TextBlock>("trackName").Text);
            // The board flattens to rank, name, score for each row; battle scores are plain
            // numbers, sorted best first.
            Assert.Equal(new[] { "1", "Alex", "12", "2", "Bob", "7" }, Board(host));
            // The un init parameter makes Alex the current user, whose row is yellow.
            Assert.Equal(Colors.Yellow, Foreground(host, "Alex"));
            Assert.NotEqual(Colors.Yellow, Foreground(host, "Bob"));

            host.Run("click HighscoresControlRight");
            RunUntil(host, () => Title(host) == "Arcade Mode");
            // Arcade scores are padded to six digits.
            Assert.Equal(new[] { "1", "Carol", "000300" }, Board(host));
            host.Run("click HighscoresControlLeft");
            RunUntil(host, () => Title(host) == "Battle Mode");
            Assert.Equal(6, Board(host).Count);
            Assert.Empty(Plugin.Errors);
        }

        [Fact]
        public void ArcadeRunEndingWithAScoreIsSubmittedAndComesBackBestFirst()
        {
            Submit("Bob", 500, -1);
            Submit("Carol", 100, -1);
            var host = GameHost.Start(_site, GameHost.NewStorage(), "un=Alex");
            // The frames let the front screen and then the level load; setting Score and calling
            // Died ends the run with 420, and 310 more frames take the game to its game over
            // state.
            host.Run("frames 60", "click startGame", "click arcadeStart", "frames 60");
            host.Level().LocalPlayer.Score = 420;
            host.Level().LocalPlayer.Died(null);
            host.Run("frames 310");

            RunUntil(host, () => Title(host) == "Arcade Mode");
            // Alex's 420 is placed between Bob's 500 and Carol's 100.
            Assert.Equal(new[] { "1", "Bob", "000500", "2", "Alex", "000420", "3", "Carol", "000100" }, Board(host));
            host.Run("click gameoverButton");
            Assert.True(PluginHost.IsVisible(host.Find("youHaveAHighScore")));
            Assert.Equal("000420", host.Get<TextBlock>("yourHighScore").Text);

            // Submitting returns to the front screen, where the front music plays again.
            host.Run("click highscoreSubmitButton", "frames 120");
            Assert.True(PluginHost.IsVisible(host.Find("startGame")));
            Assert.Equal(MediaElementState.Playing, host.Get<MediaElement>("ElementFrontMusic").CurrentState);
            // The table scrolls again on the front screen.
            double offset = host.Get<Scroller>("scroller").VerticalOffset;
            host.Run("frames 10");
            Assert.NotEqual(offset, host.Get<Scroller>("scroller").VerticalOffset);
            Assert.Empty(Plugin.Errors);
        }

        [Fact]
        public void BattleEndingWithAScoreGoesToTheBattleBoardAlone()
        {
            Submit("Carol", 300, -1);
            var host = GameHost.Start(_site, GameHost.NewStorage(), "un=Alex");
            // The battle is set up through the battle dialog's map and time selectors, and 3700
            // frames run it to its end.
            host.Run("frames 120", "click startGame", "click battleStart", "select mapSelect 9", "select timeSelect 0", "click START");
            host.Level().LocalPlayer.Score = 420;
            host.Run("frames 3700");

            RunUntil(host, () => Title(host) == "Battle Mode" && Board(host).Contains("Alex"));
            host.Run("click gameoverButton");
            // A battle score needs no submit dialog; it goes to the Battle Mode board only,
            // leaving the Arcade board unchanged.
            Assert.False(PluginHost.IsVisible(host.Find("youHaveAHighScore")));
            host.Run("frames 120", "click HighscoresControlRight");
            RunUntil(host, () => Title(host) == "Arcade Mode");
            Assert.Equal(new[] { "1", "Carol", "000300" }, Board(host));
            Assert.Empty(Plugin.Errors);
        }

        [Fact]
        public void PlaysAreRecordedWhenLevelOneOrABattleStarts()
        {
            var host = GameHost.Start(_site, GameHost.NewStorage(), "un=Alex");
            // The middleware records "username instanceID", so the expected play is built from the
            // instance ID kept in storage.
            string play = "Alex " + StorageHandler.Get(StorageHandler.InstanceIDName);
            host.Run("frames 60", "click startGame", "click arcadeStart");
            RunUntil(host, () => _plays.Count == 1);
            Assert.Equal(new[] { play }, _plays);

            // Quitting back to the front and starting a battle registers a second play from the
            // same user and instance.
            host.Run("frames 60", "click quitButton", "frames 60", "click startGame", "click battleStart", "click START");
            RunUntil(host, () => _plays.Count == 2);
            Assert.Equal(new[] { play, play }, _plays);
        }

        [Fact]
        public void FailedRequestsLeaveTheFrontScreenWorking()
        {
            // A fresh free port with nothing listening on it makes every request to the service
            // fail.
            var host = GameHost.Start("http://127.0.0.1:" + FreePort() + "/", GameHost.NewStorage(), "un=Alex");
            // The condition never holds, so this just runs 50 real-time frames for the failing
            // requests to come back.
            RunUntil(host, () => false, 50);
            Assert.Empty(host.Get<Grid>("highscoresTableContainer").Children);

            host.Run("click startGame", "click arcadeStart", "frames 60");
            Assert.Equal(1, host.Level().LevelNo);
            Assert.Empty(Plugin.Errors);
        }

        private static int FreePort()
        {
            // Port 0 lets the system choose a free port; the listener is stopped again so the
            // server can bind it.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Registers a score as the game does, key included.
        /// </summary>
        private void Submit(string user, int score, int level)
        {
            using (HttpClient client = new HttpClient())
            {
                // The key is derived from score and name length: for Bob and 7, 7 × (3 × 5) = 105,
                // shifted right by 3, gives 13.
                FormUrlEncodedContent form = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    { "username", user }, { "gamePageID", "795" }, { "score", score.ToString() },
                    { "key", ((score * (user.Length * 5)) >> 3).ToString() }, { "level", level.ToString() }
                });
                // Blocks on the response and throws if the service answers with a failure status.
                client.PostAsync(_site + "App_CMS/services/Game.asmx/RegisterHighscore", form).Result.EnsureSuccessStatusCode();
            }
        }

        /// <summary>
        /// Runs frames in real time, as the plug-in did, until done (or about 5 s).
        /// </summary>
        private static void RunUntil(PluginHost host, Func<bool> done, int frames = 300)
        {
            // The condition is checked before each frame, so the loop ends early once it holds; if
            // it never does, the loop simply ends and the asserts after it fail.
            for (int i = 0; i < frames && !done(); i++)
            {
                // About 16 ms a frame, so 300 frames give the service roughly 5 s to reply.
                Thread.Sleep(16);
                host.Frames(1);
            }
        }

        private static string Title(PluginHost host)
        {
            // Null until the table container has children, which is how the tests tell a loaded
            // board from an empty one.
            return host.Get<Grid>("highscoresTableContainer").Children.Count > 0 ? host.Get<TextBlock>("trackName").Text : null;
        }

        private static List<string> Board(PluginHost host)
        {
            return host.Get<Grid>("Items").Children.OfType<TextBlock>().Select(t => t.Text).ToList();
        }

        private static Color Foreground(PluginHost host, string user)
        {
            // First throws if no TextBlock on the board shows that user.
            return ((SolidColorBrush)host.Get<Grid>("Items").Children.OfType<TextBlock>().First(t => t.Text == user).Foreground).Color;
        }
    }
}
