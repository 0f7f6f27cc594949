using System;
using Microsoft.Xna.Framework;
using javax.microedition.lcdui;
using javax.microedition.lcdui.game;
using Image = javax.microedition.lcdui.Image;

namespace Sasquatch.fx
{
    /// <summary>
    /// A burst of up to max particles from the sprite's position. Each particle flies off in its
    /// own direction, slowed by a little gravity, steps through the frame sequence (HOLD paints a
    /// frame) and fades out with it. The sprite itself is never drawn.
    /// </summary>
    public class Particles : Sprite
    {
        public const int HOLD = 3;
        public const float GRAVITY = 0.15f;

        private static Random random = new Random();

        private int max;
        private int count;
        private int age;
        private float[] px, py, vx, vy;

        public Particles(Image image, int frameWidth, int frameHeight, int max)
            : base(image, frameWidth, frameHeight)
        {
            this.max = max;
        }

        /// <summary>
        /// Starts a new burst of k particles. The arrays are new each time, so a clone bursts on
        /// its own.
        /// </summary>
        public void initSystem(int k)
        {
            count = Math.Min(k, max);
            age = 0;
            px = new float[count];
            py = new float[count];
            vx = new float[count];
            vy = new float[count];
            for (int i = 0; i < count; i++)
            {
                double angle = random.NextDouble() * Math.PI * 2;
                float speed = 1 + (float)random.NextDouble() * 2;
                px[i] = getX();
                py[i] = getY();
                vx[i] = (float)Math.Cos(angle) * speed;
                vy[i] = (float)Math.Sin(angle) * speed - 1;
            }
        }

        public override void paint(Graphics g)
        {
            int[] sequence = getFrameSequence();
            int life = sequence.Length * HOLD;
            if (!isVisible() || count == 0 || age >= life)
                return;
            Image frame = pics[sequence[age / HOLD]];
            byte alpha = (byte)(255 * (life - age) / life);
            for (int i = 0; i < count; i++)
            {
                g.drawImage(frame, (int)px[i], (int)py[i], 20, TRANS_NONE, 0, Vector2.Zero, 1, alpha);
                px[i] += vx[i];
                py[i] += vy[i];
                vy[i] += GRAVITY;
            }
            age++;
        }
    }
}
