/*
 * Runs the whole running game inside one canvas: Update refreshes trial, purchase and sign-in
 * state, then calls paint, which drives each frame. A frame steps the ready/set/go countdown,
 * replays or records the rewind buffer, scrolls the backgrounds, reads input, checks time,
 * collisions and the finish line, then draws the layers, HUD, banners and message boxes.
 * startNewGame and changeLevel choose the level, speed and time budget, then initLevel calls
 * setEnv. setEnv stitches the stage maps read from map.bin, builds the runners and spawns
 * obstacles from the entity map. The runners array, the layer manager, the stopwatch,
 * StarteR_STATUS and the REVERSE flag with its snapshot buffer are shared by all of these, so
 * their call order matters.
 */
using System;
using System.Collections.Generic;
using javax.microedition.lcdui;
using javax.microedition.lcdui.game;
using com.RP.gui;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Sasquatch.helpers;
using com.RP.custom;
using com.RP.custom.media;
using Microsoft.Xna.Framework.Input;
using Sasquatch.helpers.input;
using Microsoft.Xna.Framework.GamerServices;
using System.IO;
using System.Diagnostics;
using system = java.lang.system;
using Sasquatch.helpers.Highscores2;
using Microsoft.Xna.Framework.Storage;
using Sasquatch.helpers.awards;
using Sasquatch.fx;

namespace THISGAME
{
    /// <summary>
    /// Holds every piece of per-run state as fields, because paint, userinput, statusManager and
    /// HUD all read and write them within the same frame.
    /// </summary>
    public class gamecanvas : GameCanvas
    {
        #region VARIABLES

        /// <summary>
        /// The great-start bonus and the pickup bonus both add a TimeSpan of bonusSeconds seconds,
        /// which matches their "+15 sec" bubbles.
        /// </summary>
        const int bonusSeconds = 15;
        const short screenW = 1280;
        const short screenH = 720;
        const short width_layer = 1280;
        const short height_layer = 720;
        const int cW = 50;
        const int cH = 50;
        /// <summary>
        /// Minimum gap in milliseconds between the periodic +1 steps that userinput applies to each
        /// runner's velocity table while ACCELERATE is set.
        /// </summary>
        const int MAXTIMEINTERVAL = 250;
        const int P1deckX = 92;
        const int P1deckY = 55;
        const int time_posY = 168;
        /// <summary>
        /// In trial mode, levels at or above this TRUELEVEL keep the previous time budget instead
        /// of reading LEVELTIME, and their residual time bonus is replaced by a buy prompt.
        /// </summary>
        const int LASTLEVEL = 2;

        bool running;

        long loopStartTime;
        string gfxpath;
        string res;
        bool showend;
        public int level;
        bool paused;
        private static int width_screen;
        private static int height_screen;
        XTiledLayer first_layer;
        XTiledLayer collision_layer;
        LayerManager lmanager;
        runner[] runners;
        Trails trails;
        float layXpos;
        float layYpos;
        /// <summary>
        /// Half of the extra screen space beyond 1280x720, worked out by screenadjust; paint
        /// translates by it so the play area stays centred.
        /// </summary>
        public static int offsetX = 0;
        public static int offsetY = 0;
        Image block;
        static string[] track_items = new string[] {
		"elements/ostacolo",
		"elements/start",
		"elements/arrive",
        };
        static int[] track_items_sizes = new int[] {
		1,
		1,
		1,
		4,
		1,
		3,
		1,
		1,
		1, 1, 1, 1, 1
        };
        /// <summary>
        /// Both stripeset fields point to the same array object as their sizes field, so a change
        /// through one shows through the other.
        /// </summary>
        static int[] track_items_stripeset = track_items_sizes;
        static int[] numbers_sizes = new int[] {
		4, 4, 4, 4, 4, 4, 4, 5, 4, 3, 3, 5, 4, 7
        };
        static int[] numbers_stripeset = numbers_sizes;
        static string suffix = "";
        static int mapCol;
        static int mapRows;
        /// <summary>
        /// Start position of the first runner in pixels; setPlayer overwrites it from the map cell
        /// marked 254, and these values are used only when no such cell exists.
        /// </summary>
        public static int[] rendezvous = new int[] { 200, 362 };
        public static string errmsg = "";

        int lastLev;

        bool loading;
        public entity[] rtEntity;
        Obstacle obstacle;

        int changeLev;
        /// <summary>
        /// Entity codes per map cell, indexed [column, row]; setPlayer and activateEntity clear
        /// cells once they have been consumed, so a second scan sees zeros there.
        /// </summary>
        public static byte[,] entityMap;

        public static int iconaPos;
        public static int numIcone = 1;

        java.util.Random randNum;

        public static string endlevelMessage = "";

        public static int[] PlayerLMIndex = new int[] { -1, -1 };
        public static gamesounds gs;

        bool menumode;
        gamecanvas midlet;
        Sprite icone;
        Image hud;
        Image hud_speed;
        Image mapbar, checkpoint;
        Image star;
        Image distancehud;

        Sprite readysetgo_ready;
        Sprite readysetgo_set;
        Sprite readysetgo_go;

        Sprite place;
        Sprite now;
        Sprite tap;

        Sprite youwin;
        Sprite youloose;

        Image[] menubackgrounds;

        Sprite clock;
        public static int loadbar = 0;

        /// <summary>
        /// Flag bits OR-ed together and passed as the style to every messagebox the game opens.
        /// </summary>
        int mbstyle = messagebox.MB_ROUNDED | messagebox.MB_BOXSHADOW | messagebox.MB_BUTTONMODE;
        public static string newdebugval = "";
        private static bool sametype;

        mainmenu menu;
        public static string usedmem = "";
        messagebox mb;

        /// <summary>
        /// Maps a stage index (level) to a background theme folder number; theme 2 also loads the
        /// spiral and number layers, and theme 1 loads the animated sky sprite.
        /// </summary>
        static int[] livello2tema = new int[] {1,2,1,2,1};
     
        string[] welcome_text_bonusgame = new string[1]{
            "^:Bonus Game: A speed run.##Run like the wind and get the record."
        };

        /// <summary>
        /// Indexed by TRUELEVEL in initLevel, and only while TRUELEVEL is below the length of
        /// welcome_text_nobuttons, so levels 6 and above open with no welcome box.
        /// </summary>
        string[] welcome_text_onebutton = new string[6]{
            "^:Stage 1: Easy one.##Tap ^1:  to jump over small obstacles.#Double tap ^1:  for higher and longer jumps (double jumps).#Press START to pause the game anytime.",
            "^:Stage 2: A long long run.",
	    "^:Stage 3: Getting hard...",
	    "^:Stage 4: Fly or die.##Get the wings and tap to fly.",
    	    "^:Stage 5: Blind Jump.##Everything is not always as it appears. Guess where to jump. Good luck!",
            "^:Stage 1: again?##Faaaaaaaster... hurry up!"
        };
        string[] welcome_text_nobuttons = new string[6]{
           "^:Stage 1: Easy one.##Tap to jump over small obstacles and double tap for higher or longer jumps (double jumps).##TAP to close this window","^:Stage 2: A long long run.##Please, verify and adjust the controller position when needed.##TAP to close this window","^:Stage 3: Getting hard...##TAP to close this window.","^:Stage 4: Fly or die.##Get the wings and tap to fly.##TAP to close this window","^:Stage 5: Blind Jump.##Everything is not always as it appears. Guess where to jump. Good luck!","^:Stage 1: again?##Faaaaaaaaaaaaster... hurry up!"
        };

        /// <summary>
        /// One entry per stage; each inner array lists the map names that setUpLevelMap stitches
        /// left to right. changeLevel picks the stage as TRUELEVEL modulo 5, so the stages repeat
        /// as TRUELEVEL grows.
        /// </summary>
        string[][] levelBunch = new string[5][] {
            new string[1]{ "Map0"},
            new string[3]{ "Map1","Map2","Map3"},
            new string[1]{ "Map4"},
            new string[1]{ "Map5"},
            new string[1]{ "Map6"}
        };

        string ERRSTR = "";

        /// <summary>
        /// Base time budget for each TRUELEVEL. initLevel indexes it by TRUELEVEL alone in either
        /// control mode, then adds 30 s in tap mode and any residual time. For example, TRUELEVEL 1
        /// gives 60 s.
        /// </summary>
        static TimeSpan[] LEVELTIME = new TimeSpan[]{
            // ONE BUTTON LIST
            new TimeSpan(0,0,45),     new TimeSpan(0,0,60),     new TimeSpan(0,0,50), new TimeSpan(0,0,90),   new TimeSpan(0,0,40), new TimeSpan(0,0,50), new TimeSpan(0,0,40), new TimeSpan(0,0,80),

            // NO BUTTON
            new TimeSpan(0,0,38),new TimeSpan(0,0,40),new TimeSpan(0,0,30), new TimeSpan(0,0,70),
            new TimeSpan(0,0,35),new TimeSpan(0,0,40),new TimeSpan(0,0,30), new TimeSpan(0,0,70),
            new TimeSpan(0,0,35),new TimeSpan(0,0,40),new TimeSpan(0,0,30), new TimeSpan(0,0,60),
            new TimeSpan(0,0,35),new TimeSpan(0,0,40),new TimeSpan(0,0,30), new TimeSpan(0,0,50),
            new TimeSpan(0,0,35),new TimeSpan(0,0,40),new TimeSpan(0,0,30), new TimeSpan(0,0,50),
            new TimeSpan(0,0,35),new TimeSpan(0,0,40),new TimeSpan(0,0,30), new TimeSpan(0,0,50),
            new TimeSpan(0,0,30),new TimeSpan(0,0,40),new TimeSpan(0,0,30), new TimeSpan(0,0,50),
            new TimeSpan(0,0,30),new TimeSpan(0,0,40),new TimeSpan(0,0,30), new TimeSpan(0,0,50),
            new TimeSpan(0,0,30),new TimeSpan(0,0,40),new TimeSpan(0,0,30), new TimeSpan(0,0,50),
            new TimeSpan(0,0,30),new TimeSpan(0,0,40),new TimeSpan(0,0,30), new TimeSpan(0,0,50),
            new TimeSpan(0,0,30),new TimeSpan(0,0,40),new TimeSpan(0,0,30), new TimeSpan(0,0,50),
            new TimeSpan(0,0,30),new TimeSpan(0,0,40),new TimeSpan(0,0,30), new TimeSpan(0,0,50),
            new TimeSpan(0,0,30),new TimeSpan(0,0,40),new TimeSpan(0,0,30), new TimeSpan(0,0,50),
            new TimeSpan(0,0,30),new TimeSpan(0,0,40),new TimeSpan(0,0,30), new TimeSpan(0,0,50),
            new TimeSpan(0,0,30),new TimeSpan(0,0,40),new TimeSpan(0,0,30), new TimeSpan(0,0,50),
            new TimeSpan(0,0,30),new TimeSpan(0,0,40),new TimeSpan(0,0,30), new TimeSpan(0,0,50),
            new TimeSpan(0,0,30),new TimeSpan(0,0,40),new TimeSpan(0,0,30), new TimeSpan(0,0,40),
            new TimeSpan(0,0,30),   new TimeSpan(0,0,40),   new TimeSpan(0,0,30),
            new TimeSpan(0,0,20),new TimeSpan(0,0,30),new TimeSpan(0,0,40),new TimeSpan(0,0,30),
            new TimeSpan(0,0,20),new TimeSpan(0,0,30),new TimeSpan(0,0,40),new TimeSpan(0,0,30),
            new TimeSpan(0,0,20),new TimeSpan(0,0,30),new TimeSpan(0,0,40),new TimeSpan(0,0,30),
            new TimeSpan(0,0,20),new TimeSpan(0,0,30),new TimeSpan(0,0,40),new TimeSpan(0,0,30),
            new TimeSpan(0,0,20),new TimeSpan(0,0,30),new TimeSpan(0,0,40),new TimeSpan(0,0,30),
            new TimeSpan(0,0,20),new TimeSpan(0,0,30),new TimeSpan(0,0,40),new TimeSpan(0,0,30),
            new TimeSpan(0,0,20),new TimeSpan(0,0,30),new TimeSpan(0,0,40),new TimeSpan(0,0,30),
            new TimeSpan(0,0,20),new TimeSpan(0,0,30),new TimeSpan(0,0,40),new TimeSpan(0,0,30),
            new TimeSpan(0,0,20), new TimeSpan(0,0,20), new TimeSpan(0,0,10), new TimeSpan(0,0,10), 
            new TimeSpan(0,0,20), new TimeSpan(0,0,20), new TimeSpan(0,0,20), new TimeSpan(0,0,20), new TimeSpan(0,0,20),
            new TimeSpan(0,0,20), new TimeSpan(0,0,20), new TimeSpan(0,0,20), new TimeSpan(0,0,20), new TimeSpan(0,0,20),
            new TimeSpan(0,0,20), new TimeSpan(0,0,20), new TimeSpan(0,0,20), new TimeSpan(0,0,20), new TimeSpan(0,0,20),
            new TimeSpan(0,0,10), new TimeSpan(0,0,10), new TimeSpan(0,0,10), 
            new TimeSpan(0,0,10), new TimeSpan(0,0,10), new TimeSpan(0,0,10), 
            new TimeSpan(0,0,10), new TimeSpan(0,0,10), new TimeSpan(0,0,10), 
            new TimeSpan(0,0,10), new TimeSpan(0,0,10), new TimeSpan(0,0,10), 
            new TimeSpan(0,0,10), new TimeSpan(0,0,10), new TimeSpan(0,0,10), 
            new TimeSpan(0,0,10), new TimeSpan(0,0,10), new TimeSpan(0,0,10), 
            new TimeSpan(0,0,10), new TimeSpan(0,0,10), new TimeSpan(0,0,10), 
            new TimeSpan(0,0,10), new TimeSpan(0,0,10), new TimeSpan(0,0,10), 
            new TimeSpan(0,0,10), new TimeSpan(0,0,10), new TimeSpan(0,0,10), 
            new TimeSpan(0,0,10), new TimeSpan(0,0,10), new TimeSpan(0,0,10), 
            new TimeSpan(0,0,10), new TimeSpan(0,0,10), new TimeSpan(0,0,10), 
            new TimeSpan(0,0,10), new TimeSpan(0,0,10), new TimeSpan(0,0,10), 
            new TimeSpan(0,0,10), new TimeSpan(0,0,10), new TimeSpan(0,0,10), 
            new TimeSpan(0,0,10), new TimeSpan(0,0,10), new TimeSpan(0,0,10), 

            //Extra times
            new TimeSpan(0,0,0), new TimeSpan(0,0,0), new TimeSpan(0,0,0), new TimeSpan(0,0,0),
            new TimeSpan(0,0,0), new TimeSpan(0,0,0), new TimeSpan(0,0,0), new TimeSpan(0,0,0),
            new TimeSpan(0,0,0), new TimeSpan(0,0,0), new TimeSpan(0,0,0), new TimeSpan(0,0,0),
            new TimeSpan(0,0,0), new TimeSpan(0,0,0), new TimeSpan(0,0,0), new TimeSpan(0,0,0),
            new TimeSpan(0,0,0), new TimeSpan(0,0,0), new TimeSpan(0,0,0), new TimeSpan(0,0,0),
            new TimeSpan(0,0,0), new TimeSpan(0,0,0), new TimeSpan(0,0,0), new TimeSpan(0,0,0),
            new TimeSpan(0,0,0), new TimeSpan(0,0,0), new TimeSpan(0,0,0), new TimeSpan(0,0,0),
            new TimeSpan(0,0,0), new TimeSpan(0,0,0), new TimeSpan(0,0,0), new TimeSpan(0,0,0),
            new TimeSpan(0,0,0), new TimeSpan(0,0,0), new TimeSpan(0,0,0), new TimeSpan(0,0,0),
            new TimeSpan(0,0,0), new TimeSpan(0,0,0), new TimeSpan(0,0,0), new TimeSpan(0,0,0),
            new TimeSpan(0,0,0), new TimeSpan(0,0,0), new TimeSpan(0,0,0), new TimeSpan(0,0,0),
            new TimeSpan(0,0,0), new TimeSpan(0,0,0), new TimeSpan(0,0,0), new TimeSpan(0,0,0),
            new TimeSpan(0,0,0), new TimeSpan(0,0,0), new TimeSpan(0,0,0), new TimeSpan(0,0,0),
            new TimeSpan(0,0,0), new TimeSpan(0,0,0), new TimeSpan(0,0,0), new TimeSpan(0,0,0),
            new TimeSpan(0,0,0), new TimeSpan(0,0,0), new TimeSpan(0,0,0), new TimeSpan(0,0,0),
            new TimeSpan(0,0,0), new TimeSpan(0,0,0), new TimeSpan(0,0,0), new TimeSpan(0,0,0),
            new TimeSpan(0,0,0), new TimeSpan(0,0,0),
        };

