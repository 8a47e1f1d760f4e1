/*
 * Runs a slot-machine screen around one static state machine, changeGameState, which reacts to
 * each GameState by saving player data, handling the hold buttons, auto-starting free spins or
 * switching on the take-win and red/black buttons. A spin starts in SpinClickHandle, which charges
 * the bet or uses up a free spin and hands off to GameBarsController; on SPINNING_FINISHED,
 * handleSpinFinished evaluates the bars and either counts the win up through coroutines or moves
 * straight to the next state. Coins, the pending win, the bet and the free-spin count all live in
 * PlayerController.Data; each counting coroutine steps the value frame by frame and then sets the
 * exact total. A numbered tutorial advances through TutorialClick, lifting chosen widgets onto the
 * "Tutorial" sorting layer and dropping them back later. Update lowers the frame rate when the
 * player is idle and maps Escape to the paytable or pause menu.
 */
using System;
using System.Collections;
using DG.Tweening;
using SmartLocalization;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Awake stores the instance in the static Game field, which is how the static changeGameState
/// reaches instance members, so nothing may change state before Awake runs.
/// </summary>
public class GameController : MonoBehaviour {

	public static GameController Game;
	/// <summary>
	/// Before the first change this holds the enum's zero value; changeGameState records that zero
	/// as IDLE in previousState.
	/// </summary>
	public static GameState currentState;
	public static GameState previousState;

    [HideInInspector]
    public int CURRENT_WIN_MULTIPLIER;
    /// <summary>
    /// addWinCoins picks the win logo from this: 100 or more shows the jackpot logo, 25 to 99 the
    /// great-win logo, anything lower the plain win logo. SpinClickHandle resets it to 0.
    /// </summary>
    public int CURRENT_WIN_MAX_SINGLE_MUL = 0;
    
    public GameObject logoMovingPart;
    public GameObject machineMovingPart;
    public  GameObject spinButton;
    public  GameObject lineButton;
    public  GameObject plusButton;
    public  GameObject minusButton;
    public  GameObject redButton;
    public  GameObject blackButton;
    public  GameObject pauseButton;
    public  GameObject takeWinButton;
    public  GameObject hold0button;
    public  GameObject hold1button;
    public  GameObject hold2button;
    public  GameObject paytableButton;

    /// <summary>
    /// Cached in Awake so the tutorial and the state handlers can start and stop button blinking
    /// without repeated lookups.
    /// </summary>
    private AnimationScriptButton spinButtonAnim;
    private AnimationScriptButton lineButtonAnim;
    private AnimationScriptButton plusButtonAnim;
    private AnimationScriptButton minusButtonAnim;
    private AnimationScriptButton redButtonAnim;
    private AnimationScriptButton blackButtonAnim;
    private AnimationScriptButton takeWinButtonAnim;

    public  GameObject coinsSmallAnim;
    
    public GameObject winTextHolder;
    public GameObject lineTextHolder;
    public GameObject betTextHolder;
    public GameObject totalBetTextHolder;
    public GameObject coinsTextHolder;
    public GameObject freeSpinsTextHolder;

    public GameObject winTextHolderHeader;
    public GameObject lineTextHolderHeader;
    public GameObject betTextHolderHeader;
    public GameObject totalBetTextHolderHeader;
    public GameObject coinsTextHolderHeader;

    public GameObject card;
    private Card cardScript;

    private AnimationCoins animationCoins;

    public GameObject winLogo;
    public GameObject greatWinLogo;
    public GameObject jackpotLogo;

    public GameObject tutorialOverlay;
    public Text tutorialDialogText;

    public GameObject bubonPanel;
    public GameObject bubonRam;
    public GameObject chestWindow;
    public GameObject lostGameWindow;

    public GameObject paytablePaylinesWindow;
    public GameObject menuWindow;

    public GameObject tutorialDialog;
    public GameObject tutorialDialogButton;

    public GameObject paylineNumbersLeft;
    public GameObject paylineNumbersRight;

    private AnimationSubscreen tutorialDialogAnimator;

    private AudioSource audioSource;

    public GameBarsController gameBarsController;
    private ChestsController chestsController;

    /// <summary>
    /// Loop flag for lightUpHoldButtons; SpinClickHandle clears it, and the loop exits the next
    /// time it checks the flag, up to one 2.1 s cycle later.
    /// </summary>
    private bool holdAnimControl;
    /// <summary>
    /// Level of the current win streak (1 to 3, or more after repeated doubles): set from the win
    /// size in addWinCoins, increased by each doubleWin, reset to 0 at each spin. While doubling it
    /// picks the logo.
    /// </summary>
    private int numOfCardsInRow;

    /// <summary>
    /// Set when a take-win transfer starts and cleared at its end, so repeated taps cannot start a
    /// second transfer over the same win.
    /// </summary>
    private bool takeWinLock;
    /// <summary>
    /// Set when a spin uses up a free spin; decreaseFreeSpins clears it as soon as the last free
    /// spin is taken, so the result of that last spin goes through the normal path.
    /// </summary>
    private bool isFreeSpinning;

    /// <summary>
    /// Time of the most recent key or touch, used by Update for the idle frame-rate drop.
    /// </summary>
    private float lastInputTime;

    private int previousStateLock;

    public static bool TUTORIAL_ON = false;
    /// <summary>
    /// Index of the step the next TutorialClick call will run; each call increments it, and passing
    /// 11 ends the tutorial.
    /// </summary>
    public static int tutorialState = 0;

    /// <summary>
    /// Cleared while a spin result is being evaluated and set again when the next spin starts;
    /// while false, OnPauseClick and Escape do nothing.
    /// </summary>
    public static bool canPause = true;

    [HideInInspector]
    public static float startSpinTime = 0f;
    [HideInInspector]
    public static System.Random random;

    [HideInInspector]
    public static float pauseTime = 0f;
    [HideInInspector]
    public static float wholePauseTime = 0f;

    /// <summary>
    /// One flag per hold button. It stays set through the following spin and is replaced by a fresh
    /// all-false array on every entry to IDLE and on a free-spin take-win.
    /// </summary>
    public static bool[] holdStates = new bool[3];
    /// <summary>
    /// Set only by changeGameState; HoldClicked ignores clicks while it is false.
    /// </summary>
    private bool canHold = false;

    /// <summary>
    /// While true, Update skips Escape handling so the lost-game window cannot be paused over.
    /// </summary>
    private bool lostGameDialogVisible;

    // Use this for initialization
    void Awake () {
	    Game = this;

        // One shared generator for the whole game, created once per scene load.
        random = new System.Random();

        // Initialises DOTween with tween recycling on before any tween is created in doOnStart.
        DOTween.Init(true);

	    gameBarsController = GetComponent<GameBarsController> ();
        // chestWindow must carry a ChestsController; the bonus paths call showChestsWindow on it.
        chestsController = chestWindow.GetComponent<ChestsController>();
	    cardScript = card.GetComponent<Card> ();
	    animationCoins = GetComponent<AnimationCoins> ();

        spinButtonAnim = spinButton.GetComponent<AnimationScriptButton>();
        lineButtonAnim = lineButton.GetComponent<AnimationScriptButton>();
        plusButtonAnim = plusButton.GetComponent<AnimationScriptButton>();
        minusButtonAnim = minusButton.GetComponent<AnimationScriptButton>();
        redButtonAnim = redButton.GetComponent<AnimationScriptButton>();
        blackButtonAnim = blackButton.GetComponent<AnimationScriptButton>();
        takeWinButtonAnim = takeWinButton.GetComponent<AnimationScriptButton>();


        audioSource = GetComponent<AudioSource>();

        // These windows start hidden and are shown only by the tutorial, the paytable and the
        // pause handlers.
        tutorialDialog.SetActive (false);
        paytablePaylinesWindow.SetActive (false);
        menuWindow.SetActive (false);
    }
	
