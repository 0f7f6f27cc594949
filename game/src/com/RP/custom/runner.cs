/*
 * Drives one sprinting athlete sprite. Walk turns input and the race starter's state into an
 * animation and an inertia value, and update, called each tick, maps inertia through VelTable to
 * horizontal speed, launches and lands jumps, bleeds speed off and steps the frames. setAnim
 * replaces a running animation only when forced or after update has set status to -1 at the end of
 * a sequence. paint plays a one-off intro, then draws footstep particles, fading clones and the
 * runner, or a spark burst once dead.
 */
using System;
using System.Collections.Generic;
using javax.microedition.lcdui;
using javax.microedition.lcdui.game;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using com.RP.tools;
using Sasquatch.fx;
using Sasquatch.helpers.input;

namespace com.RP.custom
{
    public class runner : ballclass
    {
        /// <summary>
        /// Status ids index the rows of animlist, so their order must match the row order in the
        /// static constructor; a status of -1 means no animation is running.
        /// </summary>
        public const int STILL_ID = 0;
        public const int READY_ID = 1;
        public const int SET_ID = 2;
        public const int GO_ID = 3;
        public const int RUN_ID = 4;
        public const int DOWN_ID = 5;
        public const int FALL_ID = 6;
        public const int JUMP_OBSTACLE_ID = 7;
        public const int LONGJUMP_ID = 8;
        public const int BRAKE_ID = 9;
        public const int TRIPPING_ID = 10;
        public const int HAPPY_ID = 11;
        public const int SAD_ID = 12;
        public const int STOP_ID = 13;
        public const int FAULT_ID = 14;
        /// <summary>
        /// A clone is taken on every third paint (counter 0, 1, 2, then clone) and at most six
        /// clones are kept.
        /// </summary>
        const int shadowsSteps = 2;
        const int shadowsClones = 6;
        const int TRAILLENGHT = 800;
        private PlayerIndex associatedPlayer;
        public int RUNNERTYPE;
        /// <summary>
        /// Outer index is RUNNERTYPE, inner index a status id; only one row set exists, so
        /// RUNNERTYPE must stay 0.
        /// </summary>
        private static int[][][] animlist;
        /// <summary>
        /// Nineteen entries mapping a speed index to a horizontal speed, rising from 0 at index 0
        /// to 16 at index 18.
        /// </summary>
        private static int[] VelTable;
        /// <summary>
        /// Walk caps inertia at VelTable.Length - UpperLimitVelTable - 1, so a lower value allows
        /// more speed: 14 allows index 4 (speed 7), 0 allows index 18 (speed 16).
        /// </summary>
        public int UpperLimitVelTable;
        private static int[] JumpTable = new int[] { -15, -12, -9, -6, -3, -1, 0, 0 };
        private static int[] mjtable = new int[] { -17, -12, -8, -5, -3, -1, 0, 0, 0, 1, 3, 5, 8, 12, 17 };
        private Sprite trail;
        private Sprite star;
        private Sprite pulse;
        private Sprite intro;
        private Particles step;
        public int time;
        public int bonus;
        public bool isUponEntity;
        /// <summary>
        /// Subtracted from inertia when the VelTable entry is picked; it grows while tripping and
        /// so pulls the speed toward 0.
        /// </summary>
        private int inertia_nemesis;
        public int inertia;
        public int catchable = -1;
        int accell;
        /// <summary>
        /// Sign of the horizontal launch for long and high jumps.
        /// </summary>
        public int throwdir = 1;
        public bool longjump;
        public bool jump;
        public bool highjump;
        public bool rush;
        public bool isFALSESTART;
        public bool isNEWRECORD;
        public bool isLOOSER;
        public bool isWINNER;
        Particles particles;
        /// <summary>
        /// Time in ms of the last STOP decay step, spacing those steps at least 200 ms apart.
        /// </summary>
        private long inerziaTiming;
        bool levitate;
        public bool isJumping;
        public bool isFalling;
        public bool isDoubleJumping;
        /// <summary>
        /// Static, so one factor scales the table speed of every runner at once.
        /// </summary>
        public static float doubleSpeed = 1f;
        /// <summary>
        /// Set on fading clones so that their paint skips footsteps and does not spawn clones of
        /// its own.
        /// </summary>
        public bool isShadowRunner;
        private List<runner> shadows;
        private int shadowsConter;
        /// <summary>
        /// Next slot to overwrite once six clones exist, which is then also the oldest clone.
        /// </summary>
        private int shadowPosition;
        private int trailLenght;
        int pulseMove;
        /// <summary>
        /// Next footstep slot to recycle once the pool is full, which is also the oldest step.
        /// </summary>
        private int stepCounter;
        private long stepTime;
        private List<Particles> mysteps;
        private bool initedDead;
        private bool animExecuted;

