/*
 * Checks the rules that play rests on by setting the reel rows directly with stopReels and reading
 * the score the game gives them, without playing out real spins. Many tests first tap the line
 * button once, which leaves payline 0 alone. The tests show this is the middle row, while the
 * second payline is the top row. Other tests cover the limits the bet and lines keep against the
 * coins, when holds are refused, how a damaged save is handled and where Escape opens or closes
 * the menu.
 */
using System.Collections;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The rules that play rests on: paylines, multipliers, scatters and chests, bet and hold limits, the save, Escape.
/// </summary>
public class RuleTests : GameTest
{
    /// <summary>
    /// With only the middle line active: three alike pay, one WILD or more stands in on either side
    /// or in the middle, and any mix of bars pays 15. A line with a cherry and two bars pays
    /// nothing, and chests and scatters pay nothing on a line even with a WILD between them.
    /// </summary>
    [Theory]
    [InlineData("CHERRY CHERRY CHERRY", 25)]
    [InlineData("WILD LEMON LEMON", 15)]
    [InlineData("LEMON WILD LEMON", 15)]
    [InlineData("LEMON LEMON WILD", 15)]
    [InlineData("WILD PLUM WILD", 10)]
    [InlineData("WILD WILD WILD", 1000)]
    [InlineData("BAR2 BAR2 WILD", 75)]
    [InlineData("BAR1 BAR3 BAR2", 15)]
    [InlineData("BAR2 WILD BAR1", 15)]
    [InlineData("CHERRY BAR1 BAR2", 0)]
    [InlineData("LEMON PLUM LEMON", 0)]
    [InlineData("CHEST CHEST CHEST", 0)]
    [InlineData("SCATTER WILD SCATTER", 0)]
    public void paylinePaysThreeAlikeAWildOnAnySideAndAnyBars(string middle, int multiplier)
    {
        start(saved());
        tap("GameController.OnLineClicked");
        stopReels(LOSING_TOP, middle, LOSING_BOTTOM);

        // The multiplier is read right after stopReels, before any time passes.
        Assert.Equal(multiplier, scene.game.CURRENT_WIN_MULTIPLIER);
    }

    [Fact]
    public void onlyActivePaylinesPay()
    {
        start(saved());
        tap("GameController.OnLineClicked");
        // With payline 0 alone, the cherries on the top row don't count and the spin ends in IDLE.
        // A second line tap adds the top row, which then pays 25.
        stopReels("CHERRY CHERRY CHERRY", LOSING_MIDDLE, LOSING_BOTTOM);
        Assert.Equal(GameState.IDLE, GameController.currentState);

        tap("GameController.OnLineClicked");
        stopReels("CHERRY CHERRY CHERRY", LOSING_MIDDLE, LOSING_BOTTOM);
        Assert.Equal(25, scene.game.CURRENT_WIN_MULTIPLIER);
    }

    [Theory]
    [InlineData("PINEAPPLE PINEAPPLE PINEAPPLE", "40", "WinLogo")]
    [InlineData("CHERRY CHERRY CHERRY", "50", "GreatWinLogo")]
    [InlineData("BAR3 BAR3 BAR3", "200", "JackpotLogo")]
    public void winIsBetTimesMultiplierUnderTheLogoOfItsLargestMultiplier(string middle, string win, string logo)
    {
        // With bet 2 the win is twice the multiplier: 2 × 20 = 40, 2 × 25 = 50, 2 × 100 = 200.
        // Exactly one logo shows, chosen by how large the multiplier is.
        start(saved(bet: 2));
        tap("GameController.OnLineClicked");
        stopReels(LOSING_TOP, middle, LOSING_BOTTOM);
        until(GameState.SPINNING_FINISHED_TAKEWIN);

        Assert.Equal(win, scene.winText.text);
        Assert.Equal(new[] { logo }, new[] { scene.game.winLogo, scene.game.greatWinLogo, scene.game.jackpotLogo }.Where(Scene.onScreen).Select(l => l.name));
    }

