using System.Windows;

namespace SuperShootEmUp.Components
{
    /// <summary>
    /// A blast sprite, halfSize * 2 pixels square: hidden for Wait ticks, then plays its frames
    /// once and deletes itself.
    /// </summary>
    public class Explosion : GameVisual
    {
        #region Constants

        /// <summary>
        /// Ticks each frame is shown.
        /// </summary>
        private const int FrameDelay = 4;

        #endregion Constants

        #region Fields

        private int _wait;

        #endregion Fields

        #region Properties

        public ExplosionType Type { get; set; }

        /// <summary>
        /// Ticks to stay hidden before playing; a value above 0 hides the explosion at once.
        /// </summary>
        public int Wait
        {
            get { return _wait; }
            set
            {
                _wait = value;
                Visibility = (_wait > 0) ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        #endregion Properties

        #region Constructors

        public Explosion(string image, int halfSize, int totalFrames)
            : base(image, totalFrames, FrameDelay)
        {
            Width = halfSize * 2;
            Height = halfSize * 2;
            ScaleTransform.CenterX = halfSize;
            ScaleTransform.CenterY = halfSize;
        }

        #endregion Constructors

        #region Public methods

        public override void Update()
        {
            if (_wait > 0)
            {
                Wait = _wait - 1;
                return;
            }

            base.Update();

            if (PlayState == PlayState.Stopped)
            {
                Delete();
            }
        }

        /// <summary>
        /// Ready to play again from the first frame.
        /// </summary>
        public override void Recycle()
        {
            base.Recycle();
            PlayState = PlayState.Forward;
        }

        #endregion Public methods
    }
}