        /// <summary>
        /// Text indexed by paintBANNER's pos argument; only positions 4, 5, 6 and 7 draw these
        /// strings, while 0–3 draw sprites.
        /// </summary>
        string[] BANNER = new string[] {
            "READY",
            "SET",
            "GO!",
            "YOU WIN!",
            "FALSE START",
            "NEW RECORD!!!",
            "TIME OUT...",
            "YOUR TIME"
        };

        static long kB = -1;
        /// <summary>
        /// initLevel loads only maps[0] as the tile image for the level layers.
        /// </summary>
        public static string[] maps = new string[] { "tiles/ts0", "tiles/ts0", "tiles/ts1" };

        private int layerOffsetX;
        private int layerOffsetY;
        private bool justStarted;
        int TRUELEVEL;
        TimeSpan thisLevelTime;
        long DISTANCE;
        long OVERRALLDISTANCE;
        /// <summary>
        /// Compared with GetType() ==, which is an exact type match, so a subclass of Obstacle
        /// would not be treated as an obstacle by the checks below.
        /// </summary>
        private Type OBSTACLETYPE = Type.GetType("com.RP.custom.Obstacle");

        //rec
        objPVR myPVR;
        /// <summary>
        /// True while a crash is being rewound: paint pops one runner snapshot from myPVR per
        /// frame, and it skips the time, collision and HUD updates until the buffer is empty.
        /// </summary>
        bool REVERSE;

        Storage hscore;

        int lastScore;

        byte byTimerStatus = TIMER_STOP;

        const byte TIMER_START = 0x0;
        const byte TIMER_STOP = 0x1;
        const byte TIMER_PAUSE = 0x2;
        const byte TIMER_TIME = 0x3;
        const byte TIMER_RESET = 0x4;
        /// <summary>
        /// Digit offsets relative to the HUD deck at (P1deckX, P1deckY); HUD uses entries 0, 2 and
        /// 4 for minutes, seconds and tenths.
        /// </summary>
        int[][] timer_pos = new int[5][] { 
            new int[]{7,29}, new int[]{33,29},new int[]{61,29}, new int[]{87,29},new int[]{115,29}
        };
        int[][] WR_pos = new int[4][] { 
            new int[]{8,29}, new int[]{34,29},new int[]{62,29}, new int[]{88,29}
        };
        int[][] QUAL_pos = new int[4][] { 
            new int[]{130,29}, new int[]{155,29},new int[]{182,29}, new int[]{208,29}
        };

        Stopwatch stopwatch_player = new Stopwatch();

        /// <summary>
        /// Countdown phases written by paint according to the time since the countdown began;
        /// userinput reads them to spot false starts and great starts.
        /// </summary>
        public const int StarteR_READY = 0x0;
        public const int StarteR_SET = 0x1;
        public const int StarteR_GO = 0x2;
        public const int StarteR_FAULT = 0x3;
        public const int StarteR_DISABLED = -1;

        private static int keyStatus;
        private static int keyBuffer;
        private static int keyTemp;
        private static int kCode;

        /// <summary>
        /// Time of the first key press that has not been released yet, or -1 when no key is held;
        /// keyPressed sets it only when it is negative.
        /// </summary>
        public long[] keyTiming = new long[] { -1, -1 };
        int keySensivity = 120;
        private bool mouse_dragging;
        private bool GO;
        private bool ACCELERATE;
        private bool firsttimego;

        /// <summary>
        /// Per-runner time of the last periodic velocity step, compared against MAXTIMEINTERVAL in
        /// userinput; it is allocated in setPlayer together with runners.
        /// </summary>
        long[] lastTap;
        int taptapValue;
        bool doubleTap;

        long waitStart;

        private bool FLYMODE;

        private string actualContinueData;
        public gameStatus continueGame;
        private bool updatedata;


        /// <summary>
        /// Time shown on the HUD: time left (thisLevelTime minus elapsed) in normal play, or
        /// elapsed time in the bonus game; statusManager recomputes it every frame.
        /// </summary>
        TimeSpan PlayerTime;
        /// <summary>
        /// Time left over when a level is finished; initLevel adds it to the next level's budget,
        /// and changeLevel saves it in the continue data.
        /// </summary>
        TimeSpan residualTime;

        /// <summary>
        /// Number of crashes on the current level; initLevel resets it. It unlocks the help box at
        /// 5 and award 3 when the level ends at 0.
        /// </summary>
        int errorcounter = 0;
        int stuckcounter = 0;
        string actualLevel;
        static int playersN = 1;
        int lead_runner;

        private List<float> checkPoints;
        private Image parallasse;
        private Image sfondo;
        private Image track;
        private Image numeri;
        private Image sf_spirale;
        private Image[] spirale;
        private Sprite anim_cielo;
        private static int[][] aim_animlist = new int[][]{ 
            new int[]{0,1},
            new int[]{2,3},
        };

        int buymecounter;

        private bool YOUMUSTBUY;

        /// <summary>
        /// Set when the lead runner crosses LEVELENDPOINT; statusManager then returns early on
        /// every later frame of that level.
        /// </summary>
        private bool FinishLine;
        private long lastDeadTime;
        private bool warning;

        /// <summary>
        /// Finish x in pixels, 12 columns short of the map end; for example, 300 columns of 50 px
        /// give (300-12)*50 = 14400.
        /// </summary>
        private int LEVELENDPOINT;
        public Microsoft.Xna.Framework.GamerServices.SignedInGamer theGamer;
        private int blackstripes_in;
        private TimeSpan lastPlayerTime;

        List<thebubble> bubbleMessage;
        private bool TAPTAPMODE;
        private bool placeYourPadNowMessage;
        private long placeYourPadNowMessageSTART;
        private bool gameIsContinued;
        private bool isBonusGame;
        /// <summary>
        /// Tap strength held for HUD and decayed by 0.1 per drawn frame after taps stop.
        /// </summary>
        private float accumulateTap;
        public static int valposX;
        public static int valposY;
        public static string valpo = "";
        public static int valpo_count;
        long distancecounter;
        private long pvrcounter;

        /// <summary>
        /// True while the ready/set/go sequence runs. userinput sets it on the first frame after
        /// any welcome box closes, and paint clears it after 7 s or on a false start.
        /// </summary>
        bool StarteR;
        public static int StarteR_STATUS = StarteR_DISABLED;
        private long startcountRSG;
        int TIMER;
        int PREVIOUSTIME;
        long STARTTIME;
        long STOPTIMESTART;
        int FREEZEtime; //AUTOFREEZE TIME
        #endregion VARIABLES

        #region INIT

        /// <summary>
        /// The constructor only centres the screen and resets fields. Images and levels load later
        /// through LoadContent, startNewGame and initLevel.
        /// </summary>
        public gamecanvas(Microsoft.Xna.Framework.Game game)
            : base(game)
        {
            screenadjust();
            running = true;
            paused = false;
            lmanager = new LayerManager();
            gs = new gamesounds(res + "/", midlet);
            menumode = true;
            justStarted=false;

            randNum = new java.util.Random();
            // Seeds the random generator with the current time, so each session gets a different
            // sequence.
            randNum.setSeed(system.currentTimeMillis());

            changeLev = 0;
            endlevelMessage = "";
            level = 0;

            block = null;
            menu = null;
            mb = null;
            first_layer = null;
            collision_layer = null;
            entityMap = null;
            runners = null;
        }

        /// <summary>
        /// Loads the six menu background images; the last three are drawn at the matching positions
        /// in menubackgroundsposizions, which paint passes to the mainmenu constructor.
        /// </summary>
        protected override void LoadContent()
        {
            menubackgrounds = new Image[6];
            menubackgrounds[0] = Image.createImage("intro/intro_seq1" + suffix);
            menubackgrounds[1] = Image.createImage("intro/intro_seq2" + suffix);
            menubackgrounds[2] = Image.createImage("intro/intro_seq3" + suffix);
            menubackgrounds[3] = Image.createImage("intro/x1065y29" + suffix);
            menubackgrounds[4] = Image.createImage("intro/x254y272" + suffix);
            menubackgrounds[5] = Image.createImage("intro/x533y454" + suffix);
            base.LoadContent();
        }

        Microsoft.Xna.Framework.Vector2[] menubackgroundsposizions = new Vector2[] {
            new Vector2(0,0),
            new Vector2(0,0),
            new Vector2(0,0),
            new Vector2(1065,29),
            new Vector2(254,272),
            new Vector2(533,454),
        };
        #endregion INIT

        /// <summary>
        /// Centres the fixed 1280x720 play area on the real screen. The height is never taken below
        /// 720, so offsetY is never negative. For example, a 1920x1080 screen gives offsetX 320 and
        /// offsetY 180.
        /// </summary>
        void screenadjust()
        {
            width_screen = getWidth();
            if (getHeight() > screenH)
                height_screen = getHeight();
            else
                height_screen = screenH;

            offsetX = (width_screen - screenW) / 2;
            offsetY = (height_screen - screenH) / 2;

            // layerOffsetX and layerOffsetY are written only when the screen is larger than the
            // play area, so on a 1280x720 screen they keep their previous values, which start at
            // 0.
            if (screenW < width_screen)
                layerOffsetX = (width_screen - screenW) / 2;

            if (screenH < height_screen)
                layerOffsetY = (height_screen - screenH) / 2;
        }

