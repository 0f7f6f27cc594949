using System;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Xna.Framework.Input;
using Sasquatch.helpers;
using Sasquatch.helpers.Highscores2;
using THISGAME;
using Xunit;

/// <summary>
/// ONE BUTTON mode through the real game: a level from the countdown to the finish, the false
/// start, the time out, the pause menu and the fly part of stage 4.
/// </summary>
public class OneButtonTests
{
    static readonly Regex HUD = new Regex(@"<led_numbers_r> (\d+) \| <led_numbers> (\d\d) \| (\d\d) \| (\d) \| (\d{7})");

    /// <summary>The HUD as {speed, minutes, seconds, tenths, distance}, or null when not drawn.</summary>
    internal static int[] Hud()
    {
        Match m = HUD.Match(GameDriver.Screen);
        if (!m.Success)
            return null;
        return new int[] { int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value), int.Parse(m.Groups[3].Value),
                           int.Parse(m.Groups[4].Value), int.Parse(m.Groups[5].Value) };
    }

    internal static void Until(GameDriver d, int ms, Func<bool> reached, string what)
    {
        Stopwatch w = Stopwatch.StartNew();
        while (!reached())
        {
            Assert.True(w.ElapsedMilliseconds < ms, "Not reached in " + ms + " ms: " + what + "\nScreen: " + GameDriver.Screen);
            d.Frames(1);
        }
    }

    /// <summary>Main menu, Start Game, RIGHT to ONE BUTTON, A, and the welcome box closed.</summary>
    internal static void StartOneButton(GameDriver d)
    {
        d.ToMainMenu();
        d.Press(Buttons.A);
        d.WaitFor(3000, "BACK");
        d.Press(Buttons.DPadRight);
        d.Press(Buttons.A);
        d.WaitFor(10000, "tage 1: Easy one.");
        d.Press(Buttons.A);
        d.WaitFor(3000, "STAGE 1 - LEVEL 1");
    }

    internal static void PastCountdown(GameDriver d)
    {
        Until(d, 8000, () => gamecanvas.StarteR_STATUS == gamecanvas.StarteR_GO, "GO");
        Until(d, 3000, () => gamecanvas.StarteR_STATUS == gamecanvas.StarteR_DISABLED, "the end of GO");
    }

    /// <summary>Taps A until the HUD distance reaches the given one; returns the top speed shown.</summary>
    internal static int SprintTo(GameDriver d, int distance, Action<string> seen)
    {
        int top = 0;
        Stopwatch w = Stopwatch.StartNew();
        int[] h = Hud();
        while (h == null || h[4] < distance)
        {
            Assert.True(w.ElapsedMilliseconds < 30000, "Distance " + distance + " not reached\nScreen: " + GameDriver.Screen);
            d.Press(Buttons.A);
            if (seen != null)
                seen(GameDriver.Screen);
            h = Hud() ?? h;
            if (h != null)
                top = Math.Max(top, h[0]);
        }
        return top;
    }

    [Fact]
    public void ALevelRunsFromCountdownThroughCrashAndRewindToTheFinishAndTheNextLevel()
    {
        using (GameDriver d = new GameDriver())
        {
            StartOneButton(d);
            Assert.Equal(new int[] { 0, 0, 45, 0 }, Hud().Take(4).ToArray());
            PastCountdown(d);

            // Tapping sprints up to the accelerate lane's end at x 3500, past the star at x 2000.
            bool star = false;
            int top = SprintTo(d, 345, s => star |= s.Contains("+15 sec"));
            Assert.True(top >= 30, "top speed " + top);
            Assert.True(star);

            // No more taps: no jump, so the sphere at x 3900 is a crash, and the run rewinds.
            int crashedAt = 0;
            Until(d, 10000, () => { crashedAt = Hud() != null ? Hud()[4] : crashedAt; return GameConstants.BLOOMSETTING == 12; }, "the rewind");
            Until(d, 15000, () => GameConstants.BLOOMSETTING == 11 && Hud() != null, "the end of the rewind");
            Assert.True(Hud()[4] < crashedAt, "rewound to " + Hud()[4] + " from " + crashedAt);

            // Sprint again, then every tap is a jump (a double jump in the air) over the obstacles.
            SprintTo(d, 360, null);
            Stopwatch w = Stopwatch.StartNew();
            while (!GameDriver.Screen.Contains("time bonus: "))
            {
                Assert.True(w.ElapsedMilliseconds < 60000, "No finish\nScreen: " + GameDriver.Screen);
                d.Press(Buttons.A);
            }
            Match bonus = Regex.Match(GameDriver.Screen, @"time bonus: (\d+) sec");
            int left = int.Parse(bonus.Groups[1].Value);
            Assert.Contains("total distance run: ", GameDriver.Screen);

            // After the wait, stage 2 (Map1..Map3) starts with 60 s plus the time left over.
            d.WaitFor(12000, "tage 2: A long long run.");
            int[] h = Hud();
            Assert.Equal((60 + left) / 60, h[1]);
            Assert.Equal((60 + left) % 60, h[2]);
            d.Press(Buttons.A);
            d.WaitFor(3000, "STAGE 2 - LEVEL 2", "+" + left + " sec bonus");
        }
    }

    [Fact]
    public void ATapDuringSetIsAFalseStartAndTheSameLevelRestarts()
    {
        using (GameDriver d = new GameDriver())
        {
            StartOneButton(d);
            Until(d, 5000, () => gamecanvas.StarteR_STATUS == gamecanvas.StarteR_SET, "SET");
            d.Press(Buttons.A);
            d.WaitFor(1000, "FALSE START");

            // Three seconds later level 1 loads again, with its welcome box and its full 45 s.
            d.WaitFor(6000, "tage 1: Easy one.");
            Assert.Equal(new int[] { 0, 0, 45, 0, 10 }, Hud());
            d.Press(Buttons.A);
            d.WaitFor(3000, "STAGE 1 - LEVEL 1");
            Assert.DoesNotContain("FALSE START", GameDriver.Screen);
        }
    }

    [Fact]
    public void WhenTheTimeRunsOutTheScoreIsPostedAndTheScoreboardOpensOnIt()
    {
        using (GameDriver d = new GameDriver())
        {
            StartOneButton(d);
            PastCountdown(d);
            // A short sprint that stops past x 1000 and before the star, then the 45 s run out.
            SprintTo(d, 50, null);
            d.WaitFor(60000, "TIME OUT...");
            d.Frames(60);
            int score = int.Parse(Regex.Match(GameDriver.Screen, @"total distance run: (\d+)").Groups[1].Value);
            Assert.InRange(score, 100, 199);

            d.WaitFor(15000, "Start Game", "SCOREBOARD: ONE BUTTON", "1. | Player One | " + score);
            Assert.Equal(score, Storage.Instance.GetHighscores("ONE BUTTON")[0].Score);
        }
    }

    [Fact]
    public void PauseStopsTheClockResumeGoesOnAndExitGamePostsTheScore()
    {
        using (GameDriver d = new GameDriver())
        {
            StartOneButton(d);
            PastCountdown(d);
            SprintTo(d, 50, null);
            Until(d, 10000, () => Hud() != null && Hud()[0] == 0, "the runner to stop");
            int[] before = Hud();
            Assert.InRange(before[4], 100, 199);

            d.Press(Buttons.Start);
            d.WaitFor(1000, "Resume", "Options", "Exit Game");
            d.Frames(120);
            d.Press(Buttons.A);
            Until(d, 1000, () => Hud() != null, "the HUD");
            int[] after = Hud();
            int msBefore = (before[1] * 60 + before[2]) * 1000 + before[3] * 100;
            int msAfter = (after[1] * 60 + after[2]) * 1000 + after[3] * 100;
            Assert.InRange(msBefore - msAfter, 0, 700);
            Assert.InRange(after[4] - before[4], 0, 5);

            int score = after[4];
            d.Press(Buttons.Start);
            d.WaitFor(1000, "Exit Game");
            d.Press(Buttons.DPadDown);
            d.Press(Buttons.DPadDown);
            d.Press(Buttons.A);
            d.WaitFor(3000, "Start Game", "SCOREBOARD: ONE BUTTON");
            Assert.Contains("1. | Player One | " + score, GameDriver.Screen);
            Assert.Equal(score, Storage.Instance.GetHighscores("ONE BUTTON")[0].Score);
        }
    }

    [Fact]
    public void APauseDuringTheCountdownRunsItAgainAfterResumeAndGoStartsTheClock()
    {
        using (GameDriver d = new GameDriver())
        {
            StartOneButton(d);
            Until(d, 3000, () => gamecanvas.StarteR_STATUS == gamecanvas.StarteR_READY, "READY");
            d.Frames(30);
            d.Press(Buttons.Start);
            d.WaitFor(1000, "Resume", "Exit Game");
            d.Frames(540);
            d.Press(Buttons.A);
            Until(d, 8000, () => gamecanvas.StarteR_STATUS == gamecanvas.StarteR_GO, "GO after Resume");
            int[] go = Hud();
            Assert.InRange((go[1] * 60 + go[2]) * 10 + go[3], 445, 450);
            SprintTo(d, 50, null);
        }
    }

    [Fact]
    public void SteadyTapsInStageFoursFlyPartHitTheCeilingAndRewind()
    {
        using (GameDriver d = new GameDriver())
        {
            d.ToMainMenu();
            TrialTests.Continue(d, "3;2000;120;False;DUMMY");
            // Every tap while flying (x 3700 to 4800, distance 2370 to 2480) climbs.
            int top = 0;
            Until(d, 30000, () =>
            {
                d.Press(Buttons.A);
                int[] h = Hud();
                top = Math.Max(top, h != null ? h[4] : 0);
                return GameConstants.BLOOMSETTING == 12;
            }, "a rewind in the fly part");
            Assert.InRange(top, 2370, 2480);
        }
    }
}
