using System.Linq;
using Gamelogic.Grids;
using UnityEngine;
using Xunit;

namespace Vietnam.Tests
{
    /// <summary>The hex rules that every path, range and placement in the game rests on.</summary>
    public class GridTests
    {
        [Fact]
        public void DistanceAndNeighboursFollowTheHexes()
        {
            PointyHexPoint origin = new PointyHexPoint(2, 3);
            PointyHexPoint[] neighbours = origin.GetNeighbors().ToArray();
            Assert.Equal(6, neighbours.Distinct().Count());
            Assert.All(neighbours, n => Assert.Equal(1, n.DistanceFrom(origin)));
            Assert.Equal(7, origin.GetUsAndNeighbours().Count());
            // Two steps east and one north-west: the north-west step undoes half of the second east step.
            Assert.Equal(2, (origin + PointyHexPoint.East + PointyHexPoint.East + PointyHexPoint.NorthWest).DistanceFrom(origin));
            Assert.Equal(3, new PointyHexPoint(3, -3).Magnitude());
            Assert.Equal(new PointyHexPoint(-2, -3), origin.Rotate180());
        }

        [Fact]
        public void WorldPositionsRoundTripOnTheGameMapShape()
        {
            // Shaped and placed as MapManager.InitializeMap does for a 12 x 10 map of radius 1.
            int width = 12, height = 10;
            Vector2 tile = new Vector2(2f * Mathf.Sin(Mathf.PI / 3), 2f);
            PointyHexGrid<int> grid = PointyHexGrid<int>.BeginShape().Rectangle(width + 10, height + 12).Translate(-2, -6).EndShape();
            Map3DXZ<PointyHexPoint> map = (Map3DXZ<PointyHexPoint>)new PointyHexMap(tile)
                .AnchorCellMiddleCenter()
                .Translate(-10f, -8f)
                .To3DXZ();

            Assert.Equal((width + 10) * (height + 12), grid.Count());
            foreach (PointyHexPoint p in grid)
            {
                Vector3 centre = map[p];
                Assert.Equal(p, map[centre]);
                // A click near the edge of the hex still lands on it.
                Assert.Equal(p, map[centre + new Vector3(0.6f, 0, 0.6f)]);
            }
            Assert.Equal(tile.x, (map[PointyHexPoint.East] - map[PointyHexPoint.Zero]).x, 3);
        }
    }
}
