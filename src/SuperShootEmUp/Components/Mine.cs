/*
 * A looping bullet whose fuse counts down once per Update and raises Detonate at zero.
 */
using System;
using Liquid;
namespace SuperShootEmUp.Components
{
    public class Mine : Bullet
    {
        public int TimeTillDetonation { get; set; }
        public event EventHandler Detonate;
        public Mine(string image, int count, int frameDelay)
            : base(image, count, frameDelay)
        {
            LoopState = LoopState.Loop;
            Strength = 0.7;
            TimeTillDetonation = 800 + Common.Random.Next(200);
        }
        public override void Update()
        {
            base.Update();
            // Counting stops at zero, so Detonate fires once, on the decrement reaching zero; a
            // fuse set to zero or below never fires.
            if (TimeTillDetonation > 0)
            {
                TimeTillDetonation--;
                if(TimeTillDetonation == 0 && Detonate != null)
                {
                    Detonate(this, EventArgs.Empty);
                }
            }
        }
    }
}
