// Stand-in for the Unity engine: Mesh, a geometry asset (no vertices are kept).
namespace UnityEngine
{
    public class Mesh : Object
    {
    }
}