        public runner(Image image)
            : base(image)
        {
            init();
        }
        public runner(Image image, int width, int height)
            : base(image, width, height)
        {
            init();
        }
        public runner(Image resource, int frames, int cols, int rows) : base(resource, frames, cols, rows)
        {
            init();
        }
        /// <summary>
        /// Shared by all constructors. status -1 lets the first setAnim land at once, and with
        /// UpperLimitVelTable equal to VelTable.Length the cap in Walk is -1, so the runner gains
        /// no speed until updateLimitVelTable lowers it.
        /// </summary>
        void init()
        {
            RUNNERTYPE = STILL_ID;
            throwdir = 1;
            trailLenght = 0;
            longjump = false;
            jump = false;
            rush = false;
            dead = false;
            status = -1;
            oldstatus = -1;
            speed = 1;
            nextframe = speed;
            framecounter = 0;
            vel = 0;
            isUponEntity = false;
            accell = 0;
            inertia = 0;
            inertia_nemesis = 0;
            inerziaTiming = 0;
            UpperLimitVelTable = VelTable.Length;
            wstartY = 0;
            gotBook = false;
            if (entity.randNum == null)
            {
                entity.randNum = new java.util.Random();
                // The shared static generator is seeded with the current time once.
                entity.randNum.setSeed(java.lang.system.currentTimeMillis());
            }
            isLOOSER = false;
            // Frame indices are repeated so each intro image stays up for several paints; paint
            // advances one entry per call.
            int[] intro_data = { 0, 0, 1, 0, 1, 1, 1, 1, 2, 2, 2, 2, 3, 3, 3, 3, 4, 4, 4, 4, 5, 5, 5, 5, 5, 6, 6, 6, 6, 7, 7, 7, 8, 8, 8, 9, 9, 9, 10, 10, 10, 11, 11, 11, 12, 12, 12, 13, 13, 13, 14, 14, 14, 15, 15, 15, 16, 16, 16, 17, 17, 17, 18, 18, 18, 19, 19, 19, 20, 20, 20, 21, 21, 21, 22, 22, 22, 23, 23, 23, 24, 24, 24, 25, 25, 25, 26, 26, 26, 27, 27, 27, 28, 28, 28, 29, 29, 29, 30, 30, 30, 31, 31, 31, 32, 32, 32, 33, 33, 33, 34, 34, 34, 35, 35, 35, 36, 36, 36, 37, 37, 37, 38, 38, 38, 39, 39, 39, 40, 40, 40, 41, 41, 41, 42, 42, 42, 43, 43, 43, 44, 44, 44, 44, 44 };
            intro = new Sprite(Image.createImage("runner/intro_anim"), 150, 123);

            intro.setFrameSequence(intro_data);
            star = new Sprite(Image.createImage("runner/pulse"), 18, 18);
            star.setFrameSequence(new int[] { 2, 2, 2, 3, 3, 3 });
            pulse = new Sprite(Image.createImage("runner/pulse"), 18, 18);
            pulse.setFrameSequence(new int[] { 0, 0, 0, 0, 1, 1, 1 });
            particles = new Particles(Image.createImage("runner/spark"), 6, 6, 5);
            particles.enableSpritesCollision(false);
            shadows = new List<runner>();
            mysteps = new List<Particles>();
        }
        /// <summary>
        /// MemberwiseClone is shallow: the copy shares the shadows and mysteps lists and every
        /// sprite with the original, while value fields such as position, frame and status are
        /// snapshots.
        /// </summary>
        public runner clone()
        {
            return (runner)MemberwiseClone();
        }
        /// <summary>
        /// Runs before any constructor, which init relies on when it reads VelTable.Length.
        /// </summary>
        static runner()
        {
            animlist = new int[][][] {

                new int[][] {
		            new int[] {  0, 1 },//STILL
		            new int[] {  4 },//READY
		            new int[] {  5 },//SET
		            new int[] {  6, 7,  8,  9 },//GO
		            new int[] { 10,11, 12, 13, 14, 15, 16, 17, 18, 19, 20, 21 },//RUN
		            new int[] { 0 },//DOWN
		            new int[] { 65 },//FALL
		            new int[] { 22, 23, 24, 25, 26, 27, 28, 29, 30, 31, 32, 33, 34, 35, 36, 37, 38, 39, 40, 41 },//JUMP
                    new int[] { 4 },//LONGJUMP
                    new int[] { 4 },//BRAKE
                    new int[] { 63,64, 63, 64, 63, 64, 63, 64, 63, 64, 63, 64, 63, 64, 63, 64 },//TRIPPING_ID
                    new int[] { 43,43,43,43,43,44,44,44,44,43,43,43,43,43,44,44,44,44,43,43,43,43,43,44,44,44,44,43,43,43,43,43,44,44,44,44,43,43,43,48,48,48,48,49,49,49,49,48,48,48,48,49,49,49,49,48,48,48,48,49,49,49,49,48,48,48,48,49,49,49,49 }, //HAPPY_ID
                    new int[] { 46, 46, 46, 46, 46, 46, 47, 47, 47, 47, 47, 48, 48, 48, 48, 48, 47, 47, 47, 47, 48, 48, 48, 48, 47, 47, 47, 47, 48, 48, 48, 48, 47, 47, 47, 47, 48, 48, 48, 48 },//SAD_ID
                    new int[] { 0, 1 },//STOP_ID
                    new int[] { 46, 46, 46, 46, 46, 46, 47, 47, 47, 47, 47, 48, 48, 48, 48, 48, 47, 47, 47, 47, 48, 48, 48, 48, 47, 47, 47, 47, 48, 48, 48, 48, 47, 47, 47, 47, 48,48,48,48}//FAULT
		        }
            };

            VelTable = new int[]{ 0,2, 4, 7, 7,10,10,10,
                                                                    11,12,13,14,14, 
                                                                    15, 15,16,16,16,16};
        }
        public PlayerIndex getPlayer()
        {
            return associatedPlayer;
        }
        public void setPlayer(PlayerIndex P)
        {
            associatedPlayer = P;
        }
        public void setLayerSize(int xs, int ys)
        {
            this.Columns = xs;
            this.Rows = ys;
        }