        #region pauseRelated
        /// <summary>
        /// Pauses the game when the canvas is hidden, but only while the game loop is running.
        /// </summary>
        public void hideNotify()
        {
            if (running)
                pause(true);
        }
        #endregion pauseRelated

        #region CANVAS/LAYERS

        /// <summary>
        /// Replaces every oldval cell with newval across a jagged array. It reads array[0] for the
        /// width, so an empty outer array throws.
        /// </summary>
        private void updateTileArray(byte oldval, byte newval, byte[][] array)
        {
            int rows = array.Length;
            int cols = array[0].Length;

            for (int y = 0; y < rows; ++y)
                for (int x = 0; x < cols; ++x)
                    if (array[y][x] == oldval)
                        array[y][x] = newval;
        }



        /// <summary>
        /// Copies a [column, row] byte grid into a new tiled layer cell by cell. It also stores the
        /// grid size in the static mapCol and mapRows, which HUD and the camera clamp in paint
        /// later read, so the last layer built decides them.
        /// </summary>
        private XTiledLayer setLayer(byte[,] array, int TileWidth, int TileHeight)
        {
            mapCol = array.GetLength(0);
            mapRows = array.GetLength(1);
            XTiledLayer tilelayer = new XTiledLayer(mapCol, mapRows, block, TileWidth, TileHeight);

            for (int x = 0; x < array.GetLength(0); x++)
            {
                for (int y = 0; y < array.GetLength(1); y++)
                {
                    tilelayer.setCell(x, y, array[x, y]);
                }
            }
            return tilelayer;
        }
        #endregion CANVAS/LAYERS

        /// <summary>
        /// Builds a high-score entry for the first runner's player. In the bonus game the score is
        /// the negative elapsed time, so a faster run ranks higher; for example, 65,432 ms is
        /// stored as -65432.
        /// </summary>
        void postScore()
        {
            hscore = Storage.Instance;
            if (!isBonusGame)
            {
                lastScore = (int)(OVERRALLDISTANCE + DISTANCE);
            }
            else
            {
                lastScore = -(int)stopwatch_player.ElapsedMilliseconds;
            }

            Highscore nH = new Highscore(runners[0].getPlayer(), lastScore);
            // These Gametype strings must match the labels that exitGame passes to
            // menu.showLastScore.
            if (TAPTAPMODE)
                nH.Gametype = "N0 BUTTON";
            else
                nH.Gametype = "ONE BUTTON";
            nH.Statistic = TRUELEVEL;

            if (isBonusGame)
            {
                nH.Gametype = "BONUS GAME";
                nH.Statistic = 0;
            }
            // If the score cannot be added, the storage device is selected again.
            if (!hscore.AddHighscore(nH, false))
            {
                Storage.Instance.ReselectStorage();
            }
        }

        // PER I TASTI
        private int getMyKey(int kc)
        {
            int key = base.getGameAction(kc);
            // Turns the game action into a single bit (shift binds tighter than &) and keeps it
            // only if it is fire or one of the four directions; any other action gives 0.
            key = 1 << key & (GameCanvas.FIRE_PRESSED | GameCanvas.LEFT_PRESSED | GameCanvas.RIGHT_PRESSED | GameCanvas.UP_PRESSED | GameCanvas.DOWN_PRESSED);
            if (key != 0)
                return key;
            return 0;
        }

        /// <summary>
        /// Returns the held-key bits (keyStatus) and clears the latched keyBuffer for the next
        /// frame.
        /// </summary>
        public long readKeyB()
        {
            // copio lo stato nel buffer
            long ret = keyBuffer;
            keyBuffer = 0;//azzero il buffer per il prossimo frame (per non confondere i comandi reali da quelli ritardati)

            ret = keyStatus;

            return ret;
        }

        /// <summary>
        /// Stores the raw code in kCode for userinput to consume and sets the key's bit both in the
        /// held state and in the latched buffer.
        /// </summary>
        protected override void keyPressed(int kC)
        {
            int key = getMyKey(kC);
            int keyIndex = 0;
            kCode = kC;

            if (keyTiming[keyIndex] < 0)
                keyTiming[keyIndex] = system.currentTimeMillis();

            keyStatus |= key;
            keyBuffer |= key;
        }

        /// <summary>
        /// Clears the press timing and the held bit but leaves the latched buffer, so a tap shorter
        /// than a frame is still kept in keyBuffer.
        /// </summary>
        protected override void keyReleased(int kC)
        {
            int key = getMyKey(kC);
            keyTiming[0] = -1;
            keyStatus &= ~key;
        }

        /// <summary>
        /// Called once per paint frame. It routes input to the menu or to an open message box, or
        /// else applies it to each runner. Taps drive the start logic, the false start, the great
        /// start, end-of-level waits, jumping, flying and acceleration. taptapValue is reset first
        /// and then set either from the pad tap sensor in tap mode or to 1 on FIRE in one-button
        /// mode.
        /// </summary>
        void userinput()
        {
            taptapValue = 0;
            if (P.Count == 0)
                return;

            if (loading) return;
            int keyy = 0;
            // The key code is converted once and then cleared, so the same press is not handled
            // again on the next frame.
            if (kCode != 0)
            {
                keyy = base.getGameAction(kCode);
                kCode = 0;
            }

            if (menumode)
            {
                menu.userinput(kCode, keyy);
                kCode = 0;
                return;
            }

            if (mb != null)
            {
                // In tap mode a physical tap on the controller counts as FIRE, so the player can
                // close the box without a button.
                if ((runners != null) && (TAPTAPMODE) && (XInputHelper.GamePads[runners[0].getPlayer()].getTap() > 0))
                    keyy = FIRE;

                mb.userinput(keyy);
                kCode = 0;
                return;
            }

            // The first frame that gets past the menu and message box starts the ready/set/go
            // sequence; paint then times the phases from startcountRSG.
            if (!(firsttimego))
            {
                taptapValue = 0;
                firsttimego = true;
                StarteR = true;
            }

            // After the finish line every runner gets a +1 velocity table step each frame.
            if (FinishLine)
                for (int i = 0; i < playersN; i++)
                    runners[i].updateLimitVelTable(1);

            for (int i = 0; i < playersN; i++)
            {
                PlayerIndex pi = runners[i].getPlayer();

                if (XInputHelper.GamePads[pi].StartPressed)
                {
                    XInputHelper.GamePads[pi].setVibration(0f, 0f);
                    pause(true);
                    return;
                }

                if (TAPTAPMODE)
                {
                    // In tap mode, pulling both triggers to at least 0.25 is the second way to
                    // pause.
                    if ((XInputHelper.GamePads[pi].TriggerLeft >= 0.25f) && (XInputHelper.GamePads[pi].TriggerRight >= 0.25f))
                    {
                        pause(true);
                        return;
                    }

                    taptapValue = XInputHelper.GamePads[pi].getTap();
                    doubleTap = XInputHelper.GamePads[pi].isDoubleTap();
                }

                // Input during READY is dropped, so taps then cause neither a false start nor an
                // early start.
                if (StarteR_STATUS == StarteR_READY)
                    return;

                if (runners[i].dead) return;

                if ((!TAPTAPMODE) && (keyy == FIRE))
                    taptapValue = 1;


                // A tap during SET is a false start: the run stops, sound 6 plays and, after level
                // 0, the budget loses 5 s. waitStart starts the 3 s wait handled below, after
                // which the level restarts.
                if (StarteR_STATUS == StarteR_SET)
                {
                    if (taptapValue >= 0.01f)
                    {
                        runners[i].isFALSESTART = true;
                        StarteR_STATUS = StarteR_FAULT;
                        gs.playSoundFX(6, 1);
                        if (level > 0)
                        {
                            thisLevelTime -= new TimeSpan(0, 0, 5);
                            residualTime -= new TimeSpan(0, 0, 5);
                            bubbleMessage.Add(new thebubble("-5 sec", 120, 0));
                        }

                        waitStart = system.currentTimeMillis();
                        return;
                    }
                }



                // The first tap once SET is over starts the run. If it lands while the GO banner
                // is showing, it adds bonusSeconds seconds and award 0.
                if (!GO && StarteR_STATUS != StarteR_SET)
                {
                    if (taptapValue > 0)
                    {
                        GO = true;
                        ACCELERATE = true;
                        taptapValue = 0;
                        if (StarteR_STATUS == StarteR_GO)
                        {
                            thisLevelTime += new TimeSpan(0, 0, bonusSeconds);
                            bubbleMessage.Add(new thebubble("GREAT START!!", 60, 40));
                            bubbleMessage.Add(new thebubble("+15 sec", 90, 0));
                            awards.notifyAwardAchieved(0);
                        }

                    }
                }

                // When the time runs out, further input is ignored for 9 s while the TIME OUT
                // banner shows, then the score is posted and the game returns to the menu. A
                // continued run is posted here, since exitGame posts only the others.
                if (runners[i].isLOOSER)
                {
                    if ((system.currentTimeMillis() - waitStart) < 9000)
                    {
                        return;
                    }

                    if (gameIsContinued)
                        postScore();
                    exitGame();
                    return;
                }

                // After a false start, changeLevel(0) reloads the same TRUELEVEL without advancing
                // it.
                if (runners[i].isFALSESTART)
                {
                    if ((system.currentTimeMillis() - waitStart) < 3000)
                    {
                        return;
                    }

                    changeLevel(0);
                    return;
                }

                // After winning, the game waits 8.5 s for the banner, then advances one level, or
                // in the bonus game returns to the menu.
                if (runners[i].isWINNER)
                {
                    if ((system.currentTimeMillis() - waitStart) < 8500)
                    {
                        return;
                    }
                    gs.pauseTheme();

                    if (!isBonusGame)
                    {
                        gameIsContinued = false;
                        changeLevel(1);
                    }
                    else
                        exitGame();
                    return;
                }

                // No jump or speed input is applied while the runner's status is 12 or 6.
                if ((runners[i].status != 12) && (runners[i].status != 6))
                {
                    // Taps become jumps only when ACCELERATE is off. statusManager turns
                    // ACCELERATE on below x 3500 and on type-18 obstacles, so there taps speed the
                    // runner up instead. A runner already double jumping is not sent into another
                    // jump, except in FLYMODE, where every tap jumps again.
                    if (GO && !ACCELERATE && taptapValue >= 1)
                    {
                        if (!runners[i].isDoubleJumping)
                            runners[i].jump = true;
                        if (FLYMODE)
                        {
                            runners[i].isDoubleJumping = false;
                            runners[i].jump = true;
                        }
                    }

                    // Each tap while accelerating steps the runner's velocity table by -1, against
                    // the +1 step applied every MAXTIMEINTERVAL ms below.
                    if (!runners[i].dead && !runners[i].isJumping && GO && ACCELERATE && taptapValue >= 1)
                        runners[i].updateLimitVelTable(-1);

                    if (system.currentTimeMillis() - lastTap[i] > MAXTIMEINTERVAL)
                    {
                        if (ACCELERATE)
                        {
                            lastTap[i] = system.currentTimeMillis();
                            runners[i].updateLimitVelTable(1);
                        }
                    }
                }
            }
        }

        public bool ISTRIAL;
        public bool canSendMessage;
        public bool CANBUY;
        public static bool BUYMENOW;

        #region EXIT
        /// <summary>
        /// Stops the loop and the music, resets the bloom setting and hands exit to the host game
        /// object; no score is posted here.
        /// </summary>
        public void quitGame()
        {
            running = false;
            paused = false;
            menumode = false;
            gs.destroyTheme();
            GameConstants.BLOOMSETTING = 11;
            (mainGame as theNoButtonGame).handleExit();
        }

        /// <summary>
        /// Ends a run: posts the score unless this run was continued from saved data, empties the
        /// layer manager, clears level state and shows the menu with the last score. Each remove is
        /// followed by doUpdates, because the loop relies on getSize shrinking after every pass.
        /// </summary>
        public void exitGame()
        {
            if (!gameIsContinued)
                postScore();

            runners = null;
            GameConstants.BLOOMSETTING = 11;
            if (lmanager != null)
                while (lmanager.getSize() > 0)
                {
                    lmanager.remove(lmanager.getLayerAt(0));
                    lmanager.doUpdates();
                }
            first_layer = null;
            collision_layer = null;
            entityMap = null;
            runners = null;
            mb = null;
            endlevelMessage = "";
            changeLev = 0;
            stopwatch_player.Reset();
            firsttimego = false;
            StarteR_STATUS = StarteR_DISABLED;

            // Both control modes of the bonus game report under the same "BONUS GAME" label.
            if (isBonusGame)
            {
                if (TAPTAPMODE)
                {
                    menu.showLastScore(lastScore, "BONUS GAME");
                    menu.restart("BONUS GAME");
                }
                else
                {
                    menu.showLastScore(lastScore, "BONUS GAME");
                    menu.restart("BONUS GAME");
                }
            }
            else
            {
                if (TAPTAPMODE)
                {
                    menu.showLastScore(lastScore, "N0 BUTTON");
                    menu.restart("N0 BUTTON");
                }
                else
                {
                    menu.showLastScore(lastScore, "ONE BUTTON");
                    menu.restart("ONE BUTTON");
                }
            }



            menumode = true;
            GC.Collect();
        }
        #endregion EXIT

