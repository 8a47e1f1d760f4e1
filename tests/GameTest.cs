/*
 * Each test gets a new instance of this base class. The constructor gives it a temporary save
 * folder of its own, and Dispose resets the engine and deletes that folder. start writes a chosen
 * save, or none, and then calls restart. restart puts GameController's static fields back to their
 * opening values, loads the scene under a given UI culture and lets 2.5 s of game time pass. Tests
 * then act through tap, key and until, fix reel outcomes with stopReels or reelsDraw, and read the
 * save from disk with savedData. The static state is shared between tests, so the assembly runs
 * them one at a time.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test plays a fresh scene with a save folder of its own, with the taps, keys and game time a player gives.
/// </summary>
public abstract class GameTest : IDisposable
{
    /// <summary>
    /// Used together as the top, middle and bottom rows, these give a spin that ends in IDLE with
    /// no win.
    /// </summary>
    protected const string LOSING_TOP = "LEMON PLUM CHERRY", LOSING_MIDDLE = "PLUM CHERRY CHERRY", LOSING_BOTTOM = "PINEAPPLE PLUM CHERRY";

    protected Scene scene;
    /// <summary>
    /// A new Guid per instance keeps each test's save.gd apart from every other test's.
    /// </summary>
    private readonly string saveFolder = Path.Combine(Path.GetTempPath(), "slot-machine-tests", Guid.NewGuid().ToString());

    protected GameTest()
    {
        Directory.CreateDirectory(saveFolder);
        // Pointing persistentDataPath here makes the game's save land in this folder, where start
        // deletes it and Dispose removes it.
        Application.persistentDataPath = saveFolder;
        Log.LOG_ENABLED = false;
    }

    public void Dispose()
    {
        Engine.Reset();
        Directory.Delete(saveFolder, true);
    }

    /// <summary>
    /// totalBet is bet × 9, the total for nine lines, so bet 2 gives 18. showTutorial false keeps a
    /// later start out of the tutorial.
    /// </summary>
    protected static PlayerController.PlayerData saved(int coins = 1000, int bet = 1, int win = 0)
    {
        return new PlayerController.PlayerData { coins = coins, currentBet = bet, totalBet = bet * 9, currentWin = win, showTutorial = false, lang = 0 };
    }

    /// <summary>A later start from this save, or a first start (no save) with this system language.</summary>
    protected void start(PlayerController.PlayerData save, string culture = "en-US")
    {
        // With the file gone and no save given, restart sees a first start.
        File.Delete(Path.Combine(saveFolder, "save.gd"));
        if (save != null)
        {
            PlayerController.Data = save;
            PlayerController.Save();
        }
        restart(culture);
    }

    /// <summary>Starts the game again with the save as it is.</summary>
    protected void restart(string culture = "en-US")
    {
        // These GameController fields are static and outlive a scene, so each is set back here.
        // Otherwise a hold or tutorial step from an earlier test would carry into this one.
        Engine.Reset();
        GameController.currentState = 0;
        GameController.previousState = 0;
        GameController.TUTORIAL_ON = false;
        GameController.tutorialState = 0;
        GameController.canPause = true;
        GameController.holdStates = new bool[3];
        GameController.wholePauseTime = 0;
        GameBarsController.stopSpin = new bool[3];
        // The culture is changed only for the load, so a first start picks its language from it.
        // The finally block restores it even if the load throws.
        CultureInfo ui = CultureInfo.CurrentUICulture;
        CultureInfo.CurrentUICulture = new CultureInfo(culture);
        try
        {
            scene = Scene.load();
        }
        finally
        {
            CultureInfo.CurrentUICulture = ui;
        }
        Engine.Play(2.5f);
    }

    protected void tap(string command)
    {
        // A null result means the command was taken. Tests that expect a refusal call scene.tap
        // directly and assert a non-null result.
        Assert.Null(scene.tap(command));
        Engine.Play(1);
    }

    protected static void key(KeyCode k)
    {
        Engine.PressKey(k);
        Engine.Play(1);
    }

    /// <summary>
    /// Polls every 0.1 s of game time and fails once the limit is reached, naming the state it is
    /// stuck in. The default 40 s allows 400 steps.
    /// </summary>
    protected static void until(Func<bool> done, float seconds = 40)
    {
        for (float t = 0; !done(); t += 0.1f)
        {
            Assert.True(t < seconds, "the game did not get there in " + seconds + " s; it is " + GameController.currentState);
            Engine.Play(0.1f);
        }
    }

    protected static void until(GameState state)
    {
        until(() => GameController.currentState == state);
    }

    protected static PlayerController.PlayerData savedData()
    {
        Assert.True(PlayerController.Load());
        return PlayerController.Data;
    }

    /// <summary>The reels stop on these rows (top row first, as the screen shows them) and the game finishes the spin.</summary>
    protected void stopReels(string top, string middle, string bottom)
    {
        // Rows are stored bottom first because visibleItems lists a bar's items from the bottom
        // up. Word n of each row goes to bar n, so a top row of "LEMON PLUM CHERRY" puts LEMON at
        // the top of bar 0.
        string[][] rows = { bottom.Split(' '), middle.Split(' '), top.Split(' ') };
        for (int bar = 0; bar < 3; bar++)
        {
            ItemDefinition[] items = scene.visibleItems(bar);
            for (int row = 0; row < 3; row++)
            {
                items[row].type = (ItemDefinition.ItemType)Enum.Parse(typeof(ItemDefinition.ItemType), rows[row][bar]);
            }
        }
        // Jumping straight to SPINNING_FINISHED skips the spin, so the game scores the rows just
        // set.
        GameController.changeGameState(GameState.SPINNING_FINISHED);
    }

    protected string reel(int bar)
    {
        // Lists a bar bottom first; after the losing rows, reel(0) is "PINEAPPLE PLUM LEMON".
        return string.Join(" ", scene.visibleItems(bar).Select(i => i.type));
    }

    /// <summary>From now on every new reel item is drawn from these symbols in turn.</summary>
    protected void reelsDraw(params ItemDefinition.ItemType[] types)
    {
        // Each type becomes its index in spinItems, and ReelRandom hands those indices out in
        // turn.
        GameController.random = new ReelRandom(types.Select(t => scene.bars.spinItems.FindIndex(i => i.GetComponent<ItemDefinition>().type == t)).ToArray());
    }

    private class ReelRandom : System.Random
    {
        private readonly int[] items;
        private int nextItem, nextOther;

        public ReelRandom(int[] items) { this.items = items; }

        /// <summary>
        /// Cycles through the item indices, each taken modulo maxValue; with one index, 4, Next(10)
        /// always gives 4.
        /// </summary>
        public override int Next(int maxValue) { return items[nextItem++ % items.Length] % maxValue; }
        /// <summary>
        /// Ignores the items and counts up from minValue, wrapping: Next(0, 3) gives 0, 1, 2, 0.
        /// </summary>
        public override int Next(int minValue, int maxValue) { return minValue + nextOther++ % (maxValue - minValue); }
    }
}
