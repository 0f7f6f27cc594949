using Microsoft.Xna.Framework;

namespace javax.microedition.lcdui.game
{
    /// <summary>
    /// The result of a collision test. It is a value, so a stored result is not changed by the
    /// next test.
    /// </summary>
    public struct collisionInfo
    {
        public bool collides;
        public Vector2 normal;
        public Vector2 position;
        public int quantity;

        public void clear()
        {
            this = new collisionInfo();
        }
    }
}
