/*
 * Static helpers for saved-game storage, level layer loading, tile collision response and ball
 * physics. CollisionTest loads the sprite's box and the cell size into shared static fields, then
 * runs checkV, checkH and checkS in that order; each check reads those fields and may rewrite them
 * as it moves the sprite, so each check sees the previous one's correction. Collision cells are
 * bit masks built from the direction flags. savedata and loaddata work on the record store opened
 * by OpenSG. Because this state is static, calls must not interleave between sprites.
 */
using System;
using com.RP.custom;

namespace com.RP.tools
{
	public class Utils: Sasquatch.helpers.Utils
	{
		/// <summary>
		/// Bit flags read from collision cells; a cell can combine several flags, such as a slope
		/// flag with a side flag.
		/// </summary>
		private static sbyte UP = 1, LEFT = 2, DOWN = 4, RIGHT = 8, SLOPELEFT = 0x10, SLOPERIGHT = 0x20;
		/// <summary>
		/// Suffix letters appended to the level name, indexed by the layer number passed to
		/// getTileMap.
		/// </summary>
		private static char[] ltag = new char[] { 'B', 'M', 'E' };
	    private static int tableXstart = 0, tableYstart = 0, tableXend = 0, tableYend = 0;
	
	    public static int dir = 1;
	
	    public static int g = 0;
	    public static int FRICTION = 0;
	    public static int BOUNCE = 0;
	    public static int PUSHFORCE = 0;
	    private static int cYStart, cYEnd, cXStart, cXEnd, cw, ch;
	    public static String resource;
	    public static int SPEED_SOUND_ACTIVATE = 500;
	    public static javax.microedition.rms.RecordStore savedgame;

        
	    public static void OpenSG(String res){
	    	// The true argument creates the store when it does not exist yet.
	    	savedgame = javax.microedition.rms.RecordStore.openRecordStore(res, true);
	    	resource = res;
	    }
	    
	    public static void CloseSG(){
	    
	    }

	    public static void savedata(String save){
	        int id;
	        // ASCII encoding turns any non-ASCII character into '?'.
	        System.Text.Encoding encoding = System.Text.Encoding.ASCII;
	    	byte[] bytes = encoding.GetBytes(save);
	    	try{
	    		// The last assigned id; if any record exists it is overwritten, otherwise the
	    		// first one is added, so the store keeps a single save.
	    		id = savedgame.getNextRecordID() - 1;
	    		if(id > 0){
	    			savedgame.setRecord(id, bytes, 0, bytes.Length);
	    		}else{
	    			id = savedgame.addRecord(bytes, 0, bytes.Length);
	    		}
	    		id = savedgame.getNumRecords();
	    	}catch(Exception e) {
    			Console.WriteLine(e.Message);
    			Console.WriteLine(e.StackTrace);
    		}
	    }
	    
	    public static String loaddata(){
	    	byte[] record = null;
	    	int id = savedgame.getNextRecordID();
	    	// A next id above 1 means at least one record was added; the newest one is read. An
	    	// empty store gives null.
	    	if(id > 1) {
    			record = savedgame.getRecord(id - 1);
    		}
    		
    		if(record != null){
    			System.Text.Encoding encoding = System.Text.Encoding.ASCII;
    			return encoding.GetString(record, 0, record.Length);
    		}
    		
    		    		
	    	return null;
	    }

