/*
 * Holds a 17-by-15 grid of CellContent and answers movement questions on it: an A* route search, a
 * straight-line sight test, a scan of non-Empty neighbours, and a random pick of an empty
 * destination. FindPath and TestLOS judge passability only through IsCellWalkable, which checks a
 * cell's Type against WalkableTypes. GetAdjacentCells and GetCellNearTarget compare Type values
 * directly. FindPath links CellRef nodes keyed by the flat index y * width + x and returns the
 * goal node. Grid and WalkableTypes must be filled before searching. Bounds checks stop
 * coordinates outside the grid before they reach the array.
 */
using System;
using System.Collections.Generic;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;


namespace SuperShootEmUp.Components
{
    public class PathFindingMap
    {
        #region Constants
        public const int CellWidth = 32;
        public const int CellHeight = 32;
        #endregion // Constants

        #region Fields
        private int _width;
        private int _height;
        #endregion // Fields

        #region Constructors
        public PathFindingMap()
        {
            // The size is fixed here and has no setter. Every bounds check reads _width and
            // _height, so a Grid assigned through the property must stay 17 by 15.
            _width = 17;
            _height = 15;

            Grid = new CellContent[Width, Height];
            // Starts empty, so IsCellWalkable is false everywhere until types are added. Until
            // then FindPath returns null for any target other than its own start.
            WalkableTypes = new List<GridElement>();
        }
        #endregion // Constructors



        #region Private methods
        /// <summary>
        /// Returns the stored open-list node, so DetermineBest updates that object rather than the
        /// freshly built duplicate.
        /// </summary>
        private CellRef GetCellAtIndex(List<CellRef> cells, int index)
        {
            int oldIndex = IndexOfCell(cells, index);

            if (oldIndex >= 0)
            {
                return cells[oldIndex];
            }

            return null;
        }



        private bool ContainsCell(List<CellRef> cells, int index)
        {
            return IndexOfCell(cells, index) >= 0;
        }
        


        /// <summary>
        /// A linear scan that returns the position of the first node with a matching Index, or -1.
        /// FindPath calls it several times per neighbour, so each expansion takes time in
        /// proportion to the list sizes.
        /// </summary>
        private int IndexOfCell(List<CellRef> cells, int index)
        {
            int oldIndex = -1;

            for (int loop = 0; loop < cells.Count; loop++)
            {
                if (cells[loop].Index == index)
                {
                    oldIndex = loop;
                    break;
                }
            }

            return oldIndex;
        }



        /// <summary>
        /// Relinks an open node through the newer route when that route reaches it more cheaply.
        /// HCost is left alone because it depends only on the cell, so FCost drops by the same
        /// amount. On equal costs the existing parent is kept.
        /// </summary>
        private void DetermineBest(CellRef existingCell, CellRef newCell)
        {
            if (newCell.GCost < existingCell.GCost)
            {
                existingCell.Parent = newCell.Parent;
                existingCell.GCost = newCell.GCost;
            }
        }



        /// <summary>
        /// Builds the node for neighbour (x, y), or returns null if it cannot be entered. A dep1x
        /// of -1 marks a straight move. Otherwise dep1 and dep2 are the two cells beside a diagonal
        /// step, and both must be walkable so a path never slips between two blocked corners.
        /// </summary>
        private CellRef Get(CellRef parent, int x, int y, int gCost, int targetX, int targetY, 
            int dep1x, int dep1y, int dep2x, int dep2y)
        {
            bool walkable = IsCellWalkable(x, y);

            if (walkable)
            {
                if (dep1x >= 0)
                {
                    if (!IsCellWalkable(dep1x, dep1y) || !IsCellWalkable(dep2x, dep2y))
                    {
                        return null;
                    }
                }

                // The heuristic is Manhattan distance times 10, matching the cost of a straight
                // step. From (2,3) to target (5,7) it is (3 + 4) * 10 = 70.
                int hCost1 = targetX - x;
                int hCost2 = targetY - y;

                if (hCost1 < 0) hCost1 = -hCost1;
                if (hCost2 < 0) hCost2 = -hCost2;

                // GCost accumulates: the step cost passed by FindPath (10 straight, 14 diagonal)
                // plus the parent's GCost. The flat index of (2,3) on the 17-wide grid is 3 * 17 +
                // 2 = 53.
                return new CellRef(parent, (y * _width) + x, x, y, gCost + (parent != null ? parent.GCost : 0),
                    (hCost1 + hCost2) * 10);
            }

            return null;
        }
        #endregion // Private methods



