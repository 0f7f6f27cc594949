using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Sasquatch.helpers;
using THISGAME;
using Xunit;

// The game, the framework and the stand-in keep process-wide state: no test runs beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Runs the real game frame by frame in real time, with pad one driven by the test and a temp
/// storage folder, and reads what the game drew.
/// </summary>
public sealed class GameDriver : IDisposable
{
    public readonly theNoButtonGame Game;
    public readonly string SaveDir;
    readonly bool ownSaveDir;

    public GameDriver(string saveDir = null)
    {
        ownSaveDir = saveDir == null;
        SaveDir = saveDir ?? Path.Combine(Path.GetTempPath(), "nbg-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("XNA_SAVE_DIR", SaveDir);
        GamePad.TerminalInput = false;
        GamePad.SetState(PlayerIndex.One, new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0));
        // What Program.Main sets before the game is built.
        GameConstants.IsFullScreen = false;
        GameConstants.BackBufferW = GameConstants.ScreenW = 1280;
        GameConstants.BackBufferH = GameConstants.ScreenH = 720;
        GameConstants.ScreenScaleX = GameConstants.ScreenScaleY = 1f;
        GameConstants.FPS = 60;
        // A box left open and the tutorial seen by an earlier game are static in the menu.
        typeof(com.RP.gui.mainmenu).GetField("message", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        typeof(com.RP.gui.mainmenu).GetField("TUTORIALDONE", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
        Game = new theNoButtonGame();
        Game.StartForTests();
    }

    public static string Screen { get { return SpriteBatch.LastFrameText ?? ""; } }

    public void Frames(int n)
    {
        for (int i = 0; i < n && !Game.ExitRequested; i++)
        {
            Game.Tick();
            Thread.Sleep(16);
        }
    }

    /// <summary>Runs frames until the drawn text holds all the given strings.</summary>
    public void WaitFor(int ms, params string[] texts)
    {
        Stopwatch w = Stopwatch.StartNew();
        while (w.ElapsedMilliseconds < ms)
        {
            Frames(1);
            if (Array.TrueForAll(texts, t => Screen.Contains(t)))
                return;
        }
        Assert.Fail("Not shown in " + ms + " ms: " + string.Join(", ", texts) + "\nScreen: " + Screen);
    }

    public void Hold(GamePadState state, int frames)
    {
        GamePad.SetState(PlayerIndex.One, state);
        Frames(frames);
        GamePad.SetState(PlayerIndex.One, new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0));
    }

    public void Press(params Buttons[] buttons)
    {
        Hold(new GamePadState(Vector2.Zero, Vector2.Zero, 0, 0, buttons), 4);
        Frames(4);
    }

    /// <summary>Through the logo and the first A (storage loads) to the main menu.</summary>
    public void ToMainMenu()
    {
        WaitFor(10000, "TO START");
        Press(Buttons.A);
        WaitFor(30000, "Start Game", "Quit");
    }

    public void Dispose()
    {
        Game.Exit();
        Game.disableLoadingScreen();
        Game.Dispose();
        GamePad.ClearState(PlayerIndex.One);
        Environment.SetEnvironmentVariable("XNA_SAVE_DIR", null);
        // A folder the test passed in is the test's to delete (a second game may read it).
        if (ownSaveDir)
            try { Directory.Delete(SaveDir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
    }
}
