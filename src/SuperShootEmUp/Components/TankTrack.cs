using System.Windows.Ink;

namespace SuperShootEmUp.Components
{
    /// <summary>
    /// One track mark and the tick it was made, so it can fade with age.
    /// </summary>
    public class TankTrack
    {
        #region Constructors

        public TankTrack(int tickCreated, Stroke stroke)
        {
            TickCreated = tickCreated;
            Stroke = stroke;
        }

        #endregion Constructors

        #region Properties

        public int TickCreated { get; set; }
        public Stroke Stroke { get; set; }

        #endregion Properties
    }
}
