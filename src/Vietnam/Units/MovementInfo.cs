using System;
using Gamelogic.Grids;
using UnityEngine;
using System.Collections.Generic;
using Vietnam.Terrain;

namespace Vietnam.Units
{
    /// <summary>
    /// A struct used to contain information about a unit that's moving.
    /// </summary>
    public struct MovementInfo
    {
        //Movement
        public PointList<PointyHexPoint> Path;
        public PointyHexPoint NextPoint;
        public List<Vector3> MovementNodes;
        public float MovementProgress;

        /// <summary>
        /// Path needs at least two points. The nodes are the path plus one point extrapolated
        /// before the start and one after the end, so the spline has control points at both ends. A
        /// 3-point path gives 5 nodes.
        /// </summary>
        public void UpdateForPath(PointList<PointyHexPoint> Path)
        {
            // Without a map, the previous state is left untouched.
            if (!MapManager.InstanceExists)
                return;

            var map = MapManager.Instance.Map;

            MovementProgress = 0;
            this.Path = Path;
            NextPoint = Path[1];

            if (MovementNodes == null)
                MovementNodes = new List<Vector3>();
            else
                MovementNodes.Clear();

            var delta = Path[1] - Path[0];
            MovementNodes.Add(map[Path[0] - delta]);
            MovementNodes.Add(map[Path[0]]);
            MovementNodes.Add(map[Path[1]]);
            for (int i = 2; i < Path.Count; i++)
                MovementNodes.Add(map[Path[i]]);

            var lastPoint = Path[Path.Count - 1];
            delta = lastPoint - Path[Path.Count - 2];
            MovementNodes.Add(map[lastPoint + delta]);
        }

        public Vector3 GetPosition()
        {
            // Progress from 0 to 1 runs between nodes 1 and 2. Above 1, it moves on to the next
            // segment when one exists.
            if (MovementNodes.Count > 4 && MovementProgress > 1f)
                return MathHelpers.CatmullRom(MovementNodes[1], MovementNodes[2], MovementNodes[3], MovementNodes[4],
                                              Mathf.Clamp01(MovementProgress - 1f));
            return MathHelpers.CatmullRom(MovementNodes[0], MovementNodes[1], MovementNodes[2], MovementNodes[3],
                                              Mathf.Clamp01(MovementProgress));
        }

        public void Reset()
        {
            MovementProgress = 0;
            if (MovementNodes != null)
                MovementNodes.Clear();
            if (Path != null)
                Path = null;
        }

        /// <summary>
        /// Move the progress of the movement to the next node.
        /// </summary>
        /// <returns>True upon success, false when the path is finished and has been reset.</returns>
        public bool ProgressToNextNode()
        {
            // With 4 nodes only the final segment remains, so no further tile can be reached.
            if(MovementNodes.Count <= 4)
            {
                //Weird hack: Units end up progressing one too many times somewhere and try to
                //go past the end of the path. They are simply reset when this happens.
                Reset();
                return false;
            }

            // Dropping a node and a path point together keeps the node count at the path length
            // plus two. Subtracting 1 carries any overshoot into the new segment.
            MovementNodes.RemoveAt(0);
            Path.RemoveAt(0);
            MovementProgress--;
            NextPoint = Path[1];
            return true;
        }
    }
}
