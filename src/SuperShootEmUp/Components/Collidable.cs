using System;
using System.Windows;

namespace SuperShootEmUp.Components
{
    /// <summary>
    /// A visual with collision points; TransformedPoints are those points turned with Rotation
    /// about the centre, relative to the visual's top-left corner.
    /// </summary>
    public class Collidable : GameVisual
    {
        #region Events

        /// <summary>
        /// Raised by Move with the new position; a handler that sets Cancel stops the move.
        /// </summary>
        public event GameVisualEventHandler CanElementMove;

        #endregion Events

        #region Properties

        public Point[] CollisionPoints { get; set; }
        public Point[] TransformedPoints { get; set; }

        /// <summary>
        /// Cell coordinate on a 32-pixel grid, rounded to the nearest cell, so x = 48 gives cell 2.
        /// </summary>
        public int GridX
        {
            get { return (int)Math.Round(x / PathFindingMap.CellWidth); }
            set { x = value * PathFindingMap.CellWidth; }
        }

        public int GridY
        {
            get { return (int)Math.Round(y / PathFindingMap.CellHeight); }
            set { y = value * PathFindingMap.CellHeight; }
        }

        #endregion Properties

        #region Constructors

        public Collidable(string image, int count, int frameDelay)
            : base(image, count, frameDelay)
        {
        }

        #endregion Constructors

        #region Public methods

        public void UpdateTransformedPoints()
        {
            double centreX = Width / 2;
            double centreY = Height / 2;
            Point turned;

            TransformedPoints = new Point[CollisionPoints.Length];

            for (int i = 0; i < CollisionPoints.Length; i++)
            {
                turned = GetDirection(new Point(CollisionPoints[i].X - centreX, CollisionPoints[i].Y - centreY));
                TransformedPoints[i] = new Point(centreX + turned.X, centreY + turned.Y);
            }
        }

        /// <summary>
        /// Returns the index of the first of TransformedPoints[first] to
        /// TransformedPoints[first + count - 1] that, placed at this x, y, lies inside the other's
        /// bounds; -1 when none does.
        /// </summary>
        public int HitTest(Collidable other, int first, int count)
        {
            double pointX;
            double pointY;

            for (int i = first; i < first + count; i++)
            {
                pointX = x + TransformedPoints[i].X;
                pointY = y + TransformedPoints[i].Y;

                if (pointX >= other.x && pointX < other.x + other.Width
                    && pointY >= other.y && pointY < other.y + other.Height)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Moves by Direction * Speed unless a CanElementMove handler cancels it.
        /// </summary>
        public override void Move()
        {
            GameVisualEventArgs args = new GameVisualEventArgs(new Point(x + Direction.X * Speed.X, y + Direction.Y * Speed.Y));

            if (CanElementMove != null)
            {
                CanElementMove(this, args);
            }

            if (!args.Cancel)
            {
                x = args.NewPosition.X;
                y = args.NewPosition.Y;
            }
        }

        #endregion Public methods
    }
}
