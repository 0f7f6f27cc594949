/*
 * Implements a sprite for a MIDP-style game layer on top of XNA textures. An image is cut into
 * equal frames, and each frame is kept both as its own Image for drawing and as a Color array for
 * pixel collision; a frame sequence maps animation positions to those frames. paint culls the
 * sprite against the screen and then calls update. update clears the per-frame collision results,
 * runs the stepped movement in environmentPhisycs when enabled and adds gravity; paint then draws
 * the current frame and any trail. Movement is tested against a tile layer and against sprites
 * found through the LayerManager, and pixel-level hits add normals that getCollisionNormal
 * averages and doPhysics uses to bounce the speed. Collision queries reuse shared state (the C
 * object, the normal list, the near-object list), so each query overwrites what the previous one
 * left there.
 */
using System;
using Microsoft.Xna.Framework;
using javax.microedition.lcdui;
using Sasquatch.helpers;
using Color = Microsoft.Xna.Framework.Graphics.Color;
using System.Collections.Generic;
using Image = javax.microedition.lcdui.Image;

namespace javax.microedition.lcdui.game
{
    /// <summary>
    /// Sprite contains a method to paint a sprite into the graphics object.
    /// </summary>
    public class Sprite : Layer
    {
        /// <summary>
        /// Counts sprites that passed the on-screen test in paint. Nothing in this class resets it,
        /// so a reader that wants a per-frame count has to zero it.
        /// </summary>
        public static int SpritesPainted = 0;
        /// <summary>
        /// Compared in the broad-phase search with each layer's direct base type, so only layers
        /// whose class derives directly from Sprite count as obstacles. A plain Sprite instance has
        /// Layer as its base type and does not match.
        /// </summary>
        private static Type SPRITETYPE = Type.GetType("javax.microedition.lcdui.game.Sprite");
        /* transformation types */
        public const int TRANS_NONE = 0;
        /// <summary>
        /// Transform codes are stored by setTransform and handed unchanged to Graphics.drawImage;
        /// nothing in this class interprets them.
        /// </summary>
        public const int TRANS_ROT90 = 5;
        public const int TRANS_ROT180 = 3;
        public const int TRANS_ROT270 = 6;
        public const int TRANS_MIRROR = 2;
        public const int TRANS_MIRROR_ROT90 = 7;
        public const int TRANS_MIRROR_ROT180 = 1;
        public const int TRANS_MIRROR_ROT270 = 4;

        /// <summary>
        /// Offset of the reference pixel from the sprite's top-left, read by getRefPixelX and
        /// getRefPixelY.
        /// </summary>
        private int refX, refY;

        /// <summary>
        /// Identity sequence 0..rawFrameCount-1, used whenever customFrameSequence is null.
        /// </summary>
        private int[] rawFrameSequence;
        /// <summary>
        /// Caller-supplied list of frame indices. An entry of -1 makes nextFrame stay on the entry
        /// before it.
        /// </summary>
        private int[] customFrameSequence;
        /// <summary>
        /// A position inside the active frame sequence, not a frame number;
        /// getFrameSequence()[currentFrameIndex] gives the frame.
        /// </summary>
        private int currentFrameIndex;

        private int transform;

        /// <summary>
        /// Height of one frame in pixels, set by setImage.
        /// </summary>
        private int rawHeight;

        /// <summary>
        /// Width of one frame in pixels, and the row stride used to index pics_pixels.
        /// </summary>
        private int rawWidth;

        /// <summary>
        /// Collision box, given as an offset and a size relative to the sprite position. Every box
        /// test uses it, and so does the area the pixel tests compare.
        /// </summary>
        public int collisionX;
        public int collisionY;
        public int collisionWidth, collisionHeight;
        private string sRes;
        private int rawFrameCount;
        /// <summary>
        /// Number of images given to the array constructor; setImage falls back to it when called
        /// with a null image.
        /// </summary>
        private int frames;

        protected Image pic;   // midlet: javax.microedition.lcdui.Image

        protected Image[] pics;   // midlet: javax.microedition.lcdui.Image[]

        /// <summary>
        /// One Color array per frame, in the same order as pics and row-major with a rawWidth
        /// stride. Pixel collision reads only these copies, never the textures.
        /// </summary>
        private Color[][] pics_pixels; // XNA's Colors Data of an image

        /// <summary>
        /// Chooses paint's drawing path; setImage always sets it to true.
        /// </summary>
        private bool isSliced;

        /// <summary>
        /// Optional effect, passed only to the final per-frame draw in the sliced path.
        /// </summary>
        Microsoft.Xna.Framework.Graphics.Effect theFX;

        /// <summary>
        /// When true, the two-argument tile collision passes collisionColor along to the pixel
        /// test.
        /// </summary>
        bool isGivenCollisionColor;

        Microsoft.Xna.Framework.Graphics.Color collisionColor;

        /// <summary>
        /// Tile layer that environmentPhisycs tests movement against. Without it environmentPhisycs
        /// does nothing at all, including sprite-to-sprite blocking.
        /// </summary>
        protected XTiledLayer collision_layer;


        protected XTiledLayer tiles_layer;

        /// <summary>
        /// Source of the other sprites for the broad-phase search; when it is null, no
        /// sprite-to-sprite checks happen during movement.
        /// </summary>
        protected LayerManager lmanager;

        private bool applyGravity;

        private bool applyEnvCollisions;

        private bool applySpritesCollision;

        private bool applyPhysics;

        private bool PixelCollisionDisabled;

        /// <summary>
        /// Rotate and Zoom add to these, setRotation and setZoom overwrite them, and setImage
        /// resets them to 0 and 1.
        /// </summary>
        private int rotation;

        private float ZoomFactor;

        /// <summary>
        /// TRAIL switches the effect on and TRAIL_MS is how long an entry lives. TRAILTYPE picks
        /// one of the TRAIL_ constants. trails holds one long[4] per painted frame: frame index, x,
        /// y and time in milliseconds.
        /// </summary>
        bool TRAIL;
        int TRAIL_MS;
        java.util.Vector trails;
        byte TRAILTYPE;
        public const byte TRAIL_GHOST = 0x00;
        public const byte TRAIL_TRAIL = 0x01;
        public const byte TRAIL_TRAIL_LIGHT = 0x03;
        /// <summary>
        /// paint has no branch for TRAIL_PARTICLES, so a sprite set to it draws only its current
        /// frame.
        /// </summary>
        public const byte TRAIL_PARTICLES = 0x02;

        /// <summary>
        /// Opacity from 0 to 255, passed to every draw; setImage resets it to 255.
        /// </summary>
        private byte AlphaFactor;

        /// <summary>
        /// Result object reused by the collision queries. Each query clears it first, so a result
        /// kept from an earlier query changes on the next one.
        /// </summary>
        private collisionInfo C;

