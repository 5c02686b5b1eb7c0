namespace SuperShootEmUp.Components
{
    /// <summary>
    /// A point or vector in 3D. It is a value: a copy passed to a method can be changed and
    /// returned without touching the caller's.
    /// </summary>
    public struct Point3
    {
        #region Constructors

        public Point3(double x, double y, double z)
            : this()
        {
            X = x;
            Y = y;
            Z = z;
        }

        #endregion Constructors

        #region Properties

        public double X { get; set; }
        public double Y { get; set; }
        public double Z { get; set; }

        #endregion Properties
    }
}
