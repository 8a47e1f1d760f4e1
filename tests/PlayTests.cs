/*
 * Plays each player action through the whole scene, using the GameTest helpers: start from a save
 * or from nothing, tap commands by name, let game time pass, then check the texts, the game state
 * and the save on disk. Most expected numbers follow from the default save of 1000 coins, bet 1
 * and nine lines, where one spin costs 9. reelsDraw(MELON) makes every reel item a melon, and the
 * resulting full-screen melon spin wins 45 on nine lines.
 */
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// One test for each thing a player does in the game, played through the scene as the start builds it.
/// </summary>
public class PlayTests : GameTest
{
    [Fact]
    public void firstStartMakesANewSaveInTheSystemLanguageAndOpensTheTutorial()
    {
        // No save and pt-BR: the new save gets lang 5 and the tutorial on, and the texts come out
        // in Portuguese.
        start(null, "pt-BR");

        Assert.Equal(GameState.IDLE, GameController.currentState);
        Assert.Equal(0f, scene.game.machineMovingPart.transform.position.y);
        Assert.Equal(0f, scene.game.logoMovingPart.transform.position.y);
        Assert.Equal(new[] { "1000", "1", "9", "0" }, new[] { scene.coinsText.text, scene.betText.text, scene.linesText.text, scene.winText.text });
        Assert.Equal("Giros grátis 0", scene.freeSpinsText.text);
        Assert.StartsWith("Estas são suas moedas", scene.game.tutorialDialogText.text);
        PlayerController.PlayerData data = savedData();
        Assert.Equal(5, data.lang);
        Assert.True(data.showTutorial);
    }

    [Fact]
    public void laterStartLoadsTheSaveAndAPendingWinWaitsToBeTaken()
    {
        // Bet 2 gives a total of 18, and the pending win of 40 puts the game straight into
        // SPINNING_FINISHED_TAKEWIN.
        PlayerController.PlayerData save = saved(500, 2, 40);
        save.lang = 1;
        save.music = false;
        save.sounds = false;
        start(save);

        Assert.Equal(GameState.SPINNING_FINISHED_TAKEWIN, GameController.currentState);
        Assert.Equal(new[] { "500", "2", "18", "40" }, new[] { scene.coinsText.text, scene.betText.text, scene.totalBetText.text, scene.winText.text });
        Assert.Equal("Freispiele 0", scene.freeSpinsText.text);
        Assert.False(scene.music.isPlaying);
        Assert.All(scene.player.soundsGroup.GetComponentsInChildren<AudioSource>(), s => Assert.False(s.enabled));
        Assert.False(scene.game.tutorialDialog.activeSelf);
    }

    [Fact]
    public void tutorialWalksThroughTheTwelveStepsAndIsSavedAsDone()
    {
        start(null);
        // Pausing is refused while the tutorial runs, so scene.tap returns non-null here.
        Assert.NotNull(scene.tap("GameController.OnPauseClick"));
        tap("GameController.TutorialClick");
        // After the first tutorial step the lines show 5. Four line taps then raise them to 9 and
        // move the tutorial to step 4.
        Assert.Equal("5", scene.linesText.text);
        for (int i = 0; i < 4; i++)
        {
            tap("GameController.OnLineClicked");
        }
        Assert.Equal(4, GameController.tutorialState);
        // Raising the bet from 1 to 5 on nine lines gives the total of 45 checked below.
        for (int bet = 2; bet <= 5; bet++)
        {
            tap("GameController.OnPlusPressed");
            tap("GameController.OnPlusReleased");
        }
        Assert.Equal("45", scene.totalBetText.text);
        Assert.Equal(6, GameController.tutorialState);
        tap("GameController.TutorialClick");
        tap("GameController.OnClickSpin");
        until(() => GameController.tutorialState == 9);
        // The extra 0.5 s lets the win text catch up before it is read.
        Engine.Play(0.5f);
        int win = int.Parse(scene.winText.text);
        Assert.True(win > 0);
        tap("GameController.TutorialClick");
        // Inside the tutorial a red guess is expected to double the win every time.
        tap("GameController.OnRedClicked");
        until(() => GameController.tutorialState == 11);
        Assert.Equal((2 * win).ToString(), scene.winText.text);
        tap("GameController.OnTakeWinClick");
        until(GameState.IDLE);

        Assert.False(GameController.TUTORIAL_ON);
        Assert.False(scene.tutorialOverlay.activeSelf);
        // Coins are the starting 1000, minus the 45 staked, plus the doubled win.
        Assert.Equal((1000 - 45 + 2 * win).ToString(), scene.coinsText.text);
        Assert.False(savedData().showTutorial);
    }

