using System;
using System.Windows;
using System.Collections.Generic;

namespace SuperShootEmUp.Components
{
    /// <summary>
    /// Used for handling game visual events.
    /// </summary>
    public class GameVisualEventArgs : EventArgs
    {
        #region Public properties

        /// <summary>
        /// Gets or sets a value that determines if the property change should be canceled.
        /// </summary>
        public bool Cancel { get; set; }

        /// <summary>
        /// Gets or sets direction.
        /// </summary>
        public Point Direction { get; set; }

        /// <summary>
        /// Gets or sets new position.
        /// </summary>
        public Point NewPosition { get; set; }

        /// <summary>
        /// Gets or sets x,y offset
        /// </summary>
        public Point Offset { get; set; }

        /// <summary>
        /// Gets or sets if we should use new position.
        /// </summary>
        public bool UseNewPosition { get; set; }

        /// <summary>
        /// Gets or sets if we should run check image position forced - not checking the collideBlock tags.
        /// </summary>
        public bool ForcedCheck { get; set; }

        /// <summary>
        /// Gets or sets source.
        /// </summary>
        public object Source { get; set; }

        /// <summary>
        /// Gets or sets the risen index value. Used for bullets.
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Gets or sets the collidables returned.
        /// </summary>
        public List<Collidable> Collidables { get; set; }

        /// <summary>
        /// Gets or sets if there is a mine in the way.
        /// </summary>
        public bool MineInWay { get; set; }

        #endregion Public properties

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="GameVisualEventArgs"/> class.
        /// </summary>
        public GameVisualEventArgs()
        {
            // Defaults: not cancelled, no forced check, no mine, and the new position at the
            // origin.
            this.Cancel = false;
            this.NewPosition = new Point();
            this.ForcedCheck = false;
            this.MineInWay = false;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GameVisualEventArgs"/> class.
        /// </summary>
        public GameVisualEventArgs(Point target): this()
        {
            // Only the new position is filled in; every other value keeps the defaults from the
            // parameterless constructor.
            this.NewPosition = target;
        }
        #endregion Constructors
    }
}