	// Use this for initialization
	void Start () {

		// Only fetched when the tutorial will run. TutorialClick dereferences
		// tutorialDialogAnimator, so it must not be reached when showTutorial is off. This also
		// replaces the inspector value of tutorialDialogButton with the dialog's child at path
		// 0/1.
		if(PlayerController.Data.showTutorial){
			tutorialDialogAnimator = tutorialDialog.GetComponent<AnimationSubscreen>();
			tutorialDialogButton = tutorialDialog.transform.GetChild(0).GetChild(1).gameObject;
		}

		if(PlayerController.Data.music){
			startMusic();
		}
			
		// Sound effects are muted through PlayerController; music is handled here by startMusic.
		if(!PlayerController.Data.sounds){
			PlayerController.Player.disableSounds();
		}

		StartCoroutine (doOnStart());
    }

    private IEnumerator doOnStart(){
        
        // Holds the intro for 1.5 s, then slides the logo to y = 0 in 0.4 s.
        yield return new WaitForSeconds(1.5f);

        logoMovingPart.transform.DOMoveY(0, 0.4f).SetEase(Ease.Linear);
        // Waits one frame so the machine slide starts a frame after the logo slide.
        yield return new WaitForEndOfFrame ();

        // Gameplay starts only once the machine has finished sliding in. IDLE is skipped if the
        // state is already SPINNING_FINISHED_TAKEWIN, so a win waiting to be collected is kept
        // rather than cleared by the IDLE handling. The tutorial's first step runs here, and the
        // frame rate drops to 30 after the intro.
        machineMovingPart.transform.DOMoveY(0, 0.4f).SetEase(Ease.Linear).OnComplete(delegate () {
            gameBarsController.wakeUpRigidBodies();
            if(currentState != GameState.SPINNING_FINISHED_TAKEWIN)
            {
                changeGameState (GameState.IDLE);
            }
		    if(PlayerController.Data.showTutorial){
                TutorialClick();
            }
            Application.targetFrameRate = 30;
        });
    }

    /// <summary>
    /// Advances the tutorial after 0.25 s; used where a step should follow a finished animation or
    /// a released button rather than the click itself.
    /// </summary>
    private IEnumerator delayedTestClick(){
        yield return new WaitForSeconds (0.25f);
		TutorialClick();
    }