        #region Public methods
        /// <summary>
        /// Returns neighbour cells whose type is Mine or later in GridElement, so only Empty cells
        /// are left out.
        /// </summary>
        public List<CellContent> GetAdjacentCells(int x, int y, int radius)
        {
            List<CellContent> cells = new List<CellContent>();

            // Cells on the outer ring, and positions off the grid, take the bounded loop over a
            // square of the given radius, which skips off-grid positions. Interior cells take the
            // fixed 3x3 checks below, which ignore radius. Both branches include (x, y) itself.
            // For x = 0, y = 5, radius 1, columns -1 to 1 and rows 4 to 6 are scanned; column -1
            // is skipped, leaving at most six cells.
            if ((x < 1) || (x >= Width - 1) || (y < 1) || (y >= Height - 1))
            {
                int startX = x - radius;
                int startY = y - radius;
                int endX = x + radius;
                int endY = y + radius;

                for (int posY = startY; posY <= endY; posY++)
                {
                    for (int posX = startX; posX <= endX; posX++)
                    {
                        if ((posX < 0) || (posX >= _width) || (posY < 0) || (posY >= _height)) continue;

                        if (Grid[posX, posY].Type < GridElement.Mine) continue;

                        cells.Add(Grid[posX, posY]);
                    }
                }
            }
            else
            {
                // Here x and y are at least 1 and at most Width-2 and Height-2, so all eight
                // neighbours exist and need no bounds check.
                if (Grid[x - 1, y - 1].Type >= GridElement.Mine)
                {
                    cells.Add(Grid[x - 1, y - 1]);
                }

                if (Grid[x, y - 1].Type >= GridElement.Mine)
                {
                    cells.Add(Grid[x, y - 1]);
                }

                if (Grid[x + 1, y - 1].Type >= GridElement.Mine)
                {
                    cells.Add(Grid[x + 1, y - 1]);
                }

                if (Grid[x - 1, y].Type >= GridElement.Mine)
                {
                    cells.Add(Grid[x - 1, y]);
                }

                if (Grid[x, y].Type >= GridElement.Mine)
                {
                    cells.Add(Grid[x, y]);
                }

                if (Grid[x + 1, y].Type >= GridElement.Mine)
                {
                    cells.Add(Grid[x + 1, y]);
                }

                if (Grid[x - 1, y + 1].Type >= GridElement.Mine)
                {
                    cells.Add(Grid[x - 1, y + 1]);
                }

                if (Grid[x, y + 1].Type >= GridElement.Mine)
                {
                    cells.Add(Grid[x, y + 1]);
                }

                if (Grid[x + 1, y + 1].Type >= GridElement.Mine)
                {
                    cells.Add(Grid[x + 1, y + 1]);
                }
            }

            return cells;
        }



        /// <summary>
        /// Walks a Bresenham-style line from (x1, y1) toward (x2, y2) and returns false at the
        /// first cell that is not walkable.
        /// </summary>
        public bool TestLOS(int x1, int y1, int x2, int y2)
        {
            double deltaX = Math.Abs(x2 - x1);
            double deltaY = Math.Abs(y2 - y1);

            int currentX = x1;
            int currentY = y1;
            int stepX = 0;
            int stepY = 0;
            int incrementX1 = 0;
            int incrementY1 = 0;

            if (x2 >= x1)
            {
                stepX = 1;
                incrementX1 = 1;
            }
            else
            {
                stepX = -1;
                incrementX1 = -1;
            }

            if (y2 >= y1)
            {
                stepY = 1;
                incrementY1 = 1;
            }
            else
            {
                stepY = -1;
                incrementY1 = -1;
            }

            double maxDist, error, speed;

            // The axis with the larger delta advances every step through incrementX1/incrementY1.
            // The other axis advances through stepX/stepY only when error reaches maxDist. Zeroing
            // the unused pair keeps each step to one cell on the major axis.
            if (deltaX >= deltaY)
            {
                stepX = 0;
                incrementY1 = 0;
                maxDist = deltaX;
                error = deltaX / 2;
                speed = deltaY;
            }
            else
            {
                stepY = 0;
                incrementX1 = 0;
                maxDist = deltaY;
                error = deltaY / 2;
                speed = deltaX;
            }

            // Exactly maxDist cells are tested, starting at (x1, y1) and stopping before (x2, y2).
            // So the start cell can block sight but the end cell never does, and identical
            // endpoints return true. From (0,0) to (4,2), error starts at 2 with speed 2, and the
            // tested cells are (0,0), (1,1), (2,1), (3,2).
            for (int i = 0; i < maxDist; i++)
            {
                if (IsCellWalkable(currentX, currentY) == false)
                {
                    return false;
                }

                error = error + speed;
                if (error >= maxDist)
                {
                    error = error - maxDist;
                    currentX += stepX;
                    currentY += stepY;
                }

                currentX += incrementX1;
                currentY += incrementY1;
            }

            return true;
        }