        /// <summary>
        /// Normals of the pixel-level hits recorded since the last update. getCollisionNormal
        /// averages them and doPhysics reacts to that average.
        /// </summary>
        private List<Microsoft.Xna.Framework.Vector2> collisionsNormal;

        /// <summary>
        /// Drawing origin passed to drawImage. defineReferencePixel keeps it equal to (refX, refY)
        /// and setImage resets it to zero.
        /// </summary>
        public Microsoft.Xna.Framework.Vector2 ReferencePixel;


        // Optimization for managing pixel collision. We flag this if an object hit another,
        // so we not to check the same object twice for collision, instead we return the flag, 
        // and by this mean we don't get into a lockup while doing physics.
        private List<Sprite> nearObj;

        /// <summary>
        /// Set once the broad-phase search in collidesWith() has run. environmentPhisycs clears it,
        /// together with nearObj, at the start of each call.
        /// </summary>
        private bool checkDone;
        /// <summary>
        /// Last sprite found touching this one, even when sprite collision is disabled on either
        /// side; update sets it back to null.
        /// </summary>
        private object lastObjectCollision;

        /// <summary>
        /// Holds the shared C object returned by the narrow-phase test, not a copy; update does not
        /// clear it.
        /// </summary>
        private collisionInfo lastObjectCollisionInfo;
        /// <summary>
        /// Holds {tile value, column, row} of the last tile hit in a pixel-level test; update
        /// clears it.
        /// </summary>
        private int[] lastTileCollision;
        /// <summary>
        /// Callback run by doPhysics before the bounce. It can set modifierResult to true to skip
        /// the built-in speed change.
        /// </summary>
        private Action<Sprite> modifier;
        public bool modifierResult;

        /// <summary>
        /// Speed in pixels per update. environmentPhisycs applies it, and gravity and the collision
        /// response change it.
        /// </summary>
        protected float xspeed;
        protected float yspeed;

        /// <summary>
        /// Constructor to copy another sprite, this is used
        /// to avoid reloading the image data
        /// </summary>
        /// <param name="sprite"></param>
        public Sprite(Sprite sprite)
            : this(sprite.getIMG(), sprite.getWidth(), sprite.getHeight())
        {
            // The chained constructor has already run setImage on the source's getIMG() with the
            // source's frame size. The lines below point the frame arrays and sequences at the
            // source's arrays, so both sprites share pixel data and any custom sequence.
            this.refX = sprite.refX;
            this.refY = sprite.refY;
            this.rawFrameSequence = sprite.rawFrameSequence;
            this.customFrameSequence = sprite.customFrameSequence;
            this.currentFrameIndex = sprite.currentFrameIndex;
            this.transform = sprite.transform;
            this.collisionX = sprite.collisionX;
            this.collisionY = sprite.collisionY;
            this.collisionWidth = sprite.collisionWidth;
            this.collisionHeight = sprite.collisionHeight;
            this.sRes = sprite.sRes;
            this.rawFrameCount = sprite.rawFrameCount;
            this.frames = sprite.frames;
            this.pics = sprite.pics;
            this.pics_pixels = sprite.pics_pixels;

            // Collision colour, effect and the pixel-collision switch are reset rather than
            // copied, and gravity, physics and trail settings stay at their defaults.
            collisionColor = Color.TransparentBlack;
            isGivenCollisionColor = false;
            theFX = null;

            PixelCollisionDisabled = false;

            // Each copy gets its own normal list and near-object list, unlike clone().
            this.collisionsNormal = new List<Microsoft.Xna.Framework.Vector2>(255);
            this.nearObj = new List<Sprite>(16);
        }

        /// <summary>
        /// Scratch sum, then mean, of overlapping pixel positions, used inside IntersectPixels.
        /// </summary>
        private Vector2 averageIntersectionPoint = Vector2.Zero;
        /// <summary>
        /// Always true here, so doPhysics snaps normals to axis or diagonal directions.
        /// </summary>
        private bool pongStyle = true;
        /// <summary>
        /// Divisor for the next Move call and for gravity; Move sets it back to 1 after one use.
        /// </summary>
        protected int slowDownFactor = 1;

        /// <summary>
        /// Constructor of Sprite
        /// </summary>
        /// <param name="image"></param>
        public Sprite(Image image)
        {
            isSliced = false;
            applySpritesCollision = true;
            // Treats the whole image as one frame, so rawFrameCount becomes 1.
            setImage(image, image.getWidth(), image.getHeight());
            defineCollisionRectangle(0, 0, image.getWidth(), image.getHeight());

            PixelCollisionDisabled = false;

            this.collisionsNormal = new List<Microsoft.Xna.Framework.Vector2>(255);
            this.nearObj = new List<Sprite>(16);

            this.C = new collisionInfo();
        }



        /// <summary>
        /// Constructor of Sprite with more than one image (animated)
        /// </summary>
        /// <param name="images"></param>
        public Sprite(Image[] images)
        {
            isSliced = true;
            applySpritesCollision = true;
            // setImage first slices images[0] to fix the frame size and reset the drawing state.
            // The lines below then replace those frames with the given images, one frame per
            // image.
            setImage(images[0], images[0].getWidth(), images[0].getHeight());
            pics = images;
            frames = this.pics.Length;
            rawFrameCount = frames;
            pics_pixels = new Color[frames][];
            for (int j = 0; j < frames; j++)
            {
                // Each pixel array is sized from its own image, but collision indexing uses the
                // rawWidth taken from images[0], so all images are expected to share that size.
                pics_pixels[j] = new Color[images[j].getWidth() * images[j].getHeight()];
                images[j].GetData<Color>(pics_pixels[j]);
            }
            // Rebuilds the identity sequence over all the given images.
            setRawFrameSequence();


            PixelCollisionDisabled = false;

            this.collisionsNormal = new List<Microsoft.Xna.Framework.Vector2>(255);
            this.nearObj = new List<Sprite>(16);

            this.C = new collisionInfo();

        }

        /// <summary>
        /// Constructor of SliceSprite
        /// </summary>
        /// <param name="image"></param>
        /// <param name="frameWidth"></param>
        /// <param name="frameHeight"></param>
        public Sprite(Image image, int frameWidth, int frameHeight)
        {
            isSliced = false;
            applySpritesCollision = true;
            // Slices the sheet into frameWidth×frameHeight frames, row by row, as described in
            // setImage.
            setImage(image, frameWidth, frameHeight);
            defineCollisionRectangle(0, 0, frameWidth, frameHeight);

            PixelCollisionDisabled = false;

            this.collisionsNormal = new List<Microsoft.Xna.Framework.Vector2>(255);
            this.nearObj = new List<Sprite>(16);

            this.C = new collisionInfo();
        }

        public void setCollisionLayer(XTiledLayer collision)
        {
            this.collision_layer = collision;
        }

        public void setLayerManager(LayerManager lm)
        {
            this.lmanager = lm;
        }

