using javax.microedition.lcdui;

namespace com.RP.custom
{
    /// <summary>
    /// The track trail under the runners: one image repeated across the clip at a fixed y, shifted
    /// left by the camera x so it scrolls with the track.
    /// </summary>
    public class Trails
    {
        private Image trail;

        public Trails(Image image)
        {
            trail = image;
        }

        public void paint(Graphics g, int cameraX, int y)
        {
            int w = trail.getWidth();
            int right = g.getClipX() + g.getClipWidth();
            for (int x = g.getClipX() - (cameraX % w); x < right; x += w)
                g.drawImage(trail, x, y, Graphics.TOP | Graphics.LEFT);
        }
    }
}
