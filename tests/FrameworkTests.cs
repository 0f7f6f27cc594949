/*
 * Tests the storage helper, the awards registry and bloom preset blending directly, without
 * running the game loop. Each test gets a fresh instance. Its constructor points XNA_SAVE_DIR at a
 * new temp folder, clears XNA_STORAGE_DEVICE and resets awards, and its Dispose clears both
 * variables and deletes the folder, so save files and awards from one test do not carry into the
 * next. The storage tests select a device through ReselectStorage and let Update finish the
 * selection before scores count as stored. The save test then builds a second Game over the same
 * folder to read back what the first one saved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.Xna.Framework;
using Sasquatch.fx;
using Sasquatch.helpers.Highscores2;
using Xunit;
using awards = Sasquatch.helpers.awards.awards;

// Storage, awards and bloom blending keep static state and read process-wide environment variables.
[Collection("framework statics")]
public class FrameworkTests : IDisposable
{
    /// <summary>
    /// These are parallel arrays: index i of each holds one award's name, icon asset and two text
    /// lines. The tests notify indices 0 and 2 and read them back by name as SPRINTER and HALFDONE.
    /// </summary>
    static readonly string[] NAMES = { "SPRINTER", "1000STEPS", "HALFDONE" };
    static readonly string[] ICONS = { "awards/icons/faststart", "awards/icons/firstmile", "awards/icons/halfdone" };
    static readonly string[][] TEXTS = { new[] { "A PERFECT START", "" }, new[] { "1000 STEPS", "" }, new[] { "HALF DONE", "" } };

    /// <summary>
    /// A new GUID per instance gives each test its own folder. Nothing creates it here, so the
    /// refused-storage test can check that storage never made it.
    /// </summary>
    readonly string dir = Path.Combine(Path.GetTempPath(), "fwtests-" + Guid.NewGuid().ToString("N"));

    public FrameworkTests()
    {
        Environment.SetEnvironmentVariable("XNA_SAVE_DIR", dir);
        // Setting null removes the variable, so the device is chosen the default way unless a test
        // sets it, as the refused test does with none.
        Environment.SetEnvironmentVariable("XNA_STORAGE_DEVICE", null);
        // awards keeps its achieved list and continue data in static state, so each test starts
        // from a reset.
        awards.reset();
    }

    public void Dispose()
    {
        Environment.SetEnvironmentVariable("XNA_SAVE_DIR", null);
        Environment.SetEnvironmentVariable("XNA_STORAGE_DEVICE", null);
        if (Directory.Exists(dir))
            Directory.Delete(dir, true);
    }

    static Highscore score(string gamertag, int score, string gametype)
    {
        return new Highscore { Gamertag = gamertag, Score = score, Gametype = gametype };
    }

    // Selects the device through the Guide and lets Update finish it, as the game loop does.
    static Storage attachAndLoad(Game game)
    {
        Storage st = Storage.Attach(game, false);
        st.StartLoading();
        st.ReselectStorage();
        st.Update(new GameTime());
        return st;
    }

    [Fact]
    public void Scores_rank_per_game_type_best_first_with_ranks_reported()
    {
        using (Game game = new Game())
        {
            Storage st = Storage.Attach(game, false);
            List<HighscoreEventArgs> found = new List<HighscoreEventArgs>();
            int changed = 0;
            st.NewHighscoreFound += (s, e) => found.Add(e);
            st.HighscoresChanged += (s, e) => changed++;

            // A score built from a PlayerIndex takes the gamertag Player One, which the later adds
            // reuse so they rank against this one.
            Highscore mine = new Highscore(PlayerIndex.One, 500) { Gametype = "ONE BUTTON" };
            Assert.Equal("Player One", mine.Gamertag);
            // No device selected yet: kept, but reported as not stored.
            Assert.False(st.AddHighscore(mine, false));
            // Only after the device is selected and Update has run does AddHighscore report a
            // score as stored.
            st.ReselectStorage();
            st.Update(new GameTime());
            Assert.True(st.AddHighscore(score("B", 900, "ONE BUTTON"), false));
            st.AddHighscore(score("Player One", 700, "ONE BUTTON"), true);
            st.AddHighscore(score("Player One", 600, "ONE BUTTON"), false);
            st.AddHighscore(score("Player One", -65432, "BONUS GAME"), false);
            st.AddHighscore(score("B", -70000, "BONUS GAME"), false);
            // This add has the same gamer, score and type as the second add, now marked as from
            // the network. It adds no entry and raises neither event, which is why only six events
            // are counted below for seven adds.
            st.AddHighscore(score("B", 900, "ONE BUTTON"), true);

            Assert.Equal(new[] { 900, 700, 600, 500 }, st.GetHighscores("ONE BUTTON").Select(h => h.Score));
            // BONUS GAME scores are negative, so the less negative one ranks first. The bonus test
            // in MenuTests stores minus the time in milliseconds, so a faster time ranks higher.
            Assert.Equal(new[] { -65432, -70000 }, st.GetHighscores("BONUS GAME").Select(h => h.Score));
            Assert.Empty(st.GetHighscores("N0 BUTTON"));
            // Each pair is the rank in the game type, then the rank among that gamer's scores of
            // the same type. Traced: 500 is 1/1; B's 900 is 1/1; 700 is second of 900,700,500 and
            // Player One's best, so 2/1; 600 is third and second of 700,600,500, so 3/2. The BONUS
            // GAME scores give 1/1 and 2/1, so ranks never mix types.
            Assert.Equal(new[] { "1/1", "1/1", "2/1", "3/2", "1/1", "2/1" }, found.Select(e => e.RankInGametype + "/" + e.RankInGamertag));
            // Only the third add passed true. The seventh also passed true, but it raised no
            // event.
            Assert.Equal(new[] { false, false, true, false, false, false }, found.Select(e => e.FromNetwork));
            Assert.Equal(6, changed);

            // Adding MAXPERTYPE + 20 ascending scores overfills the type. Only the best MAXPERTYPE
            // remain, so scores 1 to 20 are dropped and the list runs from MAXPERTYPE + 20 down to
            // 21.
            for (int i = 1; i <= Storage.MAXPERTYPE + 20; i++)
                st.AddHighscore(score("C", i, "N0 BUTTON"), false);
            List<Highscore> taps = st.GetHighscores("N0 BUTTON");
            Assert.Equal(Storage.MAXPERTYPE, taps.Count);
            Assert.Equal(Storage.MAXPERTYPE + 20, taps[0].Score);
            Assert.Equal(21, taps[taps.Count - 1].Score);
        }
    }

    [Fact]
    public void Refused_storage_is_reported_and_nothing_saves()
    {
        // With the device variable set to none, the selection is refused. The test expects one
        // UserRefusedStorage event, no LoadComplete, StartSaving returning false and no save
        // folder ever made.
        Environment.SetEnvironmentVariable("XNA_STORAGE_DEVICE", "none");
        using (Game game = new Game())
        {
            int refused = 0, loaded = 0;
            Storage st = Storage.Attach(game, false);
            st.UserRefusedStorage += (s, e) => refused++;
            st.LoadComplete += (s, e) => loaded++;
            st.StartLoading();
            st.ReselectStorage();
            st.Update(new GameTime());
            Assert.Equal(1, refused);
            Assert.Equal(0, loaded);
            Assert.False(st.StartSaving());
            Assert.False(Directory.Exists(dir));
        }
    }

    [Fact]
    public void Save_then_load_round_trips_scores_and_each_gamers_awards_and_continue_data()
    {
        // Declared outside the first game so the count can be checked after that game has been
        // disposed.
        int saved = 0;
        using (Game game = new Game())
        {
            int loaded = 0;
            Storage st = Storage.Attach(game, false);
            st.LoadComplete += (s, e) => loaded++;
            st.SaveComplete += (s, e) => saved++;
            st.StartLoading();
            st.ReselectStorage();
            st.Update(new GameTime());
            // Loading from a folder that does not exist yet still completes, exactly once.
            Assert.Equal(1, loaded);
            Assert.True(st.HasLoaded);

            // An award notified before any instance exists is recorded too, and only once.
            awards.setGamerTag("Player One");
            awards.notifyAwardAchieved(2);
            // The instance is kept nowhere. Indices 2 and 0 name HALFDONE and SPRINTER in the
            // arrays above.
            new awards(game, "awards/dock", NAMES, ICONS, TEXTS);
            awards.notifyAwardAchieved(2);
            awards.notifyAwardAchieved(0);
            Assert.Equal("HALFDONE,SPRINTER", awards.getAwardsAchieved());
            // Continue data is stored under the current gamer tag, as the second game shows.
            awards.setData("3;12000;25;True;DUMMY");
            st.AddHighscore(score("Player One", 12000, "ONE BUTTON"), false);
            // This score is marked as from the network, yet it is still saved and reloaded below.
            st.AddHighscore(score("B", -65432, "BONUS GAME"), true);

            Assert.True(st.StartSaving());
        }
        Assert.Equal(1, saved);
        // Cleared between the two games, so whatever the second game reads can only come from the
        // saved folder.
        awards.reset();

        using (Game game = new Game())
        {
            Storage st = attachAndLoad(game);
            Assert.True(st.HasLoaded);
            // After the reset, and before any gamer tag is set, no continue data is visible even
            // though loading has finished.
            Assert.Null(awards.getData());
            awards.setGamerTag("Player One");
            Assert.Equal("HALFDONE,SPRINTER", awards.getAwardsAchieved());
            Assert.Equal("3;12000;25;True;DUMMY", awards.getData());
            // Awards and continue data are kept per gamer tag: another tag sees neither.
            awards.setGamerTag("Someone Else");
            Assert.Null(awards.getAwardsAchieved());
            Assert.Null(awards.getData());
            Assert.Equal(12000, st.GetHighscores("ONE BUTTON").Single().Score);
            Assert.Equal("B", st.GetHighscores("BONUS GAME").Single().Gamertag);
        }
    }

    [Fact]
    public void Bloom_blends_between_presets_over_the_given_time()
    {
        // Presets 11 and 12 are blended. The saturation check below needs preset 12's
        // BaseSaturation to be no higher than preset 11's.
        BloomSettings none = BloomSettings.PresetSettings[11], rewind = BloomSettings.PresetSettings[12];
        // Interpolation progress is static, so it is reset both before and after the test.
        BloomSettings.resetInterpolate();
        Assert.Equal(0f, BloomSettings.InterpolationProgress());

        // The first call starts the blend over 300. After 370 ms of sleeps, progress must be
        // exactly 1, so the time is in milliseconds and progress stops at 1. The bound of 0.9
        // leaves room for a slow first call.
        BloomSettings first = BloomSettings.interpolate(11, 12, 300);
        float progress = BloomSettings.InterpolationProgress();
        Assert.InRange(progress, 0f, 0.9f);
        Assert.InRange(first.BaseSaturation, rewind.BaseSaturation, none.BaseSaturation);

        Thread.Sleep(120);
        Assert.True(BloomSettings.InterpolationProgress() > progress);
        Thread.Sleep(250);
        Assert.Equal(1f, BloomSettings.InterpolationProgress());
        // Once the blend is over, a further call returns the target preset's values exactly.
        BloomSettings last = BloomSettings.interpolate(11, 12, 300);
        Assert.Equal(rewind.BaseSaturation, last.BaseSaturation);
        Assert.Equal(rewind.BloomIntensity, last.BloomIntensity);

        BloomSettings.resetInterpolate();
        Assert.Equal(0f, BloomSettings.InterpolationProgress());
    }
}