        /// <summary>
        /// Only the public collidesWith overloads honour this flag. The sprite checks made during
        /// movement still compare pixels.
        /// </summary>
        public void disablePixelCollision(bool dis)
        {
            this.PixelCollisionDisabled = dis;
        }

        /// <summary>
        /// Gravity is added in update, after that frame's movement.
        /// </summary>
        public void enableGravity(bool b)
        {
            this.applyGravity = b;
        }

        /// <summary>
        /// When true, update runs environmentPhisycs every frame.
        /// </summary>
        public void enableEnvCollisions(bool b)
        {
            this.applyEnvCollisions = b;
        }

        /// <summary>
        /// When false on either sprite, collidesWith(Sprite, bool) returns false but still records
        /// a box overlap in lastObjectCollision.
        /// </summary>
        public void enableSpritesCollision(bool b)
        {
            this.applySpritesCollision = b;
        }

        public bool isEnabledSpritesCollision()
        {
            return this.applySpritesCollision;
        }

        public void enablePhysics(bool b)
        {
            // Also controls the movement loop: with physics on, environmentPhisycs skips the
            // sliding step and calls doPhysics instead.
            this.applyPhysics = b;
        }

        public void setCollisionColor(Microsoft.Xna.Framework.Graphics.Color c)
        {
            this.collisionColor = c;
        }

        public void toggleGivenCollisionColor(bool b)
        {
            this.isGivenCollisionColor = b;
        }

        public Sprite getSprite()
        {
            return this;
        }


        public void setFX(Microsoft.Xna.Framework.Graphics.Effect fx)
        {
            this.theFX = fx;
        }

        public Sprite clone()
        {
            // MemberwiseClone is shallow: the clone shares C, the normal list, the near-object
            // list, the trails and every array with this sprite.
            return (Sprite)this.MemberwiseClone();
        }

        public Image getIMG()
        {
            return this.pic;
        }


        public void Rotate(int degree)
        {
            // Adds to the current rotation, which is passed to drawImage.
            rotation += degree;
        }

        public void setRotation(int degree)
        {
            rotation = degree;
        }

        public void Zoom(float zoom)
        {
            // Adds to the current zoom factor rather than replacing it.
            ZoomFactor += zoom;
        }

        public void setZoom(float zoom)
        {
            ZoomFactor = zoom;
        }

        public void setTrail(bool activate, int millisecs, byte type)
        {
            TRAIL = activate;
            TRAIL_MS = millisecs;
            TRAILTYPE = type;
            // Turning trails on starts an empty history and turning them off drops it. Only the
            // sliced path of paint draws trails.
            if (activate)
            {
                trails = new java.util.Vector();
            }
            else
            {
                trails = null;
            }
        }

        public void Alpha(byte alpha)
        {
            // Adds to the current alpha and wraps around in the default unchecked context: 200
            // plus 100 gives 44.
            AlphaFactor += alpha;
        }

        public void setAlpha(byte alpha)
        {
            AlphaFactor = alpha;
        }

        public override void paint(Graphics g)
        {
            int spriteX = (int)this.getX();
            int spriteY = (int)this.getY();
            // Skips sprites whose frame box, shifted by the graphics translation, lies fully
            // outside GameConstants.ScreenW × ScreenH. Culled sprites also skip update, so their
            // movement and gravity stop while they are off screen.
            if (spriteX + getWidth() + g.getTranslateX() < 0 || spriteX + g.getTranslateX() > GameConstants.ScreenW ||
                spriteY + getHeight() + g.getTranslateY() < 0 || spriteY + g.getTranslateY() > GameConstants.ScreenH)
            {
                return;
            }
            SpritesPainted++;
            // Movement runs here, before the frame index is read, so painting a sprite is what
            // advances its physics. Painting it twice in one frame moves it twice.
            update();
            int currentImageIndex = getFrameSequence()[currentFrameIndex];

            // Invisible sprites still run update above; they are just not drawn.
            if (!isVisible())
            {
                return;
            }

            if (!isSliced)
            {
                if ((this.isVisible() && ((this.sRes != null && this.sRes != "") || this.pic != null)))
                {
                    // The caller's clip is saved and restored after the one-frame clip below.
                    int clipX = g.getClipX(), clipY = g.getClipY(), clipW = g.getClipWidth(), clipH = g.getClipHeight();


                    // Finds the frame's column and row in the sheet. In a 96-pixel-wide sheet of
                    // 32-pixel frames there are 3 per row, so frame 4 is column 1, row 1. The
                    // whole sheet is drawn shifted by (-32, -32) under a clip of one frame.
                    int imagesInRaw = pic.getWidth() / this.rawWidth;
                    int imagesInColumn = pic.getHeight() / this.rawHeight;

                    int col = currentImageIndex % imagesInRaw;
                    int raw = currentImageIndex / imagesInRaw;

                    int offsetX = -rawWidth * col;
                    int offsety = -rawHeight * raw;
                    g.setClip((int)getX(), (int)getY(), rawWidth, rawHeight);
                    g.drawImage(pic, (int)getX() + offsetX, (int)getY() + offsety, 20,
                          transform, rotation, ReferencePixel, ZoomFactor, AlphaFactor);
                        g.setClip(clipX, clipY, clipW, clipH);
                }
            }
            else
            {
                // Ghost trail: each stored position is redrawn with the frame it had, fading
                // linearly over TRAIL_MS. With AlphaFactor 255 and TRAIL_MS 500, an entry 250 ms
                // old gets 255*0.3*0.5 = 38.
                if (TRAIL && TRAILTYPE == TRAIL_GHOST)
                {
                    // Iterates a copy, so calling removeElement on the live list inside the loop
                    // does not break the enumeration.
                    var currentTrails = (System.Collections.ArrayList)trails.Clone();
                    if (trails != null)
                    {
                        foreach (long[] trail in currentTrails)
                        {
                            byte alpha = (byte)((float)AlphaFactor * 0.3f * (1 - System.Math.Min(1f, (float)(java.lang.system.currentTimeMillis() - trail[3]) / TRAIL_MS)));
                            g.drawImage(pics[(int)trail[0]], (int)trail[1], (int)trail[2],
                                  20, transform, rotation, ReferencePixel, ZoomFactor, alpha);
                            if (trail[3] + TRAIL_MS < java.lang.system.currentTimeMillis())
                            {
                                trails.removeElement(trail);
                            }
                        }
                    }
                    // The current position is appended after drawing, so it shows as a ghost from
                    // the next paint onward.
                    long[] n = new long[] { currentImageIndex, (int)getX(), (int)getY(), java.lang.system.currentTimeMillis() };
                    trails.addElement(n);
                }
                else if (TRAIL && TRAILTYPE == TRAIL_TRAIL)
                {
                    var currentTrails = (System.Collections.ArrayList)trails.Clone();
                    if (trails != null)
                    {
                        int i = 0;
                        // ps holds every stored position plus the current one in the last slot, so
                        // i ends as the index of the current position.
                        var ps = new Vector2[currentTrails.Count + 1];
                        foreach (long[] trail in currentTrails)
                        {
                            ps[i] = new Vector2((int)trail[1], (int)trail[2]);
                            if (trail[3] + TRAIL_MS < java.lang.system.currentTimeMillis())
                            {
                                trails.removeElement(trail);
                            }
                            i++;
                        }
                        ps[i] = new Vector2((int)getX(), (int)getY());

                        // Trail copies are drawn with blend mode 1, and mode 2 is set again
                        // afterwards for the normal draw.
                        g.setBlendMode(1);
                        // Nothing is drawn until more than four positions are stored. The spline
                        // segment runs from ps[middle] at f = 0 to the current position at f = 1,
                        // with the oldest point and the current point as outer control points.
                        // With i = 6 the middle is ps[3].
                        if (i > 4)
                        {
                            // f steps by 0.05 up to the 1.1 bound, so the last samples lie a
                            // little past the current position. Alpha rises with f, up to about
                            // 0.4 of AlphaFactor.
                            for (float f = 0; f <= 1.1; f += 0.05f)
                            {
                                Vector2 p0 = Vector2.CatmullRom(ps[0], ps[(int)Math.Ceiling((double)i / 2)], ps[i], ps[i], f);
                                byte alpha = (byte)((float)AlphaFactor * 0.4f * f);
                                g.drawImage(pics[currentImageIndex], (int)p0.X, (int)p0.Y,
                                        20, transform, rotation, ReferencePixel, ZoomFactor, alpha);

                            }
                        }
                        g.setBlendMode(2);
                    }
                    long[] n = new long[] { currentImageIndex, (int)getX(), (int)getY(), java.lang.system.currentTimeMillis() };
                    trails.addElement(n);
                }
                else if (TRAIL && TRAILTYPE == TRAIL_TRAIL_LIGHT)
                {
                    // Same as the trail above, but with half as many samples (step 0.1) and alpha
                    // only up to about 0.1 of AlphaFactor, which gives a fainter streak.
                    var currentTrails = (System.Collections.ArrayList)trails.Clone();
                    if (trails != null)
                    {
                        int i = 0;
                        var ps = new Vector2[currentTrails.Count + 1];
                        foreach (long[] trail in currentTrails)
                        {
                            ps[i] = new Vector2((int)trail[1], (int)trail[2]);
                            if (trail[3] + TRAIL_MS < java.lang.system.currentTimeMillis())
                            {
                                trails.removeElement(trail);
                            }
                            i++;
                        }
                        ps[i] = new Vector2((int)getX(), (int)getY());

                        g.setBlendMode(1);
                        if (i > 4)
                        {
                            for (float f = 0; f <= 1.1; f += 0.1f)
                            {
                                Vector2 p0 = Vector2.CatmullRom(ps[0], ps[(int)Math.Ceiling((double)i / 2)], ps[i], ps[i], f);
                                byte alpha = (byte)((float)AlphaFactor * 0.1f * f);
                                g.drawImage(pics[currentImageIndex], (int)p0.X, (int)p0.Y,
                                        20, transform, rotation, ReferencePixel, ZoomFactor, alpha);

                            }
                        }
                        g.setBlendMode(2);
                    }
                    long[] n = new long[] { currentImageIndex, (int)getX(), (int)getY(), java.lang.system.currentTimeMillis() };
                    trails.addElement(n);
                }
                // The current frame is drawn last, on top of any trail, and this is the only draw
                // that uses theFX.
                g.drawImage(pics[currentImageIndex], (int)getX(), (int)getY(), 20,
                      transform, rotation, ReferencePixel, ZoomFactor, AlphaFactor, theFX);

                
            }
        }

