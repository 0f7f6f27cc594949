using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using javax.microedition.lcdui.game;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Sasquatch.fx;
using Sasquatch.helpers;
using Sasquatch.helpers.awards;
using Sasquatch.helpers.Highscores2;
using Sasquatch.helpers.input;
using THISGAME;
using Xunit;

/// <summary>
/// What the game does when something goes wrong around it: a frame that throws, a game that
/// cannot start, player one signing out and in, storage refused or never answering; and the
/// bloom blend of the rewind.
/// </summary>
public class ResilienceTests
{
    static readonly GamePadState Released = new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0);

    /// <summary>
    /// As in a process of its own: no pad has joined yet and no earlier game hears sign-ins.
    /// </summary>
    static void FreshProcess()
    {
        GameCanvas.P.Clear();
        Players.P.Clear();
        foreach (string e in new string[] { "SignedIn", "SignedOut" })
            typeof(SignedInGamer).GetField(e, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
    }

    /// <summary>A component whose first update throws.</summary>
    class Faulty : GameComponent
    {
        bool thrown;

        public Faulty(Game game) : base(game) { }

        public override void Update(GameTime gameTime)
        {
            if (!thrown)
            {
                thrown = true;
                throw new InvalidOperationException("faulty component");
            }
        }
    }

    /// <summary>
    /// Player one signs out and in at the start prompt, before any pad has joined, which is no
    /// failure; then a frame throws.
    /// </summary>
    static GameDriver CrashAtStart()
    {
        FreshProcess();
        GameDriver d = new GameDriver();
        d.WaitFor(10000, "TO START");
        SignedInGamer.QueueSignOut(PlayerIndex.One);
        SignedInGamer.QueueSignIn(PlayerIndex.One);
        d.Frames(10);
        Assert.DoesNotContain("CODE: 0x005F", GameDriver.Screen);
        d.Game.Components.Add(new Faulty(d.Game));
        d.WaitFor(3000, "CODE: 0x005F", "ERROR: faulty component", "DETAILS: ", "at ResilienceTests.Faulty.Update",
            "Try to press START to continue the game or press BACK to leave it now.");
        return d;
    }

    [Fact]
    public void AFrameThatThrowsShowsTheCrashScreenWhereStartGoesOnAndBackExits()
    {
        using (GameDriver d = CrashAtStart())
        {
            d.Frames(30);
            Assert.Contains("CODE: 0x005F", GameDriver.Screen);
            d.Press(Buttons.Start);
            d.WaitFor(3000, "TO START");
            d.Press(Buttons.A);
            d.WaitFor(30000, "Start Game", "Quit");
        }
        using (GameDriver d = CrashAtStart())
        {
            d.Press(Buttons.Back);
            Assert.True(d.Game.ExitRequested);
        }
    }

    [Fact]
    public void WhenTheGameCannotRunExceptionGameShowsWhyUntilBack()
    {
        // An install without the audio engine's settings file: the game fails in Initialize.
        string xgs = Path.Combine(AppContext.BaseDirectory, "Content", "Audio", "b4e.xgs");
        File.Move(xgs, xgs + ".away");
        GamePad.TerminalInput = false;
        GamePad.SetState(PlayerIndex.One, Released);
        Thread main = new Thread(() => typeof(theNoButtonGame).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] })) { IsBackground = true };
        try
        {
            main.Start();
            Stopwatch w = Stopwatch.StartNew();
            while (!(GameDriver.Screen.Contains("The game stopped on an error. Press BACK to exit.") && GameDriver.Screen.Contains("FileNotFoundException")))
            {
                Assert.True(w.ElapsedMilliseconds < 15000, "No error shown\nScreen: " + GameDriver.Screen);
                Thread.Sleep(50);
            }
            Assert.Contains("b4e.xgs", GameDriver.Screen);
            Assert.False(main.Join(1000));
            GamePad.SetState(PlayerIndex.One, new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, Buttons.Back));
            Assert.True(main.Join(5000));
        }
        finally
        {
            File.Move(xgs + ".away", xgs);
            GamePad.SetState(PlayerIndex.One, new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, Buttons.Back));
            main.Join(5000);
            GamePad.ClearState(PlayerIndex.One);
        }
    }

    [Fact]
    public void SigningOutStartsOverAndSigningInAfterALoadSelectsStorageAgainAndResetsAwards()
    {
        FreshProcess();
        using (GameDriver d = new GameDriver())
        {
            d.ToMainMenu();
            SignedInGamer.QueueSignOut(PlayerIndex.One);
            d.WaitFor(10000, "TO START");
            Assert.DoesNotContain("Start Game", GameDriver.Screen);
            Assert.False(Storage.Instance.HasLoaded);
            d.Press(Buttons.A);
            d.WaitFor(30000, "Start Game", "Quit");

            // A score saved meanwhile shows that storage is read again; the award shown goes.
            File.AppendAllText(Path.Combine(d.SaveDir, "Highscores2", "save.txt"), "H\tPlayer Two\t777\tONE BUTTON\t0\n");
            awards.notifyAwardAchieved(0);
            d.WaitFor(3000, "A PERFECT START");
            SignedInGamer.QueueSignIn(PlayerIndex.One);
            d.Frames(10);
            Assert.DoesNotContain("A PERFECT START", GameDriver.Screen);
            Assert.Contains(Storage.Instance.GetHighscores("ONE BUTTON"), h => h.Gamertag == "Player Two" && h.Score == 777);
        }
    }

    [Fact]
    public void WhenNoStorageIsSelectedTheGameSaysProgressIsNotSavedAndPlaysOn()
    {
        Environment.SetEnvironmentVariable("XNA_STORAGE_DEVICE", "none");
        try
        {
            using (GameDriver d = new GameDriver())
            {
                d.WaitFor(10000, "TO START");
                d.Press(Buttons.A);
                d.WaitFor(30000, "You choosed to not select any save storage, your progress will be not save.");
                d.Press(Buttons.A);
                d.WaitFor(5000, "Start Game");
                d.Press(Buttons.A);
                d.WaitFor(3000, "BACK");
                d.Press(Buttons.DPadRight);
                d.Press(Buttons.A);
                d.WaitFor(10000, "tage 1: Easy one.");
                Assert.False(Storage.Instance.HasLoaded);
                Assert.False(Directory.Exists(d.SaveDir));
            }
        }
        finally
        {
            Environment.SetEnvironmentVariable("XNA_STORAGE_DEVICE", null);
        }
    }

    [Fact]
    public void TheLoadingScreenShowsWhileStorageLoadsAndGivesUpAfter25Seconds()
    {
        using (GameDriver d = new GameDriver())
        {
            d.WaitFor(10000, "TO START");
            // The storage device selector never answers.
            Storage.Instance.Enabled = false;
            d.Press(Buttons.A);
            Stopwatch w = Stopwatch.StartNew();
            d.WaitFor(3000, "<loading> LOADING");
            d.WaitFor(40000, "Start Game", "Quit");
            Assert.InRange(w.ElapsedMilliseconds, 24000, 40000);
            Assert.False(Storage.Instance.HasLoaded);
        }
    }

    [Fact]
    public void TheRewindBlendsIntoTheRewindBloomAndBack()
    {
        using (GameDriver d = new GameDriver())
        {
            BloomComponent bloom = d.Game.Components.OfType<BloomComponent>().Single();
            OneButtonTests.StartOneButton(d);
            OneButtonTests.PastCountdown(d);
            // As in OneButtonTests: no more taps after the sprint, and the sphere ahead is a crash.
            OneButtonTests.SprintTo(d, 345, null);
            Assert.Same(BloomSettings.PresetSettings[11], bloom.Settings);
            Blend(d, bloom, 11, 12);
            Blend(d, bloom, 12, 11);
        }
    }

    /// <summary>Once the game turns to preset to, bloom passes through mixes of the two for the 600 ms the game asks.</summary>
    static void Blend(GameDriver d, BloomComponent bloom, int from, int to)
    {
        OneButtonTests.Until(d, 15000, () => GameConstants.BLOOMSETTING == to, "preset " + to);
        float a = BloomSettings.PresetSettings[from].BloomIntensity, b = BloomSettings.PresetSettings[to].BloomIntensity;
        bool mixed = false;
        Stopwatch w = Stopwatch.StartNew();
        OneButtonTests.Until(d, 3000, () =>
        {
            float v = bloom.Settings.BloomIntensity;
            mixed |= v > Math.Min(a, b) && v < Math.Max(a, b);
            return bloom.Settings == BloomSettings.PresetSettings[to];
        }, "the end of the blend to " + to);
        Assert.True(mixed);
        Assert.InRange(w.ElapsedMilliseconds, 450, 3000);
    }
}