        /// <summary>
        /// A* over walkable cells with eight-way moves. Returns the target node, whose GetPath
        /// lists the route from the start, or null. The start cell is never tested for walkability,
        /// but the target must be walkable unless it is the start.
        /// </summary>
        public CellRef FindPath(int x, int y, int targetX, int targetY)
        {
            List<CellRef> openedList = new List<CellRef>();
            List<CellRef> closedList = new List<CellRef>();
            CellRef current = new CellRef(null, (y * _width) + x, x, y, 0, 0);
            CellRef endCell = null;
            CellRef c;
            int lowestF;
            int index;

            openedList.Add(current);

            while (current != null)
            {
                // Picks the open node with the lowest FCost; because of <=, the later node wins a
                // tie. The while condition never ends the loop. Only the break below does, once
                // the open list is empty.
                lowestF = 999999;
                current = null;

                for (int loop = 0; loop < openedList.Count; loop++)
                {
                    if (openedList[loop].FCost <= lowestF)
                    {
                        lowestF = openedList[loop].FCost;
                        current = openedList[loop];
                    }
                }

                if (current == null) break;

                // Open nodes are unique by Index, since neighbours are added only after
                // ContainsCell fails, so this removes the chosen node itself.
                index = IndexOfCell(openedList, current.Index);

                if (index >= 0)
                {
                    openedList.RemoveAt(index);
                }

                // Closed nodes are never reopened or updated, even if a cheaper route to them
                // turns up later.
                closedList.Add(current);

                if ((current.X == targetX) && (current.Y == targetY))
                {
                    endCell = current;
                    break;
                }

                // The up-left diagonal costs 14 and needs the cells above and to the left to be
                // walkable.
                c = Get(current, current.X-1, current.Y-1, 14, targetX, targetY, current.X, current.Y-1, current.X-1, current.Y);
                // A closed neighbour is ignored. An open one keeps its stored node and takes this
                // route only if DetermineBest finds it cheaper. The same pattern repeats for the
                // other seven neighbours.
                if ((c != null) && (!ContainsCell(closedList, c.Index)))
                {
                    if (!ContainsCell(openedList, c.Index))
                    {
                        openedList.Add(c);
                    }
                    else
                    {
                        DetermineBest(GetCellAtIndex(openedList, c.Index), c);
                    }
                }

                // Straight moves cost 10 and pass -1, so Get skips the corner check.
                c = Get(current, current.X, current.Y - 1, 10, targetX, targetY, -1, -1, -1, -1);
                if ((c != null) && (!ContainsCell(closedList, c.Index)))
                {
                    if (!ContainsCell(openedList, c.Index))
                    {
                        openedList.Add(c);
                    }
                    else
                    {
                        DetermineBest(GetCellAtIndex(openedList, c.Index), c);
                    }
                }

                c = Get(current, current.X + 1, current.Y - 1, 14, targetX, targetY, current.X, current.Y-1, current.X+1, current.Y);
                if ((c != null) && (!ContainsCell(closedList, c.Index)))
                {
                    if (!ContainsCell(openedList, c.Index))
                    {
                        openedList.Add(c);
                    }
                    else
                    {
                        DetermineBest(GetCellAtIndex(openedList, c.Index), c);
                    }
                }

                c = Get(current, current.X - 1, current.Y, 10, targetX, targetY, -1, -1, -1, -1);
                if ((c != null) && (!ContainsCell(closedList, c.Index)))
                {
                    if (!ContainsCell(openedList, c.Index))
                    {
                        openedList.Add(c);
                    }
                    else
                    {
                        DetermineBest(GetCellAtIndex(openedList, c.Index), c);
                    }
                }

                c = Get(current, current.X + 1, current.Y, 10, targetX, targetY, -1, -1, -1, -1);
                if ((c != null) && (!ContainsCell(closedList, c.Index)))
                {
                    if (!ContainsCell(openedList, c.Index))
                    {
                        openedList.Add(c);
                    }
                    else
                    {
                        DetermineBest(GetCellAtIndex(openedList, c.Index), c);
                    }
                }

                c = Get(current, current.X - 1, current.Y + 1, 14, targetX, targetY, current.X-1, current.Y, current.X, current.Y+1);
                if ((c != null) && (!ContainsCell(closedList, c.Index)))
                {
                    if (!ContainsCell(openedList, c.Index))
                    {
                        openedList.Add(c);
                    }
                    else
                    {
                        DetermineBest(GetCellAtIndex(openedList, c.Index), c);
                    }
                }

                c = Get(current, current.X, current.Y + 1, 10, targetX, targetY, -1, -1, -1, -1);
                if ((c != null) && (!ContainsCell(closedList, c.Index)))
                {
                    if (!ContainsCell(openedList, c.Index))
                    {
                        openedList.Add(c);
                    }
                    else
                    {
                        DetermineBest(GetCellAtIndex(openedList, c.Index), c);
                    }
                }

                c = Get(current, current.X + 1, current.Y + 1, 14, targetX, targetY, current.X+1, current.Y, current.X, current.Y+1);
                if ((c != null) && (!ContainsCell(closedList, c.Index)))
                {
                    if (!ContainsCell(openedList, c.Index))
                    {
                        openedList.Add(c);
                    }
                    else
                    {
                        DetermineBest(GetCellAtIndex(openedList, c.Index), c);
                    }
                }
            }
            
            // Null here means the target was never taken from the open list.
            return endCell;
        }