	/// <summary>
	/// Runs the step for the current tutorialState, then increments it. Widgets are highlighted by
	/// moving their Canvas to the "Tutorial" sorting layer; a nested Canvas with overrideSorting
	/// needs its own GraphicRaycaster to take clicks, so clickable ones get one too, and both are
	/// destroyed when the step ends. Steps 2, 4 and 7 only hide the dialog or do nothing while the
	/// player acts, and the game handlers call this method when the expected action happens.
	/// </summary>
	public void TutorialClick(){

        // Set on every call; only the teardown after the last step clears it.
        TUTORIAL_ON = true;

        switch(tutorialState){
            case 0:
                tutorialOverlay.SetActive (true);
				tutorialDialog.SetActive (true);
                lineButtonAnim.stopAnimation ();
                plusButtonAnim.stopAnimation ();
                minusButtonAnim.stopAnimation ();
                spinButtonAnim.stopAnimation ();

                // Steps 1 and 8 read this Canvas with GetComponent, so step 0 must run before
                // them.
                bubonPanel.AddComponent<Canvas> ();

                tutorialDialogText.text = LanguageManager.Instance.GetTextValue ("TUT_2");

                coinsTextHolderHeader.GetComponentInParent<Canvas> ().sortingLayerName = "Tutorial";
                coinsTextHolderHeader.GetComponent<AnimationScriptItem> ().setOnState ();
                break;

            case 1:
				tutorialDialogButton.SetActive (false);
				coinsTextHolderHeader.GetComponentInParent<Canvas> ().sortingLayerName = "Default";
                coinsTextHolderHeader.GetComponent<AnimationScriptItem> ().setOffState ();

                // Fixes a known configuration: later checks expect lines to be 5 when the line
                // button is first tapped, 9 when line cycling stops, and a bet of 5 at step 5.
                gameBarsController.activePaylines = 4;
                gameBarsController.selectActivePaylines ();

                PlayerController.Data.lines = 5;
                PlayerController.Data.currentBet = 1;
                TextController.Texts.reloadCoinsValues ();

                tutorialDialogAnimator.HideDialogRightAndShow();
                tutorialDialogText.text = LanguageManager.Instance.GetTextValue("TUT_3") + LanguageManager.Instance.GetTextValue("TUT_4") + LanguageManager.Instance.GetTextValue("TUT_5");

                lineTextHolderHeader.GetComponentInParent<Canvas> ().sortingLayerName = "Tutorial";
                lineTextHolderHeader.GetComponent<AnimationScriptItem> ().setOnState ();

				// Assumes bubonRam already carries a Canvas; only its layer and order change here,
				// and step 8 restores them to Default and -1.
				bubonRam.GetComponent<Canvas> ().sortingLayerName = "Tutorial";
				bubonRam.GetComponent<Canvas> ().sortingOrder = 0;
				
				bubonPanel.GetComponent<Canvas> ().overrideSorting = true;
                bubonPanel.GetComponent<Canvas> ().sortingOrder = 0;
				bubonPanel.GetComponent<Canvas> ().sortingLayerName = "Tutorial";  

                gameBarsController.bringPaylinesToFront ();               
                // These canvases are added here and destroyed in step 8.
                paylineNumbersLeft.AddComponent<Canvas> ().overrideSorting = true;
                paylineNumbersLeft.GetComponent<Canvas> ().sortingOrder = 1;
                paylineNumbersRight.AddComponent<Canvas> ().overrideSorting = true;
                paylineNumbersRight.GetComponent<Canvas> ().sortingOrder = 1;

                paylineNumbersLeft.GetComponent<Canvas> ().sortingLayerName = "Tutorial";
                paylineNumbersRight.GetComponent<Canvas> ().sortingLayerName = "Tutorial";


                // Makes the line button clickable above the overlay. Step 3 removes both
                // components.
                lineButton.AddComponent<Canvas> ().overrideSorting = true;
                lineButton.AddComponent<GraphicRaycaster> ();
				lineButton.GetComponent<Canvas> ().sortingLayerName = "Tutorial";
                lineButtonAnim.startAnimation ();
                break;

            // The player now taps the line button. OnLineClicked ran this step when lines was 5,
            // and it runs step 3 through delayedTestClick once cycling reaches 9 lines.
            case 2:
                tutorialDialogAnimator.HideDialog();
                break;

            case 3:
                gameBarsController.bringPaylinesBack ();
                lineButtonAnim.stopAnimation ();

                lineTextHolderHeader.GetComponentInParent<Canvas> ().sortingLayerName = "Default";
                lineTextHolderHeader.GetComponent<AnimationScriptItem> ().setOffState ();
                
                Destroy(lineButton.GetComponent<GraphicRaycaster>());
                Destroy(lineButton.GetComponent<Canvas>());

                tutorialDialogText.text = LanguageManager.Instance.GetTextValue ("TUT_6") + LanguageManager.Instance.GetTextValue ("TUT_7");
                tutorialDialogAnimator.ShowDialog();

                plusButtonAnim.startAnimation ();
                minusButtonAnim.startAnimation ();
                plusButton.AddComponent<GraphicRaycaster> ();
                // Works on the nearest Canvas on the button or its parents; step 5 destroys that
                // same component with the same lookup.
                plusButton.GetComponentInParent<Canvas> ().overrideSorting = true;
                plusButton.GetComponentInParent<Canvas> ().sortingLayerName = "Tutorial";

                minusButton.AddComponent<GraphicRaycaster> ();
                minusButton.GetComponentInParent<Canvas> ().overrideSorting = true;
                minusButton.GetComponentInParent<Canvas> ().sortingLayerName = "Tutorial";


                betTextHolderHeader.GetComponentInParent<Canvas> ().sortingLayerName = "Tutorial";
                betTextHolderHeader.GetComponent<AnimationScriptItem>().setOnState();
                break;

            // Left empty: a press on plus or minus at state 4 calls in here and moves the counter
            // to 5 without further changes.
            case 4:
                break;

            // Reached when the plus button is released with the bet at 5; OnPlusPressed refuses to
            // raise the bet further at that point.
            case 5:
                tutorialDialogAnimator.HideDialogRightAndShow();
                tutorialDialogButton.SetActive (true);
                tutorialDialogText.text = LanguageManager.Instance.GetTextValue ("TUT_8");
                plusButtonAnim.stopAnimation ();
                minusButtonAnim.stopAnimation ();

                Destroy(plusButton.GetComponentInParent<GraphicRaycaster>());
                Destroy(plusButton.GetComponentInParent<Canvas>());

                Destroy(minusButton.GetComponentInParent<GraphicRaycaster>());
                Destroy(minusButton.GetComponentInParent<Canvas>());

                betTextHolderHeader.GetComponentInParent<Canvas> ().sortingLayerName = "Default";
                betTextHolderHeader.GetComponent<AnimationScriptItem>().setOffState();

                totalBetTextHolderHeader.GetComponentInParent<Canvas> ().sortingLayerName = "Tutorial";
                totalBetTextHolderHeader.GetComponent<AnimationScriptItem>().setOnState();
                break;

            case 6:

                tutorialDialogAnimator.HideDialogRightAndShow();
                tutorialDialogText.text = LanguageManager.Instance.GetTextValue ("TUT_9");
				tutorialDialogButton.SetActive (false);

                totalBetTextHolderHeader.GetComponentInParent<Canvas> ().sortingLayerName = "Default";
                totalBetTextHolderHeader.GetComponent<AnimationScriptItem>().setOffState();

                spinButtonAnim.startAnimation ();

                // Unlike the other buttons, spinButton is expected to carry a Canvas already; only
                // a raycaster is added, and step 8 destroys both.
                spinButton.AddComponent<GraphicRaycaster> ();
				spinButton.GetComponent<Canvas> ().overrideSorting = true;
				spinButton.GetComponent<Canvas> ().sortingLayerName = "Tutorial";

                gameBarsController.bringPaylinesToFront();
                break;

            // Called from OnClickSpin at state 7, so the dialog hides as the tutorial spin starts.
            case 7:
                tutorialDialogAnimator.HideDialog();
                break;

            // Run from addWinCoins after the tutorial spin's win has been counted, with
            // tutorialState at 8.
            case 8:
                takeWinButtonAnim.stopAnimation ();
                redButtonAnim.stopAnimation ();
                blackButtonAnim.stopAnimation ();

                tutorialDialogButton.SetActive (true);
                tutorialDialogText.text = LanguageManager.Instance.GetTextValue ("TUT_10");
                tutorialDialogAnimator.ShowDialog();

                // Sorting order -2 drops the panel back below the elements that were raised.
                bubonPanel.GetComponent<Canvas> ().sortingLayerName = "Default";
                bubonPanel.GetComponent<Canvas> ().sortingOrder = -2;

                winTextHolderHeader.GetComponentInParent<Canvas> ().sortingLayerName = "Tutorial";
                winTextHolderHeader.GetComponent<AnimationScriptItem> ().setOnState ();

                gameBarsController.bringPaylinesBack ();

                Destroy(paylineNumbersLeft.GetComponent<Canvas> ());
                Destroy(paylineNumbersRight.GetComponent<Canvas> ());

				bubonRam.GetComponent<Canvas> ().sortingLayerName = "Default";
				bubonRam.GetComponent<Canvas> ().sortingOrder = -1;

                spinButtonAnim.stopAnimation ();
				
                Destroy(spinButton.GetComponent<GraphicRaycaster>());
                Destroy(spinButton.GetComponent<Canvas>());
                break;

            // Highlights the card and the red/black buttons so the player can double the win.
            case 9:
                tutorialDialogAnimator.HideDialogRightAndShow();
                tutorialDialogText.text = LanguageManager.Instance.GetTextValue ("TUT_11") + LanguageManager.Instance.GetTextValue ("TUT_12");
				tutorialDialogButton.SetActive (false);

                card.GetComponent<Canvas> ().sortingLayerName = "Tutorial";

                redButtonAnim.startAnimation ();
                blackButtonAnim.startAnimation ();

                redButton.AddComponent<GraphicRaycaster> ();
                redButton.GetComponent<Canvas> ().overrideSorting = true;
                redButton.GetComponent<Canvas> ().sortingLayerName = "Tutorial";

                blackButton.AddComponent<GraphicRaycaster> ();
                blackButton.GetComponent<Canvas> ().overrideSorting = true;
                blackButton.GetComponent<Canvas> ().sortingLayerName = "Tutorial";

                break;
                
            // Run from addWinCoins at state 10, after a doubled win has been counted; it switches
            // the highlight from red/black to take-win and the coin pile.
            case 10:
                redButtonAnim.stopAnimation ();
                blackButtonAnim.stopAnimation ();

                tutorialDialogAnimator.HideDialogRightAndShow();
                tutorialDialogText.text = LanguageManager.Instance.GetTextValue ("TUT_13");

                animationCoins.bringToTutorial ();

                takeWinButtonAnim.startAnimation ();

                takeWinButton.AddComponent<GraphicRaycaster> ();
                takeWinButton.GetComponent<Canvas> ().overrideSorting = true;
                takeWinButton.GetComponent<Canvas> ().sortingLayerName = "Tutorial";

                coinsTextHolderHeader.GetComponentInParent<Canvas> ().sortingLayerName = "Tutorial";
                coinsTextHolderHeader.GetComponent<AnimationScriptItem> ().setOnState ();

                card.GetComponent<Canvas> ().sortingLayerName = "Default";

                Destroy(redButton.GetComponent<GraphicRaycaster>());
                Destroy(redButton.GetComponent<Canvas>());
                Destroy(blackButton.GetComponent<GraphicRaycaster>());
                Destroy(blackButton.GetComponent<Canvas>());
                break;
        }

        Log.l("test click" + tutorialState);
		tutorialState++;

		// There is no case 11: the call OnTakeWinClick makes at state 11 runs no step, moves the
		// counter to 12 and lands here. The Tutorial-layer overrides left from steps 10 and 8 are
		// undone, the flag is saved so the tutorial does not run again, and normal button blinking
		// returns.
		if (tutorialState > 11) {
			Destroy(takeWinButton.GetComponent<GraphicRaycaster>());
			Destroy(takeWinButton.GetComponent<Canvas>());
			
			winTextHolderHeader.GetComponentInParent<Canvas> ().sortingLayerName = "Default";
			winTextHolderHeader.GetComponent<AnimationScriptItem> ().stopAnimation ();

            animationCoins.sendBack ();

            coinsTextHolderHeader.GetComponentInParent<Canvas>().sortingLayerName = "Default";
            coinsTextHolderHeader.GetComponent<AnimationScriptItem>().stopAnimation();

            Destroy(redButton.GetComponent<GraphicRaycaster>());
            Destroy(redButton.GetComponent<Canvas>());
            Destroy(blackButton.GetComponent<GraphicRaycaster>());
            Destroy(blackButton.GetComponent<Canvas>());

			TUTORIAL_ON = false;

			PlayerController.Data.showTutorial = false;
			PlayerController.Save ();
			
            tutorialOverlay.SetActive (false);

			tutorialDialog.SetActive (false);
			
            setButtonsForNewSpin();
        }
	}

