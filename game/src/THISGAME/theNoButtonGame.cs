/*
 * Runs the game's top-level loop. It builds the game canvas, the bloom effect, the scrolling text
 * stripe and two proposal components, and it wires storage, network and sign-in events. The
 * storage LoadComplete event attaches the network and the awards dock, then sets loaded. A
 * sign-out throws away the canvas, builds a new one and starts storage again. Exceptions in Update
 * and Draw switch to a crash screen, and a pad chord shows a debug list of recent events. A
 * background thread can draw a pulsing loading screen while the normal Draw stands aside.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Sasquatch.fx;
using Sasquatch.helpers;
using Sasquatch.helpers.awards;
using Sasquatch.helpers.Highscores2;
using input = Sasquatch.helpers.input;


namespace THISGAME
{

    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class theNoButtonGame : Game
    {  
      private AudioEngine engine; 
      private SoundBank soundBank;
      private WaveBank waveBank;
      private AudioCategory musicCategory;
      private AudioCategory soundCategory;

      private GamerServicesComponent gamerserv;
      private BloomComponent bloom;

      private Storage st;
      private Network nw;

      private CrossSell crosssell;
      private BuyMe buyme;
      private TextStripe stripe;
      private awards award;

      private gamecanvas thegame;

      /// <summary>
      /// Set nowhere in the code shown.
      /// </summary>
      private Boolean isHighscores = false;

      private SpriteBatch spriteBatch;

      /// <summary>
      /// Public flag that the rest of the game can poll. It becomes true after a storage load
      /// completes, after the player refuses storage, or after the loading worker has run for more
      /// than 25 seconds.
      /// </summary>
      public Boolean loaded = false;

      /// <summary>
      /// Gamertags of joined gamers who are also friends of the first player. Each tag is held
      /// once, and the count feeds the three-friend award check.
      /// </summary>
      private List<string> friendGamerTag = new List<string>();
      /// <summary>
      /// Friend list of the first player's signed-in gamer. It is fetched on the first gamer join
      /// and then reused for later joins.
      /// </summary>
      private FriendCollection friends;
      
      private SpriteFont loadingFont;

      /// <summary>
      /// Preset indices into BloomSettings.PresetSettings. oldBloomSettings starts at zero, while
      /// the constructor sets BLOOMSETTING to 11, so the two differ on the first updates.
      /// actualBloomSettings is not read anywhere in the code shown.
      /// </summary>
      private int oldBloomSettings, actualBloomSettings;

      /// <summary>
      /// Recomputed on every Update, so the debug overlay shows only while the chord is held.
      /// </summary>
      private Boolean displayDebug = false;

      /// <summary>
      /// While true, Update does nothing but poll for Start or Back, and Draw shows the crash
      /// screen. It is set from Update, Draw or a failed sign-out reset.
      /// </summary>
      private Boolean hasCrashed = false;
      private string recoverError = "This error could be not fatal. Try to press START to continue the game or press BACK to leave it now.";
      private Exception crash = null;
      private SpriteFont exfont;

      /// <summary>
      /// Shared between the main thread and the loading worker. Clearing it is the only way the
      /// worker's loop ends.
      /// </summary>
      private Boolean LoadingScreenRunning = false;
      private Thread loadingWorker;


      /// <summary>
      /// Starts null. On its first DrawTexts call it becomes a reference to the same list as texts,
      /// so later adds and removes show up without copying.
      /// </summary>
      private List<Text> displayText = null;
      /// <summary>
      /// The rolling debug event log, at most 25 entries. Each entry is also in texts, which is
      /// what DrawTexts actually draws.
      /// </summary>
      private List<Text> events = new List<Text>();
      private List<Text> texts = new List<Text>();
   

        public theNoButtonGame()
        {
             Content.RootDirectory = "Content";
             myInitLogic();
        }

        /// <summary>
        /// Components are added in this order: canvas, bloom, stripe, crosssell, buyme. The
        /// sign-out handler removes most of them and adds them back in the same order. The stripe,
        /// crosssell and buyme start disabled until other code turns them on.
        /// </summary>
        private void myInitLogic()
        {
            thegame = new gamecanvas(this);
            Components.Add(thegame);

            GameConstants.BLOOMSETTING = 11; /// no bloom as default 

            // Add bloom effect
            bloom = new BloomComponent(this);
            bloom.Enabled = true;
            bloom.Settings = BloomSettings.PresetSettings[GameConstants.BLOOMSETTING];

            stripe = new TextStripe(this, new string[] { "The No Button Game v1.1", "Playing NO BUTTON MODE and does not your controller respond as expected? Try on another surface.", "Look for your friends online scores (Gold enabled only).",  "Try Bricks4Ever: the definitive bricks bashing indie game.", "Get 3 friends playing THE NO BUTTON GAME and unlock now the BONUS GAME (Gold enabled only).", "Get all the awards to unlock the BONUS GAME.","Follow @ZalvaZa on twitter for news and giveaways.", "Copyright @2010 Velvotra Lo Fenrevan", "Arts: Belvitia Zalsanor", "Code: Velvotra Lo Fenrevan", "Soundtrack: Ixvevan Ellemex"}, 665);
            crosssell = new CrossSell(this);
            buyme = new BuyMe(this);

            crosssell.Enabled = false;
            buyme.Enabled = false;

            stripe.Enabled = false;

            Components.Add(bloom);
            Components.Add(stripe);
            Components.Add(crosssell);
            Components.Add(buyme);
        }
        
        /// <summary>
        /// Reacts only when the gamer who signed in is the first player and storage has already
        /// loaded. Storage is then chosen again for that gamer and the awards are reset, so
        /// progress is not mixed between profiles.
        /// </summary>
        void SignedInGamerSignedIn(object sender, SignedInEventArgs e)
        {
             if (input.Players.P.Count > 0 && input.Players.P[0].playerStatus.playerIndex == e.Gamer.PlayerIndex && this.st.HasLoaded)
               {
                this.st.ReselectStorage();
                awards.reset();
               }
        }

        /// <summary>
        /// Reacts only to the first player signing out. The canvas is disposed and replaced by a
        /// new one. Bloom, award, stripe and crosssell are removed and added back so that they
        /// still come after the new canvas in the component collection. Storage is then cleared and
        /// initialised again.
        /// </summary>
        void SignedInGamerSignedOut(object sender, SignedOutEventArgs e)
        {

                try
                {
                    if (input.Players.P.Count > 0 && input.Players.P[0].playerStatus.playerIndex == e.Gamer.PlayerIndex)
                    {
                        awards.reset();

                        // Skips the next Draw, so no frame is drawn with a disposed canvas during
                        // the swap.
                        this.SuppressDraw();
                        GameConstants.BLOOMSETTING = 11; /// no bloom as default 

                        Components.Remove(thegame);
                        Components.Remove(bloom);
                        Components.Remove(award);
                        Components.Remove(stripe);
                        Components.Remove(crosssell);
                        thegame.Dispose();
                        thegame = null;
                        thegame = new gamecanvas(this);

                        Components.Add(thegame);
                        Components.Add(bloom);
                        Components.Add(award);
                        Components.Add(stripe);
                        Components.Add(crosssell);

                        st.ClearLoaded();
                        st.Initialize();
                    }
                }
                catch (Exception ex)
                {
                    // A reset that fails part way shows the crash screen, as Update failures do.
                    hasCrashed = true;
                    crash = ex;
                }
           
        }

        /// <summary>
        /// Setting loaded lets the game go on without a save device once the player has been told
        /// that progress will not be kept.
        /// </summary>
        void st_UserRefusedStorage(object sender, EventArgs e)
        {
            
            thegame.showMessageBox("You choosed to not select any save storage, your progress will be not save. Restart the game if you want to choose a storage to save your progress.");
            loaded = true;
            PrintEvent("User Refused Storage");
        }

        void nw_GamerLeft(object sender, GamerEventArgs e)
        {
            
            PrintEvent("GamerLeft: " + e.Gamer.Gamertag);
        }

        /// <summary>
        /// Logs the join, then checks whether the gamer is a friend of the first player. Any
        /// exception is swallowed, for example when no gamer is signed in at the first player's
        /// index, so a join can never crash the game.
        /// </summary>
        void nw_GamerJoined(object sender, GamerEventArgs e)
        {
            PrintEvent("GamerJoined: " + e.Gamer.Gamertag);
            try
            {
            if (friends == null)
            friends = Gamer.SignedInGamers[input.Players.P[0].playerStatus.playerIndex].GetFriends();

            // A joined gamer counts only if their gamertag is in the signed-in player's friend
            // list. Tags are stored once each, so rejoins do not inflate the count.
            if (friends.Any(f => f.Gamertag == e.Gamer.Gamertag) && !friendGamerTag.Contains(e.Gamer.Gamertag))
            {
               friendGamerTag.Add(e.Gamer.Gamertag);
            }

            // Checked on every join, so once three distinct friends have been seen, each later
            // join notifies award 7 again.
            if (friendGamerTag.Count >= 3)
                awards.notifyAwardAchieved(7);
            }
          catch (Exception){}
        }

        void nw_TryingConnection(object sender, EventArgs e)
        {
            PrintEvent("Retrying Connection");
        }

        void nw_SessionEstablished(object sender, SessionEstablishedEventArgs e)
        {
            PrintEvent("Session Established: " + e.Session.Host.Gamertag);
        }

        void nw_SessionDisconnected(object sender, EventArgs e)
        {
            PrintEvent("Session Disconnected");
        }

        void st_SaveComplete(object sender, EventArgs e)
        {
            PrintEvent("SaveComplete");
        }

        void st_NewHighscoreFound(object sender, HighscoreEventArgs e)
        {
            PrintEvent(string.Format("NewHighscoreFound {0} {1} {2} {3} {4} {5}",
                e.FromNetwork, e.Score.Gamertag, e.Score.Score, e.Score.Gametype, e.RankInGametype, e.RankInGamertag));
        }

        /// <summary>
        /// Runs after storage finishes loading. It attaches the network, swaps in fresh network
        /// handlers and a fresh awards dock, shares highscores, and finally sets loaded. Removing
        /// each handler before adding it means every handler stays subscribed exactly once.
        /// </summary>
        void st_LoadComplete(object sender, EventArgs e)
        {
                PrintEvent("LoadComplete");

                nw = Network.Attach(this);
                nw.ShareSomeHighscores();

                // A load after a sign-out finds the network and the award of the first load.
                nw.SessionDisconnected -= nw_SessionDisconnected;
                nw.SessionEstablished -= nw_SessionEstablished;
                nw.TryingConnection -= nw_TryingConnection;
                nw.GamerJoined -= nw_GamerJoined;
                nw.GamerLeft -= nw_GamerLeft;
                Components.Remove(award);

                nw.SessionDisconnected += nw_SessionDisconnected;
                nw.SessionEstablished += nw_SessionEstablished;
                nw.TryingConnection += nw_TryingConnection;

                nw.GamerJoined += nw_GamerJoined;
                nw.GamerLeft += nw_GamerLeft;

                // The name, icon and text arrays each list eight awards in the same order, so one
                // position refers to the same award in all three.
                award = new awards(this, "awards/dock", new String[]{"SPRINTER", "1000STEPS", "HALFDONE", "PERFECTRUN", "NOBUTTONHERO", "50K", "OVERLORD", "BONUSGAME"}, new String[]{"awards/icons/faststart", "awards/icons/firstmile", "awards/icons/halfdone", "awards/icons/winner", "awards/icons/nobuttonking", "awards/icons/50k", "awards/icons/esclamation", "awards/icons/esclamation"}, new String[][] { new string[] { "A PERFECT START", "sprint in less than an half second"},
                                             new string[] { "1000 STEPS", "your first thousand steps done"},
                                             new string[] { "HALF DONE", "first half game completed"},
                                             new string[] { "A PERFECT RUN", "a level completed with no errors"},
                                             new string[] { "NO BUTTON HERO", "a level completed in NO BUTTON MODE"},
                                             new string[] { "THE 50K CLUB", "run for not less than 50000"},
                                             new string[] { "TOO EASY FOR ME", "everything unlocked"}, new string[]{ "BONUS GAME", "bonus game unlocked"}}); Components.Add(award);

                nw.ShareSomeHighscores(); 

                loaded = true;

        }


        /// <summary>
        /// Public so that it can be subscribed to the storage HighscoresChanged event. It only
        /// logs.
        /// </summary>
        public void HighscoresChanged(object sender, EventArgs e)
        {
            PrintEvent("HighscoresChanged");
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            Window.Title = "The No Button Game";

            // base.Initialize initialises the components already added in the constructor. The
            // gamer services component is added afterwards, so its Initialize has to be called
            // here explicitly.
            base.Initialize();

                gamerserv = new GamerServicesComponent(this);

                Components.Add(gamerserv);

                gamerserv.Initialize();

                // Storage is attached only after gamer services exist, and its events are
                // subscribed before any load can finish.
                st = Storage.Attach(this, false);

                st.HighscoresChanged += HighscoresChanged;
                st.LoadComplete += st_LoadComplete;
                st.NewHighscoreFound += st_NewHighscoreFound;
                st.SaveComplete += st_SaveComplete;
                st.UserRefusedStorage += st_UserRefusedStorage;

                SignedInGamer.SignedOut += SignedInGamerSignedOut;
                SignedInGamer.SignedIn += SignedInGamerSignedIn;

                // The engine must exist before the first Update, which calls engine.Update on
                // every frame that has not crashed.
                engine = new AudioEngine("Content\\Audio\\b4e.xgs");
                soundBank = new SoundBank(engine, "Content\\Audio\\Sound Bank.xsb");
                waveBank = new WaveBank(engine, "Content\\Audio\\Wave Bank.xwb");

                // Passes the sound bank and engine to the javax.microedition.media.Player helper
                // so that its sound calls play through XACT.
                javax.microedition.media.Player.setPlayer(soundBank, engine);

                crosssell.Enabled = false;
         
        }


        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);

            loadingFont = Content.Load<SpriteFont>("loading");
            exfont = Content.Load<SpriteFont>("awards/pericles");

            // Each SpriteFont is wrapped in the javax.microedition.lcdui.font type, and the
            // dictionary becomes the static FONT table. Code that asks for a font by one of these
            // keys needs an exact match.
            Dictionary<string, javax.microedition.lcdui.font> myfonts = new Dictionary<string,javax.microedition.lcdui.font>();
            myfonts.Add("fonts_scorrevole", new javax.microedition.lcdui.font(Content.Load<SpriteFont>("fonts/fonts_scorrevole")));
            myfonts.Add("fonts_big_on", new javax.microedition.lcdui.font(Content.Load<SpriteFont>("fonts/fonts_big_on")));
            myfonts.Add("fonts_big_off", new javax.microedition.lcdui.font(Content.Load<SpriteFont>("fonts/fonts_big_off")));
            myfonts.Add("led_numbers", new javax.microedition.lcdui.font(Content.Load<SpriteFont>("fonts/led_numbers")));
            myfonts.Add("led_numbers_r", new javax.microedition.lcdui.font(Content.Load<SpriteFont>("fonts/led_numbers_r")));
            myfonts.Add("fonts_txt", new javax.microedition.lcdui.font(Content.Load<SpriteFont>("fonts/fonts_txt")));
            myfonts.Add("fonts_on", new javax.microedition.lcdui.font(Content.Load<SpriteFont>("fonts/fonts_on")));
            myfonts.Add("fonts_off", new javax.microedition.lcdui.font(Content.Load<SpriteFont>("fonts/fonts_off"))); 

            javax.microedition.lcdui.font.FONT = myfonts;

            crosssell.addProposal(Content.Load<Texture2D>("crossSell/1"), 20);
            crosssell.addProposal(Content.Load<Texture2D>("crossSell/2"), 5);

            crosssell.Enabled = false;

            buyme.addProposal(Content.Load<Texture2D>("buyMe"), 1);
            buyme.addProposal(Content.Load<Texture2D>("tryNOBUTTON"), 0);
            buyme.addProposal(Content.Load<Texture2D>("tryONEBUTTON"), 0);

            base.LoadContent();
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
            // Stopping the loading screen first, and waiting for the worker, lets it leave its loop
            // before the sprite batch it draws with is disposed.
            LoadingScreenRunning = false;
            if (loadingWorker != null)
                loadingWorker.Join();

            // Clearing the collection before disposing gamer services and the sprite batch stops
            // components from updating or drawing with them afterwards.
            this.Components.Clear();

            gamerserv.Dispose();
            gamerserv = null;

            spriteBatch.Dispose();
            spriteBatch = null;

            base.UnloadContent();
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            // Reset on every frame, then set again if any of the four pads holds Back with both
            // shoulder buttons.
            displayDebug = false;

            // Frame rate follows GameConstants.FPS on every frame. For example, an FPS of 30 gives
            // a target of 1000/30, about 33.3 ms.
            this.TargetElapsedTime = TimeSpan.FromMilliseconds(1000d / GameConstants.FPS);

            for (int i = 0; i < 4; i++)
            {
                GamePadState gamepadState = GamePad.GetState((PlayerIndex)i);

                if (gamepadState.IsButtonDown(Buttons.Back) && gamepadState.IsButtonDown(Buttons.RightShoulder) && gamepadState.IsButtonDown(Buttons.LeftShoulder))
                    displayDebug = true;

            }


            // Any pad can answer the crash screen. Back exits the game, and Start clears the flag
            // so the next frame resumes normal updates.
            if (hasCrashed)
            {

                for (int i = 0; i < 4; i++)
                {
                    GamePadState gamepadState = GamePad.GetState((PlayerIndex)i);

                    if (gamepadState.IsButtonDown(Buttons.Back))
                        this.Exit();

                    if (gamepadState.IsButtonDown(Buttons.Start))
                        hasCrashed = false;
                }

                return;
            }


            // While the chosen preset differs from the last settled one and the interpolation has
            // not finished, bloom is blended from the old preset to the new one with 600 passed as
            // the length. Otherwise the preset is applied directly.
            if (bloom != null && bloom.Enabled)
            {

                if (oldBloomSettings != GameConstants.BLOOMSETTING && BloomSettings.InterpolationProgress() < 1.0f)
                {
                    bloom.Settings = BloomSettings.interpolate(oldBloomSettings, GameConstants.BLOOMSETTING, 600);
                }
                else
                {
                    bloom.Settings = BloomSettings.PresetSettings[GameConstants.BLOOMSETTING];
                }
            }

            // Once the blend is complete, the interpolation is reset and the new preset is
            // recorded as settled, so a later change blends from here.
            if (BloomSettings.InterpolationProgress() >= 1.0f)
            {
                BloomSettings.resetInterpolate();
                oldBloomSettings = GameConstants.BLOOMSETTING;
            }

            // Catching here turns a failure in the audio engine or in any component update into
            // the crash screen instead of ending the process.
            try
            {
                engine.Update();
                base.Update(gameTime);
            }
            catch (Exception ex)
            {
                hasCrashed = true;
                crash = ex;
            }
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            // While the worker thread owns the screen, the main Draw does not draw. It only clears
            // to black when the Guide is visible, because the worker skips its own drawing then.
            if (this.LoadingScreenRunning)
            {
                if (Guide.IsVisible)
                    GraphicsDevice.Clear(Color.Black);

                return;
            }

            if (hasCrashed)
            {
                GraphicsDevice.Clear(Color.Black);

                spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

                spriteBatch.DrawString(exfont, "CODE: 0x005F", new Vector2(100, 170), Color.White);
                // crash is always set together with hasCrashed, so it is not null here.
                spriteBatch.DrawString(exfont, "ERROR: " + crash.Message, new Vector2(100, 200), Color.White);
                spriteBatch.DrawString(exfont, "DETAILS: " + crash.StackTrace, new Vector2(100, 230), Color.White);
                spriteBatch.DrawString(exfont, recoverError, new Vector2(100, 650), Color.Yellow);

                spriteBatch.End();

                return;
            }

            try
            {
            base.Draw(gameTime);

            // DrawTexts clears the device before drawing, so the debug list replaces the game
            // frame rather than lying over it.
            if (displayDebug)
                DrawTexts();
            }
            catch (Exception ex)
            {
                hasCrashed = true;
                crash = ex;
            }
        }


        /// <summary>
        /// The guard means only one worker thread is started, however many times this is called.
        /// SuppressDraw skips the next normal Draw so it does not race the first worker frame.
        /// </summary>
        public void enableLoadingScreen()
        {
            if (LoadingScreenRunning)
                return;

            LoadingScreenRunning = true;

            this.SuppressDraw();

            loadingWorker = new Thread(new ThreadStart(Worker));
            loadingWorker.Start();
        }

        /// <summary>
        /// Only clears the flag. The worker notices on its next loop check, at most about 33 ms
        /// later, and then returns.
        /// </summary>
        public void disableLoadingScreen()
        {
            LoadingScreenRunning = false;
        }

        /// <summary>
        /// Draws the loading frame on its own thread with BeginDraw and EndDraw, about 30 times a
        /// second, until LoadingScreenRunning is cleared. It runs on processor 3, given through
        /// Xbox 360's SetProcessorAffinity.
        /// </summary>
        void Worker()
        {
            Thread.CurrentThread.SetProcessorAffinity(3);System.Diagnostics.Stopwatch chrono = new System.Diagnostics.Stopwatch();chrono.Start();

            double framecount = 0;

            while (LoadingScreenRunning)
            {

                if (!Guide.IsVisible)
                {
                    // framecount grows by pi/20 each pass, so the cosine completes one cycle every
                    // 40 passes, about 1.3 s at the 33 ms pause. This makes the LOADING text fade
                    // in and out.
                    float alpha = (float)Math.Cos(framecount);

                    framecount = (framecount + 0.15707963267948966);

                    this.BeginDraw();

                    spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

                    GraphicsDevice.Clear(Color.Black);

                    spriteBatch.DrawString(loadingFont, "LOADING", new Vector2(580, 350), new Color(1.0f, 1.0f, 1.0f, alpha));

                    spriteBatch.End();

                    this.EndDraw();
                }

                // After 25 s the worker sets loaded whether or not storage has reported, but it
                // keeps drawing until it is disabled.
                if (chrono.ElapsedMilliseconds > 25000)
                {
                    loaded = true;

                }

                // Joining its own thread with a timeout just blocks for 33 ms, which acts as a
                // sleep between frames.
                Thread.CurrentThread.Join(33);

            }
        }

        /// <summary>
        /// When a crosssell component exists, exiting turns it on and returns instead of closing
        /// the game. Exit is called directly only when crosssell is null.
        /// </summary>
        public void handleExit()
        {

            if (crosssell != null)
            {
                crosssell.Enabled = true;
                return;
            }
            else
                this.Exit(); 

        }


        /// <summary>
        /// Starts a save on the way out. If the save cannot start, the player is asked to choose
        /// storage again before handleExit runs.
        /// </summary>
        protected override void OnExiting(object sender, EventArgs args)
        {
            if (!Storage.Instance.StartSaving())
                Storage.Instance.ReselectStorage();

            handleExit();
        }

        void PrintEvent(string str)
        {
            for (int i = 0; i < events.Count; i++)
            {
                events[i].Color.A -= 10;
            }

            Text t = new Text(new Vector2(400, 80 + events.Count * 20), str);

            events.Add(t);

            AddText(t);
            
            if (events.Count > 25)
                {
                    RemoveText(events[0]);
                    events.RemoveAt(0);

                    for (int i = 0; i < events.Count; i++)
                    {
                        events[i].Pos.Y -= 20;
                    }
                }
                

        }

        /// <summary>
        /// Draws the contents of displayText, which refers to the texts list, in the exception font
        /// on a black screen. It must be called between frames that are not inside another
        /// spriteBatch Begin and End pair.
        /// </summary>
        public void DrawTexts()
        {
            if (displayText == null)
                displayText = texts;

            GraphicsDevice.Clear(Color.Black);

            spriteBatch.Begin(SpriteBlendMode.AlphaBlend);

            foreach (Text t in displayText)
                spriteBatch.DrawString(exfont, t.Str, t.Pos, t.Color);

            spriteBatch.End();
        }

        public void AddText(Text t)
        {
            texts.Add(t);
        }

        public void RemoveText(Text t)
        {
            texts.Remove(t);
        }

    }

    /// <summary>
    /// A class rather than a struct, so PrintEvent can change Color and Pos of the entries it holds
    /// in place.
    /// </summary>
    public class Text
    {
        public Vector2 Pos;
        public String Str;
        public Color Color = Color.White;
        public Text(Vector2 p, string s)
        {
            Pos = p;
            Str = s;
        }
    }


    struct thebubble
    {
        public string text; //text
        public int frames2show; //frames2Show
        public int counter;//counter

        public thebubble(string s, int f2s, int c)
        {
            text = s;
            frames2show = f2s;
            counter = c;
        }
    }

    /// <summary>
    /// The constructor always sets inited to true, while a default instance has it false. That lets
    /// code tell a real status from an empty one.
    /// </summary>
    public struct gameStatus
    {
        public int level;
        public long distance;
        public TimeSpan residualtime; 
        public Boolean mode;
        public Boolean inited;

        public gameStatus(int l, long d, TimeSpan residual, Boolean m)
        {
            level = l;
            distance = d;
            mode = m;
            residualtime = residual;
            inited = true;
        }

    }

}
