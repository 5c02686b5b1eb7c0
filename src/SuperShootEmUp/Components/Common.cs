using System;
using System.Windows;
using System.Windows.Controls;

namespace SuperShootEmUp.Components
{
    /// <summary>
    /// State and helpers shared by the whole game: the tick clock, the shared random source, the
    /// user, the site address, the sound options and geometry helpers. Angles are in degrees,
    /// 0 pointing up and growing clockwise.
    /// </summary>
    public static class Common
    {
        #region Fields

        private static Random _random = new Random();
        private static string _username = string.Empty;
        private static bool _isMusicEnabled;
        private static bool _isSfxEnabled;
        private static Application _optionsApplication;

        #endregion Fields

        #region Properties

        public static Random Random
        {
            get { return _random; }
        }

        /// <summary>
        /// Game ticks since the start, counted by the main page.
        /// </summary>
        public static int Ticks { get; set; }

        /// <summary>
        /// The low two bits of Ticks, used to spread work over four ticks.
        /// </summary>
        public static int UpdateNibble { get; set; }

        /// <summary>
        /// Panel that holds the playing sound effects.
        /// </summary>
        public static Panel SoundsCanvas { get; set; }

        /// <summary>
        /// Logged-in user's name; empty for a guest.
        /// </summary>
        public static string Username
        {
            get { return _username; }
            set { _username = value; }
        }

        public static string InstanceID { get; set; }
        public static bool IsFirstPlay { get; set; }
        public static bool ShowFPS { get; set; }

        /// <summary>
        /// The site the application was loaded from, scheme and authority plus "/", such as
        /// "http://127.0.0.1:5080/".
        /// </summary>
        public static string WebsiteURL
        {
            get { return Application.Current.Host.Source.GetComponents(UriComponents.SchemeAndServer, UriFormat.UriEscaped) + "/"; }
        }

        /// <summary>
        /// The site the music is fetched from, the same as WebsiteURL.
        /// </summary>
        public static string MusicWebsiteURL
        {
            get { return WebsiteURL; }
        }

        /// <summary>
        /// Starts from the stored option; true when none is stored.
        /// </summary>
        public static bool IsMusicEnabled
        {
            get
            {
                ReadOptions();
                return _isMusicEnabled;
            }
            set
            {
                ReadOptions();
                _isMusicEnabled = value;
            }
        }

        /// <summary>
        /// Starts from the stored option; true when none is stored.
        /// </summary>
        public static bool IsSfxEnabled
        {
            get
            {
                ReadOptions();
                return _isSfxEnabled;
            }
            set
            {
                ReadOptions();
                _isSfxEnabled = value;
            }
        }

        #endregion Properties

        #region Public methods

        /// <summary>
        /// Reads the stored options once for each application that runs, on first use.
        /// </summary>
        private static void ReadOptions()
        {
            if (_optionsApplication != Application.Current)
            {
                _optionsApplication = Application.Current;
                _isMusicEnabled = (StorageHandler.Get(StorageHandler.MusicEnabledName) as bool?) ?? true;
                _isSfxEnabled = (StorageHandler.Get(StorageHandler.SfxEnabledName) as bool?) ?? true;
            }
        }

        public static void Debug(object value)
        {
            System.Diagnostics.Debug.WriteLine(value);
        }

        /// <summary>
        /// Heading from one point to another in 0 to 360: straight up is 0, right 90, down 180.
        /// </summary>
        public static double CalculateAngle(Point from, Point to)
        {
            double angle = Math.Atan2(to.X - from.X, from.Y - to.Y) * 180.0 / Math.PI;

            if (angle < 0)
            {
                angle += 360;
            }

            return angle;
        }

        /// <summary>
        /// The shortest signed turn from one angle to the other, within -180 to 180; positive
        /// turns clockwise, so from 350 to 10 gives 20.
        /// </summary>
        public static double CalculateDifferenceBetweenAngles(double from, double to)
        {
            double difference = (to - from) % 360;

            if (difference > 180)
            {
                difference -= 360;
            }
            else if (difference < -180)
            {
                difference += 360;
            }

            return difference;
        }

        /// <summary>
        /// Squared distance between two cells; it keeps the order of real distances, for sorting
        /// nearest first.
        /// </summary>
        public static int GetDistanceValue(int x1, int y1, int x2, int y2)
        {
            int dx = x2 - x1;
            int dy = y2 - y1;

            return dx * dx + dy * dy;
        }

        /// <summary>
        /// True when the element's bounds overlap the rectangle.
        /// </summary>
        public static bool HitTest(GameVisual element, double x, double y, double width, double height)
        {
            return element.x < x + width && x < element.x + element.Width
                && element.y < y + height && y < element.y + element.Height;
        }

        /// <summary>
        /// True when the segment from p1 to p2 touches the element's bounds (clipping the segment
        /// to the rectangle, one pair of edges at a time).
        /// </summary>
        public static bool SegmentIntersectRectangle(Point p1, Point p2, GameVisual rect)
        {
            double dx = p2.X - p1.X;
            double dy = p2.Y - p1.Y;
            double[] p = { -dx, dx, -dy, dy };
            double[] q = { p1.X - rect.x, rect.x + rect.Width - p1.X, p1.Y - rect.y, rect.y + rect.Height - p1.Y };
            double enter = 0;
            double leave = 1;
            double t;

            for (int i = 0; i < 4; i++)
            {
                if (p[i] == 0)
                {
                    // Parallel to these edges: it misses unless it lies between them.
                    if (q[i] < 0)
                    {
                        return false;
                    }
                }
                else
                {
                    t = q[i] / p[i];

                    if (p[i] < 0)
                    {
                        enter = Math.Max(enter, t);
                    }
                    else
                    {
                        leave = Math.Min(leave, t);
                    }

                    if (enter > leave)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Plays the music from its start when music is enabled.
        /// </summary>
        public static void PlayMusic(MediaElement media)
        {
            if (IsMusicEnabled)
            {
                media.Position = TimeSpan.Zero;
                media.Play();
            }
        }

        public static void StopMusic(MediaElement media)
        {
            media.Stop();
        }

        #endregion Public methods
    }
}
