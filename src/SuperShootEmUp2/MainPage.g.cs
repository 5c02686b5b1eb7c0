// Generated half of MainPage: the named elements of MainPage.xaml and the method that builds them.

namespace SuperShootEmUp2
{
    public partial class MainPage : System.Windows.Controls.UserControl
    {
        #region UserControl fields

        internal System.Windows.Media.Animation.Storyboard GameFadeIn;
        internal System.Windows.Media.Animation.Storyboard GameFadeOut;
        internal System.Windows.Media.Animation.Storyboard LevelNoFadeOut;
        internal System.Windows.Media.Animation.Storyboard RegenerateFadeOut;
        internal System.Windows.Media.Animation.Storyboard WinFadeIn;
        internal System.Windows.Media.Animation.Storyboard LooseFadeIn;
        internal System.Windows.Media.Animation.Storyboard GameOverFadeIn;
        internal System.Windows.Media.Animation.Storyboard GameOverFadeOut;
        internal System.Windows.Controls.Canvas LayoutRoot;
        internal System.Windows.Controls.Canvas Front;
        internal System.Windows.Controls.TextBlock userLogin;
        internal System.Windows.Controls.Button startGame;
        internal System.Windows.Controls.Button optionsButton;
        internal System.Windows.Controls.Button helpButton;
        internal System.Windows.Controls.HyperlinkButton moreGames;
        internal System.Windows.Controls.StackPanel levelSelect;
        internal System.Windows.Controls.Button arcadeStart;
        internal System.Windows.Controls.Button battleStart;
        internal System.Windows.Controls.Grid highscoresTableContainer;
        internal System.Windows.Controls.Canvas GameRoot;
        internal System.Windows.Controls.StackPanel scorePanel;
        internal System.Windows.Controls.TextBlock MyScore;
        internal System.Windows.Controls.StackPanel killsPanel;
        internal System.Windows.Controls.TextBlock MyKills;
        internal System.Windows.Controls.TextBlock MyTime;
        internal System.Windows.Controls.StackPanel generalWeaponPanel;
        internal System.Windows.Controls.Image weaponCount;
        internal System.Windows.Controls.TextBlock RocketBonuses;
        internal System.Windows.Controls.TextBlock SpeedBonuses;
        internal System.Windows.Controls.TextBlock WheelBonuses;
        internal System.Windows.Controls.TextBlock ShieldBonuses;
        internal System.Windows.Controls.Button pauseButton;
        internal System.Windows.Controls.Button quitButton;
        internal System.Windows.Controls.TextBlock fps;
        internal System.Windows.Controls.StackPanel getReady;
        internal System.Windows.Controls.TextBlock levelText;
        internal System.Windows.Controls.TextBlock regenerate;
        internal System.Windows.Controls.Canvas gameOver;
        internal System.Windows.Controls.TextBlock gameoverLogo;
        internal System.Windows.Controls.TextBlock win;
        internal System.Windows.Controls.TextBlock loose;
        internal System.Windows.Controls.Grid battleTable;
        internal System.Windows.Controls.Button gameoverButton;
        internal System.Windows.Controls.StackPanel youHaveAHighScore;
        internal System.Windows.Controls.TextBlock yourHighScore;
        internal System.Windows.Controls.Button highscoreSubmitButton;
        internal Liquid.Dialog optionsDialog;
        internal System.Windows.Controls.CheckBox ElementMusicOption;
        internal System.Windows.Controls.CheckBox ElementSFXOption;
        internal Liquid.Dialog helpDialog;
        internal Liquid.Dialog battleDialog;
        internal System.Windows.Controls.ComboBox mapSelect;
        internal System.Windows.Controls.ComboBox timeSelect;
        internal System.Windows.Controls.CheckBox powerEnableSpeed;
        internal System.Windows.Controls.CheckBox powerEnableEnergy;
        internal System.Windows.Controls.CheckBox powerEnableWheel;
        internal System.Windows.Controls.CheckBox powerEnableShield;
        internal System.Windows.Controls.CheckBox powerEnableRocket;
        internal System.Windows.Controls.CheckBox powerEnableLasers;
        internal System.Windows.Controls.CheckBox powerEnablePlasma;
        internal System.Windows.Controls.CheckBox powerEnableMines;
        internal System.Windows.Controls.TextBox p1Name;
        internal SuperShootEmUp2.TeamSelector p1Team;
        internal System.Windows.Controls.TextBox p2Name;
        internal SuperShootEmUp2.TeamSelector p2Team;
        internal System.Windows.Controls.CheckBox p3Checkbox;
        internal System.Windows.Controls.TextBox p3Name;
        internal SuperShootEmUp2.TeamSelector p3Team;
        internal System.Windows.Controls.CheckBox p4Checkbox;
        internal System.Windows.Controls.TextBox p4Name;
        internal SuperShootEmUp2.TeamSelector p4Team;
        internal System.Windows.Controls.CheckBox p5Checkbox;
        internal System.Windows.Controls.TextBox p5Name;
        internal SuperShootEmUp2.TeamSelector p5Team;
        internal System.Windows.Controls.CheckBox p6Checkbox;
        internal System.Windows.Controls.TextBox p6Name;
        internal SuperShootEmUp2.TeamSelector p6Team;
        internal System.Windows.Controls.CheckBox p7Checkbox;
        internal System.Windows.Controls.TextBox p7Name;
        internal SuperShootEmUp2.TeamSelector p7Team;
        internal System.Windows.Controls.CheckBox p8Checkbox;
        internal System.Windows.Controls.TextBox p8Name;
        internal SuperShootEmUp2.TeamSelector p8Team;
        internal System.Windows.Controls.MediaElement ElementGameMusic;
        internal System.Windows.Controls.MediaElement ElementFrontMusic;
        internal System.Windows.Controls.Canvas ElementSounds;

