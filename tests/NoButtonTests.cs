using System.Diagnostics;
using System.Reflection;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Sasquatch.helpers.Highscores2;
using Xunit;

/// <summary>
/// NO BUTTON mode through the real game, taps set as thumbstick jolts and the push-down as both
/// triggers: the tutorial, a level from the place-your-pad countdown to the scoreboard, and
/// pause and resume.
/// </summary>
public class NoButtonTests
{
    const float WEAK = 0.35f, STRONG = 0.85f;
    static readonly Regex PLACE = new Regex(@"<fonts_big_o(?:n|ff)> (\d+)( \||$)");

    /// <summary>A knock of the box: the sticks jolt for one frame; then ms from the knock pass.</summary>
    static void Tap(GameDriver d, float jolt, int ms)
    {
        Stopwatch w = Stopwatch.StartNew();
        d.Hold(new GamePadState(new Vector2(0, -jolt), new Vector2(0, -jolt), 0, 0), 1);
        while (w.ElapsedMilliseconds < ms)
            d.Frames(1);
    }

    static void Taps(GameDriver d, float jolt, int n, int ms)
    {
        for (int i = 0; i < n; i++)
            Tap(d, jolt, ms);
    }

    internal static void PushDown(GameDriver d)
    {
        d.Hold(new GamePadState(Vector2.Zero, Vector2.Zero, 1, 1), 4);
        d.Frames(4);
    }

    static bool Countdown { get { return PLACE.IsMatch(GameDriver.Screen); } }

    static void TutorialDone(bool done)
    {
        typeof(com.RP.gui.mainmenu).GetField("TUTORIALDONE", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, done);
    }

    /// <summary>Start Game, Tap: the tutorial first, unless done.</summary>
    static void StartTap(GameDriver d, bool tutorialDone)
    {
        TutorialDone(tutorialDone);
        d.ToMainMenu();
        d.Press(Buttons.A);
        d.WaitFor(3000, "BACK");
        d.Press(Buttons.A);
    }

    /// <summary>The place-your-pad countdown over the welcome box, to its end.</summary>
    static void PastPlaceYourPad(GameDriver d)
    {
        StartTap(d, true);
        d.WaitFor(10000, "tage 1: Easy one.");
        Assert.True(Countdown, GameDriver.Screen);
        OneButtonTests.Until(d, 14000, () => !Countdown, "the end of the countdown");
    }

    [Fact]
    public void TheTutorialCountsTapsAndDoubleTapsStepByStepThenTheTapGameStarts()
    {
        using (GameDriver d = new GameDriver())
        {
            StartTap(d, false);
            d.WaitFor(3000, "PREPARATION:");
            d.Press(Buttons.A);
            d.WaitFor(3000, "STEP 1:");
            d.Press(Buttons.A);
            d.WaitFor(3000, "STEP 2:");
            d.Press(Buttons.A);
            d.WaitFor(3000, "STEP 3:");

            // Taps 250 ms apart, so pairs of them are double taps as well.
            Taps(d, STRONG, 7, 250);
            Assert.Contains("STEP 3:", GameDriver.Screen);
            Tap(d, STRONG, 250);
            d.WaitFor(2000, "STEP 4:");
            Taps(d, WEAK, 8, 250);
            d.WaitFor(2000, "STEP 5:");

            // The double taps of steps 3 and 4 count for nothing here: six new ones are needed.
            Taps(d, WEAK, 10, 150);
            d.Frames(30);
            Assert.Contains("STEP 5:", GameDriver.Screen);
            Taps(d, WEAK, 2, 150);
            d.WaitFor(2000, "DONE!");
            Taps(d, WEAK, 2, 150);

            // Chosen before a game, the tutorial hands on to the tap game.
            d.WaitFor(10000, "TAP to close this window");
            Assert.True(Countdown, GameDriver.Screen);
            Assert.DoesNotContain("DONE!", GameDriver.Screen);
        }
    }

    [Fact]
    public void ATapGameRunsFromThePlaceYourPadCountdownToTheNoButtonScoreboard()
    {
        using (GameDriver d = new GameDriver())
        {
            PastPlaceYourPad(d);
            d.Frames(60);
            // 45 s as in ONE BUTTON mode and 30 s more, and the clock waits for GO.
            Assert.Equal(new int[] { 0, 1, 15, 0 }, OneButtonTests.Hud()[..4]);

            Tap(d, WEAK, 200);
            d.WaitFor(3000, "STAGE 1 - LEVEL 1");
            Assert.Equal(new int[] { 1, 15, 0 }, OneButtonTests.Hud()[1..4]);
            OneButtonTests.PastCountdown(d);

            // Taps sprint, then jump, in pairs double jump, to the finish.
            bool hero = false;
            Stopwatch w = Stopwatch.StartNew();
            while (!GameDriver.Screen.Contains("time bonus: "))
            {
                Assert.True(w.ElapsedMilliseconds < 90000, "No finish\nScreen: " + GameDriver.Screen);
                Tap(d, WEAK, 200);
                hero |= GameDriver.Screen.Contains("NO BUTTON HERO");
            }
            OneButtonTests.Until(d, 9000, () => hero |= GameDriver.Screen.Contains("NO BUTTON HERO"), "the award");

            // On the next level a tap closes the box, and pushing the pad down pauses.
            d.WaitFor(15000, "tage 2: A long long run.");
            Tap(d, WEAK, 200);
            d.WaitFor(3000, "STAGE 2 - LEVEL 2");
            int score = OneButtonTests.Hud()[4];
            PushDown(d);
            d.WaitFor(2000, "Resume", "Exit Game");
            d.Press(Buttons.DPadDown);
            d.Press(Buttons.DPadDown);
            d.Press(Buttons.A);
            d.WaitFor(3000, "Start Game", "SCOREBOARD: N0 BUTTON", "1. | Player One | " + score);
            Assert.Equal(score, Storage.Instance.GetHighscores("N0 BUTTON")[0].Score);
        }
    }

    [Fact]
    public void ResumeInTapModeShowsThePlaceYourPadCountdownWithTheClockStoppedBeforePlayGoesOn()
    {
        using (GameDriver d = new GameDriver())
        {
            PastPlaceYourPad(d);
            Tap(d, WEAK, 200);
            OneButtonTests.PastCountdown(d);
            Taps(d, WEAK, 10, 200);
            OneButtonTests.Until(d, 10000, () => OneButtonTests.Hud() != null && OneButtonTests.Hud()[0] == 0, "the runner to stop");

            PushDown(d);
            d.WaitFor(2000, "Resume", "Options", "Exit Game");
            d.Frames(60);
            d.Press(Buttons.A);
            OneButtonTests.Until(d, 2000, () => Countdown, "the place-your-pad countdown");
            int[] paused = OneButtonTests.Hud();
            OneButtonTests.Until(d, 14000, () => !Countdown, "the end of the countdown");
            int[] resumed = OneButtonTests.Hud();
            d.Frames(60);
            int[] after = OneButtonTests.Hud();

            Assert.DoesNotContain("Resume", GameDriver.Screen);
            Assert.Equal(paused[..4], resumed[..4]);
            int msPaused = (paused[1] * 60 + paused[2]) * 1000 + paused[3] * 100;
            int msAfter = (after[1] * 60 + after[2]) * 1000 + after[3] * 100;
            Assert.InRange(msPaused - msAfter, 500, 3000);
        }
    }
}