    /// <summary>
    /// Static entry point for every state change, working on the Game instance. States with no case
    /// (PAYTABLE, MENU, SPINNING_FINISHED_TIPCARD) are only recorded.
    /// </summary>
    public static void changeGameState(GameState newState) {

        // A zero current state counts as IDLE, so the first transition never records the zero
        // value as the previous state.
        previousState = currentState == 0 ? GameState.IDLE : currentState;
        currentState = newState;
        Log.l("NewGamestate: " + currentState + " && PreviousState: " + previousState);
        switch (newState){

            case GameState.IDLE:
                // Player data is saved on every return to IDLE.
                PlayerController.Save();
                // Holds are offered only after a spin that went straight to IDLE with no free
                // spins. If any hold was set for that spin, holding is refused this round.
                // Example: button 1 held on the last spin means canHold becomes false and
                // holdStates is cleared below.
                if (previousState == GameState.SPINNING_FINISHED){
                    if (PlayerController.Data.numberOfFreeSpins == 0){
                        if (holdStates[0] || holdStates[1] || holdStates[2]){
                            Game.canHold = false;
                        }else{
                            // The coroutine is started by name so the StopCoroutine by name just
                            // before it can end an earlier blink loop first; otherwise two loops
                            // would run together.
                            Game.StopCoroutine("lightUpHoldButtons");
                            Game.StartCoroutine("lightUpHoldButtons");
                            Game.canHold = true;
                        }
                    }
                }
                else if (previousState == GameState.SPINNING_FINISHED_TAKEWIN || previousState == GameState.SPINNING_FINISHED_TIPCARD
                || previousState == GameState.SPINNING_FINISHED_CHESTS) {
                    Game.canHold = false;
                    Game.gameBarsController.stopAllItemAnimations();
                    Game.gameBarsController.deselectAllPaylines();
                }

                // Clears every hold on each entry to IDLE, after the check above has read the old
                // flags.
                holdStates = new bool[3];
                Game.hold0button.GetComponent<AnimationScriptButton>().setOffState();
                Game.hold1button.GetComponent<AnimationScriptButton>().setOffState();
                Game.hold2button.GetComponent<AnimationScriptButton>().setOffState();
                // With free spins left, the next spin starts by itself after delayedSpinStart's
                // pause.
                if(PlayerController.Data.numberOfFreeSpins > 0){
                    Game.stopTakeWinRedBlackAnimation();
                    Game.StartCoroutine(Game.delayedSpinStart());
                }else{
                    Game.setButtonsForNewSpin();
                    // With no coins left, the spin path runs at once, so SpinClickHandle shows the
                    // lost-game window or adjustBetToCurrentBalance lowers the bet.
                    if(PlayerController.Data.coins == 0){
                        Game.SpinClickHandle();
                    }
                }
                break;

            case GameState.SPINNING:
                Game.turnOfButtonsWhilePlaying();
                break;

            case GameState.SPINNING_FINISHED:
                Game.handleSpinFinished();
                break;

            // During free spins a collectable win does not wait for the player: holds are cleared
            // and the next spin starts at once.
            case GameState.SPINNING_FINISHED_TAKEWIN:
                if(PlayerController.Data.numberOfFreeSpins > 0){
                    Game.canHold = false;
                    holdStates = new bool[3];
                    Game.hold0button.GetComponent<AnimationScriptButton>().setOffState();
                    Game.hold1button.GetComponent<AnimationScriptButton>().setOffState();
                    Game.hold2button.GetComponent<AnimationScriptButton>().setOffState();
                    Game.SpinClickHandle();
                }else{
                    Game.turnOnButtonsAfterSpin();
                }
                break;
            
            // Nothing to do here; chestsController drives the bonus window.
            case GameState.SPINNING_FINISHED_CHESTS:
                break;
        }
    }

    /// <summary>
    /// Reads previousState when it starts: 0.5 s after a take-win or chests round, 1.65 s after any
    /// other state.
    /// </summary>
    private IEnumerator delayedSpinStart(){
        if (previousState == GameState.SPINNING_FINISHED_CHESTS || previousState == GameState.SPINNING_FINISHED_TAKEWIN){
            yield return new WaitForSeconds(0.5f);
        }else{
            yield return new WaitForSeconds(1.65f);
        }
        SpinClickHandle();
    }

    /// <summary>
    /// Lights the three hold buttons in turn 0.1 s apart, keeps them lit 0.6 s, turns them off 0.1
    /// s apart and rests 1 s, which makes a 2.1 s cycle. Buttons whose hold is set are skipped, so
    /// they keep the on state HoldClicked gave them.
    /// </summary>
    private IEnumerator lightUpHoldButtons(){
        holdAnimControl = true;
        Log.l("lightUpHoldButtons");
        hold0button.GetComponent<AnimationScriptButton>().setNewOffState();
        hold1button.GetComponent<AnimationScriptButton>().setNewOffState();
        hold2button.GetComponent<AnimationScriptButton>().setNewOffState();
        while (holdAnimControl){
            yield return new WaitForSeconds(0.1f);
            if (!holdStates[0]){
                hold0button.GetComponent<AnimationScriptButton>().setNewOnState();
            }
            yield return new WaitForSeconds(0.1f);
            if (!holdStates[1]){
                hold1button.GetComponent<AnimationScriptButton>().setNewOnState();
            }
            yield return new WaitForSeconds(0.1f);
            if (!holdStates[2]){
                hold2button.GetComponent<AnimationScriptButton>().setNewOnState();
            }
            yield return new WaitForSeconds(0.6f);
            if (!holdStates[0]){
                hold0button.GetComponent<AnimationScriptButton>().setNewOffState();
            }
            yield return new WaitForSeconds(0.1f);
            if (!holdStates[1]){
                hold1button.GetComponent<AnimationScriptButton>().setNewOffState();
            }
            yield return new WaitForSeconds(0.1f);
            if (!holdStates[2]){
                hold2button.GetComponent<AnimationScriptButton>().setNewOffState();
            }
            yield return new WaitForSeconds(1);
        }
    }

    /// <summary>
    /// The win for the current spin is the bet times the summed multiplier; for example a bet of 3
    /// with multiplier 12 gives 36.
    /// </summary>
    private int getCurrentWin(){
        Log.l("getCurrentWin: " + PlayerController.Data.currentBet + " MULTIPLIER: " + CURRENT_WIN_MULTIPLIER + " Current win: " + (PlayerController.Data.currentBet * CURRENT_WIN_MULTIPLIER));
        return PlayerController.Data.currentBet * CURRENT_WIN_MULTIPLIER;
    }