	    /// <summary>
	    /// Scans the stream byte by byte for the level name, then reads a width byte, a height byte
	    /// and width*height cell bytes in row order. Any exception, including reaching the end of
	    /// the stream before the level name, yields an empty 0x0 array.
	    /// </summary>
	    private static byte[,] loadLevelLayer(System.IO.FileStream stream, String levelName, int mode) {
	        int width, height , f, run;
	        byte[] data;
	        byte temp;
	        byte[,] array;
	        byte[] tem;
	        byte block;
	        
	        try {

	            run = 0;
	            data = new byte[1];
	            while (true) {
	                if(stream.Read(data, 0, 1) < 1) throw new System.IO.EndOfStreamException();
	                // Matches the name one character at a time and stops right after its last
	                // byte, so the size bytes follow.
	                if(data[0] == (byte)levelName.Substring(run, 1).ToCharArray()[0]){
	                    run++;
	                    if(run < levelName.Length) continue;
	                    break;
	                } else{
	                    run = 0;
	                }
	            }
	            temp = 0;
	            temp = (byte)stream.ReadByte();
	            width = temp;
	            if(width < 0)
	                width = temp + 256;
	
	            temp = (byte)stream.ReadByte();
	            height = temp;
	            if(height < 0)
	                height = temp + 256;

	            // Indexed [column, row].
	            array = new byte[width, height];
	            tem = new byte[1];
	            block = 0;
	
	            for ( f = 0; f < height; f++)
	                for (run = 0; run < width; run++) {
	                    stream.Read(tem, 0, 1);
	                    block = tem[0];
 
  		            if(mode == 1)
                                array[run,f] = block = (byte)(block + 1);
	                    else
	                        array[run,f] = block;
	            
	            		// After adjustment, 128 becomes SLOPELEFT|LEFT (0x12) and 129 becomes
	            		// SLOPELEFT|RIGHT (0x18). In mode 1 these come from raw bytes 127 and 128.
	            		if(array[run,f] ==  128)
	            			array[run,f] = (byte)(SLOPELEFT | LEFT);
	            		else if(array[run,f] ==  129)
	            			array[run,f] = (byte)(SLOPELEFT | RIGHT);
	            }

	
		        return array;
	            
	        }catch(Exception){}

	        return new byte[0,0];
	    }
	
	    public static byte[,] getTileMap(System.IO.FileStream stream, String levelName, int l) {
	    	int mode = 1;
	    	
			// Layers 0 and 1 get the +1 adjustment; layer 2 is read raw.
			if(l == 2)
				mode = 0;
	        // For example, level "L1" with l=0 searches for "L1B!".
	        return loadLevelLayer(stream, levelName + ltag[l] + "!", mode);
	    }
	
	    /// <summary>
	    /// Picks one of four codes from the quadrant of the target and whether the integer slope
	    /// |dx/dy| is at least 1. From (0,0), a target at (10,2) gives a slope of 5 and code 1, and
	    /// (1,5) gives a slope of 0 and code 2. Branches are tried in order, so targets on an axis
	    /// take the first one that matches.
	    /// </summary>
	    public static int calcDirection(int x, int y, int tx, int ty) {
	        int res = 0;
	        int USO_DIERECTIONAL = 0, USO_SECUNDARIO = 1, USO_ULTIMO = 2, USO_PRIMARIO = 3;
	            
	        int dx = tx - x;
	        int dy = ty - y;
	        
	        // A horizontal target is treated as dy=1; for example, (0,0) to (-10,0) reaches the
	        // last branch with a slope of 10 and gives 3.
	        if ( dy == 0 )
	            dy = 1;
	        int pend  = dx/dy;
	        pend = System.Math.Abs(pend);
	
	        if(dx >= 0 && dy >= 0){
	            if(pend >= 1)
	                res = USO_SECUNDARIO;
	            else
	                res = USO_ULTIMO;
	        } else if (dx >= 0 && dy <= 0){
	            if(pend >= 1)
	                res = USO_SECUNDARIO;
	            else
	                res = USO_DIERECTIONAL;
	        }else if (dx <= 0 && dy <= 0){
	            if(pend >= 1)
	                res = USO_PRIMARIO;
	            else
	                res = USO_DIERECTIONAL;
	        }else if (dx <= 0 && dy >= 0){
	            if(pend >= 1)
	                res = USO_PRIMARIO;
	            else
	                res = USO_ULTIMO;
	        }
	        return res;
	    }
	
	    /// <summary>
	    /// w and h are stored as the absolute right and bottom edges, since BoundsPhysics compares
	    /// sprite edges against them directly.
	    /// </summary>
	    public static void setArea(int x, int y, int w, int h) {
	        tableXstart = x;
	        tableYstart = y;
	        tableXend = w;
	        tableYend = h;
	    }
	
