/*
 * A sprite whose look and hit area are chosen by setType, and whose motion is advanced one step on
 * each paint. setType picks the frame sequence, the collision rectangle and the pixel and sprite
 * collision flags for the kind. paint draws the sprite, then moves or animates it according to
 * TYPE, using YFloat as a shared phase counter. touched marks the obstacle as hit; for a star it
 * also swaps the animation and starts the upward lift that paint plays out through Ypop.
 * setEasyMode only affects stars, and only when it is called before setType.
 */
using javax.microedition.lcdui;
using javax.microedition.lcdui.game;

namespace com.RP.custom
{
	public class Obstacle : Sprite {

		/// <summary>
		/// Current kind. It is compared against the T_ constants and is also used as the base frame
		/// index in setType's frame sequences.
		/// </summary>
		private int TYPE;
		public const int T_SPHERE = 0, T_DODECA = 1, T_TRIEDRO = 2, T_PIRAMID = 3, T_INVERSEPIRAMID = 5, T_CUBE = 4;
		public const int T_LANE = 18;
		public const int T_STAR = 40; 
		public const int T_FLY = 20, T_NOFLY = 22, T_ASTERISK = 23, T_PLUS = 24, T_SHARP = 26, T_SQUARED = 27;
		public const int T_DOUBLETAP = 38;
		private bool easyMode;
		/// <summary>
		/// Paint counter that drives the bobbing phase. setType resets it only for the star, fly
		/// and no-fly kinds, so other kinds keep whatever phase they had before.
		/// </summary>
		private long YFloat;
		
		/// <summary>
		/// Paints left in the three-pixel upward lift after a star is touched; 25 paints give 75
		/// pixels.
		/// </summary>
		private int Ypop = 25;
		private bool istouched;
		
		/// <summary>
		/// Frames sit in a single row, so a 480-pixel-wide image with 10 frames gives 48-pixel
		/// frames.
		/// </summary>
		public Obstacle(Image image, int frames) : base(image, image.getWidth()/frames, image.getHeight()) {
			TYPE = T_SPHERE;
			enableSpritesCollision(true);
			easyMode = false;
		}
		
		public Obstacle(Image image, int col, int rows) : base(image, image.getWidth()/col, image.getHeight()/rows) {
			TYPE = T_SPHERE;
			enableSpritesCollision(true);
		}
		
		public int getType() {
			return TYPE;
		}
		
		public void setEasyMode(bool mode) {
			easyMode = mode;
		}
		
		public bool isType(int type) {
			return TYPE == type;
		}
		
