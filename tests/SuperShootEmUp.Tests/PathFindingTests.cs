/*
 * Checks PathFindingMap on small maps built by Map from rows of characters, where x is the column
 * and y the row. It covers path search around walls and corners, the null result when a target
 * cannot be reached, line of sight, the list of occupied cells near a point, and the random choice
 * of an empty cell near a target. Only Empty and Bonus cells are walkable, as Map sets them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SuperShootEmUp.Components;
using Xunit;

namespace SuperShootEmUp.Tests
{
    public class PathFindingTests
    {
        [Fact]
        public void FindsAPathAroundWalls()
        {
            // Column x=2 is a wall in rows 0 to 3, so a path from the top left to the top right
            // has to go below it, through row 4 or lower.
            PathFindingMap map = Map(
                "..#..",
                "..#..",
                "..#..",
                "..#..");

            // FindPath returns null when no path exists, so GetPath here relies on this map having
            // a path.
            List<CellRef> path = map.FindPath(0, 0, 4, 0).GetPath();

            Assert.Equal("0,0", path.First().ToString());
            Assert.Equal("4,0", path.Last().ToString());
            Assert.Contains(path, c => c.Y >= 4);
            AssertWalkable(map, path);
        }

        [Fact]
        public void NoDiagonalPastABlockedCorner()
        {
            PathFindingMap map = Map(
                "...",
                ".#.",
                "...");

            // The diagonal from (0,1) to (1,2) passes the corners (0,2) and (1,1); the wall at
            // (1,1) forces the path through (0,2).
            List<CellRef> path = map.FindPath(0, 1, 1, 2).GetPath();

            Assert.Equal(new[] { "0,1", "0,2", "1,2" }, path.Select(c => c.ToString()));
        }

        [Fact]
        public void NoPathWhenWalledIn()
        {
            // Only the diagonals around (5,5) are open, and no diagonal may pass a wall.
            PathFindingMap map = Map(
                "",
                "",
                "",
                "",
                ".....#",
                "....#.#",
                ".....#");

            // The search fails both into the enclosed cell and out of it.
            Assert.Null(map.FindPath(0, 0, 5, 5));
            Assert.Null(map.FindPath(5, 5, 0, 0));
        }

        [Fact]
        public void LineOfSightIsBlockedByWalls()
        {
            PathFindingMap map = Map(
                "...#...",
                ".......",
                "...#...");

            // The wall at (3,0) stands between the two ends of row 0, in either direction.
            Assert.False(map.TestLOS(0, 0, 6, 0));
            Assert.False(map.TestLOS(6, 0, 0, 0));
            // The wall at (3,2) blocks the view down column 3.
            Assert.False(map.TestLOS(3, 1, 3, 4));
            // Row 1 and column 4 have no walls, so both lines are clear.
            Assert.True(map.TestLOS(0, 1, 6, 1));
            Assert.True(map.TestLOS(4, 0, 4, 4));
            // The target's own cell (a barrel, a wall) does not block the view of it.
            Assert.True(map.TestLOS(0, 0, 3, 0));
        }

        [Fact]
        public void AdjacentCellsAreTheOccupiedOnes()
        {
            PathFindingMap map = Map(
                "#M.",
                "DB.",
                "..C");
            // Every non-Empty cell near the point is returned, the point's own cell included, in
            // row by row order; Empty cells are left out.
            GridElement[] occupied = { GridElement.Object, GridElement.Mine, GridElement.Destructable, GridElement.Bonus };

            // (1,1) is inside the map, (0,0) on its edge.
            Assert.Equal(occupied.Append(GridElement.CampSite), map.GetAdjacentCells(1, 1, 1).Select(c => c.Type));
            // Around (0,0) the cells off the map are skipped, which leaves (0,0), (1,0), (0,1) and
            // (1,1).
            Assert.Equal(occupied, map.GetAdjacentCells(0, 0, 1).Select(c => c.Type));
            // (16,14) is the last cell of the 17 by 15 map, and every cell around it is Empty.
            Assert.Empty(map.GetAdjacentCells(16, 14, 1));
        }

        [Fact]
        public void CellNearTargetIsEmptyAndAwayFromHome()
        {
            PathFindingMap map = Map();
            for (int x = 0; x < map.Width; x++)
            {
                // Row 11 is a wall across the map and lies within reach of the target (6 + 5), so
                // a result there would fail the Empty check.
                map.Set(x, 11, new CellContent(GridElement.Object, null));
            }
            int found = 0;
            int resultX, resultY;

            for (int i = 0; i < 50; i++)
            {
                // Target (8,6), home on the target: Close gives -2..7 cells from the target.
                map.GetCellNearTarget(8, 6, 8, 6, TargetMovePosition.Close, out resultX, out resultY);
                // The choice is random and can fail, in which case both outputs are -1.
                if (resultX < 0)
                {
                    continue;
                }
                found++;
                Assert.InRange(resultX - 8, -2, 7);
                Assert.InRange(resultY - 6, -2, 7);
                // A result at least 4 cells from the target on one axis keeps the tank off its
                // immediate surroundings.
                Assert.True(Math.Abs(resultX - 8) >= 4 || Math.Abs(resultY - 6) >= 4);
                Assert.Equal(GridElement.Empty, map.Get(resultX, resultY).Type);
            }
            // More than 40 successes out of 50 tries are required, so an occasional failure is
            // tolerated.
            Assert.True(found > 40);

            // Around a target off the map nothing is Empty.
            map.GetCellNearTarget(100, 100, 0, 0, TargetMovePosition.Close, out resultX, out resultY);
            Assert.Equal(-1, resultX);
            Assert.Equal(-1, resultY);
        }

        /// <summary>
        /// A 17 by 15 map walkable as Level sets it: '#' Object, 'M' Mine, 'D' Destructable,
        /// 'B' Bonus, 'C' CampSite, anything else (and cells past the rows) Empty.
        /// </summary>
        private static PathFindingMap Map(params string[] rows)
        {
            PathFindingMap map = new PathFindingMap();
            map.WalkableTypes.Add(GridElement.Empty);
            map.WalkableTypes.Add(GridElement.Bonus);

            for (int y = 0; y < map.Height; y++)
            {
                for (int x = 0; x < map.Width; x++)
                {
                    // Rows shorter than the map, and missing rows, count as '.', so an empty
                    // string is a fully Empty row.
                    char c = (y < rows.Length && x < rows[y].Length) ? rows[y][x] : '.';
                    GridElement type = c == '#' ? GridElement.Object : c == 'M' ? GridElement.Mine
                        : c == 'D' ? GridElement.Destructable : c == 'B' ? GridElement.Bonus
                        : c == 'C' ? GridElement.CampSite : GridElement.Empty;
                    map.Set(x, y, new CellContent(type, null));
                }
            }

            return map;
        }

        private static void AssertWalkable(PathFindingMap map, List<CellRef> path)
        {
            // Each step is checked against the one before it, starting from the second cell.
            for (int i = 1; i < path.Count; i++)
            {
                CellRef from = path[i - 1];
                CellRef to = path[i];
                // A step moves at most one cell on each axis.
                Assert.True(Math.Abs(to.X - from.X) <= 1 && Math.Abs(to.Y - from.Y) <= 1);
                Assert.True(map.IsCellWalkable(to.X, to.Y));
                // Both orthogonal corners of a step must be walkable, so no diagonal cuts past a
                // wall; for a straight step these are just the two cells themselves.
                Assert.True(map.IsCellWalkable(from.X, to.Y) && map.IsCellWalkable(to.X, from.Y));
            }
        }
    }
}