	    private static int checkS(javax.microedition.lcdui.game.Sprite sprite, javax.microedition.lcdui.game.TiledLayer lay) {
	        int res=0;
	        // g grows by one on every call and is only reset in BoundsPhysics, so the sampled row
	        // rises one pixel per call.
	        g++;
	        
	        int medioBASE = (( cXStart + cXEnd ) / 2);
	        int INICIO = (cYEnd - g);
	        
	        // Samples up to 20 pixels outward from the horizontal centre, left and right, and
	        // stops at the first slope cell.
	        for(int i=0;i<=20;i++){
	            int TILE_CURRENT_LEFT = (medioBASE - i) / cw;
	            int ROW_CURRENT = INICIO / ch;
	            int TILE_CURRENT_RIGHT = (medioBASE + i) / cw;
	            
	            int tilecollisions_left = lay.getCell(TILE_CURRENT_LEFT, ROW_CURRENT);
	            int tilecollisions_right = lay.getCell(TILE_CURRENT_RIGHT, ROW_CURRENT);
	            if((tilecollisions_left & SLOPELEFT) > 0 && 
	            	(tilecollisions_left & RIGHT)  > 0){
            		// Lifts the feet onto a 45-degree slope. With 16-pixel cells, a sample at x=40
            		// (8 pixels into column 2), row 3 (ending at 64) and cYEnd=60 gives 64-60-8 =
            		// -4, so the sprite moves up 4. Only upward corrections are applied.
            		int Y_DELTA = ((ROW_CURRENT + 1) * ch) - cYEnd - ( medioBASE - i - ( TILE_CURRENT_LEFT * cw ) );
					if(Y_DELTA  < 0)
						sprite.move(0, Y_DELTA);
					res = DOWN;
	            	break;
				}
				
	            if((tilecollisions_right & SLOPELEFT) > 0 && 
	                (tilecollisions_right & LEFT)  > 0 ){
            		int Y_DELTA = ((ROW_CURRENT + 1) * ch) - cYEnd - ( medioBASE + i  - ( TILE_CURRENT_RIGHT * cw ) );
					if(Y_DELTA  < 0)
						sprite.move(0, Y_DELTA);
					res = DOWN;
	            	break;
				}
	            
	        }
	        return res;
	    }

	    private static int checkV(javax.microedition.lcdui.game.Sprite sprite, javax.microedition.lcdui.game.TiledLayer lay) {
	        int res = 0, i;
	        // Despite the names, ROW_CURRENT is the row under the bottom edge and ROW_CURRENT_DOWN
	        // is the row under the top edge. Slope cells are skipped here and left to checkS.
	        int ROW_CURRENT = cYEnd / ch;
	        int ROW_CURRENT_DOWN = cYStart / ch;

	        for (i = cXStart; i <= cXEnd; ++i) {
	            int y_delta = 0;
	            
	            int TILE_CURRENT = i / cw;

	            //Chequeo Caidas
	            int tilecollisions = lay.getCell(TILE_CURRENT, ROW_CURRENT);
	            if ((tilecollisions & SLOPELEFT) <= 0){
	                if ((tilecollisions & UP)  > 0) {
	                    // Snaps the bottom edge up to the cell boundary; for example, with ch=16
	                    // and cYEnd=50 it moves up 2, to 48. DOWN means the sprite is standing on
	                    // something.
	                    y_delta += -(cYEnd % ch);
	                    cYStart += y_delta;
	                    cYEnd += y_delta;
	                    res = DOWN;
	                }
	                
	                tilecollisions = lay.getCell(TILE_CURRENT, ROW_CURRENT_DOWN);
	                if ((tilecollisions & SLOPELEFT) <= 0){
		                if ((tilecollisions & DOWN) > 0) {
		                    // Pushes the top edge down to the next boundary below a ceiling cell,
		                    // giving UP.
		                    y_delta += ch - (cYStart % ch);
		                    cYStart += y_delta;
		                    cYEnd += y_delta;
		                    res = UP;
		                }
		                

		                // The first pixel column that produces a correction moves the sprite and
		                // ends the scan.
		                if (y_delta != 0){
		                    sprite.move(0, y_delta);
		                    break;
		                }else if(res != 0){
							return res;
						}
					}
				}
	        }
	        
	        return res;
	    }

