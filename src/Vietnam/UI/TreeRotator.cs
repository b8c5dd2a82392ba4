using UnityEngine;

namespace Vietnam.UI
{
    public class TreeRotator : MonoBehaviour
    {
        #region Functions

        /// <summary>
        /// Rotates tree tiles got make them appear flat on board
        /// </summary>
        public void OnSpawnedTile()
        {
            //Called when map tile is instantiated
            this.transform.rotation = Quaternion.Euler(new Vector3(-90, 180, 0));
        }

        #endregion
    }
}