    [Fact]
    public void spinTakesTheTotalBetAndCountsTheWinOfEveryPaylineIntoWin()
    {
        start(saved());
        reelsDraw(ItemDefinition.ItemType.MELON);
        tap("GameController.OnClickSpin");
        // The stake of bet 1 × 9 lines is taken at the tap: 1000 − 9 = 991.
        Assert.Equal("991", scene.coinsText.text);
        until(GameState.SPINNING_FINISHED_TAKEWIN);

        // 45 is the nine paylines' melon wins added together, and it is small enough to show only
        // the plain win logo.
        Assert.Equal("45", scene.winText.text);
        Assert.Equal("MELON MELON MELON", reel(2));
        Assert.True(Scene.onScreen(scene.game.winLogo));
        Assert.False(Scene.onScreen(scene.game.greatWinLogo));
    }

    [Fact]
    public void lineButtonCyclesThePaylinesAndAPaylineNumberShowsItsLine()
    {
        start(saved());
        // From nine lines, one tap wraps round to a single line, so the total bet becomes 1 and
        // only payline 0 is drawn.
        tap("GameController.OnLineClicked");
        Assert.Equal(new[] { "1", "1" }, new[] { scene.linesText.text, scene.totalBetText.text });
        Assert.Equal(new[] { 0 }, shownPaylines());
        for (int i = 0; i < 8; i++)
        {
            tap("GameController.OnLineClicked");
        }
        Assert.Equal("9", scene.linesText.text);

        // Tapping a payline number shows that line alone, and it disappears within 0.6 s.
        tap("GameController.PaylineClicked 3");
        Assert.Equal(new[] { 3 }, shownPaylines());
        Engine.Play(0.6f);
        Assert.Empty(shownPaylines());
    }

    [Fact]
    public void heldBetButtonsRepeatFasterAndKeepTheBetBetweenOneAndTheCoins()
    {
        start(saved());
        tap("GameController.OnPlusPressed");
        int atOne = int.Parse(scene.betText.text);
        Engine.Play(1);
        int atTwo = int.Parse(scene.betText.text);
        Engine.Play(2);
        int atFour = int.Parse(scene.betText.text);
        // The growth over the later 2 s must be more than twice the growth over the first 1 s, so
        // the repeat rate speeds up while the button is held.
        Assert.True(atFour - atTwo > 2 * (atTwo - atOne));
        Engine.Play(8);
        // The bet stops at 111 because 111 × 9 = 999 still fits the 1000 coins, while 112 × 9 =
        // 1008 would not.
        Assert.Equal("111", scene.betText.text);
        tap("GameController.OnPlusReleased");

        tap("GameController.OnMinusPressed");
        Engine.Play(8);
        tap("GameController.OnMinusReleased");
        Assert.Equal("1", scene.betText.text);
    }