		private static int checkH(javax.microedition.lcdui.game.Sprite sprite, javax.microedition.lcdui.game.TiledLayer lay) {
			int res = 0, i;
	        
			// Scans every pixel row of the box against the cells under its left and right edges;
			// slope cells are ignored.
			int TILE_CURRENT_LEFT = cXStart / cw;
	        int TILE_CURRENT_RIGHT = cXEnd / cw;
	        
			for (i = cYStart; i < cYEnd; i++) {
				int x_delta = 0;
				
				int ROW_CURRENT = i / ch;
				
				//Chequeo Columnas
				int tilecollisions = lay.getCell(TILE_CURRENT_RIGHT, ROW_CURRENT);
				if ((tilecollisions & SLOPELEFT) <= 0){
					if ((tilecollisions & LEFT)  > 0) {
						// Pulls the right edge back to the cell boundary; for example, with cw=16
						// and cXEnd=37 the sprite moves 5 pixels left.
						x_delta += -(cXEnd % cw);
						cXStart += x_delta;
						cXEnd += x_delta;
						res = RIGHT;
					}
				
					tilecollisions = lay.getCell(TILE_CURRENT_LEFT, ROW_CURRENT);
					if ((tilecollisions & SLOPELEFT) <= 0){
						if ((tilecollisions & RIGHT) > 0) {
							x_delta += cw - (cXStart % cw);
							cXStart += x_delta;
							cXEnd += x_delta;
							res = LEFT;
						}
						
						if (x_delta != 0){
							sprite.move(x_delta, 0);
							break;
						}
					}
				}
	    	}
	
			return res;
		}

	    /// <summary>
	    /// offset shifts only the vertical span of the box that is tested, not the sprite. The
	    /// result ORs the flags from all three checks.
	    /// </summary>
	    public static int CollisionTest(javax.microedition.lcdui.game.TiledLayer lay, javax.microedition.lcdui.game.Sprite sprite, int offset, bool jump, bool fall){
	        int res = 0;
	        int offsetX = sprite.getWidth()/2; 
	        
	        cw = lay.getCellWidth();
	        ch = lay.getCellHeight();

	        cXStart = (int) sprite.getX();	            
	        cXEnd = cXStart + sprite.getWidth();
	        cYStart = (int) sprite.getY() + offset;
	        cYEnd = (int) sprite.getY() + sprite.getHeight() + offset;
	        int SPRITE_X = (int)sprite.getX();
	        int SPRITE_WIDTH = sprite.getWidth()/2;
	        int SPRITE_Y = (int)sprite.getY();
	        int SPRITE_HEIGHT = sprite.getHeight()/2;
	        
	        int TILE_CURRENT_LEFT = cXStart / cw;
	        int TILE_CURRENT_RIGHT = cXEnd / cw;
	        int ROW_CURRENT = cYStart / ch;
	        int ROW_CURRENT_2 = cYEnd / ch;
	        
	        // Vertical runs before horizontal, so checkH tests the box already corrected by
	        // checkV, and slopes come last.
	        if (fall) {
	            res |= checkV(sprite, lay);
	            res |= checkH(sprite, lay);
	        } else {
	            res |= checkV(sprite, lay);
	            res |= checkH(sprite, lay);
	        }
	        res |= checkS(sprite, lay);
	        
	        return res;
	    }

		//Modified CollisionTest
	    public static int Phisycs(javax.microedition.lcdui.game.XTiledLayer lay, ballclass sprite, int[] entity, int offset){
	        int res = 0;
	        
			// Only when both collidesWith calls report a hit is the ball backed out; a negative Y
			// back-off means it was moved up and so landed, giving DOWN.
			if( sprite.collidesWith(lay, false) && sprite.collidesWith(lay, true) ){
				Microsoft.Xna.Framework.Vector2 deltaoff = EntityPhisycs( lay, sprite, entity, false);
				if( deltaoff.Y < 0 ){
					res |= DOWN;
				}
			}
			
	        return res;
	    }

		public static bool testCollision(javax.microedition.lcdui.game.XTiledLayer lay, ballclass sprite, int[] entity, bool pentest)
		{
			// The cell rectangle comes from column entity[1] and row entity[2]; for example, with
			// 16-pixel cells, 3 and 5 give (48, 80, 16, 16).
			if( Sasquatch.helpers.Utils.intersecate((int)sprite.getX(), (int)sprite.getY(), sprite.getWidth(), sprite.getHeight(), ( entity[1] ) * lay.getCellWidth(), ( entity[2] )*lay.getCellHeight(), lay.getCellWidth(), lay.getCellHeight()) == false){
				return false;
			}
			return true;
		}