        public void setTrail(Sprite s, int[] frames)
        {
            trail = s;
            trail.setFrameSequence(frames);

        }
        public void setSteps(Sprite s, int[] frames)
        {
            step = (Particles)s;
            step.setFrameSequence(frames);

        }
        public void setAnim(int aID)
        {
            setAnim(aID, false);
        }
        public void setAnim(int aID, bool force)
        {
            // A non-forced request only lands when the current animation has finished (status -1);
            // otherwise it is dropped and only oldstatus records the status that was asked for.
            if (status == -1 || force)
            {
                status = aID;
                // Restarts the pacing counter so the new sequence waits a full nextframe period
                // before its first advance.
                this.setFrameSequence(runner.animlist[this.RUNNERTYPE][aID]);
                this.framecounter = 0;
                
            }
            else
            {
                // oldstatus keeps the status that was asked for when a request was refused; update()
                // watches it for FALL_ID to switch to DOWN.
                oldstatus = aID;
            }
        }
        public void Still()
        {
            setAnim(runner.STILL_ID);
        }


        public void Down()
        {

        }
        /// <summary>
        /// Shifts the cap by v and clamps it into 0..18, ignored while status is STILL. Example: 19
        /// with v = -5 gives 14, which lets Walk raise inertia to 4.
        /// </summary>
        public void updateLimitVelTable(int v)
        {
            if (status != runner.STILL_ID)
            {
                UpperLimitVelTable = UpperLimitVelTable + v;
            }
            else
            {
                return;
            }
            if (UpperLimitVelTable < 0)
            {
                UpperLimitVelTable = 0;
            }
            if (UpperLimitVelTable >= VelTable.Length)
            {
                UpperLimitVelTable = VelTable.Length - 1;
            }
        }

