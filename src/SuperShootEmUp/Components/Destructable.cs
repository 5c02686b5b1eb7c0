using System;

namespace SuperShootEmUp.Components
{
    /// <summary>
    /// A collidable that bullets wear down; it raises Destroyed once its Strength is used up.
    /// </summary>
    public class Destructable : Collidable
    {
        #region Events

        /// <summary>
        /// Raised by Hit with the bullet as Source when Strength falls to 0 or below.
        /// </summary>
        public event GameVisualEventHandler Destroyed;

        #endregion Events

        #region Properties

        /// <summary>
        /// Score given to the owner of the bullet that destroys it.
        /// </summary>
        public int Value { get; set; }
        public PowerupType Child { get; set; }
        public double Strength { get; set; }
        public bool IsDead { get; set; }

        /// <summary>
        /// Path cost, used to sort targets nearest first.
        /// </summary>
        public int GCost { get; set; }

        #endregion Properties

        #region Constructors

        public Destructable(string image, int count, int frameDelay)
            : base(image, count, frameDelay)
        {
            Strength = 1.0;
            Child = PowerupType.None;
        }

        #endregion Constructors

        #region Public methods

        /// <summary>
        /// Takes the bullet's Strength off this one's; at 0 or below it is dead and Destroyed is
        /// raised.
        /// </summary>
        public virtual void Hit(Bullet bullet)
        {
            Strength -= bullet.Strength;

            if (Strength <= 0)
            {
                IsDead = true;

                if (Destroyed != null)
                {
                    GameVisualEventArgs args = new GameVisualEventArgs();
                    args.Source = bullet;
                    Destroyed(this, args);
                }
            }
        }

        #endregion Public methods
    }
}
