// Stand-in for the hex-grid library's missing part: PointList, an ordered list of grid points.
using System.Collections;
using System.Collections.Generic;

namespace Gamelogic.Grids
{
    /// <summary>
    /// A list of points in the order they were added; duplicates are kept.
    /// </summary>
    public class PointList<TPoint> : IEnumerable<TPoint>
        where TPoint : IGridPoint<TPoint>
    {
        private readonly List<TPoint> points;

        public PointList()
        {
            points = new List<TPoint>();
        }

        public PointList(IEnumerable<TPoint> points)
        {
            this.points = new List<TPoint>(points);
        }

        public int Count
        {
            get { return points.Count; }
        }

        public TPoint this[int index]
        {
            get { return points[index]; }
        }

        public void Add(TPoint point)
        {
            points.Add(point);
        }

        public bool Contains(TPoint point)
        {
            return points.Contains(point);
        }

        public int IndexOf(TPoint point)
        {
            return points.IndexOf(point);
        }

        public void RemoveAt(int index)
        {
            points.RemoveAt(index);
        }

        public void Clear()
        {
            points.Clear();
        }

        public IEnumerator<TPoint> GetEnumerator()
        {
            return points.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
