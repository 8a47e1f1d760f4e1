/*
 * Runs a pick-a-chest bonus round. showChestsWindow picks coin prizes from the current bet and,
 * after a delay, moves the panel to the origin, scales it in and refills two prize pools.
 * chestSelected opens one chosen chest per round: it draws a prize type, animates the lid and
 * awards the prize. After a pause, every other chest opens one frame apart to reveal its draw.
 * When the final chest finishes, all chests close and the window hides, returning to take-win or
 * idle depending on the current win.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class ChestsController : MonoBehaviour
{
    public GameObject[] chests;
    public Sprite[] openingSprites;
    public Sprite[] openedSprites;
    public ParticleSystem winChestParticle;
    private Transform thisTransform;
    private Image[] chestImages;

    private int selectedChestID;
    public AudioSource openSound;
    public AudioSource winSound;
    public AudioSource loseSound;

    public GameObject chestWindow;
    public GameObject background;

    private int coinId;
    private bool canOpenChest = true;
    
    /// <summary>
    /// These values are replaced by assignCoinValues on each showing, and coinId indexes into them.
    /// </summary>
    private int[] COIN_VALUES = new int[] { 100, 300, 500, 800 };
    /// <summary>
    /// Counts per prize type: 1 is three free spins, 2 is five free spins, 3 is nothing and 4 is
    /// coins. Draws use the range 1–4, so index 0 is never picked.
    /// </summary>
    private int[] winTypeDistribution = new int[] { 0, 1, 1, 1, 3 };
    /// <summary>
    /// One of each coin value per round, so two coin chests never show the same amount.
    /// </summary>
    private int[] winCoinsDistribution = new int[] { 1, 1, 1, 1 };

    void Awake()
    {
        thisTransform = transform;
        chestImages = new Image[chests.Length];
        for (int i = 0; i < chests.Length; i++)
        {
            chestImages[i] = chests[i].GetComponent<Image>();
        }
    }

    void Start()
    {
        background.transform.localScale = new Vector3(0f, 0f, 0f);
        chestWindow.transform.localScale = new Vector3(0f, 0f, 0f);
        for (int i = 0; i < chests.Length; i++)
        {
            chestImages[i].sprite = openingSprites[0];
        }
    }

    public void showChestsWindow()
    {
        canOpenChest = true;
        assignCoinValues();

        StartCoroutine("showWindowDelayed");
    }

    private void assignCoinValues()
    {
        // Bet thresholds pick a prize tier; for example, a bet of 75 gives 150, 450, 750 and 1200.
        if (PlayerController.Data.currentBet < 50)
        {
            COIN_VALUES = new int[] { 100, 300, 500, 800 };
        } else if (PlayerController.Data.currentBet >= 50 && PlayerController.Data.currentBet < 100)
        {
            COIN_VALUES = new int[] { 150, 450, 750, 1200 };
        } else if (PlayerController.Data.currentBet >= 100 && PlayerController.Data.currentBet < 500)
        {
            COIN_VALUES = new int[] { 200,  600, 1000, 1600 };
        } else if (PlayerController.Data.currentBet >= 500)
        {
            COIN_VALUES = new int[] { 400, 1200, 2000, 3200 };
        }
    }

    private IEnumerator showWindowDelayed()
    {
        yield return new WaitForSeconds(1.65f);
        thisTransform.position = new Vector3(0f, 0f, 0f);
        yield return new WaitForSeconds(0.05f);
        background.transform.DOScaleX(1f, 0.05f).SetEase(Ease.Linear);
        background.transform.DOScaleY(1f, 0.05f).SetEase(Ease.Linear);
        yield return new WaitForSeconds(0.05f);
        chestWindow.transform.DOScaleX(1f, 0.3f).SetEase(Ease.Linear);
        chestWindow.transform.DOScaleY(1f, 0.3f).SetEase(Ease.Linear).OnComplete(()=> {
            thisTransform.position = new Vector3(0f, 0f, 0f); 
            });
        // The pools are refilled on every showing, so each round starts from the same counts.
        winTypeDistribution = new int[] { 0, 1, 1, 1, 3 };
        winCoinsDistribution = new int[] { 1, 1, 1, 1 };
    }

    public void hideChestsWindow()
    {
        // Clears the bonus flag at once, before the close animation finishes.
        GameController.Game.gameBarsController.BONUS_GAME = false;
        background.transform.DOScaleX(0f, 0.05f).SetEase(Ease.Linear);
        background.transform.DOScaleY(0f, 0.05f).SetEase(Ease.Linear);
        chestWindow.transform.DOScaleX(0, 0.2f).SetEase(Ease.Linear);
        chestWindow.transform.DOScaleY(0f, 0.2f).SetEase(Ease.Linear).OnComplete(()=> {
            // After the panel scales to zero it moves off the origin, and the game state follows:
            // take-win if anything is pending, otherwise idle.
            thisTransform.position = new Vector3(-6.6667f, 0f, 0f);
            if (PlayerController.Data.currentWin > 0)
            {
                GameController.changeGameState(GameState.SPINNING_FINISHED_TAKEWIN);
            }
            else
            {
                GameController.changeGameState(GameState.IDLE);
            }
        });
    }

    /// <summary>
    /// Draws by rejection: it keeps picking indices in [bottom, top) until one has a nonzero count,
    /// then decrements that count. The range must hold a nonzero count for the loop to end.
    /// </summary>
    private int getRandomWin(int[] winDistribution, int bottom , int top)
    {
        int randomID = GameController.random.Next(bottom, top);

        while (winDistribution[randomID] == 0)
        {
            randomID = GameController.random.Next(bottom, top);
        }
        winDistribution[randomID]--;
        return randomID;
    }

    IEnumerator openChest(int chestID, bool openRest)
    {
        // Every call, including reveal-only calls for the other chests, removes one draw from the
        // type pool.
        int randOpenChestId = getRandomWin(winTypeDistribution, 1, 5); 
        // The selected chest animates on its openRest call. The other chests pass here because
        // their ID differs from the selected one.
        if (openRest || selectedChestID != chestID)
        {
            if (openRest)
            {
                // Enlarges the picked chest to 1.4; closeAllChests later returns it to 1.
                chests[selectedChestID].transform.DOScale(1.4f, 0.4f).SetEase(Ease.OutElastic).OnComplete(()=> {
                });
            }
            openSound.Play();
            // Shows opening frames 1 and 2 at 0.1s each, then the opened sprite indexed by prize
            // type.
            for (int i = 1; i < 3; i++)
            {
                yield return new WaitForSeconds(0.1f);
                chestImages[chestID].sprite = openingSprites[i];
            }
            yield return new WaitForSeconds(0.1f);
            chestImages[chestID].sprite = openedSprites[randOpenChestId];

            // A coin chest draws one of the four amounts and shows it as text on the chest.
            if (randOpenChestId == 4)
            {
                coinId = getRandomWin(winCoinsDistribution, 0, 4);
                chests[chestID].GetComponentInChildren<Text>().enabled = true;
                chests[chestID].GetComponentInChildren<Text>().text = COIN_VALUES[coinId]+"";
            }
        }

        if (openRest)
        {
            // Only the picked chest's prize is awarded; the others just reveal what they held.
            if (getWinById(randOpenChestId))
            {
                winChestParticle.transform.position = chests[selectedChestID].transform.position;
                winChestParticle.Play();
            }
            yield return new WaitForSeconds(1.7f);
            StartCoroutine("openRest", chestID);
        }
        else
        {
            // The reveals start one frame apart in index order and take equal time, so the highest
            // index that isn't selected finishes last. With 5 chests and chest 4 picked, chest 3
            // triggers the close; otherwise chest 4 does.
            if (chestID == (selectedChestID == chests.Length - 1 ? chests.Length - 2 : chests.Length - 1))
            {
                yield return new WaitForSeconds(1.3f);
                closeAllChests();
                yield return new WaitForSeconds(0.5f);
                hideChestsWindow();


            }
        }
    }

    IEnumerator openRest(int chestID)
    {
        for (int i = 0; i < chests.Length; i++)
        {
            if (selectedChestID != i)
            {
                StartCoroutine(openChest(i, false));
            }

            // Staggers each reveal by one frame.
            yield return new WaitForEndOfFrame();

        }

    }


    IEnumerator closeChest(int chestID)
    {
        // Plays opening frames in reverse (2, 1, 0), with a sound per frame, and hides any coin
        // text.
        for (int i = 2; i >= 0; i--)
        {
            openSound.Play();
            yield return new WaitForSeconds(0.08f);
            chests[chestID].GetComponentInChildren<Text>().enabled = false;
            chestImages[chestID].sprite = openingSprites[i];
        }
    }

    private void closeAllChests()
    {
        for (int i = 0; i < chests.Length; i++)
        {
            if(i == selectedChestID)
            {
                chests[selectedChestID].transform.DOScale(1f, 0.2f).SetEase(Ease.Linear);
            }
            StartCoroutine("closeChest", i);
        }
    }

    /// <summary>
    /// Maps a prize type, not a chest index, to its reward and sound. It returns true for types 1,
    /// 2 and 4, which triggers the win particles.
    /// </summary>
    private bool getWinById(int chestID)
    {
        switch (chestID)
        {
            case 1:
                GameController.Game.setNumberOfFreeSpins(3);
                winSound.Play();
                return true;
            case 2:
                GameController.Game.setNumberOfFreeSpins(5);
                winSound.Play();
                return true;
            case 3:
                loseSound.Play();
                return false;
            case 4:
                Log.l("Win: " + (COIN_VALUES[coinId]));
                GameController.Game.chestsAddCoins(COIN_VALUES[coinId]);
                winSound.Play();
                return true;
        }

        return false;
    }

    void openSelected(int chestID)
    {
        // Allows only one pick until showChestsWindow resets the flag.
        if (canOpenChest)
        {
            selectedChestID = chestID;
            canOpenChest = false;
            StartCoroutine(openChest(chestID, true));
        }
    }
    public void chestSelected(int i)
    {
        openSelected(i);
    }
}
