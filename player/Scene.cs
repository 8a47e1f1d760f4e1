// Stands in for the Unity scene: builds in code the objects the scene file held, from the game's real classes,
// and sets every field the scripts read, as Unity's serializer does. Art is blank placeholder sprites.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DigitalRuby.FastLineRenderer;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the object tree and keeps a table of tappable buttons keyed by command text; Program
/// reads the public fields to print each screen and sends typed commands to tap.
/// </summary>
public class Scene
{
    /// <summary>
    /// One tappable binding: the object that must be on screen, the behaviour whose public method
    /// is invoked by name, and an optional single argument.
    /// </summary>
    public class Button
    {
        public GameObject gameObject;
        public MonoBehaviour target;
        public string method;
        public object arg;
    }

    /// <summary>
    /// Keys are "TypeName.method", plus a space and the lowercased argument when there is one; a
    /// second binding under the same key replaces the first.
    /// </summary>
    public Dictionary<string, Button> buttons = new Dictionary<string, Button>();
    public GameObject canvas;
    public GameObject tutorialOverlay;
    public GameController game;
    public GameBarsController bars;
    public PlayerController player;
    public MenuController menu;
    public ChestsController chests;
    public Card card;
    public TitleCookies title;
    public Camera blurCamera;
    public AudioSource music;
    public Text coinsText, betText, linesText, totalBetText, winText, freeSpinsText;

    /// <summary>
    /// bars.spinItems receives one prototype per entry, in this order, so index 0 is SCATTER, index
    /// 3 is BAR1 and index 10 is PINEAPPLE.
    /// </summary>
    private static readonly ItemDefinition.ItemType[] ITEM_ORDER = {
        ItemDefinition.ItemType.SCATTER, ItemDefinition.ItemType.WILD, ItemDefinition.ItemType.CHEST,
        ItemDefinition.ItemType.BAR1, ItemDefinition.ItemType.BAR2, ItemDefinition.ItemType.BAR3,
        ItemDefinition.ItemType.CHERRY, ItemDefinition.ItemType.PLUM, ItemDefinition.ItemType.LEMON,
        ItemDefinition.ItemType.MELON, ItemDefinition.ItemType.PINEAPPLE
    };
    /// <summary>
    /// Language i is bound to MenuController.OnChangeLanguage with i, and its name also serves as
    /// the button's label and sprite name.
    /// </summary>
    private static readonly string[] LANGUAGES = { "English", "Deutsch", "Español", "Français", "Italiano", "Português (Brasil)" };

    /// <summary>
    /// The scene is built inside the callback handed to Engine.LoadScene; if that callback never
    /// runs, load returns null.
    /// </summary>
    public static Scene load()
    {
        Scene scene = null;
        Engine.LoadScene(() => scene = new Scene());
        return scene;
    }