    [Fact]
    public void takeWinFliesTheCoinsAndSavesTheWinIntoTheCoins()
    {
        start(saved(win: 40));
        // Called directly rather than through tap, whose 1 s pause would hide the first flying
        // coin that is checked after 0.1 s.
        Assert.Null(scene.tap("GameController.OnTakeWinClick"));
        Engine.Play(0.1f);
        Assert.True(scene.game.coinsSmallAnim.transform.GetChild(0).gameObject.activeSelf);
        until(GameState.IDLE);

        Assert.Equal(new[] { "1040", "0" }, new[] { scene.coinsText.text, scene.winText.text });
        Assert.Equal(1040, savedData().coins);
    }

    [Fact]
    public void rightColourDoublesTheWinAndWrongColourLosesIt()
    {
        start(saved(win: 40));
        bool doubled = false, lost = false;
        // The card colour is random, so the test keeps alternating red and black for up to 60
        // rounds until it has seen both a double and a loss.
        for (int round = 0; round < 60 && !(doubled && lost); round++)
        {
            tap(round % 2 == 0 ? "GameController.OnRedClicked" : "GameController.OnBlackClicked");
            // The card is read after tap's 1 s, before the game moves on.
            bool red = scene.card.GetComponent<Image>().sprite.name.StartsWith("red");
            until(() => GameController.currentState == GameState.SPINNING_FINISHED_TAKEWIN || GameController.currentState == GameState.IDLE);
            if (red == (round % 2 == 0))
            {
                doubled = true;
                Assert.Equal("80", scene.winText.text);
            }
            else
            {
                lost = true;
                // A wrong guess loses the 40 without touching the coins and returns to IDLE.
                Assert.Equal(new[] { "1000", "0" }, new[] { scene.coinsText.text, scene.winText.text });
                Assert.Equal(GameState.IDLE, GameController.currentState);
            }
            Engine.Play(2);
            // Puts the pending win back to 40 so that every round starts the same way.
            PlayerController.Data.currentWin = 40;
            GameController.changeGameState(GameState.SPINNING_FINISHED_TAKEWIN);
        }
        Assert.True(doubled && lost);
    }

    [Fact]
    public void afterALosingSpinTwoBarsCanBeHeldForTheNextSpin()
    {
        start(saved());
        // After a losing spin, 0.5 s is enough for all three hold buttons to show their " on"
        // sprite.
        stopReels(LOSING_TOP, LOSING_MIDDLE, LOSING_BOTTOM);
        Assert.Equal(GameState.IDLE, GameController.currentState);
        Engine.Play(0.5f);
        Assert.All(new[] { scene.game.hold0button, scene.game.hold1button, scene.game.hold2button },
            b => Assert.EndsWith(" on", b.GetComponent<Image>().sprite.name));
        tap("GameController.OnHold0Clicked");
        tap("GameController.OnHold1Clicked");
        // The third hold is refused because only two bars can be held.
        tap("GameController.OnHold2Clicked");
        Assert.Equal(new[] { true, true, false }, GameController.holdStates);

        reelsDraw(ItemDefinition.ItemType.MELON);
        tap("GameController.OnClickSpin");
        until(GameState.IDLE);
        // The held bars keep their rows (listed bottom first), and only bar 2 is redrawn with
        // melons.
        Assert.Equal("PINEAPPLE PLUM LEMON", reel(0));
        Assert.Equal("PLUM CHERRY PLUM", reel(1));
        Assert.Equal("MELON MELON MELON", reel(2));
    }

    [Fact]
    public void twoScattersGiveThreeFreeSpinsThatPlayByThemselvesWithoutChests()
    {
        start(saved());
        // Draws alternate between CHEST and MELON, yet the middle reel below shows only melons,
        // which is what "without chests" checks. The two scatters set three free spins.
        reelsDraw(ItemDefinition.ItemType.CHEST, ItemDefinition.ItemType.MELON);
        stopReels("PLUM LEMON MELON", "CHERRY SCATTER LEMON", "SCATTER CHERRY PLUM");
        Assert.Equal("Free spins 3", scene.freeSpinsText.text);
        // The free spins start on their own; by the first SPINNING_FINISHED one of them has been
        // used.
        until(GameState.SPINNING_FINISHED);
        Assert.Equal(new[] { "MELON MELON MELON", "Free spins 2" }, new[] { reel(1), scene.freeSpinsText.text });
        reelsDraw(ItemDefinition.ItemType.MELON);
        until(GameState.SPINNING_FINISHED_TAKEWIN);

        Assert.Equal("Free spins 0", scene.freeSpinsText.text);
        // Free spins take no stake, so the coins stay at 1000. The win of 135 is three spins of
        // 45.
        Assert.Equal("1000", scene.coinsText.text);
        Assert.Equal("135", scene.winText.text);
    }

