using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SuperShootEmUp.Components
{
    /// <summary>
    /// Animated sprite on a canvas: its frames are the images "&lt;image&gt;_1.png" to
    /// "&lt;image&gt;_&lt;count&gt;.png" in an inner canvas, one shown at a time. Rotation and
    /// scale turn about the centre; a rotation of 0 faces up.
    /// </summary>
    public class GameVisual : Canvas
    {
        #region Fields

        protected Canvas _main;

        private List<Image> _frames = new List<Image>();
        private int _currentFrame;
        private int _frameTicks;
        private int _frameDelay;
        private double _x;
        private double _y;
        private double _fadeIn;
        private Image _shadow;
        private Image _reflection;

        #endregion Fields

        #region Events

        public event GameVisualEventHandler RemoveElement;

        #endregion Events

        #region Properties

        public string OriginalImageString { get; set; }
        public PlayState PlayState { get; set; }
        public LoopState LoopState { get; set; }
        public double Depth { get; set; }
        public Point Speed { get; set; }
        public Point Direction { get; set; }
        public int MoveSteps { get; set; }
        public double TurningSpeed { get; set; }
        public int Index { get; set; }
        public int LastUpdateFrame { get; set; }
        public string ShadowImage { get; set; }
        public RotateTransform RotationTransform { get; set; }
        public ScaleTransform ScaleTransform { get; set; }

        public virtual double x
        {
            get { return _x; }
            set
            {
                _x = value;
                Canvas.SetLeft(this, value);
                UpdateZ();
            }
        }

        public virtual double y
        {
            get { return _y; }
            set
            {
                _y = value;
                Canvas.SetTop(this, value);
                UpdateZ();
            }
        }

        /// <summary>
        /// Degrees clockwise, kept within 0 to 360; 360 is stored as 0 and -1 as 359.
        /// </summary>
        public virtual double Rotation
        {
            get { return RotationTransform.Angle; }
            set
            {
                double angle = value % 360;

                if (angle < 0)
                {
                    angle += 360;
                }

                RotationTransform.CenterX = Width / 2;
                RotationTransform.CenterY = Height / 2;
                RotationTransform.Angle = angle;
            }
        }

        /// <summary>
        /// A value above 0 hides the visual (opacity 0); Update then raises its opacity a step a
        /// tick until it is fully shown, and sets FadeIn back to 0.
        /// </summary>
        public double FadeIn
        {
            get { return _fadeIn; }
            set
            {
                _fadeIn = value;

                if (_fadeIn > 0)
                {
                    Opacity = 0;
                }
            }
        }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// 32 by 32 unless Width and Height are set later; the first frame is shown.
        /// </summary>
        public GameVisual(string image, int count, int frameDelay)
        {
            Width = 32;
            Height = 32;
            OriginalImageString = image;
            LoopState = LoopState.PlayOnce;
            LastUpdateFrame = -1;
            _frameDelay = frameDelay;

            ScaleTransform = new ScaleTransform() { CenterX = 16, CenterY = 16 };
            RotationTransform = new RotateTransform() { CenterX = 16, CenterY = 16 };
            TransformGroup transforms = new TransformGroup();
            transforms.Children.Add(ScaleTransform);
            transforms.Children.Add(RotationTransform);
            RenderTransform = transforms;

            _main = new Canvas();
            Children.Add(_main);

            for (int i = 1; i <= count; i++)
            {
                _frames.Add(AddImage(image + "_" + i.ToString() + ".png", i == 1));
            }

            Reset();
        }

        #endregion Constructors

        #region Public methods

        /// <summary>
        /// Adds one unstretched image to the inner canvas, above those already there.
        /// </summary>
        public Image AddImage(string url, bool visible)
        {
            Image image = CreateImage(url);
            image.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            _main.Children.Add(image);

            return image;
        }

        /// <summary>
        /// Deeper visuals lower on the screen are drawn on top.
        /// </summary>
        public void UpdateZ()
        {
            Canvas.SetZIndex(this, (int)y * 10 + (int)Depth);
        }

        /// <summary>
        /// Turns p by Rotation, (0,-1) being forward; at Rotation 90, (0,-1) becomes (1,0).
        /// </summary>
        public Point GetDirection(Point p)
        {
            double radians = Rotation * Math.PI / 180.0;
            double cos = Math.Cos(radians);
            double sin = Math.Sin(radians);

            return new Point(p.X * cos - p.Y * sin, p.X * sin + p.Y * cos);
        }

        /// <summary>
        /// Every frameDelay calls, steps one frame along PlayState. At the last frame a looping
        /// visual starts over, otherwise PlayState becomes Stopped.
        /// </summary>
        public void UpdateFrame()
        {
            if (PlayState == PlayState.Stopped)
            {
                return;
            }

            _frameTicks++;

            if (_frameTicks < _frameDelay)
            {
                return;
            }

            _frameTicks = 0;
            int next = _currentFrame + (PlayState == PlayState.Forward ? 1 : -1);

            if (next < 0 || next >= _frames.Count)
            {
                if (LoopState == LoopState.PlayOnce)
                {
                    PlayState = PlayState.Stopped;
                    return;
                }

                next = (PlayState == PlayState.Forward) ? 0 : _frames.Count - 1;
            }

            ShowFrame(next);
        }

        public virtual void Update()
        {
            UpdateFrame();

            if (FadeIn > 0)
            {
                Opacity += 0.05;

                if (Opacity >= 1)
                {
                    Opacity = 1;
                    FadeIn = 0;
                }
            }
        }

        public virtual void Move()
        {
            x += Direction.X * Speed.X;
            y += Direction.Y * Speed.Y;
        }

        /// <summary>
        /// Makes a pooled visual visible again at its first frame and full opacity.
        /// </summary>
        public virtual void Recycle()
        {
            Visibility = Visibility.Visible;
            _frameTicks = 0;
            ShowFrame(0);
            Opacity = 1;
        }

        /// <summary>
        /// Starting state, also set by the constructor: playing forward, not moving, turning 1.
        /// </summary>
        public virtual void Reset()
        {
            PlayState = PlayState.Forward;
            Direction = new Point(0.0, 0.0);
            TurningSpeed = 1.0;
        }

        /// <summary>
        /// Asks the owner to take the visual away through RemoveElement.
        /// </summary>
        public void Delete()
        {
            if (RemoveElement != null)
            {
                RemoveElement(this, new GameVisualEventArgs());
            }
        }

        public bool IsShadowEnabled()
        {
            return _shadow != null;
        }

        /// <summary>
        /// Adds ShadowImage beneath the frames, offset pixels right and down, or removes it.
        /// </summary>
        public void SetShadowEnabledState(bool on, double offset)
        {
            if (_shadow != null)
            {
                Children.Remove(_shadow);
                _shadow = null;
            }

            if (on)
            {
                _shadow = CreateImage(ShadowImage);
                Canvas.SetLeft(_shadow, offset);
                Canvas.SetTop(_shadow, offset);
                Children.Insert(0, _shadow);
            }
        }

        public bool IsReflectionEnabled()
        {
            return _reflection != null;
        }

        /// <summary>
        /// Adds the first frame flipped upside down beneath the frames, or removes it. It lies
        /// offset pixels down from the top, or from the bottom edge when belowSprite is true.
        /// </summary>
        public void SetReflectionEnabledState(bool on, double offset, bool belowSprite)
        {
            if (_reflection != null)
            {
                Children.Remove(_reflection);
                _reflection = null;
            }

            if (on)
            {
                _reflection = CreateImage(OriginalImageString + "_1.png");
                _reflection.RenderTransform = new ScaleTransform() { ScaleY = -1, CenterY = Height / 2 };
                Canvas.SetTop(_reflection, (belowSprite ? Height : 0) + offset);
                Children.Insert(0, _reflection);
            }
        }

        #endregion Public methods

        #region Private methods

        private Image CreateImage(string url)
        {
            return new Image()
            {
                Source = new BitmapImage(new Uri(url, UriKind.Relative)),
                Stretch = Stretch.None
            };
        }

        private void ShowFrame(int index)
        {
            _frames[_currentFrame].Visibility = Visibility.Collapsed;
            _currentFrame = index;
            _frames[_currentFrame].Visibility = Visibility.Visible;
        }

        #endregion Private methods
    }
}
