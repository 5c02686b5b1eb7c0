/*
 * Short-lived spinning fragment that drifts along Direction, slows a little each tick and fades
 * out over its last 20 ticks. It deletes itself once its tick counter drops below zero. Each new
 * or recycled piece gets a lifetime of 50 ticks plus a random draw, so reused pieces do not all
 * vanish together.
 */
using System;

namespace SuperShootEmUp.Components
{
    public class Debris : GameVisual
    {
        private int _existedTicks;

        public override double Rotation
        {
            get
            {
                return RotationTransform.Angle;
            }
            set
            {
                RotationTransform.Angle = value;
            }
        }

        public string Key
        {
            get;
            set;
        }

        public double RotationSpeed
        {
            get;
            set;
        }

        public Debris(string image, int count, int frameDelay)
            : base(image, count, frameDelay)
        {
            _existedTicks = Common.Random.Next(60) + 50;
            Key = "";
        }

        #region Override methods
        public override void Recycle()
        {
            base.Recycle();
            _existedTicks = Common.Random.Next(60) + 50;
        }

        public override void Update()
        {
            Move();

            // In the final stretch opacity is the remaining ticks times 0.05: 20 ticks gives 1.0,
            // 10 gives 0.5 and 0 gives 0.
            if (_existedTicks <= 20)
                this.Opacity = _existedTicks * 0.05;
            else
                this.Opacity = 1;

            // Both speed components drop by 0.004 per tick, and this method sets no lower bound on
            // them.
            Speed = new System.Windows.Point(
                Speed.X - 0.004, Speed.Y - 0.004);
            Rotation += RotationSpeed;
            _existedTicks--;

            if (_existedTicks < 0)
                Delete();
        }

        public override void Move()
        {
            // Movement is per axis, Direction times Speed, and a zero Direction leaves the piece
            // where it is.
            if (Direction.X != 0 || Direction.Y != 0)
            {
                x += Direction.X * Speed.X;
                y += Direction.Y * Speed.Y;
            }
        }
        #endregion Override methods
    }
}
