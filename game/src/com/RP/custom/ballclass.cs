/*
 * Keeps a ball sprite built on entity, with static state shared by all balls: a stack of hit items
 * that each new ball replaces, a stack of explosion entries, and a vibration table that Vibrate
 * steps through to set a vertical offset and a half-speed flag. Every constructor ends in init,
 * which clears speed, frame and start values after the base entity has set up. getEntityCollision
 * reads the entity map cell under the ball centre and reports its type and cell only when that
 * cell's centre is close enough.
 */
using System;
using System.Collections;
using javax.microedition.lcdui;
using com.RP.tools;
using Microsoft.Xna.Framework;

namespace com.RP.custom
{
	
	public class ballclass : entity {
		public bool slowMotion;
		public int slowint;
		public long slowTime;
		/// <summary>
		/// Explosion entries are int[4]: column, row, then 0 and 100 as starting values.
		/// </summary>
		private static java.util.Stack explist = new java.util.Stack();

		private static int[] vibratelist = new int[]{ 3,-2, 2, -1, -3, 4, -3, 3, 1, -4, -1, 1 };
		
		private static java.util.Stack hitted_items;
		
		public static java.util.Stack getHitted_items(){ return hitted_items; }
		
		/// <summary>
		/// Before the first ball runs init the list is null, so pushes made then are dropped.
		/// </summary>
		public static void push_Hitted_items(int item){ 
			if(hitted_items != null)
				hitted_items.push(  item );
		}
		
		public ballclass(Image image) : base(image) {
			init();
		}
		
		public ballclass(Image image, int width, int height) : base(image, width, height) {
			init();
		}
		
		public ballclass(Image resource, int frames, int cols, int rows) : base(resource, frames, cols, rows) {
			init();
		}
		
		private void init() {
			vibYdelta = 0;
			setXspeed(0);
			setYspeed(0);
			dead = false;
			nextframe = 1;
			framecounter = 0;
			wstartY = 0;
			if(randNum == null)
				randNum = new java.util.Random();

			// Every new ball replaces the shared hit list, clearing items recorded by an earlier
			// ball.
			hitted_items = new java.util.Stack();
		}		

		private int vibratecounter;
		private int vibYdelta;
		private bool halfspeed;
		
		public int COLLISIONS;
		
		public int getStatus() {
			return status;
		}
		
		public static void resetExplosion(){
			explist = new java.util.Stack();
			explist.removeAllElements();
		}
		
		public static void addExplosion(int c, int r){
			int[] coor = new int[4];
			coor[0] = c;
			coor[1] = r;
			coor[2] = 0;
			coor[3] = 100;
			explist.Add(coor);
		}
		
		
		public void setLayerSize(int xs,int ys){
			Columns = xs;
			Rows = ys;
		}
		
		public void Vibrate(){
			// Table values run from -4 to 4, so doubling keeps the offset between -8 and 8.
			vibYdelta = vibratelist[vibratecounter] * 2;
			vibratecounter++;
			// Resets at Length-1, so the last value of the table is never used.
			if(vibratecounter >= vibratelist.Length-1) vibratecounter = 0;
			Halfspeed();
		}
		
		public void Halfspeed(){
			halfspeed = true;
		}

		public bool isHitted() {
			return false;
		}

		public void setSlowDown(int factor){
			slowDownFactor = factor;
		}

		public override void paint(Graphics g){
			base.paint(g);
		}

		/// <summary>
		/// Returns {type, column, row, distance} for the entity cell under the ball centre. The
		/// type stays 0 unless that cell's centre is within 100 pixels.
		/// </summary>
		private int[] getEntityCollision(){
			int[] ret = new int[4];
			int type = 0;
			int matchDist = 100;
			int dX = 0, dY = 0;
			int canaliX, canaliY;
			canaliX = 0;
			canaliY = 0;

			// Both offsets are zero here, so the probe point is exactly the ball centre.
			int entityType = getEntityFromPosition((int)getX() + (getWidth()/2) + (canaliX) * collision_layer.getCellWidth(), 
							             (int)getY() + (getHeight()/2) + (canaliY) * collision_layer.getCellHeight());
			if(entityType  > 0){
				
				// Cell index is taken relative to the layer origin; for example, centre x 250,
				// layer x 10 and cell width 48 give column (250-10)/48 = 5.
				dX = (int)((getX() + (getWidth()/2) + (canaliX) * collision_layer.getCellWidth() - collision_layer.getX() ) / collision_layer.getCellWidth());
				dY = (int)((getY() + (getHeight()/2) + (canaliY) * collision_layer.getCellHeight()- collision_layer.getY() ) / collision_layer.getCellHeight());

				// Continuing the example, column 5's centre lies at 5*48 + 24 + 10 = 274, so the x
				// gap is 24.
				int mdist = Sasquatch.helpers.Utils.pointsDistance( (int)getX() + getWidth()/2 , (int)getY() + getHeight()/2, 
									(dX * collision_layer.getCellWidth() + collision_layer.getCellWidth()/2 + (int)collision_layer.getX()) ,
									(dY * collision_layer.getCellHeight()+ collision_layer.getCellHeight()/2 + (int)collision_layer.getY()));
				// A distance of 100 or more leaves type 0, column and row 0, and reports 100.
				if( mdist < matchDist ){
					matchDist = mdist;
					type = entityType;
					ret[1] = dX;
					ret[2] = dY;	
				}
					

			}

			ret[0] = type;
			ret[3] = matchDist;
			
			return ret;

		}
	}
}