        private bool check4boundingBoxCollision(Sprite s)
        {
            // Both collision boxes are placed in world coordinates, with positions truncated to
            // int.
            return Utils.intersecate((int)s.getX() + s.collisionX, (int)s.getY() + s.collisionY, s.collisionWidth, s.collisionHeight,
                                     (int)this.getX() + this.collisionX, (int)this.getY() + this.collisionY, this.collisionWidth, this.collisionHeight);
        }

        /// <summary>
        /// Checks if two sprites collide.
        /// </summary>
        /// <param name="s">the other sprite</param>
        /// <param name="pixelLevel">if false only a axis aligned bounding box check occurs (optimization)</param>
        /// <returns></returns>
        public bool collidesWith(Sprite s, bool pixelLevel)
        {
            // Only this sprite's PixelCollisionDisabled downgrades the test; the other sprite's
            // flag is not consulted.
            pixelLevel &= !PixelCollisionDisabled;
            if (!this.isEnabledSpritesCollision() || !s.isEnabledSpritesCollision())
            {
                // A touch is still recorded for lastObjectCollisionDetected even though no
                // collision is reported.
                if (check4boundingBoxCollision(s))
                {
                    lastObjectCollision = s;
                }
                return false;
            }
            if (pixelLevel)
            {
                // The pixel path re-enters this method with pixelLevel false for the box
                // pre-check, then compares the pixels of both current frames.
                return this.collidesWith(s).collides;
            }
            return check4boundingBoxCollision(s);
        }

        private collisionInfo collidesWith(Sprite s)
        {

            // Fills and returns the shared C. A hit also adds its normal to collisionsNormal,
            // which is how sprite contacts reach getCollisionNormal.
            C.clear();
            if (!s.isVisible() || !isVisible())
            {
                return C;
            }

            if (collidesWith(s, false))
            {
                // The area compared is the overlap of both collision boxes. The other sprite's
                // pixel array is placed at its position with its full frame size, because its
                // collision box may be smaller than the frame.
                C = IntersectPixels(Rectangle.Intersect(new Microsoft.Xna.Framework.Rectangle((int)getX() + collisionX, (int)getY() + collisionY, collisionWidth, collisionHeight),
                    new Microsoft.Xna.Framework.Rectangle((int)(s.getX()) + s.collisionX, (int)s.getY() + s.collisionY, s.collisionWidth, s.collisionHeight)),
                    pics_pixels[getFrameSequence()[currentFrameIndex]],
                    new Microsoft.Xna.Framework.Rectangle((int)s.getX(), (int)s.getY(), s.rawWidth, s.rawHeight),
                    s.getPixelData(), false, Color.TransparentBlack, false);

                if (C.collides)
                {
                    collisionsNormal.Add(C.normal);
                }
            }

            return C;
        }

        public bool collidesWith(TiledLayer t, bool pixelLevel)
        {
            pixelLevel &= !PixelCollisionDisabled;
            // Uses this sprite's own collision-colour settings; see the four-argument overload.
            return this.collidesWith(t, pixelLevel, isGivenCollisionColor, collisionColor).collides;
        }