        private bool _contentLoaded;

        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            System.Windows.Application.LoadComponent(this, new System.Uri("/SuperShootEmUp2;component/MainPage.xaml", System.UriKind.Relative));
            this.GameFadeIn = ((System.Windows.Media.Animation.Storyboard)(this.FindName("GameFadeIn")));
            this.GameFadeOut = ((System.Windows.Media.Animation.Storyboard)(this.FindName("GameFadeOut")));
            this.LevelNoFadeOut = ((System.Windows.Media.Animation.Storyboard)(this.FindName("LevelNoFadeOut")));
            this.RegenerateFadeOut = ((System.Windows.Media.Animation.Storyboard)(this.FindName("RegenerateFadeOut")));
            this.WinFadeIn = ((System.Windows.Media.Animation.Storyboard)(this.FindName("WinFadeIn")));
            this.LooseFadeIn = ((System.Windows.Media.Animation.Storyboard)(this.FindName("LooseFadeIn")));
            this.GameOverFadeIn = ((System.Windows.Media.Animation.Storyboard)(this.FindName("GameOverFadeIn")));
            this.GameOverFadeOut = ((System.Windows.Media.Animation.Storyboard)(this.FindName("GameOverFadeOut")));
            this.LayoutRoot = ((System.Windows.Controls.Canvas)(this.FindName("LayoutRoot")));
            this.Front = ((System.Windows.Controls.Canvas)(this.FindName("Front")));
            this.userLogin = ((System.Windows.Controls.TextBlock)(this.FindName("userLogin")));
            this.startGame = ((System.Windows.Controls.Button)(this.FindName("startGame")));
            this.optionsButton = ((System.Windows.Controls.Button)(this.FindName("optionsButton")));
            this.helpButton = ((System.Windows.Controls.Button)(this.FindName("helpButton")));
            this.moreGames = ((System.Windows.Controls.HyperlinkButton)(this.FindName("moreGames")));
            this.levelSelect = ((System.Windows.Controls.StackPanel)(this.FindName("levelSelect")));
            this.arcadeStart = ((System.Windows.Controls.Button)(this.FindName("arcadeStart")));
            this.battleStart = ((System.Windows.Controls.Button)(this.FindName("battleStart")));
            this.highscoresTableContainer = ((System.Windows.Controls.Grid)(this.FindName("highscoresTableContainer")));
            this.GameRoot = ((System.Windows.Controls.Canvas)(this.FindName("GameRoot")));
            this.scorePanel = ((System.Windows.Controls.StackPanel)(this.FindName("scorePanel")));
            this.MyScore = ((System.Windows.Controls.TextBlock)(this.FindName("MyScore")));
            this.killsPanel = ((System.Windows.Controls.StackPanel)(this.FindName("killsPanel")));
            this.MyKills = ((System.Windows.Controls.TextBlock)(this.FindName("MyKills")));
            this.MyTime = ((System.Windows.Controls.TextBlock)(this.FindName("MyTime")));
            this.generalWeaponPanel = ((System.Windows.Controls.StackPanel)(this.FindName("generalWeaponPanel")));
            this.weaponCount = ((System.Windows.Controls.Image)(this.FindName("weaponCount")));
            this.RocketBonuses = ((System.Windows.Controls.TextBlock)(this.FindName("RocketBonuses")));
            this.SpeedBonuses = ((System.Windows.Controls.TextBlock)(this.FindName("SpeedBonuses")));
            this.WheelBonuses = ((System.Windows.Controls.TextBlock)(this.FindName("WheelBonuses")));
            this.ShieldBonuses = ((System.Windows.Controls.TextBlock)(this.FindName("ShieldBonuses")));
            this.pauseButton = ((System.Windows.Controls.Button)(this.FindName("pauseButton")));
            this.quitButton = ((System.Windows.Controls.Button)(this.FindName("quitButton")));
            this.fps = ((System.Windows.Controls.TextBlock)(this.FindName("fps")));
            this.getReady = ((System.Windows.Controls.StackPanel)(this.FindName("getReady")));
            this.levelText = ((System.Windows.Controls.TextBlock)(this.FindName("levelText")));
            this.regenerate = ((System.Windows.Controls.TextBlock)(this.FindName("regenerate")));
            this.gameOver = ((System.Windows.Controls.Canvas)(this.FindName("gameOver")));
            this.gameoverLogo = ((System.Windows.Controls.TextBlock)(this.FindName("gameoverLogo")));
            this.win = ((System.Windows.Controls.TextBlock)(this.FindName("win")));
            this.loose = ((System.Windows.Controls.TextBlock)(this.FindName("loose")));
            this.battleTable = ((System.Windows.Controls.Grid)(this.FindName("battleTable")));
            this.gameoverButton = ((System.Windows.Controls.Button)(this.FindName("gameoverButton")));
            this.youHaveAHighScore = ((System.Windows.Controls.StackPanel)(this.FindName("youHaveAHighScore")));
            this.yourHighScore = ((System.Windows.Controls.TextBlock)(this.FindName("yourHighScore")));
            this.highscoreSubmitButton = ((System.Windows.Controls.Button)(this.FindName("highscoreSubmitButton")));
            this.optionsDialog = ((Liquid.Dialog)(this.FindName("optionsDialog")));
            this.ElementMusicOption = ((System.Windows.Controls.CheckBox)(this.FindName("ElementMusicOption")));
            this.ElementSFXOption = ((System.Windows.Controls.CheckBox)(this.FindName("ElementSFXOption")));
            this.helpDialog = ((Liquid.Dialog)(this.FindName("helpDialog")));
            this.battleDialog = ((Liquid.Dialog)(this.FindName("battleDialog")));
            this.mapSelect = ((System.Windows.Controls.ComboBox)(this.FindName("mapSelect")));
            this.timeSelect = ((System.Windows.Controls.ComboBox)(this.FindName("timeSelect")));
            this.powerEnableSpeed = ((System.Windows.Controls.CheckBox)(this.FindName("powerEnableSpeed")));
            this.powerEnableEnergy = ((System.Windows.Controls.CheckBox)(this.FindName("powerEnableEnergy")));
            this.powerEnableWheel = ((System.Windows.Controls.CheckBox)(this.FindName("powerEnableWheel")));
            this.powerEnableShield = ((System.Windows.Controls.CheckBox)(this.FindName("powerEnableShield")));
            this.powerEnableRocket = ((System.Windows.Controls.CheckBox)(this.FindName("powerEnableRocket")));
            this.powerEnableLasers = ((System.Windows.Controls.CheckBox)(this.FindName("powerEnableLasers")));
            this.powerEnablePlasma = ((System.Windows.Controls.CheckBox)(this.FindName("powerEnablePlasma")));
            this.powerEnableMines = ((System.Windows.Controls.CheckBox)(this.FindName("powerEnableMines")));
            this.p1Name = ((System.Windows.Controls.TextBox)(this.FindName("p1Name")));
            this.p1Team = ((SuperShootEmUp2.TeamSelector)(this.FindName("p1Team")));
            this.p2Name = ((System.Windows.Controls.TextBox)(this.FindName("p2Name")));
            this.p2Team = ((SuperShootEmUp2.TeamSelector)(this.FindName("p2Team")));
            this.p3Checkbox = ((System.Windows.Controls.CheckBox)(this.FindName("p3Checkbox")));
            this.p3Name = ((System.Windows.Controls.TextBox)(this.FindName("p3Name")));
            this.p3Team = ((SuperShootEmUp2.TeamSelector)(this.FindName("p3Team")));
            this.p4Checkbox = ((System.Windows.Controls.CheckBox)(this.FindName("p4Checkbox")));
            this.p4Name = ((System.Windows.Controls.TextBox)(this.FindName("p4Name")));
            this.p4Team = ((SuperShootEmUp2.TeamSelector)(this.FindName("p4Team")));
            this.p5Checkbox = ((System.Windows.Controls.CheckBox)(this.FindName("p5Checkbox")));
            this.p5Name = ((System.Windows.Controls.TextBox)(this.FindName("p5Name")));
            this.p5Team = ((SuperShootEmUp2.TeamSelector)(this.FindName("p5Team")));
            this.p6Checkbox = ((System.Windows.Controls.CheckBox)(this.FindName("p6Checkbox")));
            this.p6Name = ((System.Windows.Controls.TextBox)(this.FindName("p6Name")));
            this.p6Team = ((SuperShootEmUp2.TeamSelector)(this.FindName("p6Team")));
            this.p7Checkbox = ((System.Windows.Controls.CheckBox)(this.FindName("p7Checkbox")));
            this.p7Name = ((System.Windows.Controls.TextBox)(this.FindName("p7Name")));
            this.p7Team = ((SuperShootEmUp2.TeamSelector)(this.FindName("p7Team")));
            this.p8Checkbox = ((System.Windows.Controls.CheckBox)(this.FindName("p8Checkbox")));
            this.p8Name = ((System.Windows.Controls.TextBox)(this.FindName("p8Name")));
            this.p8Team = ((SuperShootEmUp2.TeamSelector)(this.FindName("p8Team")));
            this.ElementGameMusic = ((System.Windows.Controls.MediaElement)(this.FindName("ElementGameMusic")));
            this.ElementFrontMusic = ((System.Windows.Controls.MediaElement)(this.FindName("ElementFrontMusic")));
            this.ElementSounds = ((System.Windows.Controls.Canvas)(this.FindName("ElementSounds")));
        }

        #endregion
    }
}
