/*
 * Tests the ported framework directly, without the running game: sprite gravity and tile
 * collision, pixel hit tests, frame sheets, the layer manager's queued edits and painting, pad
 * buttons turned into joins and key events, stick knocks read as taps and double taps, and record
 * stores kept on disk. Each test builds its own device, images and layers through the image
 * helper. Tests that change pad state, the joined players or the storage folder put them back in
 * finally blocks. The collection attribute runs these tests one at a time with any other test in
 * the same collection, since they share those statics.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using javax.microedition.lcdui;
using javax.microedition.lcdui.game;
using javax.microedition.rms;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Sasquatch.helpers.input;
using Xunit;

// The pads, the joined players and the storage folder are process-wide.
[Collection("framework statics")]
public class PortTests
{
    /// <summary>
    /// Runs once, before the first test of the class touches GamePad.
    /// </summary>
    static PortTests()
    {
        GamePad.TerminalInput = false;
    }

    /// <summary>
    /// Fills the image in row-major order: index i becomes x = i % w and y = i / w, so with w 20,
    /// index 25 is pixel (5, 1).
    /// </summary>
    static Image image(GraphicsDevice device, int w, int h, Func<int, int, Color> pixel)
    {
        Image img = new Image(device, w, h, 1, TextureUsage.None, SurfaceFormat.Color);
        img.SetData(Enumerable.Range(0, w * h).Select(i => pixel(i % w, i / w)).ToArray());
        return img;
    }

    /// <summary>
    /// A layer that logs its name each time it is painted and runs an optional action with the
    /// Graphics in use, so tests can check paint order and the translation and clip during a paint.
    /// </summary>
    class Probe : Layer
    {
        readonly string name;
        readonly List<string> log;
        public Action<Graphics> during;

        public Probe(string name, List<string> log)
        {
            this.name = name;
            this.log = log;
        }

        public override void paint(Graphics g)
        {
            log.Add(name);
            during?.Invoke(g);
        }
    }

    /// <summary>
    /// Records each key event as "+" or "-" followed by the game action mapped from the key code,
    /// in arrival order.
    /// </summary>
    class Canvas : GameCanvas
    {
        public readonly List<string> keys = new List<string>();

        public Canvas(Game game) : base(game) { }

        protected override void keyPressed(int keyCode) => keys.Add("+" + getGameAction(keyCode));
        protected override void keyReleased(int keyCode) => keys.Add("-" + getGameAction(keyCode));
    }

    /// <summary>
    /// Both sticks get the same vector and both triggers stay at zero.
    /// </summary>
    static GamePadState pad(Vector2 stick, params Buttons[] buttons) => new GamePadState(stick, stick, 0, 0, buttons);

    [Fact]
    public void Sprite_with_gravity_falls_through_a_clear_tile_and_rests_on_the_floor_with_an_upward_normal()
    {
        GraphicsDevice device = new GraphicsDevice();
        // Tile 1 is opaque, tile 2 fully transparent.
        Image tiles = image(device, 20, 10, (x, y) => x < 10 ? Color.White : Color.TransparentBlack);
        // Eight by six cells of 10 px: row 5, y 50 to 60, is the floor, and cell (3, 4) above it
        // is clear, so a sprite dropped at x 30 falls through column 3 to land at y 50.
        XTiledLayer level = new XTiledLayer(8, 6, tiles, 10, 10);
        for (int c = 0; c < 8; c++)
            level.setCell(c, 5, 1);
        level.setCell(3, 4, 2);
        Sprite s = new Sprite(image(device, 10, 10, (x, y) => Color.White), 10, 10);
        s.setCollisionLayer(level);
        s.enableGravity(true);
        s.enableEnvCollisions(true);
        s.setPosition(30, 0);
        LayerManager lm = new LayerManager();
        lm.append(level);
        lm.append(s);
        s.setLayerManager(lm);
        Graphics g = new Graphics(new SpriteBatch(device));

        // The test moves the sprite only through these paints.
        for (int frame = 0; frame < 40; frame++)
            lm.paint(g, 0, 0);

        // A bottom edge of 48 to 50 means it rests on the top of row 5; the floor cell under it is
        // tile 1 in column 3, row 5, as the last-tile check expects.
        Assert.InRange(s.getY() + s.getHeight(), 48f, 50f);
        Assert.True(s.getCollisionNormal().Y <= -0.9f, "normal " + s.getCollisionNormal());
        Assert.Equal(new[] { 1, 3, 5 }, s.lastTileCollisionDetected());
    }

    [Fact]
    public void Sprite_steps_exactly_its_speed_when_nothing_blocks_it()
    {
        GraphicsDevice device = new GraphicsDevice();
        Sprite s = new Sprite(image(device, 10, 10, (x, y) => Color.White), 10, 10);
        // No cell of this layer is set, so the step is free.
        s.setCollisionLayer(new XTiledLayer(8, 6, image(device, 10, 10, (x, y) => Color.White), 10, 10));
        s.enableEnvCollisions(true);
        s.setXspeed(6);
        s.update();
        Assert.Equal(6f, s.getX());
        s.setXspeed(0.5f);
        // Fractional speeds are kept: 6 + 0.5 = 6.5.
        s.update();
        Assert.Equal(6.5f, s.getX());
    }

    [Fact]
    public void Pixel_tests_read_each_frame_pixel_where_it_lies_whatever_the_collision_box_and_reference_pixel()
    {
        GraphicsDevice device = new GraphicsDevice();
        // Only the lower half of this 10x20 frame is opaque, and its collision box is that half.
        Sprite lower = new Sprite(image(device, 10, 20, (x, y) => y < 10 ? Color.TransparentBlack : Color.White), 10, 20);
        lower.defineCollisionRectangle(0, 10, 10, 10);
        // The opaque half now covers x 5 to 15 and y 0 to 10, which overlaps 5x10 pixels of each
        // solid cell.
        lower.setPosition(5, -10);

        // Over two solid cells, each hit counts 50 pixels, and the averages are over both.
        XTiledLayer level = new XTiledLayer(4, 2, image(device, 10, 10, (x, y) => Color.White), 10, 10);
        level.setCell(0, 0, 1);
        level.setCell(1, 0, 1);
        collisionInfo c = lower.collidesWith(level, true, false, Color.White);
        Assert.True(c.collides);
        Assert.Equal(50, c.quantity);
        // The overlapping pixels span x 5 to 14 and y 0 to 9, so their mean position is (9.5,
        // 4.5).
        Assert.Equal(new Vector2(9.5f, 4.5f), c.position);

        // The boxes overlap by 2x10 pixels; the reference pixel moves no box.
        Sprite square = new Sprite(image(device, 10, 10, (x, y) => Color.White), 10, 10);
        square.defineReferencePixel(5, 5);
        // The box of lower is now x 8 to 18, y 0 to 10, and the square sits at (0, 0), so x 8 to
        // 10 overlaps whether boxes or pixels are tested.
        lower.setPosition(8, -10);
        Assert.True(square.collidesWith(lower, false));
        Assert.True(lower.collidesWith(square, false));
        Assert.True(square.collidesWith(lower, true));
        Assert.True(lower.collidesWith(square, true));
    }

    [Fact]
    public void Sprite_frames_follow_a_new_sheet_a_copy_and_an_image_list()
    {
        GraphicsDevice device = new GraphicsDevice();
        // Frame n of a sheet has alpha n.
        Sprite s = new Sprite(image(device, 40, 10, (x, y) => new Color(0, 0, 0, x / 10)), 10, 10);
        // The new two-frame sheet is expected to reset this sequence to {0, 1}.
        s.setFrameSequence(new[] { 3, 2 });
        s.setImage(image(device, 20, 10, (x, y) => new Color(0, 0, 0, x / 10)), 10, 10);
        Assert.Equal(new[] { 0, 1 }, s.getFrameSequence());

        s.setFrame(1);
        // The copy keeps the current frame, frame 1, whose alpha is 1.
        Sprite copy = new Sprite(s);
        Assert.Equal(1, copy.getPixelData()[0].A);
        copy.paint(new Graphics(new SpriteBatch(device)));

        // Each image of the list is one frame; frame 1 is fully transparent.
        Sprite list = new Sprite(new[] { image(device, 10, 10, (x, y) => Color.White), image(device, 10, 10, (x, y) => Color.TransparentBlack) });
        list.setFrame(1);
        Assert.Equal(0, list.getPixelData()[5].A);
    }

    [Fact]
    public void LayerManager_applies_changes_in_call_order_only_between_paints_and_paints_visible_layers_upwards()
    {
        List<string> log = new List<string>();
        Probe a = new Probe("a", log), b = new Probe("b", log), c = new Probe("c", log), d = new Probe("d", log), e = new Probe("e", log), f = new Probe("f", log);
        LayerManager lm = new LayerManager();
        lm.append(a);
        lm.append(b);
        // Appends stay queued until doUpdates, so the size is still 0.
        Assert.Equal(0, lm.size());
        lm.doUpdates();
        // Queued edits apply in call order: c goes in at index 1 of [a, b], then a is removed,
        // giving [c, b]; removing e, which was never added, changes nothing.
        lm.insert(c, 1);
        lm.remove(a);
        lm.remove(e);
        lm.doUpdates();
        Assert.Equal(new Layer[] { c, b }, lm.ToArray());

        d.setVisible(false);
        lm.append(d);
        // Edits applied in the middle of a paint leave that paint's pass alone: after this the
        // manager holds b, d and e, yet this pass paints only c and b, and e first shows on the
        // next paint.
        b.during = g =>
        {
            lm.remove(c);
            lm.append(e);
            lm.doUpdates();
            Assert.Equal(3, lm.getSize());
        };
        Graphics gr = new Graphics(new SpriteBatch(new GraphicsDevice()));
        lm.paint(gr, 0, 0);
        Assert.Equal("c b", string.Join(" ", log));
        b.during = null;
        log.Clear();
        lm.paint(gr, 0, 0);
        Assert.Equal("b e", string.Join(" ", log));

        // f takes the index b had, and b leaves the manager.
        lm.changeLayer(b, f);
        Assert.Equal(0, lm.getLayerIndex(f));
        Assert.Equal(-1, lm.getLayerIndex(b));

        // The view window at (100, 50) is shown at (10, 20) and cut to 300x200.
        lm.setViewWindow(100, 50, 300, 200);
        f.during = g => log.Add(g.getTranslateX() + "," + g.getTranslateY() + " " + g.getClipX() + "," + g.getClipY() + "," + g.getClipWidth() + "," + g.getClipHeight());
        log.Clear();
        lm.paint(gr, 10, 20);
        // Painting at (10, 20) with the window at (100, 50) translates by 10 - 100 and 20 - 50,
        // giving -90, -30; afterwards the Graphics has its translation and clip back.
        Assert.Equal("f -90,-30 100,50,300,200 e", string.Join(" ", log));
        Assert.Equal(0, gr.getTranslateX());
        Assert.Equal(1280, gr.getClipWidth());
    }

    [Fact]
    public void First_pad_to_press_joins_and_its_buttons_become_key_events_with_game_actions()
    {
        // The joined pads and players are process-wide, so both start empty here and are emptied
        // again in finally.
        GameCanvas.P.Clear();
        Players.P.Clear();
        try
        {
            using (Game game = new Game())
            {
                Canvas canvas = new Canvas(game);
                canvas.Initialize();
                GamePad.SetState(PlayerIndex.Two, pad(Vector2.Zero));
                canvas.Update(new GameTime());
                Assert.Empty(GameCanvas.P);

                GamePad.SetState(PlayerIndex.Two, pad(Vector2.Zero, Buttons.A));
                canvas.Update(new GameTime());
                // Two updates with A held give a single press event.
                canvas.Update(new GameTime());
                Assert.Equal(new[] { PlayerIndex.Two }, GameCanvas.P);
                Assert.Equal(PlayerIndex.Two, Players.P.Single().playerStatus.playerIndex);
                Assert.Equal(new[] { "+" + GameCanvas.FIRE }, canvas.keys);
                Assert.Equal(GameCanvas.FIRE_PRESSED, 1 << GameCanvas.FIRE);

                // Another pad cannot join or send keys once a player has joined.
                GamePad.SetState(PlayerIndex.Three, pad(Vector2.Zero, Buttons.X));
                // Pad three is not joined, so its X sends nothing; pad two releases A and presses
                // B and up.
                GamePad.SetState(PlayerIndex.Two, pad(Vector2.Zero, Buttons.B, Buttons.DPadUp));
                canvas.Update(new GameTime());
                Assert.Single(GameCanvas.P);
                // The first press was FIRE, 8, so after clearing nothing the list reads: A
                // released, then the presses of B and up.
                Assert.Equal(new[] { "+8", "-8", "+20", "+1" }, canvas.keys);
                int dirs = GameCanvas.FIRE_PRESSED | GameCanvas.LEFT_PRESSED | GameCanvas.RIGHT_PRESSED | GameCanvas.UP_PRESSED | GameCanvas.DOWN_PRESSED;
                Assert.Equal(0, 1 << GameCanvas.KEY_B & dirs);
                Assert.Equal(GameCanvas.UP_PRESSED, 1 << GameCanvas.UP & dirs);

                // A pushed stick is a jolt first and a direction once it has settled.
                canvas.keys.Clear();
                GamePad.SetState(PlayerIndex.Two, pad(new Vector2(0, -1)));
                canvas.Update(new GameTime());
                // Moving the stick releases B and up at once, but no direction is sent until the
                // stick has held still, here 150 ms later.
                Assert.Equal(new[] { "-20", "-1" }, canvas.keys);
                Thread.Sleep(150);
                canvas.Update(new GameTime());
                Assert.Equal(new[] { "-20", "-1", "+" + GameCanvas.DOWN }, canvas.keys);
            }
        }
        finally
        {
            GamePad.ClearState(PlayerIndex.Two);
            GamePad.ClearState(PlayerIndex.Three);
            GameCanvas.P.Clear();
            Players.P.Clear();
        }
    }

    // One knock on the box: the sticks jump and spring back after held ms.
    static void knock(float y, int held = 0)
    {
        GamePad.SetState(PlayerIndex.Four, pad(new Vector2(0, y)));
        // The helper is updated after each state, so it sees both the jump and the return.
        XInputHelper.update();
        Thread.Sleep(held);
        GamePad.SetState(PlayerIndex.Four, pad(Vector2.Zero));
        XInputHelper.update();
    }

    [Fact]
    public void Knocks_give_weak_strong_and_harder_taps_once_and_two_close_taps_a_double_tap()
    {
        XInputHelper p = XInputHelper.GamePads[PlayerIndex.Four];
        try
        {
            GamePad.SetState(PlayerIndex.Four, pad(Vector2.Zero));
            XInputHelper.update();
            // Pad four starts at rest with no taps recorded.
            p.resetTapSystem();

            knock(-0.35f);
            // A weak knock reads as strength 1 only once; the next read gives 0.
            Assert.Equal(1, p.getTap());
            Assert.Equal(0, p.getTap());
            Assert.False(p.isDoubleTap());

            // The stick springing back 40 ms into a knock is part of it; a knock 120 ms after
            // the previous one is a tap of its own, and the two make a double tap.
            Thread.Sleep(p.DOUBLETAPSENSIVITY + 100);
            knock(-0.85f, 40);
            Assert.Equal(2, p.getTap());
            Assert.False(p.isDoubleTap());
            Thread.Sleep(80);
            knock(-0.85f);
            Assert.Equal(2, p.getTap());
            Assert.True(p.isDoubleTap());
            // The double tap is reported by one read only.
            Assert.False(p.isDoubleTap());

            Thread.Sleep(150);
            knock(-1f);
            // The hardest knock reads as strength 3 and is not counted as a double tap.
            Assert.Equal(3, p.getTap());
            Assert.False(p.isDoubleTap());

            p.resetTapSystem();
            Thread.Sleep(150);
            knock(-0.35f);
            Assert.False(p.isDoubleTap());
            Thread.Sleep(p.DOUBLETAPSENSIVITY + 100);
            knock(-0.35f);
            // After a reset, knocks further apart than the window never make a double tap.
            Assert.False(p.isDoubleTap());
        }
        finally
        {
            GamePad.ClearState(PlayerIndex.Four);
        }
    }

    [Fact]
    public void RecordStore_numbers_records_from_1_and_keeps_them_in_the_storage_folder()
    {
        string dir = Path.Combine(Path.GetTempPath(), "rms-" + Guid.NewGuid().ToString("N"));
        // The storage folder comes from this variable, so each run writes to its own empty temp
        // folder.
        Environment.SetEnvironmentVariable("XNA_SAVE_DIR", dir);
        try
        {
            RecordStore rs = RecordStore.openRecordStore("save", true);
            Assert.Equal(1, rs.getNextRecordID());
            Assert.Null(rs.getRecord(0));
            // Record ids start at 1; the arguments are data, offset and length, so "[second]" from
            // 1 for 6 stores "second".
            Assert.Equal(1, rs.addRecord(Encoding.ASCII.GetBytes("first"), 0, 5));
            Assert.Equal(2, rs.addRecord(Encoding.ASCII.GetBytes("[second]"), 1, 6));
            rs.setRecord(1, Encoding.ASCII.GetBytes("new"), 0, 3);

            // Opening the store again without create reads what was kept on disk: two records, the
            // next id 3, and null for ids 0 and 3.
            RecordStore again = RecordStore.openRecordStore("save", false);
            Assert.Equal(2, again.getNumRecords());
            Assert.Equal(3, again.getNextRecordID());
            Assert.Equal("new", Encoding.ASCII.GetString(again.getRecord(1)));
            Assert.Equal("second", Encoding.ASCII.GetString(again.getRecord(2)));
            Assert.Null(again.getRecord(3));
            Assert.Throws<FileNotFoundException>(() => RecordStore.openRecordStore("other", false));
        }
        finally
        {
            // The variable is unset and the folder deleted, so later tests use the default
            // storage.
            Environment.SetEnvironmentVariable("XNA_SAVE_DIR", null);
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
        }
    }
}
