using System.Collections;
using System.Collections.Generic;

namespace javax.microedition.lcdui.game
{
    /// <summary>
    /// An ordered list of layers, painted from index 0 up, so later layers cover earlier ones.
    /// append, insert and remove are queued and take effect, in call order, at doUpdates or at
    /// the start of the next paint. Layers change the manager while it paints them (a sprite
    /// re-adds its particles, physics walks the list), so the list stays as it is until the
    /// paint is over.
    /// </summary>
    public class LayerManager : IEnumerable<Layer>
    {
        private const int SWAP = -3, REMOVE = -2, APPEND = -1;

        private struct Change
        {
            public Layer layer, replacement;
            public int index;
        }

        private readonly List<Layer> layers = new List<Layer>();
        private readonly List<Change> pending = new List<Change>();
        private bool painting;
        private int viewX, viewY, viewW = int.MaxValue, viewH = int.MaxValue;

        public void append(Layer l)
        {
            pending.Add(new Change { layer = l, index = APPEND });
        }

        public void insert(Layer l, int index)
        {
            pending.Add(new Change { layer = l, index = index });
        }

        public void remove(Layer l)
        {
            pending.Add(new Change { layer = l, index = REMOVE });
        }

        /// <summary>
        /// Puts repl where old is, keeping its index. Outside a paint this happens at once, after
        /// the changes queued before it.
        /// </summary>
        public void changeLayer(Layer old, Layer repl)
        {
            pending.Add(new Change { layer = old, replacement = repl, index = SWAP });
            doUpdates();
        }

        /// <summary>
        /// Applies the queued changes; called during a paint it leaves them for the next one. A
        /// layer added again is moved; removing a layer that is not here does nothing.
        /// </summary>
        public void doUpdates()
        {
            if (painting)
            {
                return;
            }
            foreach (Change c in pending)
            {
                if (c.index == SWAP)
                {
                    if (c.layer != c.replacement && layers.Contains(c.layer))
                    {
                        layers.Remove(c.replacement);
                        layers[layers.IndexOf(c.layer)] = c.replacement;
                    }
                    continue;
                }
                layers.Remove(c.layer);
                if (c.index == APPEND)
                {
                    layers.Add(c.layer);
                }
                else if (c.index != REMOVE)
                {
                    layers.Insert(System.Math.Clamp(c.index, 0, layers.Count), c.layer);
                }
            }
            pending.Clear();
        }

        public int size()
        {
            return layers.Count;
        }

        public int getSize()
        {
            return layers.Count;
        }

        public Layer getLayerAt(int index)
        {
            return layers[index];
        }

        /// <summary>
        /// The layer's index, or -1 when it is not in the manager.
        /// </summary>
        public int getLayerIndex(Layer l)
        {
            return layers.IndexOf(l);
        }

        public void setViewWindow(int x, int y, int width, int height)
        {
            viewX = x;
            viewY = y;
            viewW = width;
            viewH = height;
        }

        /// <summary>
        /// Paints the view window with its top-left corner at (x, y): the graphics is translated
        /// by (x - viewX, y - viewY) and clipped to the window, and both are restored afterwards.
        /// Hidden layers are skipped.
        /// </summary>
        public void paint(Graphics g, int x, int y)
        {
            doUpdates();
            int cx = g.getClipX(), cy = g.getClipY(), cw = g.getClipWidth(), ch = g.getClipHeight();
            g.translate(x - viewX, y - viewY);
            g.clipRect(viewX, viewY, viewW, viewH);
            painting = true;
            try
            {
                foreach (Layer l in layers)
                {
                    if (l.isVisible())
                    {
                        l.paint(g);
                    }
                }
            }
            finally
            {
                painting = false;
                g.translate(viewX - x, viewY - y);
                g.setClip(cx, cy, cw, ch);
            }
        }

        public IEnumerator<Layer> GetEnumerator()
        {
            return layers.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
