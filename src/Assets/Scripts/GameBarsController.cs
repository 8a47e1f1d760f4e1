/*
 * Runs a three-reel slot display. It fills each reel with five copies of template symbols and
 * scrolls them while the game state is SPINNING. As a bottom symbol leaves view it is recycled to
 * the top with a newly drawn type, and each reel bounces into place when it stops. startSpinning
 * resets the per-spin flags and restarts two coroutines by name: one moves symbols along a
 * per-reel speed curve and one recycles them. The reel whose bounce finishes last switches the
 * state to SPINNING_FINISHED, and the check methods then read rows 0 to 2 of each reel list to
 * score paylines, scatters and chests into GameController.Game.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using DigitalRuby.FastLineRenderer;
using DG.Tweening;

public class GameBarsController : MonoBehaviour {
	public GameObject bubonPanel;
	[SerializeField] private GameObject trigger0;
	[SerializeField] private GameObject trigger1;
	[SerializeField] private GameObject trigger2;
	/// <summary>
	/// One TriggerScript per reel, indexed like bar; a reel marked to stop only halts once its
	/// trigger reports triggered.
	/// </summary>
	private TriggerScript[] triggerScript;
	private float B_WIDTH;
	private float B_HEIGHT;
	/// <summary>
	/// Reels are B_WIDTH_THIRD apart horizontally and symbols B_HEIGHT_THIRD apart vertically, so a
	/// panel 600 high gives rows 200 apart.
	/// </summary>
	private float B_WIDTH_THIRD;
	private float B_HEIGHT_THIRD;
	private float B_REFPOINT_X;
	private float B_REFPOINT_Y;
	private float I_WIDTH;
	private float I_HEIGHT;
	/// <summary>
	/// Bound for every random template index; set once in initData from spinItems.Count.
	/// </summary>
	private int NUM_OF_LOADED_ITEMS = 0;

	public List<GameObject> spinItems;
	public List<GameObject> payLines;
	public List<GameObject> spinItemsContainer;
	/// <summary>
	/// Live symbols per reel, kept ordered bottom to top; after a bounce index 0 is the bottom
	/// visible row, 1 the middle and 2 the top, which is how the payline, scatter and chest checks
	/// address rows.
	/// </summary>
	private List<RectTransform>[] bar = new List<RectTransform>[3] { new List<RectTransform>(), new List<RectTransform>(), new List<RectTransform>() };

	const int NUM_OF_GENERATED_ITEMS = 5;
	const int NUM_OF_BARS = 3;
	const float SEC_TO_FULL_SPEED = 0.5f;
	const float SEC_AT_FULL_SPEED = 1.5f;
	const float SEC_DIFF_BETWEEN_BARS = 1.0f;
	const float SEC_TO_LOW_SPEED = 3.5f;
	/// <summary>
	/// These values scale the per-frame step in SuperSmoothLerp: 1.5*3.24 is 4.86 and 10*3.24 is
	/// 32.4.
	/// </summary>
	private static float MINIMUM_SPEED = 1.5f * 3.24f;
	private static float MAXIMUM_SPEED = 10f * 3.24f;
	private Vector2 velocity = Vector2.zero;
	private float[] currentSpeed = new float[NUM_OF_BARS] { MINIMUM_SPEED, MINIMUM_SPEED, MINIMUM_SPEED };
	private float TUTORIAL_FORCE_ITEMS_TIME = 1.8f;


	private RectTransform tempRectTransform;
	/// <summary>
	/// Per-reel flag set once a reel's spin time passes its stop point; static, so it is shared by
	/// every instance, and resetForNewSpin replaces it each spin.
	/// </summary>
	public static bool[] stopSpin = new bool[NUM_OF_BARS] { false, false, false };

	//Spin panel values
	public bool BONUS_GAME = false;

	//Sound
	public AudioSource spinSound;
	private bool wasPaused;

	//Items and random
	private ItemDefinition tempRandomItemDefinition;
	private AnimationScriptItem animTemp;


	//Paylines
	/* Pattern LEVEL
	 * 1) 111
	 * 2) 222
	 * 3) 000
	 * 4) 210
	 * 5) 012
	 * 6) 121
	 * 7) 101
	 * 8) 212
	 * 9) 010
	 */ 
	private int[][] paylinePattern = new int[][] {
		new int[] { 1, 1, 1 },
		new int[] { 2, 2, 2 },
		new int[] { 0, 0, 0 },
		new int[] { 2, 1, 0 },
		new int[] { 0, 1, 2 },
		new int[] { 1, 2, 1 },
		new int[] { 1, 0, 1 },
		new int[] { 2, 1, 2 },
		new int[] { 0, 1, 0 },
	};
	public int activePaylines = -1;

	public void Awake() {
		initData();
		initBar();
		// Maps the saved line count to activePaylines: 9 becomes -1, and for example 5 becomes 4.
		activePaylines = PlayerController.Data.lines == 9 ? -1 : PlayerController.Data.lines - 1;
	}

	private void initData() {
		RectTransform panelRect = bubonPanel.GetComponent<RectTransform>();
		B_REFPOINT_X = panelRect.anchoredPosition.x;
		B_REFPOINT_Y = 0;
		B_WIDTH = panelRect.rect.width;
		B_HEIGHT = panelRect.rect.height;
		B_WIDTH_THIRD = B_WIDTH / 3;
		B_HEIGHT_THIRD = B_HEIGHT / 3;

		// The zero test keeps the first count, so a later call to initData won't overwrite it.
		if(spinItems.Count > 0 && NUM_OF_LOADED_ITEMS == 0) {
			NUM_OF_LOADED_ITEMS = spinItems.Count;
		}

		// Symbol size comes from the first template, so spinItems must hold at least one item
		// before Awake runs.
		if(I_HEIGHT == 0 || I_WIDTH == 0) {
			I_HEIGHT = spinItems[0].GetComponent<RectTransform>().rect.height;
			I_WIDTH = spinItems[0].GetComponent<RectTransform>().rect.width;
		}
		Log.l("Retrieved: " + spinItems.Count + " children");
		triggerScript = new TriggerScript[NUM_OF_BARS] {
			trigger0.GetComponent<TriggerScript>(),
			trigger1.GetComponent<TriggerScript>(),
			trigger2.GetComponent<TriggerScript>(),
		};
	}

	private void initBar() {
		float xPos, yPos;
		for(int i = 0; i < NUM_OF_BARS; i++) {
			// Reel 0 sits one third left of the panel anchor, reel 1 on it and reel 2 one third
			// right; the first symbol starts one third below the reference, in the bottom row.
			xPos = B_REFPOINT_X - B_WIDTH_THIRD + (i * B_WIDTH_THIRD);
			yPos = B_REFPOINT_Y - B_HEIGHT_THIRD;
			refillSingleBar(i, xPos, yPos, NUM_OF_GENERATED_ITEMS);
		}
	}

	
	public void resetForNewSpin() {
		Log.l("Reset for new spin");
		// New arrays replace the old flags so every reel starts unstopped, unbounced and free to
		// move; the pause timers are zeroed because timeSpinning subtracts wholePauseTime.
		stopSpin			= new bool[NUM_OF_BARS] { false, false, false };
		bounced				= new bool[NUM_OF_BARS] { false, false, false };
		skipCycle			= new bool[NUM_OF_BARS] { false, false, false };
		BONUS_GAME			= false;
		bounceCompleted		= false;
		currentSpeed		= new float[NUM_OF_BARS] { MINIMUM_SPEED, MINIMUM_SPEED, MINIMUM_SPEED };
		GameController.pauseTime = 0;
		GameController.wholePauseTime = 0;
		// Shows the played paylines briefly, since selectActivePaylines also starts the timer that
		// hides them.
		selectActivePaylines();
		stopAllItemAnimations();
	}

	public void wakeUpRigidBodies() {
		for(int i = 0; i < spinItems.Count; i++) {
			spinItems[i].GetComponent<Rigidbody2D>().WakeUp();
		}
	}

	private void refillSingleBar(int barID, float xPos, float yPos, int numberOfNewItems) {
		const int INIT_INDEX = 0;
		int randomItemIndex = INIT_INDEX;
		float newYPos = yPos;
		RectTransform itemOriginal, itemCopy;
		// Each copy is placed one row above the previous one: five items starting at -200 with a
		// third of 200 land at -200, 0, 200, 400 and 600.
		for(int j = 0; j < numberOfNewItems; j++) {
			// The initial fill draws uniformly from the templates, without the probability or mode
			// checks that getRandomItemType applies.
			randomItemIndex = GameController.random.Next(NUM_OF_LOADED_ITEMS);
			itemOriginal = spinItems[randomItemIndex].GetComponent<RectTransform>();
			itemCopy = Instantiate(itemOriginal, itemOriginal.position, itemOriginal.rotation);
			// worldPositionStays false keeps the copy's layout local to the reel container, and
			// its anchored position is set right after.
			itemCopy.transform.SetParent(spinItemsContainer[barID].transform, false);
			itemCopy.transform.localScale = new Vector3(1, 1, 1); //Need to reset scale on the new object
			itemCopy.GetComponent<RectTransform>().anchoredPosition = new Vector2(xPos, newYPos);
			newYPos += B_HEIGHT_THIRD;
			bar[barID].Add(itemCopy);
		}
	}

	/*
	 * RNG - GENERATOR
	 */
	private bool[] skipCycle = new bool[NUM_OF_BARS] { false, false, false };
	/// <summary>
	/// Re-skins an existing symbol t instead of creating one: it picks a template, copies that
	/// template's sprite, type and animation defaults onto t, and puts t in its off state. The
	/// recycle paths call it just before t is moved to the end of the reel list.
	/// </summary>
	private RectTransform getRandomItemType(RectTransform t, int barID) {
		int randomItemIndex = 0;

		//NEW RANDOM GENERATOR
		randomItemIndex = GameController.random.Next(NUM_OF_LOADED_ITEMS);
		tempRandomItemDefinition = spinItems[randomItemIndex].GetComponent<ItemDefinition>();

		// Rejection sampling: a draw is kept only if its probability exceeds a roll of 0 to 99, so
		// probability 100 passes that test every time and 0 never does. Chests are also redrawn
		// while free spins remain, and chests and scatters throughout the tutorial; the loop
		// repeats until a draw passes every test.
		while(tempRandomItemDefinition.probability <= GameController.random.Next(0, 100) //If roll did not match the required number for item
		|| (PlayerController.Data.numberOfFreeSpins != 0 && tempRandomItemDefinition.type == ItemDefinition.ItemType.CHEST) //If in FreeSpin mode and chest was generated
		|| (GameController.TUTORIAL_ON && (tempRandomItemDefinition.type == ItemDefinition.ItemType.CHEST || tempRandomItemDefinition.type == ItemDefinition.ItemType.SCATTER))) { //If in tutorial mode and chest or scatter was generated
			randomItemIndex = GameController.random.Next(NUM_OF_LOADED_ITEMS);
			tempRandomItemDefinition = spinItems[randomItemIndex].GetComponent<ItemDefinition>();
		}

		//Force items below actual item for demo purposes
		if(GameController.TUTORIAL_ON) {
			// In the tutorial, once the spin has run past 1.8 s for reel 0, 2.8 s for reel 1 or
			// 3.8 s for reel 2, the draw is replaced by a fixed template index. The index is
			// chosen by the reel's current top symbol, which the new symbol will sit above, and
			// these forced picks skip the probability test.
			if(timeSpinning > TUTORIAL_FORCE_ITEMS_TIME && barID==0) { //Change to fruit that matches on second place
				ItemDefinition.ItemType topItemType = bar[barID][bar[barID].Count - 1].GetComponent<ItemDefinition>().type;
				if(topItemType == ItemDefinition.ItemType.PLUM) {
					randomItemIndex = 10;
				}else if(topItemType == ItemDefinition.ItemType.CHERRY) {
					randomItemIndex = 10;
				}else {
					randomItemIndex = 8;
				}
			} else if(timeSpinning > (TUTORIAL_FORCE_ITEMS_TIME+1.0f) && barID==1) {
				ItemDefinition.ItemType topItemType = bar[barID][bar[barID].Count - 1].GetComponent<ItemDefinition>().type;
				if(topItemType == ItemDefinition.ItemType.CHERRY) {
					randomItemIndex = 7;
				}else if(topItemType == ItemDefinition.ItemType.PINEAPPLE) {
					randomItemIndex = 1;
				}else {
					randomItemIndex = 10;
				}
			} else if(timeSpinning > (TUTORIAL_FORCE_ITEMS_TIME+2.0f) && barID==2) {
				ItemDefinition.ItemType topItemType = bar[barID][bar[barID].Count - 1].GetComponent<ItemDefinition>().type;
				if(topItemType == ItemDefinition.ItemType.MELON) {
					randomItemIndex = 10;
				}else if(topItemType == ItemDefinition.ItemType.CHERRY) {
					randomItemIndex = 8;
				}else {
					randomItemIndex = 6;
				}
			}
		}

		// The copied type is what the payline, scatter and chest checks read once the spin ends.
		t.GetComponent<Image>().sprite = spinItems[randomItemIndex].GetComponent<Image>().sprite;
		t.GetComponent<ItemDefinition>().type = spinItems[randomItemIndex].GetComponent<ItemDefinition>().type;

		animTemp = spinItems[randomItemIndex].GetComponent<AnimationScriptItem>();
		t.GetComponent<AnimationScriptItem>().onDefault = animTemp.onDefault;
		t.GetComponent<AnimationScriptItem>().offDefault = animTemp.offDefault;
		t.GetComponent<AnimationScriptItem>().setOffState();
		return t;
	}

	/// <summary>
	/// Order matters: flags are reset and startSpinTime is stamped before the state turns SPINNING,
	/// because both coroutines and Update measure time from startSpinTime. Stopping the coroutines
	/// by name first keeps a second copy of each from running if a spin starts while one is active.
	/// </summary>
	public void startSpinning() {
		resetForNewSpin();
		stopAllItemAnimations();
		stopAllPaylineAnimations();
		disableAllPaylines();

		GameController.startSpinTime = Time.time;
		GameController.changeGameState(GameState.SPINNING);
		StopCoroutine("spiningTest");
		StopCoroutine("moveItemsOnTop");
		StartCoroutine("moveItemsOnTop");
		StartCoroutine("spiningTest");
	}

	/*
	 * DETECTION
	 */
	public void checkAllPatterns() {
		Transform a, b, c;
		// With -1 all nine patterns are checked, otherwise the first activePaylines+1; for
		// example, 4 checks patterns 0 to 4. Pattern entries are row indices into each reel's
		// list.
		int paylinesToRefresh = activePaylines == -1 ? paylinePattern.Length : activePaylines + 1; //If activePaylines == -1 then we look for all paylines (each of 9)
		for(int i = 0; i < paylinesToRefresh; i++) {
			a = bar[0][paylinePattern[i][0]];
			b = bar[1][paylinePattern[i][1]];
			c = bar[2][paylinePattern[i][2]];

			// checkItemsInPayline also adds the line's multiplier as a side effect, so each
			// winning line adds once.
			if(checkItemsInPayline(a.GetComponent<ItemDefinition>().type, b.GetComponent<ItemDefinition>().type, c.GetComponent<ItemDefinition>().type)) {
				a.GetComponent<AnimationScriptItem>().startAnimation();
				b.GetComponent<AnimationScriptItem>().startAnimation();
				c.GetComponent<AnimationScriptItem>().startAnimation();
				payLines[i].SetActive(true);
				payLines[i].GetComponent<AnimationPaylines>().startAnimatePaylines();
			}
		}
	}

	/// <summary>
	/// Returns nothing; it adds the line value to CURRENT_WIN_MULTIPLIER and keeps the largest
	/// single value. Winning lines of CHERRY and ANY_BAR_TYPE add 40 and leave the maximum at 25;
	/// types absent from the switch add 0.
	/// </summary>
	public void getWinMultiplier(ItemDefinition.ItemType item) {
		int mul = 0;
		switch(item) {
			case ItemDefinition.ItemType.WILD:mul += 1000; break;
			case ItemDefinition.ItemType.BAR3:mul += 100; break;
			case ItemDefinition.ItemType.BAR2:mul += 75; break;
			case ItemDefinition.ItemType.BAR1:mul += 50; break;
			case ItemDefinition.ItemType.CHERRY:mul += 25; break;
			case ItemDefinition.ItemType.PINEAPPLE:mul += 20; break;
			case ItemDefinition.ItemType.LEMON:mul += 15; break;
			case ItemDefinition.ItemType.PLUM:mul += 10; break;
			case ItemDefinition.ItemType.MELON:mul += 5; break;
			case ItemDefinition.ItemType.ANY_BAR_TYPE:mul += 15; break;
		}
		if(mul > GameController.Game.CURRENT_WIN_MAX_SINGLE_MUL) {
			GameController.Game.CURRENT_WIN_MAX_SINGLE_MUL = mul;
		}
		Log.l("MUL: " + mul);
		GameController.Game.CURRENT_WIN_MULTIPLIER += mul;
	}
	/// <summary>
	/// Counts scatters in the nine visible cells, rows 0 to 2 of each reel. Two or more are
	/// animated and pausing is disabled; two award 3 free spins and three or more award 5.
	/// </summary>
	public void checkForScatter() {
		Transform t;
		ArrayList scatters = new ArrayList();
		int numOfScatters = 0;
		for(int barId = 0; barId < NUM_OF_BARS; barId++) {
			for(int itemId = 0; itemId < 3; itemId++) {
				t = bar[barId][itemId];
				if(t.GetComponent<ItemDefinition>().type == ItemDefinition.ItemType.SCATTER) {
					numOfScatters++;
					scatters.Add(t.GetComponent<AnimationScriptItem>());
				}
			}
		}

		if(numOfScatters >= 2) {
			GameController.canPause = false;
			foreach(AnimationScriptItem temp in scatters) {
				temp.startAnimation();
				StartCoroutine(scaleAnimation(temp.transform));
			}
		}

		if(numOfScatters >= 3) {
			GameController.Game.setNumberOfFreeSpins(5);
		}else if(numOfScatters == 2) {
			GameController.Game.setNumberOfFreeSpins(3);
		}
	}

	/// <summary>
	/// Pulses the symbol to 1.25 and back twice. Each wait matches its 0.5 s tween, so a tween
	/// starts only after the previous one ends, about 2 s in total.
	/// </summary>
	IEnumerator scaleAnimation(Transform t) {
		Log.l("ScaleAnimation");
		t.DOScale(1.25f, 0.5f);
		yield return new WaitForSeconds(0.5f);
		t.DOScale(1.0f, 0.5f);
		yield return new WaitForSeconds(0.5f);
		t.DOScale(1.25f, 0.5f);
		yield return new WaitForSeconds(0.5f);
		t.DOScale(1.0f, 0.5f);
	}

	/// <summary>
	/// Uses the same nine-cell scan as checkForScatter; two or more chests are animated and set
	/// BONUS_GAME, which resetForNewSpin clears at the next spin.
	/// </summary>
	public void checkForChests() {
		Transform t;
		ArrayList chests = new ArrayList();
		int numOfChests = 0;
		for(int barId = 0; barId < NUM_OF_BARS; barId++) {
			for(int itemId = 0; itemId < 3; itemId++) {
				t = bar[barId][itemId];
				if(t.GetComponent<ItemDefinition>().type == ItemDefinition.ItemType.CHEST) {
					numOfChests++;
					chests.Add(t.GetComponent<AnimationScriptItem>());
				}
			}
		}

		if(numOfChests >= 2) { //MIN 2 for bonus game
			foreach(AnimationScriptItem temp in chests) {
				temp.startAnimation();
				StartCoroutine(scaleAnimation(temp.transform));
			}
		}

		if(numOfChests >= 2) { //MIN 2 for bonus game
			BONUS_GAME = true;
		}
	}

	/// <summary>
	/// Bit 1 marks type0==type1, bit 2 marks type0==type2 and bit 4 marks type1==type2. Because
	/// equality is transitive, any two set bits imply the third, so the result can only be 0, 1, 2,
	/// 4 or 7.
	/// </summary>
	private int getPaylineMask(ItemDefinition.ItemType type0, ItemDefinition.ItemType type1, ItemDefinition.ItemType type2) {
		int typeMask = 0; //= 000
		if(type0 == type1) {
			typeMask += 1; //= 001
		}
		if(type0 == type2) {
			typeMask += 2;
		}
		if(type1 == type2) {
			typeMask += 4;
		}
		return typeMask;
	}

	/// <summary>
	/// WILD counts as a bar for the mixed-bar win.
	/// </summary>
	private bool isItemAnyBarType(ItemDefinition.ItemType type) {
		return type == ItemDefinition.ItemType.BAR1 || type == ItemDefinition.ItemType.BAR2 || type == ItemDefinition.ItemType.BAR3 || type == ItemDefinition.ItemType.WILD;
	}

	/// <summary>
	/// Chooses a rule by the equality mask. 7 pays the shared type, and 0 pays ANY_BAR_TYPE if all
	/// three are bars or wild. The one-pair cases let a WILD stand in for the odd symbol by
	/// recursing with three copies of the paired symbol, which then lands in case 7.
	/// </summary>
	private bool checkItemsInPayline(ItemDefinition.ItemType type0, ItemDefinition.ItemType type1, ItemDefinition.ItemType type2) {
		int typeMask = getPaylineMask(type0, type1, type2);
		switch(typeMask) {
			//BAR
			case 0: {
				if(isItemAnyBarType(type0) && isItemAnyBarType(type1) && isItemAnyBarType(type2)) {
					getWinMultiplier(ItemDefinition.ItemType.ANY_BAR_TYPE);
					Log.l("WIN REWARD FOR: ANY_BAR_TYPE");
					return true;
				}
				return false;
			}
			//IGNORE CENTER
			case 1: {
				// Left and center match. CHERRY CHERRY WILD recurses as three cherries and pays
				// 25, BAR1 BAR1 BAR3 pays ANY_BAR_TYPE, and WILD WILD PLUM recurses as three
				// plums.
				if(type0 != ItemDefinition.ItemType.WILD) {
					// isItemFruit is true for everything except chests and scatters, so bars and
					// wild pass it too.
					if(isItemFruit(type0)) {
						if(type2 == ItemDefinition.ItemType.WILD) {
							Log.l("");
							return checkItemsInPayline(type0, type0, type0);
						}else if(isItemAnyBarType(type0) && isItemAnyBarType(type2)) {
							getWinMultiplier(ItemDefinition.ItemType.ANY_BAR_TYPE);
							return true;
						}
					}
				}else {
					if(isItemFruit(type2)) {
						Log.l("");
						return checkItemsInPayline(type2, type2, type2);
					}
				}
				return false;
			}
			//IGNORE RIGHT
			case 2: {
				// Left and right match; the center is the odd symbol, handled as in case 1 with
				// type1 in place of type2.
				if(type0 != ItemDefinition.ItemType.WILD) {
					if(isItemFruit(type0)) {
						if(type1 == ItemDefinition.ItemType.WILD) {
							Log.l("");
							return checkItemsInPayline(type0, type0, type0);
						}else if(isItemAnyBarType(type0) && isItemAnyBarType(type1)) {
							getWinMultiplier(ItemDefinition.ItemType.ANY_BAR_TYPE);
							return true;
						}
					}
				}else {
					if(isItemFruit(type1)) {
						Log.l("");
						return checkItemsInPayline(type1, type1, type1);
					}
				}
				return false;
			}
			//IGNORE LEFT
			case 4: {
				// Center and right match; the left is the odd symbol, and type1 plays the role of
				// the pair.
				if(type1 != ItemDefinition.ItemType.WILD) {
					if(isItemFruit(type1)) {
						if(type0 == ItemDefinition.ItemType.WILD) {
							Log.l("");
							return checkItemsInPayline(type1, type1, type1);
						}else if(isItemAnyBarType(type1) && isItemAnyBarType(type0)) {
							getWinMultiplier(ItemDefinition.ItemType.ANY_BAR_TYPE);
							return true;
						}
					}
				}else {
					if(isItemFruit(type0)) {
						Log.l("");
						return checkItemsInPayline(type0, type0, type0);
					}
				}
				return false;
			}
			case 7: {
				// Three alike pays that type unless it is a chest or scatter, which are scored by
				// their own checks; WILD WILD WILD pays 1000.
				if(isItemFruit(type0)) {
					getWinMultiplier(type0);
					Log.l("WIN REWARD FOR: " + type0 + " " + type1 + " " + type2);
					return true;
				}
				return false;
			}
			default: return false;
		}
	}

	private bool checkIfItemsSameType(ItemDefinition.ItemType type0, ItemDefinition.ItemType type1, ItemDefinition.ItemType type2) {
		if(type0 == type1 && type1 == type2) {
			return true;
		}
		return false;
	}

	private bool isItemFruit(ItemDefinition.ItemType type) {
		return type != ItemDefinition.ItemType.CHEST && type != ItemDefinition.ItemType.SCATTER;
	}

	/// <summary>
	/// Covers rows 0 to 2 of each reel, the cells that win checks animate.
	/// </summary>
	public void stopAllItemAnimations() {
		for(int i = 0; i < NUM_OF_BARS; i++) {
			for(int j = 0; j < 3; j++) {
				bar[i][j].GetComponent<AnimationScriptItem>().stopAnimation();
			}
		}
	}

	public void stopAllPaylineAnimations() {
		for(int i = 0; i < payLines.Count; i++) {
			payLines[i].GetComponent<AnimationPaylines>().stopAnimatePaylines();
		}
	}

	/// <summary>
	/// The bound is the pattern count, so payLines needs at least nine entries.
	/// </summary>
	private void disableAllPaylines() {
		for(int i = 0; i < paylinePattern.Length; i++) {
			payLines[i].SetActive(false);
		}
	}

	//Gradual slow down and speed up of spin
	private float getChangeOverTime(bool addToValue, float valueToChange, float expectedDuration, float currentDuration, float frameTime, float adjustValueRange, float topOrBottomLimit, float changeMultiplicator) {
		// Speeding up, the gap to the limit is split evenly over the frames left before
		// expectedDuration/changeMultiplicator at the current frame time. From 4.86 toward 32.4 at
		// t=0.25 with dt 0.025, 10 frames remain, so the step is 2.754 and the new speed 7.614.
		// Slowing down, the step is instead the current value plus adjustValueRange, divided by
		// the frames left.
		float tempValue = valueToChange + adjustValueRange;
		if(addToValue) {
			tempValue = topOrBottomLimit - valueToChange;
		}

		// Once the deadline has passed, the limit is returned directly, which also keeps the step
		// from dividing by a zero or negative time left.
		if((expectedDuration / changeMultiplicator - currentDuration) <= 0) { //If time reached limit return top/bottom limit, then
			return topOrBottomLimit;
		}
		float step = (tempValue + adjustValueRange) / ((expectedDuration / changeMultiplicator - currentDuration) / frameTime);
		if(addToValue) {
			if(valueToChange + step < topOrBottomLimit) {
				return valueToChange + step;
			}else {
				return topOrBottomLimit;
			}
		} else {
			// From 32.4 at t=1.5 with deadline 3.5 and dt 0.02, 100 frames remain, so the step is
			// 0.324 and the result 32.076; the value is clamped so it never goes below the limit.
			if(valueToChange - step > topOrBottomLimit) {
				return valueToChange - step;
			}else {
				return topOrBottomLimit;
			}
		}
	}



	void Update() {
		if(GameController.currentState == GameState.SPINNING) {
			// Keeps timeSpinning current for the tutorial overrides in getRandomItemType, with
			// time spent paused subtracted.
			timeSpinning = Time.time - GameController.wholePauseTime - GameController.startSpinTime;
		}
	}


	/// <summary>
	/// With pastPosition equal to pastTargetPosition, as spiningTest calls it, this moves a
	/// fraction 1-(1-e^-k)/k of the way to the target, where k = speed*time. The target is one row
	/// down, so at speed 32.4 and dt 0.02 (k 0.648) a symbol moves about 0.26 of a row per frame,
	/// and at 4.86 about 0.05.
	/// </summary>
	Vector3 SuperSmoothLerp(Vector3 pastPosition, Vector3 pastTargetPosition, Vector3 targetPosition, float time, float speed) {
		Vector3 f = pastPosition - pastTargetPosition + (targetPosition - pastTargetPosition) / (speed * time);
		return targetPosition - (targetPosition - pastTargetPosition) / (speed * time) + f * Mathf.Exp(-speed * time);
	}

	private float timeSpinning;
	private IEnumerator spiningTest() {
		spinSound.Play();
		// The loop keeps running through a menu or paytable opened from SPINNING, so opening one
		// doesn't end the spin; && binds tighter than ||, which groups each state pair.
		while(GameController.currentState == GameState.SPINNING || GameController.currentState == GameState.PAYTABLE && GameController.previousState == GameState.SPINNING || GameController.currentState == GameState.MENU && GameController.previousState == GameState.SPINNING) {
			// wasPaused makes the sound pause and resume once per transition rather than every
			// frame.
			if((GameController.currentState == GameState.MENU || GameController.currentState == GameState.PAYTABLE) && !wasPaused) {
				wasPaused = true;
				spinSound.Pause();
			}
			if(GameController.currentState == GameState.SPINNING) {
				if(wasPaused) {
					wasPaused = false;
					spinSound.Play();
				}
				for(int i = 0; i < NUM_OF_BARS; i++) {
					timeSpinning = Time.time - GameController.wholePauseTime - GameController.startSpinTime;
					// Each reel accelerates toward full speed during the first 0.5 s.
					if(timeSpinning < SEC_TO_FULL_SPEED && currentSpeed[i] < MAXIMUM_SPEED) {
						currentSpeed[i] = getChangeOverTime(true, currentSpeed[i], SEC_TO_FULL_SPEED, timeSpinning, Time.deltaTime, 0, MAXIMUM_SPEED, 1);
					}
					// Reel i starts slowing at 1.5+i s, is due at minimum speed and marked to stop
					// at 3.5+i s, so the reels stop in order at 3.5, 4.5 and 5.5 s.
					if(timeSpinning >= (SEC_AT_FULL_SPEED + (i * SEC_DIFF_BETWEEN_BARS))) {
						if(currentSpeed[i] > MINIMUM_SPEED) {
							currentSpeed[i] = getChangeOverTime(false, currentSpeed[i], (SEC_TO_LOW_SPEED + (i * SEC_DIFF_BETWEEN_BARS)), timeSpinning, Time.deltaTime, 0, MINIMUM_SPEED, 1);
						}
						if(timeSpinning >= (SEC_TO_LOW_SPEED + (i * SEC_DIFF_BETWEEN_BARS)) && !stopSpin[i]) {
							stopSpin[i] = true;
						}
					}

					// Held reels don't move, and skipCycle keeps a reel out of this loop once its
					// bounce has started.
					if(!GameController.holdStates[i] && !skipCycle[i]) {
						for(int j = 0; j < bar[i].Count; j++) {
							tempRectTransform = bar[i][j].GetComponent<RectTransform>();
							if(stopSpin[i]) {
								// The trigger test doesn't depend on j, so it fires at j=0 and
								// leaves tempRectTransform on bar[i][0], which moveItemOnTop reads
								// during bounceTest.
								if(triggerScript[i].triggered) {
									bounceBarAtEnd(i);
									skipCycle[i] = true;
									break;
								}
							}
							Vector2 targetPositionVector = new Vector2();
							targetPositionVector.x = tempRectTransform.anchoredPosition.x;
							// The target is one row below with the same x, so only speed and frame
							// time set the step size.
							targetPositionVector.y = tempRectTransform.anchoredPosition.y - B_HEIGHT_THIRD;
							tempRectTransform.anchoredPosition = SuperSmoothLerp(tempRectTransform.anchoredPosition, tempRectTransform.anchoredPosition, targetPositionVector, Time.deltaTime, currentSpeed[i]);
						}
					}
				}
			}
			yield return new WaitForEndOfFrame();
		}
	}

	/// <summary>
	/// Recycles at most one symbol per reel per frame. When the bottom symbol falls more than an
	/// item height below the panel's bottom edge, it is placed one row above the top symbol,
	/// re-skinned and moved to the end of the list, which keeps the list ordered bottom to top. It
	/// runs until stopped by name.
	/// </summary>
	IEnumerator moveItemsOnTop() {
		int i;
		while(true) {
			if(GameController.currentState == GameState.SPINNING) {
				for(i = 0; i < NUM_OF_BARS; i++) {
					RectTransform tempRectTransform = bar[i][0].GetComponent<RectTransform>();
					Vector2 moveOnTopPosition = tempRectTransform.anchoredPosition;
					if(tempRectTransform.anchoredPosition.y <= B_REFPOINT_Y - (B_HEIGHT / 2) - I_HEIGHT) {
						// Index NUM_OF_GENERATED_ITEMS-1 is the last entry, since each reel holds
						// five items with one added for each removed.
						moveOnTopPosition.y = bar[i][NUM_OF_GENERATED_ITEMS - 1].GetComponent<RectTransform>().anchoredPosition.y + B_HEIGHT_THIRD;
						tempRectTransform.anchoredPosition = moveOnTopPosition;
						bar[i][0] = getRandomItemType(bar[i][0], i);
						bar[i].Add(bar[i][0]);
						bar[i].RemoveAt(0);
					}
				} //end of for
			}
			yield return new WaitForEndOfFrame();
		} 
	}

	//Force move item on top after bounce of last item of bar
	Vector2 moveOnTopPosition;
	/// <summary>
	/// Does the same recycle step as moveItemsOnTop on whatever tempRectTransform holds, with force
	/// skipping the height test; bounceTest calls it with force so one symbol is recycled before
	/// the reel settles.
	/// </summary>
	void moveItemOnTop(int i, bool force) {
		moveOnTopPosition = tempRectTransform.anchoredPosition;
		if(force || tempRectTransform.anchoredPosition.y <= B_REFPOINT_Y - (B_HEIGHT / 2) - I_HEIGHT) {
			moveOnTopPosition.y = bar[i][NUM_OF_GENERATED_ITEMS - 1].GetComponent<RectTransform>().anchoredPosition.y + B_HEIGHT_THIRD;
			tempRectTransform.anchoredPosition = moveOnTopPosition;
			bar[i][0] = getRandomItemType(bar[i][0], i);
			bar[i].Add(bar[i][0]);
			bar[i].RemoveAt(0);
		}
	}

	bool bounceCompleted = false;
	bool[] bounced = new bool[NUM_OF_BARS] { false, false, false };
	/// <summary>
	/// bounced lets the bounce start only once per reel per spin, even if spiningTest reaches this
	/// call again.
	/// </summary>
	void bounceBarAtEnd(int i) {
		if(!bounced[i]) {
			bounced[i] = true;
			// The coroutine runs up to its first yield inside this call, so bounceTest reads
			// tempRectTransform before spiningTest changes it.
			StartCoroutine("bounceTest", i);
		}
	}

	/// <summary>
	/// Picks the reel whose bounce ends the spin: no holds gives 2, reel 2 held gives 1, and reels
	/// 1 and 2 held give 0, while reel 1 held alone still gives 2.
	/// </summary>
	private int getLastBarID() {
		int lastBarId = 2;
		if(GameController.holdStates[2]) {
			if(GameController.holdStates[1]) {
				lastBarId--;
			}
			lastBarId--;
		}
		return lastBarId;
	}

	/// <summary>
	/// Captures the reel's items in their current order, recycles the bottom one to the top, then
	/// tweens all captured items down a third of an item height over 0.5 s. The tween on the last
	/// captured item calls bounceTestBack when it finishes.
	/// </summary>
	private IEnumerator bounceTest(int i) {
		List<RectTransform> a = new List<RectTransform>();
		for(int j = 0; j < bar[i].Count; j++) {
			a.Add(bar[i][j].GetComponent<RectTransform>());
		}

		moveItemOnTop(i, true);
		for(int j = 0; j < bar[i].Count; j++) {
			if(j == (bar[i].Count - 1)) {
				a[j].DOLocalMoveY(a[j].anchoredPosition.y - (I_HEIGHT / 3), 0.5f, false).SetEase(Ease.Linear).SetLoops(1).OnComplete(() => {
					bounceTestBack(i);
				});
			}else {
				a[j].DOLocalMoveY(a[j].anchoredPosition.y - (I_HEIGHT / 3), 0.5f, false).SetEase(Ease.Linear).SetLoops(1);
			}
		}
		yield return new WaitForEndOfFrame();
	}

	/// <summary>
	/// Tweens each item j to row j with a bounce ease, so items 0 to 2 land on the visible rows and
	/// 3 and 4 above them. Only the last spinning reel's top item sets SPINNING_FINISHED, which
	/// ends the spiningTest loop.
	/// </summary>
	private void bounceTestBack(int i) {
		for(int j = 0; j < bar[i].Count; j++) {
			if(j == (bar[i].Count - 1) && i == getLastBarID()) {
				bar[i][j].GetComponent<RectTransform>().DOLocalMoveY(B_REFPOINT_Y - B_HEIGHT_THIRD + (j * B_HEIGHT_THIRD), 0.5f, false).SetEase(Ease.OutBounce).SetLoops(1).OnComplete(() => {
					//Travel back top down on bounce finish
					bounceCompleted = true;
					GameController.changeGameState(GameState.SPINNING_FINISHED);
				});
			}else {
				bar[i][j].GetComponent<RectTransform>().DOLocalMoveY(B_REFPOINT_Y - B_HEIGHT_THIRD + (j * B_HEIGHT_THIRD), 0.5f, false).SetEase(Ease.OutBounce).SetLoops(1);
			}
		}
	}

	public void deselectAllPaylines() {
		for(int i = 0; i < 9; i++) {
			payLines[i].SetActive(false);
		}
	}
	/// <summary>
	/// Both loops use a fixed count of nine payline objects.
	/// </summary>
	private void selectAllPaylines() {
		for(int i = 0; i < 9; i++) {
			payLines[i].SetActive(true);
		}
		StopCoroutine("hidePaylinesAfterTime");
		StartCoroutine("hidePaylinesAfterTime");
	}

	public void selectActivePaylines() {
		deselectAllPaylines();
		if(activePaylines == -1) {
			selectAllPaylines();
		} else {
			for(int i = 0; i <= activePaylines; i++) { //Use it for cycling paylines
				payLines[i].SetActive(true);
			}
		}
		PlayerController.Player.selectedLines(activePaylines+1);
		StopCoroutine("hidePaylinesAfterTime");
		StartCoroutine("hidePaylinesAfterTime");
	}

	/// <summary>
	/// Uses activeInHierarchy, so lines hidden by the timer make this false.
	/// </summary>
	private bool areAllPaylinesActive() {
		bool allActive = true;
		for(int i = 0; i < 9; i++) {
			if(!payLines[i].activeInHierarchy) {
				allActive = false;
			}
		}
		return allActive;
	}
	//Use it for selecting single active paylines
	public void selectSinglePayline(int ID, bool showOnly) {
		// From the all-lines display this shows only ID; picking the current single line again
		// returns to all lines; otherwise it switches to ID. With showOnly set, activePaylines is
		// left unchanged and the display hides after the timer.
		if(areAllPaylinesActive()) {
			deselectAllPaylines();
			if(!showOnly)
				activePaylines = ID;
			payLines[ID].SetActive(true);
		} else if(!areAllPaylinesActive() && activePaylines == ID) {
			if(!showOnly)
				activePaylines = -1;
			selectAllPaylines();
		} else {
			deselectAllPaylines();
			if(!showOnly)
				activePaylines = ID;
			payLines[ID].SetActive(true);
		}
		if(showOnly) {
			StopCoroutine("hidePaylinesAfterTime");
			StartCoroutine("hidePaylinesAfterTime");
		}
	}

	//Cycle paylines from first to last, and then all
	public void cyclePaylines() {
		// Steps activePaylines through -1, 0, 1 up to 7, then back to -1; the move from 7 to -1 is
		// what shows all nine, so activePaylines never takes the value 8 here.
		if(activePaylines == -1) {
			deselectAllPaylines();
			activePaylines++;
			payLines[activePaylines].SetActive(true);
		}else if(activePaylines == 7) {
			selectAllPaylines();
			activePaylines = -1;
		} else {
			activePaylines++;
			// Re-activates every line up to the new one, because the hide timer may have turned
			// earlier ones off.
			for(int i = 0; i <= activePaylines; i++) {
				payLines[i].SetActive(true);
			}
		}
		PlayerController.Player.selectedLines(activePaylines + 1);
		StopCoroutine("hidePaylinesAfterTime");
		StartCoroutine("hidePaylinesAfterTime");
	}

	/// <summary>
	/// Moving the line meshes to another sorting layer and order puts them behind or in front of
	/// other renderers.
	/// </summary>
	public void bringPaylinesBack() {
		for(int i = 0; i < payLines.Count; i++) {
			MeshRenderer[] mr = payLines[i].GetComponent<FastLineRenderer>().getRenderers();
			foreach(MeshRenderer m in mr) {
				m.sortingLayerName = "Default";
				m.sortingOrder = -1;
			}
		}
	}
	public void bringPaylinesToFront() {
		for(int i = 0; i < payLines.Count; i++) {
			MeshRenderer[] mr = payLines[i].GetComponent<FastLineRenderer>().getRenderers();
			foreach(MeshRenderer m in mr) {
				m.sortingLayerName = "Tutorial";
				m.sortingOrder = 0;
			}
		}
	}

	/// <summary>
	/// Callers restart this by name, so only the latest request hides the lines, 1.5 s after it.
	/// </summary>
	private IEnumerator hidePaylinesAfterTime() {
		yield return new WaitForSeconds(SEC_AT_FULL_SPEED);
		deselectAllPaylines();
	}
	
	/// <summary>
	/// Returns to all nine lines and refreshes both the display and the player's line count.
	/// </summary>
	public void resetPaylines() {
		activePaylines = -1;
		selectActivePaylines();
	}
}
