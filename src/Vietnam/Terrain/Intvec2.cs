/*
 * Defines a mutable value pair of integer X and Y coordinates.
 */
namespace Vietnam.Terrain
{
    public struct IntVec2
    {
        public int X;
        public int Y;

        public IntVec2(int X, int Y)
        {
            this.X = X;
            this.Y = Y;
        }
    }
}
