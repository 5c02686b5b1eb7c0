/*
 * Bullet whose animation loops; it passes sprite settings to the base and sets strength 0.7.
 */
namespace SuperShootEmUp.Components
{
    public class Rocket : Bullet
    {
        #region Constructors

        public Rocket(string image, int count, int frameDelay)
            : base(image, count, frameDelay)
        {
            this.LoopState = LoopState.Loop;
            Strength = 0.7;
        }

        #endregion Constructors
    }
}
