/*
 * Runs the real game through GameDriver, pressing pad buttons and stepping frames, then checks the
 * drawn screen text for the scoreboard, awards, network events and the debug log. Restart exits a
 * game and starts a second one on a copy of its storage folder, so that the second game reads what
 * the first saved. Tap jolts both sticks, and DebugLog holds BACK with both shoulders until the
 * log lines appear and then lets go. The player-one pad state set here is shared with the game.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using THISGAME;
using Xunit;
using awards = Sasquatch.helpers.awards.awards;

/// <summary>
/// Scores and awards through the real game: the scoreboard, award notifications and board,
/// score sharing over the LIVE stand-in and the debug event log.
/// </summary>
public class ScoresAwardsTests
{
    /// <summary>
    /// Every button up and both sticks centred; DebugLog sets this to let go of the log
    /// combination.
    /// </summary>
    static readonly GamePadState Released = new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0);

    /// <summary>Exits the game (it saves), and starts it again on a copy of its storage folder.</summary>
    static GameDriver Restart(GameDriver d)
    {
        // Exit comes before the copy so that the copied files hold what the game saves on exit.
        d.Game.Exit();
        string copy = d.SaveDir + "-again";
        foreach (string f in Directory.GetFiles(d.SaveDir, "*", SearchOption.AllDirectories))
        {
            // Rebuilds the same relative path under the copy: for example, SaveDir "/s" and file
            // "/s/Highscores2/save.txt" give "/s-again/Highscores2/save.txt".
            string to = copy + f.Substring(d.SaveDir.Length);
            Directory.CreateDirectory(Path.GetDirectoryName(to));
            File.Copy(f, to);
        }
        d.Dispose();
        // The new driver runs on the copied folder, so any score or award it shows must have come
        // from storage.
        GameDriver again = new GameDriver(copy);
        again.ToMainMenu();
        return again;
    }

    /// <summary>A tap on the box: a strong jolt of both sticks for a few frames.</summary>
    static void Tap(GameDriver d)
    {
        // Both sticks pushed to -0.85 on y for 3 frames, then 12 idle frames, so that each call is
        // one separate jolt.
        Vector2 jolt = new Vector2(0, -0.85f);
        d.Hold(new GamePadState(jolt, jolt, 0, 0), 3);
        d.Frames(12);
    }

    static void DebugLog(GameDriver d, params string[] lines)
    {
        // The log shows only while this combination is held, so WaitFor must find every line
        // before the release below.
        GamePad.SetState(PlayerIndex.One, new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, Buttons.Back, Buttons.LeftShoulder, Buttons.RightShoulder));
        d.WaitFor(3000, lines);
        GamePad.SetState(PlayerIndex.One, Released);
    }

    [Fact]
    public void ATapModeScoreOpensTheScoreboardOnItsListAndIsStillListedAfterARestart()
    {
        GameDriver d = new GameDriver();
        // The tutorial offered before the first tap-mode game is another job's.
        typeof(com.RP.gui.mainmenu).GetField("TUTORIALDONE", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, true);
        try
        {
            d.ToMainMenu();
            d.Press(Buttons.A);
            d.WaitFor(3000, "BACK");
            d.Press(Buttons.A);
            d.WaitFor(20000, "TAP to close this window");
            Tap(d);
            d.WaitFor(15000, "STAGE 1 - LEVEL 1");
            OneButtonTests.PastCountdown(d);
            // Each check taps once and then reads the HUD, whose fifth value is the distance,
            // until it reaches 120.
            OneButtonTests.Until(d, 40000, () => { Tap(d); int[] h = OneButtonTests.Hud(); return h != null && h[4] >= 120; }, "distance 120");
            NoButtonTests.PushDown(d);
            d.WaitFor(3000, "Exit Game");
            d.Press(Buttons.DPadDown);
            d.Press(Buttons.DPadDown);
            d.Press(Buttons.A);
            // Leaving the game goes back to the main menu with the scoreboard already open on the
            // list of the mode just played.
            d.WaitFor(5000, "Start Game", "SCOREBOARD: N0 BUTTON", "1. | Player One | ");
            // Keeps the digits of the first row so the restarted game can be checked for the same
            // score.
            string score = Regex.Match(GameDriver.Screen, @"1\. \| Player One \| (\d+)").Groups[1].Value;

            d = Restart(d);
            d.Press(Buttons.DPadDown);
            d.Press(Buttons.DPadDown);
            d.Press(Buttons.A);
            // After a restart the board opens on ONE BUTTON, which has no score; Y moves to the N0
            // BUTTON list, X to its friends view, and B closes the board.
            d.WaitFor(3000, "SCOREBOARD: ONE BUTTON", "NO SCORES YET");
            d.Press(Buttons.Y);
            d.WaitFor(3000, "SCOREBOARD: N0 BUTTON", "1. | Player One | " + score);
            d.Press(Buttons.X);
            d.WaitFor(3000, "SCOREBOARD: N0 BUTTON - FRIENDS", "1. | Player One | " + score);
            d.Press(Buttons.B);
            d.Frames(30);
            Assert.DoesNotContain("SCOREBOARD", GameDriver.Screen);
        }
        finally
        {
            d.Dispose();
        }
    }

    [Fact]
    public void AwardsAreNotifiedWhenEarnedListedOnTheBoardAndKeptAcrossARestart()
    {
        GameDriver d = new GameDriver();
        try
        {
            OneButtonTests.StartOneButton(d);
            OneButtonTests.Until(d, 8000, () => gamecanvas.StarteR_STATUS == gamecanvas.StarteR_GO, "GO");
            // A tap during GO is a perfect start; sprint, then a double jump before each obstacle
            // of level 1 (x 3900, 4500, 5100) finishes it with no crash.
            d.Press(Buttons.A);
            // Counts the double jumps done; they fire at HUD distances 375, 435 and 495, which is
            // 375 plus 60 for each one already done.
            int next = 0;
            bool start = false;
            OneButtonTests.Until(d, 40000, () =>
            {
                // ORed in so that the notification counts if it is seen on any frame of the run.
                start |= GameDriver.Screen.Contains("<pericles> A PERFECT START | sprint in less than an half second");
                int[] h = OneButtonTests.Hud();
                // Below 345 every check taps, which is the sprint.
                if (h != null && h[4] < 345)
                    d.Press(Buttons.A);
                else if (h != null && next < 3 && h[4] >= 375 + 60 * next)
                {
                    d.Press(Buttons.A);
                    // Six frames between the two presses make the second one a jump in the air.
                    d.Frames(6);
                    d.Press(Buttons.A);
                    next++;
                }
                else
                    d.Frames(1);
                // The time bonus text marks the end of the level.
                return GameDriver.Screen.Contains("time bonus: ");
            }, "the finish");
            Assert.True(start);
            d.WaitFor(10000, "<pericles> A PERFECT RUN | a level completed with no errors");

            d = Restart(d);
            d.Press(Buttons.DPadDown);
            d.Press(Buttons.DPadDown);
            d.Press(Buttons.DPadDown);
            d.Press(Buttons.A);
            // Only the two awards earned in the run are on the board, and they were read back
            // after the restart.
            d.WaitFor(3000, "AWARDS 2/8", "A PERFECT START", "THE 50K CLUB", "BONUS GAME");
            d.Press(Buttons.B);

            // The other four of the first six (distances 1000, 15000 and 50000, and a tap-mode
            // level) are earned here; the menu's next input adds the last two.
            foreach (int i in new int[] { 1, 2, 4, 5 })
                awards.notifyAwardAchieved(i);
            // These frames let the four notifications show before the A press that brings the last
            // two.
            d.Frames(30);
            d.Press(Buttons.A);
            d.WaitFor(3000, "AWARDS 8/8");
        }
        finally
        {
            d.Dispose();
        }
    }

    [Fact]
    public void AfterStorageLoadsTheNetworkHostsASessionAndItsEventsReachTheGame()
    {
        using (GameDriver d = new GameDriver())
        {
            d.ToMainMenu();
            // The lines show the order of events: storage loads, the connection is retried, then a
            // session is made and player one joins.
            DebugLog(d, "LoadComplete", "Retrying Connection", "Session Established: Player One", "GamerJoined: Player One");
            SignedInGamer.SignOut(PlayerIndex.One);
            try
            {
                d.Frames(10);
                DebugLog(d, "GamerLeft: Player One", "Session Disconnected");
            }
            finally
            {
                // Player one is signed back in even when the log check fails, so the pad is signed
                // in again for what runs next.
                SignedInGamer.SignIn(PlayerIndex.One);
            }
        }
    }

    [Fact]
    public void BackWithBothShouldersShowsTheEventLogWhileHeld()
    {
        using (GameDriver d = new GameDriver())
        {
            OneButtonTests.StartOneButton(d);
            d.Press(Buttons.Start);
            d.WaitFor(3000, "Exit Game");
            d.Press(Buttons.DPadDown);
            d.Press(Buttons.DPadDown);
            d.Press(Buttons.A);
            d.WaitFor(5000, "Start Game");
            // Before the combination is held, the event log is not drawn.
            Assert.DoesNotContain("LoadComplete", GameDriver.Screen);
            DebugLog(d, "HighscoresChanged | LoadComplete", "NewHighscoreFound False Player One 10 ONE BUTTON 1 1 | HighscoresChanged");
            d.Frames(5);
            Assert.DoesNotContain("LoadComplete", GameDriver.Screen);
        }
    }
}