        /// <summary>
        /// Called with true to show the pause menu and with false to resume. Pausing while already
        /// in the menu, or while the place-your-pad message shows, does nothing. Resuming in tap
        /// mode first shows the 10 s place-your-pad countdown, and paint restarts the stopwatch and
        /// theme when it ends; in one button mode a countdown still running starts again.
        /// </summary>
        public void pause(bool pause)
        {
            // The tap detector on pad 0 is reset on every call, including the calls that return
            // early.
            XInputHelper.GamePads[0].resetTapSystem();
            if (pause && menumode) return;
            if (placeYourPadNowMessage) return;


            if (pause && !paused && running)
            {
                gs.stopSoundFX(11);

                gs.pauseTheme();

                stopwatch_player.Stop();
                if (menu != null)
                    menu.pausemenu();
                menumode = true;
            }

            if (!pause)
            {
                menumode = false;
                if (TAPTAPMODE)
                {
                    placeYourPadNowMessage = true;
                    placeYourPadNowMessageSTART = system.currentTimeMillis();
                }
                else
                    // A pause during the countdown runs it again from READY, and GO starts the clock.
                    if (StarteR)
                        startcountRSG = 0;
                    else
                    {
                        gs.resumeTheme();
                        stopwatch_player.Start();
                    }
            }

            // Hides any text-stripe announcements in both directions.
            TextStripe.paintAnnouncements = false;
            GC.Collect();
        }

        /// <summary>
        /// Parses "level;distance;seconds;mode" into continueGame. For example,
        /// "3;12000;25;True;DUMMY" gives level 3, distance 12000, 25 s left and tap mode, and the
        /// fifth field is not read. Empty or repeated strings are skipped, and a parse failure is
        /// only traced, leaving continueGame as it was.
        /// </summary>
        public void setContinueData(string data)
        {
            try
            {
                if (data == null || data == "" || data == actualContinueData)
                    return;

                string[] privatedata = data.Split(";".ToCharArray());
                continueGame = new gameStatus(int.Parse(privatedata[0]), int.Parse(privatedata[1]), new TimeSpan(0, 0, int.Parse(privatedata[2])), bool.Parse(privatedata[3]));
                actualContinueData = data;
            }
            catch (Exception e)
            {
                Trace.WriteLine(e.StackTrace);
            }
        }


        /// <summary>
        /// Loads a level, advancing TRUELEVEL first when d is positive, outside the bonus game. The
        /// loading flag keeps userinput and timeline idle during the load.
        /// </summary>
        private void changeLevel(int d)
        {
            loading = true;

            lastLev = TRUELEVEL;
            // Advancing adds the finished level's distance to the total and stores a continue
            // record. The same fields go to awards.setData in the format setContinueData parses.
            if ((!isBonusGame) && (d > 0))
            {
                TRUELEVEL++;
                OVERRALLDISTANCE += DISTANCE;
                continueGame = new gameStatus(TRUELEVEL, OVERRALLDISTANCE, residualTime, TAPTAPMODE);
                string continueData = TRUELEVEL + ";" + OVERRALLDISTANCE + ";" + (int)residualTime.TotalSeconds + ";" + TAPTAPMODE.ToString() + ";DUMMY";
                awards.setData(continueData);
            }
            level = TRUELEVEL % levelBunch.GetLength(0);
            float speedFactor = 1f;
            if (TAPTAPMODE)
                speedFactor = 0.7f;
            // The speed factor is 1.0, or 0.7 in tap mode, plus 0.3 for each full cycle of five
            // stages (integer division). For example, TRUELEVEL 7 in tap mode plays stage 7 % 5 =
            // 2 at 0.7 + 0.3*1 = 1.0.
            runner.doubleSpeed = speedFactor + (0.3f * (TRUELEVEL / levelBunch.GetLength(0)));
            if (isBonusGame)
                runner.doubleSpeed = 1.7f;

            initLevel(level, false);
            loading = false;
            changeLev = 0;
        }

        #region INITIAL LEVEL SETUP
        /// <summary>
        /// Resets the level state, sets the time budget, builds the map, layers and runners through
        /// setEnv, spawns obstacles from the entity map and opens the welcome box. setEnv must run
        /// before the entity scan, because activateEntity needs runners[0] in the layer manager and
        /// setPlayer must read the 100 and 254 marks before they are cleared.
        /// </summary>
        private void initLevel(int level, bool retry)
        {
            (mainGame as theNoButtonGame).enableLoadingScreen();
            YOUMUSTBUY = false;

            if (isBonusGame)
                level = 0;

            // The presence mode values are cast straight from numbers; past 100 distance units the
            // total distance is shown as the presence value.
            if (theGamer != null)
            {
                if (OVERRALLDISTANCE > 100)
                {
                    theGamer.Presence.PresenceMode = (GamerPresenceMode)26;
                    theGamer.Presence.PresenceValue = (int)OVERRALLDISTANCE;
                }
                else
                    theGamer.Presence.PresenceMode = (GamerPresenceMode)47;

                if (isBonusGame)
                    theGamer.Presence.PresenceMode = (GamerPresenceMode)36;
            }

            DISTANCE = 0;
            errorcounter = 0;
            stuckcounter = 0;

            // Bonus game: 120 s is added to the current budget. Otherwise the budget comes from
            // LEVELTIME, except in trial mode at or above LASTLEVEL, where the previous value is
            // kept. Then tap mode adds 30 s and normal play adds the residual time; for example,
            // TRUELEVEL 1 in one-button mode with 12 s left over gives 60 + 12 = 72 s.
            if (isBonusGame)
            {
                thisLevelTime += new TimeSpan(0, 0, 120);
            }
            else
                if ((!ISTRIAL) || (TRUELEVEL < LASTLEVEL))
                    thisLevelTime = LEVELTIME[TRUELEVEL];


            if (TAPTAPMODE)
                thisLevelTime += new TimeSpan(0, 0, 30);

            if (!isBonusGame)
                thisLevelTime += residualTime;

            // A new snapshot buffer is made for each level, so a rewind never reaches back into
            // the previous level.
            myPVR = new objPVR(1800);
            pvrcounter = 0;

            bubbleMessage = new List<thebubble>();
            if (residualTime.TotalSeconds > 0)
            {
                if ((ISTRIAL) && (TRUELEVEL >= LASTLEVEL))
                {
                    bubbleMessage.Add(new thebubble("BUY TO GET TIME BONUS", 120, 0));
                }
                else
                    bubbleMessage.Add(new thebubble("+" + (int)residualTime.TotalSeconds + " sec bonus", 120, 0));
            }
            stopwatch_player.Reset();

            GO = false;
            FLYMODE = false;
            ACCELERATE = false;
            REVERSE = false;

            if (isBonusGame)
                actualLevel = "BONUS STAGE";
            else
                actualLevel = "STAGE " + (level + 1) + " - LEVEL " + (TRUELEVEL + 1);

            StarteR_STATUS = StarteR_DISABLED;
            startcountRSG = 0;
            runners = null;
            layXpos = 0;
            layYpos = 150;
            if (lmanager != null)
                while (lmanager.getSize() > 0)
                {
                    lmanager.remove(lmanager.getLayerAt(0));
                    lmanager.doUpdates();
                }
            first_layer = null;
            collision_layer = null;
            block = Image.createImage(gfxpath + maps[0] + suffix);
            setEnv();

            Image obstacleImage = Image.createImage("elements/ostacoli");
            obstacle = new Obstacle(obstacleImage, 23, 2);
            if (TAPTAPMODE)
                obstacle.setEasyMode(true);

            int cols = first_layer.getColumns();
            int rows = first_layer.getRows();

            // Scans every cell. It drops entity codes 24, 25 and 27 in tap mode, codes 24 and 27
            // before TRUELEVEL 4 and code 39 after TRUELEVEL 2, then spawns any remaining code
            // from 1 to 128.
            for (int i = 0; i < cols; i++)
            {
                for (int j = 0; j < rows; j++)
                {
                    int curEnt = getEntity(i, j);

                    if (TAPTAPMODE)
                        if (curEnt - 1 == 23 || curEnt - 1 == 26 || curEnt - 1 == 24)
                            curEnt = 0;

                    if (TRUELEVEL < 4)
                        if (curEnt - 1 == 23 || curEnt - 1 == 26)
                            curEnt = 0;

                    if (TRUELEVEL > 2)
                        if (curEnt - 1 == 38)
                            curEnt = 0;

                    if ((curEnt <= 128) && (curEnt > 0))
                    {
                        activateEntity(curEnt, i, j);
                    }
                }
            }
            // Layer columns times the cell width minus 12 cells; statusManager compares the
            // runner's right edge against it.
            LEVELENDPOINT = ((first_layer.getColumns() - 12) * first_layer.getCellWidth());
            mb = null;
            string welcomeT = "";
            if (isBonusGame)
            {
                welcomeT = (welcome_text_bonusgame[0]);
            }
            else
                if (TRUELEVEL < welcome_text_nobuttons.Length)
            {
                if (TAPTAPMODE)
                    welcomeT = welcome_text_nobuttons[TRUELEVEL];
                else
                    welcomeT = welcome_text_onebutton[TRUELEVEL];
            }
            // The welcome box stays null for levels with no text, so the countdown then starts on
            // the next userinput call.
            if (welcomeT != "")
                mb = new messagebox(welcomeT, 300, 220, 680, 320, 2, 3, font.getFont("fonts_txt"), mbstyle);

            (mainGame as theNoButtonGame).disableLoadingScreen();
            resetKeybuff();
            System.GC.Collect();
        }

        #endregion INITIAL LEVEL SETUP

        #region PLAYER SETUP
        /// <summary>
        /// Creates the runners on the first call only (frames are one twenty-second of the sheet
        /// width and one third of its height). On every level it reattaches them to the new
        /// collision layer and the layer manager. It also reads start and checkpoint marks from
        /// entityMap before initLevel's entity scan clears them.
        /// </summary>
        private void setPlayer()
        {
            checkPoints = new List<float>();
            if (runners == null)
            {

                runners = new runner[playersN];
                lastTap = new long[playersN];
                block = Image.createImage(gfxpath + "runner/runner" + suffix);
                Image sparkImage = Image.createImage("runner/spark");

                Particles Steps = new Particles(sparkImage, 6, 6, 6);
                Steps.enableSpritesCollision(false);
                for (int i = 0; i < playersN; i++)
                {
                    runners[i] = new runner(block, (block.getWidth() / 22), (block.getHeight() / 3));
                    runners[i].setPlayer(Players.P[i].playerStatus.playerIndex);
                    runners[i].RUNNERTYPE = i;
                    runners[i].setSounds(gs);
                    runners[i].setSteps(Steps, new int[] { 0, 1, 2, 3, 4, 5 });
                    runners[i].setCollisionColor(new Color(0, 204, 255, 255));
                    runners[i].toggleGivenCollisionColor(true);
                    runners[i].enableGravity(true);
                    runners[i].enablePhysics(false);
                    runners[i].enableEnvCollisions(true);
                    runners[i].setFX(Graphics.getSpriteFX());
                }
                block = null;
            }

            for (int i = 0; i < playersN; i++)
            {
                runners[i].setAnim(0);
                // Collisions ignore the top 35 pixels of the runner frame.
                runners[i].defineCollisionRectangle(0, 35, runners[i].getWidth(), runners[i].getHeight() - 35);
                runners[i].setCollisionLayer(collision_layer);
                runners[i].setLayerSize(entityMap.GetLength(0), entityMap.GetLength(1));
                lmanager.append(runners[i]);
                runners[i].setLayerManager(lmanager);
                lmanager.doUpdates();
            }

            for (int i = 0; i < entityMap.GetLength(0); i++)
                for (int j = 0; j < entityMap.GetLength(1); j++)
                {
                    // Cell code 254 marks the start: x is the column times 50 and y one row above
                    // that cell, and the cell is then cleared.
                    if (entityMap[i, j] == 254)
                    {
                        rendezvous[0] = i * cW;
                        rendezvous[1] = (j - 1) * cH;
                        entityMap[i, j] = 0;
                    }

                    // Cell code 100 marks a checkpoint; its column divided by the map width gives
                    // the 0–1 fraction that HUD plots on the map bar.
                    if (entityMap[i, j] == 100)
                    {
                        float pointer = ((float)i / (float)entityMap.GetLength(0));
                        checkPoints.Add(pointer);
                    }
                }

            // Each further runner starts 20 pixels up and to the left of the one before it.
            for (int i = 0; i < playersN; i++)
                runners[i].setPosition((rendezvous[0] - (i * 20)), (rendezvous[1] - (i * 20)));

            loadbar = 97;
        }
        #endregion PLAYER SETUP

        #region MAP LOAD

