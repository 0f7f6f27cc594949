/*
 * Drives the real game end to end through GameDriver. Each test starts a game with pad one under
 * test control, passes the title screen to the main menu, moves with D-pad and button presses, and
 * checks the text the game drew, where a highlighted entry reads "<fonts_on> entry |". Sound is
 * checked through the latest Cue of each name, awards through the static awards class and scores
 * through Storage.Instance. The continue test runs two games over one save folder it owns, so the
 * second reads what the first saved. The OneButtonTests helpers start a one-button level, run it
 * and read its HUD.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using com.RP.custom.media;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Sasquatch.helpers.Highscores2;
using Xunit;
using awards = Sasquatch.helpers.awards.awards;

/// <summary>
/// The menu jobs through the real game: options, help and credits, continue, bonus game, tell a
/// friend and the text stripe.
/// </summary>
public class MenuTests
{
    /// <summary>
    /// This font tag marks the scrolling text stripe in the drawn text; the tests check both that
    /// it is shown and that it is absent.
    /// </summary>
    const string Stripe = "<fonts_scorrevole>";

    /// <summary>DOWN until the entry is the highlighted one, then A.</summary>
    static void Select(GameDriver d, string entry)
    {
        for (int i = 0; i < 12 && !GameDriver.Screen.Contains("<fonts_on> " + entry + " |"); i++)
            d.Press(Buttons.DPadDown);
        d.WaitFor(1000, "<fonts_on> " + entry + " |");
        d.Press(Buttons.A);
    }

    /// <summary>
    /// Locks Cue.Latest itself while reading the named cue, so the read is serialised with any
    /// other code that takes the same lock.
    /// </summary>
    static Cue Latest(string name)
    {
        lock (Cue.Latest)
            return Cue.Latest[name];
    }

    [Fact]
    public void OptionsSwitchMusicAndSoundsAndBackReturnsToTheMenu()
    {
        try
        {
            using (GameDriver d = new GameDriver())
            {
                d.ToMainMenu();
                Select(d, "Options");
                d.WaitFor(2000, "Back", "Music ON", "Sounds ON");
                // The same cue object is checked after each toggle, so Music OFF must pause this
                // cue, not stop or replace it.
                Cue theme = Latest("theme1");
                Assert.True(theme.IsPlaying && !theme.IsPaused);

                d.Press(Buttons.DPadDown);
                d.Press(Buttons.A);
                d.WaitFor(1000, "Music OFF");
                Assert.True(theme.IsPaused);

                d.Press(Buttons.DPadDown);
                d.Press(Buttons.A);
                d.WaitFor(1000, "Sounds OFF");
                // No click is played any more: the last cue of the move and select sounds stays.
                Cue move = Latest("sfx1"), select = Latest("sfx0");
                d.Press(Buttons.DPadUp);
                d.Press(Buttons.A);
                d.WaitFor(1000, "Music ON", "Sounds OFF");
                Assert.True(theme.IsPlaying && !theme.IsPaused);
                Assert.Same(move, Latest("sfx1"));
                Assert.Same(select, Latest("sfx0"));
                Assert.False(move.IsPlaying || select.IsPlaying);

                d.Press(Buttons.B);
                d.WaitFor(2000, "Start Game", "Quit");
            }
        }
        finally
        {
            // managesounds is called on the class, so its setting outlives the game. It runs in
            // finally so that a failed assertion does not leave sound switched off for later
            // tests.
            gamesounds.managesounds(true, true);
        }
    }
    [Fact]
    public void HelpAndCreditsBoxesGrowInStayOnUpDownAndShrinkOutOnA()
    {
        using (GameDriver d = new GameDriver())
        {
            d.ToMainMenu();
            Select(d, "What I need to play?");
            // The menu goes at once; the text shows only once the box has grown.
            d.WaitFor(1000, Stripe);
            Assert.DoesNotContain("Start Game", GameDriver.Screen);
            d.WaitFor(2000, "HE NO BUTTON GAME", "WARNING: not all the controllers");
            // UP and DOWN on the single page leave the box and its text in place.
            d.Press(Buttons.DPadDown);
            d.Press(Buttons.DPadUp);
            Assert.Contains("WARNING: not all the controllers", GameDriver.Screen);

            // A on the last (only) page closes it: it shrinks without text, then the menu is back.
            d.Press(Buttons.A);
            // Checked straight after the press, while the box is still shrinking.
            Assert.DoesNotContain("WARNING", GameDriver.Screen);
            d.WaitFor(2000, "<fonts_on> What I need to play? |");

            Select(d, "Credits");
            d.WaitFor(2000, "ODE: MARK DELLER", "OUNDTRACK: OWEN TRAVIS");
            d.Press(Buttons.A);
            d.WaitFor(2000, "<fonts_on> Credits |");
        }
    }

    [Fact]
    public void YOnTheMainMenuOpensTheComposeMessageGuide()
    {
        TextWriter console = Console.Out;
        StringWriter output = new StringWriter();
        try
        {
            using (GameDriver d = new GameDriver())
            {
                d.ToMainMenu();
                d.WaitFor(2000, "TELL A FRIEND");
                // Output is captured only from just before Y, so the text can come only from that
                // press or from the disposal that follows. The assertion runs after the game is
                // gone.
                Console.SetOut(output);
                d.Press(Buttons.Y);
            }
        }
        finally
        {
            // Restores the console even when the game throws.
            Console.SetOut(console);
        }
        Assert.Contains("Guide: message from player One: Play with THE NO BUTTON GAME", output.ToString());
    }

    [Fact]
    public void TheTextStripeScrollsUnderTheMenuAndHidesInTutorialModeMenuAndPlay()
    {
        using (GameDriver d = new GameDriver())
        {
            d.ToMainMenu();
            d.WaitFor(3000, "Start Game", Stripe + " The No Button Game v1.1");
            // The first announcement scrolls out, the next one comes in.
            d.WaitFor(20000, "Start Game", Stripe + " Playing NO BUTTON MODE");

            Select(d, "Tutorial");
            d.WaitFor(2000, "PREPARATION:");
            Assert.DoesNotContain(Stripe, GameDriver.Screen);
            d.Press(Buttons.B);
            d.WaitFor(2000, "Start Game", Stripe);

            // Select only steps DOWN from wherever the highlight is, so one UP is pressed first.
            d.Press(Buttons.DPadUp);
            Select(d, "Start Game");
            d.WaitFor(2000, "SELECT | BACK");
            Assert.DoesNotContain(Stripe, GameDriver.Screen);
            // Plain A on this screen leads to the tutorial first, as the last test shows. RIGHT
            // then A goes straight to the stage intro.
            d.Press(Buttons.DPadRight);
            d.Press(Buttons.A);
            d.WaitFor(10000, "tage 1: Easy one.");
            Assert.DoesNotContain(Stripe, GameDriver.Screen);
            d.Press(Buttons.A);
            d.WaitFor(3000, "STAGE 1 - LEVEL 1");
            // The stripe stays hidden through the game-type screen, the stage intro and the level
            // itself.
            Assert.DoesNotContain(Stripe, GameDriver.Screen);
        }
    }
    [Fact]
    public void AFinishedLevelIsStoredAndContinueResumesItAlsoAfterARestart()
    {
        // The test owns this folder, because GameDriver deletes only folders it made and both
        // games below must share it.
        string dir = Path.Combine(Path.GetTempPath(), "nbg-" + Guid.NewGuid().ToString("N"));
        try
        {
            int[] next;
            using (GameDriver d = new GameDriver(dir))
            {
                OneButtonTests.StartOneButton(d);
                OneButtonTests.PastCountdown(d);
                OneButtonTests.SprintTo(d, 360, null);
                Stopwatch w = Stopwatch.StartNew();
                // A is pressed in steps of eight frames (four held, four released) until the level
                // end shows the time bonus, failing after 60 s.
                while (!GameDriver.Screen.Contains("time bonus: "))
                {
                    Assert.True(w.ElapsedMilliseconds < 60000, "No finish\nScreen: " + GameDriver.Screen);
                    d.Press(Buttons.A);
                }
                d.WaitFor(15000, "tage 2: A long long run.");
                next = OneButtonTests.Hud();
                // The continue data must start with 1 and have False as its fourth field. Its
                // second and third fields are compared with the HUD of the next stage.
                Match m = Regex.Match(awards.getData(), @"^1;(\d+);(\d+);False;");
                Assert.True(m.Success, awards.getData());
                // The HUD adds the distance of the start cell, 10.
                Assert.Equal(next[4], 10 + int.Parse(m.Groups[1].Value));
                // For example, data 1;350;45;False;... expects 360 for next[4] and a time whose
                // next[1] * 60 + next[2] is 105, such as 1 and 45.
                Assert.Equal(next[1] * 60 + next[2], 60 + int.Parse(m.Groups[2].Value));

                d.Press(Buttons.A);
                d.WaitFor(3000, "STAGE 2 - LEVEL 2");
                // START opens the pause menu, and two DOWN presses then A pick Exit Game. That
                // returns to the main menu, which now offers Continue.
                d.Press(Buttons.Start);
                d.WaitFor(1000, "Exit Game");
                d.Press(Buttons.DPadDown);
                d.Press(Buttons.DPadDown);
                d.Press(Buttons.A);
                d.WaitFor(3000, "Start Game", "Continue");
            }

            // Closing saved it; the next start offers Continue, which resumes stage 2 as it began.
            using (GameDriver d = new GameDriver(dir))
            {
                d.ToMainMenu();
                Select(d, "Continue");
                d.WaitFor(10000, "tage 2: A long long run.");
                // The record keeps whole seconds.
                int[] h = OneButtonTests.Hud();
                Assert.Equal(new int[] { next[1], next[2], next[4] }, new int[] { h[1], h[2], h[4] });
            }
        }
        finally
        {
            // The shared folder is removed here; an IOException while deleting it is ignored.
            try { Directory.Delete(dir, true); } catch (IOException) { }
        }
    }
    [Fact]
    public void BonusGameOpensWhenUnlockedAndPostsTheTimeUnderBonusGame()
    {
        using (GameDriver d = new GameDriver())
        {
            d.ToMainMenu();
            // While the bonus game is locked, choosing it shows a message that A dismisses,
            // leaving the highlight on Bonus Game.
            Select(d, "Bonus Game");
            d.WaitFor(2000, "Unlock all the awards");
            d.Press(Buttons.A);
            d.WaitFor(2000, "<fonts_on> Bonus Game |");

            // OVERLORD unlocks it on the next input.
            awards.notifyAwardAchieved(6);
            d.Press(Buttons.DPadUp);
            Select(d, "Bonus Game");
            d.WaitFor(2000, "SELECT | BACK");
            // The unlock also records BONUSGAME among the achieved awards.
            Assert.Contains("BONUSGAME", awards.getAwardsAchieved());
            d.Press(Buttons.DPadRight);
            d.Press(Buttons.A);
            d.WaitFor(10000, "onus Game: A speed run.");
            d.Press(Buttons.A);
            d.WaitFor(3000, "BONUS STAGE");
            OneButtonTests.PastCountdown(d);

            Stopwatch w = Stopwatch.StartNew();
            // Same finish loop as the continue test, with up to 90 s allowed.
            while (!GameDriver.Screen.Contains("YOUR TIME"))
            {
                Assert.True(w.ElapsedMilliseconds < 90000, "No finish\nScreen: " + GameDriver.Screen);
                d.Press(Buttons.A);
            }
            d.Frames(10);
            // The time is read from the drawn line: "YOUR TIME | <fonts_big_off> 12.345" gives
            // 12.345.
            double time = double.Parse(Regex.Match(GameDriver.Screen, @"YOUR TIME \| <fonts_big_off> ([\d.]+)").Groups[1].Value);
            d.WaitFor(15000, "Start Game");
            // The stored score is minus the time in milliseconds, so 12.345 s gives -12345. It is
            // first because the fresh save folder holds no other bonus score.
            Assert.Equal(-(int)Math.Round(time * 1000), Storage.Instance.GetHighscores("BONUS GAME")[0].Score);
        }
    }
    [Fact]
    public void TheTutorialBeforeAFirstNoButtonBonusGameStartsTheBonusStage()
    {
        using (GameDriver d = new GameDriver())
        {
            d.ToMainMenu();
            // The bonus game is unlocked before it is chosen, so no locked message appears.
            // Because GameDriver clears the tutorial flag, plain A on the game-type screen goes to
            // the tutorial first.
            awards.notifyAwardAchieved(6);
            Select(d, "Bonus Game");
            d.WaitFor(2000, "SELECT | BACK");
            d.Press(Buttons.A);
            d.WaitFor(2000, "PREPARATION:");
            // Up to 12 A presses step through the tutorial pages while HOW TO PLAY is shown.
            // Leaving the tutorial must then open the bonus stage intro.
            for (int i = 0; i < 12 && GameDriver.Screen.Contains("HOW TO PLAY"); i++)
                d.Press(Buttons.A);
            d.WaitFor(15000, "onus Game: A speed run.");
        }
    }
}