        /// <summary>
        /// Positive direction draws unmirrored, anything else mirrored; a change also drops inertia
        /// to 0, so reversing restarts from standstill.
        /// </summary>
        public void setDirection(int direction)
        {
	        if (this.direction != direction) 
            {
                if (direction > 0)
                { 
                    setTransform(javax.microedition.lcdui.game.Sprite.TRANS_NONE);
                }
                else  
                {
                    setTransform(javax.microedition.lcdui.game.Sprite.TRANS_MIRROR);
                }
		        this.direction = direction;
                inertia = 0;
	        }
	    }

        /// <summary>
        /// Meant to be called for each movement input; it picks the start, run or fall animation
        /// and raises inertia by one, up to the cap set by UpperLimitVelTable.
        /// </summary>
        public void Walk(int dir)
        {

            if (isLOOSER || isWINNER)
            {
                return;
            }

            if (status == runner.TRIPPING_ID)
            {
	            // While tripping, each call moves inertia_nemesis one step toward inertia instead
	            // of running. Example: inertia 6, nemesis 0 gives VelTable[6] = 10; after six
	            // calls the index is 0 and speed is 0, then FALL is requested.
	            if (inertia_nemesis < inertia) 
                {
		           inertia_nemesis++;
		           return;
	           } 
                else 
                {
		            // Not forced: if the trip animation is still playing, the refused request
		            // leaves FALL in oldstatus and update turns that into DOWN.
		            this.setAnim(runner.FALL_ID);
		            return;
	            }
            }
            if (isFALSESTART || isLOOSER)
            {
                return;
            }
            setDirection(dir);
            
            // Starter values 0, 1 and 2 select READY, SET and GO; SET is not forced over GO or
            // FAULT.
            if (status != runner.READY_ID && THISGAME.gamecanvas.StarteR_STATUS == 0)
            {
	            setAnim(runner.READY_ID, true);
            }
            if (status != runner.SET_ID && status != runner.GO_ID && status != runner.FAULT_ID && THISGAME.gamecanvas.StarteR_STATUS == 1)
            {
	            setAnim(runner.SET_ID, true);
            }
            if (status != runner.GO_ID && THISGAME.gamecanvas.StarteR_STATUS == 2)
            {
	            setAnim(runner.GO_ID, true);
            }

            // Non-forced while GO plays, so it only records RUN in oldstatus; once GO ends and
            // status is -1, the next check forces RUN.
            if (status == runner.GO_ID && THISGAME.gamecanvas.StarteR_STATUS != 2 && UpperLimitVelTable < VelTable.Length)
            {
	            setAnim(runner.RUN_ID);
            }
            if (status == -1)
            {
	            setAnim(runner.RUN_ID, true);
            }
            if (status != runner.BRAKE_ID)
            {
                    inertia = inertia + 1;
                    
                    accell = 1;
                    // Example: VelTable.Length 19 and UpperLimitVelTable 14 give a cap of 4, so a
                    // fifth call leaves inertia at 4.
                    if (inertia > (VelTable.Length) - UpperLimitVelTable - 1)
                    {
                        inertia = VelTable.Length - UpperLimitVelTable - 1;
                    }
                    else
                    {
                        if (inertia > VelTable.Length - 1)
                        {
                            inertia = VelTable.Length - 1;
                        }
                    }
            }
        }

        public void Jump()
        {
            setAnim(runner.JUMP_OBSTACLE_ID, true);
        }

        public bool isDown()
        {
            if (this.status == runner.DOWN_ID)
            {
                return true;
            }
            return false;
        }

