/*
 * Shows a timed popup when achievement levels are earned. Start subscribes OnEarnAchievement to
 * the Achievements singleton's OnEarnLevel event, and OnDestroy unsubscribes it. Each earned level
 * is queued. When the panel is inactive and the queue has entries, Update folds the whole queue
 * into one message, clears the queue and brings the panel in. The timer counts down only while the
 * panel is active and not transitioning, and it dismisses the panel once it drops below zero.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Vietnam.GameSystems;

namespace Vietnam.UI
{
    public class AchievementToast : MonoBehaviour
    {

        public int DisplayTime = 5;

        public UIPanel Panel;

        public SpriteText Label;

        /// <summary>
        /// Filled by the event handler and emptied all at once whenever a toast is built.
        /// </summary>
        List<QueuedAchievement> ProcessingAchievements;
        float ShowTimer = 0.0f;

        // Use this for initialization
        void Start()
        {
            if (Achievements.InstanceExists)
            {
                Achievements.Instance.OnEarnLevel += new Action<Achievement,AchievementLevel>(OnEarnAchievement);
            }

            ProcessingAchievements = new List<QueuedAchievement>();
            Panel.gameObject.SetActive(false);
        }

        void OnDestroy()
        {
            if (Achievements.InstanceExists)
            {
                Achievements.Instance.OnEarnLevel -= new Action<Achievement, AchievementLevel>(OnEarnAchievement);
            }
        }

        // Update is called once per frame
        void Update()
        {
            //Check for hide? and fade?
            if( Panel.gameObject.activeSelf && Panel.IsTransitioning == false && ShowTimer > 0.0f )
            {
                ShowTimer -= Time.deltaTime;

                if (ShowTimer < 0.0f)
                    Panel.Dismiss();
            }

            //check for new achievements
            if( !Panel.gameObject.activeSelf && ProcessingAchievements.Count > 0 )
            {
                // At most one rank entry is taken out, the first one found, so it gets its own
                // promotion line.
                QueuedAchievement? Rank = null;

                for (int i = 0; i < ProcessingAchievements.Count; i++)
                {
                    if (ProcessingAchievements[i].Achievement.Name == Achievements.Rank)
                    {
                        Rank = ProcessingAchievements[i];
                        ProcessingAchievements.RemoveAt(i);

                        break;
                    }
                }

                String Description = String.Empty;

                // Three queued awards give "You have been awarded\n" plus the first name and "
                // (and 2 more)".
                if(ProcessingAchievements.Count>0)
                {
                    Description += "You have been awarded\n" + ProcessingAchievements[0].Level.AchievementName;

                    if(ProcessingAchievements.Count>1)
                        Description += String.Format(" (and {0} more)", ProcessingAchievements.Count - 1);
                }

                if( Rank != null)
                {
                    if(!String.IsNullOrEmpty(Description))
                        Description += "\n";

                    Description += "You have been promoted to " + Rank.Value.Level.AchievementName;
                }

                this.Label.Text = Description;

                // Levels earned while the panel is active wait in the queue until the panel's
                // object is inactive again.
                ProcessingAchievements.Clear();

                // The countdown starts only once BringIn's transition has ended, because Update
                // skips frames where the panel is transitioning.
                ShowTimer = DisplayTime;
                Panel.BringIn();
            }
        }

        void OnEarnAchievement(Achievement OwningAchievement, AchievementLevel Level)
        {
            ProcessingAchievements.Add( new QueuedAchievement{ Achievement = OwningAchievement, Level = Level } );
            //Ready for the next update then		
        }
    }
}