    [Theory]
    [InlineData("SCATTER PLUM CHERRY", 0, false)]
    [InlineData("SCATTER SCATTER CHERRY", 3, false)]
    [InlineData("SCATTER SCATTER SCATTER", 5, false)]
    [InlineData("CHEST PLUM CHERRY", 0, false)]
    [InlineData("CHEST PLUM CHEST", 0, true)]
    public void twoScattersOrMoreGiveFreeSpinsAndTwoChestsTheBonus(string top, int freeSpins, bool bonus)
    {
        start(saved());
        tap("GameController.OnLineClicked");
        // Scatters and chests on the top row count even though only the middle line is active. Two
        // scatters give 3 free spins, three give 5, and two chests start the bonus.
        stopReels(top, LOSING_MIDDLE, LOSING_BOTTOM);

        Assert.Equal(freeSpins, PlayerController.Data.numberOfFreeSpins);
        Assert.Equal(bonus, GameController.currentState == GameState.SPINNING_FINISHED_CHESTS);
    }

    [Theory]
    [InlineData(1, new[] { 100, 300, 500, 800 })]
    [InlineData(50, new[] { 150, 450, 750, 1200 })]
    [InlineData(100, new[] { 200, 600, 1000, 1600 })]
    [InlineData(500, new[] { 400, 1200, 2000, 3200 })]
    public void chestsDealEachPrizeAsOftenAsItIsHeldWithCoinsByBet(int bet, int[] coinValues)
    {
        // 100000 coins let even bet 500 cover its 4500 stake.
        start(saved(100000, bet));
        stopReels("PLUM LEMON MELON", "CHERRY CHEST LEMON", "CHEST CHERRY PLUM");
        Engine.Play(2);
        tap("ChestsController.chestSelected 0");
        // After a pick, 1.6 s is enough for all six chests to show their prizes.
        Engine.Play(1.6f);

        GameObject[] chests = scene.chests.chests;
        // Sorted by name, the digits come before the letters. Every deal has two free-spin prizes,
        // three coin prizes and one empty chest.
        Assert.Equal(new[] { "3 free spins", "5 free spins", "coins", "coins", "coins", "empty" }, chests.Select(c => c.GetComponent<Image>().sprite.name).OrderBy(n => n));
        int[] coins = chests.Where(c => c.GetComponent<Image>().sprite.name == "coins").Select(c => int.Parse(c.GetComponentInChildren<Text>().text)).ToArray();
        Assert.Equal(3, coins.Distinct().Count());
        // The three coin chests hold three different amounts, each taken from the four allowed for
        // that bet.
        Assert.Subset(coinValues.ToHashSet(), coins.ToHashSet());
    }

    [Fact]
    public void betRisesOnlyWhileTheCoinsCoverItAndLinesZeroMeansNine()
    {
        start(saved(20));
        scene.player.increaseBet();
        // With 20 coins a bet of 2 (18) fits and 3 (27) would not, so the second raise is refused.
        // Lowering stops at 1.
        scene.player.increaseBet();
        Assert.Equal("2", scene.betText.text);
        scene.player.decreaseBet();
        scene.player.decreaseBet();
        Assert.Equal("1", scene.betText.text);
        // A selection of 0 lines shows as 9.
        scene.player.selectedLines(0);
        Assert.Equal("9", scene.linesText.text);
    }

    [Fact]
    public void spinLowersTheBetFirstThenTheLinesToFitTheCoins()
    {
        start(saved(5, 3));
        // 5 coins against bet 3 × 9 = 27: the bet drops to 1 first (9 is still too much), then the
        // lines drop to 5. The spin then goes ahead and takes all 5 coins.
        tap("GameController.OnClickSpin");

        Assert.Equal(new[] { "1", "5", "0" }, new[] { scene.betText.text, scene.linesText.text, scene.coinsText.text });
        Assert.Equal(GameState.SPINNING, GameController.currentState);
    }

    [Fact]
    public void noHoldAfterAWinNorBeforeFreeSpins()
    {
        start(saved());
        stopReels(LOSING_TOP, LOSING_MIDDLE, LOSING_BOTTOM);
        // stopReels can be called twice in a row: a losing spin first, then a winning one that
        // leads to the take-win state.
        stopReels(LOSING_TOP, "CHERRY CHERRY CHERRY", LOSING_BOTTOM);
        until(GameState.SPINNING_FINISHED_TAKEWIN);
        tap("GameController.OnTakeWinClick");
        until(GameState.IDLE);
        tap("GameController.OnHold0Clicked");
        Assert.False(GameController.holdStates[0]);

        start(saved());
        stopReels("PLUM LEMON MELON", "CHERRY SCATTER LEMON", "SCATTER CHERRY PLUM");
        // The hold tap is accepted (null) but holds nothing, because the free spins start next.
        Assert.Null(scene.tap("GameController.OnHold0Clicked"));
        Assert.False(GameController.holdStates[0]);
    }

