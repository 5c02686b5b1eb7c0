namespace SuperShootEmUp.Components
{
    /// <summary>
    /// Who takes part in a game: name, player number, team and CPU difficulty level.
    /// </summary>
    public class PlayerDefinition
    {
        #region Constructors

        public PlayerDefinition(string name, int id, string team, int level)
        {
            Name = name;
            ID = id;
            Team = team;
            Level = level;
        }

        #endregion Constructors

        #region Properties

        public string Name { get; set; }
        public int ID { get; set; }
        public string Team { get; set; }
        public int Level { get; set; }

        #endregion Properties

        #region Public methods

        /// <summary>
        /// "tank" plus the team name for the five team colours, such as "tankRed"; plain "tank"
        /// for no team or any other name.
        /// </summary>
        public string GetTankImage()
        {
            switch (Team)
            {
                case "Green":
                case "Red":
                case "Blue":
                case "Magenta":
                case "Cyan":
                    return "tank" + Team;
                default:
                    return "tank";
            }
        }

        #endregion Public methods
    }
}