		/// <summary>
		/// Each call clears the touched flag and re-enables sprite collision before the switch, so
		/// a reused obstacle starts fresh. Most kinds alternate frame T with frame T+5; for
		/// example, a cube (4) uses {4, 9}.
		/// </summary>
		public void setType(int T) {
			istouched = false;
			enableSpritesCollision(true);
			TYPE = T;
			
			switch(T) {
				case T_INVERSEPIRAMID:
					setFrameSequence(new int[]{T, T+5});
					setFrame(0);
					// Insets the hit box 28 pixels from the left and 14 from the top, and keeps
					// pixel-level testing on.
					defineCollisionRectangle(28, 14, getWidth()-28, getHeight()-14);
					disablePixelCollision(false);
					break;
				case T_TRIEDRO:
					setFrameSequence(new int[]{T, T+5});
					defineCollisionRectangle(0, 0, getWidth(), getHeight());
					disablePixelCollision(true);
					setFrame(0);
					break;
				case T_CUBE:
					setFrameSequence(new int[]{T, T+5 });
					defineCollisionRectangle(28, 14, getWidth()-28, getHeight()-14);
					disablePixelCollision(false);
					break;
				case T_LANE:
					setFrameSequence(new int[]{T, T	});
					defineCollisionRectangle(0, 30, getWidth(),(getHeight()-30));
					enableSpritesCollision(false);
					disablePixelCollision(true);
					break;
				case T_STAR:
					YFloat = 0;
					Ypop = 25;
					// The star animation runs frames 40, 42, 41, 42, 40.
					setFrameSequence(new int[]{T, T+2, T+1, T+2, T});
					if(easyMode){
						// Easy mode stretches the box from five sprite heights above the top to
						// ten heights tall, so the star is caught anywhere in a tall vertical
						// band.
						defineCollisionRectangle(10, -(getHeight()) * 5, getWidth() , ( getHeight() ) * 10);
					}else{
						defineCollisionRectangle(10, 0, getWidth() , getHeight());
					}
						
					disablePixelCollision(true);
					enableSpritesCollision(false);
					break;
				case T_FLY: 
				case T_NOFLY: 
					YFloat = 0;
					setFrameSequence(new int[]{T, T, T, T+1, T+1, T+1});
					// Fly kinds always use the tall band that easy mode gives stars.
					defineCollisionRectangle(0, -(getHeight() * 5), getWidth() , ( getHeight() )* 10);
					disablePixelCollision(true);
					enableSpritesCollision(false);
				    break;
				 
				 case T_PIRAMID:
					setFrameSequence(new int[]{T, T+5});
					defineCollisionRectangle(28, 0, getWidth()-28, getHeight());
					disablePixelCollision(false);
					enableSpritesCollision(true);
				    break;
					
				case T_DOUBLETAP: 
					// Shows frame T for five steps, then T+1 for five, advancing one step per
					// paint.
					setFrameSequence(new int[]{T, T, T, T, T, T+1, T+1, T+1, T+1, T+1});
					defineCollisionRectangle(0, 0, getWidth()  , getHeight());
					disablePixelCollision(true);
					enableSpritesCollision(false);
					break;	
				    
				default:
					setFrameSequence(new int[]{T, T+5});
					defineCollisionRectangle(0, 0, getWidth(), getHeight());
					disablePixelCollision(true);
					enableSpritesCollision(true);
					setFrame(0);
				    break;
			}
		}
		
		public new Obstacle clone() {
			// MemberwiseClone makes a shallow copy, so the copy shares reference fields such as
			// the image with the original.
			return (Obstacle)MemberwiseClone();
		}
		
		public new bool collidesWith(Sprite s, bool b) {
			return base.collidesWith(s, b);
		}
		
		public void touched() {
			istouched = true;
			if(TYPE == T_STAR){
				int t = TYPE;
				// The pickup animation is {42, 43, 44, 45}. paint then lifts the star while Ypop
				// lasts.
				setFrameSequence(new int[]{t + 2, t+3, t+4, t+5});
			}
		}
		
		public bool isTouched() {
			return istouched;
		}

		/// <summary>
		/// Every speed below is per call, since each paint advances motion by exactly one step.
		/// </summary>
		public override void paint(Graphics g) {
			
			base.paint(g);
			
			if(TYPE == T_STAR) {
				YFloat++;
				// Up one pixel for 20 paints, then down one for 20: a 40-paint bob with no net
				// drift.
				if(YFloat % 40 < 20){
					move(0, -1);
				}else{
					move(0, 1);
				}
				
				if(istouched && Ypop > 0){
					Ypop--;
					move(0, -3);
				}
				nextFrame();
			}
			
			if(TYPE == T_FLY || TYPE == T_NOFLY) {
				YFloat++;
				if(YFloat % 40 < 20){
					move(0, -1);
				}else{
					move(0, 1);
				}
				nextFrame();
			}
			
			if(TYPE == T_ASTERISK || TYPE == T_SHARP) {
				YFloat++;
				// Five pixels per paint, 60 paints each way: a 300-pixel sweep that returns to its
				// start.
				if(YFloat % 120 < 60){
					move(0, -5);
				}else{
					move(0, 5);
				}
			}
			
			if(TYPE == T_SPHERE) {
				YFloat++;
				if(YFloat % 20 < 10){
					move(0, -1);
				}else{
					move(0, 1);
				}
			}
			
			if(TYPE == T_DOUBLETAP) {
				setZoom(1.5f);
				nextFrame();
			}
		}
	}
}
