/*
 * A GameVisual built from the base constructor's arguments, with MoveSteps fixed at 4.
 */
namespace SuperShootEmUp.Components
{ 
    public class Dirt : GameVisual
    {
        public Dirt(string image, int count, int frameDelay)
            : base(image, count, frameDelay)
        {
            MoveSteps = 4;
        }
    }
}
