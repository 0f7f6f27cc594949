/*
 * Checks that pressing past the start screen loads storage and shows a main menu with Online
 * ScoreBoard and BuyMe but no Continue.
 */
using Microsoft.Xna.Framework.Input;
using Xunit;

public class StartTests
{
    [Fact]
    public void APressLoadsStorageAndShowsTheMainMenu()
    {
        using (GameDriver d = new GameDriver())
        {
            d.ToMainMenu();
            string menu = GameDriver.Screen;
            Assert.Contains("Online ScoreBoard", menu);
            Assert.Contains("BuyMe", menu);
            Assert.DoesNotContain("Continue", menu);
        }
    }
}