        /// <summary>
        /// Picks a random cell around the target cell (x, y), at least 4 cells from home on some
        /// axis and Empty; tries up to 6 times and leaves result at (-1, -1) on failure.
        /// </summary>
        public void GetCellNearTarget(int x, int y, int homeX, int homeY, 
            TargetMovePosition target, out int resultX, out int resultY)
        {
            // start and dif keep 0 and 2 only for a target value outside the three named members.
            int start = 0;
            int dif = 2;
            Random random = Common.Random;
            int loopmax = 5;
            int targetX, targetY;

            resultX = -1;
            resultY = -1;

            while (loopmax >= 0)
            {
                switch (target)
                {
                    case TargetMovePosition.Close:
                        start = 2;
                        dif = 5;
                        break;

                    case TargetMovePosition.Medium:
                        // Medium offsets run from -1 to 10 cells and Far offsets from 0 to 13, so
                        // all three bands lean toward larger x and y.
                        start = 4;
                        dif = 6;
                        break;

                    case TargetMovePosition.Far:
                        start = 6;
                        dif = 7;
                        break;

                }

                // The offsets from the target lie in start + (-dif, dif], e.g. Close gives
                // 2 + (5 - [0..9]), so -2 to 7 cells from x and from y.
                targetX = x + start + (dif - random.Next(dif * 2));
                targetY = y + start + (dif - random.Next(dif * 2));

                int deltaX = targetX - homeX;
                int deltaY = targetY - homeY;

                if (deltaX < 0) deltaX = -deltaX;
                if (deltaY < 0) deltaY = -deltaY;

                // Distance on one axis is enough. With home (5,5), candidate (6,9) passes because
                // deltaY is 4.
                if ((deltaX >= 4) || (deltaY >= 4))
                {
                    // Get reports off-grid positions as Object, so picks beyond the edge are
                    // rejected here. Only Empty passes, whatever WalkableTypes holds.
                    if (Get(targetX, targetY).Type == GridElement.Empty)
                    {
                        resultX = targetX;
                        resultY = targetY;
                        break;
                    }
                }

                loopmax--;
            }
        }
        #endregion // Public methods



        #region Properties
        /// <summary>
        /// Indexed [x, y], column first.
        /// </summary>
        public CellContent[,] Grid { get; set; }
        public int Width { get { return _width; } }
        public int Height { get { return _height; } }
        /// <summary>
        /// List.Contains scans this list on every walkability test.
        /// </summary>
        public List<GridElement> WalkableTypes { get; set; }
        #endregion // Properties



        #region Helper methods
        /// <summary>
        /// Off-grid positions yield a new Object cell that is not stored in Grid, so callers see
        /// the map edge as non-empty.
        /// </summary>
        public CellContent Get(int x, int y)
        {
            if ((x < 0) || (x >= _width) || (y < 0) || (y >= _height))
            {
                return new CellContent(GridElement.Object, null);
            }
            
            return Grid[x, y];
        }



        /// <summary>
        /// Out-of-range writes are dropped silently.
        /// </summary>
        public void Set(int x, int y, CellContent content)
        {
            if ((x < 0) || (x >= _width) || (y < 0) || (y >= _height))
            {
                return;
            }
            
            Grid[x, y] = content;
        }



        /// <summary>
        /// Off-grid cells are never walkable, which also stops FindPath and TestLOS at the map
        /// edge.
        /// </summary>
        public bool IsCellWalkable(int x, int y)
        {
            if ((x < 0) || (x >= _width) || (y < 0) || (y >= _height))
            {
                return false;
            }
            
            return WalkableTypes.Contains(Grid[x, y].Type);
        }
        #endregion // Helper methods
    }
}