        public collisionInfo collidesWith(TiledLayer t, bool pixelLevel, bool givenColor, Microsoft.Xna.Framework.Graphics.Color color)
        {

            // Finds the grid cells under the collision box. Pixel mode tests each non-empty cell
            // and averages the hits; box mode returns at the first non-empty cell whose box
            // overlaps.
            C.clear();
            pixelLevel &= !PixelCollisionDisabled;
            if (!this.isVisible())
            {
                return C;
            }
            // our sprite converted into the Tile grid coordinates
            int spix = (((int)getX() + collisionX) - (int)t.getX()) / t.getCellWidth();
            int spiy = (((int)getY() + collisionY) - (int)t.getY()) / t.getCellHeight();

            // The end cells use the box's far edge, x + width, so a box that ends exactly on a
            // cell boundary also takes in the next cell. For example, x 48 and width 16 with
            // 16-pixel cells give columns 3 to 4.
            int spix2 = (((int)getX() + collisionX - (int)t.getX() + collisionWidth) / t.getCellWidth());
            int spiy2 = (((int)getY() + collisionY - (int)t.getY() + collisionHeight) / t.getCellHeight());

            // Clamping keeps the loops inside the grid, so getCell is only asked for cells that
            // exist.
            if (spix < 0)
            {
                spix = 0;
            }
            if (spix2 >= t.getColumns())
            {
                spix2 = t.getColumns() - 1;
            }
            if (spiy < 0)
            {
                spiy = 0;
            }
            if (spiy2 >= t.getRows())
            {
                spiy2 = t.getRows() - 1;
            }
            if (pixelLevel)
            {
                int C_c = 0;
                // rA is the collision box cut to the layer's bounds; each tile test narrows it
                // further to that cell.
                var a = new Microsoft.Xna.Framework.Rectangle((int)getX() + collisionX, (int)getY() + collisionY, collisionWidth, collisionHeight);
                var b = new Microsoft.Xna.Framework.Rectangle((int)t.getX(), (int)t.getY(), t.getWidth(), t.getHeight());
                Microsoft.Xna.Framework.Rectangle rA;
                Microsoft.Xna.Framework.Rectangle.Intersect(ref a, ref b, out rA);
                for (int i = spix; i <= spix2; i++)
                {
                    for (int j = spiy; j <= spiy2; j++)
                    {
                        // A cell value of 0 is empty and skipped; any other value is a tile whose
                        // pixels are fetched by cell.
                        if (t.getCell(i, j) != 0)
                        {
                            collisionInfo c = IntersectPixels(rA,
                                pics_pixels[getFrameSequence()[currentFrameIndex]],
                                new Microsoft.Xna.Framework.Rectangle((int)t.getX() + i * t.getCellWidth(), (int)t.getY() + j * t.getCellHeight(), t.getCellWidth(), t.getCellHeight()),
                                t.getPixelData(i, j), givenColor, color, false);
                            if (c.collides)
                            {
                                // Sums are taken over all hit tiles and divided below, so the
                                // result is a mean. Normals (0,-1) and (-1,0) from two tiles
                                // average to (-0.5,-0.5), which is not renormalized.
                                C.normal += c.normal;
                                C.quantity += c.quantity;
                                C.position += c.position;

                                collisionsNormal.Add(c.normal);

                                C_c += 1;
                                // Overwritten on every hit, so it ends as the last hit cell in
                                // column-then-row scan order.
                                lastTileCollision = new int[] { t.getCell(i, j), i, j };
                            }
                        }
                    }
                }
                if (C_c > 0)
                {
                    C.collides = true;
                    C.position /= (float)C_c;
                    // quantity uses integer division.
                    C.quantity /= C_c;
                    C.normal /= (float)C_c;
                }
                else
                {
                    C.clear();
                }
                return C;
            }

            // In box mode no normal or position is set and nothing is added to collisionsNormal,
            // so these hits give physics no direction.
            C.clear();

            for (int i = spix; i <= spix2; i++)
            {

                for (int j = spiy; j <= spiy2; j++)
                {
                    if (i >= 0 && i < t.getColumns() && j >= 0 && j < t.getRows() && t.getCell(i, j) != 0)
                    {
                        bool h = Utils.intersecate((int)(t.getX() + i * t.getCellWidth()),
                                             (int)(t.getY() + j * t.getCellHeight()),
                                             t.getCellWidth(), t.getCellHeight(),
                                             (int)(this.getX() + this.collisionX), (int)(this.getY() + this.collisionY),
                                             this.collisionWidth, this.collisionHeight);
                        if (h)
                        {
                            C.collides = true;
                            return C;
                        }
                    }

                }
            }
            C.clear();
            return C;
        }

        public Color[] getPixelData()
        {
            // Current frame's pixel array; another sprite reads it in its own pixel test.
            return pics_pixels[getFrameSequence()[currentFrameIndex]];
        }

        private void resetCollisionNormal()
        {
            this.collisionsNormal.Clear();
        }

        public Microsoft.Xna.Framework.Vector2 getCollisionNormal()
        {
            var n = Microsoft.Xna.Framework.Vector2.Zero;
            // Returns the mean of the stored normals, or zero when there are none. (0,-1) and
            // (1,0) give (0.5,-0.5), whose length is below 1 because it is not normalized.
            if (this.collisionsNormal == null || this.collisionsNormal.Count == 0)
            {
                return n;
            }
            foreach (var v in this.collisionsNormal)
            {
                n = Microsoft.Xna.Framework.Vector2.Add(n, v);
            }
            n = n / this.collisionsNormal.Count;
            return n;
        }