    [Fact]
    public void saveFileHoldingAnotherTypeOrCutShortIsRefusedAndTheGameStartsAnew()
    {
        string path = Path.Combine(Application.persistentDataPath, "save.gd");
        using (FileStream file = File.Create(path))
        {
            // A readable save that holds an ArrayList instead of player data makes Load return
            // false.
            new BinaryFormatter().Serialize(file, new ArrayList { 1000 });
        }
        Assert.False(PlayerController.Load());

        PlayerController.Data = saved(500);
        PlayerController.Save();
        // Cutting the save to its first 40 bytes makes the next start begin a new game and write a
        // fresh save with 1000 coins.
        File.WriteAllBytes(path, File.ReadAllBytes(path)[..40]);
        restart();
        Assert.Equal(new[] { "1000", "9" }, new[] { scene.coinsText.text, scene.linesText.text });
        Assert.Equal(1000, savedData().coins);
    }

    [Fact]
    public void escapeOpensThePauseMenuOnlyWhereThePlayerMayPause()
    {
        start(saved());
        reelsDraw(ItemDefinition.ItemType.MELON);
        tap("GameController.OnClickSpin");
        // Escape pauses a spin that is running, and a second Escape returns to SPINNING.
        key(KeyCode.Escape);
        Assert.Equal(GameState.MENU, GameController.currentState);
        key(KeyCode.Escape);
        Assert.Equal(GameState.SPINNING, GameController.currentState);
        until(GameState.SPINNING_FINISHED);
        // While a finished spin is being scored, Escape is ignored.
        key(KeyCode.Escape);
        Assert.NotEqual(GameState.MENU, GameController.currentState);
        until(GameState.SPINNING_FINISHED_TAKEWIN);
        Engine.Play(1);
        // After 1 s in the take-win state, Escape opens the menu again.
        key(KeyCode.Escape);
        Assert.Equal(GameState.MENU, GameController.currentState);
        key(KeyCode.Escape);
        tap("GameController.OnTakeWinClick");
        until(GameState.IDLE);

        stopReels("PLUM LEMON MELON", "CHERRY CHEST LEMON", "CHEST CHERRY PLUM");
        // In the chest bonus, neither Escape nor the pause button (whose tap is still accepted)
        // leaves the chest state.
        key(KeyCode.Escape);
        tap("GameController.OnPauseClick");
        Assert.Equal(GameState.SPINNING_FINISHED_CHESTS, GameController.currentState);

        // On a first start the tutorial is running, and Escape leaves the game in IDLE.
        start(null);
        key(KeyCode.Escape);
        Assert.Equal(GameState.IDLE, GameController.currentState);
    }

    [Fact]
    public void escapeStepsBackOutOfEachMenuPage()
    {
        start(saved());
        tap("GameController.OnPauseClick");
        tap("MenuController.OnOptionsClicked");
        foreach (string page in new[] { "OnLanguagesClicked", "OnAboutClicked", "OnResetClicked" })
        {
            // Each options page closes with one Escape, back to the options menu, and the next
            // Escape goes to the main menu.
            tap("MenuController." + page);
            key(KeyCode.Escape);
            Assert.False(scene.menu.subMenu.activeSelf);
            Assert.True(Scene.onScreen(scene.menu.optionsMenu));
        }
        key(KeyCode.Escape);
        Assert.True(Scene.onScreen(scene.menu.mainMenu));
        tap("MenuController.OnInstructionClicked");
        key(KeyCode.Escape);
        Assert.False(scene.menu.Instructions.activeSelf);
        // From the main menu Escape closes the menu and returns to IDLE.
        key(KeyCode.Escape);
        Assert.False(scene.menu.gameObject.activeSelf);
        Assert.Equal(GameState.IDLE, GameController.currentState);
    }
}