        /// <summary>
        /// Stitches the maps listed in bunch into one wide level. The first pass reads each LOW
        /// layer only to add up the total width; the second pass copies the LOW, MIDDLE and MAPDATA
        /// layers of each map into the combined arrays. getTileMap only scans the stream forward,
        /// so within one opened stream the maps and their layers must occur in the order they are
        /// read.
        /// </summary>
        private void setUpLevelMap(string[] bunch, string Map)
        {
            int i = 0;

            FileStream sw = getResourceAsStream(gfxpath + Map);
            string map_top;
            byte[,] tempTile, tempCol, tempEnt;
            int cols = 0, rows = 0, rC = 0;
            for (rC = 0; rC < levelBunch[level].Length; rC++)
            {
                map_top = bunch[rC];
                byte[,] tempMap = getTileMap(sw, map_top, "LOW");

                cols += tempMap.GetLength(0);
                rows = tempMap.GetLength(1);
            }
            sw.Close();
            sw.Dispose();

            tempTile = new byte[cols, rows];
            tempCol = new byte[cols, rows];
            tempEnt = new byte[cols, rows];
            int h = 0;
            for (i = 0; i < bunch.Length; i++)
            {
                sw = getResourceAsStream(gfxpath + Map);
                map_top = bunch[i];

                byte[,] tempMap = getTileMap(sw, map_top, "LOW");
                // Array.Copy treats the 2-D arrays as flat and row-major, and the first index is
                // the column, so each map's block lands as whole columns starting at column h /
                // rows. For example, with 14 rows, a 10-column map fills flat 0–139 and the next
                // map starts at 140, which is column 10.
                Array.Copy(tempMap, 0, tempTile, h, tempMap.Length);

                tempMap = getTileMap(sw, map_top, "MIDDLE");
                Array.Copy(tempMap, 0, tempCol, h, tempMap.Length);

                tempMap = getTileMap(sw, map_top, "MAPDATA");
                Array.Copy(tempMap, 0, tempEnt, h, tempMap.Length);

                h += tempMap.Length;

                sw.Close();
                sw.Dispose();
            }


            first_layer = setLayer(tempTile, cW, cH);
            collision_layer = setLayer(tempCol, cW, cH);
            entityMap = tempEnt;
        }
        #endregion MAP LOAD

        #region ENVIRONMENT

        /// <summary>
        /// Builds the level environment: stitched map, collision and tile layers, theme
        /// backgrounds, HUD and banner sprites, then the runners. The HUD and banner sprites load
        /// only once, guarded by justStarted, and their frames and the GO position are reset for
        /// every level.
        /// </summary>
        private void setEnv()
        {
            parallasse = null;
            entityMap = null;
            StarteR = false;
            firsttimego = false;
            FinishLine = false;

            if (isBonusGame)
                setUpLevelMap(new string[] { "blind" }, "map.bin");
            else
                setUpLevelMap(levelBunch[level], "map.bin");
            block = null;

            // The collision layer is added to the manager but hidden; runners use it for
            // collisions only.
            collision_layer.setVisible(false);
            lmanager.append(collision_layer);
            first_layer.setPosition(0, 0);
            lmanager.append(first_layer);
            parallasse = Image.createImage("backgrounds/back" + livello2tema[level] + "/parallax");
            sfondo = Image.createImage("backgrounds/back" + livello2tema[level] + "/background");

            track = Image.createImage("backgrounds/track");
            trails=new Trails(Image.createImage("elements/tracktrail"));

            // Theme 2 loads the animated spiral frames and the numbers overlay; other themes drop
            // them and load the sky animation, so paint must use the images for the active theme
            // only.
            if (livello2tema[level] == 2)
            {
                numeri = Image.createImage("backgrounds/back2/numeri");
                sf_spirale = Image.createImage("backgrounds/back2/sf_spirale");
                spirale = new Image[3];
                    spirale[0]=Image.createImage("backgrounds/back2/spirale1");
                    spirale[1]=Image.createImage("backgrounds/back2/spirale2");
                    spirale[2]=Image.createImage("backgrounds/back2/spirale3");
                anim_cielo = null;
            }
            else
            {
                numeri = null;
                if (spirale != null)
                    for (int i = 0; i < spirale.Length; i++)
                        spirale[i] = null;
                spirale = null;
                sf_spirale = null;
                anim_cielo = new Sprite(Image.createImage("backgrounds/back1/anim_cielo"), 1220, 595);
            }

            if(!justStarted)
            {
                icone = new Sprite(Image.createImage(gfxpath + "icon" + suffix), 90, 64);
                hud = Image.createImage(gfxpath + "hud/hud" + suffix);
                distancehud = Image.createImage(gfxpath + "hud/distancehud" + suffix);
                mapbar = Image.createImage(gfxpath + "hud/mapbar/mapbar" + suffix);
                checkpoint = Image.createImage(gfxpath + "hud/mapbar/checkpoint" + suffix);
                star = Image.createImage(gfxpath + "hud/mapbar/star" + suffix);
                hud_speed = Image.createImage(gfxpath + "hud/hud_speed" + suffix);
                clock = new Sprite(Image.createImage(gfxpath + "hud/timer" + suffix), 45, 45);

                Image temp = Image.createImage(gfxpath + "banners/readysetgo" + suffix);

                //READY
                readysetgo_ready = new Sprite(temp, 280, 122);
                readysetgo_ready.setFrameSequence(new int[]{0,0,0,1,1,1,2,2,2,3,3,3,4,4,4,5,5,5,6,6,6,7,7,7});
                readysetgo_ready.setPosition((screenW - readysetgo_ready.getWidth()) / 2, ((screenH / 2) - readysetgo_ready.getHeight()));

                //SET
                readysetgo_set = new Sprite(temp, 280, 122);
                readysetgo_set.setFrameSequence(new int[]{
                     8, 8, 8, 8,
                     9, 9, 9, 9,
                    10,10,10,10,
                    11,11,11,11,
                     12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,12,
                });
                readysetgo_set.setPosition((screenW - readysetgo_ready.getWidth()) / 2, ((screenH / 2) - readysetgo_ready.getHeight()));

                //GO
                readysetgo_go = new Sprite(temp, 280, 122);

                readysetgo_go.setFrameSequence(new int[]{
                    13,13,14,14,
                    15,15,16,16,
                    17,17, 
                    18,18,
                    19,19, 20,20, 
                    19,19, 20,20, 
                    19,19, 20,20, 
                    19,19, 20,20, 
                    19,19, 20,20, 
                    19,19, 20,20, 
                    19,19, 20,20, 
                    19,19, 20,20, 
                    19,19, 20,20, 
                    19,19, 20,20, 
                    19,19, 20,20, 
                    19,19, 20,20, 
                    19,19, 20,20, 
                    19,19, 20,20, 
                    19,19, 20,20, 
                    19,19, 20,20, 
                });

                tap = new Sprite(Image.createImage(gfxpath + "banners/tap" + suffix), 603, 65);
                tap.setFrameSequence(new int[] { 
                    0,0,
                    1,1,
                    2,2,
                    3,3,
                    4,4,
                    5,5,
                    6,6,
                    7,7,
                    8,8,
                    7,7,7,7,
                    8,8,8,8,
                    7,7,7,7,
                    8,8,8,8,
                    7,7,7,7,
                    8,8,8,8,
                    7,7,7,7,
                    8,8,8,8,
                    7,7,7,7,
                    8,8,8,8,
                    7,7,7,7,
                    8,8,8,8,
                    7,7,7,7,
                    8,8,8,8,
                    7,7,7,7,
                    8,8,8,8,
                    7,7,7,7,
                    8,8,8,8,
                    7,7,7,7,
                    8,8,8,8,
                    7,7,7,7,
                    8,8,8,8,
                    7,7,7,7,
                    8,8,8,8,
                    7,7,7,7,
                    8,8,8,8,
                    7,7,7,7,
                    8,8,8,8,
                });
                place = new Sprite(Image.createImage(gfxpath + "banners/place" + suffix));
                now = new Sprite(Image.createImage(gfxpath + "banners/now" + suffix));

                youwin = new Sprite(Image.createImage(gfxpath + "banners/win" + suffix), 375, 241);
                youwin.setFrameSequence(new int[] { 
                    0,0,0,1,1,1,
                    2,2,2,3,3,3,
                    4,4,4,5,5,5,
                    6,6,6,7,7,7,
                    8,8,8,9,9,9,
                    10,10,10,11,11,11,
                    12,12,12,13,13,13,
                    14,14,14,15,15,15,
                    16,16,16,17,17,17,
                });

                youloose = new Sprite(Image.createImage(gfxpath + "banners/loose" + suffix), 296, 54);

                youloose.setFrameSequence(new int[] { 
                    0,
                    1,
                    2,
                    3,
                    4,
                    5, 
                    6, 
                    7,
                    8, 
                    7,7,8,8,7,7,8,8,7,7,8,8,7,7,8,8,7,7,8,8,7,7,8,8,7,7,8,8,7,7,8,8,7,7,8,8,7,7, 
                    8, 
                    9, 
                    10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10,10
                });
                justStarted = true;
            }
            // The GO banner slides 8 pixels per frame in paintBANNER, so its position is reset for
            // every level.
            readysetgo_go.setPosition((screenW - readysetgo_ready.getWidth()) / 2, ((screenH / 2) - readysetgo_ready.getHeight()));
            readysetgo_ready.setFrame(0);
            readysetgo_set.setFrame(0);
            readysetgo_go.setFrame(0);
            tap.setFrame(0);

            // setPlayer needs entityMap and collision_layer, which are set earlier in this method.
            setPlayer();

            lmanager.setViewWindow(0, 0, screenW, screenH);
        }
        #endregion ENVIRONMENT

        /// <summary>
        /// Returns the runner's index in the layer manager.
        /// </summary>
        private int getPlayerLayer(int p)
        {
            return lmanager.getLayerIndex(runners[p]);
        }

        /// <summary>
        /// Spawns one obstacle by cloning the template. Codes 100, 101, 102 and 16 are remapped to
        /// 41, 21, 23 and 19, and the obstacle type is the code minus one; so a checkpoint cell
        /// (100) becomes a type-40 obstacle, which statusManager treats as the time pickup. The
        /// obstacle is placed on the cell's column, lowered 10 pixels into the row below it.
        /// </summary>
        private void activateEntity(int ent, int co, int ro)
        {
            Obstacle temporaneo = obstacle.clone();
            if (ent == 100) ent = 41;
            if (ent == 101) ent = 21;
            if (ent == 102) ent = 23;
            if (ent == 16) ent = 19;
            temporaneo.setType(ent - 1);
            temporaneo.setPosition(co * cW, ((ro + 1) * cH) - obstacle.getHeight() + 10);
            temporaneo.setVisible(true);

            // The obstacle goes in just ahead of the runner's index in the layer list, or at the
            // end when the runner is at index 0 or not found.
            int indexR = lmanager.getLayerIndex(runners[0]);
            if (indexR > 0)
                lmanager.insert(temporaneo, indexR);
            else
                lmanager.append(temporaneo);
            // Clearing the cell keeps a later scan from spawning the same obstacle twice.
            entityMap[co, ro] = 0;
        }

        private int getEntity(int x, int y)
        {
            return entityMap[x, y];
        }

        #region TIMELINE
        /// <summary>
        /// Runs per-frame progress checks: it picks the lead runner, fires distance awards, shows
        /// trial buy prompts and opens the help boxes. It returns early while loading or between
        /// levels.
        /// </summary>
        private void timeline(int level)
        {
            if (loading) return;
            if (changeLev != 0) return;
            if ((runners == null) || (runners[lead_runner] == null)) return;

            int xRunner = 0;
            for (int p = 0; p < playersN; p++)
            {
                int runnerX = (int)runners[p].getX();
                if (runnerX > xRunner)
                {
                    xRunner = runnerX;
                    lead_runner = p;
                }

            }
            // Each distance check uses a 50-unit window, so it can fire on several frames while
            // the runner is inside that window.
            if (TRUELEVEL == 0)
                if ((OVERRALLDISTANCE + DISTANCE > 15000) && (OVERRALLDISTANCE + DISTANCE < 15050))
                {
                    awards.notifyAwardAchieved(2);
                }
            if ((OVERRALLDISTANCE + DISTANCE > 1000) && (OVERRALLDISTANCE + DISTANCE < 1050))
            {
                awards.notifyAwardAchieved(1);
            }
            if ((OVERRALLDISTANCE + DISTANCE > 50000) && (OVERRALLDISTANCE + DISTANCE < 50050))
            {
                awards.notifyAwardAchieved(5);
            }

            // Trial buy prompts appear at 5100, 8100 and 11100 units. buymecounter moves on past
            // each one, so every prompt opens the BuyMe component and pauses only once.
            if ((CANBUY) && (ISTRIAL))
            {
                if ((buymecounter == 0 && (OVERRALLDISTANCE + DISTANCE > 5100) && (OVERRALLDISTANCE + DISTANCE < 5150)) ||
                    (buymecounter == 1 && (OVERRALLDISTANCE + DISTANCE > 8100) && (OVERRALLDISTANCE + DISTANCE < 8150)) ||
                    (buymecounter == 2 && (OVERRALLDISTANCE + DISTANCE > 11100) && (OVERRALLDISTANCE + DISTANCE < 11150)))
                {
                    foreach (Microsoft.Xna.Framework.IGameComponent compo in this.Game.Components)
                    {
                        Microsoft.Xna.Framework.GameComponent gcompo = (Microsoft.Xna.Framework.GameComponent)compo;
                        if (gcompo is BuyMe)
                        {
                            buymecounter++;
                            gcompo.Enabled = true;
                            pause(true);
                        }
                    }
                }
            }

            // Past 5200 units in trial mode, time pickups and the next level's bonus stop giving
            // time.
            if (ISTRIAL && OVERRALLDISTANCE + DISTANCE > 5200)
                YOUMUSTBUY = true;

            // The tap-mode help box opens once on the first level after five crashes below 2500
            // units; raising errorcounter to 6 keeps it from opening again.
            if ((TRUELEVEL == 0) && (TAPTAPMODE))
                if ((errorcounter == 5) && (DISTANCE < 2500) && (mb == null))
                {
                    errorcounter++;
                    mb = new messagebox("Need help?#If you feel the controls unresponsive this could be due to the surface (a box?) you use. Try to change surface.#In case you don't get optimal results try the traditional ONE BUTTON mode.##Have fun!!", 200, 210, 880, 400, 2, 3, font.getFont("fonts_txt"), mbstyle);
                }

            // stuckcounter is raised when a rewind found fewer than 60 snapshots, and five such
            // rewinds in a row open the restart hint.
            if ((stuckcounter == 5) && (mb == null))
            {
                stuckcounter = 0;
                mb = new messagebox("Got stuck?#If you got stuck in an hopeless situation you could restart this level by exiting (press START in ONE BUTTON mode or push down the controller in NO BUTTON mode) and then by selecting continue on the main menu.", 200, 210, 880, 400, 2, 3, font.getFont("fonts_txt"), mbstyle);

            }
        }
        #endregion TIMELINE

