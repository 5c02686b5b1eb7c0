/*
 * Destructable barrel that passes sprite settings to the base, then sets one move step and
 * strength 0.5.
 */
using System.Windows;

namespace SuperShootEmUp.Components
{
    public class Barrel : Destructable
    {
        #region Constructors

        public Barrel(string image, int count, int frameDelay) 
            : base(image, count, frameDelay)
        {
            MoveSteps = 1;
            Strength = 0.5;
        }
        #endregion Constructors
    }
}
