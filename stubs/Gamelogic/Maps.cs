// Stands in for Gamelogic Grids' maps: grid point <-> position, with flip, reflect, window alignment.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Gamelogic.Grids
{
    public enum MapAlignment
    {
        TopLeft, TopCenter, TopRight,
        MiddleLeft, MiddleCenter, MiddleRight,
        BottomLeft, BottomCenter, BottomRight,
        None
    }

    public enum MapPlane { XY, XZ }

    // Point -> position of the cell's centre, and position -> the point of the cell holding it.
    public interface IMap<TPoint>
    {
        Vector2 this[TPoint point] { get; }
        TPoint this[Vector2 position] { get; }
        IMap3D<TPoint> To3DXY();
        IMap3D<TPoint> To3DXZ();
    }

    public interface IMap3D<TPoint>
    {
        Vector3 this[TPoint point] { get; }
        TPoint this[Vector3 position] { get; }
    }

    // A map made of a forward and an inverse function; each operation wraps both.
    public class Map<TPoint> : IMap<TPoint>
    {
        private readonly Func<TPoint, Vector2> toPosition;
        private readonly Func<Vector2, TPoint> toPoint;
        // Size of one cell in map space.
        protected readonly Vector2 cellDimensions;

        public Map(Func<TPoint, Vector2> toPosition, Func<Vector2, TPoint> toPoint, Vector2 cellDimensions)
        {
            this.toPosition = toPosition;
            this.toPoint = toPoint;
            this.cellDimensions = cellDimensions;
        }

        protected Map(Map<TPoint> map) : this(map.toPosition, map.toPoint, map.cellDimensions)
        {
        }

        public Vector2 this[TPoint point]
        {
            get { return toPosition(point); }
        }

        public TPoint this[Vector2 position]
        {
            get { return toPoint(position); }
        }

        // Mirrors the vertical axis: y -> -y.
        public Map<TPoint> ReflectAboutX()
        {
            Func<Vector2, Vector2> reflect = v => new Vector2(v.x, -v.y);
            return new Map<TPoint>(p => reflect(toPosition(p)), v => toPoint(reflect(v)), cellDimensions);
        }

        public Map<TPoint> Translate(Vector2 offset)
        {
            return new Map<TPoint>(p => toPosition(p) + offset, v => toPoint(v - offset), cellDimensions);
        }

        public WindowedMap<TPoint> WithWindow(Rect window)
        {
            return new WindowedMap<TPoint>(this, window);
        }

        public IMap3D<TPoint> To3DXY()
        {
            return new Map3D<TPoint>(p => { var v = toPosition(p); return new Vector3(v.x, v.y, 0); },
                v => toPoint(new Vector2(v.x, v.y)));
        }

        public IMap3D<TPoint> To3DXZ()
        {
            return new Map3D<TPoint>(p => { var v = toPosition(p); return new Vector3(v.x, 0, v.y); },
                v => toPoint(new Vector2(v.x, v.z)));
        }
    }

    internal class Map3D<TPoint> : IMap3D<TPoint>
    {
        private readonly Func<TPoint, Vector3> toPosition;
        private readonly Func<Vector3, TPoint> toPoint;

        public Map3D(Func<TPoint, Vector3> toPosition, Func<Vector3, TPoint> toPoint)
        {
            this.toPosition = toPosition;
            this.toPoint = toPoint;
        }

        public Vector3 this[TPoint point]
        {
            get { return toPosition(point); }
        }

        public TPoint this[Vector3 position]
        {
            get { return toPoint(position); }
        }
    }

    // Cell (x, y) is centred on (x * width, y * height); a position belongs to the nearest centre.
    public class RectMap : Map<RectPoint>
    {
        public RectMap(Vector2 cellDimensions)
            : base(p => new Vector2(p.X * cellDimensions.x, p.Y * cellDimensions.y),
                v => new RectPoint(Nearest(v.x / cellDimensions.x), Nearest(v.y / cellDimensions.y)),
                cellDimensions)
        {
        }

        // Swaps the point's coordinates: grid X runs along the vertical axis, Y along the horizontal.
        public Map<RectPoint> FlipXY()
        {
            Func<RectPoint, RectPoint> flip = p => new RectPoint(p.Y, p.X);
            return new Map<RectPoint>(p => this[flip(p)], v => flip(this[v]), cellDimensions);
        }

        private static int Nearest(float value)
        {
            return (int)Math.Floor(value + 0.5f);
        }
    }

    // A map placed in a window (y up): the Align methods move the grid's bounding box (cells
    // included) to the window's side or centre.
    public class WindowedMap<TPoint> : Map<TPoint>
    {
        private readonly Rect window;

        public WindowedMap(Map<TPoint> map, Rect window) : base(map)
        {
            this.window = window;
        }

        public IMap<TPoint> AlignTopLeft(IEnumerable<TPoint> grid) { return Align(grid, 0, 1); }
        public IMap<TPoint> AlignTopCenter(IEnumerable<TPoint> grid) { return Align(grid, 0.5f, 1); }
        public IMap<TPoint> AlignTopRight(IEnumerable<TPoint> grid) { return Align(grid, 1, 1); }
        // Right side only; the vertical position is kept.
        public IMap<TPoint> AlignRight(IEnumerable<TPoint> grid) { return Align(grid, 1, null); }
        public IMap<TPoint> AlignMiddleLeft(IEnumerable<TPoint> grid) { return Align(grid, 0, 0.5f); }
        public IMap<TPoint> AlignMiddleCenter(IEnumerable<TPoint> grid) { return Align(grid, 0.5f, 0.5f); }
        public IMap<TPoint> AlignMiddleRight(IEnumerable<TPoint> grid) { return Align(grid, 1, 0.5f); }
        public IMap<TPoint> AlignBottomLeft(IEnumerable<TPoint> grid) { return Align(grid, 0, 0); }
        public IMap<TPoint> AlignBottomCenter(IEnumerable<TPoint> grid) { return Align(grid, 0.5f, 0); }
        public IMap<TPoint> AlignBottomRight(IEnumerable<TPoint> grid) { return Align(grid, 1, 0); }

        // Lines the box up with the window at fraction (ax, ay) of each (0 = left/bottom); null
        // leaves that axis as it is.
        private IMap<TPoint> Align(IEnumerable<TPoint> grid, float? ax, float? ay)
        {
            var centres = grid.Select(p => this[p]).ToList();
            float xMin = centres.Min(c => c.x) - cellDimensions.x / 2;
            float xMax = centres.Max(c => c.x) + cellDimensions.x / 2;
            float yMin = centres.Min(c => c.y) - cellDimensions.y / 2;
            float yMax = centres.Max(c => c.y) + cellDimensions.y / 2;

            var offset = new Vector2(
                ax.HasValue ? Between(window.xMin, window.xMax, ax.Value) - Between(xMin, xMax, ax.Value) : 0,
                ay.HasValue ? Between(window.yMin, window.yMax, ay.Value) - Between(yMin, yMax, ay.Value) : 0);
            return Translate(offset);
        }

        private static float Between(float min, float max, float t)
        {
            return min + (max - min) * t;
        }
    }

    public static class GridBuilderUtils
    {
        // No cameras here: screen space is canvas space, so this is the point in the grid
        // object's local space.
        public static Vector3 ScreenToWorld(GameObject gridRoot, Vector3 screenPoint)
        {
            return gridRoot.transform.InverseTransformPoint(screenPoint);
        }
    }
}