        #region ENTITY&TIMELINE

        /// <summary>
        /// Sets every obstacle more than 50 px behind the first runner to frame 0, and every
        /// obstacle up to 800 px ahead of it to frame 1.
        /// </summary>
        private void objectManager(LayerManager LM)
        {
            foreach (Layer tempLayer in LM)
            {
                if (tempLayer.GetType() == OBSTACLETYPE)
                {
                    Obstacle tempSprite = (Obstacle)tempLayer;

                    if (tempSprite.getX() < runners[0].getX() - 50)
                    {
                        tempSprite.setFrame(0);
                    }
                    else
                        if (tempSprite.getX() < runners[0].getX() + 800)
                        {
                            tempSprite.setFrame(1);
                        }
                }
            }
        }

        /// <summary>
        /// Removes obstacles more than 250 px behind the first runner from the layer manager.
        /// </summary>
        private void removeFromManager(LayerManager LM)
        {
            foreach (Layer tempLayer in LM)
            {
                if (tempLayer.GetType() == OBSTACLETYPE)
                {
                    Obstacle tempSprite = (Obstacle)tempLayer;

                    if (tempSprite.getX() < runners[0].getX() - 250)
                    {
                        LM.remove(tempLayer);
                    }
                }
            }
        }

        /// <summary>
        /// Checks the time, the finish line, pickups, fly zones and crashes for the runners each
        /// frame, unless the level is finished or rewinding (paint skips it during REVERSE). A
        /// crash sets dead, and 1200 ms later REVERSE starts the rewind.
        /// </summary>
        private void statusManager(Graphics g)
        {
            if (FinishLine || loading) return;
            if ((runners == null) || (runners[lead_runner] == null)) return;

            // The runner is hidden while a message box is open.
            if (mb != null) runners[lead_runner].setVisible(false);
            else runners[lead_runner].setVisible(true);

            lastPlayerTime = PlayerTime;
            if (!isBonusGame)
                PlayerTime = thisLevelTime - stopwatch_player.Elapsed;
            else
                PlayerTime = stopwatch_player.Elapsed;
            warning = false;

            if (!isBonusGame)
            {
                if (!runners[lead_runner].isLOOSER && !runners[lead_runner].isWINNER)
                {
                    // The time check uses minutes and seconds only, so it treats a budget under
                    // one second as 0 and ends the run on that frame; under 20 s turns on the
                    // blinking warning HUD.
                    if (PlayerTime.Seconds + (PlayerTime.Minutes * 60) <= 0)
                    {
                        gs.pauseTheme();

                        stopwatch_player.Stop();
                        waitStart = system.currentTimeMillis();

                        runners[lead_runner].isLOOSER = true;
                    }
                    else
                        if (PlayerTime.Seconds + (PlayerTime.Minutes * 60) < 20)
                        {
                            warning = true;
                        }
                }
            }

            // Reaching the finish stops the clock, sets the winner and stores the unused time as
            // residualTime, which changeLevel and initLevel carry into the next level.
            if ((runners[lead_runner].getX() + runners[lead_runner].getWidth()) >= LEVELENDPOINT)
            {
                stopwatch_player.Stop();

                FinishLine = true;
                gs.pauseTheme();
                runners[lead_runner].isWINNER = true;
                gs.playTheme(5);

                if (errorcounter == 0)
                    awards.notifyAwardAchieved(3);
                if (TRUELEVEL == 0 && TAPTAPMODE)
                    awards.notifyAwardAchieved(4);

                residualTime = thisLevelTime - stopwatch_player.Elapsed;
                waitStart = system.currentTimeMillis();
                return;
            }

            foreach (runner r in runners)
            {
                // ACCELERATE is worked out again every frame while GO is set: it is on before x
                // 3500 and on type-18 obstacles, and off elsewhere.
                if (GO)
                {
                    ACCELERATE = false;
                    int px = (int)r.getX();
                    if (px < 3500)
                        ACCELERATE = true;
                }

                if (!r.dead)
                {
                    Vector2 nCollisionVector = r.getCollisionNormal();
                    Object hito = r.lastObjectCollisionDetected();

                    Obstacle ho = null;
                    if (hito != null)
                        if (hito.GetType() == OBSTACLETYPE)
                        {
                            ho = (Obstacle)hito;
                        }

                    if (GO)
                        if (hito != null)
                            if (hito.GetType() == OBSTACLETYPE)
                            {
                                if (ho.getType() == 18)
                                {
                                    ACCELERATE = true;
                                }

                                // The type-40 pickup is used once (touched). It also clears the
                                // snapshot buffer, so a later crash cannot rewind to before the
                                // pickup. It adds 15 s up to TRUELEVEL 30 and 10 s after that, or
                                // nothing once YOUMUSTBUY is set.
                                if ((ho.getType() == 40) && (!REVERSE) && (!ho.isTouched()))
                                {
                                    myPVR = new objPVR(1800);
                                    ho.touched();
                                    gs.playSoundFX(12, 0);

                                    if (!YOUMUSTBUY)
                                    {
                                        if (TRUELEVEL <= 30)
                                        {
                                            thisLevelTime += new TimeSpan(0, 0, bonusSeconds);
                                            bubbleMessage.Add(new thebubble("+15 sec", 120, 0));
                                        }
                                        else
                                        {
                                            thisLevelTime += new TimeSpan(0, 0, 10);
                                            bubbleMessage.Add(new thebubble("+10 sec", 120, 0));
                                        }
                                    }
                                    else
                                    {
                                        thisLevelTime += new TimeSpan(0, 0, 0);
                                        bubbleMessage.Add(new thebubble("BUY ME!", 120, 0));
                                    }
                                }

                                // Type 20 turns flying on and starts theme 4 only on the change;
                                // type 22 turns it off.
                                if (ho.getType() == 20)
                                {
                                    if (!FLYMODE)
                                    {
                                        gs.playTheme(4);
                                    }
                                    FLYMODE = true;
                                }

                                if (ho.getType() == 22)
                                    FLYMODE = false;
                            }
                    if (ho != null)
                    {
                        // Types 3 and 5 kill only when the collision quantity is at least 6.
                        if ((ho.getType() == 3) || (ho.getType() == 5))
                        {
                            collisionInfo ci = r.lastObjectCollisionDetectedInfo();
                            if (ci.quantity >= 6)
                            {
                                gs.pauseTheme();
                                gs.playSoundFX(10, 2);
                                r.dead = true;
                                XInputHelper.GamePads[runners[0].getPlayer()].setVibration(0.3f, 0.3f);
                                lastDeadTime = system.currentTimeMillis();
                            }
                        }
                    }

                    // A collision normal with a horizontal part of at least 0.5, or pointing down
                    // by at least 0.5, counts as a crash.
                    if (!REVERSE)
                        if ((Math.Abs(nCollisionVector.X) >= 0.5f) || (nCollisionVector.Y >= 0.5f))
                        {
                            gs.pauseTheme();
                            gs.playSoundFX(10, 2);
                            r.dead = true;
                            XInputHelper.GamePads[runners[0].getPlayer()].setVibration(0.3f, 0.3f);
                            lastDeadTime = system.currentTimeMillis();
                        }

                    // Dropping until the runner's bottom edge reaches y 700 counts as a crash.
                    if ((r.getY() + r.getHeight()) >= 700)
                    {
                        gs.pauseTheme();
                        gs.playSoundFX(10, 2);
                        r.dead = true;
                        XInputHelper.GamePads[runners[0].getPlayer()].setVibration(0.3f, 0.3f);
                        lastDeadTime = system.currentTimeMillis();
                    }
                }
                else
                {
                    // 1200 ms after death the rewind begins. It runs once, because paint no longer
                    // calls this method while REVERSE is set.
                    if (lastDeadTime + 1200 <= system.currentTimeMillis())
                    {
                        errorcounter++;
                        blackstripes_in = 0;
                        REVERSE = true;
                        if ((myPVR != null) && (myPVR.getLenght() < 60))
                            stuckcounter++;
                        else
                            stuckcounter = 0;
                        stopwatch_player.Stop();
                        XInputHelper.GamePads[runners[0].getPlayer()].setVibration(0f, 0f);
                        gs.playSoundFX(11, 2);
                        GameConstants.BLOOMSETTING = 12;
                    }
                }

                // A dead runner gets a +1 velocity table step on every frame.
                if (r.dead)
                    r.updateLimitVelTable(1);

                if (!r.dead & !r.isJumping)
                    r.Walk(1);
            }
        }
        #endregion ENTITY&TIMELINE

        #region new game management
        /// <summary>
        /// Starts a run. With cont and a continue record it resumes the saved level, distance, time
        /// and mode; otherwise it clears the record and award data and starts at TRUELEVEL 0.
        /// changeLevel(0) then loads that level without advancing it.
        /// </summary>
        public void startNewGame(bool cont, bool taptapmode, bool bonusgame)
        {
            loading = false;
            updatedata = false;
            residualTime = TimeSpan.Zero;
            // Vibration on the first player's pad is turned off in tap mode.
            XInputHelper.GamePads[P[0]].disableVibration(taptapmode);
            this.isBonusGame = bonusgame;
            gameIsContinued = cont;
            if ((cont) && (continueGame.inited))
            {
                TAPTAPMODE = continueGame.mode;
                DISTANCE = 0;
                residualTime = continueGame.residualtime;
                OVERRALLDISTANCE = continueGame.distance;
                TRUELEVEL = continueGame.level;
            }
            else
            {
                continueGame.inited = false;
                awards.setData("");
                TAPTAPMODE = taptapmode;
                DISTANCE = 0;
                OVERRALLDISTANCE = 0;
                TRUELEVEL = 0;
            }
            menumode = false;
            loading = true;

            changeLevel(0);
            loading = false;

            // Tap mode always opens with the 10 s place-your-pad countdown before the level can
            // start.
            if (TAPTAPMODE)
            {
                placeYourPadNowMessage = true;
                placeYourPadNowMessageSTART = system.currentTimeMillis();
            }
            else
                placeYourPadNowMessage = false;
        }
        #endregion new game management

        #region GRAPHICS