    [Fact]
    public void twoChestsOpenTheChestWindowAndThePickedChestPays()
    {
        start(saved());
        stopReels("PLUM LEMON MELON", "CHERRY CHEST LEMON", "CHEST CHERRY PLUM");
        // Two chests move the game into the chest state, and after 2 s the chest window is on
        // screen.
        Assert.Equal(GameState.SPINNING_FINISHED_CHESTS, GameController.currentState);
        Engine.Play(2);
        Assert.True(Scene.onScreen(scene.chests.chestWindow));

        tap("ChestsController.chestSelected 2");
        GameObject chest = scene.chests.chests[2];
        // The prize is read from the picked chest's sprite name and the coin amount from its text,
        // before the window closes.
        string prize = chest.GetComponent<Image>().sprite.name;
        string coins = chest.GetComponentInChildren<Text>().text;
        until(() => GameController.currentState != GameState.SPINNING_FINISHED_CHESTS);
        Assert.False(Scene.onScreen(scene.chests.chestWindow));
        if (prize == "coins")
        {
            Assert.Equal(GameState.SPINNING_FINISHED_TAKEWIN, GameController.currentState);
            Assert.Equal(coins, scene.winText.text);
        }
        else
        {
            Assert.Equal(GameState.IDLE, GameController.currentState);
            // A "N free spins" prize sets N free spins, taken from the first word of the name, and
            // "empty" leaves 0.
            Assert.Equal(prize == "empty" ? 0 : int.Parse(prize.Split(' ')[0]), PlayerController.Data.numberOfFreeSpins);
        }
    }

    [Fact]
    public void paytableOpensAndBackReturnsToTheStateBeforeWhileASpinGoesOn()
    {
        start(saved());
        tap("GameController.OnPaytableClick");
        Assert.Equal(GameState.PAYTABLE, GameController.currentState);
        // Escape closes the paytable and goes back to IDLE, the state it was opened from.
        key(KeyCode.Escape);
        Assert.Equal(GameState.IDLE, GameController.currentState);
        Assert.False(scene.game.paytablePaylinesWindow.activeSelf);

        reelsDraw(ItemDefinition.ItemType.MELON);
        tap("GameController.OnClickSpin");
        tap("GameController.OnPaytableClick");
        // While the paytable is open, 10 s pass without the spin finishing: the state stays
        // PAYTABLE.
        Engine.Play(10);
        Assert.Equal(GameState.PAYTABLE, GameController.currentState);
        tap("GameController.BackFromPaytableClicked");
        // Back returns to SPINNING, and the spin then ends with its usual 45.
        Assert.Equal(GameState.SPINNING, GameController.currentState);
        until(GameState.SPINNING_FINISHED_TAKEWIN);
        Assert.Equal("45", scene.winText.text);
    }

