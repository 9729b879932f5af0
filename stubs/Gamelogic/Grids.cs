// Stands in for Gamelogic Grids: rect points, rect grids and their shapes, neighbours and A*.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Gamelogic.Grids
{
    public enum RectNeighborType { Main, Diagonals, MainAndDiagonals }

    public struct RectPoint : IEquatable<RectPoint>
    {
        public static readonly RectPoint North = new RectPoint(0, 1);
        public static readonly RectPoint East = new RectPoint(1, 0);
        public static readonly RectPoint South = new RectPoint(0, -1);
        public static readonly RectPoint West = new RectPoint(-1, 0);

        public int X { get; private set; }
        public int Y { get; private set; }

        public RectPoint(int x, int y) : this()
        {
            X = x;
            Y = y;
        }

        public RectPoint MoveBy(RectPoint step) { return this + step; }

        public RectPoint MoveBackBy(RectPoint step) { return this - step; }

        public RectPoint Subtract(RectPoint other) { return this - other; }

        // Manhattan distance: 1 for the four main neighbours.
        public int DistanceFrom(RectPoint other)
        {
            return Math.Abs(X - other.X) + Math.Abs(Y - other.Y);
        }

        // Colours the plane periodically: x0 colours along X, y1 rows, each row block shifted by x1.
        // Gives x0 * y1 colours.
        public int GetColor(int x0, int x1, int y1)
        {
            int block = (int)Math.Floor((double)Y / y1);
            int row = Y - block * y1;
            int column = ((X - block * x1) % x0 + x0) % x0;
            return column + x0 * row;
        }

        public static RectPoint operator +(RectPoint a, RectPoint b) { return new RectPoint(a.X + b.X, a.Y + b.Y); }

        public static RectPoint operator -(RectPoint a, RectPoint b) { return new RectPoint(a.X - b.X, a.Y - b.Y); }

        public static bool operator ==(RectPoint a, RectPoint b) { return a.Equals(b); }

        public static bool operator !=(RectPoint a, RectPoint b) { return !a.Equals(b); }

        public bool Equals(RectPoint other) { return X == other.X && Y == other.Y; }

        public override bool Equals(object obj) { return obj is RectPoint && Equals((RectPoint)obj); }

        public override int GetHashCode() { return X * 7919 + Y; }

        public override string ToString() { return "(" + X + ", " + Y + ")"; }
    }

    public struct VectorPoint
    {
        public int X { get; private set; }
        public int Y { get; private set; }

        public VectorPoint(int x, int y) : this()
        {
            X = x;
            Y = y;
        }
    }

    // A VectorPoint with plain fields, as the inspector shows it.
    [Serializable]
    public class InspectableVectorPoint
    {
        public int x;
        public int y;

        public InspectableVectorPoint(VectorPoint point)
        {
            x = point.X;
            y = point.Y;
        }
    }

    // A grid seen only through its points.
    public interface IGrid<TPoint> : IEnumerable<TPoint>
    {
        object this[TPoint point] { get; }
        bool Contains(TPoint point);
        IEnumerable<TPoint> GetNeighbors(TPoint point);
        IGrid<TNewCell, TPoint> CloneStructure<TNewCell>();
    }

    public interface IGrid<TCell, TPoint> : IGrid<TPoint>
    {
        new TCell this[TPoint point] { get; set; }
    }

    public class RectGrid<T> : IGrid<T, RectPoint>
    {
        private static readonly RectPoint[] Main = { RectPoint.North, RectPoint.East, RectPoint.South, RectPoint.West };
        private static readonly RectPoint[] Diagonals =
            { new RectPoint(1, 1), new RectPoint(1, -1), new RectPoint(-1, -1), new RectPoint(-1, 1) };

        // Points in row order: by X, then Y.
        private readonly List<RectPoint> points;
        private readonly Dictionary<RectPoint, T> cells;
        private RectPoint[] neighborDirections = Main;

        public RectGrid(IEnumerable<RectPoint> shape)
        {
            points = shape.Distinct().OrderBy(p => p.X).ThenBy(p => p.Y).ToList();
            cells = points.ToDictionary(p => p, p => default(T));
        }

        public static RectOp<T> BeginShape()
        {
            return new RectOp<T>();
        }

        public T this[RectPoint point]
        {
            get { return cells[point]; }
            set
            {
                if (!Contains(point)) throw new ArgumentOutOfRangeException("point", point + " is not in the grid");
                cells[point] = value;
            }
        }

        object IGrid<RectPoint>.this[RectPoint point]
        {
            get { return this[point]; }
        }

        public bool Contains(RectPoint point)
        {
            return cells.ContainsKey(point);
        }

        public void SetNeighborsMain() { neighborDirections = Main; }

        public void SetNeighborsDiagonals() { neighborDirections = Diagonals; }

        public void SetNeighborsMainAndDiagonals() { neighborDirections = Main.Concat(Diagonals).ToArray(); }

        public IEnumerable<RectPoint> GetNeighbors(RectPoint point)
        {
            return neighborDirections.Select(d => point + d).Where(Contains);
        }

        // Same points and neighbours, cells of another type (all default).
        public IGrid<TNewCell, RectPoint> CloneStructure<TNewCell>()
        {
            var clone = new RectGrid<TNewCell>(points);
            clone.neighborDirections = neighborDirections;
            return clone;
        }

        public void TransformValues(Func<T, T> transform)
        {
            foreach (var point in points)
            {
                cells[point] = transform(cells[point]);
            }
        }

        public IEnumerator<RectPoint> GetEnumerator()
        {
            return points.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    // Builds a grid's shape: Rectangle(..).Translate(..).Union().Rectangle(..)...EndShape().
    public class RectOp<T>
    {
        private readonly HashSet<RectPoint> joined = new HashSet<RectPoint>();
        private List<RectPoint> current = new List<RectPoint>();

        // Points (0..width-1, 0..height-1).
        public RectOp<T> Rectangle(int width, int height)
        {
            current = (from x in Enumerable.Range(0, width)
                       from y in Enumerable.Range(0, height)
                       select new RectPoint(x, y)).ToList();
            return this;
        }

        public RectOp<T> Translate(int x, int y)
        {
            var offset = new RectPoint(x, y);
            current = current.Select(p => p + offset).ToList();
            return this;
        }

        // Joins the shape so far with the next one.
        public RectOp<T> Union()
        {
            joined.UnionWith(current);
            current = new List<RectPoint>();
            return this;
        }

        public RectGrid<T> EndShape()
        {
            Union();
            return new RectGrid<T>(joined);
        }
    }

    public static class GridExtensions
    {
        // A copy of the grid with each cell cast to TNewCell.
        public static IGrid<TNewCell, TPoint> CastValues<TNewCell, TPoint>(this IGrid<TPoint> grid)
        {
            var result = grid.CloneStructure<TNewCell>();
            foreach (var point in grid)
            {
                result[point] = (TNewCell)grid[point];
            }

            return result;
        }

        // A* over the grid's neighbours: the path from start to goal, both included; empty when
        // there is none. Only accessible cells are entered.
        public static IEnumerable<TPoint> AStar<TCell, TPoint>(this IGrid<TCell, TPoint> grid, TPoint start, TPoint goal,
            Func<TPoint, TPoint, float> heuristicCostEstimate, Func<TCell, bool> isAccessible,
            Func<TPoint, TPoint, float> neighborToNeighborCost)
        {
            var path = new List<TPoint>();
            if (!grid.Contains(start) || !grid.Contains(goal)) return path;

            var cameFrom = new Dictionary<TPoint, TPoint>();
            var costSoFar = new Dictionary<TPoint, float> { { start, 0 } };
            var estimate = new Dictionary<TPoint, float> { { start, heuristicCostEstimate(start, goal) } };
            var open = new List<TPoint> { start };
            var closed = new HashSet<TPoint>();

            while (open.Count > 0)
            {
                // The lowest estimate; ties go to the earliest opened.
                var current = open.OrderBy(p => estimate[p]).First();
                if (current.Equals(goal))
                {
                    for (var p = goal; ; p = cameFrom[p])
                    {
                        path.Insert(0, p);
                        if (!cameFrom.ContainsKey(p)) return path;
                    }
                }

                open.Remove(current);
                closed.Add(current);
                foreach (var neighbor in grid.GetNeighbors(current))
                {
                    if (closed.Contains(neighbor) || !isAccessible(grid[neighbor])) continue;

                    float cost = costSoFar[current] + neighborToNeighborCost(current, neighbor);
                    float known;
                    if (costSoFar.TryGetValue(neighbor, out known) && cost >= known) continue;

                    cameFrom[neighbor] = current;
                    costSoFar[neighbor] = cost;
                    estimate[neighbor] = cost + heuristicCostEstimate(neighbor, goal);
                    if (!open.Contains(neighbor)) open.Add(neighbor);
                }
            }

            return path;
        }
    }
}