        /// <summary>
        /// Draws the HUD: speed bar, map bar with checkpoints and runner star, speed number, timer
        /// and distance. It also stops the stopwatch while any runner has status 13 or during a
        /// false start.
        /// </summary>
        private void HUD(Graphics g)
        {
            if ((runners == null) || (runners[0] == null)) return;

            if (taptapValue > 0)
                accumulateTap = taptapValue;
            else
                if (accumulateTap > 0)
                    accumulateTap -= 0.1f;

            bool freeze = false;
            for (int i = 0; i < playersN; i++)
            {
                if ((runners[i].status == 13) || (StarteR_STATUS == StarteR_FAULT))
                {
                    stopwatch_player.Stop();
                    freeze = true;
                }

            }

            int clipX = g.getClipX();
            int clipY = g.getClipY();
            int clipW = g.getClipWidth();
            int clipH = g.getClipHeight();

            g.drawImage(hud, P1deckX, P1deckY,20);

            // The speed bar image is clipped to a 190x32 window and slides right by the runner's
            // inertia times 5.
            g.setClip(P1deckX + 6, P1deckY + 97, 190, 32);
            g.drawImage(hud_speed, P1deckX - hud_speed.getWidth() + 20 + 6 + runners[0].inertia * 5, P1deckY + 97,20);
            g.setClip(clipX, clipY, clipW, clipH);

            g.drawImage(mapbar, 370, 65,20);
            foreach (float pointerCheck in checkPoints)
            {
                // A checkpoint at fraction f is drawn at 390 + f*(map bar width - 40), centred on
                // its own width. For example, with a 540-pixel bar, f = 0.5 lands at 390 + 250 =
                // 640.
                g.drawImage(checkpoint, 390 + (int)(pointerCheck * (mapbar.Width - 40)) - (checkpoint.getWidth() / 2), P1deckY,20);
            }
            g.drawImage(star, 390 + (int)((runners[0].getX() / (mapCol * cW)) * (mapbar.Width - 40)) - (star.getWidth() / 2), 75,20);

            // The shown speed is the horizontal speed times 3, cut to an integer.
            float fbspeed = runners[0].getXspeed() * 3f;
            font.getFont("led_numbers_r").drawstring(g, ((int)fbspeed).ToString(), 227, 144);

            font.getFont("led_numbers").drawstring(g, string.Format("{0:00}", PlayerTime.Minutes), P1deckX + timer_pos[0][0], P1deckY + timer_pos[0][1]);
            font.getFont("led_numbers").drawstring(g, string.Format("{0:00}", PlayerTime.Seconds), P1deckX + timer_pos[2][0], P1deckY + timer_pos[2][1]);
            // Tenths of a second are milliseconds divided by 100, so 750 ms shows as 7.
            font.getFont("led_numbers").drawstring(g, string.Format("{0:0}", PlayerTime.Milliseconds / 100), P1deckX + timer_pos[4][0], P1deckY + timer_pos[4][1]);
            if (!isBonusGame)
            {
                g.drawImage(distancehud, 982, P1deckY,20);

                // DISTANCE is updated only here, at one unit per 10 pixels of x, so it keeps its
                // last value on frames where the HUD is not drawn (rewind, or the off phase of the
                // warning blink).
                DISTANCE = (int)(runners[0].getX() / 10);
                font.getFont("led_numbers").drawstring(g, string.Format("{0:0000000}", OVERRALLDISTANCE + DISTANCE), 998, 83);
            }

            clock.setPosition(244, 78);
            // The clock turns only while the countdown is over and the timer is not frozen, and it
            // runs backwards during a rewind.
            if (!StarteR && !freeze)
            {
                if (!REVERSE)
                    clock.nextFrame();
                else
                    clock.prevFrame();
                clock.paint(g);
            }

            g.setColor(0xFFFFFFFF);
        }

        /// <summary>
        /// Draws banner pos (see BANNER). The win, record and time-out banners count
        /// distancecounter up by 100 per frame, clamped to the total; for example, a total of 12345
        /// takes 124 frames. Any ready/set/go call sets it back to 0.
        /// </summary>
        private void paintBANNER(Graphics g, int pos)
        {
            switch (pos)
            {
                case 3:
                case 5:
                case 6:
                    {
                        if (distancecounter < OVERRALLDISTANCE + DISTANCE)
                            distancecounter += 100;
                        if (distancecounter > OVERRALLDISTANCE + DISTANCE)
                            distancecounter = OVERRALLDISTANCE + DISTANCE;
                    };
                    break;
            }

            if (pos == 4)
            {

                font.getFont("fonts_big_on").drawstring(g, BANNER[pos], (640 - (font.getFont("fonts_big_on").stringWidth(BANNER[pos]) / 2)), 360 - font.getFont("fonts_big_on").getHeight());
                return;
            }

            if (pos == 3 || pos == 5)
            {
                string totalDR = "total distance run: " + distancecounter;

                // The time bonus shown is the time left on the stopwatch when the banner is drawn.
                TimeSpan timebonus = (thisLevelTime - stopwatch_player.Elapsed);
                string timeleft = "time bonus: " + (int)timebonus.TotalSeconds + " sec";

                if (pos == 3)
                {
                    youwin.setPosition((screenW - youwin.getWidth()) / 2, (screenH / 2) - youwin.getHeight());
                    youwin.paint(g);
                    youwin.nextFrame();
                }

                else
                    font.getFont("fonts_big_on").drawstring(g, BANNER[pos], (640 - (font.getFont("fonts_big_on").stringWidth(BANNER[pos]) / 2)), 360 - font.getFont("fonts_big_on").getHeight());

                font.getFont("fonts_big_off").drawstring(g, totalDR, (640 - (font.getFont("fonts_big_off").stringWidth(totalDR) / 2)), 360 - font.getFont("fonts_big_off").getHeight());
                font.getFont("fonts_big_off").drawstring(g, timeleft, (640 - (font.getFont("fonts_big_off").stringWidth(timeleft) / 2)), 360);

                return;
            }

            if (pos == 6)
            {
                string totalDR = "total distance run: " + distancecounter;
                font.getFont("fonts_big_on").drawstring(g, BANNER[pos], (640 - (font.getFont("fonts_big_on").stringWidth(BANNER[pos]) / 2)), 360 - font.getFont("fonts_big_on").getHeight());
                font.getFont("fonts_big_off").drawstring(g, totalDR, (640 - (font.getFont("fonts_big_off").stringWidth(totalDR) / 2)), 360);
                return;
            }

            if (pos == 7)
            {
                // The bonus-game result is the elapsed time in seconds as a decimal.
                string totalDR = (stopwatch_player.ElapsedMilliseconds / 1000d).ToString();
                font.getFont("fonts_big_on").drawstring(g, BANNER[pos], (640 - (font.getFont("fonts_big_on").stringWidth(BANNER[pos]) / 2)), 360 - font.getFont("fonts_big_on").getHeight());
                font.getFont("fonts_big_off").drawstring(g, totalDR, (640 - (font.getFont("fonts_big_off").stringWidth(totalDR) / 2)), 360);
                return;
            }

            distancecounter = 0;
            //RSG
            if (pos == 0)
            {
                readysetgo_ready.paint(g);
                readysetgo_ready.nextFrame();
            }

            if (pos == 1)
            {
                readysetgo_set.paint(g);
                readysetgo_set.nextFrame();
            }

            if (pos == 2)
            {
                readysetgo_go.paint(g);
                readysetgo_go.nextFrame();
                // The GO sprite moves 8 pixels right on every frame it is drawn.
                readysetgo_go.Move(8,0);
            }
        }

        /// <summary>
        /// Draws the "tap" prompt (0) or the place/now pair (1) centred with a 30-pixel gap; the
        /// tap sprite only moves to its next frame when the millisecond clock modulo 100 is above
        /// 40.
        /// </summary>
        private void paintMessage(Graphics g, int prompt)
        {
            if (prompt == 0)
            {
                tap.setPosition((screenW - tap.getWidth()) / 2, (screenH / 2) - tap.getHeight());
                tap.paint(g);
                if (system.currentTimeMillis() % 100 > 40)
                    tap.nextFrame();
            }
            else
                if (prompt == 1)
                {
                    int pairWidth = place.getWidth() + now.getWidth() + 30;
                    place.setPosition((screenW - pairWidth) / 2, (screenH / 2) - place.getHeight());
                    place.paint(g);
                    now.setPosition(place.getX() + place.getWidth() + 30, (screenH / 2) - now.getHeight());
                    now.paint(g);
                }
        }
        #endregion GRAPHICS