		/// <summary>
		/// Steps the ball back against its velocity until it no longer overlaps the layer and
		/// returns the total back-off. Step size is speed/dist*100 per axis. A ball at rest has no
		/// direction to back off in, so it is not moved.
		/// </summary>
		public static Microsoft.Xna.Framework.Vector2 EntityPhisycs(javax.microedition.lcdui.game.XTiledLayer lay, ballclass sprite, int[] entity, bool pentest)
		{
		
			float dist;
			
			// Divides by the smaller speed when both axes move, otherwise by the one nonzero
			// speed. For speeds (4, -2), dist is 2 and each step moves by (-200, 100).
			if(sprite.getXspeed() != 0
				&& sprite.getYspeed() != 0){
				dist = System.Math.Min( System.Math.Abs(sprite.getXspeed()), System.Math.Abs(sprite.getYspeed()) );
			}
			else{
				dist = System.Math.Max( System.Math.Abs(sprite.getXspeed()), System.Math.Abs(sprite.getYspeed()) );
			}
			if(dist == 0)
				return Microsoft.Xna.Framework.Vector2.Zero;

			int movePerStepX = (int)((sprite.getXspeed() / dist) * 100);
			int movePerStepY = (int)((sprite.getYspeed() / dist) * 100);
			
			float sX1 = sprite.getX();
			float sY1 = sprite.getY();

			int backStepX = 0, backStepY = 0;
			while( sprite.collidesWith(lay, true) ){
				sprite.Move( -movePerStepX, -movePerStepY );
				backStepX += -movePerStepX;
				backStepY += -movePerStepY;
			}

			// With pentest the ball is returned to where it started, but the back-off distance is
			// still returned.
			if(pentest)
				sprite.Move( -backStepX, -backStepY );
			
			Microsoft.Xna.Framework.Vector2 move = Microsoft.Xna.Framework.Vector2.Negate( sprite.getCollisionNormal() );
			
			return new Microsoft.Xna.Framework.Vector2( backStepX, backStepY );
			
		}

		public static void ReportCollisionVsWorld(ballclass p, Microsoft.Xna.Framework.Vector2 proj, Microsoft.Xna.Framework.Vector2 normal, bool penetrationtest, bool push){

			if(penetrationtest)
				return;
		}

		/// <summary>
		/// Moves the sprite against (vX,vY) by deltaoff, using values scaled by 100. A zero
		/// direction gives no push.
		/// </summary>
		public static void pushout(ballclass sprite, int deltaoff, int vX, int vY){
			
			if(deltaoff == 0)
				return;

			int directionVectorLength = Sasquatch.helpers.Utils.sqrt( (vX * vX) + (vY * vY) );
			if(directionVectorLength == 0)
				return;

			// Scales the move to length deltaoff along -(vX, vY). For (3, 4), a length of 5 and
			// deltaoff 10, distance2 is 20000 and the move is (-6, -8).
			int distance2 = (deltaoff * 10000 )/ directionVectorLength;
			
			int deltaVx = -(vX * distance2)/10000;
			int deltaVy = -(vY * distance2)/10000;
						
			sprite.Move( deltaVx, deltaVy );
		}
		
		private static int BoundsPhysics(ballclass sprite, javax.microedition.lcdui.game.XTiledLayer lay) {
			// Resetting g restarts the rising sample row used by checkS.
			g = 0;
			int res = 0;
	        
			int ROW_CURRENT = (cYEnd - g) / ch;

			int vX = (int)sprite.getXspeed();
			int vY = (int)sprite.getYspeed();
			

			bool bleft = false, btop = false, bright = false, bbottom = false;
			
			int delta = 0;
	        int dX = 0;
	        int dY = 0;
			
			// Edges are tested in the order left, right, top, bottom, and only the first match
			// sets its flag.
			if(sprite.getX() <= tableXstart){			
				dX = tableXstart;
				dY = (int)sprite.getX();
				bleft = true;
			}else if(sprite.getX() + sprite.getWidth() >= tableXend){
				dY = (int)sprite.getX() + sprite.getWidth();
				dX = tableXend;
				bright = true;
			}else if(sprite.getY() <= tableYstart){
				dX = tableYstart;
				dY = (int)sprite.getY();
				btop = true;
			}else if(sprite.getY() + sprite.getHeight()>= tableYend){
				dY = (int)sprite.getY() + sprite.getHeight();
				dX = tableYend;
				bbottom = true;
			}
			
			return res;
		}

	}
}
