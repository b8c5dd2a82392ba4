// Stand-in for the Unity engine: the small enums that the scripts name.
namespace UnityEngine
{
    /// <summary>
    /// These enums hold only some of Unity's members (Space has no Self); each member kept has
    /// Unity's value.
    /// </summary>
    public enum Space
    {
        World = 0,
    }

    public enum HideFlags
    {
        DontSave = 52,
    }

    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2,
    }

    public enum TransparencySortMode
    {
        Default = 0,
        Orthographic = 2,
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Default = 7,
    }

    public enum AnimationCullingType
    {
        AlwaysAnimate = 0,
        BasedOnRenderers = 1,
    }

    public enum AnisotropicFiltering
    {
        Disable = 0,
    }
}
