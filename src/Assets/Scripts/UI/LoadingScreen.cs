/*
 * Each frame, once LoadingManager.SceneToLoad holds a scene name, loads that scene.
 */
using UnityEngine;
using Vietnam.Helpers;

namespace Assets.Scripts.UI
{
    public class LoadingScreen : MonoBehaviour
    {
        void Update()
        {
            if (LoadingManager.SceneToLoad != null)
            {
                Application.LoadLevel(LoadingManager.SceneToLoad);
            }
        }
    }
}