    private void handleSpinFinished(){
        // Blocks pausing while the result is evaluated. Only the zero-win branch lets pausing
        // resume at once; after a win it stays blocked until the next spin sets it again.
        canPause = false;
        Log.l ("handleSpinFinished freeSpinning" + isFreeSpinning);
        // All three checks must run before getCurrentWin is read, because the win and the
        // BONUS_GAME flag are read right after them.
        gameBarsController.checkAllPatterns ();
        gameBarsController.checkForScatter ();
        gameBarsController.checkForChests ();
        
        Application.targetFrameRate = 30;

        // Started by name, like the take-win transfer, so the string-based coroutine calls in this
        // class match.
        if(getCurrentWin() > 0){
            StartCoroutine("addWinCoins", false);
        } else {
            canPause = true;
            // Order of a zero-win result: keep free-spinning while free spins remain, then open
            // the chests on a bonus, then collect a win carried over from earlier spins, otherwise
            // go back to IDLE.
            if (PlayerController.Data.numberOfFreeSpins > 0 && isFreeSpinning)
            {
                SpinClickHandle();
            }
            else if (gameBarsController.BONUS_GAME)
            {
                changeGameState(GameState.SPINNING_FINISHED_CHESTS);
                chestsController.showChestsWindow();
            }
            else if(isFreeSpinning && PlayerController.Data.currentWin > 0)
            {
                changeGameState(GameState.SPINNING_FINISHED_TAKEWIN);
            }
            else
            {
                if (PlayerController.Data.currentWin > 0)
                {
                    changeGameState(GameState.SPINNING_FINISHED_TAKEWIN);
                }
                else
                {
                    changeGameState(GameState.IDLE);
                }
                
                PlayerController.Save ();
            }
        }
    }

	/// <summary>
	/// The streak count is raised right after the coroutine starts and before its 0.2 s wait ends,
	/// so the logo reflects the new level. Example: a win with maximum multiplier 30 sets the level
	/// to 2, and the first double raises it to 3, showing the jackpot logo.
	/// </summary>
	public void doubleWin(){

		StartCoroutine ("addWinCoins", true);
		numOfCardsInRow++;
	}

	public void removeWinCoins(){
        // Empties the pending win without crediting coins, then returns to IDLE like a normal
        // take-win.
        StartCoroutine ("transferWinToBalance", true);
	}

    /// <summary>
    /// Shows a win logo, then counts currentWin up over at most one second of frames and finally
    /// sets the exact total. After counting it opens the chests, starts the next free spin or waits
    /// for take-win.
    /// </summary>
    private IEnumerator addWinCoins(bool doubleWin){
		winTextHolderHeader.GetComponent<AnimationScriptItem> ().setOnState ();
		yield return new WaitForSeconds (0.2f);

        if(!doubleWin){

            // A fresh spin win sets the streak level from the largest single multiplier; a double
            // reuses the level that doubleWin just raised.
            if(CURRENT_WIN_MAX_SINGLE_MUL >= 100){
                numOfCardsInRow = 3;
                jackpotLogo.SetActive(true);
                if (doubleWin)
                {
                    jackpotLogo.GetComponent<AnimationWin>().showWinGraphicsCard();
                }
                else
                {
                    jackpotLogo.GetComponent<AnimationWin>().showWinGraphics();
                }
            } else if (CURRENT_WIN_MAX_SINGLE_MUL >= 25){
               numOfCardsInRow = 2;
               greatWinLogo.SetActive(true);
               if (doubleWin)
               {
                   greatWinLogo.GetComponent<AnimationWin>().showWinGraphicsCard();
               }
               else
               {
                   greatWinLogo.GetComponent<AnimationWin>().showWinGraphics();
               }
            } else {
                numOfCardsInRow = 1;
                winLogo.SetActive(true);
                if (doubleWin)
                {
                    winLogo.GetComponent<AnimationWin>().showWinGraphicsCard();
                }
                else
                {
                    winLogo.GetComponent<AnimationWin>().showWinGraphics();
                }
            }
        }else{
            if(numOfCardsInRow >= 3){
                jackpotLogo.SetActive(true);
                if (doubleWin)
                {
                    jackpotLogo.GetComponent<AnimationWin>().showWinGraphicsCard();
                }
                else
                {
                    jackpotLogo.GetComponent<AnimationWin>().showWinGraphics();
                }
            }else if(numOfCardsInRow == 2){
                greatWinLogo.SetActive(true);
                if (doubleWin)
                {
                    greatWinLogo.GetComponent<AnimationWin>().showWinGraphicsCard();
                }
                else
                {
                    greatWinLogo.GetComponent<AnimationWin>().showWinGraphics();
                }
            }else{
                winLogo.SetActive(true);
                if (doubleWin)
                {
                    winLogo.GetComponent<AnimationWin>().showWinGraphicsCard();
                }
                else
                {
                    winLogo.GetComponent<AnimationWin>().showWinGraphics();
                }
            }
        }
		
		float tempCoins = 0f;
		float delta = 0f;

		tempCoins = PlayerController.Data.currentWin;
        if (doubleWin) {
            // Step size is the amount divided by the frame rate, at least 1, applied over
            // min(amount, frame rate) frames. Example at 30 fps: a win of 75 gives a step of 2.5,
            // cast to 2, so 30 frames add 60 before the total is set to start + 75. A win of 10
            // gives 10 steps of 1.
            delta = PlayerController.Data.currentWin / (float)Application.targetFrameRate;
        } else {
            delta = getCurrentWin () / (float)Application.targetFrameRate;
        }

		if(delta < 1f){
			delta = 1f;
		}

		// Capping frames at the amount keeps the count-up from overshooting: the cast step times
		// the frame count never exceeds the amount.
		int frames = getCurrentWin() < Application.targetFrameRate ? getCurrentWin() : Application.targetFrameRate;

		if(doubleWin){
			frames = PlayerController.Data.currentWin < Application.targetFrameRate ? PlayerController.Data.currentWin : Application.targetFrameRate;
		}

		for (int i=0; i<frames; i++){
            PlayerController.Data.currentWin += (int)delta;
            TextController.Texts.reloadCoinsValues();
			yield return new WaitForEndOfFrame ();
		}

        // The animated steps are rounded down, so the exact result is set here: twice the starting
        // win for a double, otherwise the starting win plus this spin's win.
        if(doubleWin){
            PlayerController.Data.currentWin = (int)tempCoins * 2;
        }else{
            if (PlayerController.Data.numberOfFreeSpins > 0){
                PlayerController.Data.currentWin = (int)tempCoins + getCurrentWin();
            }else{
                PlayerController.Data.currentWin = (int)tempCoins + getCurrentWin();
            }
        }

        TextController.Texts.reloadCoinsValues();
		winTextHolderHeader.GetComponent<AnimationScriptItem>().setOffState();
		yield return new WaitForSeconds (0.2f);
        // A bonus ends the round only when no free spins remain; during free spins the win keeps
        // growing and the next spin follows at once.
        if (gameBarsController.BONUS_GAME && PlayerController.Data.numberOfFreeSpins == 0)
        {
			yield return new WaitForSeconds (0.2f);
            changeGameState(GameState.SPINNING_FINISHED_CHESTS);
            chestsController.showChestsWindow();
        }
        else if (PlayerController.Data.numberOfFreeSpins > 0 && !doubleWin && isFreeSpinning){
            SpinClickHandle();
        }else{
            // The tutorial steps for counted wins (8 after the spin, 10 after the double) start
            // here, 0.25 s later.
            if (TUTORIAL_ON){
                if(tutorialState == 8 || tutorialState == 10){
                    StartCoroutine(delayedTestClick());
                }
            }
            changeGameState(GameState.SPINNING_FINISHED_TAKEWIN);
        }

        // Saves after every count-up so a counted win is not lost.
        PlayerController.Save ();
	}

    public void chestsAddCoins(int amount){
        StartCoroutine("addCoins", amount);
    }

