namespace javax.microedition.lcdui.game
{
    /// <summary>
    /// Something with a position and a size that a LayerManager paints. The position is kept as
    /// float, so sprites can move by fractions of a pixel. A new layer is visible.
    /// </summary>
    public abstract class Layer
    {
        protected float X, Y;
        protected int width, height;
        private bool visible = true;

        public float getX()
        {
            return X;
        }

        public float getY()
        {
            return Y;
        }

        public void setPosition(float x, float y)
        {
            X = x;
            Y = y;
        }

        public void move(int dx, int dy)
        {
            X += dx;
            Y += dy;
        }

        public int getWidth()
        {
            return width;
        }

        public int getHeight()
        {
            return height;
        }

        protected void setWidth(int width)
        {
            this.width = width;
        }

        protected void setHeight(int height)
        {
            this.height = height;
        }

        public bool isVisible()
        {
            return visible;
        }

        public void setVisible(bool visible)
        {
            this.visible = visible;
        }

        public abstract void paint(Graphics g);
    }
}