        public void Levitate()
        {
            levitate = true;
        }
        /// <summary>
        /// Advances the runner by one tick and always returns 0.
        /// </summary>
        public int update(int layX, int layY)
        {
            int wind_vel = 0;
            // Once slowint reaches 0, only one call in three runs (2, 1, then run and reset to 2);
            // slow motion ends 5000 ms after slowTime.
            if (slowMotion)
            {
                if (slowint > 0)
                {
                    slowint--;
                    return 0;
                }
                else
                {
                    slowint = 2;
                }
                if (java.lang.system.currentTimeMillis() - slowTime > 5000)
                {
                    slowMotion = false;
                }
            }
            Utils.dir = direction;
            if (isFALSESTART)
            {
                if (status != runner.FAULT_ID)
                {
                    setAnim(runner.FAULT_ID, true);
                }
            }
            if (isLOOSER)
            {
                if (status != runner.FAULT_ID)
                {
                    setAnim(runner.FAULT_ID, true);
                }
            }
            if (isWINNER)
            {
                if (status != runner.HAPPY_ID)
                {
                    setAnim(runner.HAPPY_ID, true);
                }
            }
            // Each pending jump flag is consumed once and sets both speeds; if several are set
            // together, highjump's speeds win because it is applied last. jump's X speed is +15
            // whatever throwdir is.
            if (longjump||jump||highjump)
            {
                if (!isDoubleJumping)
                {
                    setAnim(runner.JUMP_OBSTACLE_ID, true);
                    // A jump requested while already airborne becomes the double jump; after that,
                    // flags stay pending until landing clears isDoubleJumping.
                    if (isJumping)
                    {
                        isDoubleJumping = true;
                    }
                    if (status == runner.JUMP_OBSTACLE_ID)
                    {
                        isJumping = true;
                    }
                    if (longjump)
                    {
                        this.setYspeed(-12);
                        this.setXspeed(throwdir * 8);
                        longjump = false;
                    }
                    if (jump)
                    {
                        this.setYspeed(-15);
                        this.setXspeed(15);
                        jump = false;
                    }
                    if (highjump)
                    {
                        this.setYspeed(-24);
                        this.setXspeed(throwdir * 10);
                        highjump = false;
                    }
                }
            }

            // Any status outside the start, run, jump, fall and stop states bleeds one point of
            // inertia per update, floored at 0.
            if (status != runner.READY_ID && status != runner.SET_ID && status != runner.GO_ID &&
                status != runner.RUN_ID && status != runner.JUMP_OBSTACLE_ID && status != runner.FALL_ID && status != runner.STOP_ID)
            {
                inertia--;
                accell = -1;
                if (inertia < 0)
                {
                    inertia = 0;
                }
            }
            // BRAKE is also in the decay set above, so while inertia stays above 4 it drops by two
            // per update.
            if (status == BRAKE_ID)
            {
                if (inertia > 4)
                {
                    inertia--;
                    accell = -1;
                    if (inertia < 0)
                    {
                        inertia = 0;
                    }
                }
                
            }
            else if(status==STOP_ID)
            {
                // STOP sheds one point per 200 ms, so inertia 5 reaches 0 after about one second.
                if (inertia > 0 && java.lang.system.currentTimeMillis() - inerziaTiming >= 200)
                {
                    inertia--;
                    accell = -1;
                    inerziaTiming = java.lang.system.currentTimeMillis();
                    if (inertia < 0)
                    {
                        inertia = 0;
                    }
                }
            }
            bool landed = false;
            if (status == JUMP_OBSTACLE_ID || isJumping)
            {
                // Counts as a landing when the contact normal's Y is at most -0.9 while moving
                // down; the pad vibrates and RUN is forced.
                if (!jump && getCollisionNormal().Y <= -0.9f && getYspeed() > 0f)
                {
                    XInputHelper.GamePads[getPlayer()].queueVibration(0.1f,0.3f,200);
                    setAnim(runner.RUN_ID, true);
                    isJumping = false;
                    isDoubleJumping = false;
                    landed = true;
                }
            }
            if (!landed)
            {
                int direction_vel = 0;
                if (inertia < 0)
                {
                    inertia = 0;
                }
                // wind_vel starts at 0 and is only lowered here, keeping inertia + wind_vel within
                // VelTable.
                if (inertia + wind_vel > VelTable.Length - 1)//se inertia + wind_vel è maggiore di il numero di pattern possibili quindi max velocità
                {
                    wind_vel = (VelTable.Length - 1) - inertia;
                }
                if (inertia + wind_vel <= 0)
                {
                    wind_vel = direction_vel = 0;
                }
                // Keeps inertia - inertia_nemesis from going below 0, so the table index stays
                // valid.
                if (inertia - inertia_nemesis < 0)
                {
                    inertia_nemesis = inertia;
                }
                if (inertia_nemesis < 0)
                {
                    inertia_nemesis = 0;
                }
                // Example: inertia 10, nemesis 0, doubleSpeed 1, direction -1 gives VelTable[10] =
                // 13, so vel is -13.
                float vel = ((float)runner.VelTable[(inertia - inertia_nemesis) + wind_vel] * doubleSpeed + direction_vel) * (float)direction;
                // While airborne the launch X speed from the jump is kept.
                if (!isJumping)
                {
                    setXspeed(vel);
                }
                setYspeed(yspeed);
            }
            // Faster runners animate faster: a frame advances every nextframe + 1 updates, so
            // xspeed 10 gives 200 / 101, truncated to 1 (every second update), and xspeed 0 gives
            // 200.
            nextframe = (int)(200f / ((xspeed * xspeed) + 1));
            if (nextframe < 0)
            {
                nextframe = 0;
            }
            if (status == runner.JUMP_OBSTACLE_ID)
            {
                nextframe = 0;
            }
            if (status == runner.FAULT_ID || status == runner.SAD_ID || status == runner.HAPPY_ID)
            {
                nextframe = 1;
            }
            if ((this.framecounter) >= nextframe)
            {
                this.framecounter = 0;
                // Reaching the last frame ends the animation with status -1, so the next
                // non-forced request lands; BRAKE is excluded and keeps cycling until a forced
                // change.
                if (status != runner.BRAKE_ID && this.getFrame() >= (this.getFrameSequenceLength() - 1))
                {
                    this.status = -1;
                }
                else
                {
                    if (status == runner.RUN_ID && !dead)
                    {
                        // Running frames 4 and 9 each leave a footprint and play their step sound.
                        if (this.getFrame() == 4)
                        {
                            addStep();
                            gs.playSoundFX(8);
                        }
                        if (this.getFrame() == 9)
                        {
                            addStep();
                            gs.playSoundFX(9);
                        }
                    }
                    this.nextFrame();
                }

            }
            else
            {
                this.framecounter = this.framecounter + 1;
            }
            // levitate suppresses this switch from a refused FALL request to DOWN.
            if (!levitate && status != runner.DOWN_ID && oldstatus == runner.FALL_ID)
            {
                oldstatus = -1;
                setAnim(runner.DOWN_ID, true);
            }
            return 0;
        }


