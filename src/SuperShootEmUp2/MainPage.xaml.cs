/*
 * Runs the game's main page: a self-restarting storyboard drives a per-tick loop that advances the
 * current Level and updates the battle clock, FPS readout, game-over blur and the two music fades.
 * Starting a game, either arcade from level 1 or a configured battle, builds a Level, hooks its
 * events and key handlers, and keeps it paused until a fade storyboard finishes. The Level's
 * game-over event then decides whether an arcade run moves on to the next level or ends. High
 * scores and play counts are posted to a web service through Comms, and the XML replies rebuild
 * the high-score table. _level, _currentLevelNumber and _currentPlayer carry progress from one
 * level to the next and are read by the fade-completion handlers to choose where control goes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using SuperShootEmUp.Components;
using SuperShootEmUp2.levels;
using System.Windows.Media.Effects;
using System.Windows.Browser;
using System.Xml;
using System.IO;
using Liquid;

namespace SuperShootEmUp2
{
    public partial class MainPage : UserControl
    {
        /// <summary>
        /// The level on screen. It stays referenced after DisposeLevel takes it off screen, and
        /// Cleanup is only called when OnGameStart replaces it.
        /// </summary>
        private Level _level;
        /// <summary>
        /// Blur put on the level at game over. OnTick shrinks its radius while _blurOut is set.
        /// </summary>
        private BlurEffect _levelBlur;
        private bool _blurOut;
        /// <summary>
        /// Arcade level in progress, 1 to 10. Zero means no arcade run is going on, which
        /// GameOverFadeOut_Completed reads to choose between the next level and the front screen.
        /// In battle it holds the chosen map index plus one.
        /// </summary>
        private int _currentLevelNumber;
        /// <summary>
        /// Player object carried from a won level into the next Level so the run keeps its state.
        /// Null starts a fresh player and marks the run as over for gameoverButton_Click.
        /// </summary>
        private HumanPlayer _currentPlayer;
        /// <summary>
        /// Ticks left in the game music fade-out. It is only counted down while _gameMusicState is
        /// FadingOut.
        /// </summary>
        private int _fadeoutTimer;
        /// <summary>
        /// Ticks left in the game music fade-in, counted down while _gameMusicState is FadingIn.
        /// </summary>
        private int _gameMusicFadeinTimer;
        /// <summary>
        /// Ticks left in the front music fade-out, counted down while _frontMusicState is
        /// FadingOut.
        /// </summary>
        private int _frontMusicFadeoutTimer;
        private MusicState _gameMusicState;
        /// <summary>
        /// Starts as Playing because the front track is started as soon as its media opens.
        /// </summary>
        private MusicState _frontMusicState = MusicState.Playing;
        /// <summary>
        /// Full volume that both tracks are set or capped to. It is read once from the game music
        /// element in the constructor.
        /// </summary>
        private double _defaultVolume;
        /// <summary>
        /// Scores parsed from the last service reply. EndGetHighscores clears and refills it.
        /// </summary>
        private List<Highscore> _highscores = new List<Highscore>();
        private Highscores highscoresTable;
        /// <summary>
        /// Mode of the last started game. GameOverFadeOut_Completed chains levels only for Shooter.
        /// </summary>
        private GameType _type;
        /// <summary>
        /// Row fade storyboards of the battle ranks table, cleared each time the table is rebuilt.
        /// </summary>
        private List<Storyboard> _storyboards = new List<Storyboard>();
        /// <summary>
        /// Storyboard with no children used as a frame timer: when its 14 ms run completes, OnTick
        /// does one frame and begins it again.
        /// </summary>
        private Storyboard _timer;
        /// <summary>
        /// Frames counted since _previousTime for the FPS readout.
        /// </summary>
        private int _frames;
        private bool _updateNext;
        /// <summary>
        /// Start of the current FPS measuring window.
        /// </summary>
        private DateTime _previousTime = DateTime.Now;
        private DateTime _currentTime = DateTime.Now;

        public MainPage()
        {
            InitializeComponent();
            // Fetches the battle-mode scores (level -2) at start. The reply draws the first
            // high-score table.
            LoadHighscores(-2);

            Common.SoundsCanvas = ElementSounds;

            // The frame loop starts here and keeps going for the life of the page, because each
            // OnTick restarts it.
            _timer = new Storyboard();
            _timer.Duration = TimeSpan.FromMilliseconds(14);
            _timer.Completed += new EventHandler(OnTick);
            _timer.Begin();

            GameOverFadeOut.Completed += new EventHandler(GameOverFadeOut_Completed);
            GameFadeIn.Completed += new EventHandler(GameFadeIn_Completed);
            GameFadeOut.Completed += new EventHandler(GameFadeOut_Completed);
            // Running the fade-out at startup lets its Completed handler show the start buttons
            // and hide the game area. DisposeLevel does nothing while _level is null.
            GameFadeOut.Begin();

            // The username comes from the application resource "un" when it is present and
            // non-empty. Otherwise Common.Username keeps whatever value it already has.
            if (Application.Current.Resources.Contains("un") && Application.Current.Resources["un"].ToString().Length > 0)
            {
                Common.Username = Application.Current.Resources["un"].ToString();
            }

            // Shows the user's name, or "Guest" when there is none. Player 1's name in the battle
            // dialog starts from the same text.
            if (Common.Username.Length > 0)
            {
                userLogin.Text = Common.Username;
            }
            else
            {
                userLogin.Text = "Guest";
            }
            p1Name.Text = userLogin.Text;



            // The tag string comes back in the dialog's closed event. "ok" is the only tag
            // battleDialog_Closed acts on.
            CreateDialogButton(optionsDialog, "OK", "ok");
            CreateDialogButton(helpDialog, "OK", "ok");

            CreateDialogButton(battleDialog, "QUIT", "cancel");
            CreateDialogButton(battleDialog, "START", "ok");

            // Both tracks hook the same MediaEnded handler, which replays the sender, so each
            // track loops.
            ElementGameMusic.Source = new Uri(Common.MusicWebsiteURL + "music/D146-DogsOfWar-Marlowe.mp3", UriKind.Absolute);
            ElementGameMusic.MediaEnded += new RoutedEventHandler(ElementGameMusic_MediaEnded);



            ElementFrontMusic.Source = new Uri(Common.MusicWebsiteURL + "music/SE13-HardScore-Hartley.mp3", UriKind.Absolute);
            ElementFrontMusic.MediaEnded += new RoutedEventHandler(ElementGameMusic_MediaEnded);
            // The front track starts playing as soon as its media has opened.
            ElementFrontMusic.MediaOpened += new RoutedEventHandler(ElementFrontMusic_MediaOpened);

            // Music and sound settings come from storage. A missing entry reads back as null and
            // becomes checked.
            ElementMusicOption.IsChecked = (StorageHandler.Get(StorageHandler.MusicEnabledName) as bool?);
            ElementSFXOption.IsChecked = (StorageHandler.Get(StorageHandler.SfxEnabledName) as bool?);
            if (ElementMusicOption.IsChecked == null)
            {
                ElementMusicOption.IsChecked = true;
            }
            if (ElementSFXOption.IsChecked == null)
            {
                ElementSFXOption.IsChecked = true;
            }


            // First play is true only when no FirstPlay entry has been stored yet. Writing false
            // straight after means every later start sees false.
            Common.IsFirstPlay = StorageHandler.Get(StorageHandler.FirstPlay) == null;
            StorageHandler.Set(StorageHandler.FirstPlay,false);


            // The instance ID is generated once and persisted. After that it is read back from
            // storage into Common on every start.
            if (StorageHandler.Get(StorageHandler.InstanceIDName) == null)
            {
                StorageHandler.Set(StorageHandler.InstanceIDName, Guid.NewGuid().ToString());
            }
            if (StorageHandler.Get(StorageHandler.InstanceIDName) != null)
            {
                Common.InstanceID = StorageHandler.Get(StorageHandler.InstanceIDName).ToString();
            }


            // The game track's initial volume becomes the full volume for both tracks.
            _defaultVolume = ElementGameMusic.Volume;
            // These fades end by collapsing the "get ready" banner and the regenerate notice.
            LevelNoFadeOut.Completed += new EventHandler(LevelNoFadeOut_Completed);
            RegenerateFadeOut.Completed += new EventHandler(RegenerateFadeOut_Completed);
        }

        /// <summary>
        /// Hides the regenerate notice once its fade-out has run; _level_RegenerateEnd starts that
        /// fade.
        /// </summary>
        private void RegenerateFadeOut_Completed(object sender, EventArgs e)
        {
            regenerate.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Adds a custom button to the dialog with white 14 pt text carrying a soft drop shadow,
        /// styled from the "GameButton" application resource. The tag identifies which button
        /// closed the dialog.
        /// </summary>
        private void CreateDialogButton(Dialog dialog, string text, string tag)
        {
            DropShadowEffect effect = new DropShadowEffect()
            {
                Opacity = 0.6,
                ShadowDepth = 2
            };

            TextBlock textblock = new TextBlock()
            {
                Text = text,
                Foreground = new SolidColorBrush(Color.FromArgb(255, 255, 255, 255)),
                FontSize = 14,
                Effect = effect
            };
            Button button = dialog.CreateButton(DialogButtons.Custom, textblock, tag);
            button.Style = Application.Current.Resources["GameButton"] as Style;

        }

        /// <summary>
        /// Collapses the level banner once LevelNoFadeOut, begun in OnGameStart, has finished.
        /// </summary>
        private void LevelNoFadeOut_Completed(object sender, EventArgs e)
        {
            getReady.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Starts the front track through Common.PlayMusic as soon as its media has loaded.
        /// </summary>
        private void ElementFrontMusic_MediaOpened(object sender, RoutedEventArgs e)
        {
            Common.PlayMusic(ElementFrontMusic);
        }

        /// <summary>
        /// Builds a white Arial 16 pt TextBlock holding the given text, for use as button content.
        /// </summary>
        private object CreateDialogButtonContent(string text)
        {
            TextBlock block = new TextBlock()
            {
                Text = text,
                FontFamily = new FontFamily("Arial"),
                FontSize = 16,
                Foreground = new SolidColorBrush(Colors.White)
            };

            return block;
        }

        /// <summary>
        /// One frame of the page: FPS readout, level update and battle clock, high-score table
        /// animation, blur fade, the shared tick counter and music fades, then the timer is
        /// restarted.
        /// </summary>
        private void OnTick(object sender, EventArgs e)
        {
            if (Common.ShowFPS)
            {
                _currentTime = DateTime.Now;

                TimeSpan ts = _currentTime - _previousTime;

                _frames++;

                // FPS is frames times 1000 divided by the elapsed milliseconds. For example, 65
                // frames over 1040 ms gives 62.5, and Math.Round rounds that to the even 62.
                if (ts.TotalMilliseconds >= 1000)
                {
                    double fr = (double)_frames * 1000;
                    double fps = fr / ts.TotalMilliseconds;

                    this.fps.Text = Math.Round(fps).ToString() + "FPS";
                    _previousTime = _currentTime;
                    _frames = 0;
                }
            }

            if (_level != null)
            {
                _level.Update();
                if (_level.GameType == GameType.Battle)
                {
                    // The level timer counts frames. Multiplying by 16.667 (1000/60) gives
                    // milliseconds, which are split into minutes, seconds and hundredths. For
                    // example, 3725 frames becomes 62083 ms: seconds 62, minutes 1, hundredths
                    // (62083-62000)/10 = 8, seconds 62-60 = 2, so the clock shows "01:02:08".
                    int count = (int)(_level.Timer * 16.6666666667);
                    int seconds = count / 1000;
                    int minutes = (seconds / 60);
                    count = (count - seconds * 1000) / 10;
                    seconds = seconds - minutes * 60;
                    MyTime.Text = minutes.ToString().PadLeft(2, '0') + ":" + seconds.ToString().PadLeft(2, '0') + ":" + count.ToString().PadLeft(2, '0');
                }
            }
            // The high-score table is only animated while the front screen is showing.
            if (Front.Visibility == Visibility.Visible && highscoresTable != null)
            {
                highscoresTable.Update();
            }

            // The blur radius drops 0.5 per tick and is clamped at zero. Starting from 5, as set
            // at game over, it clears in 10 ticks.
            if (_blurOut && _levelBlur != null)
            {
                _levelBlur.Radius -= 0.5;
                if (_levelBlur.Radius < 0)
                {
                    _levelBlur.Radius = 0;
                }
            }


            Common.Ticks++;
            // UpdateNibble takes the low two bits of the tick count, so it cycles 0, 1, 2, 3. For
            // example, tick 6 gives 2.
            Common.UpdateNibble = Common.Ticks & 0x3;

            UpdateMusic();

            _timer.Begin();
        }

        /// <summary>
        /// Steps the game and front music fades by one tick. While music is disabled it returns at
        /// once, so fades freeze where they are and the states stay unchanged until music is turned
        /// back on.
        /// </summary>
        private void UpdateMusic()
        {
            if (!Common.IsMusicEnabled)
            {
                return;
            }

            #region Game Music
            // A fade-out of 100 ticks lowers the volume by 0.01 on each of the first 99 ticks. On
            // the 100th tick the track is stopped and the state becomes Stopped.
            if (_gameMusicState == MusicState.FadingOut)
            {
                _fadeoutTimer--;
                if (_fadeoutTimer <= 0)
                {
                    _fadeoutTimer = 0;
                    _gameMusicState = MusicState.Stopped;
                    ElementGameMusic.Stop();
                }
                else
                {
                    ElementGameMusic.Volume -= 0.01;
                }
            }
            else if (_gameMusicState == MusicState.FadingIn)
            {
                _gameMusicFadeinTimer--;
                if (_gameMusicFadeinTimer <= 0)
                {
                    _gameMusicFadeinTimer = 0;
                    _gameMusicState = MusicState.Playing;
                }
                else
                {
                    ElementGameMusic.Volume += 0.01;
                    if (ElementGameMusic.Volume >= _defaultVolume)
                    {
                        ElementGameMusic.Volume = _defaultVolume;
                    }
                }
            }
            #endregion

            #region Front music
            // The front track only fades out, over 50 ticks, losing 0.49 before it stops. It is
            // brought back at full volume by quitButton_Click and highscoreSubmitButton_Click.
            if (_frontMusicState == MusicState.FadingOut)
            {
                _frontMusicFadeoutTimer--;
                if (_frontMusicFadeoutTimer <= 0)
                {
                    _frontMusicFadeoutTimer = 0;
                    _frontMusicState = MusicState.Stopped;
                    ElementFrontMusic.Stop();
                }
                else
                {
                    ElementFrontMusic.Volume -= 0.01;
                    Common.Debug(ElementFrontMusic.Volume);
                }
            }
            #endregion
        }

        /// <summary>
        /// Runs the same frame work as the timer on a render event and flips _updateNext on every
        /// call.
        /// </summary>
        private void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            OnTick(sender, e);

            _updateNext = !_updateNext;
        }

        /// <summary>
        /// Builds a Level for _currentLevelNumber in the given mode, wires its events and keys, and
        /// shows it paused behind the "get ready" banner. It also starts the game track's fade-in
        /// and the front track's fade-out.
        /// </summary>
        private void OnGameStart(int time, GameType type, List<PowerupType> allowedPowerups, Dictionary<int, PlayerDefinition> playerDefinitions)
        {
            List<GameUser> users = new List<GameUser>();
            GameUser player = new GameUser(0, "Alex") { IsCpu = false, IsLocal = true };
            GameUser computer = new GameUser(1, "Com") { IsCpu = true };
            // The quit button is only visible while a game is on screen; both return paths
            // collapse it.
            quitButton.Visibility = Visibility.Visible;
            users.Add(player);
            users.Add(computer);

            _type = type;


            // Any previous level is cleaned up before the new one is built.
            if (_level != null)
            {
                _level.Cleanup();
                _level = null;
            }
            // A play is recorded once per arcade run, on level 1, and for every battle. Chained
            // arcade levels 2 to 10 are not recorded.
            if (_currentLevelNumber == 1 || _type == GameType.Battle)
            {
                RecordGamePlay();
            }
            // The HUD shows kills and deaths in battle and the score otherwise.
            if (_type == GameType.Battle)
            {
                killsPanel.Visibility = Visibility.Visible;
                scorePanel.Visibility = Visibility.Collapsed;
            }
            else
            {
                killsPanel.Visibility = Visibility.Collapsed;
                scorePanel.Visibility = Visibility.Visible;
            }
            // The level number picks the map class and a translucent tint colour. Any other
            // number, such as 0 from an unselected map or a value above 10, falls to the default,
            // which builds Lv5 as level 5.
            switch (_currentLevelNumber)
            {
                case 1:
                    _level = new Level(time, new Lv1(), 1, _currentPlayer, Color.FromArgb(32, 41, 21, 0),allowedPowerups,_type,playerDefinitions);
                    break;
                case 2:
                    _level = new Level(time, new Lv2(), 2, _currentPlayer, Color.FromArgb(16, 128, 128, 128),allowedPowerups,_type, playerDefinitions);
                    break;
                case 3:
                    _level = new Level(time, new Lv3(), 3, _currentPlayer, Color.FromArgb(32, 41, 21, 0), allowedPowerups, _type, playerDefinitions);
                    break;
                case 4:
                    _level = new Level(time, new Lv4(), 4, _currentPlayer, Color.FromArgb(32, 79, 77, 62), allowedPowerups, _type, playerDefinitions);
                    break;
                case 5:
                    _level = new Level(time, new Lv5(), 5, _currentPlayer, Color.FromArgb(32, 79, 77, 62), allowedPowerups, _type, playerDefinitions);
                    break;
                case 6:
                    _level = new Level(time, new Lv6(), 6, _currentPlayer, Color.FromArgb(32, 79, 77, 62), allowedPowerups, _type, playerDefinitions);
                    break;
                case 7:
                    _level = new Level(time, new Lv7(), 7, _currentPlayer, Color.FromArgb(32, 79, 77, 62), allowedPowerups, _type, playerDefinitions);
                    break;
                case 8:
                    _level = new Level(time, new Lv8(), 8, _currentPlayer, Color.FromArgb(32, 79, 77, 62), allowedPowerups, _type, playerDefinitions);
                    break;
                case 9:
                    _level = new Level(time, new Lv9(), 9, _currentPlayer, Color.FromArgb(32, 151, 102, 68), allowedPowerups, _type, playerDefinitions);
                    break;
                case 10:
                    _level = new Level(time, new Lv10(), 10, _currentPlayer, Color.FromArgb(32, 151, 102, 68), allowedPowerups, _type, playerDefinitions);
                    break;
                default:
                    _level = new Level(time, new Lv5(), 5, _currentPlayer, Color.FromArgb(32, 41, 21, 0), allowedPowerups, _type, playerDefinitions);
                    break;
            }

            // These level events drive the HUD counters, the regenerate notice and the game-over
            // flow.
            _level.GameOver += new EventHandler(_level_GameOver);
            _level.BonusCollected += new EventHandler(_level_BonusCollected);
            _level.RegenerateBegin += new EventHandler(_level_RegenerateBegin);
            _level.RegenerateEnd += new EventHandler(_level_RegenerateEnd);

            // The level starts paused. GameFadeIn_Completed or GameOverFadeOut_Completed unpauses
            // it.
            _level.Paused = true;
            _level.Ready();

            GameRoot.Children.Add(_level);
            // Key events are forwarded to the level. DisposeLevel removes them again with new
            // delegates, which works because delegates compare equal by target and method.
            this.KeyDown += new KeyEventHandler(_level.MainPage_KeyDown);
            this.KeyUp += new KeyEventHandler(_level.MainPage_KeyUp);

            GameRoot.Visibility = Visibility.Visible;
            regenerate.Visibility = Visibility.Collapsed;

            // The game track starts silent and fades in over 100 ticks, while the front track
            // fades out over 50.
            ElementGameMusic.Volume = 0;
            _gameMusicState = MusicState.FadingIn;
            _gameMusicFadeinTimer = 100;
            Common.PlayMusic(ElementGameMusic);

            _frontMusicFadeoutTimer = 50;
            _frontMusicState = MusicState.FadingOut;

            // Levels 1 to 9 show their number; level 10 shows "Final Level".
            if (_level.LevelNo < 10)
            {
                levelText.Text = "Level " + _level.LevelNo.ToString();
            }
            else
            {
                levelText.Text = "Final Level";
            }

            getReady.Opacity = 1;
            getReady.Visibility = Visibility.Visible;
            LevelNoFadeOut.Begin();

            // Resets the HUD for the new level; _level_BonusCollected fills it in later.
            MyScore.Text = "000000";
            MyKills.Text = "0 / 0";
        }

        /// <summary>
        /// Starts the fade that ends with the regenerate notice collapsed.
        /// </summary>
        private void _level_RegenerateEnd(object sender, EventArgs e)
        {
            RegenerateFadeOut.Begin();
        }

        /// <summary>
        /// Shows the regenerate notice fully opaque, undoing any earlier fade.
        /// </summary>
        private void _level_RegenerateBegin(object sender, EventArgs e)
        {
            regenerate.Visibility = Visibility.Visible;
            regenerate.Opacity = 1.0;
        }

        /// <summary>
        /// Refreshes the HUD when a bonus is collected: the weapon panel from the sending player,
        /// the counters from the local player.
        /// </summary>
        private void _level_BonusCollected(object sender, EventArgs e)
        {
            // Only a HumanPlayer sender updates the weapon panel. The current weapon picks the
            // icon and pickup count, and any other weapon hides the panel.
            if (sender is HumanPlayer)
            {
                HumanPlayer player = (HumanPlayer)sender;
                switch (player.WeaponType)
                {
                    case WeaponType.Laser3:
                        weaponCount.Source = new BitmapImage(new Uri("images/powerupLaser3_1.png", UriKind.Relative));
                        RocketBonuses.Text = "x " + player.Laser3Pickups.ToString();
                        generalWeaponPanel.Visibility = Visibility.Visible;
                        break;
                    case WeaponType.Mine:

                        weaponCount.Source = new BitmapImage(new Uri("images/powerupMine_1.png", UriKind.Relative));
                        RocketBonuses.Text = "x " + player.MinePickups.ToString();
                        generalWeaponPanel.Visibility = Visibility.Visible;
                        break;
                    case WeaponType.Plasma:

                        weaponCount.Source = new BitmapImage(new Uri("images/powerupPlasma_1.png", UriKind.Relative));
                        RocketBonuses.Text = "x " + player.PlasmaPickups.ToString();
                        generalWeaponPanel.Visibility = Visibility.Visible;
                        break;
                    case WeaponType.Rocket:

                        weaponCount.Source = new BitmapImage(new Uri("images/powerupRocket_1.png", UriKind.Relative));
                        RocketBonuses.Text = "x " + player.RocketPickups.ToString();
                        generalWeaponPanel.Visibility = Visibility.Visible;
                        break;
                    default:
                        generalWeaponPanel.Visibility = Visibility.Collapsed;
                        break;
                }
            }

            // The score is padded to six digits, so 4250 shows "004250". Kills are shown as kills
            // / deaths.
            if (_level.LocalPlayer != null)
            {
                SpeedBonuses.Text = "x " + _level.LocalPlayer.SpeedPickups.ToString();
                WheelBonuses.Text = "x " + _level.LocalPlayer.WheelPickups.ToString();
                ShieldBonuses.Text = "x " + _level.LocalPlayer.ShieldPickups.ToString();
                MyScore.Text = _level.LocalPlayer.Score.ToString().PadLeft(6, '0');
                MyKills.Text = _level.LocalPlayer.Kills.ToString() + " / " + _level.LocalPlayer.DiedCount.ToString();
            }
        }

        /// <summary>
        /// Shows the game-over overlay over a blurred level. It updates run progress after a win or
        /// loss, saves scores and fades the game track.
        /// </summary>
        private void _level_GameOver(object sender, EventArgs e)
        {

            // Battle shows the ranks table; other modes hide it.
            if (_level.GameType == GameType.Battle)
            {
                CreateBattleRanks();
            }
            else
            {
                battleTable.Visibility = Visibility.Collapsed;
            }
            _levelBlur = new BlurEffect()
            {
                Radius = 5
            };

            _level.Effect = _levelBlur;
            gameOver.Visibility = Visibility.Visible;
            gameOver.Opacity = 0;

            // A win keeps the player for the next level and advances the level number.
            if (_level.PlayerWon)
            {
                _currentPlayer = _level.LocalPlayer;
                gameoverLogo.Visibility = Visibility.Collapsed;
                win.Visibility = Visibility.Visible;
                loose.Visibility = Visibility.Collapsed;
                win.Opacity = 0;
                WinFadeIn.Begin();

                // Winning level 10 makes the number 11. That is over 10, so the run is complete:
                // the logo shows and progress resets to 0.
                _currentLevelNumber++;
                if (_currentLevelNumber > 10)
                {
                    gameoverLogo.Visibility = Visibility.Visible;
                    _currentPlayer = null;
                    _currentLevelNumber = 0;
                }
            }
            else
            {
                // A loss ends the run and resets progress.
                gameoverLogo.Visibility = Visibility.Visible;
                loose.Visibility = Visibility.Visible;
                win.Visibility = Visibility.Collapsed;
                loose.Opacity = 0;
                LooseFadeIn.Begin();
                _currentLevelNumber = 0;
                _currentPlayer = null;
            }
            // A visible logo means the run is over. A positive arcade score is saved under level
            // -1, and the game track fades over 100 ticks.
            if (gameoverLogo.Visibility == Visibility.Visible)
            {
                if (_level.LocalPlayer.Score > 0 && _level.GameType != GameType.Battle)
                {
                    SaveHighscore(-1, _level.LocalPlayer.Score);
                }
                _gameMusicState = MusicState.FadingOut;
                _fadeoutTimer = 100;
            }
            GameOverFadeIn.Begin();
            gameoverButton.IsEnabled = true;
            // Battle always saves the local player's frags under level -2, hides the win and loss
            // art, and fades the game track. Because GameOverFadeOut_Completed only chains Shooter
            // games, a battle returns to the front screen.
            if (_level.GameType == GameType.Battle)
            {
                SaveHighscore(-2, _level.LocalPlayer.Frags);
                loose.Visibility = Visibility.Collapsed;
                win.Visibility = Visibility.Collapsed;
                _gameMusicState = MusicState.FadingOut;
                _fadeoutTimer = 100;
            }

        }

        /// <summary>
        /// Shows the level select panel; arcadeStart_Click and battleDialog_Closed hide it again.
        /// </summary>
        private void startGame_Click(object sender, RoutedEventArgs e)
        {
            levelSelect.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// End of the fade back to the front screen: the start buttons reappear, the game area is
        /// hidden and the level is detached.
        /// </summary>
        private void GameFadeOut_Completed(object sender, EventArgs e)
        {
            startGame.Visibility = Visibility.Visible;
            moreGames.Visibility = Visibility.Visible;
            GameRoot.Visibility = Visibility.Collapsed;
            DisposeLevel();
        }

        /// <summary>
        /// Detaches the level from the page only while it is still a child of GameRoot, so a second
        /// call does nothing. The level is paused but stays in _level.
        /// </summary>
        private void DisposeLevel()
        {
            if (_level != null && GameRoot.Children.Contains(_level))
            {
                this.KeyDown -= new KeyEventHandler(_level.MainPage_KeyDown);
                this.KeyUp -= new KeyEventHandler(_level.MainPage_KeyUp);
                _level.GameOver -= new EventHandler(_level_GameOver);
                GameRoot.Children.Remove(_level);
                _level.Paused = true;
            }
        }

        /// <summary>
        /// End of the fade into a game: the front screen is hidden, its opacity is reset to 1 for
        /// the next time it shows, and play begins.
        /// </summary>
        private void GameFadeIn_Completed(object sender, EventArgs e)
        {
            Front.Visibility = Visibility.Collapsed;
            Front.Opacity = 1;
            _level.Paused = false;
        }

        /// <summary>
        /// After the game-over fade, an arcade run still in progress goes straight into the next
        /// level without the front screen or GameFadeIn. Otherwise the front screen comes back and
        /// GameFadeOut hides the game.
        /// </summary>
        private void GameOverFadeOut_Completed(object sender, EventArgs e)
        {
            _blurOut = false;
            if (_currentLevelNumber > 0 && _type == GameType.Shooter)
            {
                DisposeLevel();
                // Arcade levels get zero time and empty powerup and player lists.
                OnGameStart(0, _type,new List<PowerupType>(),new Dictionary<int,PlayerDefinition>());
                _level.Paused = false;
            }
            else
            {
                Front.Visibility = Visibility.Visible;
                _level.Effect = null;
                GameFadeOut.Begin();
            }
        }


        /// <summary>
        /// Builds a fresh table control each time, titled "Battle Mode" for level -2 and "Arcade
        /// Mode" for any other level, and replaces the container's content with it.
        /// </summary>
        private void DrawHighscoreTable(int level)
        {
            string title = "Arcade Mode";
            if (level == -2)
            {
                title = "Battle Mode";
            }

            highscoresTable = new Highscores();
            highscoresTable.ChangeHighscores += new EventHandler(highscoresTable_ChangeHighscores);
            highscoresTable.Build(level, title, _highscores);
            highscoresTableContainer.Children.Clear();
            highscoresTableContainer.Children.Add(highscoresTable);
        }

        /// <summary>
        /// Reloads the scores for the level the table now shows; the reply rebuilds the table.
        /// </summary>
        private void highscoresTable_ChangeHighscores(object sender, EventArgs e)
        {
            LoadHighscores(highscoresTable.LevelNumber);
        }

        /// <summary>
        /// Posts the page id and level to the scores service. The level is passed to Execute as the
        /// tag, so EndGetHighscores knows which table to draw.
        /// </summary>
        private void LoadHighscores(int levelNo)
        {
            Comms comms = new Comms(new Uri(Common.WebsiteURL + "App_CMS/services/Game.asmx/FetchHighscores",UriKind.Absolute), "POST", false,
                new KeyValuePair<string, string>("gamePageID", "795"),
                new KeyValuePair<string, string>("level", levelNo.ToString()));
            comms.ResponseComplete += new HttpResponseCompleteEventHandler(EndGetHighscores);
            comms.Execute(levelNo);
        }

        /// <summary>
        /// The key is (score × username length × 5) shifted right by 3, in int arithmetic. For
        /// example, score 1000 with a 4-letter name gives 20000 &gt;&gt; 3 = 2500. Only users with
        /// a name submit. The reply goes through EndGetHighscores and redraws the table for that
        /// level.
        /// </summary>
        private void SaveHighscore(int level, int score)
        {
            int key = (score * (Common.Username.Length * 5)) >> 3;
            if (Common.Username.Length > 0)
            {
                Comms comms = new Comms(new Uri(Common.WebsiteURL + "App_CMS/services/Game.asmx/RegisterHighscore",UriKind.Absolute), "POST", false,
                    new KeyValuePair<string, string>("username", Common.Username),
                    new KeyValuePair<string, string>("gamePageID", "795"),
                    new KeyValuePair<string, string>("score", score.ToString()),
                    new KeyValuePair<string, string>("key", key.ToString()),
                    new KeyValuePair<string, string>("level", level.ToString()));
                comms.ResponseComplete += new HttpResponseCompleteEventHandler(EndGetHighscores);
                comms.Execute(level);
            }
        }

        /// <summary>
        /// Posts the username, page id and instance ID with a null tag. EndRecordGamePlay does
        /// nothing with the reply.
        /// </summary>
        private void RecordGamePlay()
        {
            Comms comms = new Comms(new Uri(Common.WebsiteURL + "App_CMS/services/Game.asmx/RegisterGamePlay",UriKind.Absolute), "POST", false,
                new KeyValuePair<string, string>("username", Common.Username),
                new KeyValuePair<string, string>("gamePageID", "795"),
                new KeyValuePair<string, string>("instanceID", Common.InstanceID.ToString()));
            comms.ResponseComplete += new HttpResponseCompleteEventHandler(EndRecordGamePlay);
            comms.Execute(null);
        }

        private void EndRecordGamePlay(HttpResponseCompleteEventArgs e)
        {

        }

        /// <summary>
        /// Parses the reply: each element named "s" becomes a Highscore from its user, date and
        /// score attributes, and other nodes are skipped. The table is only redrawn when the whole
        /// reply parses.
        /// </summary>
        private void EndGetHighscores(HttpResponseCompleteEventArgs e)
        {
            XmlReader xmlReader = XmlReader.Create(new StringReader(e.Response));
            Highscore highscore;
            int tag;

            // The tag is the level passed to Execute by LoadHighscores or SaveHighscore.
            tag = (int)e.Tag;
            // The list is cleared before parsing, so a reply that fails partway leaves it empty or
            // partly filled, even though the table on screen is not rebuilt.
            _highscores.Clear();
            try
            {
                while (xmlReader.Read())
                {
                    if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == "s")
                    {
                        highscore = new Highscore()
                        {
                            Username = xmlReader.GetAttribute("user"),
                            Date = DateTime.Parse(xmlReader.GetAttribute("date")),
                            Score = int.Parse(xmlReader.GetAttribute("score"))
                        };
                        _highscores.Add(highscore);
                    }
                }
            }
            catch (Exception)
            {
                // An answer that is not a list of scores (an error page, an empty answer) is
                // dropped as a failed request is, and the table stays as it was.
                return;
            }
            finally
            {
                // The reader is closed whether parsing succeeds or fails.
                xmlReader.Close();
            }

            DrawHighscoreTable(tag);
        }

        /// <summary>
        /// Toggles pause on the level on screen.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            _level.Paused = !_level.Paused;
        }

        /// <summary>
        /// Offers the "you have a high score" panel only when the run is over (_currentPlayer is
        /// null), the user has a name, the score is positive and the mode is not battle. The score
        /// itself was already saved in _level_GameOver. In every other case it goes straight on to
        /// the submit handler.
        /// </summary>
        private void gameoverButton_Click(object sender, RoutedEventArgs e)
        {
            if (Common.Username.Length > 0 && _level.LocalPlayer.Score > 0 && _currentPlayer == null && _level.GameType != GameType.Battle)
            {
                yourHighScore.Text = _level.LocalPlayer.Score.ToString().PadLeft(6, '0');
                youHaveAHighScore.Visibility = Visibility.Visible;
                gameOver.Visibility = Visibility.Collapsed;
            }
            else
            {
                highscoreSubmitButton_Click(sender, e);
            }

        }

        /// <summary>
        /// Leaves the game-over screen: starts the fade whose completion handler picks the next
        /// level or the front screen, and starts shrinking the blur. The button is disabled so the
        /// fade cannot be started twice, focus returns to the page so key events reach the level,
        /// and the front track restarts at full volume.
        /// </summary>
        private void highscoreSubmitButton_Click(object sender, RoutedEventArgs e)
        {
            youHaveAHighScore.Visibility = Visibility.Collapsed;
            GameOverFadeOut.Begin();
            _blurOut = true;
            gameoverButton.IsEnabled = false;
            this.Focus();
            ElementFrontMusic.Volume=_defaultVolume;
            _frontMusicState = MusicState.Playing;
            Common.PlayMusic(ElementFrontMusic);
            quitButton.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Replays whichever track just ended, which loops both tracks.
        /// </summary>
        private void ElementGameMusic_MediaEnded(object sender, RoutedEventArgs e)
        {
            Common.PlayMusic((MediaElement)sender);
        }

        /// <summary>
        /// Applies the music setting at once, playing the track for whichever screen is showing or
        /// stopping both, and then stores it.
        /// </summary>
        private void ElementMusicOption_Click(object sender, RoutedEventArgs e)
        {
            Common.IsMusicEnabled = ElementMusicOption.IsChecked.GetValueOrDefault();
            if (Common.IsMusicEnabled)
            {
                if (GameRoot.Visibility == Visibility.Visible)
                {
                    Common.PlayMusic(ElementGameMusic);
                }
                else
                {
                    Common.PlayMusic(ElementFrontMusic);
                }
            }
            else
            {
                Common.StopMusic(ElementGameMusic);
                Common.StopMusic(ElementFrontMusic);
            }
            StorageHandler.Set(StorageHandler.MusicEnabledName,Common.IsMusicEnabled);
        }

        /// <summary>
        /// Applies the sound effects setting and stores it.
        /// </summary>
        private void ElementSFXOption_Click(object sender, RoutedEventArgs e)
        {
            Common.IsSfxEnabled = ElementSFXOption.IsChecked.GetValueOrDefault();
            StorageHandler.Set(StorageHandler.SfxEnabledName,Common.IsSfxEnabled);
        }

        private void optionsButton_Click(object sender, RoutedEventArgs e)
        {
            optionsDialog.ShowAsModal();
        }

        private void helpButton_Click(object sender, RoutedEventArgs e)
        {
            helpDialog.ShowAsModal();
        }

        /// <summary>
        /// Starts an arcade run at level 1 with a fresh player. The level stays paused until
        /// GameFadeIn completes.
        /// </summary>
        private void arcadeStart_Click(object sender, RoutedEventArgs e)
        {
            levelSelect.Visibility = Visibility.Collapsed;
            _currentLevelNumber = 1;
            _currentPlayer = null;
            OnGameStart(0, GameType.Shooter,new List<PowerupType>(),new Dictionary<int,PlayerDefinition>());
            GameFadeIn.Begin();
            startGame.Visibility = Visibility.Collapsed;
            moreGames.Visibility = Visibility.Collapsed;
        }

        private void battleStart_Click(object sender, RoutedEventArgs e)
        {
            battleDialog.ShowAsModal();
        }

        /// <summary>
        /// The level select panel is hidden whichever dialog button was pressed, but only "ok"
        /// starts a battle.
        /// </summary>
        private void battleDialog_Closed(object sender, DialogEventArgs e)
        {
            List<PowerupType> allowedPowerups = new List<PowerupType>();
            Dictionary<int, PlayerDefinition> playerDefinitions = new Dictionary<int, PlayerDefinition>();

            levelSelect.Visibility = Visibility.Collapsed;
            _currentPlayer = null;

            switch (e.Tag.ToString())
            {
                case "ok":
                    // The map index plus one is the level number, so index 0 plays level 1.
                    _currentLevelNumber =  mapSelect.SelectedIndex + 1;

                    // Each ticked powerup box adds that powerup to the allowed list.
                    if (powerEnableSpeed.IsChecked.Value)
                    {
                        allowedPowerups.Add(PowerupType.Speed);
                    }
                    if (powerEnableEnergy.IsChecked.Value)
                    {
                        allowedPowerups.Add(PowerupType.Energy);
                    }
                    if (powerEnableWheel.IsChecked.Value)
                    {
                        allowedPowerups.Add(PowerupType.Wheel);
                    }
                    if (powerEnableShield.IsChecked.Value)
                    {
                        allowedPowerups.Add(PowerupType.Shield);
                    }
                    if (powerEnableRocket.IsChecked.Value)
                    {
                        allowedPowerups.Add(PowerupType.Rocket);
                    }
                    if (powerEnableLasers.IsChecked.Value)
                    {
                        allowedPowerups.Add(PowerupType.Laser3);
                    }
                    if (powerEnablePlasma.IsChecked.Value)
                    {
                        allowedPowerups.Add(PowerupType.Plasma);
                    }
                    if (powerEnableMines.IsChecked.Value)
                    {
                        allowedPowerups.Add(PowerupType.Mines);
                    }

                    // Player slots 1 and 2 are always added. Slots 3 to 8 are added only when
                    // ticked, each keyed by its slot number.
                    playerDefinitions.Add(1, new PlayerDefinition(p1Name.Text, 1, p1Team.Team, 3));
                    playerDefinitions.Add(2, new PlayerDefinition(p2Name.Text, 2, p2Team.Team, 3));

                    if (p3Checkbox.IsChecked.Value)
                    {
                        playerDefinitions.Add(3, new PlayerDefinition(p3Name.Text, 3, p3Team.Team, 3));
                    }
                    if (p4Checkbox.IsChecked.Value)
                    {
                        playerDefinitions.Add(4, new PlayerDefinition(p4Name.Text, 4, p4Team.Team, 3));
                    }
                    if (p5Checkbox.IsChecked.Value)
                    {
                        playerDefinitions.Add(5, new PlayerDefinition(p5Name.Text, 5, p5Team.Team, 3));
                    }
                    if (p6Checkbox.IsChecked.Value)
                    {
                        playerDefinitions.Add(6, new PlayerDefinition(p6Name.Text, 6, p6Team.Team, 3));
                    }
                    if (p7Checkbox.IsChecked.Value)
                    {
                        playerDefinitions.Add(7, new PlayerDefinition(p7Name.Text, 7, p7Team.Team, 3));
                    }
                    if (p8Checkbox.IsChecked.Value)
                    {
                        playerDefinitions.Add(8, new PlayerDefinition(p8Name.Text, 8, p8Team.Team, 3));
                    }
                    // The selected item's tag times 3600 is the time in frames. At the 60 frames
                    // per second that OnTick's clock assumes, a tag of 2 gives 7200, which
                    // displays as "02:00:00".
                    int time = int.Parse(((ComboBoxItem)timeSelect.SelectedItem).Tag.ToString()) * 3600;

                    OnGameStart(time, GameType.Battle, allowedPowerups, playerDefinitions);
                    GameFadeIn.Begin();
                    startGame.Visibility = Visibility.Collapsed;
                    moreGames.Visibility = Visibility.Collapsed;

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the battle ranks grid. Row 0 is the header, and there is one row per player in
        /// the order of _level.Players, so a player's rank is its position in that list.
        /// </summary>
        private void CreateBattleRanks()
        {
            int row = 1;
            battleTable.Visibility = Visibility.Visible;
            battleTable.Children.Clear();
            _storyboards.Clear();

            { // Header
              // Background
                Rectangle rectangle = new Rectangle()
                {
                    Fill = Application.Current.Resources["BattleBarEnd"] as Brush,
                    Margin = new Thickness(2),
                    RadiusX = 3,
                    RadiusY = 3,
                    Effect = new DropShadowEffect()
                    {
                        ShadowDepth = 0.6
                    }
                };
                Grid.SetColumn(rectangle, 0);
                Grid.SetColumnSpan(rectangle, 6);
                Grid.SetRow(rectangle, row - 1);

                TextBlock rankHeader = new TextBlock()
                {
                    Text = "Rank",
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    TextAlignment = TextAlignment.Center,
                    Foreground = Application.Current.Resources["BattleScoreText"] as Brush,
                    VerticalAlignment = VerticalAlignment.Center,
                    FontWeight=FontWeights.Bold
                };
                Grid.SetColumn(rankHeader, 0);
                Grid.SetRow(rankHeader, (row - 1));

                TextBlock nameHeader = new TextBlock()
                {
                    Text = "Player",
                    Foreground = Application.Current.Resources["BattleScoreText"] as Brush,
                    VerticalAlignment = VerticalAlignment.Center,
                    FontWeight=FontWeights.Bold
                };
                Grid.SetColumn(nameHeader, 2);
                Grid.SetRow(nameHeader, (row - 1));

                TextBlock killsHeader = new TextBlock()
                {
                    Text = "Kills",
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    TextAlignment = TextAlignment.Center,
                    Foreground = Application.Current.Resources["BattleScoreText"] as Brush,
                    VerticalAlignment = VerticalAlignment.Center,
                    FontWeight=FontWeights.Bold
                };
                Grid.SetColumn(killsHeader, 3);
                Grid.SetRow(killsHeader, (row - 1));

                TextBlock diedHeader = new TextBlock()
                {
                    Text = "Died",
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    TextAlignment = TextAlignment.Center,
                    Foreground = Application.Current.Resources["BattleScoreText"] as Brush,
                    VerticalAlignment = VerticalAlignment.Center,
                    FontWeight=FontWeights.Bold
                };
                Grid.SetColumn(diedHeader, 4);
                Grid.SetRow(diedHeader, (row - 1));

                TextBlock fragsHeader = new TextBlock()
                {
                    Text = "Frags",
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    TextAlignment = TextAlignment.Center,
                    Foreground = Application.Current.Resources["BattleScoreText"] as Brush,
                    VerticalAlignment = VerticalAlignment.Center,
                    FontWeight=FontWeights.Bold
                };
                Grid.SetColumn(fragsHeader, 5);
                Grid.SetRow(fragsHeader, (row - 1));

                battleTable.Children.Add(rectangle);
                battleTable.Children.Add(rankHeader);
                battleTable.Children.Add(nameHeader);
                battleTable.Children.Add(killsHeader);
                battleTable.Children.Add(diedHeader);
                battleTable.Children.Add(fragsHeader);
            }

            // Each row starts fully transparent except its team selector. The human player's row
            // uses the "BattleBarEndSelected" brush.
            foreach (Player player in _level.Players)
            {
                DropShadowEffect effect = new DropShadowEffect()
                {
                    ShadowDepth = 0.6
                };
                Rectangle rectangle = new Rectangle()
                {
                    Fill = (player is HumanPlayer) ? Application.Current.Resources["BattleBarEndSelected"] as Brush : Application.Current.Resources["BattleBarEnd"] as Brush,
                    Margin = new Thickness(2),
                    RadiusX = 3,
                    RadiusY = 3,
                    Effect = effect,
                    Opacity = 0
                };
                Grid.SetColumn(rectangle, 0);
                Grid.SetColumnSpan(rectangle, 6);
                Grid.SetRow(rectangle, row);

                TextBlock rank = new TextBlock
                {
                    Text = row.ToString(),
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    TextAlignment = TextAlignment.Center,
                    Foreground = Application.Current.Resources["BattleScoreText"] as Brush,
                    VerticalAlignment = VerticalAlignment.Center,
                    Opacity = 0
                };
                Grid.SetColumn(rank, 0);
                Grid.SetRow(rank, row);

                // The team selector is disabled so it only displays the team. It is not faded in
                // and shows at once.
                TeamSelector team = new TeamSelector()
                {
                    Team = player.Definition.Team,
                    IsEnabled = false,
                    Margin = new Thickness(0,4,8,4)
                };
                Grid.SetColumn(team, 1);
                Grid.SetRow(team, row);

                TextBlock name = new TextBlock()
                {
                    Text = player.Definition.Name,
                    Foreground = Application.Current.Resources["BattleScoreText"] as Brush,
                    VerticalAlignment = VerticalAlignment.Center,
                    Opacity = 0
                };
                Grid.SetColumn(name, 2);
                Grid.SetRow(name, row);

                TextBlock kills = new TextBlock()
                {
                    Text = player.Kills.ToString(),
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    TextAlignment = TextAlignment.Center,
                    Foreground = Application.Current.Resources["BattleScoreText"] as Brush,
                    VerticalAlignment = VerticalAlignment.Center,
                    Opacity = 0
                };
                Grid.SetColumn(kills, 3);
                Grid.SetRow(kills, row);

                TextBlock died = new TextBlock()
                {
                    Text = player.DiedCount.ToString(),
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    TextAlignment = TextAlignment.Center,
                    Foreground = Application.Current.Resources["BattleScoreText"] as Brush,
                    VerticalAlignment = VerticalAlignment.Center,
                    Opacity = 0
                };
                Grid.SetColumn(died, 4);
                Grid.SetRow(died, row);

                TextBlock frags = new TextBlock()
                {
                    Text = player.Frags.ToString(),
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    TextAlignment = TextAlignment.Center,
                    Foreground = Application.Current.Resources["BattleScoreText"] as Brush,
                    VerticalAlignment = VerticalAlignment.Center,
                    Opacity = 0
                };
                Grid.SetColumn(frags, 5);
                Grid.SetRow(frags, row);

                battleTable.Children.Add(rectangle);
                battleTable.Children.Add(rank);
                battleTable.Children.Add(team);
                battleTable.Children.Add(name);
                battleTable.Children.Add(kills);
                battleTable.Children.Add(died);
                battleTable.Children.Add(frags);

                DoubleAnimation fadeInBackground = new DoubleAnimation()
                {
                    From = 0,
                    To = 1
                };
                Storyboard.SetTarget(fadeInBackground, rectangle);
                Storyboard.SetTargetProperty(fadeInBackground, new PropertyPath("(UIElement.Opacity)"));

                DoubleAnimation fadeInRank = new DoubleAnimation()
                {
                    From = 0,
                    To = 1
                };
                Storyboard.SetTarget(fadeInRank, rank);
                Storyboard.SetTargetProperty(fadeInRank, new PropertyPath("(UIElement.Opacity)"));

                DoubleAnimation fadeInName = new DoubleAnimation()
                {
                    From = 0,
                    To = 1
                };
                Storyboard.SetTarget(fadeInName, name);
                Storyboard.SetTargetProperty(fadeInName, new PropertyPath("(UIElement.Opacity)"));

                DoubleAnimation fadeInKills = new DoubleAnimation()
                {
                    From = 0,
                    To = 1
                };
                Storyboard.SetTarget(fadeInKills, kills);
                Storyboard.SetTargetProperty(fadeInKills, new PropertyPath("(UIElement.Opacity)"));

                DoubleAnimation fadeInDied = new DoubleAnimation()
                {
                    From = 0,
                    To = 1
                };
                Storyboard.SetTarget(fadeInDied, died);
                Storyboard.SetTargetProperty(fadeInDied, new PropertyPath("(UIElement.Opacity)"));

                DoubleAnimation fadeInFrags = new DoubleAnimation()
                {
                    From = 0,
                    To = 1
                };
                Storyboard.SetTarget(fadeInFrags, frags);
                Storyboard.SetTargetProperty(fadeInFrags, new PropertyPath("(UIElement.Opacity)"));

                Storyboard storyboard = new Storyboard();
                storyboard.Children.Add(fadeInBackground);
                storyboard.Children.Add(fadeInRank);
                storyboard.Children.Add(fadeInName);
                storyboard.Children.Add(fadeInKills);
                storyboard.Children.Add(fadeInDied);
                storyboard.Children.Add(fadeInFrags);
                // Each row's fade starts 50 ms later than the row above. Row 1 begins at 50 ms and
                // row 4 at 200 ms.
                storyboard.BeginTime = new TimeSpan(0,0,0,0,row*50);

                _storyboards.Add(storyboard);
                storyboard.Begin();

                row++;
            }
        }

        /// <summary>
        /// Leaves a game in progress: the game track fades over 100 ticks, the front track restarts
        /// at full volume, and the front screen shows again. GameFadeOut's completion handler then
        /// detaches the level.
        /// </summary>
        private void quitButton_Click(object sender, RoutedEventArgs e)
        {
            _gameMusicState = MusicState.FadingOut;
            _fadeoutTimer = 100;
            ElementFrontMusic.Volume = _defaultVolume;
            _frontMusicState = MusicState.Playing;
            Common.PlayMusic(ElementFrontMusic);
            quitButton.Visibility = Visibility.Collapsed;
            Front.Visibility = Visibility.Visible;
            _level.Effect = null;
            GameFadeOut.Begin();
        }
    }
}