    [Fact]
    public void pauseMenuSwitchesMusicSoundsAndLanguageAndSavesThem()
    {
        start(saved());
        tap("GameController.OnPauseClick");
        tap("MenuController.OnOptionsClicked");
        tap("MenuController.OnMusicClicked");
        tap("MenuController.OnSoundsClicked");
        Assert.False(scene.music.isPlaying);
        Assert.All(scene.player.soundsGroup.GetComponentsInChildren<AudioSource>(), s => Assert.False(s.enabled));
        tap("MenuController.OnLanguagesClicked");
        // Language 2 switches the labels to Spanish, and the music, sound and language choices all
        // reach the save.
        tap("MenuController.OnChangeLanguage 2");

        Assert.Equal("Música no", scene.menu.musicButton.GetComponentInChildren<Text>().text);
        Assert.Equal("Sonidos no", scene.menu.soundsButton.GetComponentInChildren<Text>().text);
        Assert.Equal("Tiradas gratis 0", scene.freeSpinsText.text);
        PlayerController.PlayerData data = savedData();
        Assert.Equal(new object[] { 2, false, false }, new object[] { data.lang, data.music, data.sounds });
    }

    [Fact]
    public void pauseMenuResetsTheGameOnYesAndGoesBackOnNo()
    {
        // The pending win of 30 puts the game in SPINNING_FINISHED_TAKEWIN, and Escape still opens
        // the menu from there.
        start(saved(5000, 7, 30));
        key(KeyCode.Escape);
        Assert.Equal(GameState.MENU, GameController.currentState);
        tap("MenuController.OnOptionsClicked");
        tap("MenuController.OnResetClicked");
        tap("MenuController.resetClicked false");
        Assert.False(scene.menu.ResetGame.activeSelf);
        Assert.Equal("5000", scene.coinsText.text);
        tap("MenuController.OnResetClicked");
        // Yes on reset brings back the default coins, bet, lines and win, closes the menu and
        // saves 1000 coins.
        tap("MenuController.resetClicked true");

        Assert.Equal(GameState.IDLE, GameController.currentState);
        Assert.False(scene.menu.gameObject.activeSelf);
        Assert.Equal(new[] { "1000", "1", "9", "0" }, new[] { scene.coinsText.text, scene.betText.text, scene.linesText.text, scene.winText.text });
        Assert.Equal(1000, savedData().coins);
        tap("GameController.OnPauseClick");
        tap("MenuController.OnExitClicked");
        Assert.True(Engine.HasQuit);
    }

    [Fact]
    public void tooFewCoinsLowerTheBetAndNoneLeftOpensTheLostGameDialog()
    {
        start(saved(20, 5));
        tap("GameController.OnClickSpin");
        // 20 coins cannot cover bet 5 × 9 = 45, so the spin lowers the bet to 2 (18) and leaves 20
        // − 18 = 2 coins.
        Assert.Equal(new[] { "2", "2" }, new[] { scene.betText.text, scene.coinsText.text });

        // Starting with 0 coins opens the lost-game window. No only closes it, while yes restores
        // 1000 coins and nine lines.
        start(saved(0));
        Assert.True(scene.game.lostGameWindow.activeSelf);
        tap("GameController.noResetLostGame");
        Assert.False(scene.game.lostGameWindow.activeSelf);
        Assert.Equal("0", scene.coinsText.text);
        tap("GameController.OnClickSpin");
        tap("GameController.yesResetLostGame");
        Assert.False(scene.game.lostGameWindow.activeSelf);
        Assert.Equal(new[] { "1000", "9" }, new[] { scene.coinsText.text, scene.linesText.text });
    }