        /// <summary>
        /// Counts the pixels where both images are opaque (alpha not 0) inside the overlap of the
        /// two rectangles and this sprite's frame. dataA is that frame, indexed from the sprite's
        /// position; dataB fills rectangleB. Indices are bounds-checked, so a pixel that falls
        /// outside either data array is skipped instead of throwing.
        /// </summary>
        private collisionInfo IntersectPixels(Rectangle rectangleA, Microsoft.Xna.Framework.Graphics.Color[] dataA,
                                              Rectangle rectangleB, Microsoft.Xna.Framework.Graphics.Color[] dataB, bool givenColor, Microsoft.Xna.Framework.Graphics.Color color, bool fast)
        {


            // Narrows the area to the overlap of rectangleA, this sprite's frame at its position
            // and rectangleB.
            Rectangle intersection = Rectangle.Intersect(Rectangle.Intersect(rectangleA, new Rectangle((int)getX(), (int)getY(), rawWidth, rawHeight)), rectangleB);
            if (intersection.IsEmpty)
            {
                return new collisionInfo();
            }
            int count = 0;
            averageIntersectionPoint = Microsoft.Xna.Framework.Vector2.Zero;

            int top = intersection.Top;
            int bottom = intersection.Bottom;
            int left = intersection.Left;
            int right = intersection.Right;
            // The normal is oriented toward this frame's centre.
            Vector2 center = new Vector2((getX() + getWidth() / 2), (getY() + getHeight() / 2));

            List<Vector2> collided = new List<Vector2>();
            for (int y = top; y < bottom; ++y)
            {
                for (int x = left; x < right; ++x)
                {
                    // Both indices are row-major: A relative to the sprite's position with stride
                    // rawWidth, B relative to rectangleB with stride rectangleB.Width.
                    int indexA = x - (int)getX() + (y - (int)getY()) * rawWidth;
                    int indexB = x - rectangleB.Left + (y - rectangleB.Top) * rectangleB.Width;

                    if (indexA >= 0 && indexA < dataA.Length &&
                        indexB >= 0 && indexB < dataB.Length)
                    {

                        Color pixelA = dataA[indexA];
                        Color pixelB = dataB[indexB];


                        // Only alpha is compared; colour values play no part.
                        if (pixelA.A != 0 && pixelB.A != 0)
                        {
                            //intersect!
                            collided.Add(new Vector2(x, y));
                            averageIntersectionPoint += new Microsoft.Xna.Framework.Vector2(x, y);
                            count++;
                            // Fast mode returns at the first overlapping pixel, with a normal from
                            // that pixel toward the centre.
                            if (fast)
                            {
                                var Cnf = Microsoft.Xna.Framework.Vector2.Subtract(center, (averageIntersectionPoint / count));
                                Cnf.Normalize();
                                return new collisionInfo() { collides = true, normal = Cnf, quantity = count };
                            }
                        }
                    }

                }
            }

            // At least two overlapping pixels are needed for a hit; a single one returns no
            // collision.
            if (count > 1)
            {
                averageIntersectionPoint /= count;
                Microsoft.Xna.Framework.Vector2 N;
                if (count == 1)
                {
                    N = Microsoft.Xna.Framework.Vector2.Subtract(center, averageIntersectionPoint);
                    N.Normalize();
                }
                else
                {
                    // The normal is perpendicular to the line from the first to the last
                    // overlapping pixel in scan order, with each component's sign taken from the
                    // centroid-to-centre direction. An overlap from (10,20) to (30,21) gives F ≈
                    // (-0.999,-0.05); with the centre up and to the right, N ≈ (0.05,-0.999),
                    // almost straight up.
                    Microsoft.Xna.Framework.Vector2 G = Microsoft.Xna.Framework.Vector2.Subtract(center, averageIntersectionPoint);
                    G.Normalize();
                    int totalP = collided.Count;
                    Microsoft.Xna.Framework.Vector2 F = Microsoft.Xna.Framework.Vector2.Subtract(collided[0], collided[totalP - 1]);
                    F.Normalize();
                    N = new Microsoft.Xna.Framework.Vector2(System.Math.Sign(G.X) * System.Math.Abs(F.Y), System.Math.Sign(G.Y) * System.Math.Abs(F.X));
                    N.Normalize();
                }
                // position is the mean overlapping pixel in world coordinates, and quantity is the
                // number of overlapping pixels.
                return new collisionInfo() { collides = true, position = averageIntersectionPoint, normal = N, quantity = count };
            }
            return new collisionInfo();
        }


        /// <summary>
        /// Defines the Bounding Box
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        public void defineCollisionRectangle(int x, int y, int width, int height)
        {
            // These offsets are relative to the sprite's top-left. setImage replaces this box only
            // when the frame size changes.
            this.collisionX = x;
            this.collisionY = y;
            this.collisionWidth = width;
            this.collisionHeight = height;
        }

        // Defines the pixel ref level (center point), this can be the pixel being queried for colllision
        public int getRefPixelX()
        {
            // Returns world coordinates of the reference pixel: the integer position plus refX.
            return (int)getX() + refX;
        }

        public int getRefPixelY()
        {
            return (int)getY() + refY;
        }

        public void defineReferencePixel(int x, int y)
        {
            refX = x;
            refY = y;
            // Keeps the drawing origin equal to the reference pixel.
            this.ReferencePixel = new Vector2(x, y);
        }

        public void setTransform(int transf)
        {
            // Stored and passed as-is to every drawImage call.
            this.transform = transf;
        }

        // Separates an image as a set of images, when calling this we force to convert the sprite into a sliced (animatedz) sprite.
        public void setImage(Image image, int frameWidth, int frameHeight)
        {
            // The drawing state is reset on every call, even when the frame size is unchanged.
            ReferencePixel = new Vector2(0, 0);
            rotation = 0;
            ZoomFactor = 1;
            AlphaFactor = 255;
            // A new frame size also resets the layer size and the collision box to the full frame;
            // with the same size, a custom box survives.
            if (this.rawWidth != frameWidth || this.rawHeight != frameHeight)
            {


                this.rawWidth = frameWidth;
                this.rawHeight = frameHeight;
                this.setWidth(frameWidth);
                this.setHeight(frameHeight);
                defineCollisionRectangle(0, 0, frameWidth, frameHeight);

            }
            int previousSize = this.rawFrameCount;
            if (image != null)
            {
                // Frames per row times rows, with integer division dropping partial frames. A
                // 100×64 sheet of 32×32 frames gives 3×2 = 6.
                this.rawFrameCount = (image.getWidth() / this.rawWidth) * (image.getHeight() / this.rawHeight);
            }
            else
            {
                this.rawFrameCount = frames;
            }

            pics = new Image[rawFrameCount];
            pics_pixels = new Color[rawFrameCount][];

            // Each frame is copied into its own pixel array and its own new texture, using the
            // sheet's level count, usage and format.
            for (int j = 0; j < rawFrameCount; j++)
            {
                int framesPerRow = image.getWidth() / frameWidth;
                int col = j % framesPerRow;
                int row = j / framesPerRow;
                int frameX = frameWidth * col;
                int frameY = frameHeight * row;

                pics_pixels[j] = new Color[frameWidth * frameHeight];
                Rectangle frameRect = new Rectangle(frameX, frameY, frameWidth, frameHeight);
                image.GetData<Color>(0, frameRect, pics_pixels[j], 0, frameWidth * frameHeight);
                pics[j] = new Image(image.GraphicsDevice, frameWidth, frameHeight, image.LevelCount, image.TextureUsage, image.Format);
                pics[j].SetData<Color>(pics_pixels[j]);
            }
            isSliced = true;

            // When the frame count did not shrink, a custom sequence is kept and the identity
            // sequence is built only if no custom one exists. On a shrink, the custom sequence is
            // dropped and playback restarts at position 0.
            if (previousSize <= getRawFrameCount())
            {
                if (customFrameSequence == null)
                {
                    setRawFrameSequence();
                }
            }
            else
            {
                customFrameSequence = null;
                setRawFrameSequence();
                currentFrameIndex = 0;
            }
        }

        private void setRawFrameSequence()
        {
            rawFrameSequence = new int[getRawFrameCount()];
            for (int i = 0; i < getRawFrameCount(); i++)
            {
                rawFrameSequence[i] = i;
            }
        }


