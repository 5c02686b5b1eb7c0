/*
 * A search node for grid path finding. It holds grid coordinates, a flat Index, a Parent link and
 * two costs whose sum is FCost. GetPath follows Parent links back to rebuild the route that ends
 * at this node.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;


namespace SuperShootEmUp.Components
{
    public class CellRef
    {
        #region Constructor
        public CellRef()
        {
            Index = 0;
            X = 0;
            Y = 0;
            Parent = null;
            GCost = 0;
            HCost = 0;
        }



        /// <summary>
        /// Only the coordinates are set here. Index and both costs stay 0 and Parent stays null.
        /// </summary>
        public CellRef(int x, int y)
        {
            X = x;
            Y = y;
        }


        public CellRef(CellRef parent, int index, int x, int y, int gCost, int hCost)
        {
            Parent = parent;
            Index = index;
            X = x;
            Y = y;
            GCost = gCost;
            HCost = hCost;
        }



        /// <summary>
        /// The fields are copied one by one, so the copy shares the same Parent object rather than
        /// a cloned chain. Element is not copied.
        /// </summary>
        public CellRef(CellRef source)
        {
            Parent = source.Parent;
            Index = source.Index;
            X = source.X;
            Y = source.Y;
            GCost = source.GCost;
            HCost = source.HCost;
        }
        #endregion // Constructor



        #region Properties
        public int Index { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        public CellRef Parent { get; set; }
        public int GCost { get; set; }
        public int HCost { get; set; }
        public int FCost { get { return GCost + HCost; } }
        public Destructable Element { get; set; }
        #endregion // Properties



        #region Public methods
        public List<CellRef> GetPath()
        {
            List<CellRef> cells = new List<CellRef>();

            CellRef current = this;

            // Each ancestor is inserted at the front, so the list runs from the root (the node
            // with no Parent) to this node. A node without a Parent gives a one-item list.
            while (current != null)
            {
                cells.Insert(0, current);

                current = current.Parent;
            }

            return cells;
        }



        public override string ToString()
        {
            return string.Format("{0},{1}", X, Y);
        }
        #endregion // Public methods
    }
}