    [Fact]
    public void playerDataIsSavedOnChangeAndReadBackAtTheNextStart()
    {
        start(saved());
        // Three taps go from 9 lines to 1, 2, then 3, a total bet of 3.
        for (int i = 0; i < 3; i++)
        {
            tap("GameController.OnLineClicked");
        }
        reelsDraw(ItemDefinition.ItemType.MELON);
        float firstFall = spinAndMeasureTheFirstReelsFall();
        // The top item falls between one and two rows in the first 0.2 s of the spin.
        Assert.InRange(firstFall, 1, 2);
        until(GameState.SPINNING_FINISHED_TAKEWIN);
        tap("GameController.OnTakeWinClick");
        until(GameState.IDLE);

        restart();
        // 1000 − 3 + a 15 win = 1012. The restart reads this and the 3 lines back from the save.
        Assert.Equal(new[] { "1012", "3" }, new[] { scene.coinsText.text, scene.linesText.text });
        Assert.Equal(GameState.IDLE, GameController.currentState);
        reelsDraw(ItemDefinition.ItemType.MELON);
        // The fall after the restart must match the first one to 0.01 rows.
        Assert.Equal(firstFall, spinAndMeasureTheFirstReelsFall(), 0.01f);
        until(GameState.SPINNING_FINISHED_TAKEWIN);
        // 1012 − 3 = 1009, and three melon lines again win 15.
        Assert.Equal(new[] { "1009", "3", "15" }, new[] { scene.coinsText.text, scene.totalBetText.text, scene.winText.text });
    }

    /// <summary>Taps spin and says how many rows the top item of the first reel falls in the spin's first 0.2 s.</summary>
    private float spinAndMeasureTheFirstReelsFall()
    {
        // The top item is the one with the highest local y in the first reel. The fall is measured
        // in units of its own height.
        Transform top = scene.bars.spinItemsContainer[0].GetComponentsInChildren<ItemDefinition>().OrderBy(i => i.transform.localPosition.y).Last().transform;
        float y = top.localPosition.y;
        Assert.Null(scene.tap("GameController.OnClickSpin"));
        Engine.Play(0.2f);
        return (y - top.localPosition.y) / top.GetComponent<RectTransform>().rect.height;
    }

    [Fact]
    public void idleFrameRateDropsAfterTwentySecondsAndInputRestoresIt()
    {
        start(saved());
        // After 20 s with no input the frame rate target drops to 15, and one tap raises it back
        // to 30.
        Engine.Play(20);
        Assert.Equal(15, Application.targetFrameRate);
        // The meter's text holds two numbers split by " : ". The first must be 15 to three places,
        // the second between 20 and 23.
        string[] meter = scene.canvas.GetComponentsInChildren<FpsMeter>()[0].GetComponent<Text>().text.Split(" : ");
        Assert.Equal(15f, float.Parse(meter[0], CultureInfo.InvariantCulture), 3);
        Assert.InRange(float.Parse(meter[1], CultureInfo.InvariantCulture), 20f, 23f);
        Engine.Tap();
        Engine.Play(0.1f);
        Assert.Equal(30, Application.targetFrameRate);
    }

    [Fact]
    public void everyFourthTapOnTheTitleRestartsItsParticles()
    {
        start(saved());
        // Three taps leave the particles stopped, and the fourth starts them.
        for (int i = 0; i < 3; i++)
        {
            tap("TitleCookies.OnPoinerDown");
        }
        Assert.False(scene.title.particles.isPlaying);
        tap("TitleCookies.OnPoinerDown");
        Assert.True(scene.title.particles.isPlaying);
    }

    [Fact]
    public void blurCameraViewportFitsTheReelsPanelForTheScreenRatio()
    {
        // The width is changed only while the scene loads and is restored to 1080 even if the load
        // fails.
        Screen.width = 1200;
        try
        {
            start(saved());
        }
        finally
        {
            Screen.width = 1080;
        }
        Rect viewport = scene.blurCamera.rect;
        Assert.Equal(190f / 1200, viewport.x, 4);
        // With width 1200 this is 0.76 / (0.625 / 0.5625), about 0.684, and x is 190 / 1200, about
        // 0.158. y and height stay fixed.
        Assert.Equal(0.76f / (1200f / 1920 / 0.5625f), viewport.width, 4);
        Assert.Equal(new[] { 0.375f, 0.383f }, new[] { viewport.y, viewport.height });
    }

    private int[] shownPaylines()
    {
        // Indices of the nine paylines that are currently drawn.
        return Enumerable.Range(0, 9).Where(i => scene.bars.payLines[i].activeSelf).ToArray();
    }
}
