/*
 * Stores the requested scene name where any code can read it, then loads the "Loading" scene.
 */
using UnityEngine;

namespace Vietnam.Helpers
{
   public static class LoadingManager
   {
      public static string SceneToLoad { get; private set; }

      public static void LoadScene(string SceneName)
      {
         SceneToLoad = SceneName;

         Application.LoadLevel("Loading");
      }
   }
}
