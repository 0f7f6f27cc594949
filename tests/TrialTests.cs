using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Sasquatch.helpers.awards;
using THISGAME;
using Xunit;

/// <summary>
/// The trial through the real game, with the stand-in unpaid: the buy entry, the buy prompts on
/// the way, the trial limits, the quit rule with the cross-sell panel, and the save on exit.
/// Distances past 5000 come from the game's continue record (awards.setData, as a finished level
/// stores it), then the runner sprints the rest.
/// </summary>
public class TrialTests : IDisposable
{
    /// <summary>The A that ends a game stays in the canvas's static key state: not for the next game.</summary>
    public void Dispose()
    {
        gamecanvas.resetKeybuff();
    }

    /// <summary>The HUD as {tenths of a second left, distance}, or null when not drawn.</summary>
    static int[] Hud()
    {
        int[] h = OneButtonTests.Hud();
        return h == null ? null : new int[] { (h[1] * 60 + h[2]) * 10 + h[3], h[4] };
    }

    /// <summary>
    /// Taps A until the screen shows the text; asserts the HUD time never went up and returns
    /// the last distance shown.
    /// </summary>
    static int SprintUntil(GameDriver d, string text)
    {
        Stopwatch w = Stopwatch.StartNew();
        int time = Hud()[0], distance = Hud()[1];
        while (!GameDriver.Screen.Contains(text))
        {
            Assert.True(w.ElapsedMilliseconds < 30000, "No " + text + "\nScreen: " + GameDriver.Screen);
            d.Hold(new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, Buttons.A), 4);
            for (int i = 0; i < 4 && !GameDriver.Screen.Contains(text); i++)
                d.Frames(1);
            Assert.True(Hud() == null || Hud()[0] <= time, "time went up\nScreen: " + GameDriver.Screen);
            if (Hud() != null)
            {
                time = Hud()[0];
                distance = Hud()[1];
            }
        }
        return distance;
    }

    /// <summary>Continues a ONE BUTTON run from a continue record "level;distance;seconds;mode".</summary>
    internal static void Continue(GameDriver d, string record)
    {
        awards.setData(record);
        d.WaitFor(2000, "Continue");
        d.Press(Buttons.DPadDown);
        d.Press(Buttons.A);
        d.WaitFor(10000, "tage ");
        d.Press(Buttons.A);
        PastCountdown(d);
    }

    static void PastCountdown(GameDriver d)
    {
        OneButtonTests.Until(d, 10000, () => gamecanvas.StarteR_STATUS == gamecanvas.StarteR_GO, "GO");
        OneButtonTests.Until(d, 3000, () => gamecanvas.StarteR_STATUS == gamecanvas.StarteR_DISABLED, "the end of GO");
    }

    static void Select(GameDriver d, string entry)
    {
        for (int i = 0; i < 12 && !GameDriver.Screen.Contains("<fonts_on> " + entry); i++)
            d.Press(Buttons.DPadDown);
        d.Press(Buttons.A);
    }

    /// <summary>Runs the action and returns what the stand-in wrote meanwhile (its Guide calls).</summary>
    static string Output(Action a)
    {
        TextWriter old = Console.Out;
        StringWriter w = new StringWriter();
        Console.SetOut(w);
        try { a(); }
        finally { Console.SetOut(old); }
        return w.ToString();
    }

    /// <summary>Start Game, a mode (ONE BUTTON to the right; NO BUTTON through its tutorial), then Exit Game.</summary>
    static void PlayAndExit(GameDriver d, bool noButton)
    {
        Select(d, "Start Game");
        d.WaitFor(3000, "BACK");
        if (noButton)
        {
            d.Press(Buttons.A);
            for (int i = 0; i < 7; i++)
                d.Press(Buttons.A);
            d.WaitFor(30000, "TAP to close this window");
            d.Hold(new GamePadState(new Vector2(0, -0.35f), new Vector2(0, -0.35f), 0, 0), 3);
        }
        else
        {
            d.Press(Buttons.DPadRight);
            d.Press(Buttons.A);
            d.WaitFor(10000, "tage 1: Easy one.");
            d.Press(Buttons.A);
        }
        d.WaitFor(15000, "STAGE 1 - LEVEL 1");
        ExitGame(d);
    }

    /// <summary>START, then Exit Game from the pause menu, back to the main menu.</summary>
    static void ExitGame(GameDriver d)
    {
        d.Press(Buttons.Start);
        d.WaitFor(3000, "Exit Game");
        Select(d, "Exit Game");
        d.WaitFor(5000, "Start Game", "Quit");
    }

    [Fact]
    public void TheMainMenuOffersBuyMeAndItOrXOpensTheMarketplaceLeavingTheTrial()
    {
        using (GameDriver d = new GameDriver())
        {
            d.ToMainMenu();
            d.WaitFor(2000, "BuyMe", "SELECT | BUYME");
            Assert.Contains("Guide: marketplace for player One", Output(() => d.Press(Buttons.X)));
            Assert.Contains("Guide: marketplace for player One", Output(() => Select(d, "BuyMe")));
            d.Frames(10);
            Assert.True(Guide.IsTrialMode);
            Assert.Contains("<fonts_on> BuyMe", GameDriver.Screen);
        }
    }

    [Fact]
    public void TheBuyPromptsOpenOncePastEachDistanceAndPauseUntilResumed()
    {
        using (GameDriver d = new GameDriver())
        {
            d.ToMainMenu();
            foreach (int at in new int[] { 5100, 8100, 11100 })
            {
                Continue(d, "0;" + (at - 30) + ";0;False;DUMMY");
                SprintUntil(d, "A: BUY NOW   B: BACK");
                d.WaitFor(1000, "Resume", "Exit Game", "A: BUY NOW   B: BACK");
                d.Press(Buttons.B);
                d.Frames(30);
                Assert.DoesNotContain("BUY NOW", GameDriver.Screen);
                Assert.Contains("Resume", GameDriver.Screen);
                d.Press(Buttons.A);
                OneButtonTests.Until(d, 2000, () => Hud() != null, "play again");

                // The HUD comes back where the prompt stopped the game: just past its distance.
                int[] h = Hud();
                Assert.InRange(h[1], at + 1, at + 60);

                // On past the prompt's window: it does not open again.
                while (h[1] < at + 60)
                {
                    d.Press(Buttons.A);
                    Assert.DoesNotContain("BUY NOW", GameDriver.Screen);
                    Assert.True(h[0] > 0, "time out before " + (at + 60));
                    h = Hud() ?? h;
                }
                ExitGame(d);
            }
        }
    }

    [Fact]
    public void FromLevelThreeTheTrialKeepsTheTimeAndPast5200StarsSayBuyMe()
    {
        using (GameDriver d = new GameDriver())
        {
            d.ToMainMenu();
            // Level 3 from 5180 with 30 s left over: no level time is read, the leftover is kept
            // without its bonus banner.
            awards.setData("2;5180;30;False;DUMMY");
            d.WaitFor(2000, "Continue");
            d.Press(Buttons.DPadDown);
            d.Press(Buttons.A);
            d.WaitFor(10000, "tage 3");
            Assert.Equal(new int[] { 300, 5190 }, Hud());
            d.Press(Buttons.A);
            d.WaitFor(3000, "STAGE 3 - LEVEL 3", "BUY TO GET TIME BONUS");
            Assert.DoesNotContain("sec bonus", GameDriver.Screen);
            PastCountdown(d);

            // The star past 5200 gives no time.
            Assert.True(SprintUntil(d, "BUY ME!") > 5200);
        }
    }

    [Fact]
    public void QuitProposesTheModeNotPlayedThenEndsThroughTheCrossSell()
    {
        using (GameDriver d = new GameDriver())
        {
            d.ToMainMenu();
            foreach (bool noButton in new bool[] { false, true })
            {
                Select(d, "Quit");
                d.WaitFor(2000, "B: BACK");
                Assert.DoesNotContain("BUY NOW", GameDriver.Screen);
                d.Press(Buttons.B);
                d.Frames(10);
                Assert.DoesNotContain("B: BACK", GameDriver.Screen);
                Assert.False(d.Game.ExitRequested);
                PlayAndExit(d, noButton);
            }
            Select(d, "Quit");
            d.WaitFor(2000, "PRESS A TO EXIT");
            Assert.False(d.Game.ExitRequested);
            d.Press(Buttons.A);
            Assert.True(d.Game.ExitRequested);
            Assert.True(Guide.IsTrialMode);
        }
    }

    [Fact]
    public void PaidQuitEndsAtOnceThroughTheCrossSellAndStorageSaves()
    {
        Guide.trialMode = false;
        try
        {
            using (GameDriver d = new GameDriver())
            {
                d.ToMainMenu();
                Assert.DoesNotContain("BuyMe", GameDriver.Screen);
                string save = Path.Combine(d.SaveDir, "Highscores2", "save.txt");
                Assert.False(File.Exists(save));
                Select(d, "Quit");
                d.WaitFor(2000, "PRESS A TO EXIT");
                d.Press(Buttons.A);
                Assert.True(d.Game.ExitRequested);
                Assert.True(File.Exists(save));
            }
        }
        finally
        {
            Guide.trialMode = true;
        }
    }
}
