using System;

namespace Vietnam.AI
{
    /// <summary>
    /// The AI's state that lasts between turns, saved inside GameData.
    /// </summary>
    [Serializable]
    public class AIData
    {
        /// <summary>
        /// Turn of the last NVA offensive.
        /// </summary>
        public int LastNVAAttack;
    }
}
