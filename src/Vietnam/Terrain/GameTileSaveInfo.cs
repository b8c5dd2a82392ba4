using System;

namespace Vietnam.Terrain
{
    /// <summary>
    /// What a saved game keeps of one playable tile; the rest of the map is rebuilt from the seed.
    /// </summary>
    [Serializable]
    public class GameTileSaveInfo
    {
        /// <summary>
        /// Contact counts, indexed by IntelligenceEventType.
        /// </summary>
        public int[] IntelligenceEvents;
        public bool Jungle;
        public bool Road;
        public bool Rice;
        public bool Rocks;
    }
}
