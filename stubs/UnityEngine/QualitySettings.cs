// Stand-in for the Unity engine: QualitySettings, the render quality settings (held, nothing is drawn).
namespace UnityEngine
{
    public static class QualitySettings
    {
        public static AnisotropicFiltering anisotropicFiltering { get; set; }

        public static int antiAliasing { get; set; }

        public static int masterTextureLimit { get; set; }
    }
}
