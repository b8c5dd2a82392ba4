using UnityEngine;

namespace Vietnam.UI
{
    public class TutorialPanel : MonoBehaviour
    {
        public bool Showing { get; private set; }

        /// <summary>
        /// Returns true if the panel is in a position it can be advanced (to be used by the tutorial controller)
        /// </summary>
        public bool CanAdvance
        {
            // Advancing is blocked only while the panel is showing and still moving in or out.
            get { return Showing && !Panel.IsTransitioning || !Showing; }
        }

        public UIPanel Panel;
        public SpriteText Label;

        public void Show(string Line)
        {
            // Update brings the panel in if the call here is skipped because of an active
            // transition.
            if (!Panel.gameObject.activeInHierarchy) Panel.BringIn();

            if (Label != null) Label.Text = Line;

            Showing = true;
        }

        public void Hide()
        {
            Showing = false;
        }

        private void Update()
        {
            // Update matches the panel to Showing only between transitions, so a Hide during a
            // bring-in dismisses afterwards.
            if (!Panel.IsTransitioning)
            {
                if (Panel.gameObject.activeInHierarchy && !Showing)
                {
                    Panel.Dismiss();
                }
                else if (!Panel.gameObject.activeInHierarchy && Showing)
                {
                    Panel.BringIn();
                }
            }
        }

        private void Awake()
        {
            // Ensure panel starts deactivated
            Hide();
            Panel.gameObject.SetActive(false);
        }
    }
}