        public int getRawFrameCount()
        {
            return rawFrameCount;
        }

        public int[] getFrameSequence()
        {
            if (customFrameSequence != null)
            {
                // A custom sequence, when set, takes priority over the identity one.
                return customFrameSequence;
            }
            else
            {
                return rawFrameSequence;
            }
        }

        public int getFrameSequenceLength()
        {
            return this.getFrameSequence().GetLength(0);
        }

        public int getFrame()
        {
            return currentFrameIndex;
        }

        public void nextFrame()
        {
            // Wraps to 0 after the last entry. A -1 entry makes it step back and hold: with
            // {0,1,2,-1} at position 2, the next call lands on -1 and returns to position 2, so
            // frame 2 stays shown.
            currentFrameIndex = ++currentFrameIndex % getFrameSequenceLength();
            int nextImageIndex = getFrameSequence()[currentFrameIndex];
            if (nextImageIndex == -1)
            {
                prevFrame();
            }

        }

        public void prevFrame()
        {
            // Wraps to the last entry. Unlike nextFrame, it does not step over -1 entries.
            currentFrameIndex = --currentFrameIndex;
            if (currentFrameIndex < 0)
            {
                currentFrameIndex = getFrameSequenceLength() - 1;
            }

        }

        public void setFrame(int sequenceIndex)
        {
            // The argument is a sequence position; negative values become 0.
            if (sequenceIndex < 0)
            {
                sequenceIndex = 0;
            }
            currentFrameIndex = sequenceIndex;
        }

        public void setFrameSequence(int[] sequence)
        {
            // Playback restarts at position 0 whenever the sequence changes.
            currentFrameIndex = 0;
            if (sequence == null)
            {
                customFrameSequence = null;
                setRawFrameSequence();
            }
            else
            {
                // The array is copied, so later changes to the caller's array do not affect
                // playback; null restores the identity sequence.
                customFrameSequence = new int[sequence.GetLength(0)];
                System.Array.Copy(sequence, 0, customFrameSequence, 0, sequence.GetLength(0));
            }
        }

        private object collidesWith()
        {
            // Sprite-to-sprite test used during movement. The first call after environmentPhisycs
            // resets checkDone collects, from the LayerManager, the sprites whose collision box
            // meets a box stretched from this sprite along its speed. Later calls reuse that list
            // while the sprite steps; each candidate then gets a pixel test.
            if (lmanager == null)
            {
                return null;
            }

            Sprite collidee = null;
            if (!checkDone && nearObj.Count == 0)
            {
                for (int i = 0; i < lmanager.size(); i++)
                {
                    var layer = lmanager.getLayerAt(i);

                    if ((object)layer.GetType().BaseType == SPRITETYPE)
                    {
                        Sprite tryThisObject = (Sprite)layer;
                        if (tryThisObject != null && !tryThisObject.Equals(this))
                        {
                            // Builds the swept box. For x 100, width 16 and xspeed 5, the width is
                            // 21, covering 100 to 121. For a negative speed the size term is
                            // dropped and the width is the speed alone.
                            int adjustX, adjustY;
                            adjustX = 1;
                            if (getXspeed() < 0)
                            {
                                adjustX = 0;
                            }
                            adjustY = 1;
                            if (getYspeed() < 0)
                            {
                                adjustY = 0;
                            }
                            var ourSpace = new Microsoft.Xna.Framework.Rectangle(
                                        (int)getX(),
                                        (int)getY(),
                                        (int)getXspeed() + (adjustX * getWidth()),
                                        (int)getYspeed() + (adjustY * getHeight()));

                            var otherSpace = new Microsoft.Xna.Framework.Rectangle(
                                    (int)tryThisObject.getX() + tryThisObject.collisionX,
                                    (int)tryThisObject.getY() + tryThisObject.collisionY,
                                    tryThisObject.collisionWidth,
                                    tryThisObject.collisionHeight);

                            if (ourSpace.Intersects(otherSpace))
                            {
                                nearObj.Add(tryThisObject);
                            }
                        }
                    }
                }
                checkDone = true;
            }

            foreach (Sprite tryThisObject in nearObj)
            {
                if (tryThisObject != null && !tryThisObject.Equals(this))
                {
                    // When several candidates hit, the last one in the list is returned and
                    // recorded.
                    collisionInfo c = collidesWith(tryThisObject);
                    if (c.collides)
                    {
                        this.lastObjectCollisionInfo = c;
                        this.lastObjectCollision = tryThisObject;
                        collidee = tryThisObject;
                    }
                }
            }

            return collidee;
        }

        public object lastObjectCollisionDetected()
        {
            // Returns the results of the last update's movement; update clears the object and the
            // tile result but not the info.
            return this.lastObjectCollision;
        }

        public collisionInfo lastObjectCollisionDetectedInfo()
        {
            return this.lastObjectCollisionInfo;
        }

        public int[] lastTileCollisionDetected()
        {
            return this.lastTileCollision;
        }