    /// <summary>
    /// Adds a chest reward to the pending win with the same step and frame rule as addWinCoins, but
    /// changes no state.
    /// </summary>
    private IEnumerator addCoins(int amount){
        winTextHolderHeader.GetComponent<AnimationScriptItem>().setOnState();
        winLogo.SetActive(true);
        winLogo.GetComponent<AnimationWin>().showWinGraphics();

        int tempCoins = 0;
        float delta = 0f;

        tempCoins = PlayerController.Data.currentWin;
        delta = amount / (float)Application.targetFrameRate;

        if (delta < 1f)
        {
            delta = 1f;
        }

        int frames = amount < Application.targetFrameRate ? amount : Application.targetFrameRate;
        
        for (int i = 0; i < frames; i++)
        {
            PlayerController.Data.currentWin += (int)delta;
            TextController.Texts.reloadCoinsValues();
            yield return new WaitForEndOfFrame();
        }

        // Sets the exact total after the rounded-down steps.
        PlayerController.Data.currentWin = amount + tempCoins;
            
        TextController.Texts.reloadCoinsValues();
        winTextHolderHeader.GetComponent<AnimationScriptItem>().setOffState();
    }

    public void OnTakeWinClick(){
        // The tutorial's last step runs before the lock and state checks, so the tap that ends the
        // tutorial still collects the win.
        if (TUTORIAL_ON && tutorialState == 11){
            TutorialClick();
        }

        if (takeWinLock) {
            return;
        }
        
        // Taps outside a take-win state are ignored.
        if (currentState == GameState.SPINNING_FINISHED_TAKEWIN) {
            takeWinLock = true;
            StartCoroutine ("transferWinToBalance", false);
        }
    }

    /// <summary>
    /// Moves the pending win into coins, or with removeOnly just drains it, then unlocks take-win
    /// and returns to IDLE.
    /// </summary>
    private IEnumerator transferWinToBalance(bool removeOnly){
        if(!removeOnly){
            animationCoins.animateAllCoins ();
        }
		coinsTextHolderHeader.GetComponent<AnimationScriptItem>().setOnState();
		yield return new WaitForSeconds (0.2f);
        float tempCoins = 0f;
        float deltaC = 0f;
        float currentWinTemp = 0f;

        // Same step rule as the win count-up. Example at 30 fps: a win of 45 gives a step of 1.5,
        // cast to 1, so 30 frames move 30 coins, and then coins is set to the starting coins plus
        // 45 and the win to 0.
        deltaC = PlayerController.Data.currentWin / (float)Application.targetFrameRate;
        
        if(deltaC < 1f){
            deltaC = 1f;
        }

        currentWinTemp = PlayerController.Data.currentWin;
        tempCoins = PlayerController.Data.coins;

        // Capping frames at the win keeps the displayed win from going below zero.
        int frames = PlayerController.Data.currentWin < Application.targetFrameRate ? PlayerController.Data.currentWin : Application.targetFrameRate;

        for (int i=0; i<frames; i++){
            PlayerController.Data.currentWin -= (int)deltaC;
            
            if(!removeOnly){
                PlayerController.Data.coins += (int)deltaC;
            }
            
            TextController.Texts.reloadCoinsValues();
			yield return new WaitForEndOfFrame ();
        }

        if(!removeOnly){
            PlayerController.Data.coins = (int)tempCoins + (int)currentWinTemp;
        }
        
		PlayerController.Data.currentWin = 0;
		TextController.Texts.reloadCoinsValues();

		coinsTextHolderHeader.GetComponent<AnimationScriptItem>().setOffState();

        // Saves before changing state so the credited coins persist even if IDLE handling is
        // interrupted.
        PlayerController.Save();
        
        takeWinLock = false;
        changeGameState (GameState.IDLE);
    }

    /// <summary>
    /// Takes the bet from coins over up to 60 frames, matching the 60 fps that SpinClickHandle sets
    /// before starting it. Example: a bet of 150 gives a step of 2.5, cast to 2, so 60 frames take
    /// 120, and then coins is set to the start minus 150.
    /// </summary>
    private IEnumerator decreaseCoinsBalance(int value){
		coinsTextHolderHeader.GetComponent<AnimationScriptItem>().setOnState();
		yield return new WaitForSeconds (0.2f);
        float tempCoins = 0f;
        float deltaC = 0f;

        deltaC = value / 60f;

        if(deltaC < 1f){
            deltaC = 1f;
        }
            
        tempCoins = PlayerController.Data.coins;

        int frames = value < 60 ? value : 60;

        for (int i=0; i< frames; i++){
            PlayerController.Data.coins -= (int)deltaC;
            TextController.Texts.reloadCoinsValues();
			yield return new WaitForEndOfFrame ();
        }

        PlayerController.Data.coins = (int)tempCoins - value;

		TextController.Texts.reloadCoinsValues();

		coinsTextHolderHeader.GetComponent<AnimationScriptItem>().setOffState();
    }

    private void initBlink(){
        lineButtonAnim.startAnimation ();
        plusButtonAnim.startAnimation ();
        minusButtonAnim.startAnimation ();

    }

    /// <summary>
    /// Stops the bet-control blinking once a spin begins.
    /// </summary>
    private void turnOfButtonsWhilePlaying(){
        spinButtonAnim.stopAnimation ();
        lineButtonAnim.stopAnimation ();
        plusButtonAnim.stopAnimation ();
        minusButtonAnim.stopAnimation ();

    }

    private void turnOnButtonsAfterSpin(){
        // During the tutorial, steps 9 and 10 animate red/black and take-win themselves.
        if (TUTORIAL_ON)
        {
            return;
        }
        takeWinButtonAnim.startAnimation ();
        redButtonAnim.startAnimation ();
        blackButtonAnim.startAnimation ();
    }

    private void setButtonsForNewSpin(){
        // Bet controls blink only when the player can change the bet: not during free spins and
        // not in the tutorial.
        if(PlayerController.Data.numberOfFreeSpins == 0 && !TUTORIAL_ON){
            lineButtonAnim.startAnimation();
            plusButtonAnim.startAnimation();
            minusButtonAnim.startAnimation();
            spinButton.GetComponent<AnimationScriptButton>().startAnimation();
        }
		stopTakeWinRedBlackAnimation ();

        if(previousState == 0)
        {
            initBlink();
        }

        CURRENT_WIN_MULTIPLIER = 0;
    }

	private void stopTakeWinRedBlackAnimation(){
		takeWinButtonAnim.stopAnimation();
		redButtonAnim.stopAnimation();
		blackButtonAnim.stopAnimation();
	}

    /// <summary>
    /// Passing 0 clears free spins and hides the indicator; any other value is added to the current
    /// count.
    /// </summary>
    public void setNumberOfFreeSpins(int i){
        if (i == 0){
            freeSpinsTextHolder.GetComponent<AnimationScriptItem>().setOffState();
            PlayerController.Data.numberOfFreeSpins = 0;
            TextController.Texts.setFreeSpinsTextValue(PlayerController.Data.numberOfFreeSpins);
        }else{
            PlayerController.Data.numberOfFreeSpins += i;
            TextController.Texts.setFreeSpinsTextValue(PlayerController.Data.numberOfFreeSpins);
            StartCoroutine("blinkFreeSpins", false);
        }
    }

    /// <summary>
    /// Does nothing at zero. Taking the last free spin also ends free-spinning at once, before that
    /// spin's result is handled.
    /// </summary>
    public void decreaseFreeSpins(){
		if (PlayerController.Data.numberOfFreeSpins > 0){
            PlayerController.Data.numberOfFreeSpins--;
            if (PlayerController.Data.numberOfFreeSpins == 0){
                freeSpinsTextHolder.GetComponent<AnimationScriptItem>().setOffState();
                isFreeSpinning = false;
            }else{
                StartCoroutine("blinkFreeSpins", true);
            }
            TextController.Texts.setFreeSpinsTextValue(PlayerController.Data.numberOfFreeSpins);
		}
    }

