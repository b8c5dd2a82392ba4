/*
 * Plays a sequence of sprites one after another, each fading in, holding and fading out, then
 * loads the MainMenu scene. Awake hides every sprite so only the one at SpriteIndex is ever
 * switched on, and Update drives the whole sequence from the time spent on the current sprite.
 */
using UnityEngine;
using Vietnam.Helpers;

namespace Vietnam.UI
{
    /// <summary>
    /// Shows a splash screen sequence before loading the main menu
    /// </summary>
    public class SplashScreen : MonoBehaviour
    {
        public SpriteRoot[] Sprites;

        private int SpriteIndex = 0;
        /// <summary>
        /// Seconds elapsed on the current sprite; reset to 0 whenever the index advances.
        /// </summary>
        private float SpriteFadeProgress = 0;
        public float FadeTime = 0.5f;
        public float ShowTime = 3;

        private void Update()
        {
            // Once the index passes the last sprite, each Update goes to the else branch and
            // requests the MainMenu scene.
            if (SpriteIndex < Sprites.Length)
            {
                SpriteRoot CurrentSprite = Sprites[SpriteIndex];
                if (CurrentSprite != null)
                {
                    SpriteFadeProgress += Time.deltaTime;

                    // Each sprite lasts FadeTime * 2 + ShowTime seconds, which is 4 with the
                    // defaults, and a click, tap or Escape cuts it short.
                    if (SpriteFadeProgress > FadeTime * 2 + ShowTime || Input.GetMouseButtonDown(0) || Input.GetKeyDown(KeyCode.Escape))
                    {
                        // Advance to next sprite
                        CurrentSprite.gameObject.SetActive(false);
                        SpriteIndex++;
                        SpriteFadeProgress = 0;
                    }
                    else
                    {
                        CurrentSprite.gameObject.SetActive(true);

                        // Fade-out phase: with the defaults, at 3.75 seconds alpha is (4 - 3.75) /
                        // 0.5 = 0.5.
                        if (SpriteFadeProgress > FadeTime + ShowTime)
                        {
                            float Alpha = (FadeTime * 2 + ShowTime - SpriteFadeProgress) / FadeTime;
                            CurrentSprite.Color = new Color(1, 1, 1, Alpha);
                        }
                        else if (SpriteFadeProgress > FadeTime)
                        {
                            CurrentSprite.Color = Color.white;
                        }
                        else
                        {
                            // Fade-in phase: alpha rises from 0 to 1 over the first FadeTime
                            // seconds.
                            float Alpha = SpriteFadeProgress / FadeTime;
                            CurrentSprite.Color = new Color(1, 1, 1, Alpha);
                        }
                    }
                }
                else
                {
                    // Null entries in Sprites are skipped without any delay.
                    SpriteIndex++;
                    SpriteFadeProgress = 0;
                }
            }
            else
            {
                // No more splash images - load main menu
                LoadingManager.LoadScene("MainMenu");
            }
        }

        /// <summary>
        /// Hides all sprites up front, and turns on touch-to-mouse simulation so a touch registers
        /// as GetMouseButtonDown(0) and tapping skips a sprite.
        /// </summary>
        private void Awake()
        {
            for (int i = 0; i < Sprites.Length; i++)
            {
                SpriteRoot CurrentSprite = Sprites[i];
                if (CurrentSprite != null) CurrentSprite.gameObject.SetActive(false);
            }

            // Enable mouse input
            Input.simulateMouseWithTouches = true;
        }
    }
}