        /// <summary>
        /// Keeps a ring of up to six clones and draws them oldest first, so later clones are drawn
        /// over earlier ones with rising alpha.
        /// </summary>
        private void shadowRunners(Graphics g)
        {

            if (shadowsConter >= shadowsSteps)
            {
                if (shadows.Count >= shadowsClones)
                {
                    shadows[shadowPosition] = this.clone();
                    shadowPosition += 1;
                    if (shadowPosition >= shadows.Count)
                    {
                        shadowPosition = 0;
                    }
                }
                else
                {
                    shadows.Add(this.clone());
                }
                shadowsConter = 0;
            }
            else
            {
                shadowsConter++;
            }
            float density = 0.15f;
            int index = 0;
            for (int i = 0; i < shadows.Count; i++)
            {
                index = (shadowPosition + i) % shadows.Count;
            
              
                // Clones within 28 px of the runner are skipped and do not raise density.
                if (Math.Abs(shadows[index].getX() - getX()) < 28)//se troppo vicino non mostro nulla
                { 
                
                }
                else
                {
                    shadows[index].isShadowRunner = true;
                    shadows[index].setFX(null);
                    shadows[index].enableEnvCollisions(false);
                    shadows[index].enableGravity(false);
                    shadows[index].enablePhysics(false);
                    shadows[index].enableSpritesCollision(false);
                    // Alpha starts near 36 and rises by about 36 for each clone drawn, near 216
                    // for the sixth.
                    shadows[index].setAlpha((byte)(240f * (density)));
                    shadows[index].paint(g);
                    density += 0.15f;
                }
            }
        }