    /// <summary>
    /// Both patterns end with the indicator on: a decrease flashes off and on twice, 0.4 s apart;
    /// an increase flashes on and off twice, 0.5 s apart, then turns it on.
    /// </summary>
    private IEnumerator blinkFreeSpins(bool decrease){
        if(decrease){
			freeSpinsTextHolder.GetComponent<AnimationScriptItem>().setOffState();
			yield return new WaitForSeconds (0.4f);
			freeSpinsTextHolder.GetComponent<AnimationScriptItem>().setOnState();
            yield return new WaitForSeconds(0.4f);
			freeSpinsTextHolder.GetComponent<AnimationScriptItem>().setOffState();
            yield return new WaitForSeconds(0.4f);
			freeSpinsTextHolder.GetComponent<AnimationScriptItem>().setOnState();
            yield return new WaitForSeconds(0.4f);
        }else{
            for (int i=0; i<2; i++){
                freeSpinsTextHolder.GetComponent<AnimationScriptItem>().setOnState();
                yield return new WaitForSeconds(0.5f);
                freeSpinsTextHolder.GetComponent<AnimationScriptItem>().setOffState();
                yield return new WaitForSeconds(0.5f);
            }
            freeSpinsTextHolder.GetComponent<AnimationScriptItem>().setOnState();
        }
    }

	public void OnClickSpin(){

        // Refused in every spin-related state, including take-win, card guess and chests.
        if(isSpinning()){
            return;
        }

		if(TUTORIAL_ON && tutorialState == 7){
			TutorialClick();
		}

        SpinClickHandle();
    }

    private void SpinClickHandle(){

        canPause = true;
        // Runs at 60 fps while spinning; handleSpinFinished drops back to 30.
        Application.targetFrameRate = 60;

        // A spin starts if the total bet is affordable or a free spin is available; free spins
        // never charge coins.
        if (PlayerController.Data.totalBet <= PlayerController.Data.coins || PlayerController.Data.numberOfFreeSpins > 0) {

            // Clearing holdAnimControl ends the hold-button blinking, and the win counters restart
            // for this spin.
            holdAnimControl = false;
            CURRENT_WIN_MULTIPLIER = 0;
            CURRENT_WIN_MAX_SINGLE_MUL = 0;
            numOfCardsInRow = 0;

            if (PlayerController.Data.numberOfFreeSpins == 0) {
                // Started as a coroutine, so coins count down while the bars spin.
                StartCoroutine("decreaseCoinsBalance", PlayerController.Data.totalBet);
            } else {
                isFreeSpinning = true;
                decreaseFreeSpins();
            }

            spinButton.GetComponent<AnimationScriptButton>().stopAnimation();

            gameBarsController.startSpinning();

        } else if (PlayerController.Data.lines == 1 && PlayerController.Data.currentBet == 1 && PlayerController.Data.coins == 0) {
            lostGameWindow.SetActive(true);
            lostGameDialogVisible = true;
        } else {
            adjustBetToCurrentBalance();
        }
    }

    /// <summary>
    /// Lowers the bet one step at a time while it exceeds coins. Bet comes down first (to 1), then
    /// paylines: an activePaylines of -1 is replaced by 7 and applied, then it drops by one per
    /// pass down to 0. It relies on each pass lowering totalBet. If the bet is still too high at
    /// zero paylines, the lost-game window opens; once the bet fits, the spin starts through
    /// SpinClickHandle.
    /// </summary>
    private void adjustBetToCurrentBalance(){
        while (true){
            if (PlayerController.Data.totalBet > PlayerController.Data.coins){
                if (PlayerController.Data.currentBet > 1){
                    PlayerController.Player.decreaseBet();
                }else if (gameBarsController.activePaylines == -1){
                        gameBarsController.activePaylines = 7;
                        gameBarsController.selectActivePaylines();
                }else if (gameBarsController.activePaylines > 0){
                    gameBarsController.activePaylines--;
                    gameBarsController.selectActivePaylines();
                }else{
                    lostGameWindow.SetActive(true);
                    lostGameDialogVisible = true;
                    return;
                }
            } else{
                SpinClickHandle();
                return;
            }
        }
    }

    /// <summary>
    /// A hold is refused only when both other buttons are held, so at most two of the three reels
    /// can be held.
    /// </summary>
    public void OnHold0Clicked(){
        if (!holdStates[1] || !holdStates[2]){
            HoldClicked(0);
        }
    }

    public void OnHold1Clicked(){
        if (!holdStates[0] || !holdStates[2]){
            HoldClicked(1);
        }
    }

    public void OnHold2Clicked(){
        if (!holdStates[0] || !holdStates[1]){
            HoldClicked(2);
        }
    }

    /// <summary>
    /// Toggles the hold and its button light; refused during spin states or when this round offers
    /// no holds.
    /// </summary>
    private void HoldClicked(int i){
        if (isSpinning() || !canHold){
            return;
        }
        if (holdStates[i]){
            getHoldButton(i).GetComponent<AnimationScriptButton>().setOffState();
            holdStates[i] = false;
        }else{
            getHoldButton(i).GetComponent<AnimationScriptButton>().setOnState();
            holdStates[i] = true;
        }
    }

    private GameObject getHoldButton(int i){
        switch(i){
            case 0:
                return hold0button;
            case 1:
                return hold1button;
            case 2:
                return hold2button;
            // Any index outside 0 to 2 falls back to the first hold button.
            default:
                return hold0button;
        }
    }

    public void OnPaytableClick(){
        if (TUTORIAL_ON && tutorialState == 12){
            TutorialClick();
        }

        // Records the pause start, which onHideSubmenu later uses; the state before it is kept in
        // previousState for returning.
        changeGameState (GameState.PAYTABLE);
        pauseTime = Time.time;
        paytablePaylinesWindow.SetActive (true);
    }

    public void OnPauseClick(){
        // Pausing is refused during the chests round and while a result is being evaluated.
        if (currentState == GameState.SPINNING_FINISHED_CHESTS || !canPause){
            return;
        }
        changeGameState (GameState.MENU);
        pauseTime = Time.time;
        menuWindow.SetActive (true);
    }

    private IEnumerator delayOnlyOnce(){
        yield return new WaitForSeconds(1f);
    }
    
    public void OnLineClicked(){
        if (isSpinning()){
            return;
        }
        // In the tutorial, line cycling stops at 9 lines; the first tap at 5 lines during step 2
        // hides the dialog.
        if (TUTORIAL_ON && PlayerController.Data.lines == 9){
            return;
        }
        if (TUTORIAL_ON && PlayerController.Data.lines == 5 && tutorialState == 2){
                TutorialClick();
        }
        Log.l("LineClick");
        // Lines cannot change during free spins.
        if (PlayerController.Data.numberOfFreeSpins == 0){
            gameBarsController.cyclePaylines();
            StartCoroutine ("highlightLineHeader");
        }
        // Checked after cycling, so the tap that reaches 9 lines schedules step 3.
        if(TUTORIAL_ON && tutorialState == 3 && PlayerController.Data.lines == 9){
            StartCoroutine (delayedTestClick());
        }
    }

    private IEnumerator highlightLineHeader(){
        lineTextHolderHeader.GetComponent<AnimationScriptItem> ().setOnState ();
        yield return new WaitForSeconds (0.2f);
        lineTextHolderHeader.GetComponent<AnimationScriptItem> ().setOffState ();
    }

