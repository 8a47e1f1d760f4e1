/*
 * Runs the red or black card gamble. showCard draws a card and plays a flip sequence that squashes
 * the card edge-on. On completion it swaps in the face sprite and settles the bet through
 * GameController: a double on a win, or coin removal and a shaking smile on a loss. hideCard flips
 * the card back to the sprite at index 0. The cardVisible flag makes repeated show or hide calls
 * during a round do nothing. In tutorial state 10 the card is forced to the guessed colour.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class Card : MonoBehaviour
{
    /// <summary>
    /// Index 0 is the card back, and 1–16 are faces. onAnimationShowComplete treats 1–8 as black
    /// and 9–16 as red.
    /// </summary>
    [SerializeField] private Sprite[] cardSprite = new Sprite[17];
    private int[] blackCards = new int[] { 1, 8 };
    private int[] redCards = new int[] { 9, 16 };
    private System.Random random;
    private Sprite defaultCardSprite;
    private Image cardImage;
    public AudioSource flipSound;
    public AudioSource loseSound;
    public Transform noWinSmile;

    private int cardID;
    private bool cardVisible = false;
    private bool guessedBlack;

    void Awake()
    {
        // The smile stays at zero scale until a losing round.
        noWinSmile.localScale = new Vector3(0f,0f,0f);
    }

    void Start()
    {
        random = new System.Random();
        defaultCardSprite = cardSprite[0];
        cardImage = GetComponent<Image>();
        cardImage.sprite = defaultCardSprite;
    }

    private int getRandomCard()
    {
        // The upper bound of Next is exclusive, so this returns 1–16.
        return random.Next(1,17);
    }

    public void warpCard()
    {
        transform.DOScale(new Vector3(0.8f, 1.2f, 1f), 0.2f).SetEase(Ease.Linear).OnComplete(() =>
           {
               // Rewinding restores the scale the tween started from, so the warp is a brief
               // squash that snaps back.
               transform.DORewind(true);
           });
    }

    public void showCard(bool black)
    {
        if (cardVisible)
        {
            return;
        }
        guessedBlack = black;
        cardVisible = true;
        if (GameController.TUTORIAL_ON && GameController.tutorialState == 10)
        {
            Log.l("Tutorial guess");
            if (guessedBlack)
            {
                // Next(1, 8) yields 1–7 and Next(9, 16) yields 9–15, so both stay inside the
                // guessed colour.
                cardID = random.Next(1, 8);
            }else{
                cardID = random.Next(9, 16);
            }

        }else{
            cardID = getRandomCard();
        }
        flipSound.Play();
        // Timeline: from 0 to 0.15s X shrinks to 0 while Y grows to 1.25 over 0.2s. From 0.15s X
        // widens to 1.25, and from 0.3s it shrinks to 0 again, ending edge-on when the completion
        // callback runs.
        Sequence cardAnimation = DOTween.Sequence();

        cardAnimation.Insert(0f,
            transform.DOScaleX(0, 0.15f).SetLoops(1).SetEase(Ease.Linear));
        cardAnimation.Join(
            transform.DOScaleY(1.25f, 0.2f).SetLoops(1));

        cardAnimation.Insert(0.15f,
            transform.DOScaleX(1.25f, 0.15f).SetLoops(1).SetEase(Ease.Linear));

        cardAnimation.Insert(0.3f,
            transform.DOScaleX(0, 0.15f).SetLoops(1).SetEase(Ease.Linear)
                .OnComplete(onAnimationShowComplete));
    }

    public void onAnimationShowComplete()
    {
        // For example, a black guess with card 5 wins, and a red guess with card 5 falls through
        // to the loss branch.
        if (guessedBlack && cardID >= 1 && cardID <= 8)
        {
            Log.l("Guessed black and WIN");
            GameController.Game.doubleWin();
            StartCoroutine("hideCardDelay");
        }
        else if (!guessedBlack && cardID > 8)
        {
            Log.l("Guessed red and WIN");
            GameController.Game.doubleWin();
            StartCoroutine("hideCardDelay");
        }
        else
        {
            // The smile drops to y = -2 and grows over 0.4s, then shakes once fully grown.
            noWinSmile.DOMoveY(-2f, 0.4f);
            noWinSmile.DOScale(1f, 0.4f).OnComplete(()=> {
                noWinSmile.DOShakePosition(0.5f,18f,25,90,false);

            });
            GameController.Game.removeWinCoins();
            StartCoroutine("hideCardDelayLose");
        }
        // The sprite changes while scale X is 0, so the face appears only as the card widens back
        // to 1.25.
        cardImage.sprite = cardSprite[cardID];
        transform.DOScaleX(1.25f, 0.2f).SetLoops(1).SetEase(Ease.Linear);
    }

    private IEnumerator hideCardDelayLose()
    {
        yield return new WaitForSeconds(0.4f);
        loseSound.Play();
        yield return new WaitForSeconds(1.1f);
        // The smile shrinks and moves back over 0.3s while the card starts hiding.
        noWinSmile.DOScale(0f, 0.3f);
        noWinSmile.DOMoveY(-3.4791667f, 0.3f);
        hideCard();
    }

    private IEnumerator hideCardDelay()
    {
        yield return new WaitForSeconds(1.5f);
        hideCard();
    }

    public void hideCard()
    {
        // Returning here keeps a second hide from replaying the flip.
        if(!cardVisible)
        {
            return;
        }
        cardVisible = false;
        transform.DOScaleX(0, 0.3f)
            .SetLoops(1)
            .OnComplete(onAnimationHideComplete);
    }

    public void onAnimationHideComplete()
    {
        // The back sprite is set while the card is edge-on, then both axes return from the
        // enlarged 1.25 to 1.
        cardImage.sprite = cardSprite[0];
        transform.DOScaleY(1f, 0.2f).SetLoops(1).SetEase(Ease.Linear);
        transform.DOScaleX(1f, 0.2f).SetLoops(1).SetEase(Ease.Linear).OnComplete(()=> {
        
        });
    }
}
