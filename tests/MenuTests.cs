using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using com.RP.custom.media;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using Sasquatch.helpers.Highscores2;
using THISGAME;
using Xunit;
using awards = Sasquatch.helpers.awards.awards;

/// <summary>
/// The menu jobs through the real game: options, help and credits, continue, bonus game, tell a
/// friend and the text stripe.
/// </summary>
public class MenuTests
{
    const string Stripe = "<fonts_scorrevole>";

    /// <summary>DOWN until the entry is the highlighted one, then A.</summary>
    static void Select(GameDriver d, string entry)
    {
        for (int i = 0; i < 12 && !GameDriver.Screen.Contains("<fonts_on> " + entry + " |"); i++)
            d.Press(Buttons.DPadDown);
        d.WaitFor(1000, "<fonts_on> " + entry + " |");
        d.Press(Buttons.A);
    }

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
            gamesounds.managesounds(true, true);
        }
    }
}