        /// <summary>
        /// One full frame, called from Update: countdown timing, then either the menu or the game
        /// scene. The game path runs rewind or recording, camera and backgrounds, input, timeline
        /// and status, runner updates, layer painting, banners, HUD, rewind bars, bubbles, the
        /// countdown overlay, the place-pad countdown and the message box, in that order.
        /// </summary>
        private void paint()
        {
            screenadjust();
            Sprite.SpritesPainted = 0;
            if (!running) return;

            if (!menumode)
            {
                loopStartTime = system.currentTimeMillis();

                // On a false start the countdown is dropped and the stopwatch runs again for the 3
                // s wait before userinput restarts the level.
                if (StarteR_STATUS == StarteR_FAULT)
                {
                    StarteR = false;
                    stopwatch_player.Start();
                }

                // Countdown timeline from the first frame: 0–2 s READY (sound 7 once), 2–4 s SET,
                // 4–5 s GO (sound 4, theme 3 on stage 3 or theme 2 otherwise, stopwatch start,
                // once), 5–7 s no banner, then 7–8 s ends the countdown and gives each runner a -3
                // velocity step.
                if (StarteR && !placeYourPadNowMessage)
                {
                    if (startcountRSG == 0)
                        startcountRSG = loopStartTime;
                    if (loopStartTime - startcountRSG < 2000)
                    {
                        if (StarteR_STATUS != StarteR_READY)
                            gs.playSoundFX(7, 2);
                        StarteR_STATUS = StarteR_READY;
                    }
                    else
                        if (loopStartTime - startcountRSG < 4000)
                        {
                            StarteR_STATUS = StarteR_SET;
                        }
                        else
                            if (loopStartTime - startcountRSG < 5000)
                            {
                                if (StarteR_STATUS != StarteR_GO)
                                {
                                    gs.playSoundFX(4, 2);
                                    if (level == 3)
                                        gs.playTheme(3);
                                    else
                                        gs.playTheme(2);
                                    stopwatch_player.Start();
                                }
                                StarteR_STATUS = StarteR_GO;
                            }
                            else
                                if (loopStartTime - startcountRSG < 7000)
                                {
                                    StarteR_STATUS = StarteR_DISABLED;
                                }
                                else
                                    if (loopStartTime - startcountRSG < 8000)
                                    {
                                        StarteR = false;
                                        foreach (runner r in runners)
                                            r.updateLimitVelTable(-3);
                                    }
                }
                else
                    startcountRSG = 0;
            }

            g.setAlpha(1);
            g.setColor(0xFFFFFFFF);

            if (menumode)
            {
                // The first menu frame only creates the menu; painting starts on the next frame.
                if (menu == null)
                    menu = new mainmenu(this, menubackgrounds, menubackgroundsposizions);
                else
                    menu.paint(g, getWidth(), getHeight());

                userinput();
            }
            else
                if (loading) { return; }
                else
                {
                    g.setClip(0, 0, width_screen, height_screen);    // Set clipping region
                    g.translate(offsetX, offsetY);
                    lmanager.setViewWindow(0, 0, screenW, screenH);
                    g.translate(layerOffsetX, layerOffsetY);
                    g.setClip(0, 0, screenW, screenH);

                    // Rewind: each frame pops one snapshot and swaps it into the layer manager and
                    // runners[0] with physics and collisions off. When the buffer is empty, the
                    // last snapshot becomes the live runner again with gravity and collisions on,
                    // and the stopwatch and theme resume.
                    if (REVERSE)
                    {
                        gs.playSoundFX(11, 2);
                        runner temp;
                        temp = (runner)myPVR.pop();
                        temp.enableEnvCollisions(false);
                        temp.enableGravity(false);
                        temp.enablePhysics(false);
                        temp.enableSpritesCollision(false);

                        lmanager.changeLayer(runners[0], temp);
                        runners[0] = temp;

                        if (myPVR.getLenght() == 0)
                        {
                            REVERSE = false;
                            stopwatch_player.Start();
                            pvrcounter = 0;
                            GameConstants.BLOOMSETTING = 11;
                            gs.stopSoundFX(11);
                            gs.resumeTheme();
                            myPVR = new objPVR(1800);
                            GC.Collect();
                            runners[0].enableGravity(true);
                            runners[0].enablePhysics(false);
                            runners[0].enableEnvCollisions(true);
                            runners[0].enableSpritesCollision(true);
                        }
                    }

                    if (!placeYourPadNowMessage)
                        if (!REVERSE)
                        {
                            // A clone of the runner is recorded every other frame, so 60 snapshots
                            // cover about 120 frames of play.
                            if (pvrcounter % 2 == 0)
                            {
                                runner cloned = runners[0].clone();
                                myPVR.add(cloned);
                            }
                            pvrcounter++;
                        }

                    // The camera keeps the lead runner centred near x 320, clamped between 0 and
                    // the map width minus 1280; for example, a 300-column map allows at most 15000
                    // - 1280 = 13720.
                    int runnerScreenX = 320 - (runners[lead_runner].getWidth() / 2);

                    layXpos = (runners[lead_runner].getX() - runnerScreenX);
                    layYpos = -22;
                    if ((layXpos) < 0)
                        layXpos = 0;

                    if ((layXpos + screenW) > mapCol * collision_layer.getCellWidth())
                        layXpos = mapCol * collision_layer.getCellWidth() - screenW;

                    int distpar = 0, distback = 0, c;

                    if (sfondo.getWidth() < screenW)
                    {
                        // A background narrower than the screen is tiled three times and scrolled
                        // so the third copy's right edge meets the screen edge when the camera
                        // stops. For example, a 1000-pixel image on a 15000-pixel map scrolls
                        // (3000-1280)*13720/13720 = 1720 pixels at the end.
                        distback = (int)(((sfondo.getWidth() * 3) - screenW) * layXpos) / ((first_layer.getColumns() * cW) - screenW);
                        for (c = 0; c < 3; c++)
                        {
                            g.drawImage(sfondo, -distback + (c) * sfondo.getWidth(), 0, 20);
                            if(livello2tema[level]==2) 
                            {
                                // The three spiral frames change every 200 ms.
                                int spiralFrame=(int)((system.currentTimeMillis() % 600) / 200);
                                g.drawImage(sf_spirale, -distback + (c) * sf_spirale.getWidth(), 0, 20);
                                g.drawImage(spirale[spiralFrame], -distback + (c) * spirale[spiralFrame].getWidth(), 0, 20);
                                g.drawImage(numeri, -distback + (c) * numeri.getWidth(), 0, 20);
                            }
                        }
                    }
                    else
                    {
                        distback = (int)((sfondo.getWidth() - screenW) * layXpos) / ((first_layer.getColumns() * cW) - screenW);
                        g.drawImage(sfondo, -distback, 0, 20);
                        if(livello2tema[level]==1) 
                        {
                            // The sky animation switches between its two frames every 500 ms.
                            int skyFrame=(int)((system.currentTimeMillis() % 1000) / 500);
                            anim_cielo.setFrame(skyFrame);
                            anim_cielo.setPosition(-distback, 0);
                            anim_cielo.paint(g);
                        }
                    }
                    // The parallax strip is 12 copies wide at y 240 and scrolls the same way,
                    // across its whole width minus 1280.
                    distpar = (int)((parallasse.getWidth()*12 - screenW) * layXpos) / ((first_layer.getColumns() * cW) - screenW);
                    for (c = 0; c < 12; c++)
                        g.drawImage(parallasse, -distpar + (c) * parallasse.getWidth(), 240, 20);

                    trails.paint(g,(int)layXpos,(int)(layYpos)+300);

                    lmanager.setViewWindow((int)layXpos, (int)layYpos, screenW, screenH);
                    // Input is read after the view window is set and before the status checks, so
                    // a tap and the crash or finish checks of the same frame see the same state.
                    userinput();

                    if (!placeYourPadNowMessage)
                    {
                        if (!REVERSE)
                        {
                            timeline(level);
                            statusManager(g);
                        }

                        // Runners are not updated while a message box is open, which freezes play
                        // behind it.
                        if (mb == null)
                            if (runners != null)
                                for (int co = 0; co < playersN; co++)
                                    if (runners[co] != null)
                                        runners[co].update((int)layXpos, (int)layYpos);
                    }
                    lmanager.paint(g, 0, 0);

                    if (mb == null && runners != null)
                        if (!placeYourPadNowMessage)
                        {
                            for (int co = 0; co < playersN; co++)
                                if (runners[co] != null)
                                {
                                    // A record banner takes the place of the win banner; false
                                    // start and time out are drawn on top independently.
                                    if (runners[co].isNEWRECORD)
                                        paintBANNER(g, 5);
                                    else
                                        if (runners[co].isWINNER)
                                        {
                                            if (isBonusGame)
                                                paintBANNER(g, 7);
                                            else
                                                paintBANNER(g, 3);
                                        }
                                    if (runners[co].isFALSESTART)
                                        paintBANNER(g, 4);
                                    if (runners[co].isLOOSER)
                                        paintBANNER(g, 6);
                                }
                        }

                    g.translate(-layerOffsetX, -layerOffsetY);
                    g.setClip(0, 0, getWidth(), getHeight());

                    if (!REVERSE)
                    {
                        // During the warning the HUD is drawn, with sound 12, only in the upper
                        // half of each 500 ms cycle, which makes it blink.
                        if (warning)
                        {
                            if (system.currentTimeMillis() % 500 > 250)
                            {
                                gs.playSoundFX(12, 2);
                                HUD(g);
                            }
                        }
                        else
                            HUD(g);

                        // The "tap" prompt shows only on the first level while accelerating, once
                        // the countdown has passed SET and there has been no false start.
                        if (ACCELERATE && runners != null && TRUELEVEL == 0 && !isBonusGame && !runners[0].isFALSESTART && StarteR_STATUS != StarteR_READY && StarteR_STATUS != StarteR_SET)
                            paintMessage(g, 0);
                    }

                    g.setClip(0, 0, screenW, screenH);

                    if (REVERSE)
                    {
                        //dark
                        g.setColor(0xFF000000);
                        // The black bars grow 5 pixels per frame up to 80 from the top and bottom
                        // during a rewind; statusManager sets them back to 0 when a rewind starts.
                        g.fillRect(0, 0, width_screen, blackstripes_in);
                        g.fillRect(0, height_screen - (blackstripes_in), width_screen, blackstripes_in);
                        if (blackstripes_in < 80)
                            blackstripes_in += 5;
                    }

                    if (!placeYourPadNowMessage)
                        if (mb == null)
                        {
                            for (int c2 = 0; c2 < bubbleMessage.Count; c2++)
                            {
                                thebubble tb = bubbleMessage[c2];
                                // Each bubble fades by 2 alpha steps and rises 1 pixel per frame
                                // above the first runner until frames2show reaches 0, when it is
                                // removed.
                                g.setAlpha(255 - (tb.counter * 2));
                                if (tb.text != null && tb.text != "")
                                    font.getFont("fonts_off").drawstring(g, tb.text, (int)(runners[0].getX() - layXpos - ((font.getFont("fonts_off").stringWidth(tb.text) - runners[0].getWidth()) / 2)), (int)runners[0].getY() - tb.counter);
                                if (tb.frames2show > 0)
                                {
                                    tb.frames2show = tb.frames2show - 1;
                                    tb.counter = tb.counter + 1;
                                    bubbleMessage[c2] = tb;
                                }
                                else
                                    bubbleMessage.Remove(tb);
                                g.setAlpha(255);
                            }
                        }

                    if (StarteR && !placeYourPadNowMessage)
                    {
                        font.getFont("fonts_big_off").drawstring(g, actualLevel, (width_screen - font.getFont("fonts_big_off").stringWidth(actualLevel)) / 2, (int)readysetgo_ready.getY() - 60);
                        if (StarteR_STATUS == StarteR_READY)
                        {
                            paintBANNER(g, 0);
                        }
                        if (StarteR_STATUS == StarteR_SET)
                        {
                            paintBANNER(g, 1);
                        }
                        if (StarteR_STATUS == StarteR_GO)
                        {
                            paintBANNER(g, 2);
                        }
                    }

                    // Place-pad countdown: the screen is dimmed and the runner hidden for 10 s,
                    // showing the seconds left. The stopwatch and theme resume at the end only if
                    // the run had started and the countdown is not running, since the countdown
                    // starts the clock itself.
                    if (placeYourPadNowMessage)
                    {
                        g.setColor(0xBB000000);
                        g.fillRect(0,0,width_screen,height_screen);
                        runners[0].setVisible(false);
                        paintMessage(g, 1);
                        long diff = system.currentTimeMillis() - placeYourPadNowMessageSTART;
                        if ((diff / 1000) >= 10)
                        {
                            placeYourPadNowMessage = false;
                            if (!StarteR && firsttimego)
                            {
                                stopwatch_player.Start();
                                gs.resumeTheme();
                            }
                            runners[0].setVisible(true);
                        }
                        else
                        {
                            g.setColor(0xFFFFFFFF);
                            // The digit uses the "off" font between 100 and 900 ms of each second
                            // and the "on" font otherwise, so it flashes once per second.
                            if ((diff % 1000 < 900) && (diff % 1000 > 100))
                                font.getFont("fonts_big_off").drawstring(g, (10 - (int)(diff / 1000)).ToString(), 620, 345 + 105);
                            else
                                font.getFont("fonts_big_on").drawstring(g, (10 - (int)(diff / 1000)).ToString(), 620, 345 + 105);
                        }
                    }

                    if (mb != null)
                    {
                        // The message box's paint returns true when it closes, and the box is then
                        // dropped.
                        if (mb.paint(g))
                            mb = null;
                    }

                    g.translate(-offsetX, -offsetY);

                }
        }
        #region false


        /// <summary>
        /// Pauses when the system guide opens outside the menu, then refreshes trial, purchase and
        /// messaging rights for the first player's signed-in gamer. It pauses again when that pad
        /// is disconnected and handles a buy request, then runs the frame through paint.
        /// </summary>
        public override void Update(GameTime time)
        {
            if(!menumode && Guide.IsVisible)
            {
                    pause(true);
            }

                ISTRIAL = Guide.IsTrialMode;
                CANBUY = false;
                canSendMessage=false;
                bool found=false;
                if(P.Count>0)
                foreach (SignedInGamer p in Gamer.SignedInGamers)
                {
                    if (p.PlayerIndex == P[0])
                    {
                        theGamer = p;
                        // A gamer who cannot buy content has ISTRIAL cleared, so trial limits
                        // apply only to players who can buy.
                        if (p.IsSignedInToLive && !p.IsGuest && p.Privileges.AllowPurchaseContent)
                        {
                            CANBUY = true;
                        }
                        else
                            ISTRIAL = false;

                        if (p.IsSignedInToLive && !p.IsGuest && p.Privileges.AllowCommunication != GamerPrivilegeSetting.Blocked)
                        {
                            canSendMessage = true;
                        }
                        else
                            canSendMessage = false;

                        awards.setGamerTag(p.Gamertag);
                        found=true;
                        break;
                    }
                }
            if(!found)
            {
                theGamer=null;
                awards.setGamerTag(null);
            }

                if (P.Count > 0)
                {
                    GamePadState playerGS = GamePad.GetState(P[0]);
                    if (playerGS.IsConnected == false)
                    {
                        pause(true);
                    }
                }

                    // BUYMENOW is a one-shot request: it always pauses, and it opens the
                    // marketplace only when the player can buy.
                    if (BUYMENOW)
                    {
                        BUYMENOW = false;
                        pause(true);
                        if (CANBUY)
                        {
                            Guide.ShowMarketplace(P[0]);
                        }
                    }
                    paint();
                    
                    base.Update(time);
                

        }
        #endregion false

        #region MAP LOADER

        /// <summary>
        /// Clears all key state, so a press made during loading does not carry into the level.
        /// </summary>
        public static void resetKeybuff()
        {
            keyStatus = 0;
            keyTemp = 0;
            keyBuffer = 0;
            kB = 0;
            kCode = 0;
        }


        /// <summary>
        /// Reads one map layer from the stream. It first scans forward byte by byte until the
        /// marker levelName is matched, then reads two little-endian 16-bit sizes (width, then
        /// height) and one byte per cell, filling columns across each row. A mismatch restarts the
        /// match from the marker's first character.
        /// </summary>
        private static byte[,] loadLevelLayer(FileStream stream, string levelName, int mode)
        {
            int width, height;
            int matched = 0;
            byte[] read = new byte[1];
            while (true)
            {
                if (stream.Read(read, 0, 1) < 1)
                    throw new EndOfStreamException("No " + levelName + " in the map data");
                if (read[0] == (byte)levelName.Substring(matched, 1).ToCharArray()[0])
                {
                    matched++;
                    if (matched >= levelName.Length)
                        break;
                    else
                        continue;
                }
                else
                {
                    matched = 0;
                    continue;
                }
            }
            int n = stream.ReadByte();
            n += stream.ReadByte() * 256;
            width = n;
            if (width < 0) width += 256;
            n = stream.ReadByte();
            n += stream.ReadByte() * 256;
            height = n;
            if (height < 0) height += 256;
            byte[,] map = new byte[width, height];
            byte[] btemp = new byte[1];
            byte block = 0;

            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    stream.Read(btemp, 0, 1);
                    block = btemp[0];

                    // In mode 1 each tile byte is raised by one and 255 wraps to 0, so a stored 0
                    // becomes tile 1 and a stored 255 becomes the empty cell 0.
                    if (mode == 1)
                    {
                        if (block == 255)
                        {
                            block = 0;
                        }
                        else block++;
                        map[x, y] = block;
                    }
                    else
                    {
                        map[x, y] = block;
                    }

                    // In mode 0 the entity codes 128 and 129 are rewritten as the LEFT and RIGHT
                    // game-action constants plus 16.
                    if (mode == 0)
                    {
                        if (map[x, y] == 128)
                        {
                            map[x, y] = (byte)GameCanvas.LEFT;
                            map[x, y] += 16;
                        }
                        else
                            if (map[x, y] == 129)
                            {
                                map[x, y] = (byte)GameCanvas.RIGHT;
                                map[x, y] += 16;
                            }
                    }
                }
            }
            return map;
        }

        /// <summary>
        /// MAPDATA and BOUNDS layers are read raw (mode 0) and tile layers are shifted by one (mode
        /// 1). The marker is the map name, the layer name and "!", for example "Map1LOW!".
        /// </summary>
        private static byte[,] getTileMap(FileStream stream, string levelName, string what)
        {
            int mode = 1;
            if ((what == "MAPDATA") || (what == "BOUNDS")) mode = 0;
            return loadLevelLayer(stream, levelName + what + "!", mode);
        }

        #endregion MAP LOADER

        /// <summary>
        /// Passes the message on to the main menu, which must already exist.
        /// </summary>
        public void showMessageBox(string message)
        {
            menu.showMessageBox(message);
        }
    }
}
