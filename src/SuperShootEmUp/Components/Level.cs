/*
 * Builds and runs one level of a top-down tank game on a Canvas. The constructor loads the
 * background picture and finds named layers on the supplied user control. Load then reads a level
 * XML file whose Row strings fill a path-finding grid with walls, breakable barrels and boxes,
 * campsites and player start cells. Update is called once per tick: it advances the battle spawn
 * and level timers, fades tank tracks and updates every overlay and object visual. Players,
 * bullets, mines and powerups call back through events handled here, and these handlers read and
 * edit the shared grid, the _activeInObjects list and the pools of spare bullets, powerups,
 * explosions and debris that are reused rather than rebuilt.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Reflection;
using System.Windows.Media.Imaging;

namespace SuperShootEmUp.Components
{
    /// <summary>
    /// The Level class creates the game level elements and does all the necessary updates.
    /// </summary>
    public class Level : Canvas
    {
        #region Fields
        /// <summary>
        /// Set once the game-over countdown reaches zero. After that, Update returns early in
        /// Battle mode, skips human players in Shooter mode, and the key handlers ignore input.
        /// </summary>
        private bool _gameOver;
        /// <summary>
        /// Grid of CellContent indexed [gridX, gridY] that records walls, destructibles, bonuses
        /// and mines. Path finding, line of sight, spawn checks and drop checks all read it.
        /// Cleanup sets it to null, so no grid-based method can run after Cleanup.
        /// </summary>
        private PathFindingMap _pathFindingMap = new PathFindingMap();
        /// <summary>
        /// User control that holds the named layers below; the constructor adds it as this canvas's
        /// child.
        /// </summary>
        private UserControl _levelUC;
        /// <summary>
        /// Layers fetched by reflection in the constructor. _objects holds walls, players, bullets
        /// and powerups; _overlay holds explosions and debris; _tracks holds track strokes.
        /// _testing and _pathFinding are drawn on only by the debugging helpers.
        /// </summary>
        private Canvas _objects;
        private Canvas _testing;
        private Canvas _overlay;
        private Canvas _background;
        private InkPresenter _tracks;
        private StackPanel _pathFinding;

        /// <summary>
        /// The human player configured from the '1' cell of the level data. Key events go to it,
        /// barrel spawns keep away from it, and Cleanup detaches its handlers.
        /// </summary>
        private HumanPlayer _localPlayer;
        /// <summary>
        /// Players in play. In Shooter mode a dead player is removed from this list; in Battle mode
        /// it stays and respawns. At the end of a battle the list is sorted by frags, and several
        /// events are raised with its last element as sender.
        /// </summary>
        private List<Player> _players = new List<Player>();
        /// <summary>
        /// Receives the human player in ConfigureHumanPlayer; player_CharacterSelected reads only
        /// element 0.
        /// </summary>
        private List<HumanPlayer> _selected = new List<HumanPlayer>();
        /// <summary>
        /// Cells marked '*' in the level rows. The grid cell itself stays Empty.
        /// </summary>
        private List<CellRef> _campsites = new List<CellRef>();
        /// <summary>
        /// The four frame rectangles from AddBorders. humanPlayer_CanCharacterMove appends them to
        /// its collision list.
        /// </summary>
        private List<Collidable> _borders = new List<Collidable>();

        /// <summary>
        /// Pairs each track stroke with the tick it was made on, so Update can fade it after 25
        /// ticks and remove it after 50.
        /// </summary>
        private List<TankTrack> _tankTrackTicks = new List<TankTrack>();

        /// <summary>
        /// Counter that gives each fired bullet its Index. It grows by one per shot and is not
        /// reset in this class.
        /// </summary>
        private int _nextBulletIndex;

        /// <summary>
        /// Countdown in ticks to the GameOver event. It is set to 300 when a Shooter game is
        /// decided and to 1 when Timer runs out.
        /// </summary>
        private int _gameOverTimer;
        private int _levelNo;
        /// <summary>
        /// Ticks until the next barrel spawn in Battle mode. Zero disables spawning, and a value is
        /// set only for Battle games.
        /// </summary>
        private int _nextSpawn = 0;

        /// <summary>
        /// Pools of hidden objects kept per type. A finished bullet, powerup, explosion or debris
        /// piece is collapsed and added here, and the matching Create method takes element 0 before
        /// it builds a new one. A pooled object is still a child of its canvas.
        /// </summary>
        private Dictionary<WeaponType, List<Bullet>> _weaponSpares = new Dictionary<WeaponType, List<Bullet>>();
        private Dictionary<PowerupType, List<Powerup>> _powerupSpares = new Dictionary<PowerupType, List<Powerup>>();
        private Dictionary<ExplosionType, List<Explosion>> _explosionSpares = new Dictionary<ExplosionType, List<Explosion>>();
        /// <summary>
        /// The lists Update walks each tick. Adding a visual to a canvas without adding it here
        /// leaves it drawn but never updated.
        /// </summary>
        private List<GameVisual> _activeInOverlay = new List<GameVisual>();
        private List<GameVisual> _activeInObjects = new List<GameVisual>();
        /// <summary>
        /// Debris pool keyed by the image name with its leading ten characters removed; see
        /// CreateDebrisElement.
        /// </summary>
        private Dictionary<string, List<Debris>> _debrisSpares = new Dictionary<string, List<Debris>>();

        /// <summary>
        /// Number of MediaElements currently playing per SoundType. PlaySound refuses a fifth one
        /// of the same type.
        /// </summary>
        private Dictionary<SoundType, int> _soundsPlaying = new Dictionary<SoundType, int>();

        /// <summary>
        /// Writable copy of the level background. AddDirt stamps scorch marks into it, so marks
        /// stay for the rest of the level.
        /// </summary>
        WriteableBitmap _backgroundImage;

        public int LevelNo
        {
            get { return _levelNo; }
        }

        public HumanPlayer LocalPlayer
        {
            get { return _localPlayer; }
        }

        public List<Player> Players
        {
            get { return _players; }
        }

        public Color TrackColor { get; set; }
        /// <summary>
        /// UseReflections wins over UseShadows in ApplyShadow. Load sets both, and ShowTracks, from
        /// the Level element when those attributes are present.
        /// </summary>
        public bool UseReflections { get; set; }
        public bool UseShadows { get; set; }
        public bool ShowTracks { get; set; }
        public bool PlayerWon { get; set; }
        public bool Paused { get; set; }
        public GameType GameType { get; set; }
        public List<PowerupType> AllowedPowerups { get; set; }
        public Dictionary<int, PlayerDefinition> PlayerDefinitions { get; set; }
        /// <summary>
        /// Level time in ticks. Update counts it down, and reaching zero starts game over. A value
        /// of zero or less means no time limit.
        /// </summary>
        public int Timer { get; set; }

        #endregion

        #region Events
        /// <summary>
        /// These events are raised without a null check, so handlers must be attached before Ready
        /// is called and before any score change, death or respawn.
        /// </summary>
        public event EventHandler GameOver;
        public event EventHandler BonusCollected;
        public event EventHandler RegenerateBegin;
        public event EventHandler RegenerateEnd;
        #endregion

        #region Constructors
        /// <summary>
        /// The order of steps matters. The layers must be found before Load adds elements to them.
        /// AllowedPowerups must be assigned before Load appends the level's Bonuses to it. Battle
        /// CPU opponents are added only after Load, so the grid is filled in when their random
        /// start cells are chosen.
        /// </summary>
        public Level(
            int time,
            UserControl levelUC, 
            int levelNo, 
            HumanPlayer currentPlayer, 
            Color trackColor,
            List<PowerupType> allowedTypes,
            GameType type,
            Dictionary<int, PlayerDefinition> playerDefinitions)
        {
            // For example, level 3 reads "levels/3.xml" and uses background image 3.jpg.
            string level = "levels/" + levelNo.ToString() + ".xml";

            TrackColor = trackColor;
            Timer = time;
            _levelNo = levelNo;
            PlayerWon = false;

            Paused = false;
            GameType = type;
            AllowedPowerups = new List<PowerupType>();
            PlayerDefinitions = playerDefinitions;

            // The background is read from an embedded resource named after the level number and
            // wrapped in a WriteableBitmap, which Blit needs in AddDirt.
            BitmapImage background = new BitmapImage();
            background.CreateOptions = BitmapCreateOptions.None;
            using Stream backgroundStream = Application.GetResourceStream(new Uri("SuperShootEmUp2;component/images/backgrounds/new/" + levelNo.ToString() + ".jpg", UriKind.Relative)).Stream;
            background.SetSource(backgroundStream);
            _backgroundImage = new WriteableBitmap(background);

            UseLayoutRounding = true;
            _levelUC = levelUC;
            // Each name must be a public property of the user control, or GetProperty fails. The
            // first child of BackgroundRoot must be an Image, because it receives the writable
            // background.
            _background = (Canvas)GetProperty(levelUC, "BackgroundRoot");
            _tracks = (InkPresenter)GetProperty(levelUC, "Tracks");
            _objects = (Canvas)GetProperty(levelUC, "Objects");
            _testing = (Canvas)GetProperty(levelUC, "Testing");
            _overlay = (Canvas)GetProperty(levelUC, "Overlay");
            _pathFinding = (StackPanel)GetProperty(levelUC, "PathFinding");
            ((Image)_background.Children[0]).Source = _backgroundImage;

            // Every pool key is created up front because the Create and Cleanup methods index
            // these dictionaries directly. A type with no entry, such as PowerupType.None, would
            // throw KeyNotFoundException there.
            _powerupSpares.Add(PowerupType.Energy, new List<Powerup>());
            _powerupSpares.Add(PowerupType.Laser3, new List<Powerup>());
            _powerupSpares.Add(PowerupType.Mines, new List<Powerup>());
            _powerupSpares.Add(PowerupType.Plasma, new List<Powerup>());
            _powerupSpares.Add(PowerupType.Rocket, new List<Powerup>());
            _powerupSpares.Add(PowerupType.Shield, new List<Powerup>());
            _powerupSpares.Add(PowerupType.Speed, new List<Powerup>());
            _powerupSpares.Add(PowerupType.Wheel, new List<Powerup>());

            _weaponSpares.Add(WeaponType.Laser3, new List<Bullet>());
            _weaponSpares.Add(WeaponType.MachineGun, new List<Bullet>());
            _weaponSpares.Add(WeaponType.Mine, new List<Bullet>());
            _weaponSpares.Add(WeaponType.Plasma, new List<Bullet>());
            _weaponSpares.Add(WeaponType.Rocket, new List<Bullet>());
            _weaponSpares.Add(WeaponType.TankShell, new List<Bullet>());

            _explosionSpares.Add(ExplosionType.Bullet, new List<Explosion>());
            _explosionSpares.Add(ExplosionType.Normal, new List<Explosion>());

            // PlaySound indexes this dictionary by tag, so every SoundType it is called with needs
            // a starting count of zero here.
            _soundsPlaying.Add(SoundType.Bonus, 0);
            _soundsPlaying.Add(SoundType.Mine, 0);
            _soundsPlaying.Add(SoundType.Explosion1, 0);
            _soundsPlaying.Add(SoundType.Explosion2, 0);
            _soundsPlaying.Add(SoundType.Hit, 0);
            _soundsPlaying.Add(SoundType.Laser, 0);
            _soundsPlaying.Add(SoundType.MachineGun, 0);
            _soundsPlaying.Add(SoundType.Plasma, 0);
            _soundsPlaying.Add(SoundType.Rocket, 0);

            Children.Add(_levelUC);
            // Replaces the empty list assigned earlier with the caller's list. Load then appends
            // level Bonuses to the same list object, so the caller's list is changed in Shooter
            // mode.
            AllowedPowerups = allowedTypes;
            Load(level, currentPlayer, playerDefinitions);

            int gridX = -1;
            int gridY = -1;

            // Add random cpu opponents:
            if (GameType == SuperShootEmUp.Components.GameType.Battle)
            {
                foreach (KeyValuePair<int, PlayerDefinition> kv in playerDefinitions)
                {
                    // Key 1 is the human player placed from the level data. Every other definition
                    // becomes a CPU tank on a random empty cell, which is why the '2' to '8' row
                    // cells are ignored in Battle mode.
                    if (kv.Key > 1)
                    {
                        GetRandomStartPosition(out gridX, out gridY);
                        AddCpuPlayer(kv.Key, gridX, gridY, kv.Value);
                    }
                }

                // The first barrel spawn comes 500 ticks after the level starts. Update sets each
                // later interval.
                _nextSpawn = 500;
            }
        }

        /// <summary>
        /// Plays a sound by adding an auto-playing MediaElement to the shared sounds canvas.
        /// sound_MediaEnded removes it again. Nothing happens when sound effects are off, and a
        /// request is dropped while four sounds of the same tag are already playing.
        /// </summary>
        private void PlaySound(SoundType tag, string source)
        {
            if (Common.IsSfxEnabled)
            {
                if (_soundsPlaying[tag] < 4)
                {
                    MediaElement mediaElement = new MediaElement()
                    {
                        AutoPlay = true,
                        Source = new Uri("sounds/" + source, UriKind.Relative),
                        Tag = tag
                    };

                    mediaElement.MediaEnded += new RoutedEventHandler(sound_MediaEnded);

                    Common.SoundsCanvas.Children.Add(mediaElement);
                    _soundsPlaying[tag]++;
                }
            }
        }

        /// <summary>
        /// The tag stored at creation tells which counter to decrement, so each finished sound
        /// frees one of the four slots for its type.
        /// </summary>
        private void sound_MediaEnded(object sender, RoutedEventArgs e)
        {
            MediaElement element = (MediaElement)sender;
            SoundType tag = (SoundType)element.Tag;
            Common.SoundsCanvas.Children.Remove(element);
            _soundsPlaying[tag]--;
        }
        #endregion

        #region Ready
        /// <summary>
        /// Raises BonusCollected with the last player in _players as sender, so at least one player
        /// must have been added by then.
        /// </summary>
        public void Ready()
        {
            BonusCollected(_players[_players.Count - 1], EventArgs.Empty);
        }
        #endregion

        #region Load player and level
        /// <summary>
        /// Draws random cells until one whose grid type is Empty is found, so it does not return
        /// while the grid has no Empty cell. It does not check where players stand, unlike
        /// IsCellEmpty.
        /// </summary>
        private void GetRandomStartPosition(out int x, out int y)
        {
            bool ok = false;
            x = -1;
            y = -1;

            while (!ok)
            {
                x = Common.Random.Next(_pathFindingMap.Width);
                y = Common.Random.Next(_pathFindingMap.Height);

                if (_pathFindingMap.Get(x, y).Type == GridElement.Empty)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Reads the level XML in document order. The Level element gives the render flags and
        /// allowed bonuses, Player elements add definitions in Shooter mode, and each Row element
        /// fills one grid row from its Data characters. Walkable types and CPU targets are set
        /// after the last node, once the whole grid exists.
        /// </summary>
        public void Load(
            string url,
            HumanPlayer currentPlayer,
            Dictionary<int, PlayerDefinition> playerDefinitions)
        {
            XmlReaderSettings xs = new XmlReaderSettings();
            xs.XmlResolver = new XmlXapResolver();

            using XmlReader reader = XmlReader.Create(url);

            Destructable destructable;
            Collidable element = null;
            Point position = new Point();
            int gridY = 0;
            int gridX = 0;
            string image;
            string shadow;
            string[] bonusTypes;

            string row;
            GridElement type = GridElement.Empty;
            double depth = 0;
            PowerupType pt;
            shadow = "";

            // Add borders:
            AddBorders();

            // Move to fetch the Game element
            reader.MoveToContent();
            // The current node is examined before Read moves on, so the element reached by
            // MoveToContent is handled as well; if it is the Level element, its attributes are
            // read.
            do
            {
                // Check if a game element
                if (reader.NodeType == XmlNodeType.Element && reader.Name == "Level")
                {
                    // Each of these attributes is optional. bool.Parse accepts only true or false
                    // (in any case) and throws on other text.
                    if (reader.GetAttribute("UseShadows") != null)
                    {
                        UseShadows = bool.Parse(reader.GetAttribute("UseShadows"));
                    }

                    if (reader.GetAttribute("UseReflections") != null)
                    {
                        UseReflections = bool.Parse(reader.GetAttribute("UseReflections"));
                    }

                    if (reader.GetAttribute("ShowTracks") != null)
                    {
                        ShowTracks = bool.Parse(reader.GetAttribute("ShowTracks"));
                    }

                    // Bonuses are read only in Shooter mode. The comma list is parsed
                    // case-insensitively, so "speed,Shield" adds Speed and Shield. An unknown name
                    // or a space after a comma makes Enum.Parse throw.
                    if (reader.GetAttribute("Bonuses") != null && GameType == GameType.Shooter)
                    {
                        bonusTypes = reader.GetAttribute("Bonuses").Split(new char[] { ',' });
                        foreach (string s in bonusTypes)
                        {
                            pt = (PowerupType)Enum.Parse(typeof(PowerupType), s, true);
                            AllowedPowerups.Add(pt);
                        }
                    }
                }
                else if (reader.NodeType == XmlNodeType.Element && reader.Name == "Player")
                {
                    if (GameType == GameType.Shooter)
                    {
                        // In Shooter mode the definitions come from the level file. A repeated ID
                        // makes Dictionary.Add throw, and so does an ID the caller already
                        // supplied.
                        int playerID = int.Parse(reader.GetAttribute("ID"));
                        playerDefinitions.Add(playerID, new PlayerDefinition("", playerID, reader.GetAttribute("Team"), int.Parse(reader.GetAttribute("Level"))));
                    }
                }
                else if (reader.NodeType == XmlNodeType.Element && reader.Name == "Row")
                {
                    // One Row element is one grid row. Each character is one cell from left to
                    // right, X restarts at zero for every row, and Y moves down one cell height
                    // after the row.
                    row = reader.GetAttribute("Data");
                    position.X = 0;
                    gridX = 0;

                    foreach (char square in row)
                    {
                        // Reset for each cell. Only the wall cases set image, and only barrels and
                        // boxes build element directly.
                        image = string.Empty;
                        element = null;
                        depth = 2;

                        switch (square)
                        {
                            case '1': // Player 1
                                // Start cells are recorded as Empty so tanks can drive off them. A
                                // carried-over player keeps its object but is reset and wired to
                                // this level. Both branches need playerDefinitions[1].
                                type = GridElement.Empty;

                                if (currentPlayer == null)
                                {
                                    AddHumanPlayer(1, gridX, gridY, playerDefinitions[1]);
                                }
                                else
                                {
                                    currentPlayer.ResetForNewLevel();
                                    ConfigureHumanPlayer(1, currentPlayer, gridX, gridY, playerDefinitions[1]);
                                }
                                break;
                            case '2': // Player 2
                                type = GridElement.Empty;

                                // CPU tanks come from the level layout only in Shooter mode. A
                                // digit with no matching definition key throws
                                // KeyNotFoundException.
                                if (GameType == GameType.Shooter)
                                {
                                    AddCpuPlayer(2, gridX, gridY, playerDefinitions[2]);
                                }
                                break;
                            case '3': // Player 3
                                type = GridElement.Empty;

                                if (GameType == GameType.Shooter)
                                {
                                    AddCpuPlayer(3, gridX, gridY, playerDefinitions[3]);
                                }
                                break;
                            case '4': // Player 4
                                type = GridElement.Empty;

                                if (GameType == GameType.Shooter)
                                {
                                    AddCpuPlayer(4, gridX, gridY, playerDefinitions[4]);
                                }
                                break;
                            case '5': // Player 5
                                type = GridElement.Empty;

                                if (GameType == GameType.Shooter)
                                {
                                    AddCpuPlayer(5, gridX, gridY, playerDefinitions[5]);
                                }
                                break;
                            case '6': // Player 6
                                type = GridElement.Empty;

                                if (GameType == GameType.Shooter)
                                {
                                    AddCpuPlayer(6, gridX, gridY, playerDefinitions[6]);
                                }
                                break;
                            case '7': // Player 7
                                type = GridElement.Empty;

                                if (GameType == GameType.Shooter)
                                {
                                    AddCpuPlayer(7, gridX, gridY, playerDefinitions[7]);
                                }
                                break;
                            case '8': // Player 8
                                type = GridElement.Empty;

                                if (GameType == GameType.Shooter)
                                {
                                    AddCpuPlayer(8, gridX, gridY, playerDefinitions[8]);
                                }
                                break;
                            // Campsites
                            case '*':
                                // The cell is remembered as a campsite but stays Empty, so it can
                                // be walked on and things can be dropped there.
                                _campsites.Add(new CellRef(gridX, gridY));                                
                                type = GridElement.Empty;
                                break;
                            // Wall elements:
                            case 'b': // Barrel
                                // Barrels are worth 150 points. They are marked Destructable in
                                // the grid, so they block paths until destroyed.
                                type = GridElement.Destructable;
                                destructable = new Barrel("../images/barrel", 1, 1);
                                destructable.Destroyed += new GameVisualEventHandler(destructable_Destroyed);                                
                                destructable.Depth = 6;
                                destructable.Value = 150;
                                destructable.ShadowImage = "../images/barrel_shadow_1.png";
                                ApplyShadow(destructable);

                                // Next(14) gives 0 to 13. The values 0, 1, 3, 4, 5 and 6 pick a
                                // powerup, a 6 in 14 chance. The value 2 and the values 7 to 13
                                // pick None.
                                int i = Common.Random.Next(14);

                                switch (i)
                                {
                                    case 0:
                                        pt = PowerupType.Speed;
                                        break;
                                    case 1:
                                        pt = PowerupType.Wheel;
                                        break;
                                    case 3:
                                        pt = PowerupType.Rocket;
                                        break;
                                    case 4:
                                        pt = PowerupType.Mines;
                                        break;
                                    case 5:
                                        pt = PowerupType.Laser3;
                                        break;
                                    case 6:
                                        pt = PowerupType.Plasma;
                                        break;
                                    default:
                                        pt = PowerupType.None;
                                        break;
                                }

                                // A drawn type not in AllowedPowerups falls back to None, so a
                                // level that allows no bonuses gets only empty barrels.
                                if (AllowedPowerups.Contains(pt))
                                {
                                    destructable.Child = pt;
                                }
                                else
                                {
                                    destructable.Child = PowerupType.None;
                                }

                                element = destructable;
                                break;
                            case 'x': // Box
                                // Boxes are worth 100 points. Next(7) picks Shield on 0 and Energy
                                // on 2, a 2 in 7 chance of a bonus before the AllowedPowerups
                                // filter.
                                type = GridElement.Destructable;
                                destructable = new Barrel("../images/box", 1, 1);
                                destructable.Destroyed += new GameVisualEventHandler(destructable_Destroyed);                                
                                destructable.Depth = 6;
                                destructable.Value = 100;
                                destructable.ShadowImage = "../images/box_shadow_1.png";                                
                                
                                ApplyShadow(destructable);

                                switch (Common.Random.Next(7))
                                {
                                    case 0:
                                        pt = PowerupType.Shield;
                                        break;
                                    case 2:
                                        pt = PowerupType.Energy;
                                        break;
                                    default:
                                        pt = PowerupType.None;
                                        break;
                                }

                                if (AllowedPowerups.Contains(pt))
                                {
                                    destructable.Child = pt;
                                }
                                else
                                {
                                    destructable.Child = PowerupType.None;
                                }

                                element = destructable;
                                break;
                            // Wall characters set only an image, a shadow and depth 5; the shared
                            // block below builds the Collidable. Wall cells are
                            // GridElement.Object, which is not walkable.
                            case 'T':
                                image = "images/wallT";
                                shadow = "";
                                type = GridElement.Object;
                                depth = 5;
                                break;
                            case 'B':
                                image = "images/wallB";
                                shadow = "images/wallB_shadow_1.png";
                                type = GridElement.Object;
                                depth = 5;
                                break;
                            case 'L':
                                image = "images/wallL";
                                shadow = "images/wallL_shadow_1.png";
                                type = GridElement.Object;
                                depth = 5;
                                break;
                            case 'R':
                                image = "images/wallR";
                                shadow = "images/wallR_shadow_1.png";
                                type = GridElement.Object;
                                depth = 5;
                                break;
                            case 'H':
                                image = "images/wallH";
                                shadow = "images/wallH_shadow_1.png";
                                type = GridElement.Object;
                                depth = 5;
                                break;
                            case 'V':
                                image = "images/wallV";
                                shadow = "";
                                type = GridElement.Object;
                                depth = 5;
                                break;
                            case 'C':
                                image = "images/wallC";
                                shadow = "images/wallH_shadow_1.png";
                                type = GridElement.Object;
                                depth = 5;
                                break;
                            case '{':
                                image = "images/wallBL";
                                shadow = "images/wallH_shadow_1.png";
                                type = GridElement.Object;
                                depth = 5;
                                break;
                            case '}':
                                image = "images/wallBR";
                                shadow = "images/wallH_shadow_1.png";
                                type = GridElement.Object;
                                depth = 5;
                                break;
                            case '[':
                                image = "images/wallTL";
                                shadow = "images/wallH_shadow_1.png";
                                type = GridElement.Object;
                                depth = 5;
                                break;
                            case ']':
                                image = "images/wallTR";
                                shadow = "images/wallH_shadow_1.png";
                                type = GridElement.Object;
                                depth = 5;
                                break;
                            // Any other character, including a space or '.', leaves the cell Empty
                            // with no element.
                            default: // Empty element
                                type = GridElement.Empty;
                                break;
                        }

                        // Image paths in the switch lack the "../" prefix that the other
                        // constructors use, so it is added here for both the image and the shadow.
                        if (image.Length > 0)
                        {
                            element = new Collidable(string.Concat("../", image), 1, 1);
                            element.Depth = depth;
                            element.ShadowImage = string.Concat("../", shadow);
                            ApplyShadow(element);
                        }

                        // Anything built for this cell is placed at the cell's pixel position,
                        // sorted by depth, and put both on the objects canvas and in the active
                        // list, so Update and bullet path scans see it.
                        if (element != null)
                        {
                            element.x = position.X;
                            element.y = position.Y;
                            element.UpdateZ();
                            _objects.Children.Add(element);                            
                            _activeInObjects.Add(element);                            
                        }

                        // Every character overwrites its grid cell. A row longer than the grid
                        // width, or more rows than its height, writes outside the array.
                        _pathFindingMap.Grid[gridX, gridY] = new CellContent(type, element);

                        // For example, the third character of the second row sits at gridX 2,
                        // gridY 1, x = 2 × CellWidth, y = 1 × CellHeight.
                        position.X = position.X + PathFindingMap.CellWidth;
                        gridX++;
                    }

                    position.Y = position.Y + PathFindingMap.CellHeight;
                    gridY++;
                }
            } while (reader.Read());
            
            // Initialize the path finding map list:
            _pathFindingMap.WalkableTypes.Clear();
            // Only Empty and Bonus cells can be walked on, so paths go around walls, destructibles
            // and mines but do go through powerups.
            _pathFindingMap.WalkableTypes.Add(GridElement.Empty);
            _pathFindingMap.WalkableTypes.Add(GridElement.Bonus);

            // CPU tanks choose their first target only here. They were added while later rows were
            // still unread, so the complete grid is needed first.
            foreach (Player player in _players)
            {
                if (player is CpuPlayer)
                {
                    ((CpuPlayer)player).MoveToNewTarget();
                }
            }
        }

        /// <summary>
        /// Takes a pooled powerup of this type if there is one and recycles it; otherwise it builds
        /// a new one worth 200 points, with depth 8 and a shadow, and adds it to _objects. The
        /// caller must add it to _activeInObjects and to the grid. A type with no case here, such
        /// as None, gives null.
        /// </summary>
        public Powerup CreatePowerup(PowerupType type)
        {
            Powerup powerup = null;

            // A pooled powerup is still a child of _objects, being collapsed there when picked up,
            // so it is not added to the canvas again.
            if (_powerupSpares[type].Count > 0)
            {
                powerup = _powerupSpares[type][0];
                powerup.Recycle();
                _powerupSpares[type].RemoveAt(0);
            }
            else
            {
                switch (type)
                {
                    case PowerupType.Energy:
                        powerup = new Powerup("../images/powerupEnergy", 1, 1);
                        powerup.Type = PowerupType.Energy;
                        powerup.Value = 200;
                        break;
                    case PowerupType.Rocket:
                        powerup = new Powerup("../images/powerupRocket", 1, 1);
                        powerup.Type = PowerupType.Rocket;
                        powerup.Value = 200;
                        break;
                    case PowerupType.Speed:
                        powerup = new Powerup("../images/powerupSpeed", 1, 1);
                        powerup.Type = PowerupType.Speed;
                        powerup.Value = 200;
                        break;
                    case PowerupType.Wheel:
                        powerup = new Powerup("../images/powerupWheel", 1, 1);
                        powerup.Type = PowerupType.Wheel;
                        powerup.Value = 200;
                        break;
                    case PowerupType.Shield:
                        powerup = new Powerup("../images/powerupShield", 1, 1);
                        powerup.Type = PowerupType.Shield;
                        powerup.Value = 200;
                        break;
                    case PowerupType.Mines:
                        powerup = new Powerup("../images/powerupMine", 1, 1);
                        powerup.Type = PowerupType.Mines;
                        powerup.Value = 200;
                        break;
                    case PowerupType.Laser3:
                        powerup = new Powerup("../images/powerupLaser3", 1, 1);
                        powerup.Type = PowerupType.Laser3;
                        powerup.Value = 200;
                        break;
                    case PowerupType.Plasma:
                        powerup = new Powerup("../images/powerupPlasma", 1, 1);
                        powerup.Type = PowerupType.Plasma;
                        powerup.Value = 200;
                        break;
                }

                if (powerup != null)
                {
                    powerup.Depth = 8;
                    powerup.ShadowImage = "../images/powerup_shadow.png";
                    ApplyShadow(powerup);
                    _objects.Children.Add(powerup);
                }
            }

            return powerup;
        }

        /// <summary>
        /// Reflections take precedence over shadows. Players and powerups get reflection settings
        /// (6, false) and everything else (10, true); both kinds get shadow setting 6. Each effect
        /// is switched on only when it is not already enabled.
        /// </summary>
        public void ApplyShadow(GameVisual element)
        {
            if (UseReflections)
            {
                if (element is Player || element is Powerup)
                {
                    if (!element.IsReflectionEnabled())
                    {
                        element.SetReflectionEnabledState(true, 6, false);
                    }
                }
                else
                {
                    if (!element.IsReflectionEnabled())
                    {
                        element.SetReflectionEnabledState(true, 10, true);
                    }
                }
            }
            else if (UseShadows)
            {
                if (element is Player || element is Powerup)
                {
                    if (!element.IsShadowEnabled())
                    {
                        element.SetShadowEnabledState(true, 6);
                    }
                }
                else
                {
                    if (!element.IsShadowEnabled())
                    {
                        element.SetShadowEnabledState(true, 6);
                    }
                }
            }
        }

        /// <summary>
        /// Adds four 8-pixel Collidables with no image just outside the 544 by 480 field: a top bar
        /// at y -8, a bottom bar at y 480, a left bar at x -8 and a right bar at x 544. The
        /// horizontal bars run from x -8 for 552 pixels. They are not in the grid; they block the
        /// human player through _borders and end up in bullet ItemsInPath scans through
        /// _activeInObjects.
        /// </summary>
        public void AddBorders()
        {
            Collidable border = new Collidable("", 1, 1)
            {
                x = -8,
                y = -8,
                Width = 552,
                Height = 8                
            };
                        
            _objects.Children.Add(border);
            _activeInObjects.Add(border);
            _borders.Add(border);

            border = new Collidable("", 1, 1)
            {
                x = -8,
                y = 480,
                Width = 552,
                Height = 8
            };
            
            _objects.Children.Add(border);            
            _activeInObjects.Add(border);
            _borders.Add(border);

            border = new Collidable("", 1, 1)
            {
                x =-8,
                y = 0,
                Width = 8,
                Height = 480
            };
            
            _objects.Children.Add(border);            
            _activeInObjects.Add(border);
            _borders.Add(border);

            border = new Collidable("", 1, 1)
            {
                x = 544,
                y = 0,
                Width = 8,
                Height = 480
            };

            _objects.Children.Add(border);            
            _activeInObjects.Add(border);
            _borders.Add(border);
        }

        public void AddCpuPlayer(
            int index, 
            int gridX, 
            int gridY,
            PlayerDefinition def)
        {
            // The tank image comes from the player definition, so each CPU slot can look
            // different.
            CpuPlayer player = new CpuPlayer("../images/" + def.GetTankImage(), 1, 1);

            player.Index = index;
            player.WeaponType = WeaponType.MachineGun;
            player.GridX = gridX;
            player.GridY = gridY;
            // Six hit points: the corners of the rectangle from (3,2) to (27,30) plus the top and
            // bottom centres (15,0) and (15,32). AddHumanPlayer uses the same set.
            player.CollisionPoints = new Point[6];
            player.CollisionPoints[0] = new Point(3, 2);
            player.CollisionPoints[1] = new Point(27, 2);
            player.CollisionPoints[2] = new Point(3, 30);
            player.CollisionPoints[3] = new Point(27, 30);
            player.CollisionPoints[4] = new Point(15, 0);
            player.CollisionPoints[5] = new Point(15, 32);
            // CPU tanks subscribe to the AI events (target and enemy choice, cell and
            // line-of-sight checks) that the human player does not raise.
            player.MoveStart += new GameVisualEventHandler(player_MoveStart);
            player.MoveEnd += new GameVisualEventHandler(player_MoveEnd);
            player.CanCharacterMove += new GameVisualEventHandler(player_CanCharacterMove);
            player.WeaponFire += new GameVisualEventHandler(player_WeaponFire);
            player.SelectTarget += new GameVisualEventHandler(player_SelectTarget);
            player.CharacterDied += new GameVisualEventHandler(player_CharacterDied);
            player.SelectEnemy += new GameVisualEventHandler(player_SelectEnemy);
            player.CharacterSelected += new GameVisualEventHandler(player_CharacterSelected);
            player.CheckExists += new GameVisualEventHandler(player_CheckExists);
            player.CheckCellIsEmpty += new GameVisualEventHandler(player_CheckCellIsEmpty);
            player.CanSeeTarget += new GameVisualEventHandler(player_CanSeeTarget);
            player.CharacterRespawn += new GameVisualEventHandler(player_CharacterRespawn);
            player.ShadowImage = "../images/tank_shadow_1.png";
            player.Depth = 4;
            player.Team = def.Team;
            player.Definition = def;
            ApplyShadow(player);

            _players.Add(player);
            _objects.Children.Add(player);
            _activeInObjects.Add(player);

            // Difficulty is applied after the tank is in the lists and rotated, and it uses the
            // Level value from the definition.
            SetPlayerRotation(player, index);
            player.SetDifficulty(def.Level);
        }

        /// <summary>
        /// Brings a dead player back in place: it is made visible, reset, its pickups are cleared
        /// and it gets temporary immunity. A human player also raises RegenerateEnd, which pairs
        /// with the RegenerateBegin raised on its death in Battle mode.
        /// </summary>
        private void player_CharacterRespawn(object sender, GameVisualEventArgs e)
        {
            Player player = (Player)sender;
            player.IsDead = false;
            player.Visibility = Visibility.Visible;
            player.Reset();
            player.ResetPickups();
            player.SetImmune();

            // Change weapon type to machine gun:
            player.WeaponType = WeaponType.MachineGun;

            if (player is HumanPlayer)
            {
                RegenerateEnd(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Builds a fresh human tank body (image, hit points, depth, shadow, default weapon);
        /// ConfigureHumanPlayer then does the wiring it shares with a player carried over from an
        /// earlier level.
        /// </summary>
        public void AddHumanPlayer(int index, int gridX, int gridY, PlayerDefinition def)
        {
            HumanPlayer player = new HumanPlayer("../images/" + def.GetTankImage(), 1, 1);

            player.ServerID = -1;
            player.IsRemote = false;
            player.IsEnemy = false;
            player.CollisionPoints = new Point[6];
            player.CollisionPoints[0] = new Point(3, 2);
            player.CollisionPoints[1] = new Point(27, 2);
            player.CollisionPoints[2] = new Point(3, 30);
            player.CollisionPoints[3] = new Point(27, 30);
            player.CollisionPoints[4] = new Point(15, 0);
            player.CollisionPoints[5] = new Point(15, 32);
            player.Depth = 4;
            player.ShadowImage = "../images/tank_shadow_1.png";
            player.WeaponType = WeaponType.MachineGun;       
            ApplyShadow(player);

            ConfigureHumanPlayer(index, player, gridX, gridY, def);
        }

        /// <summary>
        /// The human player gets humanPlayer_CanCharacterMove, which tests collisions, in place of
        /// the CPU cell-based handler. Cleanup detaches these same seven handlers from
        /// _localPlayer. InitAtPosition runs last, after GridX, GridY and the rotation are set.
        /// </summary>
        private void ConfigureHumanPlayer(
            int index, 
            HumanPlayer player, 
            int gridX, 
            int gridY,
            PlayerDefinition def)
        {
            player.Index = index;
            player.GridX = gridX;
            player.GridY = gridY;
            player.Team = def.Team;
            player.Definition = def;
            player.MoveStart += new GameVisualEventHandler(player_MoveStart);
            player.MoveEnd += new GameVisualEventHandler(player_MoveEnd);
            player.CanCharacterMove += new GameVisualEventHandler(humanPlayer_CanCharacterMove);
            player.WeaponFire += new GameVisualEventHandler(player_WeaponFire);
            player.CharacterDied += new GameVisualEventHandler(player_CharacterDied);
            player.CharacterSelected += new GameVisualEventHandler(player_CharacterSelected);
            player.CharacterRespawn += new GameVisualEventHandler(player_CharacterRespawn);

            _players.Add(player);
            _objects.Children.Add(player);
            _activeInObjects.Add(player);
            _localPlayer = player;
            _selected.Add(player);

            SetPlayerRotation(player, index);
            player.InitAtPosition();
        }

        /// <summary>
        /// Sets the starting heading by slot: 1 is 135, 2 is 315 on level 1 and 225 elsewhere, 3 is
        /// 45 and 4 is 315. Any other index gets 0.
        /// </summary>
        private void SetPlayerRotation(Player player, int index)
        {
            double rotation = 0;

            switch (index)
            {
                case 1:
                    rotation = 135;
                    break;
                case 2:
                    if (_levelNo == 1)
                    {
                        rotation = 315;
                    }
                    else
                    {
                        rotation = 225;
                    }
                    break;
                case 3:
                    rotation = 45;
                    break;
                case 4:
                    rotation = 315;
                    break;
            }

            player.Rotation = rotation;
            player.UpdateLayout();
        }
        #endregion

        #region Player events
        /// <summary>
        /// Drops one 4 by 4 stroke under each of the first two transformed hit points, which
        /// MoveStart recalculates. Reversing backdates the tick by 20: at Ticks 1000 it is stored
        /// as 980, starts fading once Ticks passes 1005 and is removed once Ticks passes 1030,
        /// instead of 1025 and 1050.
        /// </summary>
        private void player_MoveEnd(object sender, GameVisualEventArgs e)
        {
            Player player = (Player)sender;
            int tick = Common.Ticks;

            if (ShowTracks)
            {
                if (player.Moving == Moving.Backward)
                {
                    tick = tick - 20;
                }

                Stroke s = new Stroke();
                s.StylusPoints.Add(new StylusPoint(player.x + player.TransformedPoints[0].X, player.y + player.TransformedPoints[0].Y));
                s.DrawingAttributes.Color = TrackColor;
                s.DrawingAttributes.Width = 4;
                s.DrawingAttributes.Height = 4;
                _tracks.Strokes.Add(s);
                _tankTrackTicks.Add(new TankTrack(tick, s));

                s = new Stroke();
                s.StylusPoints.Add(new StylusPoint(player.x + player.TransformedPoints[1].X, player.y + player.TransformedPoints[1].Y));
                s.DrawingAttributes.Color = TrackColor;
                s.DrawingAttributes.Width = 4;
                s.DrawingAttributes.Height = 4;
                _tracks.Strokes.Add(s);
                _tankTrackTicks.Add(new TankTrack(tick, s));
            }
        }

        /// <summary>
        /// Refreshes the rotated hit points before the move, so MoveEnd places tracks at the
        /// current heading.
        /// </summary>
        private void player_MoveStart(object sender, GameVisualEventArgs e)
        {
            Player player = (Player)sender;
            player.UpdateTransformedPoints();
        }

        /// <summary>
        /// Sums the pooled debris pieces across every image key.
        /// </summary>
        private int GetDebrisSpareCount()
        {
            int count = 0;

            foreach (KeyValuePair<string, List<Debris>> debris in _debrisSpares)
            {
                count = count + debris.Value.Count;
            }
            return count;
        }
        #endregion

        #region Update level
        /// <summary>
        /// Per-tick step. It returns at once when paused or when a battle is over. Otherwise it
        /// runs the battle spawn countdown, the level timer, track fading, the game-over countdown,
        /// then overlay visuals and object visuals.
        /// </summary>
        public void Update()
        {
            if (Paused)
            {
                return;
            }

            if (_gameOver && GameType == Components.GameType.Battle)
            {
                return;
            }

            int index;
            GameVisual visual;
            Bullet bullet;
            Color c;
            int alpha;

            if (GameType == Components.GameType.Battle) 
            {
                if (_nextSpawn > 0)
                {
                    _nextSpawn--;

                    if (_nextSpawn == 0)
                    {
                        SpawnBarrel();
                        // The spawn interval shrinks as players are added. With 4 players
                        // baseValue is 22, so the next barrel comes 22 to 43 ticks later. With 15
                        // players baseValue is 0, Random.Next(0) returns 0, _nextSpawn stays 0 and
                        // spawning stops.
                        int baseValue = 30 - (_players.Count * 2);
                        _nextSpawn = baseValue + Common.Random.Next(baseValue);
                    }
                }
            }

            if (Timer > 0)
            {
                Timer--;

                // Setting the countdown to 1 fires game over in this same call, because the
                // countdown below is decremented right after.
                if (Timer == 0)
                {
                    _gameOverTimer = 1;
                }
            }

            // Walks backwards, so RemoveAt does not shift entries still to be visited.
            index = _tankTrackTicks.Count - 1;

            while (index >= 0)
            {
                if (_tankTrackTicks[index].TickCreated < Common.Ticks - 50)
                {
                    _tracks.Strokes.Remove(_tankTrackTicks[index].Stroke);
                    _tankTrackTicks.RemoveAt(index);
                }
                else if (_tankTrackTicks[index].TickCreated < Common.Ticks - 25)
                {
                    // After 25 ticks a stroke loses one alpha step per tick until it is removed at
                    // 50 ticks, so it fades by at most about 25 of 255 before it disappears.
                    alpha = _tankTrackTicks[index].Stroke.DrawingAttributes.Color.A - 1;

                    if (alpha < 0)
                    {
                        alpha = 0;
                    }

                    c = Color.FromArgb((byte)alpha, _tankTrackTicks[index].Stroke.DrawingAttributes.Color.R, _tankTrackTicks[index].Stroke.DrawingAttributes.Color.G, _tankTrackTicks[index].Stroke.DrawingAttributes.Color.B);
                    _tankTrackTicks[index].Stroke.DrawingAttributes.Color = c;
                }

                index--;
            }

            if (_gameOverTimer > 0)
            {
                _gameOverTimer--;

                // Shooter mode reports _players[0] as winner, and PlayerWon is true only when that
                // player is human; with no players left nobody wins. Battle mode sorts by frags
                // and always sets PlayerWon, sending a null sender.
                if (_gameOverTimer == 0) // Show game over screen
                {
                    if (GameType == Components.GameType.Shooter)
                    {
                        if (_players.Count > 0)
                        {
                            PlayerWon = _players[0] is HumanPlayer;
                            GameOver(_players[0], EventArgs.Empty);
                        }
                        else
                        {
                            PlayerWon = false;
                            GameOver(null, EventArgs.Empty);
                        }
                    }
                    else
                    {
                        SortPlayers();
                        PlayerWon = true;

                        GameOver(null, EventArgs.Empty);
                    }

                    // Set after GameOver is raised, so handlers of that event still see _gameOver
                    // as false.
                    _gameOver = true;
                }
            }

            // Backwards, because an explosion or debris piece can remove itself from this list
            // during its own Update through exp_RemoveElement.
            index = _activeInOverlay.Count - 1;

            while (index >= 0)
            {
                _activeInOverlay[index].Update();
                index--;
            }

            // Backwards with a bounds check, because one Update can remove several entries, for
            // example a mine setting off others, leaving index past the end. LastUpdateFrame stops
            // a visual from being updated twice in one tick, including mines that
            // DetonateAdjacentMines has already marked.
            index = _activeInObjects.Count - 1;

            while (index >= 0)
            {
                if (index < _activeInObjects.Count)
                {
                    if (_activeInObjects[index].LastUpdateFrame != Common.Ticks)
                    {
                        visual = _activeInObjects[index];

                        // Only Shooter games reach this point after game over, and there the human
                        // tank is frozen while CPU tanks and bullets keep moving.
                        if (_gameOver && visual is HumanPlayer)
                        {
                            // Do nothing
                        }
                        else
                        {
                            visual.Update();

                            if (visual is Bullet)
                            {
                                bullet = (Bullet)visual;

                                // A mine flagged by a neighbouring blast explodes right after its
                                // own Update, in the next tick.
                                if (bullet.DestroyNextUpdate)
                                {
                                    DetonateMine(bullet, null);
                                }
                            }

                            visual.LastUpdateFrame = Common.Ticks;
                        }
                    }
                }

                index--;
            }
        }

        private void SortPlayers()
        {
            _players.Sort(SortPlayersByFragsDesc);
        }

        /// <summary>
        /// Compares b against a, so the player with the most frags sorts first.
        /// </summary>
        private int SortPlayersByFragsDesc(Player a, Player b)
        {
            return b.Frags.CompareTo(a.Frags);
        }
        #endregion

        #region Cleanup
        /// <summary>
        /// Empties both layers, the active lists and the pools, and detaches the local player's
        /// handlers. The grid is set to null, so Update and the event handlers must not run after
        /// this.
        /// </summary>
        public void Cleanup()
        {
            _objects.Children.Clear();
            _overlay.Children.Clear();
            _activeInOverlay.Clear();
            _activeInObjects.Clear();
            _pathFindingMap = null;
            _players.Clear();
            _selected.Clear();
            _campsites.Clear();

            if (_localPlayer != null)
            {
                _localPlayer.MoveStart -= new GameVisualEventHandler(player_MoveStart);
                _localPlayer.MoveEnd -= new GameVisualEventHandler(player_MoveEnd);
                _localPlayer.CanCharacterMove -= new GameVisualEventHandler(humanPlayer_CanCharacterMove);
                _localPlayer.WeaponFire -= new GameVisualEventHandler(player_WeaponFire);
                _localPlayer.CharacterDied -= new GameVisualEventHandler(player_CharacterDied);
                _localPlayer.CharacterSelected -= new GameVisualEventHandler(player_CharacterSelected);
                _localPlayer.CharacterRespawn -= new GameVisualEventHandler(player_CharacterRespawn);
                _localPlayer = null;
            }

            _explosionSpares[ExplosionType.Normal].Clear();
            _explosionSpares[ExplosionType.Bullet].Clear();

            _powerupSpares[PowerupType.Energy].Clear();
            _powerupSpares[PowerupType.Laser3].Clear();
            _powerupSpares[PowerupType.Mines].Clear();
            _powerupSpares[PowerupType.Plasma].Clear();
            _powerupSpares[PowerupType.Rocket].Clear();
            _powerupSpares[PowerupType.Shield].Clear();
            _powerupSpares[PowerupType.Speed].Clear();
            _powerupSpares[PowerupType.Wheel].Clear();

            _weaponSpares[WeaponType.Laser3].Clear();
            _weaponSpares[WeaponType.MachineGun].Clear();
            _weaponSpares[WeaponType.Mine].Clear();
            _weaponSpares[WeaponType.Plasma].Clear();
            _weaponSpares[WeaponType.Rocket].Clear();
        }
        #endregion

        #region Destroy element
        /// <summary>
        /// A destroyed barrel or box leaves the canvas and active list, its grid cell becomes
        /// Empty, and it explodes with debris. A hidden powerup appears at the same pixel position.
        /// When the hit came from a bullet, its owner gets a frag and the points, and the second
        /// explosion sound plays. A dirt mark is stamped last.
        /// </summary>
        private void destructable_Destroyed(object sender, GameVisualEventArgs e)
        {
            Destructable destructable = (Destructable)sender;
            
            _objects.Children.Remove(destructable);            
            _activeInObjects.Remove(destructable);

            _pathFindingMap.Grid[destructable.GridX, destructable.GridY] = CellContent.Empty();
            CreateBigExplosion(destructable, destructable.x, destructable.y, 1.5);

            if (destructable.Child != PowerupType.None)
            {
                Powerup powerup = CreatePowerup(destructable.Child);
                powerup.x = destructable.x;
                powerup.y = destructable.y;

                // A recycled powerup may still be in the active list; the check avoids adding it
                // twice and registers the Bonus cell only when it was added. The cell comes from
                // the powerup's own GridX and GridY after its x and y were set.
                if (!_activeInObjects.Contains(powerup))
                {
                    _activeInObjects.Add(powerup);
                    _pathFindingMap.Grid[powerup.GridX, powerup.GridY] = new CellContent(GridElement.Bonus, powerup);
                }
            }

            if (e.Source is Bullet)
            {
                Bullet bullet = (Bullet)e.Source;

                // Increase the owners frag count:
                bullet.Owner.EnemyDied();

                // Update the players score
                if (bullet.Owner != null)
                {
                    bullet.Owner.Score += destructable.Value;
                    BonusCollected(bullet.Owner, EventArgs.Empty);
                }

                PlaySound(SoundType.Explosion2, "exp2.mp3");
            }

            AddDirt(destructable);
        }

        /// <summary>
        /// Stamps a scorch mark into the background bitmap. A player leaves a 102 by 98 mark
        /// shifted 32 pixels up and left of its position; anything else leaves a 32 by 32 mark at
        /// its own position.
        /// </summary>
        private void AddDirt(Destructable destructable)
        {
            string image;
            double width, height;
            double x = destructable.x;
            double y = destructable.y;

            if (destructable is Player)
            {
                image = "dirt2_1";
                width = 102;
                height = 98;
                x = destructable.x - 32;
                y = destructable.y - 32;
            }
            else
            {
                image = "dirt_1";
                width = 32;
                height = 32;
            }

            BitmapImage background = new BitmapImage();
            background.CreateOptions = BitmapCreateOptions.None;
            using Stream dirtStream = Application.GetResourceStream(new Uri("SuperShootEmUp2;component/images/" + image + ".png", UriKind.Relative)).Stream;
            background.SetSource(dirtStream);
            WriteableBitmap dirt = new WriteableBitmap(background);
            _backgroundImage.Blit(new Rect(x, y, width, height), dirt, new Rect(0, 0, width, height));
        }
        #endregion

        #region Player died
        /// <summary>
        /// Every death gives a big explosion and a sound. In Battle mode the player stays in play:
        /// it prepares to respawn, its death count rises, half its pickups drop and a dirt mark is
        /// made. In Shooter mode it leaves _players and the canvas, and the end check below may
        /// start the countdown. A bullet kill credits the shooter, and BonusCollected is raised for
        /// the last remaining player.
        /// </summary>
        private void player_CharacterDied(object sender, GameVisualEventArgs e)
        {
            Player player = (Player)sender;

            CreateBigExplosion(player, player.x, player.y, 2.5);
            PlaySound(SoundType.Explosion1, "exp1.mp3");
              
            if (GameType == Components.GameType.Battle)
            {
                player.PrepareToRespawn();
                player.DiedCount++;

                DropPlayerBonuses(player);
                AddDirt(player);

                if (player is HumanPlayer)
                {
                    RegenerateBegin(this, EventArgs.Empty);
                }
            }
            else
            {
                if (!_gameOver)
                {
                    _players.Remove(player);

                    // Check the local player and make sure it exists, once it doesn't that means the game is over:
                    if (!_players.Contains(_localPlayer) || _players.Count == 1)
                    {
                        // For example, with three tanks including the local one, the first CPU
                        // death leaves two and nothing happens. The next death leaves one, or
                        // removes the local player, and game over follows 300 ticks later.
                        _gameOverTimer = 300;
                    }

                    // Drop bonuses:
                    DropPlayerBonuses(player);
                    AddDirt(player);
                }

                // Remove element from object list
                _objects.Children.Remove(player);                
                _activeInObjects.Remove(player);
            }

            // Remove element if killed or shot
            if (e.Source is Bullet)
            {
                Bullet bullet = (Bullet)e.Source;

                // Increase the owners frag count:
                bullet.Owner.EnemyDied();

                // update the players score:
                if (bullet.Owner != null)
                {
                    bullet.Owner.Score += player.Value;
                    bullet.Owner.Kills++;
                    BonusCollected(bullet.Owner, EventArgs.Empty);
                }
            }

            if (_players.Count > 0)
            {
                BonusCollected(_players[_players.Count - 1], EventArgs.Empty);
            }
        }

        /// <summary>
        /// Counts players whose Team equals the given name. An empty team name counts nobody.
        /// </summary>
        private int GetTeamPlayerCount(string team)
        {
            int count = 0;

            foreach (Player player in _players)
            {
                if (team.Length > 0 && player.Team == team)
                {
                    count++;
                }
            }

            return count;
        }

        private void DropPlayerBonuses(Player player)
        {
            // Drop Bonuses:
            int i;
            // Dropped bonuses land on random Empty cells near the player; a drop whose random cell
            // search fails is skipped.
            int gridX;
            int gridY;
            int rocketDrops = 0;
            int mineDrops = 0;
            int laser3Drops = 0;
            int plasmaDrops = 0;
            int divideBy = 0;

            // Shifting right by divideBy halves the speed, wheel, energy and shield counts in
            // Battle mode (5 becomes 2) and keeps them whole in Shooter mode.
            if (GameType == SuperShootEmUp.Components.GameType.Battle)
            {
                divideBy = 1;
            }

            // Ammunition pickups are turned into crates by integer division: every 10 rockets,
            // every 50 laser or plasma shots and every 3 mines make one drop. For example, 25
            // rocket pickups give 2 rocket drops.
            if (player.RocketPickups > 0)
            {
                rocketDrops = player.RocketPickups / 10;
            }

            if (player.Laser3Pickups > 0)
            {
                laser3Drops = player.Laser3Pickups / 50;
            }

            if (player.PlasmaPickups > 0)
            {
                plasmaDrops = player.PlasmaPickups / 50;
            }

            if (player.MinePickups > 0)
            {
                mineDrops = player.MinePickups / 3;
            }

            for (i = 0; i < player.SpeedPickups >> divideBy; i++)
            {
                GetRandomDropPosition(player, out gridX, out gridY);

                if (gridX >= 0 && gridY >= 0)
                {
                    DropBonus(PowerupType.Speed, gridX, gridY);
                }
            }

            for (i = 0; i < player.WheelPickups >> divideBy; i++)
            {
                GetRandomDropPosition(player, out gridX, out gridY);

                if (gridX >= 0 && gridY >= 0)
                {
                    DropBonus(PowerupType.Wheel, gridX, gridY);
                }
            }

            for (i = 0; i < player.EnergyPickups >> divideBy; i++)
            {
                GetRandomDropPosition(player, out gridX, out gridY);

                if (gridX >= 0 && gridY >= 0)
                {
                    DropBonus(PowerupType.Energy, gridX, gridY);
                }
            }

            for (i = 0; i < rocketDrops; i++)
            {
                GetRandomDropPosition(player, out gridX, out gridY);

                if (gridX >= 0 && gridY >= 0)
                {
                    DropBonus(PowerupType.Rocket, gridX, gridY);
                }
            }
            
            for (i = 0; i < player.ShieldPickups >> divideBy; i++)
            {
                GetRandomDropPosition(player, out gridX, out gridY);

                if (gridX >= 0 && gridY >= 0)
                {
                    DropBonus(PowerupType.Shield, gridX, gridY);
                }
            }

            for (i = 0; i < mineDrops; i++)
            {
                GetRandomDropPosition(player, out gridX, out gridY);

                if (gridX >= 0 && gridY >= 0)
                {
                    DropBonus(PowerupType.Mines, gridX, gridY);
                }
            }

            for (i = 0; i < laser3Drops; i++)
            {
                GetRandomDropPosition(player, out gridX, out gridY);

                if (gridX >= 0 && gridY >= 0)
                {
                    DropBonus(PowerupType.Laser3, gridX, gridY);
                }
            }

            for (i = 0; i < plasmaDrops; i++)
            {
                GetRandomDropPosition(player, out gridX, out gridY);

                if (gridX >= 0 && gridY >= 0)
                {
                    DropBonus(PowerupType.Plasma, gridX, gridY);
                }
            }
        }

        /// <summary>
        /// Re-plans any CPU tank whose current path passes through the cell that has just been
        /// filled. Path points are in pixels and are rounded to cells; a point at 3.4 cell widths
        /// counts as column 3. A tank with no enemy is left as it is. The inner loop stops at the
        /// first match.
        /// </summary>
        public void UnitSpawned(int gridX, int gridY)
        {
            int i;
            int x;
            int y;
            CpuPlayer player;

            // Refresh the path of cpu players whose path runs through the spawned cell:
            foreach (Player visual in _players)
            {
                if (visual is CpuPlayer)
                {
                    player = (CpuPlayer)visual;

                    for (i = 0; i < player.Path.Count; i++)
                    {
                        x = (int)Math.Round(player.Path[i].X / PathFindingMap.CellWidth);
                        y = (int)Math.Round(player.Path[i].Y / PathFindingMap.CellHeight);

                        if (gridX == x && gridY == y)
                        {
                            if (player.Enemy != null)
                            {
                                player.SetPath(_pathFindingMap.FindPath(player.GridX, player.GridY, player.Enemy.GridX, player.Enemy.GridY), false);
                            }
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Makes one attempt per call. A random cell is used only when IsCellEmpty accepts it and
        /// it lies outside the 7 by 7 square around the local player; otherwise nothing spawns, and
        /// Update still schedules the next attempt. Half the spawns are barrels and half are boxes.
        /// </summary>
        private void SpawnBarrel()
        {
            int gridX = Common.Random.Next(_pathFindingMap.Width);
            int gridY = Common.Random.Next(_pathFindingMap.Height);

            PowerupType pt;
            Barrel barrel;
            bool isBarrel = Common.Random.Next(2) == 0;

            if (IsCellEmpty(gridX, gridY))
            {
                // Prevent from spawning next to local player:
                int localPlayerGridX = _localPlayer.GridX;
                int localPlayerGridY = _localPlayer.GridY;

                // For example, with the local player at (10,5), any cell with x from 7 to 13 and y
                // from 2 to 8 is refused.
                if (gridX >= localPlayerGridX - 3 && gridX <= localPlayerGridX + 3
                    && gridY >= localPlayerGridY - 3 && gridY <= localPlayerGridY + 3)
                {
                    return;
                }

                if (isBarrel)
                {
                    barrel = new Barrel("../images/barrel", 1, 1);
                    barrel.Value = 150;
                    barrel.ShadowImage = "../images/barrel_shadow_1.png";                    
                }
                else
                {
                    barrel = new Barrel("../images/box", 1, 1);
                    barrel.Value = 100;
                    barrel.ShadowImage = "../images/box_shadow_1.png";
                }
                barrel.Destroyed += new GameVisualEventHandler(destructable_Destroyed);
                barrel.Depth = 6;
                barrel.GridX = gridX;
                barrel.GridY = gridY;
                barrel.UpdateZ();
                ApplyShadow(barrel);

                if (isBarrel)
                {
                    // Spawned barrels draw from Next(8), so 6 of the 8 values (0, 1, 3, 4, 5, 6)
                    // give a bonus, a higher rate than the 6 in 14 of barrels placed by the level
                    // data. Boxes keep the 2 in 7 rate.
                    int i = Common.Random.Next(8);

                    switch (i)
                    {
                        case 0:
                            pt = PowerupType.Speed;
                            break;
                        case 1:
                            pt = PowerupType.Wheel;
                            break;
                        case 3:
                            pt = PowerupType.Rocket;
                            break;
                        case 4:
                            pt = PowerupType.Mines;
                            break;
                        case 5:
                            pt = PowerupType.Laser3;
                            break;
                        case 6:
                            pt = PowerupType.Plasma;
                            break;
                        default:
                            pt = PowerupType.None;
                            break;
                    }
                }
                else
                {
                    switch (Common.Random.Next(7))
                    {
                        case 0:
                            pt = PowerupType.Shield;
                            break;
                        case 2:
                            pt = PowerupType.Energy;
                            break;
                        default:
                            pt = PowerupType.None;
                            break;
                    }
                }

                if (AllowedPowerups.Contains(pt))
                {
                    barrel.Child = pt;
                }
                else
                {
                    barrel.Child = PowerupType.None;
                }
                // FadeIn is set before the barrel goes on the canvas, so it starts invisible or
                // faint instead of popping in.
                barrel.FadeIn = 1;

                _objects.Children.Add(barrel);                
                _activeInObjects.Add(barrel);
                // Recorded as Object, which is not walkable, so new paths go around the barrel;
                // UnitSpawned then re-plans tanks whose existing path crosses it.
                _pathFindingMap.Set(gridX, gridY, new CellContent(GridElement.Object, barrel));

                UnitSpawned(gridX, gridY);
            }
        }

        private bool IsCellEmpty(int x, int y)
        {
            // The cell is free only when it is Empty and no player, alive or dead, stands on it.
            bool occupied = _pathFindingMap.Get(x, y).Type != GridElement.Empty;

            // Also check if another player is in the spot:
            if (!occupied)
            {
                foreach (Player player in _players)
                {
                    if (player.GridX == x && player.GridY == y)
                    {
                        occupied = true;
                        break;
                    }
                }
            }

            return !occupied;
        }

        /// <summary>
        /// Places a powerup only when the cell is still Empty. It is positioned by grid cell rather
        /// than by pixel, added to the active list and marked Bonus in the grid, so CPU paths may
        /// go through it.
        /// </summary>
        private void DropBonus(PowerupType type, int x, int y)
        {
            if (_pathFindingMap.Get(x, y).Type == GridElement.Empty)
            {
                Powerup bonus = CreatePowerup(type);
                bonus.GridX = x;
                bonus.GridY = y;
                bonus.UpdateZ();
                _activeInObjects.Add(bonus);                
                _pathFindingMap.Set(x, y, new CellContent(GridElement.Bonus, bonus));
            }
        }

        /// <summary>
        /// Up to five random tries in the square from 4 cells before to 3 cells after the player's
        /// cell. When every try fails, the fifth candidate is still returned, which may be negative
        /// or not Empty; callers skip negative values and DropBonus checks for Empty.
        /// </summary>
        private void GetRandomDropPosition(Player player, out int x, out int y)
        {
            int i = 0;
            x = -1;
            y = -1;

            while (i < 5)
            {
                x = player.GridX - 4 + Common.Random.Next(8);
                y = player.GridY - 4 + Common.Random.Next(8);

                if (_pathFindingMap.Get(x, y).Type == GridElement.Empty)
                {
                    break;
                }
                i++;
            }
        }
        #endregion

        #region CPU Player
        private void player_CharacterSelected(object sender, GameVisualEventArgs e)
        {
            // Whatever sender raised the event becomes the enemy of the first selected player,
            // which is the human tank.
            _selected[0].SetEnemy((Character)sender);
        }

        private void player_CheckExists(object sender, GameVisualEventArgs e)
        {
            CpuPlayer player = (CpuPlayer)sender;

            // Drops a CPU tank's enemy once that enemy has left the active list, for example after
            // it was destroyed, picked up or removed in Shooter mode.
            if (!_activeInObjects.Contains(player.Enemy))
            {
                player.Enemy = null;
            }
        }

        private void player_CanSeeTarget(object sender, GameVisualEventArgs e)
        {
            CpuPlayer player = (CpuPlayer)sender;
            Destructable destructable = (Destructable)e.Source;

            // Cancel carries the inverse of line of sight: true means the grid blocks the view
            // between the two cells, so the logged text reads true when the target cannot be seen.
            e.Cancel = !_pathFindingMap.TestLOS(player.GridX, player.GridY, destructable.GridX, destructable.GridY);
            Common.Debug("Can see target: " + e.Cancel.ToString());
        }

        /// <summary>
        /// Checks the first two steps of a CPU tank's path, which must hold at least one point. The
        /// step is refused when another living player stands on either cell, and a mine on the next
        /// cell also sets MineInWay. Pixels are converted to cells by truncation here, not by the
        /// rounding UnitSpawned uses.
        /// </summary>
        private void player_CheckCellIsEmpty(object sender, GameVisualEventArgs e)
        {
            CpuPlayer player = (CpuPlayer)sender;
            int gridX;
            int gridY;
            int nextGridX;
            int nextGridY;
            CellContent cont;

            gridX = (int)(player.Path[0].X / PathFindingMap.CellWidth);
            gridY = (int)(player.Path[0].Y / PathFindingMap.CellHeight);
            nextGridX = gridX;
            nextGridY = gridY;

            if (player.Path.Count > 1)
            {
                nextGridX = (int)(player.Path[1].X / PathFindingMap.CellWidth);
                nextGridY = (int)(player.Path[1].Y / PathFindingMap.CellHeight);
            }

            foreach (Player visual in _players)
            {
                if (!visual.IsDead)
                {
                    if (visual != player)
                    {                        
                        if ((visual.GridX == gridX && visual.GridY == gridY)
                            || (visual.GridX == nextGridX && visual.GridY == nextGridY))
                        {
                            e.Cancel = true;
                            break;
                        }
                    }
                }
            }

            if (!e.Cancel)
            {
                cont = _pathFindingMap.Get(nextGridX, nextGridY);

                if (cont.Type == GridElement.Mine)
                {
                    e.MineInWay = true;
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Gathers candidate targets: living players not on the tank's team, plus every
        /// Destructable that is not a player. Each one's GCost is overwritten with its distance
        /// from the tank, the list is sorted nearest first, and the tank picks from it.
        /// </summary>
        private void player_SelectEnemy(object sender, GameVisualEventArgs e)
        {
            CpuPlayer player = (CpuPlayer)sender;
            List<Destructable> targets = new List<Destructable>();

            foreach (GameVisual visual in _activeInObjects)
            {
                if (visual is Player && visual != player)
                {
                    Player target = (Player)visual;

                    if (!target.IsDead && !target.IsOnSameTeam(player))
                    {
                        Destructable dest = (Destructable)visual;
                        dest.GCost = Common.GetDistanceValue(player.GridX, player.GridY, dest.GridX, dest.GridY);

                        targets.Add(dest);
                    }
                }
                else if (visual is Destructable && visual != player)
                {
                    Destructable dest = (Destructable)visual;
                    dest.GCost = Common.GetDistanceValue(player.GridX, player.GridY, dest.GridX, dest.GridY);

                    targets.Add(dest);
                }
            }

            targets.Sort(SortDestructablesByDistanceAsc);
            player.SelectNextTarget(targets);
        }

        private int SortDestructablesByDistanceAsc(Destructable a, Destructable b)
        {
            return a.GCost.CompareTo(b.GCost);
        }

        private void player_SelectTarget(object sender, GameVisualEventArgs e)
        {
            CpuPlayer player = (CpuPlayer)sender;
            Destructable target = (e.Source as Destructable);

            if (target == null)
            {
                return;
            }

            int gridX;
            int gridY;

            // A powerup is driven onto directly. Any other target is approached to a cell at
            // Medium range chosen by the grid, and when no such cell exists gridX is negative and
            // the tank stops.
            if (e.Source is Powerup)
            {
                gridX = target.GridX;
                gridY = target.GridY;
            }
            else
            {
                _pathFindingMap.GetCellNearTarget(target.GridX, target.GridY, player.GridX, player.GridY, TargetMovePosition.Medium, out gridX, out gridY);
            }

            if (gridX >= 0)
            {
                Common.Debug("Calculating new path: " + player.Index.ToString());
                player.SetPath(_pathFindingMap.FindPath(player.GridX, player.GridY, gridX, gridY), false);
            }
            else
            {
                player.Stop();
            }
        }

        private bool CanLayMine(int x, int y)
        {
            CellContent cell = _pathFindingMap.Get(x, y);

            // A mine can be laid anywhere except on a cell that already holds a mine.
            return cell.Type != GridElement.Mine;
        }

        private void player_WeaponFire(object sender, GameVisualEventArgs e)
        {
            Player player = (Player)sender;

            // Laying a mine? Check if it's possible:
            if (player.WeaponType == WeaponType.Mine)
            {
                // Setting Cancel tells the player that no shot was fired, and returning here also
                // skips the score event and the sound.
                if (!CanLayMine(player.GridX, player.GridY))
                {
                    e.Cancel = true;
                    return;
                }
            }

            switch (player.WeaponType)
            {
                case WeaponType.Laser3:
                    // Laser3 fires three shots from the tank's centre: straight ahead, and along
                    // local directions (-0.25,-1) and (0.25,-1) with sprite rotations of 15
                    // degrees less and 15 degrees more. Every other weapon fires one shot straight
                    // ahead.
                    CreateWeaponFire(player, player.WeaponType, player.x + (player.Width * 0.5), player.y + (player.Height * 0.5), player.GetDirection(new Point(0, -1)), player.Rotation);
                    CreateWeaponFire(player, player.WeaponType, player.x + (player.Width * 0.5), player.y + (player.Height * 0.5), player.GetDirection(new Point(-.25, -1)), player.Rotation - 15);
                    CreateWeaponFire(player, player.WeaponType, player.x + (player.Width * 0.5), player.y + (player.Height * 0.5), player.GetDirection(new Point(.25, -1)), player.Rotation + 15);
                    break;
                default:
                    CreateWeaponFire(player, player.WeaponType, player.x + (player.Width * 0.5), player.y + (player.Height * 0.5), player.GetDirection(new Point(0, -1)), player.Rotation);
                    break;
            }
            
            // Update the players score if he is a human player
            if (player is HumanPlayer)
            {
                // Firing raises BonusCollected for the human player even though the score did not
                // change.
                BonusCollected(player, EventArgs.Empty);
            }

            switch (player.WeaponType)
            {
                case WeaponType.MachineGun:
                    PlaySound(SoundType.MachineGun, "bullet.mp3");
                    break;
                case WeaponType.Rocket:
                    PlaySound(SoundType.Rocket, "missile.mp3");
                    break;
                case WeaponType.Mine:
                    PlaySound(SoundType.Mine, "minedrop.mp3");
                    break;
                case WeaponType.Laser3:
                    PlaySound(SoundType.Laser, "laser.mp3");
                    break;
                case WeaponType.Plasma:
                    PlaySound(SoundType.Plasma, "plasma.mp3");
                    break;
            }
        }

        /// <summary>
        /// Takes a pooled bullet of this weapon type if there is one; otherwise it builds one with
        /// the weapon's speed, strength and size, a single hit point at its top centre and the
        /// CanElementMove handler, inserting it at the bottom of _objects so it draws under the
        /// other objects. It is then aimed, given an owner and an index, and added to the active
        /// list. Non-mine shots also record every static obstacle crossed by a 1000-pixel ray
        /// ahead, so later movement checks only need to test those.
        /// </summary>
        private Bullet CreateWeaponFire(Player player, WeaponType type, double x, double y, Point dir, double rotation)
        {
            Bullet bullet = null;
            Point p1;
            Point p2;

            if (_weaponSpares[type].Count > 0)
            {
                bullet = _weaponSpares[type][0];
                bullet.Recycle();                
                _weaponSpares[type].RemoveAt(0);
            }
            else
            {
                switch (type)
                {
                    case WeaponType.MachineGun:
                        bullet = new Bullet("../images/bullet", 1, 1);
                        bullet.Speed = new Point(8, 8);
                        bullet.Strength = 0.14;
                        bullet.Width = 4;
                        bullet.Height = 4;
                        break;
                    case WeaponType.Rocket:
                        bullet = new Rocket("../images/rocket", 1, 1);
                        bullet.Speed = new Point(6, 6);
                        bullet.Strength = 0.7;
                        bullet.Width = 30;
                        bullet.Height = 32;
                        break;
                    case WeaponType.Laser3:
                        bullet = new Rocket("../images/laser3", 1, 1);
                        bullet.Speed = new Point(8, 8);
                        bullet.Strength = 0.18;
                        bullet.Width = 30;
                        bullet.Height = 32;
                        break;
                    case WeaponType.Plasma:
                        bullet = new Rocket("../images/plasma", 1, 1);
                        bullet.Speed = new Point(7, 7);
                        bullet.Strength = 0.2;
                        bullet.Width = 30;
                        bullet.Height = 32;
                        break;
                    case WeaponType.Mine:
                        bullet = new Mine("../images/mine", 2, 30);
                        bullet.Speed = new Point();
                        bullet.Strength = 0.95;
                        bullet.Width = 30;
                        bullet.Height = 32;
                        ((Mine)bullet).Detonate += new EventHandler(mine_Detonate);
                        break;
                    case WeaponType.TankShell:
                        bullet = new Bullet("../images/shell", 1, 1);
                        bullet.Speed = new Point(5, 5);
                        bullet.Strength = 0.4;
                        break;
                }

                if (bullet != null)
                {
                    bullet.CollisionPoints = new Point[1];
                    bullet.CollisionPoints[0] = new Point(bullet.Width * 0.5, 0);
                    bullet.CanElementMove += new GameVisualEventHandler(visual_CanElementMove);
                    _objects.Children.Insert(0, bullet);
                    
                }
            }

            bullet.Type = type;

            if (type == WeaponType.Mine)
            {
                // A mine waits 120 ticks before it becomes active. The value is set on every use,
                // since a recycled mine also needs it.
                bullet.TicksTillActive = 120;
            }

            if (bullet != null)
            {
                // Machine-gun and tank-shell shots keep the centre position passed in; the switch
                // below moves rockets, lasers and plasma to the tank's top-left corner and snaps
                // mines to the tank's cell.
                bullet.Direction = dir;                
                bullet.Rotation = rotation;
                bullet.x = x;
                bullet.y = y;
                bullet.Owner = player;
                bullet.Index = _nextBulletIndex;
                _nextBulletIndex += 1;
                _activeInObjects.Add(bullet);                
                
                // Set positions:
                switch (type)
                {
                    case WeaponType.Rocket:
                        bullet.x = player.x;
                        bullet.y = player.y;
                        break;
                    case WeaponType.Laser3:
                        bullet.x = player.x;
                        bullet.y = player.y;
                        break;
                    case WeaponType.Plasma:
                        bullet.x = player.x;
                        bullet.y = player.y;
                        break;
                    case WeaponType.Mine:
                        bullet.GridX = player.GridX;
                        bullet.GridY = player.GridY;                        
                        // The mine is recorded in the grid, which blocks CPU paths, makes
                        // CanLayMine refuse a second mine there, and lets DetonateAdjacentMines
                        // find it.
                        _pathFindingMap.Set(bullet.GridX, bullet.GridY, new CellContent(GridElement.Mine, bullet));
                        break;
                }

                bullet.ItemsInPath = new List<Collidable>();
                bullet.UpdateTransformedPoints();

                if (type != WeaponType.Mine)
                {
                    p1 = new Point(bullet.x + bullet.TransformedPoints[0].X, bullet.y + bullet.TransformedPoints[0].Y);
                    // The ray ends 1000 direction lengths ahead. With Direction (0,-1) from
                    // (100,200) it reaches (100,-800). Players, powerups and other bullets are
                    // left out of the scan, so they are tested separately each tick.
                    p2 = new Point(p1.X + (bullet.Direction.X * 1000), p1.Y + (bullet.Direction.Y * 1000));

                    foreach (GameVisual visual in _activeInObjects)
                    {
                        if ((visual is Collidable)
                            && !(visual is Player)
                            && !(visual is Powerup)
                            && !(visual is Bullet)
                            && Common.SegmentIntersectRectangle(p1, p2, visual))
                        {
                            bullet.ItemsInPath.Add((Collidable)visual);
                        }
                    }
                }
            }
            
            return bullet;
        }

        /// <summary>
        /// Forwards the mine's own Detonate event into the shared detonation path, with no player
        /// hit.
        /// </summary>
        private void mine_Detonate(object sender, EventArgs e)
        {
            Mine mine = (Mine)sender;            
            DetonateMine(mine, null);            
        }

        /// <summary>
        /// Tests the segment from the bullet's front point to where it will be after this step
        /// (Direction multiplied by Speed). Leaving the field, striking a recorded obstacle or
        /// striking a player other than its owner ends the bullet: Cancel is set, the bullet goes
        /// back to its pool hidden, and a small explosion and hit sound follow. Mines skip the
        /// bounds and ray logic and go off when a living player's box overlaps their inner 24 by 24
        /// area.
        /// </summary>
        private void visual_CanElementMove(object sender, GameVisualEventArgs e)
        {
            Bullet bullet = (Bullet)sender;
            Point p1;
            Point p2;

            bullet.UpdateTransformedPoints();
            p1 = new Point(bullet.x + bullet.TransformedPoints[0].X, bullet.y + bullet.TransformedPoints[0].Y);
            p2 = new Point(p1.X + (bullet.Direction.X * bullet.Speed.X), p1.Y + (bullet.Direction.Y * bullet.Speed.Y));                                

            if (bullet.Type != WeaponType.Mine)
            {
                // The same 544 by 480 field that AddBorders frames. Mines are exempt since they do
                // not move.
                if (p1.X < 0 || p1.X > 544 || p1.Y < 0 || p1.Y > 480)
                {
                    e.Cancel = true;
                    _weaponSpares[bullet.Type].Add(bullet);                    
                    bullet.Visibility = Visibility.Collapsed;                    
                    _activeInObjects.Remove(bullet);

                    CreateExplosion(p1.X, p1.Y, 0, bullet.GetExplosionScale());
                    PlayBulletHitSound(bullet);

                    return;
                }
            }

            for (int index = bullet.ItemsInPath.Count - 1; index >= 0; index--)
            {
                // An obstacle that has since left the active list, such as a destroyed barrel, is
                // dropped from the list rather than tested.
                if (_activeInObjects.Contains(bullet.ItemsInPath[index]))
                {
                    if (Common.SegmentIntersectRectangle(p1, p2, bullet.ItemsInPath[index]))
                    {
                        e.Cancel = true;
                        _weaponSpares[bullet.Type].Add(bullet);                        
                        bullet.Visibility = Visibility.Collapsed;                        
                        _activeInObjects.Remove(bullet);
                        CreateExplosion(p1.X, p1.Y, 0, bullet.GetExplosionScale());
                        PlayBulletHitSound(bullet);

                        if (bullet.ItemsInPath[index] is Destructable)
                        {
                            ((Destructable)bullet.ItemsInPath[index]).Hit(bullet);
                        }

                        // Clearing the list means a pooled bullet starts its next shot with only
                        // the obstacles found then.
                        bullet.ItemsInPath.Clear();
                        break;
                    }
                }
                else
                {
                    bullet.ItemsInPath.RemoveAt(index);
                }
            }

            for (int index = _players.Count - 1; index >= 0; index--)
            {
                if (!_players[index].IsDead)
                {
                    if (bullet.Type == WeaponType.Mine)
                    {
                        // The test box is the mine's area inset by 4 pixels on each side. Any
                        // living player can trigger it, including the one who laid it.
                        if (Common.HitTest(_players[index], bullet.x + 4, bullet.y + 4, 24, 24))
                        {
                            e.Cancel = true;
                            DetonateMine(bullet, _players[index]);
                            break;
                        }
                    }
                    else if (_players[index] != bullet.Owner && Common.SegmentIntersectRectangle(p1, p2, _players[index]))
                    {
                        e.Cancel = true;
                        _weaponSpares[bullet.Type].Add(bullet);                        
                        bullet.Visibility = Visibility.Collapsed;                        
                        _activeInObjects.Remove(bullet);

                        // A teammate still absorbs the bullet and shows the explosion but takes no
                        // damage.
                        if (!_players[index].IsOnSameTeam(bullet.Owner))
                        {
                            _players[index].WeaponHit(bullet);
                        }

                        CreateExplosion(p1.X, p1.Y, 0, bullet.GetExplosionScale());
                        PlayBulletHitSound(bullet);

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Hides the mine, returns it to the pool and removes it from the active list, damages the
        /// player that triggered it if there is one, and makes a big explosion without debris. The
        /// grid cell is cleared before neighbours are flagged, so a chain does not come back to
        /// this mine.
        /// </summary>
        private void DetonateMine(Bullet mine, Player hit)
        {
            mine.Visibility = Visibility.Collapsed;
            _weaponSpares[mine.Type].Add(mine);            
            _activeInObjects.Remove(mine);

            if (hit != null)
            {
                hit.WeaponHit(mine);
            }

            // Create big explosion:
            CreateBigExplosion(null, mine.x, mine.y, 1);

            _pathFindingMap.Set(mine.GridX, mine.GridY, CellContent.Empty());
            DetonateAdjacentMines(mine.GridX, mine.GridY);
        }

        private void DetonateAdjacentMines(int x, int y)
        {
            List<CellContent> adjacent = _pathFindingMap.GetAdjacentCells(x, y, 1);
            Bullet mine;

            foreach (CellContent cell in adjacent)
            {
                if (cell.Type == GridElement.Mine)
                {
                    // Adjacent mines are only flagged here, and marked as updated in this tick so
                    // that one still ahead in Update's loop waits too. They explode on the next
                    // update, so a chain spreads one ring per tick.
                    mine = (Bullet)cell.Content;
                    mine.DestroyNextUpdate = true;
                    mine.LastUpdateFrame = Common.Ticks;
                }
            }
        }

        /// <summary>
        /// Only rocket hits make a sound; other weapons end silently.
        /// </summary>
        private void PlayBulletHitSound(Bullet bullet)
        {
            switch (bullet.Type)
            {
                case WeaponType.Rocket:
                    PlaySound(SoundType.Hit, "hit.mp3");
                    break;
            }
        }

        /// <summary>
        /// Makes four explosions around (x, y), one per diagonal, each 10 to 14 pixels off on both
        /// axes and each delayed 0 to 14 ticks. Debris is added only when a destructable is passed
        /// in.
        /// </summary>
        private void CreateBigExplosion(Destructable destructable, double x, double y, double scale)
        {
            Random r = Common.Random;

            if (destructable != null)
            {
                CreateDebris(destructable, x, y);
            }

            CreateExplosion(x - (10 + r.Next(5)), y - (10 + r.Next(5)), r.Next(15), scale);
            CreateExplosion(x + (10 + r.Next(5)), y - (10 + r.Next(5)), r.Next(15), scale);
            CreateExplosion(x - (10 + r.Next(5)), y + (10 + r.Next(5)), r.Next(15), scale);
            CreateExplosion(x + (10 + r.Next(5)), y + (10 + r.Next(5)), r.Next(15), scale);
        }

        /// <summary>
        /// Throws 3 to 5 pieces for a barrel or box and 6 to 8 for a player; any other destructable
        /// gets none. A player's first piece uses image 1 and the rest use 2 or 3; barrels and
        /// boxes use 1 to 3. Names follow the source image, for example its name plus "_1_exp2".
        /// </summary>
        private void CreateDebris(Destructable destructable, double x, double y)
        {
            int count = 3 + Common.Random.Next(3);
            int type;

            if (destructable is Player)
            {
                count = count + 3;
            }
            else if (destructable is Barrel)
            {
                // Do nothing here;
            }
            else
            {
                return;
            }

            for (int i = 0; i < count; i++)
            {
                if (destructable is Player)
                {
                    if (i == 0)
                    {
                        type = 1;
                    }
                    else
                    {
                        type = Common.Random.Next(2) + 2;
                    }
                }
                else
                {
                    type = Common.Random.Next(3) + 1;
                }

                CreateDebrisElement(destructable.OriginalImageString + "_1_exp" + type.ToString(), x, y);
            }
        }

        /// <summary>
        /// The pool key is the image name without its first ten characters, so
        /// "../images/barrel_1_exp2" is keyed as "barrel_1_exp2". Each piece gets an x offset from
        /// -5 to -1, a spin from -10 to 10, a direction with components from -1 to 1 and a speed
        /// from 0 to 10 on each axis.
        /// </summary>
        private void CreateDebrisElement(string image, double x, double y)
        {
            Debris debris;
            string key = image.Substring(10);

            if (!_debrisSpares.ContainsKey(key))
            {
                _debrisSpares.Add(key, new List<Debris>());
            }

            if (_debrisSpares[key].Count > 0)
            {
                debris = _debrisSpares[key][0];
                debris.Recycle();
                _debrisSpares[key].RemoveAt(0);
            }
            else
            {
                debris = new Debris(image, 1, 1);
                debris.Key = key;
                debris.RemoveElement += new GameVisualEventHandler(exp_RemoveElement);
                _overlay.Children.Add(debris);
            }

            debris.x = x + (Common.Random.Next(5) - 5);
            debris.y = y;
            debris.RotationSpeed = (Common.Random.NextDouble() * 20) - 10;
            debris.Direction = new Point(Common.Random.NextDouble() * 2 - 1, Common.Random.NextDouble() * 2 - 1);
            debris.Speed = new Point(Common.Random.NextDouble() * 10, Common.Random.NextDouble() * 10);
            _activeInOverlay.Add(debris);
        }

        /// <summary>
        /// A scale of exactly 0.3 selects the small bullet style: image exp2, 3 frames, half
        /// opacity, an offset of 8 and the scale reset to 1. Other scales use exp with 2 frames and
        /// an offset of 32. The two styles have separate pools, so a recycled explosion is always
        /// of the style asked for. The offset centres the picture on (x, y).
        /// </summary>
        private Explosion CreateExplosion(double x, double y, int wait, double scale)
        {
            Explosion exp;
            string image = "exp";
            int halfSize = 16;
            int xyOffset = 32;
            double opacity = 1;
            ExplosionType type = ExplosionType.Normal;

            // Bullet explosion:
            if (_explosionSpares[ExplosionType.Bullet].Count > 0 && scale == 0.3)
            {
                exp = _explosionSpares[ExplosionType.Bullet][0];
                exp.Recycle();
                _explosionSpares[ExplosionType.Bullet].RemoveAt(0);

                if (scale == 0.3)
                {
                    image = "exp2";
                    halfSize = 4;
                    xyOffset = 8;
                    scale = 1;
                    opacity = .5;
                    type = ExplosionType.Bullet;
                }
            }
            else if (_explosionSpares[ExplosionType.Normal].Count > 0 && scale != 0.3)
            {
                exp = _explosionSpares[ExplosionType.Normal][0];
                exp.Recycle();
                _explosionSpares[ExplosionType.Normal].RemoveAt(0);
            }
            else
            {
                int totalFrames = 2;

                if (scale == 0.3)
                {
                    image = "exp2";
                    halfSize = 4;
                    xyOffset = 8;
                    scale = 1;
                    opacity = .5;
                    type = ExplosionType.Bullet;
                    totalFrames = 3;
                }

                exp = new Explosion("../images/" + image, halfSize, totalFrames);
                exp.RemoveElement += new GameVisualEventHandler(exp_RemoveElement);
                exp.Type = type;
                _overlay.Children.Add(exp);
            }

            exp.Opacity = opacity;
            exp.ScaleTransform.ScaleX = scale;
            exp.ScaleTransform.ScaleY = scale;
            _activeInOverlay.Add(exp);            
            exp.x = x - xyOffset;
            exp.y = y - xyOffset;
            exp.Wait = wait;
            return exp;            
        }

        /// <summary>
        /// When an overlay visual ends, explosions and debris are hidden and returned to their
        /// pools but stay on the canvas; any other visual is removed from the canvas. In every case
        /// it leaves the active overlay list, which is why Update walks that list backwards.
        /// </summary>
        private void exp_RemoveElement(object sender, GameVisualEventArgs e)
        {
            GameVisual visual = (GameVisual)sender;

            if (sender is Explosion)
            {
                Explosion exp = (Explosion)sender;
                _explosionSpares[exp.Type].Add(exp);
                exp.Visibility = Visibility.Collapsed;
            }
            else if (sender is Debris)
            {
                Debris debris = (Debris)sender;
                _debrisSpares[debris.Key].Add(debris);
                debris.Visibility = Visibility.Collapsed;
            }
            else
            {
                _overlay.Children.Remove(visual);
            }

            _activeInOverlay.Remove(visual);
        }
        #endregion

        #region Human player
        /// <summary>
        /// CPU movement check. It never blocks a move; it only collects a powerup when the tank's
        /// own cell is a Bonus cell. The powerup is pooled, its cell cleared, and any other player
        /// chasing it loses it as enemy. Unlike the human version it adds no score.
        /// </summary>
        private void player_CanCharacterMove(object sender, GameVisualEventArgs e)
        {
            Player player = (Player)sender;
            CellContent cell = _pathFindingMap.Get(player.GridX, player.GridY);

            if (cell.Type == GridElement.Bonus)
            {
                Powerup powerup = cell.Content as Powerup;

                // Pick up bonus:
                if (player.PickUp(powerup))
                {
                    PlayPowerupSound(powerup);
                    _powerupSpares[powerup.Type].Add(powerup);
                    powerup.Visibility = Visibility.Collapsed;                    
                    _activeInObjects.Remove(powerup);
                    _pathFindingMap.Grid[powerup.GridX, powerup.GridY] = CellContent.Empty();

                    // Remove enemy if enemy is bonus (to prevent stepping back to get it)
                    foreach (Player target in _players)
                    {
                        if (target.Enemy == powerup && player != target)
                        {
                            target.SetEnemy(null);
                        }
                    }
                }
            }
        }

        private void humanPlayer_CanCharacterMove(object sender, GameVisualEventArgs e)
        {
            Player player = (Player)sender;
            Powerup powerup;
            int result = -1;

            // The collision list is built once and kept in the event args: contents of the
            // neighbouring cells other than mines, every living CPU tank, and the frame borders.
            // When the same args are raised again, the cached list is reused.
            if (e.Collidables == null)
            {
                e.Collidables = new List<Collidable>();
                List<CellContent> adjacent = _pathFindingMap.GetAdjacentCells(player.GridX, player.GridY, 1);

                foreach (CellContent cell in adjacent)
                {
                    if (cell.Type != GridElement.Mine && cell.Content != null)
                    {
                        e.Collidables.Add((Collidable)cell.Content);
                    }
                }

                foreach (Player cpu in _players)
                {
                    if (cpu is CpuPlayer && !cpu.IsDead)
                    {
                        e.Collidables.Add(cpu);
                    }
                }

                e.Collidables.AddRange(_borders);
            }

            foreach (Collidable visual in e.Collidables)
            {
                // Forward and backward moves pass different arguments to HitTest. A result of zero
                // or more means the tank would touch this collidable.
                switch (player.Moving)
                {
                    case Moving.Forward:
                        result = player.HitTest(visual, 0, 2);
                        break;
                    case Moving.Backward:
                        result = player.HitTest(visual, 2, 2);
                        break;
                }

                if (result >= 0)
                {
                    // Only the first touched item matters. A powerup is collected and the move
                    // goes on; if PickUp refuses it, checking stops without blocking. Anything
                    // else cancels the move.
                    if (visual is Powerup)
                    {
                        // Collect bonus:
                        powerup = (Powerup)visual;                        
                        
                        if (!player.PickUp(powerup))
                        {
                            break;
                        }
                        
                        PlayPowerupSound(powerup);
                        _pathFindingMap.Grid[powerup.GridX, powerup.GridY] = CellContent.Empty();
                        // Removing from the list being enumerated is followed by break below, so
                        // the loop ends before it would continue over the changed list.
                        e.Collidables.Remove(powerup);
                        _powerupSpares[powerup.Type].Add(powerup);
                        powerup.Visibility = Visibility.Collapsed;                        
                        _activeInObjects.Remove(powerup);
                        
                        player.Score += powerup.Value;

                        // Update the players score if he is a human player
                        if (player is HumanPlayer)
                        {
                            BonusCollected(player, EventArgs.Empty);
                        }

                        // Remove enemy if enemy is bonus (to prevent stepping back to get it)
                        foreach (Player target in _players)
                        {
                            if (target.Enemy == visual && player != target && !target.IsDead)
                            {
                                target.SetEnemy(null);
                            }
                        }

                        break;
                    }
                    else
                    {
                        e.Cancel = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Every pickup sound shares the Bonus counter, so at most four pickup sounds of any kind
        /// play at once. Several types reuse the same file.
        /// </summary>
        private void PlayPowerupSound(Powerup powerup)
        {
            switch (powerup.Type)
            {
                case PowerupType.Energy:
                    PlaySound(SoundType.Bonus, "wheel.mp3");
                    break;
                case PowerupType.Rocket:
                    PlaySound(SoundType.Bonus, "missilepickup.mp3");
                    break;
                case PowerupType.Shield:
                    PlaySound(SoundType.Bonus, "shield.mp3");
                    break;
                case PowerupType.Speed:
                    PlaySound(SoundType.Bonus, "speed.mp3");
                    break;
                case PowerupType.Wheel:
                    PlaySound(SoundType.Bonus, "wheel.mp3");
                    break;
                case PowerupType.Mines:
                    PlaySound(SoundType.Bonus, "wheel.mp3");
                    break;
                case PowerupType.Laser3:
                    PlaySound(SoundType.Bonus, "wheel.mp3");
                    break;
                case PowerupType.Plasma:
                    PlaySound(SoundType.Bonus, "wheel.mp3");
                    break;
            }
        }
        #endregion

        #region Keyboard
        /// <summary>
        /// Keys go to the local player only while the game is running and that player is alive;
        /// NumPad9 also toggles the frame-rate display.
        /// </summary>
        public void MainPage_KeyDown(object sender, KeyEventArgs e)
        {
            if (!_gameOver && !_localPlayer.IsDead)
            {
                _localPlayer.KeyDown(e.Key);

                if (e.Key == Key.NumPad9)
                {
                    Common.ShowFPS = !Common.ShowFPS;
                }
            }
        }

        /// <summary>
        /// Key releases follow the same rule as presses, so a key released while dead or after game
        /// over does not reach the player.
        /// </summary>
        public void MainPage_KeyUp(object sender, KeyEventArgs e)
        {
            if (!_gameOver && !_localPlayer.IsDead)
            {
                _localPlayer.KeyUp(e.Key);
            }
        }
        #endregion

        #region Debugging
        /// <summary>
        /// Debugging aid that clears the testing layer and adds one point image per entry in the
        /// list.
        /// </summary>
        private void DrawPoints(List<Point> points)
        {
            _testing.Children.Clear();
            Image point;

            foreach (Point p in points)
            {
                point = new Image() { Source = new BitmapImage(new Uri("../images/point.png", UriKind.Relative)), Stretch = Stretch.None };

                _testing.Children.Add(point);
            }
        }

        /// <summary>
        /// Debugging aid that marks each point of a CPU tank's path with a translucent cyan 32 by
        /// 32 square on the testing layer.
        /// </summary>
        private void DrawTarget(CpuPlayer player)
        {
            _testing.Children.Clear();
            Rectangle r;

            foreach (Point p in player.Path)
            {
                r = new Rectangle() { Fill = new SolidColorBrush(Color.FromArgb(64, 0, 255, 255)), Width = 32, Height = 32 };

                Canvas.SetLeft(r, p.X);
                Canvas.SetTop(r, p.Y);
                _testing.Children.Add(r);
            }
        }

        /// <summary>
        /// Debugging aid that draws a 16 by 20 panel of 32-pixel squares at half opacity: Empty
        /// cells green, Object cells red, and Mine and every other type black.
        /// </summary>
        private void ShowPathFindingMap(PathFindingMap map)
        {
            _pathFinding.Children.Clear();
            _pathFinding.Opacity = 0.5;
            Rectangle r;
            StackPanel row;
            Color color;

            for (int y = 0; y < 16; y++)                
            {
                row = new StackPanel();
                row.Orientation = Orientation.Horizontal;
                _pathFinding.Children.Add(row);

                for (int x = 0; x < 20; x++)
                {
                    switch (map.Grid[y, x].Type)
                    {
                        case GridElement.Empty:
                            color = Colors.Green;
                            break;
                        case GridElement.Object:
                            color = Colors.Red;
                            break;
                        case GridElement.Mine:
                            color = Colors.Black;
                            break;
                        default:
                            color = Colors.Black;
                            break;
                    }

                    r = new Rectangle() { Width = 32, Height = 32, Fill = new SolidColorBrush(color) };
                    row.Children.Add(r);
                }                
            }
        }        
        #endregion

        #region Common
        /// <summary>
        /// Reads a public property by name through reflection. When the name does not exist, info
        /// is null and GetValue throws a NullReferenceException.
        /// </summary>
        private object GetProperty(object obj, string propertyName)
        {
            PropertyInfo info = obj.GetType().GetProperty(propertyName);

            return info.GetValue(obj, null);
        }
        #endregion
    }
}