        public void environmentPhisycs(bool pentest)
        {

            // Movement happens only in this method, so a sprite with no collision layer neither
            // moves by its speed nor gets blocked by sprites.
            if (this.collision_layer == null)
            {
                return;
            }

            // Forces a fresh broad-phase search for this call.
            this.checkDone = false;
            float maxSpeed = 0;
            // The movement is split into unit steps along the larger speed axis. For example,
            // xspeed 6 and yspeed -3 give maxSpeed 6, so each step is dx 1 and dy -0.5. A maxSpeed
            // below 1 is raised to 1, so a slow sprite never steps further than its speed.
            maxSpeed = System.Math.Max(System.Math.Abs(getXspeed()), System.Math.Abs(getYspeed()));
            if (maxSpeed == 0)
            {
                return;
            }
            if (maxSpeed < 1)
            {
                maxSpeed = 1;
            }
            float dx = getXspeed() / maxSpeed;
            float dy = getYspeed() / maxSpeed;
            float Mx = 0.0f, My = 0.0f;
            this.nearObj.Clear();
            // The single bar evaluates both tests every time, so both tile normals and sprite
            // normals are recorded.
            bool blocked = collidesWith(collision_layer, true) | collidesWith() != null;

            if (blocked)
            {
                // A sprite that starts inside something backs off one step at a time against its
                // speed until it is free. These moves are not counted in Mx and My.
                while (blocked)
                {
                    Move(-dx, -dy);
                    blocked = collidesWith(collision_layer, true) | collidesWith() != null;
                }
            }
            // Advances one step at a time until the full speed is covered on both axes or a step
            // collides.
            while (!blocked && (System.Math.Abs(Mx) < System.Math.Abs(getXspeed()) || System.Math.Abs(My) < System.Math.Abs(getYspeed())))
            {
                Move(dx, dy);
                Mx += dx; My += dy;
                blocked = collidesWith(collision_layer, true) | collidesWith() != null;
            }

            if (blocked)
            {
                // The colliding step is undone, so the sprite rests just outside the obstacle.
                Move(-dx, -dy);
                Mx += -dx; My += -dy;
                if (!applyPhysics)
                {
                    // Without physics the sprite slides: it keeps stepping, and each hit pushes it
                    // by the step scaled by the average normal and adds |speed|·normal to the
                    // speed. A yspeed of 4 against a floor normal (0,-1) becomes 0 while xspeed
                    // stays, so the sprite moves on along the floor.
                    while (System.Math.Abs(Mx) < System.Math.Abs(getXspeed()) || System.Math.Abs(My) < System.Math.Abs(getYspeed()))
                    {
                        // Stops early when movement is along one axis only and that axis is done.
                        if ((dy == 0 && System.Math.Abs(Mx) >= System.Math.Abs(getXspeed())) || (dx == 0 && System.Math.Abs(My) >= System.Math.Abs(getYspeed())))
                        {
                            break;
                        }
                        Move(dx, dy);
                        Mx += dx; My += dy;
                        // The double bar short-circuits, so the sprite test is skipped when a tile
                        // is hit.
                        if (collidesWith(collision_layer, true) || collidesWith() != null)
                        {
                            // This normal is the average of every normal recorded since update,
                            // not just the latest hit.
                            var cn = getCollisionNormal();
                            Move((dx * cn.X), (dy * cn.Y));
                            var xp = this.xspeed;
                            var yp = this.yspeed;
                            this.xspeed += System.Math.Abs(this.xspeed) * cn.X;
                            this.yspeed += System.Math.Abs(this.yspeed) * cn.Y;
                            // The loop ends if the response increased the magnitude of either
                            // speed component, or if the larger component fell below 0.5.
                            // Otherwise the step is recomputed from the new speed.
                            if (System.Math.Abs(this.xspeed) > System.Math.Abs(xp) || System.Math.Abs(this.yspeed) > System.Math.Abs(yp))
                            {
                                break;
                            }
                            maxSpeed = System.Math.Max(System.Math.Abs(getXspeed()), System.Math.Abs(getYspeed()));
                            if (maxSpeed < 0.5)
                            {
                                break;
                            }
                            if (maxSpeed < 1)
                            {
                                maxSpeed = 1;
                            }
                            dx = getXspeed() / maxSpeed;
                            dy = getYspeed() / maxSpeed;
                        }
                    }
                }
            }
            // In probe mode only the counted moves Mx and My are undone; the initial back-off
            // remains and no physics response runs.
            if (pentest)
            {
                Move(-Mx, -My);
            }
            else
            {
                if (applyPhysics)
                {
                    doPhysics(this.pongStyle);
                }
            }

        }

        /// <summary>
        /// Allows to add a custom code/method to alter sprites while doing physics
        /// </summary>
        /// <param name="act"></param>
        public void setModifier(System.Action<Sprite> act)
        {
            this.modifier = act;
        }

        private void doPhysics(bool pongStyle)
        {
            // Reset on every call, so the modifier must set it again each time to suppress the
            // response.
            modifierResult = false;
            var v = this.getCollisionNormal();
            // Nothing happens when no normals were recorded since update.
            if (v != Microsoft.Xna.Framework.Vector2.Zero)
            {
                if (this.modifier != null)
                {
                    this.modifier(this);
                }
                if (modifierResult)
                {
                    return;
                }
                if (pongStyle)
                {
                    // Snaps each component to -1, 0 or 1 before normalizing: (0.3,-0.9) becomes
                    // (0,-1), and (0.6,-0.7) becomes (0.707,-0.707).
                    v.X = (float)System.Math.Round((double)v.X);
                    v.Y = (float)System.Math.Round((double)v.Y);
                    v.Normalize();
                }
                var xp = this.xspeed;
                var yp = this.yspeed;
                this.xspeed += (this.xspeed * v.X);
                this.yspeed += (this.yspeed * v.Y);

                if (applyPhysics)
                {
                    // The old velocity is mirrored about the normal and keeps its length: (3,4)
                    // against (0,-1) becomes (3,-4).
                    var i = new Microsoft.Xna.Framework.Vector2(xp, yp);
                    var It = i.Length();
                    Microsoft.Xna.Framework.Vector2 Rt = Microsoft.Xna.Framework.Vector2.Reflect(i, v);
                    Rt.Normalize();
                    Rt *= It;
                    this.xspeed = Rt.X;
                    this.yspeed = Rt.Y;
                }
            }
        }


        public float getXspeed()
        {
            // A NaN or infinite speed is replaced with 0 and stored, so reading the speed also
            // repairs it.
            if (float.IsNaN(this.xspeed) || float.IsInfinity(this.xspeed))
            {
                this.xspeed = 0;
            }
            return this.xspeed;
        }

        public void setXspeed(float xspeed)
        {
            // Only NaN is cleared here; an infinity is stored and cleared on the next get.
            if (float.IsNaN(xspeed))
            {
                xspeed = 0;
            }
            this.xspeed = xspeed;
        }

        public float getYspeed()
        {
            if (float.IsNaN(yspeed) || float.IsInfinity(yspeed))
            {
                this.yspeed = 0;
            }
            return this.yspeed;
        }

        public void setYspeed(float yspeed)
        {
            if (float.IsNaN(yspeed))
            {
                yspeed = 0;
            }
            this.yspeed = yspeed;
        }

        public void Move(float dx, float dy)
        {
            // With slowDownFactor 2, Move(4,0) moves 2 pixels; the factor then drops to 1, so the
            // next Move goes the full distance.
            dx /= slowDownFactor;
            dy /= slowDownFactor;
            slowDownFactor = 1;
            float newX = getX() + dx;
            float newY = getY() + dy;
            setPosition(newX, newY);
        }

        /// <summary>
        /// Shared by every sprite; it is added to yspeed on each update while gravity is on.
        /// </summary>
        public static float GRAVITY = 1.25f;
        public static float RADENTFRICTION = 1.0f;

        public void update()
        {
            // Per-frame results are cleared before movement, so queries made after paint reflect
            // only this frame.
            collisionsNormal.Clear();
            lastObjectCollision = null;
            lastTileCollision = null;
            averageIntersectionPoint = Vector2.Zero;

            if (applyEnvCollisions)
            {
                environmentPhisycs(false);
            }

            if (applyGravity)
            {
                // Gravity is added after this frame's movement, so it takes effect on the next
                // update. yspeed/10 > GRAVITY means yspeed above 12.5 by default, and such a speed
                // is set back to 12.5.
                this.yspeed += Sprite.GRAVITY / this.slowDownFactor;
                if ((this.yspeed / 10) > Sprite.GRAVITY)
                {
                    this.yspeed = Sprite.GRAVITY * 10;
                }
                // Passing both speeds through the setters clears any NaN.
                this.setYspeed(this.yspeed);
                this.setXspeed(this.xspeed);
            }
        }

    }

}