    private Scene()
    {
        canvas = add("Canvas", null, typeof(Canvas));
        TextController textController = add("TextController", canvas, typeof(TextController)).GetComponent<TextController>();
        player = add("PlayerController", canvas, typeof(PlayerController)).GetComponent<PlayerController>();
        // GameController, GameBarsController, AnimationCoins and an AudioSource share one object,
        // because AnimationCoins finds GameController through GetComponent on its own object; that
        // AudioSource is the one the screen reports as music.
        GameObject gameObject = add("GameController", canvas, typeof(GameController), typeof(GameBarsController), typeof(AnimationCoins), typeof(AudioSource));
        game = gameObject.GetComponent<GameController>();
        bars = gameObject.GetComponent<GameBarsController>();
        music = gameObject.GetComponent<AudioSource>();
        GameObject sounds = add("Sounds", canvas);
        // Every effect AudioSource is created under this object, which PlayerController receives
        // as soundsGroup.
        player.soundsGroup = sounds;

        title = add("Title", canvas, typeof(TitleCookies)).GetComponent<TitleCookies>();
        title.particles = add("TitleParticles", title.gameObject, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
        // Tapping the title uses the key "TitleCookies.OnPoinerDown".
        button(title.gameObject, title, "OnPoinerDown");
        add("FpsMeter", canvas, typeof(Text), typeof(FpsMeter));

        // Logo and Machine sit 1500 units up; onScreen tests only the x position, so this offset
        // does not hide them or their buttons.
        game.logoMovingPart = at(add("Logo", canvas), 0, 1500);
        GameObject machine = at(add("Machine", canvas), 0, 1500);
        game.machineMovingPart = machine;
        game.bubonRam = add("BubonRam", machine, typeof(Canvas));
        // The panel is 820 by 735; visibleItems keeps only items within half its height, 367.5, of
        // a reel's centre line.
        GameObject panel = size(add("BubonPanel", machine), 820, 735);
        game.bubonPanel = panel;
        bars.bubonPanel = panel;

        // An inactive parent makes every prototype inactive in the hierarchy, so none of them
        // counts as on screen.
        GameObject prototypes = add("SpinItems", panel);
        prototypes.SetActive(false);
        bars.spinItems = new List<GameObject>();
        foreach (ItemDefinition.ItemType type in ITEM_ORDER)
        {
            // Each prototype is 273 by 245 with on and off sprites named after its type, e.g.
            // "CHERRY on" and "CHERRY off".
            GameObject item = size(lights(add(type.ToString(), prototypes, typeof(Image), typeof(ItemDefinition), typeof(AnimationScriptItem), typeof(Rigidbody2D), typeof(Collider2D)), type.ToString()), 273, 245);
            item.GetComponent<ItemDefinition>().type = type;
            bars.spinItems.Add(item);
        }
        bars.spinItemsContainer = new List<GameObject>();
        // Each reel gets a container named Bar0 to Bar2 and a thin 200 by 10 trigger at x -273, 0
        // and 273, one item width apart; barID and trigger0 to trigger2 are set by reflection, so
        // private fields are reached too.
        for (int i = 0; i < 3; i++)
        {
            bars.spinItemsContainer.Add(add("Bar" + i, panel));
            GameObject trigger = size(at(add("Trigger" + i, panel, typeof(Rigidbody2D), typeof(Collider2D), typeof(TriggerScript)), -273 + i * 273, 0), 200, 10);
            trigger.GetComponent<Collider2D>().isTrigger = true;
            set(trigger.GetComponent<TriggerScript>(), "barID", i);
            set(bars, "trigger" + i, trigger);
        }
        bars.payLines = new List<GameObject>();
        for (int i = 0; i < 9; i++)
        {
            GameObject line = add("Payline" + (i + 1), panel, typeof(FastLineRenderer), typeof(AnimationPaylines));
            add("Line", line, typeof(MeshRenderer));
            bars.payLines.Add(line);
        }
        bars.spinSound = add("SpinSound", sounds, typeof(AudioSource)).GetComponent<AudioSource>();
        game.paylineNumbersLeft = at(add("PaylineNumbersLeft", machine), -450, 0);
        game.paylineNumbersRight = at(add("PaylineNumbersRight", machine), 450, 0);
        // Numbers 1 to 5 go to the left column at x -450 and 6 to 9 to the right; each passes its
        // index 0 to 8, so the key for number 1 is "GameController.PaylineClicked 0".
        for (int i = 0; i < 9; i++)
        {
            button(add("PaylineNumber" + (i + 1), i < 5 ? game.paylineNumbersLeft : game.paylineNumbersRight), game, "PaylineClicked", i);
        }

        GameObject headers = add("Headers", machine, typeof(Canvas));
        game.coinsTextHolderHeader = lights(add("CoinsHeader", headers, typeof(Image), typeof(AnimationScriptItem)), "coins header");
        game.lineTextHolderHeader = lights(add("LinesHeader", headers, typeof(Image), typeof(AnimationScriptItem)), "lines header");
        game.betTextHolderHeader = lights(add("BetHeader", headers, typeof(Image), typeof(AnimationScriptItem)), "bet header");
        game.totalBetTextHolderHeader = lights(add("TotalBetHeader", headers, typeof(Image), typeof(AnimationScriptItem)), "total bet header");
        game.winTextHolderHeader = lights(add("WinHeader", headers, typeof(Image), typeof(AnimationScriptItem)), "win header");
        // AnimationCoins flies coins from the Win text at (300, -600) to the Coins text at (-300,
        // -600).
        game.coinsTextHolder = at(add("Coins", machine, typeof(Text)), -300, -600);
        game.lineTextHolder = add("Lines", machine, typeof(Text));
        game.betTextHolder = add("Bet", machine, typeof(Text));
        game.totalBetTextHolder = add("TotalBet", machine, typeof(Text));
        game.winTextHolder = at(add("Win", machine, typeof(Text)), 300, -600);
        game.freeSpinsTextHolder = lights(add("FreeSpins", machine, typeof(Image), typeof(AnimationScriptItem)), "free spins");
        coinsText = game.coinsTextHolder.GetComponent<Text>();
        linesText = game.lineTextHolder.GetComponent<Text>();
        betText = game.betTextHolder.GetComponent<Text>();
        totalBetText = game.totalBetTextHolder.GetComponent<Text>();
        winText = game.winTextHolder.GetComponent<Text>();
        // The free-spins text is a child of its holder, so hiding the holder hides the text with
        // it.
        freeSpinsText = add("FreeSpinsText", game.freeSpinsTextHolder, typeof(Text)).GetComponent<Text>();
        set(textController, "coinsText", coinsText);
        set(textController, "linesText", linesText);
        set(textController, "betText", betText);
        set(textController, "totalBetText", totalBetText);
        set(textController, "winText", winText);
        set(textController, "freeSpinsText", freeSpinsText);

        // A button with its own Canvas answers the Tutorial check in tap by its own sorting layer;
        // one without, such as Line or the hold buttons, takes the layer of the nearest ancestor
        // Canvas, which here is the root.
        game.spinButton = gameButton("Spin", machine, "OnClickSpin", typeof(Canvas));
        game.lineButton = gameButton("Line", machine, "OnLineClicked");
        game.plusButton = gameButton("Plus", machine, "OnPlusPressed", typeof(Canvas));
        // Plus and minus each carry two bindings, pressed and released, reached by separate
        // commands.
        button(game.plusButton, game, "OnPlusReleased");
        game.minusButton = gameButton("Minus", machine, "OnMinusPressed", typeof(Canvas));
        button(game.minusButton, game, "OnMinusReleased");
        game.redButton = gameButton("Red", machine, "OnRedClicked", typeof(Canvas));
        game.blackButton = gameButton("Black", machine, "OnBlackClicked", typeof(Canvas));
        game.takeWinButton = gameButton("TakeWin", machine, "OnTakeWinClick", typeof(Canvas));
        // Hold1 to Hold3 call OnHold0Clicked to OnHold2Clicked, while their sprites keep the
        // 1-based names, e.g. "Hold1 on".
        game.hold0button = gameButton("Hold1", machine, "OnHold0Clicked");
        game.hold1button = gameButton("Hold2", machine, "OnHold1Clicked");
        game.hold2button = gameButton("Hold3", machine, "OnHold2Clicked");
        game.pauseButton = gameButton("Pause", machine, "OnPauseClick");
        game.paytableButton = gameButton("PaytableButton", machine, "OnPaytableClick");

        card = add("Card", machine, typeof(Image), typeof(Canvas), typeof(Card)).GetComponent<Card>();
        game.card = card.gameObject;
        // Seventeen sprites: index 0 is "back", 1 to 8 are "black 1" to "black 8", and 9 to 16 are
        // "red 9" to "red 16"; e.g. i = 9 gives "red 9".
        Sprite[] cardSprites = Enumerable.Range(0, 17).Select(i => sprite(i == 0 ? "back" : (i <= 8 ? "black " : "red ") + i)).ToArray();
        set(card, "cardSprite", cardSprites);
        card.GetComponent<Image>().sprite = cardSprites[0];
        card.flipSound = add("CardFlipSound", sounds, typeof(AudioSource)).GetComponent<AudioSource>();
        card.loseSound = add("CardLoseSound", sounds, typeof(AudioSource)).GetComponent<AudioSource>();
        card.noWinSmile = add("NoWinSmile", card.gameObject).transform;

        // The five small coins start inactive; AnimationCoins switches them on for a flight and
        // moves this object's Canvas between sorting layers.
        game.coinsSmallAnim = add("CoinsSmallAnim", canvas, typeof(Canvas));
        for (int i = 0; i < 5; i++)
        {
            add("SmallCoin" + i, game.coinsSmallAnim, typeof(Image)).SetActive(false);
        }

        game.winLogo = winLogo("WinLogo", "WIN!", sounds);
        game.greatWinLogo = winLogo("GreatWinLogo", "GREAT WIN!", sounds);
        game.jackpotLogo = winLogo("JackpotLogo", "JACKPOT!", sounds);

        // The overlay starts inactive; while it is active, tap refuses any button whose nearest
        // Canvas is not on the Tutorial layer.
        tutorialOverlay = add("TutorialOverlay", canvas, typeof(Image));
        tutorialOverlay.SetActive(false);
        game.tutorialOverlay = tutorialOverlay;
        game.tutorialDialog = add("TutorialDialog", canvas, typeof(Canvas), typeof(AnimationSubscreen));
        // The Tutorial sorting layer keeps the dialog's OK button tappable while the overlay is
        // up.
        game.tutorialDialog.GetComponent<Canvas>().sortingLayerName = "Tutorial";
        GameObject dialogPanel = add("DialogPanel", game.tutorialDialog);
        game.tutorialDialogText = add("TutorialText", dialogPanel, typeof(Text)).GetComponent<Text>();
        game.tutorialDialogButton = label(button(add("DialogButton", dialogPanel, typeof(Image)), game, "TutorialClick"), "OK");

        game.paytablePaylinesWindow = add("Paytable", canvas, typeof(AnimationSubscreen));
        label(game.paytablePaylinesWindow, "Three alike on an active payline pay bet x: WILD 1000, BAR3 100, BAR2 75, BAR1 50, CHERRY 25, PINEAPPLE 20, LEMON 15, PLUM 10, MELON 5, any three bars 15. WILD stands in for any symbol but SCATTER and CHEST.");
        label(button(add("PaytableBack", game.paytablePaylinesWindow), game, "BackFromPaytableClicked"), "Back");

        game.lostGameWindow = add("LostGame", canvas, typeof(AnimationSubscreen));
        label(game.lostGameWindow, "Out of coins! Start again with 1000 coins?");
        label(button(add("LostGameYes", game.lostGameWindow), game, "yesResetLostGame"), "Yes");
        label(button(add("LostGameNo", game.lostGameWindow), game, "noResetLostGame"), "No");
        // The window is deactivated only after its buttons are bound, because binding does not
        // need the window active.
        game.lostGameWindow.SetActive(false);

        buildMenu();
        buildChests(sounds);

        GameObject blur = add("BlurCamera", canvas, typeof(Camera), typeof(BlurCameraResizer));
        set(blur.GetComponent<BlurCameraResizer>(), "resizeToThisObject", panel);
        blurCamera = blur.GetComponent<Camera>();
    }

    /// <summary>
    /// The main menu sits at local x 0, and the options and sub menus at local x 1440, where
    /// onScreen counts them off screen whenever their world x is at least Screen.width.
    /// </summary>
    private void buildMenu()
    {
        GameObject window = add("Menu", canvas, typeof(MenuController), typeof(AnimationSubscreen));
        game.menuWindow = window;
        menu = window.GetComponent<MenuController>();
        // The menu background is a child of the root canvas, not of the menu window, so it does
        // not slide with the window.
        menu.background = add("MenuBackground", canvas, typeof(Image));

        menu.mainMenu = add("MainMenu", window);
        menuButton("Resume", menu.mainMenu, "OnResumeClicked");
        menuButton("Instructions", menu.mainMenu, "OnInstructionClicked");
        menuButton("Options", menu.mainMenu, "OnOptionsClicked");
        menuButton("Exit", menu.mainMenu, "OnExitClicked");

        menu.optionsMenu = at(add("OptionsMenu", window), 1440, 0);
        menu.musicButton = lights(menuButton("Music", menu.optionsMenu, "OnMusicClicked", typeof(Image), typeof(AnimationScriptItem)), "music");
        menu.soundsButton = lights(menuButton("Sounds", menu.optionsMenu, "OnSoundsClicked", typeof(Image), typeof(AnimationScriptItem)), "sounds");
        menuButton("Languages", menu.optionsMenu, "OnLanguagesClicked");
        menuButton("Reset", menu.optionsMenu, "OnResetClicked");
        menuButton("About", menu.optionsMenu, "OnAboutClicked");
        menuButton("OptionsBack", menu.optionsMenu, "OnOptionsBackClicked");

        menu.subMenu = at(add("SubMenu", window), 1440, 0);
        menu.Instructions = add("InstructionsPanel", menu.subMenu);
        label(menu.Instructions, "Spin the three reels. Three alike on an active payline win; a WILD stands in on either side, and any three bars pay too. Two scatters give 3 free spins, three give 5. Two chests open the chest bonus. After a win, take it or double it on red or black. After a spin without a win, hold up to two reels.");
        menuButton("InstructionsBack", menu.Instructions, "hideInstructions");
        menu.Languages = add("LanguagesPanel", menu.subMenu);
        menu.langButtonsList = new List<AnimationScriptItem>();
        for (int i = 0; i < LANGUAGES.Length; i++)
        {
            // Each language button is bound with its index, giving keys from
            // "MenuController.OnChangeLanguage 0" to "MenuController.OnChangeLanguage 5".
            GameObject language = lights(label(button(add("Language" + i, menu.Languages, typeof(Image), typeof(AnimationScriptItem)), menu, "OnChangeLanguage", i), LANGUAGES[i]), LANGUAGES[i]);
            menu.langButtonsList.Add(language.GetComponent<AnimationScriptItem>());
        }
        menuButton("LanguagesBack", menu.Languages, "hideLanguages");
        menu.ResetGame = add("ResetPanel", menu.subMenu);
        label(menu.ResetGame, "Reset the game? Your coins start again at 1000.");
        // A bool argument prints as "True" or "False" and is lowercased, so the commands are
        // "MenuController.resetClicked true" and "MenuController.resetClicked false".
        label(button(add("ResetYes", menu.ResetGame), menu, "resetClicked", true), "Yes");
        label(button(add("ResetNo", menu.ResetGame), menu, "resetClicked", false), "No");
        menu.about = add("AboutPanel", menu.subMenu);
        label(menu.about, "Slot machine: three reels, nine paylines.");
        menuButton("AboutBack", menu.about, "hideAbout");
        // subMenu is deactivated last, after each of its panels; all of them start hidden.
        foreach (GameObject panel in new[] { menu.Instructions, menu.Languages, menu.ResetGame, menu.about, menu.subMenu })
        {
            panel.SetActive(false);
        }
    }

    private void buildChests(GameObject sounds)
    {
        GameObject window = add("Chests", canvas, typeof(ChestsController));
        game.chestWindow = window;
        chests = window.GetComponent<ChestsController>();
        chests.background = add("ChestBackground", window, typeof(Image));
        chests.chestWindow = add("ChestWindow", window);
        chests.chests = new GameObject[6];
        for (int i = 0; i < chests.chests.Length; i++)
        {
            // Chests are named Chest1 to Chest6 but bound with indexes 0 to 5, so tapping Chest1
            // is "ChestsController.chestSelected 0".
            chests.chests[i] = button(add("Chest" + (i + 1), chests.chestWindow, typeof(Image)), chests, "chestSelected", i);
            // The value texts start disabled, so the screen's list of texts skips them until they
            // are enabled.
            add("ChestValue" + (i + 1), chests.chests[i], typeof(Text)).GetComponent<Text>().enabled = false;
        }
        chests.openingSprites = new[] { sprite("closed"), sprite("opening"), sprite("open") };
        chests.openedSprites = new[] { sprite("open"), sprite("3 free spins"), sprite("5 free spins"), sprite("empty"), sprite("coins") };
        chests.winChestParticle = add("ChestParticles", window, typeof(ParticleSystem)).GetComponent<ParticleSystem>();
        chests.openSound = add("ChestOpenSound", sounds, typeof(AudioSource)).GetComponent<AudioSource>();
        chests.winSound = add("ChestWinSound", sounds, typeof(AudioSource)).GetComponent<AudioSource>();
        chests.loseSound = add("ChestLoseSound", sounds, typeof(AudioSource)).GetComponent<AudioSource>();
    }

    /// <summary>
    /// A win logo is an image with on and off sprites named after it, a label with the given text,
    /// and an AnimationWin that holds a particle object and a sound from the Sounds group.
    /// </summary>
    private GameObject winLogo(string name, string text, GameObject sounds)
    {
        GameObject logo = label(lights(add(name, canvas, typeof(Image), typeof(AnimationScriptItem), typeof(AnimationWin)), name), text);
        AnimationWin animation = logo.GetComponent<AnimationWin>();
        animation.particleSystem = add(name + "Particles", logo, typeof(ParticleSystem));
        animation.winSound = add(name + "Sound", sounds, typeof(AudioSource)).GetComponent<AudioSource>();
        return logo;
    }

    /// <summary>
    /// Every game button gets an Image and an AnimationScriptButton before any extra types, and its
    /// sprites are named after the button, e.g. "Spin on".
    /// </summary>
    private GameObject gameButton(string name, GameObject parent, string method, params Type[] types)
    {
        return lights(button(add(name, parent, new[] { typeof(Image), typeof(AnimationScriptButton) }.Concat(types).ToArray()), game, method), name);
    }

    /// <summary>
    /// Names ending in "Back" are labelled "Back"; other names label themselves. A menu button has
    /// no Image unless one is passed in.
    /// </summary>
    private GameObject menuButton(string name, GameObject parent, string method, params Type[] types)
    {
        return label(button(add(name, parent, types), menu, method), name.EndsWith("Back") ? "Back" : name);
    }

    /// <summary>
    /// Builds the command key and stores the binding; e.g. chests with arg 2 gives
    /// "ChestsController.chestSelected 2".
    /// </summary>
    private GameObject button(GameObject gameObject, MonoBehaviour target, string method, object arg = null)
    {
        string command = target.GetType().Name + "." + method + (arg == null ? "" : " " + arg.ToString().ToLowerInvariant());
        buttons[command] = new Button { gameObject = gameObject, target = target, method = method, arg = arg };
        return gameObject;
    }

    /// <summary>
    /// Taps the button bound to a command such as "GameController.OnClickSpin" or "ChestsController.chestSelected 2",
    /// when it is on screen and not under the tutorial overlay; else says why nothing happened.
    /// </summary>
    public string tap(string command)
    {
        Button b;
        if (!buttons.TryGetValue(command, out b))
        {
            return "there is no button for " + command;
        }
        // && binds tighter than ||, so a button is refused when it is off screen, or when the
        // overlay is active and its nearest Canvas is not on the Tutorial layer; every object
        // built here has the root Canvas as an ancestor.
        if (!onScreen(b.gameObject) || tutorialOverlay.activeInHierarchy && b.gameObject.GetComponentInParent<Canvas>().sortingLayerName != "Tutorial")
        {
            return "nothing to tap: " + command + " is not on screen";
        }
        Engine.Tap();
        // GetMethod finds public methods only and throws if the name is overloaded;
        // DoNotWrapExceptions lets an exception from the method surface as itself rather than as a
        // TargetInvocationException, and a null arg means no parameters are passed.
        b.target.GetType().GetMethod(b.method).Invoke(b.target, BindingFlags.DoNotWrapExceptions, null, b.arg == null ? null : new[] { b.arg }, null);
        return null;
    }

    /// <summary>
    /// An object counts as on screen only when it is active in the hierarchy, no transform from
    /// itself up to the root has a zero x or y scale, and its world x is within Screen.width of
    /// zero.
    /// </summary>
    public static bool onScreen(GameObject gameObject)
    {
        if (!gameObject.activeInHierarchy)
        {
            return false;
        }
        for (Transform t = gameObject.transform; t != null; t = t.parent)
        {
            // The comparison is exact, so an object whose scale is tweening down still counts as
            // on screen until the scale reaches 0.
            if (t.localScale.x == 0 || t.localScale.y == 0)
            {
                return false;
            }
        }
        // Only x is tested, matching the horizontal slides; an object 1500 units up still counts
        // as on screen.
        return Math.Abs(gameObject.transform.position.x) < Screen.width;
    }

    /// <summary>
    /// The three items of a reel that show in the panel, bottom row first (the order the paylines count in).
    /// </summary>
    public ItemDefinition[] visibleItems(int bar)
    {
        // With the 735-high panel, half is 367.5; an item at local y 400 is dropped and one at
        // -245 is kept, and sorting by ascending y puts the bottom row first.
        float half = bars.bubonPanel.GetComponent<RectTransform>().sizeDelta.y / 2;
        return bars.spinItemsContainer[bar].GetComponentsInChildren<ItemDefinition>()
            .Where(i => Math.Abs(i.transform.localPosition.y) < half)
            .OrderBy(i => i.transform.localPosition.y).Take(3).ToArray();
    }

    private static GameObject add(string name, GameObject parent, params Type[] types)
    {
        // A RectTransform comes first so size can always set sizeDelta; passing false to SetParent
        // keeps the local position, scale and rotation unchanged under the new parent.
        GameObject gameObject = new GameObject(name, new[] { typeof(RectTransform) }.Concat(types).ToArray());
        if (parent != null)
        {
            gameObject.transform.SetParent(parent.transform, false);
        }
        return size(gameObject, 100, 100);
    }

    private static GameObject at(GameObject gameObject, float x, float y)
    {
        gameObject.transform.localPosition = new Vector3(x, y, 0);
        return gameObject;
    }

    private static GameObject size(GameObject gameObject, float width, float height)
    {
        gameObject.GetComponent<RectTransform>().sizeDelta = new Vector2(width, height);
        return gameObject;
    }

    private static GameObject label(GameObject gameObject, string text)
    {
        // The label is a child named after its parent plus "Label".
        add(gameObject.name + "Label", gameObject, typeof(Text)).GetComponent<Text>().text = text;
        return gameObject;
    }

    /// <summary>
    /// Precondition: the object carries an Image and an AnimationScriptItem or a subclass of it.
    /// The sprites are named "&lt;name&gt; on" and "&lt;name&gt; off", and the object starts
    /// showing the off sprite.
    /// </summary>
    private static GameObject lights(GameObject gameObject, string name)
    {
        AnimationScriptItem lights = gameObject.GetComponent<AnimationScriptItem>();
        lights.onDefault = sprite(name + " on");
        lights.offDefault = sprite(name + " off");
        gameObject.GetComponent<Image>().sprite = lights.offDefault;
        return gameObject;
    }

    private static Sprite sprite(string name)
    {
        // The sprites carry only a name, which is what the screen prints for cards and chests.
        return new Sprite { name = name };
    }

    private static void set(object target, string field, object value)
    {
        // GetField with these flags finds public and private instance fields declared on or
        // inherited by the type, but not private fields declared in a base class; a name that is
        // not found gives null here, and SetValue then throws a NullReferenceException.
        target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
    }
}
