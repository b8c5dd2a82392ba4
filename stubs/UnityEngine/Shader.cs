// Stand-in for the Unity engine: Shader, the global shader settings (held, never used for drawing).
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, Color> GlobalColors = new Dictionary<string, Color>();

        public static int globalMaximumLOD { get; set; } = int.MaxValue;

        public static void SetGlobalColor(string propertyName, Color color)
        {
            GlobalColors[propertyName] = color;
        }
    }
}
