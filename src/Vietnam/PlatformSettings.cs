/*
 * Applies fixed display, frame-rate and quality settings when the singleton wakes, and lowers
 * texture resolution on small screens or low-memory devices.
 */
using UnityEngine;

namespace Vietnam
{
    public class PlatformSettings : Singleton<PlatformSettings>
    {
        public int DefaultScreenSleepTime = 120;
        public int MSAALevel = 4;
        public int EditorFPS = -1;
        public int ReleaseFPS = 30;
        public int ResolutionForLowTextures = 1024;
        public int MemoryForLowTextures = 512;

        protected override void Awake()
        {
            base.Awake();
            Screen.sleepTimeout = DefaultScreenSleepTime;
            Application.targetFrameRate = ReleaseFPS;
            QualitySettings.anisotropicFiltering = AnisotropicFiltering.Disable;
            QualitySettings.antiAliasing = MSAALevel;

            if (Screen.width <= ResolutionForLowTextures ||
                 (SystemInfo.systemMemorySize + SystemInfo.graphicsMemorySize) <= MemoryForLowTextures)
            {
                // A limit of 1 skips the top mipmap, halving texture size; used when width is at
                // most 1024 or combined memory is at most 512 MB.
                QualitySettings.masterTextureLimit = 1;
            }
        }
    }
}