        /// <summary>
        /// Adds a footprint at most every 120 ms, only while a contact normal has a non-zero Y. The
        /// pool grows to 25 clones of step, then the oldest slot is reused; setSteps must have run
        /// first.
        /// </summary>
        public void addStep()
        {
            if (java.lang.system.currentTimeMillis() - stepTime < 120)
            {
                return;
            }
            stepTime = java.lang.system.currentTimeMillis();
            if (mysteps.Count <= 24)
            {
                if (getCollisionNormal().Y != 0)
                {
                    Particles newStep = (Particles)step.clone();
                    // Placed at the horizontal centre, 10 px above the sprite's bottom edge.
                    newStep.setPosition(X + (width) / 2, Y + height - 10);
                    newStep.initSystem(5);
                    newStep.enableEnvCollisions(false);
                    newStep.enableGravity(false);
                    newStep.enablePhysics(false);
                    mysteps.Add(newStep);
                }
            }
            else
            {
                if (getCollisionNormal().Y != 0)
                {
                    mysteps[stepCounter].setPosition(X + (width) / 2, Y + height-10);
                    mysteps[stepCounter].initSystem(5);
                    mysteps[stepCounter].enableEnvCollisions(false);
                    mysteps[stepCounter].enableGravity(false);
                    mysteps[stepCounter].enablePhysics(false);
                    stepCounter++;
                    if (stepCounter >= mysteps.Count)
                    {
                        stepCounter = 0;
                    }
                }
            }
        }
        /// <summary>
        /// Starts at stepCounter, the oldest slot once the pool recycles, so the newest steps are
        /// drawn last.
        /// </summary>
        private void stepsPaint(Graphics g)
        {
            int index = 0;
            for (int i = 0; i < mysteps.Count; i++)
            {
                index = (i + stepCounter) % mysteps.Count;
                mysteps[index].paint(g);
            }
        }
        /// <summary>
        /// Until the intro ends, the runner itself is not drawn.
        /// </summary>
        public override void paint(Graphics g)
        {
            if (!this.isVisible())
            {
                return;
            }
            if (!animExecuted)
            {
                if (intro.getFrame() < intro.getFrameSequenceLength())
                {

                    // The intro's right edge sits 68 px left of the runner's right edge, bottom
                    // edges aligned.
                    intro.setPosition(X + (width) - intro.getWidth() - 68, Y + (height - intro.getHeight()));
                    intro.paint(g);
                    intro.nextFrame();
                    // On the last intro entry the flag is set and the runner is drawn in the same
                    // call.
                    if (intro.getFrame() == intro.getFrameSequenceLength() - 1)
                    {
                        animExecuted = true;
                    }
                    else
                    {
                        return;
                    }
                }
            }
	        if (!dead) 
            {
                if(!isShadowRunner)
                {
                    stepsPaint(g);
                }
                if (!isShadowRunner)
                {
                    this.shadowRunners(g);
                }
                base.paint(g);
	        } 
            else 
            {
		        // On the first paint after death, the spark burst is restarted at the runner's
		        // centre and physics and collisions are switched off, once only.
		        if (!initedDead) 
                {
                    lmanager.remove(particles);
                    particles.setPosition(X + (width) / 2, Y + (height) / 2);
                    particles.initSystem(5);
                    lmanager.append(particles);
                    enableEnvCollisions(false);
                    enablePhysics(false);
                    enableSpritesCollision(false);
                    environmentPhisycs(false);
			        initedDead = true;
		        }
	        }
        }
        
    }
}
