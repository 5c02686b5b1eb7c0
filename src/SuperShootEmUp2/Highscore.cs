using System;

namespace SuperShootEmUp2
{
    /// <summary>
    /// One row of a highscore board as the site's highscore service sends it.
    /// </summary>
    public class Highscore
    {
        #region Properties
        /// <summary>
        /// Gets or sets the name of the player who made the score.
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// Gets or sets when the score was registered.
        /// </summary>
        public DateTime Date { get; set; }

        /// <summary>
        /// Gets or sets the score (frags on the Battle board).
        /// </summary>
        public int Score { get; set; }
        #endregion // Properties
    }
}
