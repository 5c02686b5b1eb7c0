namespace SuperShootEmUp.Components
{
    /// <summary>
    /// A pickup lying on the map; Type says what it gives.
    /// </summary>
    public class Powerup : Destructable
    {
        #region Properties

        public PowerupType Type { get; set; }

        #endregion Properties

        #region Constructors

        public Powerup(string image, int count, int frameDelay)
            : base(image, count, frameDelay)
        {
        }

        #endregion Constructors
    }
}
