using System;
using UnityEngine;
using Vietnam.GameSystems;

namespace Vietnam.UI
{
    public class AchievementItemController : MonoBehaviour, IArrangeable
    {
        public String AchievementID;
        public String NegativeAchievementID;
        public int RequiredLevel = 1;
        public int NegativeRequiredLevel = -1;

        /// <summary>
        /// MonoBehaviour.Start() calls us, AchievementItemArranger.Start() calls us,
        /// and we can't guarantee that one or the other gets called... so we track
        /// which one got there first.
        /// </summary>
        bool Initialized = false;


        #region Properties

        public bool IsActive
        {
            get { return gameObject.activeSelf; }
        }

        public GameObject go
        {
            get { return this.gameObject; }
        }
        #endregion

        #region Internal Methods

        // Use this for initialization
        public virtual void Start()
        {
            if (Initialized)
                return;

            Initialized = true;

            // Without an Achievements instance the object's active state is left unchanged.
            if (Achievements.InstanceExists)
            {
                bool Active = false;
                if (Achievements.Instance[AchievementID].Level >= RequiredLevel)
                    Active = true;

                // A negative achievement at or above its level hides the item even if the positive
                // one qualifies.
                if (!String.IsNullOrEmpty(NegativeAchievementID))
                {
                    if (Achievements.Instance[NegativeAchievementID].Level >= NegativeRequiredLevel)
                        Active = false;
                }

                gameObject.SetActive(Active);
            }
        }

        #endregion
    }
}
