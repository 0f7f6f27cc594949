/*
 * A base sprite for game entities that holds per-life state, direction mirroring, blinking and
 * garbage (hidden) status. Both the constructors and reinit end in init, which resets that state,
 * so a pooled entity can be reused by calling reinit instead of allocating a new one. Position
 * lookups convert pixel coordinates into cells of the tiles layer, the collision layer or the
 * canvas's entityMap. handleBlink expects one call per frame after setBlink.
 */
using System;
using javax.microedition.lcdui;
using javax.microedition.lcdui.game;
using com.RP.custom.media;

namespace com.RP.custom {
	public class entity : Sprite {
		
		public const int Yoffset = 0;
		
		public int type = 129;
		public bool garbage;
		
		public static java.util.Random randNum;
		public int status, oldstatus;
		public int faction;
		public bool dead;
		public int speed;
		public int nextframe, framecounter;
		public int vel;
		public int direction;
		public int blinkframes;
		public bool blinking;
		public int sourceX, sourceY, targetX, targetY, Rows, Columns;
		public bool notified;
		public int rtSlot;
		public int spawnX, spawnY, resKEY;
		public int startEnergy;
		public int wstartY;
		
		public gamesounds gs;
		public bool gotBook, rendezvous;
		
		public entity(Image image): base(image, image.getWidth(), image.getHeight()) {
			init();
		}
		
		public entity(Image image, int width, int height): base(image, width, height) {
			init();
		}
		
		/// <summary>
		/// Frame size is the image split into cols by rows cells; for example, a 256x64 image with
		/// 4 cols and 2 rows gives 64x32 frames.
		/// </summary>
		public entity(Image resource, int frames, int cols, int rows) : base(resource, resource.getWidth()/cols, resource.getHeight()/rows) {
			init();
		}
		
		public entity(String res, Image resource, int frames, int cols, int rows, int[] fs, XTiledLayer lay, int c, int r, LayerManager lm, int type) : base(resource, resource.getWidth() / cols, resource.getHeight() / rows) {
			collision_layer = lay;
			Columns = c;
			Rows = r;
			this.type = type;
			setFrameSequence(fs);
			init();
		}		
			
		public void reinit(String res, Image resource, int frames, int cols, int rows, int[] fs, XTiledLayer lay, int c, int r, LayerManager lm, int type) {
			// With a null resource the previous image and frame size are kept. Only the layers,
			// type and frame sequence change, and then init clears state.
			if(resource != null) {
				setImage(resource, resource.getWidth()/cols, resource.getHeight()/rows);
			}
			collision_layer = lay;
			lmanager = lm;
			Columns = c;
			Rows = r;
			this.type = type;
			setFrameSequence(fs);
			init();
		}
		
		/// <summary>
		/// Resets the per-life state. The shared random generator is seeded from the clock once,
		/// when the first entity creates it.
		/// </summary>
		private void init() {
			setGarbage(false);
			notified = false;
			dead = false;
			status = -1;
			oldstatus = -1;
			speed = 4;
			// With speed 4 this gives 2.
			nextframe = 8 / speed;
			framecounter = 0;
			vel = 0;
			if(randNum==null) {
				randNum = new java.util.Random();
				randNum.setSeed(java.lang.system.currentTimeMillis());
			}
			faction = 0;
			rtSlot = -1;
			spawnX = -1;
			spawnY = -1;

			sourceX = 0;
			sourceY = 0;
			targetX = 0;
			targetY = 0;
			direction = -1;
			// Direction -1 leaves the sprite unmirrored.
			setDirection(direction);
		}
		
		public Sprite getSprite() {
			return this;
		}
		
		/// <summary>
		/// Hides the entity and reports a hit, whatever the arguments are.
		/// </summary>
		public bool POcollidesWith(runner pro, int PUtype){
    		base.setVisible(false);
			return true;
		}
		
		//retorna el numero de tile que hay en (x,y)
		public int getTileFromPosition(int x, int y) {
			// Converts pixels to a cell by integer division; for example, x=100 with 32-pixel
			// cells is column 3.
			int col = x/tiles_layer.getCellWidth();
			int row = y/tiles_layer.getCellHeight();
			return tiles_layer.getCell(col, row);
		}
		
		//retorna el numero de tile que hay en (x,y)
		public int getCollisionFromPosition(int x, int y) {
			int col = x/collision_layer.getCellWidth();
			int row = y/collision_layer.getCellHeight();
			return collision_layer.getCell(col, row);
		}
		
		public int getEntityFromPosition(int x, int y) {
			int col = x/collision_layer.getCellWidth();
			int row = y/collision_layer.getCellHeight();
			// Cells outside the map read as 0 instead of indexing entityMap. Division truncates
			// toward zero, so x from -1 to -(cellWidth-1) still lands in column 0.
			if(col < 0 || col >= collision_layer.getColumns()) return 0;
			if(row < 0 || row >= collision_layer.getRows()) return 0;
			return THISGAME.gamecanvas.entityMap[col, row];
		}
		
		public void setDirection(int direction) {
			// A positive direction mirrors the sprite; zero and negative values both draw it
			// unmirrored.
			if(direction > 0) {
				this.setTransform(Sprite.TRANS_MIRROR);
			} else {
				this.setTransform(Sprite.TRANS_NONE);
			}
			this.direction = direction;
		}
		
		public void handleBlink() {
			if(blinking) {
				// Starting from 20, visibility toggles 21 times (20 down to 0), and the following
				// call ends the blink and forces the sprite visible.
				if(blinkframes >= 0) {
					blinkframes--;
					base.setVisible(!base.isVisible());
				}else {
					blinking = false;
					base.setVisible(true);
				}
			}
		}
		
		public void setBlink() {
			blinkframes = 20;
			blinking = true;
		}

		public void setGarbage(bool garbage) {
			this.garbage = garbage;
			// Garbage entities are hidden and live ones are shown.
			base.setVisible(!garbage);
		}
		
		public void  setSounds(gamesounds clas) {
			gs = clas;
		}
		
		public static bool lastKeyFail = true;
		
	}
}