	public void OnPlusPressed(){
        if (isSpinning()){
            return;
        }

        if (PlayerController.Data.numberOfFreeSpins == 0){
            // During tutorial step 5 the bet cannot go above 5.
            if (TUTORIAL_ON && tutorialState == 5 && PlayerController.Data.currentBet == 5){
                return;
            }
            betTextHolderHeader.GetComponent<AnimationScriptItem>().setOnState();
            totalBetTextHolderHeader.GetComponent<AnimationScriptItem>().setOnState();
    		PlayerController.Player.increaseBet ();
    		// Holding the button auto-repeats only outside the tutorial; in the tutorial the first
    		// press at state 4 advances it instead.
    		if(!TUTORIAL_ON){
    			StartCoroutine ("quickBetChange", true);
    		}else if (tutorialState == 4){
    			TutorialClick();
    		}
        }
	}

	public void OnPlusReleased(){
		// Releasing plus at bet 5 during step 5 schedules that step and returns at once.
		if(TUTORIAL_ON && tutorialState == 5 && PlayerController.Data.currentBet == 5){
				StartCoroutine (delayedTestClick());
                
				return;
		}
		StopCoroutine ("quickBetChange");
        betTextHolderHeader.GetComponent<AnimationScriptItem>().setOffState();
        totalBetTextHolderHeader.GetComponent<AnimationScriptItem>().setOffState();
	}

	public void OnMinusPressed(){
        if (isSpinning()){
            return;
        }
        
        if (PlayerController.Data.numberOfFreeSpins == 0){
            betTextHolderHeader.GetComponent<AnimationScriptItem>().setOnState();
            totalBetTextHolderHeader.GetComponent<AnimationScriptItem>().setOnState();
    		PlayerController.Player.decreaseBet ();
    		// Unlike plus, this starts the auto-repeat in the tutorial as well.
    		StartCoroutine ("quickBetChange", false);
    		if(tutorialState == 4 && TUTORIAL_ON){
    			TutorialClick();
    		}
        }
	}
	public void OnMinusReleased(){
		StopCoroutine ("quickBetChange");
        betTextHolderHeader.GetComponent<AnimationScriptItem>().setOffState();
        totalBetTextHolderHeader.GetComponent<AnimationScriptItem>().setOffState();
	}

	public void OnRedClicked(){
		// A guess is accepted only while a win waits to be collected; the red guess passes false
		// to showCard and the black guess passes true.
		if (currentState == GameState.SPINNING_FINISHED_TAKEWIN) {
			changeGameState(GameState.SPINNING_FINISHED_TIPCARD);
			cardScript.showCard (false);
			redButtonAnim.setOffState();
            blackButtonAnim.setOffState();
		}	
	}

	public void OnBlackClicked(){
		if (currentState == GameState.SPINNING_FINISHED_TAKEWIN) {
			changeGameState(GameState.SPINNING_FINISHED_TIPCARD);
			cardScript.showCard (true);
            redButtonAnim.setOffState();
            blackButtonAnim.setOffState();
		}	
	}

	/// <summary>
	/// Repeats bet changes while the button is held: first after 0.8 s, then every 0.1 s, every
	/// 0.05 s after 1.5 s, 0.025 s after 2.3 s, 0.01 s after 3 s. After 3.8 s an extra frame wait
	/// is added, and after 4 s each tick changes the bet five times. Release stops it by name.
	/// </summary>
	IEnumerator quickBetChange(bool increase){
        float startTime = Time.time;
        yield return new WaitForSeconds(0.8f);
        while(true){
        	if(increase){
                if(Time.time - startTime > 4f){
                    PlayerController.Player.increaseBet();
                    PlayerController.Player.increaseBet();
                    PlayerController.Player.increaseBet();
                    PlayerController.Player.increaseBet();
                }
                PlayerController.Player.increaseBet();
        	}else{
                if(Time.time - startTime > 4f){
                    PlayerController.Player.decreaseBet();
                    PlayerController.Player.decreaseBet();
                    PlayerController.Player.decreaseBet();
                    PlayerController.Player.decreaseBet();
                }
                PlayerController.Player.decreaseBet();
        	}
            if(Time.time - startTime > 3.8f){
                yield return new WaitForEndOfFrame();
            }
            if(Time.time - startTime > 3){
                yield return new WaitForSeconds(0.01f);
            }else if(Time.time - startTime > 2.3f){
                yield return new WaitForSeconds(0.025f);
            }else if(Time.time - startTime > 1.5f){
                yield return new WaitForSeconds(0.05f); 
            }else{
            	yield return new WaitForSeconds(0.1f);
            }
        }
    }

    public void BackFromPaytableClicked(){
        paytablePaylinesWindow.GetComponent<AnimationSubscreen>().HidePaylines();
    }

    /// <summary>
    /// Any key or touch restores 30 fps from the idle rate of 15; after 20 s without input outside
    /// spin states the rate drops to 15.
    /// </summary>
    public void Update(){
        if (Input.anyKey || Input.touchCount > 0){
            lastInputTime = Time.time;
            if(Application.targetFrameRate == 15){
                Application.targetFrameRate = 30;
            }
        }
        if(!isSpinning() && Time.time - lastInputTime > 20f){
            Application.targetFrameRate = 15;
        }
        // Escape is ignored while the lost-game window is open or pausing is blocked.
        if (lostGameDialogVisible || !canPause){
            return;
        }
        if (Input.GetKeyUp (KeyCode.Escape)) {
            switch (currentState){
                // Escape closes the paytable; in IDLE, SPINNING or take-win it opens the menu,
                // except in the tutorial.
                case GameState.PAYTABLE:
                    paytablePaylinesWindow.GetComponent<AnimationSubscreen>().HidePaylines();
                    break;
                
                case GameState.IDLE:
                case GameState.SPINNING:
                case GameState.SPINNING_FINISHED_TAKEWIN:
                    if (TUTORIAL_ON){return;}
                    OnPauseClick();
                    break;
            }
        }
    }

    /// <summary>
    /// Returns to the state held before the menu or paytable opened. Example: IDLE then MENU;
    /// closing calls changeGameState(IDLE) with MENU as the previous state, so the hold offer is
    /// skipped, holds are cleared and data is saved again.
    /// </summary>
    public void onHideSubmenu(){
        wholePauseTime += Time.time - pauseTime;
        changeGameState (previousState);
    }

    public void startMusic(){

        // Stores the setting so Start restarts music on the next launch.
        PlayerController.Data.music = true;
        audioSource.Play ();
    }

    public void stopMusic(){
        
        PlayerController.Data.music = false;
        audioSource.Stop ();
    }

    public void startSounds(){

        PlayerController.Data.sounds = true;
    }

    public void stopSounds(){
        
        PlayerController.Data.sounds = false;
    }

    /// <summary>
    /// True from spin start until the round returns to IDLE, which blocks the spin, line, bet and
    /// hold inputs for that whole time.
    /// </summary>
    public bool isSpinning(){
        return currentState == GameState.SPINNING || currentState == GameState.SPINNING_FINISHED 
            || currentState == GameState.SPINNING_FINISHED_TAKEWIN || currentState == GameState.SPINNING_FINISHED_CHESTS 
            || currentState == GameState.SPINNING_FINISHED_TIPCARD;
    }
	
	public void PaylineClicked(int payline){
		Log.l ("Payline CLicked: " + payline);
		gameBarsController.selectSinglePayline (payline, true);
	}

    public void yesResetLostGame()
    {
        PlayerController.Player.resetPlayerData();
        lostGameWindow.GetComponent<AnimationSubscreen>().HidePaylines();
        lostGameDialogVisible = false;
    }

    public void noResetLostGame()
    {
        lostGameWindow.GetComponent<AnimationSubscreen>().HidePaylines();
        lostGameDialogVisible = false;
    }
}
