/*
 * Shows a number at a hex grid point, placed using the position MapManager's map gives for that
 * point.
 */
using UnityEngine;
using Gamelogic.Grids;
using Vietnam.Terrain;

namespace Vietnam.UI
{
    public class TurnCounter : MonoBehaviour
    {
        public SpriteText Label;
        public void Show(PointyHexPoint Point, int Counter)
        {
            if (Label != null)
            {
                Label.Text = Counter.ToString();
            }
            // Without a MapManager, only the label changes and the counter keeps its current
            // visibility and position.
            if (MapManager.InstanceExists)
            {
                gameObject.SetActive(true);
                transform.position = MapManager.Instance.Map[Point];
            }
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
