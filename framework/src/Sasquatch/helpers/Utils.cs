namespace Sasquatch.helpers
{
    /// <summary>
    /// Integer geometry helpers; games subclass it to add their own.
    /// </summary>
    public class Utils
    {
        /// <summary>
        /// True when the two boxes overlap; boxes that only touch at an edge do not.
        /// </summary>
        public static bool intersecate(int x1, int y1, int w1, int h1, int x2, int y2, int w2, int h2)
        {
            return x1 < x2 + w2 && x2 < x1 + w1 && y1 < y2 + h2 && y2 < y1 + h1;
        }

        /// <summary>
        /// Integer square root, rounded down; 0 for negative values.
        /// </summary>
        public static int sqrt(int n)
        {
            if (n <= 0)
            {
                return 0;
            }
            // A double holds every int exactly, so its root never rounds up past an integer.
            return (int)System.Math.Sqrt(n);
        }

        public static int pointsDistance(int x1, int y1, int x2, int y2)
        {
            int dx = x2 - x1, dy = y2 - y1;
            return sqrt(dx * dx + dy * dy);
        }
    }
}
