/*
 * Runs the game's front end: a startup splash, a blinking "to start" prompt, the main, pause,
 * options and play-mode menus, a step-by-step tap tutorial, and overlays for message boxes, the
 * online leaderboard and the awards board. The constructor builds each menu as an array of
 * menuVoice entries whose delegates are the actions, and init switches theMenu between them while
 * loading shared images and sounds the first time they are needed. The host calls paint every
 * frame, which draws whichever layers the state flags enable, and calls userinput for each input
 * event, which moves the selection, advances the tutorial or runs the selected action. Instance
 * fields such as hide, menumode, menuIdx, message and the show_ flags carry state between the two
 * calls. Order matters: the first FIRE press starts storage loading, and the leaderboard and
 * awards boards only exist once userinput has seen the main game report loaded.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

using java.lang;

using javax.microedition.lcdui.game;
using javax.microedition.lcdui;

using THISGAME;

using Sasquatch.helpers;
using Sasquatch.helpers.input;
using Sasquatch.helpers.gui;
using Sasquatch.helpers.Highscores2;
using awards = Sasquatch.helpers.awards;

using com.RP.custom.media;

namespace com.RP.gui
{
	public class mainmenu
	{

		/// <summary>
		/// Menu mode ids that init maps to menu arrays; NULLMENU means "no previous menu" when used
		/// as comingfrom, and when used as menumode it has no case in the switches, so theMenu
		/// stays unchanged.
		/// </summary>
		public const int NULLMENU = -1;
		public const int MAINMENUMODE = 0;
		public const int PAUSEMENUMODE = 1;
		public const int OPTIONMENUMODE = 2;
		public const int MODEMENUMODE = 3;
		public const int MODEMENUMODEBONUSGAME = 4;
		
		public static font menuFontON;
		public static font menuFontOFF;
		public static font smallFont;
		
		private static messagebox message = null;
		private static int mbstyle = messagebox.MB_BOXSHADOW | messagebox.MB_ROUNDED; 
		/// <summary>
		/// Single-entry array; only index 0 is passed to a messagebox, which receives the text as
		/// one string with its markup characters intact.
		/// </summary>
		private static string[] theHelp = {
		                                 	"^:THE NO BUTTON GAME##This game is playable in two different ways:#" +
		                                 	"NO BUTTON MODE: all you need is a standard wireless controller and a stable and solid surface.#" +
		                                 	"The best surface is a good card box just like your 360's original one, but you may try other surfaces like a table or other boxes. "+
		                                 	"Choose the surface you find is the most comfortable and responsive.#"+
		                                 	"WARNING: not all the controllers may respond as expected.#"+
		                                 	"In the case you don't feel enough with this mode try the ONE BUTTON MODE, where you'll play by pressing the ^1: &button, turning the game in a fast and fun one button game.#"+
		                                 	"To pause in game push down the controller if you play NO BUTTON mode or press START if you play ONE BUTTON mode."};
		private static string[] theCredits = 
			{"^:THE NO BUTTON GAME v 1.1##" +
				"^:Copyright (c) 2010 MARK DELLER (@StudioHandle)##" +	
				"^:ARTS: LUCY FARNE#" +
				"^:CODE: MARK DELLER#" +	
				"^:SOUNDTRACK: OWEN TRAVIS##"+
				"^:SPECIAL THANKS:#"+
				"^:Online Highscores Component Version 2#"+
				"^:Copyright (c) 2010 Sam Orwell"};
		
		/// <summary>
		/// Horizontal offsets for the selected menu entry; muovipos moves one step per painted
		/// frame and wraps after 10, so the entry drifts 0 to 4 px right and back.
		/// </summary>
		int[] muovi = {0,1,2,3,4,4,3,2,1,0};
		int comingfrom;
		string res = "";
		
		/// <summary>
		/// Screen size cached from the last paint call; message boxes built by menu actions are
		/// sized from these, so they are zero before the first paint.
		/// </summary>
		int width, height;
		bool hide;
		int muovipos;
		
		menuVoice[] theMenu;
		menuVoice[] mainMenu;
		menuVoice[] pauseMenu;
		menuVoice[] optionsMenu;
		menuVoice[] modeMenu;
		menuVoice[] modeMenuBonusGame;
		
		int menuIdx;
		
		Image tapRect;
		
		Sprite icon;
		
		int menumode;
		
		static java.util.Random randNum;
		
		public static gamesounds gs;
		
		bool show_tutorial, show_leaderboards, show_awards;
		
		int tutorialstep;
		
		gamecanvas canvas;
		
		Sprite mode_ONEBUTTONMODE, mode_NOBUTTONMODE;
		
		private Image[] BACK;
		private Image[] INSTRUCTIONS;
		private Vector2[] POSITIONS;
		private Sprite sym;
		
		private int lastScore;
		private string gameMode;
		private bool showLastScore_b;
		
		private LeaderBoard leader;
		private AwardBoard myawards;
		
		/// <summary>
		/// Time the splash started; -1 means the splash is over and normal painting proceeds.
		/// </summary>
		long startupTime = -1;
		Image splash;
		
		/// <summary>
		/// Level of the tutorial tap bar: set to the latest tap strength and lowered by 0.1 per
		/// painted frame until it reaches zero or below.
		/// </summary>
		float accumulateTap;
		
		private bool selectMode;
		
		bool firstkeypressed;
		
		/// <summary>
		/// Slide animation counters: after the first key press movestart rises by 25 per frame
		/// until 300, which stops drawing the prompt, while movemenu starts at 300 and falls by 25
		/// per frame, moving the menu from y 630 up to 330 in 12 frames.
		/// </summary>
		int movestart;
		int movemenu;
		
		/// <summary>
		/// Horizontal offset that printButtons adjusts each frame to slide the button hints into
		/// place; init resets it to 0.
		/// </summary>
		int Delta;
		
		bool isBonusGame;
		/// <summary>
		/// Number of input events still to ignore after the tutorial: each tutorial event sets it
		/// to 25, and the non-tutorial path decrements and returns while it is 0 or more, so 26
		/// later events are swallowed.
		/// </summary>
		int pauseAfterTutorial;
		/// <summary>
		/// A single tap is pending; if no double tap arrives within DOUBLETAPSENSIVITY + 50 ms, the
		/// tap system is reset.
		/// </summary>
		bool singleTap;
		long lastSingleTap;
		
		bool startGameAfterTutorial;
		
		/// <summary>
		/// Static, so it holds across menu instances; it is set each frame the tutorial is painted
		/// and cleared when the player leaves with B, and the Tap mode entries send the player to
		/// the tutorial while it is false.
		/// </summary>
		static bool TUTORIALDONE;
		
		/// <summary>
		/// Pixel offset of the current instruction image below its resting place; it is reset to
		/// 400 on each step and reduced by 10 per frame, so the image slides up over 40 frames.
		/// </summary>
		int slideup;
		
		bool loaded;
		
		/// <summary>
		/// Set by newGame from its taptapmode argument; the Quit action in trial mode checks both
		/// before allowing exit.
		/// </summary>
		bool playedWithNOBUTTON,playedWithONEBUTTON;
		
		/// <summary>
		/// Tap counters the tutorial steps test in userinput; paintTutorial increments them once
		/// per frame from the controller's tap state.
		/// </summary>
		int weakTap,strongTap,doubleTap;
		
		/// <summary>
		/// The menu arrays must be built before the final init call, because init writes
		/// mainMenu[9].enabled.
		/// </summary>
		public mainmenu(gamecanvas canvas, Image[] back, Vector2[] positions)
		{
			loaded = false;
			startupTime = system.currentTimeMillis();
			
			tutorialstep = 0;
			
			show_tutorial = false;
			
			this.canvas = canvas;
			
			
			// Entries are addressed by index elsewhere: [1] Continue is enabled by paint from the
			// continue data, and [9] BuyMe by init and userinput, so reordering this array breaks
			// those lookups.
			mainMenu = new menuVoice[11];
			// Passing the current menumode as comingfrom lets B in the mode menu return to the
			// main menu.
			mainMenu[0] = new menuVoice("Start Game", delegate() { init(MODEMENUMODE, menumode); }, "", true); ;
			mainMenu[1] = new menuVoice("Continue", delegate()
			{
				TextStripe.paintAnnouncements = false;
				if(canvas.continueGame.inited) 
				{
					newGame(true,false,false);
				}
			}, "", true);
			mainMenu[2] = new menuVoice("Bonus Game", delegate()
			{
				TextStripe.paintAnnouncements = false;
				
				// The bonus game is unlocked when the achieved-awards string contains "BONUSGAME";
				// otherwise a message box explains how to unlock it.
				if(awards.awards.getAwardsAchieved() != null)
				{
					if(awards.awards.getAwardsAchieved().Contains("BONUSGAME"))
					{
						init(MODEMENUMODEBONUSGAME, menumode); 
						return;
					}
				}
				
				string tmp = "Unlock all the awards or get at least three friends (Gold enbled only) playing with THE NO BUTTON GAME to unlock this bonus game. You can invite your friends by pressing Y on the main menu.#"+
					"The game will detect them as soon as they post an highscore";
				// Box size comes from the last painted screen size: at 1280x720 it sits at 160,90
				// and is 960 wide and 350 high.
				message = new messagebox(tmp, width / 8, height / 8, (width / 4) * 3, 350, 5, 5, smallFont, mbstyle); 
			}, "", true);
			mainMenu[3] = new menuVoice("Online ScoreBoard", delegate() { show_leaderboards = true; leader.doIn(); }, "", true);
			mainMenu[4] = new menuVoice("Awards", delegate() { show_awards = true; myawards.doIn(); }, "", true);
			mainMenu[5] = new menuVoice("Options", delegate() { init(OPTIONMENUMODE, menumode); }, "", true);
			mainMenu[6] = new menuVoice("What I need to play?", delegate() 
			                            {
				// Opens the help text only when no message box is showing; while one is, userinput
				// sends all input to it.
				if (message == null)
				{
					int h = (height / 4) * 3;
					message = new messagebox(theHelp[0], width / 8, height / 8, (width / 4) * 3, h, 5, 5, smallFont, mbstyle);
				}}, "", true);
			mainMenu[7] = new menuVoice("Tutorial", delegate() { show_tutorial = true; tutorialstep = 0; } , "", true);
			mainMenu[8] = new menuVoice("Credits", delegate() 
			{
				if (message == null)
				{
					int h = (height / 4) * 3;
					message = new messagebox(theCredits[0], width / 8, height / 8, (width / 4) * 3, h, 5, 5, smallFont, mbstyle);
				}
			}, "", true);
			// Created disabled; init and userinput enable it only when the canvas reports CANBUY
			// and ISTRIAL.
			mainMenu[9] = new menuVoice("BuyMe", delegate() { if (canvas.CANBUY && canvas.ISTRIAL) gamecanvas.BUYMENOW = true; }, "", false);
			// The full version quits at once; a trial quits only after both modes were played,
			// otherwise it enables the BuyMe component preselected with the unplayed mode and
			// resets the selection to the top.
			mainMenu[10] = new menuVoice("Quit", delegate() 
			                             {
				if(!canvas.ISTRIAL)
				{
					canvas.quitGame();
					return;
				}
				
				if(playedWithNOBUTTON && playedWithONEBUTTON)
				{
					canvas.quitGame();
					return;
				}
				
				//play the other mode
				foreach (IGameComponent component in canvas.Game.Components) 
				{
					GameComponent c = (GameComponent)component;
					
					if (c is BuyMe) 
					{
						menuIdx = 0;
						if(!playedWithNOBUTTON)
							BuyMe.select(1);
						else
							if(!playedWithONEBUTTON)
							BuyMe.select(2);
						c.Enabled = true;
					}
				}
			}, "", true); 

			
			theMenu = mainMenu;
			
			// Index 0 is Tap and index 1 is noTap; paint draws this menu as two pictures instead
			// of text. Tap sends the player to the tutorial first when TUTORIALDONE is false, and
			// startGameAfterTutorial makes userinput start the game once the tutorial ends.
			modeMenu = new menuVoice[] { new menuVoice("Tap",
				delegate()
				{
					if(!TUTORIALDONE)
					{
						show_tutorial = true;
						tutorialstep = 0;
						startGameAfterTutorial = true;
						return;
					}
					newGame(false,true,false); 
				}, "", true) ,
				new menuVoice("noTap", delegate() { newGame(false,false,false); }, "", true) };
			
			modeMenuBonusGame = new menuVoice[] { new menuVoice("Tap",
				delegate()
				{
					if(!TUTORIALDONE)
					{
						show_tutorial = true;
						tutorialstep = 0;
						startGameAfterTutorial = true;
						return;
					}
					newGame(false,true,true); 
				}, "", true) , 
				new menuVoice("noTap", delegate() { newGame(false,false,true); }, "", true) 
			};
			
			// Resume hides the menu and drops the icon before unpausing, which makes paint return
			// at once on the following frames.
			pauseMenu = new menuVoice[] {
				new menuVoice("Resume", 
				              delegate() 
			{
					TextStripe.paintAnnouncements = false;
					hide = true;
					icon = null;
					canvas.pause(false); 
				
			}, "", true) ,
				new menuVoice("Options",
				              delegate() 
				{ init(null,null,OPTIONMENUMODE, menumode); }, "", true) , 
				new menuVoice("Exit Game", 
				              delegate() { canvas.exitGame(); }, "", true) 
			};
			
			// Back reopens whatever menu opened the options; the two toggles flip one sound flag
			// each and then relabel their own entry from the state gamesounds reports.
			optionsMenu = new menuVoice[] { 
				new menuVoice("Back", 
				              delegate() { init(comingfrom,NULLMENU);	}, "", true) ,
				new menuVoice("Music ON",
				              delegate() 
			{
					// theMenu is optionsMenu when this runs, so index 1 is this entry's own label.
					gamesounds.managesounds(!gamesounds.MUSICSTATE, gamesounds.SOUNDSTATE); 
					if(gamesounds.MUSICSTATE)
					{
						theMenu[1].text = "Music ON";
						
					}else{
						
						theMenu[1].text = "Music OFF";
					}
				}, "", true) , 
				new menuVoice("Sounds ON",
				              delegate() 
				{ 
					gamesounds.managesounds(gamesounds.MUSICSTATE, !gamesounds.SOUNDSTATE);
					if(gamesounds.SOUNDSTATE)
					{
						
						theMenu[2].text = "Sounds ON";
						
					}else{
						
						theMenu[2].text = "Sounds OFF";
					}
				}, "", true) 
			};
			
			
			// Only this call passes the background images and positions; later calls pass null and
			// keep them because init assigns BACK and POSITIONS only while they are null.
			init(back, positions, MAINMENUMODE, NULLMENU);
		}
		
		/// <summary>
		/// Returns to the main menu after a game, opens the leaderboard at the last score if
		/// showLastScore accepted one, and re-enables the announcement stripes.
		/// </summary>
		public void restart(string lastgamemode)
		{
			init(null, null, MAINMENUMODE, NULLMENU);
			
			if(showLastScore_b)
			{
				leader.showLast(lastScore,Players.P[0].playerStatus.gamerTag, lastgamemode);
				show_leaderboards = true;
				leader.doIn();
				showLastScore_b = false;
			}
			
			// Casting a component that is not a TextStripe throws, and the empty catch skips it,
			// so only TextStripe components are enabled.
			foreach (IGameComponent component in canvas.Game.Components) 
			{
				GameComponent c = (GameComponent)component;
				
				try
				{
					TextStripe ts = (TextStripe)c;
					ts.Enabled = true;
				}catch(System.Exception){}
			}
		}
		
		public void pausemenu()
		{
			init(null, null, PAUSEMENUMODE, NULLMENU);
			
			TextStripe.paintAnnouncements = false;
		}
		
		private void init(int menumode, int comingfrom)
		{
			init(null, null, menumode, comingfrom);
		}
		
		/// <summary>
		/// Switches to a menu mode and resets per-menu state (selection, tutorial step, slide
		/// offset, hint offset, hide). Images, fonts' sprite and sounds are created only while
		/// their fields are null, so repeated calls reuse them.
		/// </summary>
		private void init(Image[] back, Vector2[] positions, int menumode, int comingfrom)
		{
			try{
				// Any exception from looking up the first player's pad is ignored, leaving its
				// dead zone unchanged.
				XInputHelper.GamePads[GameCanvas.P[0]].DeadZone = GamePadDeadZone.Circular;
			}catch(System.Exception){}
			
			TextStripe.paintAnnouncements = true;
			
			this.menumode = menumode;
			this.comingfrom = comingfrom;
			
			if(sym == null)
				sym = new Sprite(Image.createImage("xboxControllerSymbols_big"), 49, 50);
			
			menuFontON = font.getFont("fonts_on");
			menuFontOFF = font.getFont("fonts_off");
			smallFont = font.getFont("fonts_txt");
			
			tutorialstep = 0;
			slideup = 400;
			
			Delta= 0;
			
			if (BACK == null) this.BACK = back;
			if (POSITIONS == null) this.POSITIONS = positions;
			
			if(tapRect == null)
			{
				tapRect = Image.createImage("TapRectangle");
			}
			
			if (INSTRUCTIONS == null)
			{
				// Seven images named step0 to step6, one per tutorialstep value paintTutorial can
				// show.
				INSTRUCTIONS = new Image[7];
				
				for (int i = 0; i < INSTRUCTIONS.Length; i++)
				{
					INSTRUCTIONS[i] = Image.createImage("instructions/step"+i);
				}
			}
			
			if(mode_ONEBUTTONMODE == null)
			{
				mode_ONEBUTTONMODE = new Sprite(Image.createImage("onebuttonmode"), 281, 236);
				// Five frames of picture 0 then five of picture 1, so calling nextFrame once per
				// paint makes the selected mode picture alternate every five frames.
				mode_ONEBUTTONMODE.setFrameSequence(new int[]{0, 0, 0, 0, 0, 1,1,1,1,1});
			}
			
			if(mode_NOBUTTONMODE == null)
			{
				mode_NOBUTTONMODE = new Sprite(Image.createImage("nobuttonmode"), 281, 236);
				mode_NOBUTTONMODE.setFrameSequence(new int[]{0, 0, 0, 0, 0, 1,1,1,1,1});
			}
			
			if(icon == null)
				icon = new Sprite(Image.createImage("icon"), 90, 64);
			
			if(canvas.CANBUY && canvas.ISTRIAL)
			{
				mainMenu[9].enabled = true;
			}else{
				mainMenu[9].enabled = false;
			}
			
			// NULLMENU has no case here, so entering it leaves the previous menu array in theMenu.
			switch(menumode)
			{
				case MAINMENUMODE: theMenu = mainMenu; break;
				case PAUSEMENUMODE: theMenu = pauseMenu; break;
				case OPTIONMENUMODE: theMenu = optionsMenu; break;
				case MODEMENUMODE: theMenu = modeMenu; break;
				case MODEMENUMODEBONUSGAME: theMenu = modeMenuBonusGame; break;
			}
			
			menuIdx = 0;
			
			// The canvas's sound object is preferred; a separate one is created only when neither
			// exists.
			if (gamecanvas.gs != null) gs = gamecanvas.gs;
			
			if (gs == null) gs = new gamesounds(res + "sounds/", canvas);
			
			if (menumode == MAINMENUMODE)gs.playTheme(1);
			
			if (randNum == null) 
			{
				randNum = new java.util.Random();
				randNum.setSeed(system.currentTimeMillis());
			}
			
			hide = false;
			
		}
		
		/// <summary>
		/// Scores below 100 are ignored; an accepted score is shown by the next restart call, which
		/// uses its own gamemode argument rather than gameMode.
		/// </summary>
		public void showLastScore(int score, string gamemode)
		{
			if(score < 100) return;
			
			lastScore = score;
			gameMode = gamemode;
			
			showLastScore_b = true;
		}
		
		/// <summary>
		/// Draws one frame in layers: splash, animated background, start prompt, then (after
		/// loading) a message box or the menu and button hints, and finally any tutorial,
		/// leaderboard or awards overlay on top.
		/// </summary>
		public void paint(Graphics g, int width, int height)
		{
			if(hide) return;
			
			canvas.setContinueData(awards.awards.getData());
			
			this.width = width;
			this.height = height;
			
			if(canvas.continueGame.inited)
			{
				mainMenu[1].enabled = true;
			}else{
				mainMenu[1].enabled = false;
			}
			
			// Bonus mode has no case here; theMenu keeps the modeMenuBonusGame array that init
			// set.
			switch (menumode)
			{
				case MAINMENUMODE: theMenu = mainMenu; break;
				case PAUSEMENUMODE: theMenu = pauseMenu; break;
				case OPTIONMENUMODE: theMenu = optionsMenu; break;
				case MODEMENUMODE: theMenu = modeMenu; break;
			}
			
			g.setClip(0, 0, width, height);
			g.setColor(0xff000000);
			
			// The first frame only loads the splash image; later frames draw it centred until 3500
			// ms after construction, and the frame that finds the time passed clears startupTime
			// and draws nothing.
			if(startupTime != -1)
			{
				if(splash == null)
				{
					splash = Image.createImage("logo");
					return;
				}
				
				int x = (width - splash.getWidth()) >> 1;
				int y = (height - splash.getHeight()) >> 1;
				if(system.currentTimeMillis()-startupTime < 3500)
				{
					g.drawImage(splash,x,y, Graphics.TOP|Graphics.LEFT);
				}else{
					startupTime = -1;
				}
				
				return;
			}else{
				if(splash != null)
					splash = null;
			}
			
			g.setClip(0, 0, width, height);
			
			if (BACK != null)
			{
				for (int i = 0; i < BACK.Length; i++)
				{
					if (i == 0)
					{
						// The time modulo 1000·π divided by 1000 runs over [0, π), so the cosine
						// over 20 lies between -0.05 and 0.05; the absolute value scales the layer
						// from 1 to 1.05, and tx, ty shift it by half the growth so it grows
						// around its centre. An 800 px wide layer at 0.05 is drawn 840 wide and 20
						// px further left.
						double s = System.Math.Cos((system.currentTimeMillis() % 3141.592653589793) / 1000.0) / 20;
						
						float scale = 1 + System.Math.Abs((float)s);
						int tx = (int)((BACK[i].getWidth() * System.Math.Abs((float)s))/2);
						int ty = (int)((BACK[i].getHeight() * System.Math.Abs((float)s))/2);
						
						g.drawImage(BACK[i], (int)POSITIONS[i].X - tx, (int)POSITIONS[i].Y - ty, Graphics.TOP | Graphics.LEFT, 0, 0, Vector2.Zero, scale, 0xff);
					}else{
						if (i == 2)
						{
							// Same pulse at half speed, since the time is halved before the
							// modulo; the absolute value times 30 (up to 1.5) is passed as an
							// extra draw argument.
							double a = System.Math.Cos(((system.currentTimeMillis() / 2) % 3141.592653589793) / 1000.0) / 20;
							
							float scale = 1 + System.Math.Abs((float)a);
							int tx = (int)((BACK[i].getWidth() * System.Math.Abs((float)a))/2);
							int ty = (int)((BACK[i].getHeight() * System.Math.Abs((float)a))/2);
							
							g.drawImage(BACK[i], (int)POSITIONS[i].X - tx, (int)POSITIONS[i].Y - ty, Graphics.TOP | Graphics.LEFT, 0, System.Math.Abs((float)a) * 30, Vector2.Zero, scale, 0xff);
						}else{
							if (i == 1)
							{
								// Anchor 20 is TOP | LEFT (16 + 4) in the graphics API.
								g.drawImage(BACK[i], (int)POSITIONS[i].X, (int)POSITIONS[i].Y, 20);
							}else
								if(randNum.nextInt(10) >= 4)
								g.drawImage(BACK[i], (int)POSITIONS[i].X, (int)POSITIONS[i].Y, 20);
						}
					}
				}
			}
			
			
			g.setColor(0xffffffff);
			
			
			if (firstkeypressed)
			{
				if (movestart < 300)
				{
					movestart += 25;
					movemenu = 300;
				}
			}
			
			if (movestart < 300)
			{
				
				sym.setPosition(570,520+movestart);
				// The button symbol shows when the millisecond clock modulo 1000 is above 400, 600
				// ms out of each second.
				if (system.currentTimeMillis() % 1000 > 400) sym.paint(g);
				smallFont.drawstring(g, "TO START", 624, 528 + movestart);
				return;
			}else{
				
				// The menu waits until the main game reports loaded; input is ignored until then
				// as well.
				if(!((theNoButtonGame)canvas.mainGame).loaded) return;
				
				if (message != null)
				{
					// message.paint returns true when the box is finished, which clears it so the
					// menu is drawn again next frame.
					if (message.paint(g))
					{
						message = null;
					}
					return;
				}else{
				
					int x = 130;
					int y = 330 + movemenu;
					int t;
					
					
					if (movemenu > 0) movemenu -= 25;
					
					if ((menumode!=MODEMENUMODE) && (menumode!=MODEMENUMODEBONUSGAME))
					{
						TextStripe.paintAnnouncements = true;
						int i = 0, t1 = 0;
						// i counts every entry to match menuIdx, while t1 counts only enabled
						// ones, so disabled entries leave no gap; rows are font height / 1.4
						// apart, 40 px for a 56 px font.
						foreach (menuVoice item in theMenu)
						{
							if (item.enabled)
							{
								t = 0;
								if (i == menuIdx)
								{
									t = muovi[muovipos];
									menuFontON.drawstring(g, item.text, x + t, y + (int)((t1 * menuFontON.getHeight()) / 1.4));
								}
								else
								{
									g.setColor(0xffffffff);
									menuFontOFF.drawstring(g, item.text, x + t, y + (int)((t1 * menuFontON.getHeight()) / 1.4));
								}
								t1++;
							}
							i++;
						}
					}else{
						TextStripe.paintAnnouncements = false;
						
						g.setColor(0xaa000000);
						g.fillRect(0, 0, width, height);
						
						// Splits the free width into three equal gaps: at 1280 wide with two 281
						// px pictures, isp is 239, so the pictures start at x 239 and 759.
						int isp = (width - (mode_ONEBUTTONMODE.getWidth() + mode_NOBUTTONMODE.getWidth())) / 3;
						int imgy = (height - mode_NOBUTTONMODE.getHeight()) / 2;
						
						mode_NOBUTTONMODE.setPosition(isp, imgy);
						mode_ONEBUTTONMODE.setPosition(isp + isp + mode_ONEBUTTONMODE.getWidth(), imgy);
						
						// menuIdx 1 (noTap) animates the one-button picture and index 0 (Tap)
						// animates the no-button picture; the other picture is held on frame 0.
						if (menuIdx == 1)
						{
							mode_ONEBUTTONMODE.paint(g); mode_ONEBUTTONMODE.nextFrame();
							mode_NOBUTTONMODE.paint(g); mode_NOBUTTONMODE.setFrame(0);
						}else{
							mode_ONEBUTTONMODE.paint(g); mode_ONEBUTTONMODE.setFrame(0);
							mode_NOBUTTONMODE.paint(g); mode_NOBUTTONMODE.nextFrame();
						}
					}
					muovipos++;
					if (muovipos >= muovi.Length) muovipos = 0;
				
					g.setClip(0, 0, width, height);
					
					if(!show_awards && !show_leaderboards)
					{
					
						if (menumode == MAINMENUMODE)
						{
							// Frames 0 to 3 of the symbol sprite are drawn next to the matching
							// labels; the set depends on trial status, buying and messaging
							// support.
							if(canvas.canSendMessage && canvas.CANBUY && canvas.ISTRIAL)
								printButtons(g, new int[] { 0, 2, 3 }, new string[] { "SELECT", "BUYME", "TELL A FRIEND" }, width - 120, height - 70);
							else
								if(canvas.CANBUY && canvas.ISTRIAL)
								printButtons(g, new int[] { 0, 2 }, new string[] { "SELECT", "BUYME" }, width - 120, height - 70);
							else
								if(canvas.canSendMessage && !canvas.ISTRIAL)
								printButtons(g, new int[] { 0, 3 }, new string[] { "SELECT","TELL A FRIEND" }, width - 120, height - 70);
							else
								printButtons(g, new int[] { 0 }, new string[] { "SELECT" }, width - 120, height - 70);
						}else{
							printButtons(g, new int[] { 0, 1 }, new string[] { "SELECT", "BACK" }, width - 120, height - 70);
						}
					
					}
				}
			}
			
			// Painting the tutorial once is enough to count it as done, unless B later clears the
			// flag.
			if(show_tutorial)
			{
				TextStripe.paintAnnouncements = false;
				paintTutorial(g);	
				TUTORIALDONE = true;
			}
			
			if(show_leaderboards)
			{
				TextStripe.paintAnnouncements = true;
				
				// Each board's paint returns false when it has finished closing, which ends its
				// overlay.
				if(!leader.paint(g))
				{
					show_leaderboards = false;
				}
				
			}
			
			if(show_awards)
			{
				TextStripe.paintAnnouncements = true;
				
				if(!myawards.paint(g))
				{
					show_awards = false;
				}
				
			}
		}
		
		/// <summary>
		/// Opens the system message composer for the first player; any exception from the guide is
		/// ignored.
		/// </summary>
		private void tellAfriend()
		{
			if(!canvas.canSendMessage) return;
			
			try
			{
				Guide.ShowComposeMessage(GameCanvas.P[0],
				                         "Play with THE NO BUTTON GAME, the first XBOX360 button free game and try to beat my score. You can download it on the dash under the Xbox Live Indie Games area.",
				                         null);
			}catch(System.Exception){}
		}
		
		/// <summary>
		/// Lays out icon-and-label pairs left to right starting at X + Delta, then moves Delta by
		/// 10 px per call until the row's right end sits at X; the hints therefore slide in from
		/// the right and settle where they end at X (width - 120).
		/// </summary>
		private void printButtons(Graphics g, int[] butt, string[] txt, int X, int Y)
		{
			int startX = X;
			
			int limit = 10;
			int spacing = 30;
			
			for (int i = 0; i < butt.Length; i++)
			{
				sym.setFrame(butt[i]);
				
				sym.setPosition(X + Delta, Y - smallFont.getHeight());
				sym.paint(g);
				X += sym.getWidth() + 2;
				g.setColor(0xffffffff);
				smallFont.drawstring(g, txt[i], X + Delta, Y + ((sym.getHeight() - smallFont.getHeight()) / 2) - smallFont.getHeight());
				X += smallFont.stringWidth(txt[i]) + spacing;
			}
			
			X -= spacing;
			
			if (X + Delta > startX)
			{
				if ((startX - X) > limit)
					limit = startX - X;
				
				Delta -= limit;
			}
			if (X + Delta < startX)
			{
				
				Delta += limit;
			}
		}
		
		/// <summary>
		/// The hide check lets only the first call start a game until a menu is shown again.
		/// Starting stops the menu theme and disables the announcement stripes.
		/// </summary>
		private void newGame(bool cont, bool taptapmode, bool bonusgame)
		{
			if (hide) return;
			
			hide = true;
			icon = null;
			
			if(taptapmode)
				playedWithNOBUTTON = true;
			else
				playedWithONEBUTTON = true;
			
			isBonusGame = bonusgame;

			canvas.startNewGame(cont, taptapmode, bonusgame);
			
			if(gs!=null)
				gs.destroyTheme();
			
			foreach (IGameComponent component in canvas.Game.Components) 
			{
				GameComponent c = (GameComponent)component;
				
				try
				{
					TextStripe ts = (TextStripe)c;
					ts.Enabled = false;
				}catch(System.Exception){}
			}
		}
		
		/// <summary>
		/// Handles one input event in stages: the first FIRE press, waiting for loading, award
		/// checks, message box input, the tutorial, then menu or overlay navigation. Each stage
		/// that consumes the event returns early.
		/// </summary>
		public void userinput(int code, int gac)
		{
			// Until the first FIRE press all input is ignored; that press starts the loading
			// screen and storage loading.
			if(!firstkeypressed)
			{
				if (gac == GameCanvas.FIRE)
				{
					gs.playSoundFX(1, 0);
					firstkeypressed = true;
					
					((theNoButtonGame)canvas.mainGame).enableLoadingScreen();
					
					Storage instance = Storage.Instance;
					instance.StartLoading();
					instance.ReselectStorage();
				}
				return;
			}
			
			// Runs once after the main game reports loaded; the boards are created here, so
			// actions that use leader or myawards depend on this having run.
			if(!loaded)
			{
				if(!((theNoButtonGame)canvas.mainGame).loaded) return;
				
				//to be sure enable all textstripe components
				foreach (IGameComponent component in canvas.Game.Components) 
				{
				    GameComponent c = (GameComponent)component;
				    
				    try
				    {
				        TextStripe ts = (TextStripe)c;
						ts.Enabled = true;
				    }catch(System.Exception){}
				}
				
				myawards = new AwardBoard(canvas.Game, 7);
				leader = new LeaderBoard(canvas.Game, 15);
				
				((theNoButtonGame)canvas.mainGame).disableLoadingScreen();
				
				loaded = true;
			}
			
			// Rechecked on every input: three or more friends, all six listed awards, or OVERLORD
			// each report award 7, and the six-award set also reports award 6.
			if(leader.getTotalFriendsCount() >= 3)
			{
				awards.awards.notifyAwardAchieved(7);
			}
			
			string achieved = awards.awards.getAwardsAchieved();
			
			if(achieved != null)
			{
				if(achieved.Contains("SPRINTER") && achieved.Contains("1000STEPS") && achieved.Contains("HALFDONE") && 
					achieved.Contains("PERFECTRUN") && achieved.Contains("NOBUTTONHERO") && achieved.Contains("50K"))
				{
					awards.awards.notifyAwardAchieved(6);
					awards.awards.notifyAwardAchieved(7);
				}
				
				if(achieved.Contains("OVERLORD"))
				{
					awards.awards.notifyAwardAchieved(7);
				}
			}
			
			if(message != null)
			{
				message.userinput(gac);
				return;
			}
			

			// While the BuyMe component is enabled it owns the input and the menu ignores the
			// event.
			foreach (IGameComponent component in canvas.Game.Components)
			{
				GameComponent c = (GameComponent)component;
				
				if (c is BuyMe && c.Enabled)
				{
					return;
				}
			}
			
			if(canvas.CANBUY && canvas.ISTRIAL)
				mainMenu[9].enabled = true;
			else
				mainMenu[9].enabled = false;
			
			// The tap checks run before the FIRE check. Step 2 clears the counters and tap system
			// on every event so taps made while reading do not count; step 3 needs 8 taps of any
			// strength, step 4 needs 8 weak taps, step 5 needs 6 double taps, and step 6 needs 1.
			if (show_tutorial)
			{
				switch(tutorialstep)
				{
					case 2:
						weakTap = 0;
						strongTap = 0;
						
						XInputHelper.GamePads[GameCanvas.P[0]].resetTapSystem();
						
						break;
					case 3:
						//when arrive to 7 hits incresae the step
						if(weakTap + strongTap > 7)
						{
							weakTap=0; strongTap=0;
							
							tutorialstep ++;
							slideup=400;
							XInputHelper.GamePads[GameCanvas.P[0]].resetTapSystem();
						}
						break;
					case 4:
						if(weakTap > 7)
						{
							weakTap=0; strongTap=0;doubleTap=0;
							
							tutorialstep ++;
							slideup=400;
							XInputHelper.GamePads[GameCanvas.P[0]].resetTapSystem();
						}
						break;
					case 5:
						if(doubleTap > 5)
						{
							weakTap=0; strongTap=0;doubleTap=0;
							
							slideup=400;
							tutorialstep ++;
							XInputHelper.GamePads[GameCanvas.P[0]].resetTapSystem();
						}
						break;
					case 6:
						if(doubleTap > 0)
						{
							weakTap=0; strongTap=0;doubleTap=0;
							
							slideup=400;
							tutorialstep ++;
							XInputHelper.GamePads[GameCanvas.P[0]].resetTapSystem();
						}
						break;
				}
				
				// FIRE advances any step as well, so an event that also satisfies that step's tap
				// check advances two steps.
				if (gac == GameCanvas.FIRE)
				{
					tutorialstep++;
					slideup=400;
				}
				
				if (gac == GameCanvas.KEY_B)
				{
					gs.playSoundFX(0, 0);
					show_tutorial = false;
					slideup = 400;
					tutorialstep = 0;
					
					// Clearing the flag makes Tap mode send the player through the tutorial again.
					TUTORIALDONE = false;
				}
				
				// Past the last step the tutorial closes; if it was entered from a Tap mode entry
				// the game starts in tap mode, as a bonus game when the menu was the bonus mode
				// menu.
				if (tutorialstep > 6)
				{
					weakTap=0; strongTap=0;
					
					show_tutorial = false;
					tutorialstep = 0;
					slideup = 400;
					
					XInputHelper.GamePads[GameCanvas.P[0]].resetTapSystem();
					
					if(startGameAfterTutorial)
					{
						startGameAfterTutorial = false;
						
						newGame(false,true,menumode == MODEMENUMODEBONUSGAME); 
					}
				}
				
				pauseAfterTutorial = 25; 
				return;
				
			}else{
				// Outside the tutorial, taps are tracked so a pending single tap is dropped after
				// the double-tap window, and a double tap cancels it.
				if(GameCanvas.P.Count == 0)
					return;
				
				int tap = XInputHelper.GamePads[GameCanvas.P[0]].getTap();
				bool dbltap = XInputHelper.GamePads[GameCanvas.P[0]].isDoubleTap();
				
				if(dbltap)
				{
					singleTap = false;
					tap = 0;
				}
				
				if(singleTap && system.currentTimeMillis() - lastSingleTap > XInputHelper.GamePads[GameCanvas.P[0]].DOUBLETAPSENSIVITY + 50)
				{
					singleTap = false;
					lastSingleTap = system.currentTimeMillis();
					XInputHelper.GamePads[GameCanvas.P[0]].resetTapSystem();
				}
				
				if(tap > 0)
				{
					singleTap = true;
					lastSingleTap = system.currentTimeMillis();
				}

				if(pauseAfterTutorial >= 0)
				{
					pauseAfterTutorial--; 
					return;
				}
			}
			
			// FIRE runs the selected entry's action; only the leaderboard overlay blocks it.
			if (!show_leaderboards)
			{
				
				if(gac == GameCanvas.FIRE)
				{
					gs.playSoundFX(0, 0);
					XInputHelper.GamePads[GameCanvas.P[0]].resetTapSystem();
					theMenu[menuIdx].action();	
					
				}
			}
			
			if(!show_leaderboards && !show_awards)
			{
				// B in a submenu reopens comingfrom. From the pause menu comingfrom is NULLMENU,
				// so menumode becomes NULLMENU, and a further B then hides the menu and unpauses.
				if (menumode != MAINMENUMODE && menumode != NULLMENU && gac == GameCanvas.KEY_B)
				{
					init(null, null, comingfrom, NULLMENU);
					gs.playSoundFX(0, 0);
				}
				
				if (menumode == NULLMENU && gac == GameCanvas.KEY_B)
				{
					hide = true;
					icon = null;
					
					canvas.pause(false);
					TextStripe.paintAnnouncements = false;
					
					gs.playSoundFX(0, 0);
				}
				
				// The mode menu has two pictures side by side, so LEFT selects index 0 and RIGHT
				// selects index 1.
				if (menumode == MODEMENUMODE || menumode == MODEMENUMODEBONUSGAME)
				{
					if (gac == GameCanvas.LEFT && menuIdx > 0)
					{
						XInputHelper.GamePads[GameCanvas.P[0]].resetTapSystem();
						gs.playSoundFX(1, 0);
						menuIdx = 0;
					}
				}
				else
				{
					if (gac == GameCanvas.UP && menuIdx > 0)
					{
						XInputHelper.GamePads[GameCanvas.P[0]].resetTapSystem();
						gs.playSoundFX(1, 0);
						menuIdx--;
						
						//skip the disabled menu options
						while(menuIdx>0 && !theMenu[menuIdx].enabled)
						{
							menuIdx--;
						}
					}
				}
				if (menumode == MODEMENUMODE || menumode == MODEMENUMODEBONUSGAME)
				{
					if (gac == GameCanvas.RIGHT && menuIdx < theMenu.Length)
					{
						gs.playSoundFX(1, 0);XInputHelper.GamePads[GameCanvas.P[0]].resetTapSystem();
						menuIdx = 1;
					}
				}
				else
				{
					if (gac == GameCanvas.DOWN)
					{
						if (menuIdx < theMenu.Length)
						{
							gs.playSoundFX(1, 0);
							 XInputHelper.GamePads[GameCanvas.P[0]].resetTapSystem();
							
							menuIdx++;
							
							// Skips disabled entries and wraps to the top past the end: in the
							// full version, DOWN from Credits (8) skips BuyMe (9) and lands on
							// Quit (10).
							while(menuIdx < theMenu.Length && !theMenu[menuIdx].enabled)
							{
								menuIdx++;
							}
						}
						if (menuIdx > theMenu.Length - 1)
							menuIdx = 0;
					}
				}
				
				if (menumode == MAINMENUMODE)
				{
					if (gac == GameCanvas.KEY_X)
					{
						gamecanvas.BUYMENOW = true;
					}
					
					if (gac == GameCanvas.KEY_Y)
					{
						tellAfriend();
					}
				}
			}else{
				
				
				if(gac == GameCanvas.UP)
				{
					
					gs.playSoundFX(1, 0);
					XInputHelper.GamePads[GameCanvas.P[0]].resetTapSystem();
					leader.moveUP();
				}else
					if(gac == GameCanvas.DOWN)
				{
					
					gs.playSoundFX(1, 0);
					XInputHelper.GamePads[GameCanvas.P[0]].resetTapSystem();
					leader.moveDown();
				}else
					if(gac == GameCanvas.KEY_Y)
				{
					
					gs.playSoundFX(1, 0);
					XInputHelper.GamePads[GameCanvas.P[0]].resetTapSystem();
					leader.toggleView();
				}else
					if(gac == GameCanvas.KEY_X)
				{
					
					gs.playSoundFX(1, 0);
					XInputHelper.GamePads[GameCanvas.P[0]].resetTapSystem();
					leader.toggleFilterByFriends();
				}
				
				if(gac == GameCanvas.KEY_B)
				{
					gs.playSoundFX(0, 0);
					leader.doOut();
					myawards.doOut();
				}
				
			}
			// Keeps menuIdx inside the current array after a menu switch or a step past the end.
			if (menuIdx > theMenu.Length - 1)
				menuIdx = 0;
			
		}
		
		
		/// <summary>
		/// Draws the tutorial over a dimmed screen: the current step's image sliding up, its text,
		/// and for steps 3 to 5 a tap-strength bar. It also reads the controller once per frame to
		/// feed the counters userinput checks.
		/// </summary>
		private void paintTutorial(Graphics g)
		{
			int tap = XInputHelper.GamePads[GameCanvas.P[0]].getTap();
			
			g.setColor(0xCC000000);
			g.fillRect(0, 0, width, height);
			
			
			g.setColor(0xffffffff);
			menuFontON.drawstring(g, "HOW TO PLAY WITH TAPS (NO BUTTON MODE)",160, 100);
			
			if(INSTRUCTIONS[tutorialstep]!=null)
			{
				g.drawImage(INSTRUCTIONS[tutorialstep], (width-INSTRUCTIONS[tutorialstep].getWidth()) / 2, (height - 80) - INSTRUCTIONS[tutorialstep].getHeight() + slideup, 20);
				if(slideup>0)
				{
					slideup -= 10;
				}
			}
			
				smallFont.setSpacing(-1);
				switch (tutorialstep)
				{
					case 0:
						smallFont.drawstring(g, "PREPARATION:",110, 190); 
						smallFont.drawstring(g, "To play you'll need a plane surface, a box and", 110, 230);
						smallFont.drawstring(g, "a standard XBOX360 wireless controller signed on your profile.", 110, 270);
						smallFont.drawstring(g, "If you own these press A otherwise press B to leave.", 110, 310);
						break;
					case 1:
						smallFont.drawstring(g, "STEP 1:",110, 190); 
						smallFont.drawstring(g, "Get a box. Card box, wood, plastic or metal doesn't matter.", 110, 230);
						smallFont.drawstring(g, "Your XBOX360 package would be a perfect choice.", 110, 270);
						smallFont.drawstring(g, "When ready press A.", 110, 310);
						break;
					case 2:
						smallFont.drawstring(g, "STEP 2:", 110, 190); 
						smallFont.drawstring(g, "Place the box in front of you", 110, 230);
						smallFont.drawstring(g, "and the wireless XBOX360 controller on the box.", 110, 270);
						smallFont.drawstring(g, "When done press A.", 110, 310);
						break;
					case 3:
						smallFont.drawstring(g, "STEP 3:", 110, 190); 
						smallFont.drawstring(g, "Tap with your fingers on the box,", 110, 230);
						smallFont.drawstring(g, "if done correctly you should view the bar on the screen moving accordingly.", 110, 270);
						smallFont.drawstring(g, "If not choose another box and retry now.", 110, 310);
						break;
					case 4:
						smallFont.drawstring(g, "STEP 4:",110, 190); 
						smallFont.drawstring(g, "Let's learn now some basis.",110, 230); 
						smallFont.drawstring(g, "Do some weak Taps, the bar should stay within the green area.",110, 270); 
						break;
					case 5:
						smallFont.drawstring(g, "STEP 5:",110, 190); 
						smallFont.drawstring(g, "Now do some double Taps, It's like the double click on a PC mouse.", 110, 230);
						smallFont.drawstring(g, "Tap on the box twice as fast as you can.", 110, 270);
						break;
					case 6:
						smallFont.drawstring(g, "DONE!", 110, 190);
						smallFont.drawstring(g, "To PAUSE during a game push down the controller.", 110, 230);
						smallFont.drawstring(g, "In game: Single Taps to jump over obstacles, tap again for higher jumps.", 110, 270);
						smallFont.drawstring(g, "Double Tap now to leave this tutorial.", 110, 310);
						break;
				}
			
			// getTap returns 1 for a weak tap and 2 for a strong one.
			if (tap == 1)
			{
				weakTap++;
			}else{
				if (tap == 2)
				{
					strongTap++;
				}
			}
			
			if (XInputHelper.GamePads[GameCanvas.P[0]].isDoubleTap())
			{
				doubleTap++;
			}
			
			// A tap sets the level to its strength, which then decays by 0.1 per frame; the bar is
			// 70 px per unit, capped at 200. A strong tap gives a 140 px yellow bar that turns
			// green after about 8 frames, and only a level above 2.5 shows red.
			if (tap > 0)
				accumulateTap = tap;
			else
				if (accumulateTap > 0) accumulateTap -= 0.1f;
			
			int vtap = (int)(70 * accumulateTap);
			
			if (vtap > 200) vtap = 200;
			
			if (tutorialstep >= 3 && tutorialstep < 6)
			{
				//determine the color for the tap
				if (accumulateTap <= 1.2f)
					g.setColor(0xff00ff00);
				else
					if (accumulateTap <= 2.5)
					g.setColor(0xffffff00);
				else
					g.setColor(0xffff0000);
				
				g.fillRect(900, 600 - vtap, 50, vtap);
				
				g.setColor(0xffffffff);
				g.drawImage(tapRect, 900, 600 - tapRect.getHeight(), 20);
			}
			
		}
		
		/// <summary>
		/// Uses fixed 200 px margins, so at 1280x720 the box is 880 by 320.
		/// </summary>
		public void showMessageBox(string txt)
		{
			message = new messagebox(txt, 200, 200, width - 400, height - 400, 5, 5, smallFont, mbstyle); 
		}
	}
}
